// The host's scene: what Unity loads for Crafting Kingdom - the scene objects, their wiring and the blank placeholder
// prefabs the code loads by path. Used by the host program and by the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;

public static class SceneBuilder
{
	/// <summary>
	/// Run converts game time into frames of this length, so one second is 30 Engine.Tick calls.
	/// </summary>
	public const float FrameTime = 1f / 30f;

	// Every prefab the code loads: path -> the component types of its root.
	static readonly Dictionary<string, Type[]> s_Prefabs = new Dictionary<string, Type[]>
	{
		{ "UIElements/Screens/Screen_MainMenu", new[] { typeof(MainScreen) } },
		{ "UIElements/Screens/Screen_MapView", new[] { typeof(MapViewScreen) } },
		{ "UIElements/Screens/Screen_Location", new[] { typeof(LocationScreen) } },
		{ "UIElements/Screens/Screen_Market", new[] { typeof(MarketScreen) } },
		{ "UIElements/Screens/Screen_Quests", new[] { typeof(QuestsScreen) } },
		{ "UIElements/Screens/Screen_Upgrades", new[] { typeof(UpgradesScreen) } },
		{ "UIElements/Screens/Screen_Boosts", new[] { typeof(BoostsScreen) } },
		{ "UIElements/Screens/Screen_Shop", new[] { typeof(ShopScreen) } },
		{ "UIElements/Screens/Screen_MoreGames", new[] { typeof(MoreGamesScreen) } },
		{ "UIElements/BoostConfirmationWindow", new[] { typeof(BoostConfirmationWindow) } },
		{ "UIElements/BoostInfoWindow", new[] { typeof(BoostInfoWindow) } },
		{ "UIElements/BuildingButton", new[] { typeof(BuildingButton), typeof(UAP_BaseElement) } },
		{ "UIElements/BuildingInfoWindow", new[] { typeof(BuildingInfoWindow) } },
		{ "UIElements/BuyLocationWindow", new[] { typeof(BuyLocationWindow) } },
		{ "UIElements/ConfirmationWindow", new[] { typeof(ConfirmationWindow) } },
		{ "UIElements/ExtendStorageWindow", new[] { typeof(ExtendStorageWindow) } },
		{ "UIElements/HelpWindow", new[] { typeof(HelpWindow) } },
		{ "UIElements/Options/OptionsMenu", new[] { typeof(OptionsMenu) } },
		{ "UIElements/ProductPopup", new[] { typeof(ProductPopup) } },
		{ "UIElements/QuestWindow", new[] { typeof(QuestInfoWindow) } },
		{ "UIElements/RefreshAllInfoWindow", new[] { typeof(RefreshAllInfoWindow) } },
		{ "UIElements/ResetGameWindow", new[] { typeof(ResetGameWindow) } },
		{ "UIElements/RestartAnimationWindow", new[] { typeof(RestartAnimationWindow) } },
		{ "UIElements/WatchAdWindow", new[] { typeof(WatchAdWindow) } },
		{ "UIElements/RateAppWindow", new[] { typeof(RateAppWindow) } },
		{ "UIElements/TutorialWindow", new[] { typeof(TutorialWindow) } },
		{ "UIElements/HelpArrow", new[] { typeof(HelpArrow), typeof(UIWidget) } },
		{ "UIElements/MarketProductButton", new[] { typeof(MarketProductButton) } },
		{ "UIElements/QuestButton", new[] { typeof(QuestButton) } },
		{ "UIElements/UpgradeButton", new[] { typeof(UpgradeButton) } },
		{ "UIElements/AddBuildingButton", new[] { typeof(AddBuildingButton) } },
		{ "UIElements/DebugWindow", new[] { typeof(DebugWindow) } },
		{ "UIElements/BuildingProductButton", new[] { typeof(BuildingProductButton), typeof(UIToggle), typeof(UIButton) } },
		{ "UIElements/Options/LanguageButton", new[] { typeof(LanguageButton) } },
		{ "UIElements/QuickBoostButton", new[] { typeof(QuickBoostButton) } },
		{ "UIElements/ShopButton", new[] { typeof(ShopButton) } },
		{ "UIElements/UpgradeEntry", new[] { typeof(UpgradeEntry) } },
		{ "Particles/BuildingUnlockFX", new[] { typeof(RenderQueueModifier) } },
	};

	// GameObject fields that point at a registered prefab rather than a blank child.
	static readonly Dictionary<string, string> s_PrefabFields = new Dictionary<string, string>
	{
		{ "m_AddBuildingButtonPrefab", "UIElements/AddBuildingButton" },
	};

	// Components that code fetches with GetComponent from a field's object: field name -> extra component.
	static readonly Dictionary<string, Type> s_FieldExtras = new Dictionary<string, Type>
	{
		{ "m_BuyLocationButton", typeof(UAP_BaseElement) },
		{ "m_SaleSlider", typeof(UIWidget) },
		{ "m_SliderThumb", typeof(UIWidget) },
	};

