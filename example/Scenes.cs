// The host's part: builds in code the scenes, prefabs and class data that Unity would load from the game's
// scene and resource files. Engine scenes are not written; each reference a scene would set is filled with a
// blank placeholder named after its field, arrays sized as the code indexes them.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class Scenes
{
	public const int ClassCount = 8, CarsPerClass = 6, OpponentsPerClass = 4, Pips = 18;

	static readonly Dictionary<string, int> sizes = new Dictionary<string, int> {
		{ "splashes", 3 }, { "wheels", 4 }, { "frontWheels", 2 }, { "rearWheels", 2 }, { "drivingCams", 4 },
		{ "spawnPoint", 4 }, { "scoreboard_reaction", 2 }, { "classButtons", ClassCount },
		{ "garage_carButtons", CarsPerClass }, { "colours", 10 }, { "checkboxes", 4 }, { "skidSmokeMaterials", 2 },
		{ "enginePips", Pips }, { "superchargerPips", Pips }, { "tirePips", Pips },
		{ "preview_enginePips", Pips }, { "preview_superchargerPips", Pips }, { "preview_tirePips", Pips },
		{ "labels", 5 }, { "anims", 5 }, { "flameFrames", 14 },
	};

	// Components that the scene holds once: a field of one of these types points at the scene's object.
	static readonly Dictionary<Type, Component> shared = new Dictionary<Type, Component>();
	static bool prefab;
	// Fields the code sets itself, which the scene leaves empty.
	static readonly HashSet<string> empty = new HashSet<string> { "soundContrllr" };

	public static void Register()
	{
		Engine.RegisterLayer("player car", 10);
		Engine.RegisterLayer("NPC car", 11);
		Engine.RegisterLayer("NPC shute col", 12);
		Engine.RegisterLayer("16 player funnel", 13);
		Engine.RegisterScene("loader", BuildLoader);
		Engine.RegisterScene("Main", BuildMain);
		RegisterResources();
	}

	static void BuildLoader()
	{
		Begin(false);
		Make("loader", null, typeof(UIGameLoader));
		FillScene();
	}

	static void BuildMain()
	{
		Begin(false);
		Make("LightTree", null, typeof(LightTreeController));
		GameObject multiplayer = Make("_multiplayer", null, typeof(PhotonView), typeof(UIMultiplayerController));
		// The lobby's opponent panel (a prefab in the game): copied once per other player, so its type is not shared.
		GameObject lobbyTemplate = Make("lobbyTemplate", multiplayer.transform);
		Fill(lobbyTemplate.AddComponent<UIPlayerInfoPanel>(), lobbyTemplate, 0);
		multiplayer.GetComponent<UIMultiplayerController>().lobbyTemplate = lobbyTemplate;
		Make("multiplayerHUDMessage", null, typeof(UIMultiplayerHUDMessage));
		Make("gameServices", null, typeof(GameServices)).GetComponent<GameServices>().achievements = Achievements();
		Make("purchaseManager", null, typeof(PurchaseManager)).GetComponent<PurchaseManager>().items = Items();
		Make("houseAdvert", null, typeof(HouseAdvertController));
		Make("gestures", null, typeof(GestureListener));
		Make("uiRoot", null, typeof(UIResizePerDevice));
		GameObject skid = Make("skidmarks", null, typeof(MeshFilter), typeof(MeshRenderer), typeof(Skidmarks));
		Make("smoke", skid.transform, typeof(ParticleEmitter), typeof(ParticleRenderer));
		CamController cams = Make("cams", null, typeof(CamController)).GetComponent<CamController>();
		Type[] camTypes = { typeof(CAMSmoothFollow), typeof(CAMdriver), typeof(CAMSpringyFollow), typeof(CAMTopView) };
		cams.drivingCams = new GameObject[camTypes.Length];
		for (int i = 0; i < camTypes.Length; i++)
			cams.drivingCams[i] = Make(camTypes[i].Name, cams.transform, typeof(Camera), camTypes[i]);
		cams.mainMenuCam = Make("mainMenuCam", cams.transform, typeof(Camera), typeof(CAMStore));
		cams.storeCam = Make("storeCam", cams.transform, typeof(Camera), typeof(CAMStore));
		cams.multiplayerMenuCam = Make("multiplayerMenuCam", cams.transform, typeof(Camera), typeof(CAMStore));
		cams.multiplayerIntroCam = Make("CAM_multiplayerIntro", cams.transform, typeof(Camera), typeof(CAM_multiplayerIntro)).GetComponent<CAM_multiplayerIntro>();
		UIController ui = Make("_interface", null, typeof(UIController)).GetComponent<UIController>();
		GameObject manager = Make("_manager", null, typeof(Manager));
		manager.GetComponent<Manager>().removeAdsPrice = 5000;
		manager.GetComponent<Manager>().classes = ClassData();
		FillScene();
		MenuParts(ui);
		// The lobby panel holds the opponent list and its message.
		UIMultiplayerController mp = multiplayer.GetComponent<UIMultiplayerController>();
		mp.lobbyMenu.opponentList = mp.opponentListParent.gameObject;
		mp.opponentListParent.transform.parent = mp.opponentsLabelMessage.transform.parent = mp.lobbyMenu.transform;
		// One rematch panel, in the race results; its two buttons carry their labels.
		UnityEngine.Object.DestroyImmediate(mp.rematchPanel.gameObject);
		UIMultiplayerRematchPanel rematch = mp.rematchPanel = ui.raceinfoPanel.multiplayerRematchPanel;
		rematch.nextRoundBtnLabel.transform.parent = rematch.nextRoundButton.transform;
		new GameObject("takeWinLabel").AddComponent<UILabel>().transform.parent = rematch.takeWinButton.transform;
		// The credits animation (a prefab in the game) shows the amount on its label and plays its tween.
		new GameObject("amount").AddComponent<UILabel>().transform.parent = ui.addCreditsAnimPrefab.transform;
		ui.addCreditsAnimPrefab.AddComponent<TweenScale>().enabled = false;
		foreach (Camera c in cams.GetComponentsInChildren<Camera>())
			c.gameObject.SetActive(false);
	}

	// What the menus' scene objects carry: the options checkboxes' messages, the tutorial overlays stepping on,
	// the garage's upgrades button around its label, the helmet sprites, the pip colours, and dialog boxes that
	// scale in when played forward and out when played back.
	static void MenuParts(UIController ui)
	{
		ui.enginePipActive = ui.SuperchargerPipActive = ui.tiresPipActive = Color.green;
		ui.enginePipInactive = ui.SuperchargerPipInactive = ui.tiresPipInactive = Color.grey;
		ui.pipDisabled = Color.black;
		ui.pipBlueprinting = Color.blue;
		foreach (TweenScale box in new[] { ui.confirmation_box, ui.notEnoughCredits_box, ui.upgrades_box }) {
			box.from = box.transform.localScale = Vector3.zero;
			box.duration = 0.2f;
			box.enabled = false;
		}
		string[] boxes = { "gamecenterCHECKBOX", "helpCHECKBOX", "soundCHECKBOX", "vibrationCHECKBOX" };
		for (int i = 0; i < boxes.Length; i++) {
			ui.checkboxes[i].eventReceiver = ui.gameObject;
			ui.checkboxes[i].functionName = boxes[i];
		}
		GameObject[] overlays = { ui.tutorial, ui.tutorialB, ui.tutorialC };
		for (int i = 0; i < overlays.Length; i++)
			overlays[i].AddComponent<TutorialController>().nextTutorial = i + 1 < overlays.Length ? overlays[i + 1] : null;
		GameObject upgrades = Make("upgradesBTN", ui.transform, typeof(BoxCollider), typeof(UIButtonMessage));
		upgrades.GetComponent<UIButtonMessage>().target = ui.gameObject;
		upgrades.GetComponent<UIButtonMessage>().functionName = "upgrades_open";
		ui.upgrades_btntext.transform.parent = upgrades.transform;
		for (int i = 0; i < 10; i++)
			ui.helmetAtlases[0].spriteList.Add(new UIAtlas.Sprite { name = i.ToString("00") });
	}

	static void FillScene()
	{
		foreach (Component c in UnityEngine.Object.FindObjectsOfType(typeof(Component)))
			Fill(c, c.gameObject, 0);
	}

	// A GameObject with the given components; each component type is shared by the scene's fields.
	static GameObject Make(string name, Transform parent, params Type[] components)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
			go.transform.parent = parent;
		foreach (Type t in components)
			shared[t] = go.AddComponent(t);
		return go;
	}

	// Fills each empty serialized reference of a game script with a placeholder named after its field.
	static void Fill(object target, GameObject owner, int depth)
	{
		if (target == null || depth > 4 || target.GetType().Assembly == typeof(GameObject).Assembly)
			return;
		for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType) {
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
				if ((!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || empty.Contains(f.Name))
					continue;
				object value = f.GetValue(target);
				bool hidden = f.GetCustomAttribute<HideInInspector>() != null;
				if (f.FieldType.IsArray) {
					Type e = f.FieldType.GetElementType();
					Array a = value as Array;
					if (a == null || a.Length == 0) {
						int n;
						a = Array.CreateInstance(e, sizes.TryGetValue(f.Name, out n) ? n : 8);
						f.SetValue(target, a);
					}
					for (int i = 0; i < a.Length && !hidden; i++)
						if (a.GetValue(i) == null || (a.GetValue(i) is UnityEngine.Object && (UnityEngine.Object)a.GetValue(i) == null))
							a.SetValue(Placeholder(e, f.Name + i, owner, depth, false), i);
						else if (IsData(e))
							Fill(a.GetValue(i), owner, depth + 1);
				} else if (f.FieldType == typeof(string)) {
					if (value == null)
						f.SetValue(target, string.Empty);
				} else if (value == null || (value is UnityEngine.Object && (UnityEngine.Object)value == null)) {
					if (!hidden || !typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType))
						f.SetValue(target, Placeholder(f.FieldType, f.Name, owner, depth, true));
				} else if (IsData(f.FieldType) && f.FieldType.IsClass) {
					Fill(value, owner, depth + 1);
				}
			}
		}
	}

	static bool IsData(Type t)
	{
		return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(UnityEngine.Object).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly;
	}

	static object Placeholder(Type t, string name, GameObject owner, int depth, bool useShared)
	{
		Component c;
		if (name == "Game_Brain")
			return GameObject.Find("_manager");
		if (t == typeof(GameObject)) {
			// Made without Make: a placeholder's components are not the scene's shared ones.
			GameObject go = new GameObject(name);
			go.transform.parent = owner.transform;
			go.AddComponent<MeshRenderer>();
			go.AddComponent<MeshFilter>();
			if (!prefab)
				go.AddComponent<BoxCollider>();
			if (name.StartsWith("flameLight"))
				go.AddComponent<Light>();
			if (name == "loading")
				go.AddComponent<TweenColor>();
			return go;
		}
		if (t == typeof(Transform))
			return Make(name, prefab ? owner.transform : null).transform;
		if (typeof(Component).IsAssignableFrom(t)) {
			if (useShared && shared.TryGetValue(t, out c) && c != null)
				return c;
			c = new GameObject(name).AddComponent(t);
			if (!prefab)
				c.gameObject.AddComponent<BoxCollider>();
			if (c is UIImageButton)
				((UIImageButton)c).target = c.gameObject.AddComponent<UISprite>();
			c.transform.parent = owner.transform;
			Fill(c, c.gameObject, depth + 1);
			return c;
		}
		if (t == typeof(Material))
			return new Material(Shader.Find("Diffuse")) { name = name, mainTexture = new Texture2D(1, 1) };
		if (typeof(UnityEngine.Object).IsAssignableFrom(t)) {
			UnityEngine.Object o = (UnityEngine.Object)Activator.CreateInstance(t);
			o.name = name;
			return o;
		}
		if (t == typeof(string))
			return name;
		if (IsData(t) && t.GetConstructor(Type.EmptyTypes) != null) {
			object data = Activator.CreateInstance(t);
			Fill(data, owner, depth + 1);
			return data;
		}
		return null;
	}

	static void Begin(bool asPrefab)
	{
		shared.Clear();
		prefab = asPrefab;
	}

	// The store's goods: four credit packs, remove-ads and unlock-everything, as UIBuyCash shows them.
	static List<Purchase> Items()
	{
		List<Purchase> items = new List<Purchase>();
		int[] credits = { 5000, 15000, 40000, 100000 };
		for (int i = 0; i < credits.Length; i++)
			items.Add(new Purchase { name = credits[i] + " credits", productIdentifier = "credits_" + i, goodsQuantity = credits[i] });
		items.Add(new Purchase { name = "remove ads", type = Purchase.iapType.nonConsumable, productIdentifier = "remove_ads", goodsType = Purchase.GoodsType.removeAds });
		items.Add(new Purchase { name = "unlock everything", type = Purchase.iapType.nonConsumable, productIdentifier = "unlock_everything", goodsType = Purchase.GoodsType.unlockEverything });
		return items;
	}

	// One Play Games achievement per racing class, as GameServices unlocks them for purchased classes.
	static List<GameServices.Achievement> Achievements()
	{
		List<GameServices.Achievement> list = new List<GameServices.Achievement>();
		for (int i = 0; i < ClassCount; i++)
			list.Add(new GameServices.Achievement { name = "CLASS" + i, playGameServicesId = "ACHIEVEMENT_CLASS" + i + "_ID" });
		return list;
	}

	// Class data in its plainest form: eight classes of six cars each, prices rising with the class.
	static racingCatagory[] ClassData()
	{
		racingCatagory[] classes = new racingCatagory[ClassCount];
		for (int i = 0; i < ClassCount; i++) {
			racingCatagory k = classes[i] = new racingCatagory();
			k.name = "CLASS" + i;
			k.trackName = "TRACK" + i;
			k.price = i < 3 ? 0 : 10000 * i;
			k.levelRequiredToUnlock = 5;
			k.difficultyLevelCap = 10;
			k.trackDifficultyFactor = 0.01f;
			k.difficultyAfterCap = 0.005f;
			k.basePrizeCredits = new int[] { 0, 100 * (i + 1), 200 * (i + 1), 400 * (i + 1), 1000 * (i + 1), 0 };
			k.prizeCurves = new float[] { 0, 1, 2, 4, 10, 0 };
			k.burnoutLength = 1.5f;
			k.cars = new carBaseClass[CarsPerClass];
			for (int c = 0; c < CarsPerClass; c++) {
				carBaseClass car = k.cars[c] = new carBaseClass();
				car.name = k.name + " car " + c;
				car.prefabID = c;
				car.liveryID = c;
				car.windowLiveryID = c;
				car.price = 2000 * c * (i + 1);
				car.upgradePriceBase = 500 * (i + 1);
				car.upgradePriceIncrease = 100;
				car.engineUpgradePower = 0.05f;
				car.superchargerUpgradePower = 0.05f;
				car.baseEnginePower = 2.8f + 0.2f * i;
				car.baseDialInTime = 13f - i;
				car.userDialInTime = car.baseDialInTime;
			}
			k.opponents = new opponentBaseClass[OpponentsPerClass];
			for (int o = 0; o < OpponentsPerClass; o++) {
				opponentBaseClass op = k.opponents[o] = new opponentBaseClass();
				op.name = "DRIVER " + i + "." + o;
				op.prefabID = o;
				op.liveryID = o;
				op.reaction_min = 0.15f;
				op.reaction_max = 0.4f;
				op.engine_min = 2.6f + 0.2f * i;
				op.engine_max = 2.9f + 0.2f * i;
			}
		}
		return classes;
	}

	static void RegisterResources()
	{
		for (int i = 0; i < ClassCount; i++) {
			string k = "CLASS" + i;
			Resources.Register("TRACK" + i, Track);
			Resources.Register("trailer " + i.ToString("00"), new Texture2D(1, 1));
			Resources.Register("truck " + i.ToString("00"), new Texture2D(1, 1));
			for (int c = 0; c < CarsPerClass; c++) {
				Resources.Register(k + " CAR" + c.ToString("00"), PlayerCar);
				Resources.Register(k + " LIVERY" + c.ToString("00"), new Texture2D(1, 1));
				Resources.Register(k + " GLASS" + c.ToString("00"), new Texture2D(1, 1));
			}
			for (int o = 0; o < OpponentsPerClass; o++)
				Resources.Register(k + " NPC" + o.ToString("00"), OpponentCar);
		}
		Resources.Register("garage prefab", Garage);
	}

	// The garage: its trailer and truck parts are painted, so each renderer has a material.
	static GameObject Garage()
	{
		GarageController garage = Prefab("garage prefab", typeof(GarageController)).GetComponent<GarageController>();
		foreach (GameObject[] parts in new[] { garage.trailer_parts, garage.truck_parts })
			foreach (GameObject part in parts)
				part.renderer.sharedMaterial = new Material(Shader.Find("Diffuse")) { name = part.name };
		return garage.gameObject;
	}

	static GameObject Prefab(string name, params Type[] components)
	{
		Begin(true);
		GameObject go = Make(name, null, components);
		foreach (Component c in go.GetComponents<Component>())
			Fill(c, go, 0);
		return go;
	}

	// A straight strip: two lanes along +z, the finish line 402 m (a quarter mile) ahead.
	static GameObject Track()
	{
		Begin(true);
		GameObject track = Make("track", null);
		TrackInit init = track.AddComponent<TrackInit>();
		init.spawnPoint = new Transform[4];
		for (int i = 0; i < 4; i++) {
			init.spawnPoint[i] = Make("spawnPoint" + i, track.transform).transform;
			init.spawnPoint[i].position = new Vector3(i % 2 == 0 ? -2f : 2f, 0f, 0f);
		}
		Make("finish line", track.transform).transform.position = new Vector3(0f, 0f, 402f);
		string[] markers = { "cam LookAt", "lookForward null", "cam LookAt reset", "CAM smotth follow pos", "CAM springy pos",
			"CAM topView lookAt", "CAM topView pos", "CAM driver lookAt", "CAM driver pos 2" };
		foreach (string m in markers)
			Make(m, track.transform);
		// The follow camera looks down the strip (at its end) until it is back behind the 150 ft beam.
		track.transform.Find("lookForward null").position = new Vector3(0f, 0f, 402f);
		track.transform.Find("cam LookAt reset").position = new Vector3(0f, 0f, 45.7f);
		for (int lane = 0; lane < 2; lane++) {
			GameObject sensor = Make("centreline " + lane, track.transform, typeof(BoxCollider), typeof(CentrelineSensor));
			sensor.GetComponent<BoxCollider>().isTrigger = true;
			sensor.GetComponent<BoxCollider>().size = new Vector3(0.2f, 2f, 400f);
			sensor.transform.position = new Vector3(lane == 0 ? -0.2f : 0.2f, 0.5f, 200f);
			sensor.GetComponent<CentrelineSensor>().lane = lane == 0 ? CentrelineSensor.Lane.Left : CentrelineSensor.Lane.Right;
		}
		GameObject roof = Make("roof sensor", track.transform, typeof(BoxCollider), typeof(RoofExplodeSensor));
		roof.GetComponent<BoxCollider>().isTrigger = true;
		roof.transform.position = new Vector3(0f, 6f, 200f);
		Fill(init, track, 0);
		return track;
	}

	static GameObject PlayerCar()
	{
		GameObject car = Car("car", typeof(SoundController), typeof(VehicleEnginePlayer));
		VehicleEnginePlayer v = car.GetComponent<VehicleEnginePlayer>();
		v.hasParachute = true;
		v.hasFlames = true;
		// Air drag along the strip as the opponent's, so both cars reach the same top speed from the same power.
		v.dragMultiplier.z = 1f;
		v.wheels = Wheels(car.transform);
		Fill(v, car, 0);
		return car;
	}

	static GameObject OpponentCar()
	{
		GameObject car = Car("npc", typeof(NPCSoundController), typeof(VehicleEngineOpponent));
		car.GetComponent<VehicleEngineOpponent>().wheels = Wheels(car.transform);
		Fill(car.GetComponent<VehicleEngineOpponent>(), car, 0);
		return car;
	}

	// Four wheels at the car's corners, front ones steering, rear ones driving: each collider on a pivot
	// (the steering knuckle the code turns) carrying the wheel graphic and its tyre.
	static Wheel[] Wheels(Transform car)
	{
		Wheel[] wheels = new Wheel[4];
		for (int i = 0; i < wheels.Length; i++) {
			Transform pivot = Make("wheel pivot" + i, car).transform;
			pivot.localPosition = new Vector3(i % 2 == 0 ? -0.8f : 0.8f, 0.35f, i < 2 ? 1.4f : -1.4f);
			Wheel w = wheels[i] = new Wheel { driveWheel = i >= 2, steerWheel = i < 2 };
			w.collider = Make("wheel" + i, car, typeof(WheelCollider)).GetComponent<WheelCollider>();
			w.collider.transform.position = pivot.position;
			w.wheelGraphic = Make("wheelGraphic" + i, pivot).transform;
			w.tireGraphic = Make("tireGraphic" + i, w.wheelGraphic).transform;
		}
		return wheels;
	}

	static GameObject Car(string name, Type sound, Type engine)
	{
		Begin(true);
		GameObject car = Make(name, null, typeof(Rigidbody), typeof(BoxCollider), sound, engine);
		car.GetComponent<Rigidbody>().mass = 1000f;
		Fill(car.GetComponent(sound), car, 0);
		return car;
	}
}
