/*
 * Holds a texture, a highlight texture and the language a button stands for; it has no behaviour
 * of its own.
 */
using UnityEngine;

public class LanguageButton : MonoBehaviour {
	public enum ELanguage {
		English,
		German,
		French,
		Spanish,
		Portoguese,
		Chinese,
		Japanese,
		Korean,
		Russian,
		Vietnamese,
		Italian,
		Indonesian,
	}

	public UITexture m_Texture;
	public UITexture m_HighlightTexture;
	public ELanguage m_Language;

	public void Start() {
	}
}
