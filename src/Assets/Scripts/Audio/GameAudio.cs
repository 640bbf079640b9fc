/// <summary>
/// Holds the audio on/off switches as static flags and keeps a static instance, which Start sets.
/// EnableMusic looks up that instance if Start has not yet run, then turns its AudioSource on or
/// off.
/// </summary>
public class GameAudio : UnityEngine.MonoBehaviour
{
	public static GameAudio Instance;

	public UnityEngine.AudioSource m_AudioSource;
	
	public static bool m_MusicEnabled = true;
	/// <summary>
	/// This flag is only stored; no AudioSource is touched when it changes.
	/// </summary>
	public static bool m_SFXEnabled = true;
	/// <summary>
	/// Seconds left in a countdown. Update lowers it by the frame time and sets it back to 3 once
	/// it drops below zero.
	/// </summary>
	private float m_UpdateInterval = 3.0f;
		
	void Start()
	{
		if (Instance == null)
		{
			Instance = this;
		}
	}
	
	void Update()
	{
		m_UpdateInterval -= UnityEngine.Time.deltaTime;
		if (m_UpdateInterval < 0.0f)
		{
			m_UpdateInterval = 3.0f;
		}
	}
	
	public static void EnableSFX(bool bEnable)
	{
		m_SFXEnabled = bEnable;
	}
	
	public static void EnableMusic(bool bEnable)
	{
		if (Instance == null)
			Instance = UnityEngine.GameObject.Find("GameAudio").GetComponent<GameAudio>();
		
		m_MusicEnabled = bEnable;
		Instance.m_AudioSource.enabled = bEnable;
	}
}
