// Stand-in for the Unity engine (UnityEngine): value types, Time, Input, PlayerPrefs, JsonUtility, Resources, Debug,
// Application and the state-only media components (audio, particles, cameras, textures).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
		public override string ToString() { return "(" + x + ", " + y + ")"; }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
		public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
	}

	public struct Quaternion
	{
		/// <summary>
		/// Only Euler angles are kept, not the x, y, z, w of Unity's Quaternion, so identity is
		/// just the default value.
		/// </summary>
		public Vector3 eulerAngles;
		public static Quaternion identity { get { return new Quaternion(); } }
		public static Quaternion Euler(float x, float y, float z) { return new Quaternion { eulerAngles = new Vector3(x, y, z) }; }
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color white { get { return new Color(1, 1, 1); } }
		public static Color red { get { return new Color(1, 0, 0); } }
		public static Color green { get { return new Color(0, 1, 0); } }
		public static Color yellow { get { return new Color(1, 0.92f, 0.016f); } }
		public static bool operator ==(Color x, Color y) { return x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a; }
		public static bool operator !=(Color x, Color y) { return !(x == y); }
		public override bool Equals(object o) { return o is Color c && c == this; }
		public override int GetHashCode() { return (r, g, b, a).GetHashCode(); }
		public override string ToString() { return "RGBA(" + r + ", " + g + ", " + b + ", " + a + ")"; }
	}

	public static class Mathf
	{
		public static int RoundToInt(float f) { return (int)Math.Round(f); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
		public static float Floor(float f) { return (float)Math.Floor(f); }
		public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
		public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }
		public static float Min(float a, float b) { return Math.Min(a, b); }
		public static float Max(float a, float b) { return Math.Max(a, b); }
		public static int Min(int a, int b) { return Math.Min(a, b); }
		public static int Max(int a, int b) { return Math.Max(a, b); }
	}

	public static class Random
	{
		static readonly System.Random s_Random = new System.Random();
		public static int Range(int min, int max) { return max <= min ? min : s_Random.Next(min, max); }
		/// <summary>
		/// Max is never returned here because NextDouble stays below 1, while Unity's float Range
		/// can return max.
		/// </summary>
		public static float Range(float min, float max) { return min + (float)s_Random.NextDouble() * (max - min); }
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
		/// <summary>
		/// Equal to deltaTime because this stub has no Time.timeScale; in Unity it is the frame
		/// time unaffected by timeScale.
		/// </summary>
		public static float unscaledDeltaTime { get { return deltaTime; } }
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public enum KeyCode { Escape, LeftShift, RightShift, LeftAlt, RightAlt, F1 }

	public static class Input
	{
		static readonly HashSet<KeyCode> s_Pressed = new HashSet<KeyCode>();
		public static bool GetKey(KeyCode key) { return s_Pressed.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_Pressed.Contains(key); }
		/// <summary>Holds the key down during the next frame (the host's key presses).</summary>
		public static void Press(KeyCode key) { s_Pressed.Add(key); }
		internal static void EndFrame() { s_Pressed.Clear(); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogException(Exception e) { Console.WriteLine("Exception: " + e); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
	}

	public enum RuntimePlatform { Android, IPhonePlayer }

	public static class Application
	{
		static string s_DataPath;
		public static string persistentDataPath
		{
			get { return s_DataPath ?? Path.Combine(Directory.GetCurrentDirectory(), "save"); }
			// Unity has no setter; here setting the path also drops the PlayerPrefs cache, so
			// prefs are read again from the new folder.
			set { s_DataPath = value; PlayerPrefs.s_Values = null; }
		}
		public static string version { get { return "1.0.0"; } }
		public static string identifier { get { return "com.welreren.craftingkingdom"; } }
		public static bool isEditor { get { return false; } }
		/// <summary>
		/// Fixed to Android here; Unity reports the platform the player runs on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static int targetFrameRate { get; set; }
		public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
		public static void Quit() { Debug.Log("Application.Quit"); Engine.QuitRequested = true; }
	}

	public static class Screen
	{
		public static int width { get { return 1080; } }
		public static int height { get { return 1920; } }
	}

	public static class SystemInfo
	{
		public static string deviceName { get { return Environment.UserName; } }
		public static string deviceUniqueIdentifier { get { return Environment.MachineName + "-" + Environment.UserName; } }
	}

	/// <summary>Player preferences, kept as a JSON file in Application.persistentDataPath.</summary>
	public static class PlayerPrefs
	{
		internal static Dictionary<string, JToken> s_Values;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, JToken> Values
		{
			get
			{
				if (s_Values == null)
					s_Values = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(FilePath)) : new Dictionary<string, JToken>();
				return s_Values;
			}
		}

		/// <summary>
		/// Every Set and DeleteKey writes the file at once, while Unity keeps changes in memory
		/// until Save or quit.
		/// </summary>
		public static void SetInt(string key, int value) { Values[key] = value; Save(); }
		public static void SetFloat(string key, float value) { Values[key] = value; Save(); }
		public static void SetString(string key, string value) { Values[key] = value; Save(); }
		public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out JToken v) ? v.Value<int>() : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { return Values.TryGetValue(key, out JToken v) ? v.Value<float>() : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out JToken v) ? v.Value<string>() : defaultValue; }
		public static void DeleteKey(string key) { Values.Remove(key); Save(); }
		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
		}
	}

	/// <summary>Unity's JSON rules handed on to Newtonsoft.Json: public and [SerializeField] fields, no engine objects.</summary>
	public static class JsonUtility
	{
		class UnityFieldsResolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type type)
			{
				List<MemberInfo> members = new List<MemberInfo>();
				for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !IsEngineObject(f.FieldType))
							members.Add(f);
				return members;
			}

			static bool IsEngineObject(Type type)
			{
				Type element = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : type;
				return typeof(Object).IsAssignableFrom(element) || typeof(Delegate).IsAssignableFrom(element);
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				property.Readable = property.Writable = true;
				return property;
			}
		}

		static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
		{
			ContractResolver = new UnityFieldsResolver(),
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
		};

		public static string ToJson(object obj, bool prettyPrint = false)
		{
			return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_Settings);
		}
		public static void FromJsonOverwrite(string json, object objectToOverwrite) { JsonConvert.PopulateObject(json, objectToOverwrite, s_Settings); }
	}

	/// <summary>Assets: prefabs the host registers (a factory each), data files under Resources/, blank art placeholders.</summary>
	public static class Resources
	{
		static readonly Dictionary<string, Action<GameObject>> s_Prefabs = new Dictionary<string, Action<GameObject>>();
		internal static readonly Dictionary<string, GameObject> s_Templates = new Dictionary<string, GameObject>();

		/// <summary>Registers a prefab: build fills a fresh, not yet active root object named after the prefab.</summary>
		public static void Register(string path, Action<GameObject> build) { s_Prefabs[path] = build; s_Templates.Remove(path); }

		public static Object Load(string path)
		{
			if (s_Prefabs.TryGetValue(path, out Action<GameObject> build))
			{
				if (!s_Templates.TryGetValue(path, out GameObject template) || !template)
				{
					template = new GameObject(path.Substring(path.LastIndexOf('/') + 1)) { m_IsPrefab = true, m_Factory = build };
					build(template);
					s_Templates[path] = template;
				}
				return template;
			}
			foreach (string extension in new[] { ".json", ".csv", ".txt" })
			{
				string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + extension);
				if (File.Exists(file)) return new TextAsset(File.ReadAllText(file)) { name = path };
			}
			// Any path under Textures/ yields a blank Texture2D here, where Unity returns null
			// when no such asset exists.
			if (path.StartsWith("Textures/")) return new Texture2D { name = path };
			return null;
		}
		/// <summary>
		/// Does nothing here; Unity frees the asset's memory.
		/// </summary>
		public static void UnloadAsset(Object asset) { }
	}

	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }
		public string text { get; }
	}

	public class Texture : Object { }
	public class Texture2D : Texture { }
	public class RenderTexture : Texture { public static RenderTexture active { get; set; } }
	public class AudioClip : Object { }

	public class Shader : Object { public static void WarmupAllShaders() { } }

	public class Camera : Behaviour
	{
		public RenderTexture targetTexture { get; set; }
		public void Render() { }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public bool isPlaying { get; private set; }
		public float pitch { get; set; } = 1f;
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public void Play(bool withChildren = true) { isPlaying = true; }
		public void Stop(bool withChildren = true) { isPlaying = false; }
		public void Clear(bool withChildren = true) { }
	}

	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
}
