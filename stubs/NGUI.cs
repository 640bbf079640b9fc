// Stand-in for the NGUI UI plug-in: widgets that hold their state (text, sprite, color, size, value), tweens that run
// for their duration of game time and then call their onFinished delegates, grids/tables that lay out their children,
// and the NGUITools helpers. No renderer, no input: the host taps buttons by calling their methods.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public class AnchorPoint
	{
		public Transform target;
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint();
	public AnchorPoint bottomAnchor = new AnchorPoint();

	public Transform cachedTransform { get { return transform; } }
	public GameObject cachedGameObject { get { return gameObject; } }
}

public class UIWidget : UIRect
{
	public int width = 100;
	public int height = 100;
	public Color color = Color.white;

	public float alpha { get { return color.a; } set { color.a = value; } }
	public bool isVisible { get { return isActiveAndEnabled; } }
}

public class UILabel : UIWidget
{
	public string text = "";
}

public class UISprite : UIWidget
{
	public string spriteName;
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
}

public class UIPanel : UIRect
{
	public float width { get { return Screen.width; } }
}

public class UIRoot : MonoBehaviour
{
	/// <summary>
	/// This stub always returns the screen height, whereas NGUI's activeHeight depends on the
	/// root's scaling settings.
	/// </summary>
	public int activeHeight { get { return Screen.height; } }
}

public class UICamera : MonoBehaviour
{
}

public class UIButton : MonoBehaviour
{
	public bool isEnabled = true;
}

public class UIButtonScale : MonoBehaviour
{
}

public class UIToggle : MonoBehaviour
{
	public bool value;

	/// <summary>
	/// The notify argument is ignored here. NGUI's Set also fires the toggle's change notifications
	/// when notify is true.
	/// </summary>
	public void Set(bool state, bool notify)
	{
		value = state;
	}
}

public class UIProgressBar : MonoBehaviour
{
	public UIWidget foregroundWidget;
	float m_Value;

	public float value { get { return m_Value; } set { m_Value = Mathf.Clamp01(value); } }

	public void Set(float newValue)
	{
		value = newValue;
	}
}

public class UISlider : UIProgressBar
{
}

public class UIScrollView : MonoBehaviour
{
	public delegate void OnDragNotification();

	public OnDragNotification onDragStarted;
	public OnDragNotification onStoppedMoving;
	public bool canMoveHorizontally = false;
	public bool canMoveVertically = true;

	public UIPanel panel
	{
		get
		{
			UIPanel found = GetComponent<UIPanel>();
			return found != null ? found : gameObject.AddComponent<UIPanel>();
		}
	}

	/// <summary>
	/// This stub has an empty body, whereas NGUI moves the content back inside the panel's bounds.
	/// </summary>
	public void RestrictWithinBounds(bool instant)
	{
	}

	/// <summary>
	/// This stub has an empty body, whereas NGUI moves the content back to its start.
	/// </summary>
	public void ResetPosition()
	{
	}
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;
}

// Lays out the active children top to bottom in sibling order, one cell each.
public class UIGrid : MonoBehaviour
{
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	/// <summary>
	/// This stub always uses one column and ignores cellWidth, whereas NGUI's grid arranges by its
	/// arrangement and per-line settings.
	/// </summary>
	public void Reposition()
	{
		int row = 0;
		foreach (Transform child in transform)
		{
			if (!child.gameObject.activeSelf) continue;
			child.localPosition = new Vector3(0f, -row * cellHeight, 0f);
			row++;
		}
	}
}

// Stacks the active children top to bottom in sibling order, each as high as its widget.
public class UITable : MonoBehaviour
{
	public void Reposition()
	{
		float y = 0f;
		foreach (Transform child in transform)
		{
			if (!child.gameObject.activeSelf) continue;
			child.localPosition = new Vector3(0f, y, 0f);
			UIWidget widget = child.GetComponent<UIWidget>();
			if (widget != null) y -= widget.height;
		}
	}
}

public class UIPlaySound : MonoBehaviour
{
	public float volume = 1f;

	/// <summary>
	/// This stub plays nothing, whereas NGUI plays the component's audio clip.
	/// </summary>
	public void Play()
	{
	}
}

public class UIEventListener : MonoBehaviour
{
	public delegate void BoolDelegate(GameObject go, bool state);

	public BoolDelegate onPress;

	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		return listener != null ? listener : go.AddComponent<UIEventListener>();
	}
}

