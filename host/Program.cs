// The host: does what Unity does for Crafting Kingdom - loads the scene, runs frames at 30 per second of game time and
// delivers a player's taps, typed one command a line on standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Program
{
	/// <summary>
	/// Method-name prefixes that Print leaves out of an object's tap list. Matching uses
	/// StartsWith, so a whole family is dropped: "Is" hides IsOpen, and "Show" hides ShowWindow.
	/// </summary>
	static readonly string[] s_NotTaps = { "Init", "Update", "LateUpdate", "Get", "Set", "Is", "Has", "Show", "Load", "Save", "Awake", "Start", "OnEnable", "OnDisable", "OnDestroy", "Open" };

	public static void Main(string[] args)
	{
		// The first argument is the save folder. Without one, "save" is used, and Build resolves
		// it against the current directory.
		SceneBuilder.Build(args.Length > 0 ? args[0] : "save");
		// One second of game time (30 frames) runs before the first prompt, so the scene's
		// start-up code and first screen settle before any input is read.
		SceneBuilder.Run(1f);
		Console.WriteLine("Crafting Kingdom is running. Commands: tap OBJECT METHOD [ARG], press OBJECT, key KEYCODE, wait SECONDS, show, quit");
		string line;
		// The loop ends when the game requests quit, when standard input ends (ReadLine returns
		// null), or on a "quit" line.
		while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
		{
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) continue;
			if (words[0] == "quit") break;
			try
			{
				// Execute returns the game time to run next. For example, "wait 2.5" becomes 2.5 /
				// (1/30) = 75 frames in Run.
				float seconds = Execute(words);
				SceneBuilder.Run(seconds);
			}
			catch (Exception e)
			{
				// Game methods called through reflection throw TargetInvocationException, so the
				// inner exception's message is printed instead. Errors from the frames run
				// afterwards are caught here too, and the loop goes on.
				Console.WriteLine("! " + (e is TargetInvocationException t ? t.InnerException : e).Message);
			}
		}
		Engine.Shutdown();
	}

	/// <summary>Carries out one command; returns the game time to run after it.</summary>
	public static float Execute(string[] words)
	{
		// A command missing its argument throws IndexOutOfRangeException on words[1], and Main
		// prints it like any other error.
		switch (words[0])
		{
			case "tap":
				WaitForInput();
				Tap(Find(words[1]), words[2], words.Length > 3 ? string.Join(" ", words.Skip(3)) : null);
				return 1f;
			case "press":
				WaitForInput();
				GameObject pressed = Find(words[1]);
				// Only the press-down event (true) is sent; no release follows. If the object has
				// no onPress handler, nothing happens.
				UIEventListener.Get(pressed).onPress?.Invoke(pressed, true);
				return 1f;
			case "key":
				// Key names are parsed ignoring case, so "escape" gives KeyCode.Escape.
				Input.Press((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
				return 1f;
			case "wait":
				// The invariant culture makes "0.5" parse the same under every locale.
				return float.Parse(words[1], CultureInfo.InvariantCulture);
			case "show":
				Show();
				return 0f;
			default:
				throw new ArgumentException("unknown command " + words[0]);
		}
	}

	/// <summary>While a screen changes, NGUI's UI camera takes no touches: a player's tap waits for it.</summary>
	static void WaitForInput()
	{
		// Waits at most 300 frames (10 seconds of game time) for the UI camera. If it is still
		// disabled after that, the tap goes ahead anyway.
		for (int frame = 0; frame < 300 && !ScreenSystem.Instance.m_2DUICamera.enabled; frame++) Engine.Tick(SceneBuilder.FrameTime);
	}

	/// <summary>An active object by name, path "parent/child", or "name#2" for the second of that name.</summary>
	public static GameObject Find(string spec)
	{
		// Example: "Grid/Button#2" gives parts ["Grid", "Button#2"], then last = "Button" and
		// wanted = 2. A non-number after '#' makes int.Parse throw.
		string[] parts = spec.Split('/');
		string last = parts[parts.Length - 1];
		int wanted = 1;
		int hash = last.IndexOf('#');
		if (hash >= 0) { wanted = int.Parse(last.Substring(hash + 1)); last = last.Substring(0, hash); }
		int seen = 0;
		foreach (GameObject go in All())
		{
			if (go.name != last) continue;
			Transform t = go.transform;
			bool pathMatches = true;
			// The path is matched as a suffix of the ancestry, right to left, so it need not start
			// at a root. Running out of parents fails the match.
			for (int i = parts.Length - 2; i >= 0 && pathMatches; i--)
			{
				t = t.parent;
				pathMatches = t != null && t.name == parts[i];
			}
			// Matches are counted in the order All yields objects: each root's hierarchy in turn,
			// parents before children.
			if (pathMatches && ++seen == wanted) return go;
		}
		throw new ArgumentException("no active object " + spec);
	}

	static IEnumerable<GameObject> All()
	{
		// Copies the roots first, so the lazy query never enumerates Engine.Roots itself while
		// game code runs.
		return Engine.Roots.ToArray().SelectMany(root => root.GetComponentsInChildren<Transform>()).Select(t => t.gameObject);
	}

	public static void Tap(GameObject target, string methodName, string argument)
	{
		// Components are tried in order, and the first one with a public instance method of that
		// name handles the tap.
		foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
		{
			MethodInfo method = behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
				.Where(m => m.Name == methodName).OrderBy(m => m.GetParameters().Length == (argument == null ? 0 : 1) ? 0 : 1).FirstOrDefault();
			if (method == null) continue;
			// Only the first parameter takes the converted argument. Every other parameter, and
			// the first when no argument is given, gets its declared default value.
			object[] args = method.GetParameters().Select((p, i) => i == 0 && argument != null ? Convert(argument, p.ParameterType) : p.DefaultValue).ToArray();
			method.Invoke(behaviour, args);
			return;
		}
		throw new ArgumentException(target.name + " has no tap " + methodName);
	}

	static object Convert(string argument, Type type)
	{
		// Conversion by target type: strings as they are; enums ignoring case; GameObjects and
		// components through the Find spec syntax; anything else through ChangeType with the
		// invariant culture, e.g. "3" to int.
		if (type == typeof(string)) return argument;
		if (type.IsEnum) return Enum.Parse(type, argument, true);
		if (type == typeof(GameObject)) return Find(argument);
		if (typeof(Component).IsAssignableFrom(type)) return Find(argument).GetComponent(type);
		return System.Convert.ChangeType(argument, type, CultureInfo.InvariantCulture);
	}

	/// <summary>Prints the screen as text: the open screen, then each active object with its labels and taps.</summary>
	public static void Show()
	{
		Console.WriteLine("Screen: " + ScreenSystem.GetCurrentScreenID());
		Print(ScreenSystem.Instance.gameObject, 0);
		Print(GameWorld.Instance.gameObject, 0);
	}

	static void Print(GameObject go, int depth)
	{
		// An inactive object hides its whole subtree.
		if (!go.activeInHierarchy) return;
		List<string> texts = go.GetComponents<UILabel>().Where(l => !string.IsNullOrEmpty(l.text)).Select(l => "\"" + l.text + "\"").ToList();
		// A tap is a public void instance method with at most one required parameter. It must be
		// declared in the game's own assembly, but not by GameScreen, and must not start with an
		// excluded prefix. Inherited methods count, and names are listed once.
		List<string> taps = go.GetComponents<MonoBehaviour>()
			.SelectMany(b => b.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
			.Where(m => m.ReturnType == typeof(void) && !m.IsSpecialName && m.GetParameters().Count(p => !p.IsOptional) <= 1
				&& m.DeclaringType.Assembly == typeof(Gameplay).Assembly && m.DeclaringType != typeof(GameScreen) && !s_NotTaps.Any(m.Name.StartsWith))
			.Select(m => m.Name).Distinct().ToList();
		bool printed = texts.Count > 0 || taps.Count > 0;
		if (printed)
			Console.WriteLine(new string(' ', depth * 2) + go.name + (texts.Count > 0 ? " " + string.Join(" ", texts) : "") + (taps.Count > 0 ? "  taps: " + string.Join(", ", taps) : ""));
		// Objects with nothing to print take no indentation level, so their children line up with
		// the nearest printed ancestor.
		foreach (Transform child in go.transform) Print(child.gameObject, printed ? depth + 1 : depth);
	}
}