	/// <summary>
	/// Each value gets a LocationButton child of GameWorld, named after the value and created in
	/// this order.
	/// </summary>
	static readonly Database.LocationTypes[] s_MapLocations =
	{
		Database.LocationTypes.City, Database.LocationTypes.Castle, Database.LocationTypes.Lumberyard, Database.LocationTypes.Farm,
		Database.LocationTypes.Quarry, Database.LocationTypes.Furnace, Database.LocationTypes.Blacksmith, Database.LocationTypes.Mine,
		Database.LocationTypes.Workshop, Database.LocationTypes.Jeweler,
	};

	static HashSet<Type> s_PrefabRoots;

	/// <summary>Empties the engine, points the save folder at dataFolder and loads the game's scene (one frame not yet run).</summary>
	public static void Build(string dataFolder)
	{
		// Build can be called repeatedly, for example once per test, because the engine is emptied
		// first.
		Engine.Reset();
		// The folder is made absolute against the current directory at build time.
		Application.persistentDataPath = Path.GetFullPath(dataFolder);
		s_PrefabRoots = new HashSet<Type>(s_Prefabs.Values.SelectMany(types => types.Take(1)));
		foreach (KeyValuePair<string, Type[]> prefab in s_Prefabs)
		{
			Type[] types = prefab.Value;
			// Registers a builder for each path. It adds the entry's types to a root and then
			// fills their fields. Each lambda captures its own entry's types array.
			Resources.Register(prefab.Key, root => { foreach (Type t in types) root.AddComponent(t); Fill(root, 0); });
		}

		GameObject scene = new GameObject("Scene");
		// The scene stays inactive while assembled and is activated only at the end. Under Unity's
		// rules, no component's Awake or OnEnable then runs on a half-built scene.
		scene.SetActive(false);

		GameObject ui = Child(scene, "UI");
		Child(ui, "UIRoot").AddComponent<UIRoot>();
		ScreenSystem screens = ui.AddComponent<ScreenSystem>();

		GameObject world = Child(scene, "GameWorld");
		world.AddComponent<GameWorld>();
		foreach (Database.LocationTypes location in s_MapLocations)
		{
			GameObject button = Child(world, location.ToString());
			LocationButton locationButton = button.AddComponent<LocationButton>();
			locationButton.m_Location = location;
			// Fill must run before the label text is set, because m_LocationName is only created
			// here as a blank child.
			Fill(button, 0);
			locationButton.m_LocationName.text = location.ToString();
		}
		Fill(world, 0);
		// Assigned before the UI is filled. Fill only sets null fields, so the ScreenSystem points
		// at the real GameWorld rather than a blank child.
		screens.m_GameWorld = world;
		Fill(ui, 0);

		GameObject database = Child(scene, "Database");
		database.AddComponent<Database>();
		// Game data is loaded into Database before the gameplay objects are created.
		LoadGameData(database);

		GameObject gameplay = Child(scene, "Gameplay");
		Gameplay game = gameplay.AddComponent<Gameplay>();
		// These components are assigned before Fill(gameplay), so Fill finds the fields set. It
		// does not replace them with blank children.
		game.m_BoostsAndUpgrades = gameplay.AddComponent<BoostManagement>();
		game.m_DailyPunchCard = gameplay.AddComponent<DailyPunchCard>();
		game.m_AdMobAds = gameplay.AddComponent<AdMobAds>();
		Fill(gameplay, 0);

		Child(scene, "SaveGame").AddComponent<SaveGame>();
		Child(scene, "TipsManagement").AddComponent<TipsManagement>();
		GameObject audio = Child(scene, "GameAudio");
		audio.AddComponent<AudioSource>();
		audio.AddComponent<GameAudio>();
		Child(scene, "IAPSystem").AddComponent<IAPSystem>();
		Child(scene, "PlayerOnlineServices").AddComponent<PlayerOnlineServices>();
		Child(scene, "BuildingButtonPool").AddComponent<BuildingButtonPool>();
		// A second pass over every top-level object, including those already filled. Set fields
		// and non-empty arrays are skipped, so only fields still empty get blanks.
		foreach (Transform child in scene.transform) Fill(child.gameObject, 0);

		scene.SetActive(true);
	}