public class EventDelegate
{
	MonoBehaviour m_Target;
	string m_MethodName;

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		m_Target = target;
		m_MethodName = methodName;
	}

	public void Execute()
	{
		if (m_Target == null) return;
		for (System.Type t = m_Target.GetType(); t != null; t = t.BaseType)
		{
			MethodInfo method = t.GetMethod(m_MethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
			if (method != null)
			{
				method.Invoke(m_Target, null);
				return;
			}
		}
		Debug.LogError("EventDelegate: no method " + m_MethodName + " on " + m_Target.name);
	}

	public static void Add(List<EventDelegate> list, EventDelegate del)
	{
		list.Add(del);
	}
}

// A tween waits disabled (as the prefabs' on-demand tweens do); enabling it or PlayForward runs it.
public abstract class UITweener : MonoBehaviour
{
	public enum Style
	{
		Once,
	}

	public Style style = Style.Once;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	float m_Factor;

	protected UITweener()
	{
		enabled = false;
	}

	public void PlayForward()
	{
		enabled = true;
	}

	public void ResetToBeginning()
	{
		m_Factor = 0f;
	}

	/// <summary>
	/// Nothing changes until the end, when OnFinished sets the final value at once, whereas NGUI
	/// tweens interpolate on every frame.
	/// </summary>
	void Update()
	{
		m_Factor += duration > 0f ? Time.deltaTime / duration : 1f;
		if (m_Factor < 1f) return;
		if (style != Style.Once)
		{
			m_Factor -= Mathf.Floor(m_Factor);
			return;
		}
		m_Factor = 1f;
		OnFinished();
		enabled = false;
		for (int i = 0; i < onFinished.Count; i++) onFinished[i].Execute();
	}

	// Applies the tween's end value.
	protected abstract void OnFinished();
}

public class TweenAlpha : UITweener
{
	public float to = 1f;

	protected override void OnFinished()
	{
		UIWidget widget = GetComponent<UIWidget>();
		if (widget != null) widget.alpha = to;
	}
}

public class TweenScale : UITweener
{
	public Vector3 to = Vector3.one;

	protected override void OnFinished()
	{
		transform.localScale = to;
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnFinished()
	{
		transform.localPosition = to;
	}
}

public class TweenColor : UITweener
{
	public Color to = Color.white;

	protected override void OnFinished()
	{
		UIWidget widget = GetComponent<UIWidget>();
		if (widget != null) widget.color = to;
	}
}

public class TweenRotation : UITweener
{
	public Vector3 to;

	protected override void OnFinished()
	{
		transform.localEulerAngles = to;
	}
}

public class SpringPanel : MonoBehaviour
{
	public static void Begin(GameObject go, Vector3 pos, float strength)
	{
		// The position is set at once here, whereas NGUI springs the panel toward it over several
		// frames.
		go.transform.localPosition = pos;
	}
}

public class RenderQueueModifier : MonoBehaviour
{
	public UIWidget m_target;
}

public class BetterList<T> : IEnumerable<T>
{
	readonly List<T> m_Items = new List<T>();

	public int size { get { return m_Items.Count; } }

	public T this[int index] { get { return m_Items[index]; } set { m_Items[index] = value; } }

	public void Add(T item)
	{
		m_Items.Add(item);
	}

	public void Clear()
	{
		m_Items.Clear();
	}

	public IEnumerator<T> GetEnumerator()
	{
		return m_Items.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}

public static class NGUITools
{
	public static void SetActive(GameObject go, bool state)
	{
		if (go) go.SetActive(state);
	}

	// A copy of the prefab, named like it, under parent and on its layer.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = (GameObject)Object.Instantiate(prefab);
		go.name = prefab.name;
		if (parent != null)
		{
			go.transform.SetParent(parent.transform, false);
			go.layer = parent.layer;
		}
		return go;
	}

	// Leaves the parent at once, is destroyed at the end of the frame.
	public static void Destroy(Object obj)
	{
		if (!obj) return;
		GameObject go = obj as GameObject;
		if (go != null) go.transform.SetParent(null, false);
		Object.Destroy(obj);
	}

	public static void DestroyImmediate(Object obj)
	{
		Object.DestroyImmediate(obj);
	}

	public static void DestroyChildren(Transform t)
	{
		for (int i = t.childCount - 1; i >= 0; i--) Destroy(t.GetChild(i).gameObject);
	}
}