	/// <summary>Runs the frames of the given game time.</summary>
	public static void Run(float seconds)
	{
		// Frames = round(seconds / FrameTime). For example, 0.1 s gives 3 frames, while 0 or a
		// negative time gives none. The loop also stops early once quit is requested.
		for (int frame = Mathf.RoundToInt(seconds / FrameTime); frame > 0 && !Engine.QuitRequested; frame--) Engine.Tick(FrameTime);
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	/// <summary>Gives every empty public or [SerializeField] engine-object field of the object's components a blank child.</summary>
	static void Fill(GameObject go, int depth)
	{
		foreach (Component component in go.GetComponents<Component>().ToArray())
		{
			if (component is Transform) continue;
			// Walks from the concrete type up to, but not including, MonoBehaviour or Component,
			// reading each class's own fields. This walk is what reaches private [SerializeField]
			// fields declared in base classes.
			for (Type t = component.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component) && t != null; t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!field.IsPublic && !field.IsDefined(typeof(SerializeField))) continue;
					Type type = field.FieldType;
					// Null or empty arrays of blankable elements get four blank children, named
					// after the field plus an index. For example, m_Icons gives Icons0 to Icons3.
					if (type.IsArray && IsBlankable(type.GetElementType()))
					{
						if (((Array)field.GetValue(component))?.Length > 0) continue;
						Array array = Array.CreateInstance(type.GetElementType(), 4);
						for (int i = 0; i < 4; i++) array.SetValue(Blank(go, field.Name + i, type.GetElementType(), depth), i);
						field.SetValue(component, array);
					}
					else if (IsBlankable(type) && (UnityEngine.Object)field.GetValue(component) == null)
					{
						if (s_PrefabFields.TryGetValue(field.Name, out string path)) field.SetValue(component, Resources.Load(path));
						else field.SetValue(component, Blank(go, field.Name, type, depth));
					}
				}
			}
			// Each component that has both the tween field and the method gets the method called
			// when the tween finishes. For example, BoostsScreen.OnBack plays m_FadeOutTween, and
			// its end then runs GoToNextScreen.
			Wire(component, "m_FadeOutTween", "GoToNextScreen");
			Wire(component, "m_ClosingTween", "CloseTweenDone");
			// The popup's tween plays from the start, as the prefab has it, and removes the popup when it ends.
			Wire(component, "m_RotationTween", "FadedOut");
			if (component is ProductPopup popup) popup.m_RotationTween.enabled = true;
		}
	}

	static bool IsBlankable(Type type)
	{
		// GameObjects and concrete component types can be blanked, except prefab roots. Abstract
		// types cannot be added as components.
		return (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) && !type.IsAbstract && !s_PrefabRoots.Contains(type);
	}

	static object Blank(GameObject parent, string fieldName, Type type, int depth)
	{
		// The child takes the field name without its "m_" prefix, e.g. m_TimeLabel becomes
		// "TimeLabel". This is the name that Program's Find specs use.
		GameObject child = Child(parent, fieldName.StartsWith("m_") ? fieldName.Substring(2) : fieldName);
		// The extra component goes on the same child, ahead of the field's own component, so game
		// code calling GetComponent on it finds it.
		if (s_FieldExtras.TryGetValue(fieldName, out Type extra)) child.AddComponent(extra);
		// GameObject and Transform fields get the bare child, with nothing further filled.
		if (type == typeof(GameObject)) return child;
		if (type == typeof(Transform)) return child.transform;
		Component component = child.AddComponent(type);
		// Recursion stops at depth 3. Blank components made by a depth-3 fill keep their own
		// fields empty, which also ends chains of types whose fields refer to each other.
		if (depth < 3) Fill(child, depth + 1);
		return component;
	}

	static void Wire(Component component, string tweenField, string method)
	{
		FieldInfo field = component.GetType().GetField(tweenField, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		// The tween field and the method may have any visibility. The field's value must be a
		// non-null UITweener.
		if (field != null && field.GetValue(component) is UITweener tween && component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null)
			EventDelegate.Add(tween.onFinished, new EventDelegate((MonoBehaviour)component, method));
	}

	/// <summary>The components Unity's scene holds for Database, from Resources/GameData.json: root field -> component type -> entries.</summary>
	static void LoadGameData(GameObject database)
	{
		Database db = database.GetComponent<Database>();
		// The JSON is read in nested levels. Each top-level key names a public Database field.
		// Each value maps component type names to arrays of entries.
		JObject data = JObject.Parse(((TextAsset)Resources.Load("GameData")).text);
		foreach (KeyValuePair<string, JToken> root in data)
		{
			// The child object's name is the key without its first two characters.
			GameObject rootObject = Child(database, root.Key.Substring(2));
			typeof(Database).GetField(root.Key).SetValue(db, rootObject);
			foreach (KeyValuePair<string, JToken> components in (JObject)root.Value)
			{
				// The type name is resolved in the game's assembly. Each entry becomes a new
				// component whose fields JsonUtility overwrites from that entry's JSON.
				Type type = typeof(Database).Assembly.GetType(components.Key);
				foreach (JToken entry in components.Value)
					JsonUtility.FromJsonOverwrite(entry.ToString(), rootObject.AddComponent(type));
			}
		}
	}
}
