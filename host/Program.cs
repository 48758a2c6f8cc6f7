// The start: does what the Unity player does with the game's one scene, and no more.
// It builds the scene's roots with the components the game's code shows they carry, wires the
// inspector links, wakes them as a scene load does, then runs the engine stand-in's frames until
// the game calls Application.Quit or the frame limit (first argument, default 3000) is reached.
// Settings: EARTH_DATA_DIR names the data folder (Application.persistentDataPath lives under it).
using System;
using UnityEngine;

public static class Program
{
	static int Main(string[] args)
	{
		int maxFrames = args.Length > 0 ? int.Parse(args[0]) : 3000;
		// Frames take real time, so the game's HTTP requests and timeouts behave as on a device.
		EngineLoop.Paced = true;

		// The game's soft reset (Application.LoadLevel) builds the scene again.
		EngineLoop.LevelLoader = LoadScene;
		LoadScene();
		int frames = EngineLoop.Run(maxFrames);
		Console.WriteLine(EngineLoop.QuitRequested
			? $"[host] the game quit after {frames} frames"
			: $"[host] stopped at the frame limit ({frames} frames)");
		return 0;
	}

	/// <summary>
	/// The scene: the root "System" with the game's managers, the groups that Scene switches on
	/// step by step, and the roots the code finds by name. "UI" is made by nguiMng from its prefab.
	/// </summary>
	public static void LoadScene()
	{
		GameObject system = new GameObject("System");
		system.SetActive(false);

		system.AddComponent<FirstScript>();
		system.AddComponent<DynamicScriptMng>();
		system.AddComponent<system>();
		system.AddComponent<SessionMng>();
		system.AddComponent<msgMng>();
		nguiMng ngui = system.AddComponent<nguiMng>();
		ngui.prefabUI = UIPrefab();
		ngui.prefabPanel = GameObject.CreatePlaceholder("Panel");
		ngui.prefabFade = GameObject.CreatePlaceholder("Fade");
		ngui.prefabSprite = GameObject.CreatePlaceholder("Sprite");
		system.AddComponent<euiSceneMng>();
		system.AddComponent<uiCameraMng>();
		system.AddComponent<WwwUtil>();
		system.AddComponent<ExternalMng>();
		system.AddComponent<AssetSynchronizer>();
		system.AddComponent<FileExtractor>();
		system.AddComponent<dbEncryptFileMap>();
		system.AddComponent<ECPNManager>();
		system.AddComponent<NotificationMng>();
		system.AddComponent<GarbageCollector>();

		Scene scene = system.AddComponent<Scene>();
		scene.ASSET_FLOW_OBJ_DB = Group(system, "DB");
		scene.ASSET_FLOW_OBJ_SOUNDMNG = Group(system, "SoundMng");
		scene.ASSET_FLOW_OBJ_SOUNDMNG.AddComponent<SoundMng>();
		scene.ASSET_FLOW_OBJ_MNGS = Group(system, "Mngs");
		scene.ASSET_FLOW_OBJ_MNGS.AddComponent<LuaMng>().enabled = false;
		scene.ASSET_FLOW_OBJ_CUSTOMEFFECT = Group(system, "CustomEffect");
		scene.ASSET_FLOW_OBJ_CUSTOMEFFECT.AddComponent<CustomEffectMng>();
		scene.ASSET_FLOW_OBJ_DEBUG = Group(system, "Debug");
		scene.ASSET_FLOW_OBJ_CAMJOINT = CamJoint();
		scene.ASSET_FLOW_OBJ_PLANET = Root("Planet");
		scene.ASSET_FLOW_OBJ_TERRAIN = Root("TerrainSystem");
		new GameObject("ObjCloudMng").transform.SetParent(scene.ASSET_FLOW_OBJ_TERRAIN.transform, false);
		scene.ASSET_FLOW_OBJ_TERRAIN.AddComponent<TerrainUpdater>();
		new GameObject("PostEffectCamera", typeof(Camera));
		new GameObject("SkyBoxCam", typeof(Camera));

		// A scene load: every object that is active wakes (Awake, OnEnable); Start follows on the first frame.
		system.SetActive(true);
		// The lobby is a server on this machine (EARTH_LOBBY_URL); the game server's address comes from its reply.
		SessionMng session = system.GetComponent<SessionMng>();
		session.m_lobbyFQDN_HTTP = session.m_lobbyFQDN_HTTPS = System.Environment.GetEnvironmentVariable("EARTH_LOBBY_URL") ?? "http://localhost:8000";
	}

	// The UI prefab: its layout was made in the editor, so it is a placeholder that grows what the code looks up.
	public static GameObject UIPrefab()
	{
		GameObject ui = GameObject.CreatePlaceholder("UI");
		ui.transform.Find("Root (2D)").gameObject.AddComponent<UIRoot>();
		GameObject camera2D = ui.transform.Find("Root (2D)/UICamera_Default").gameObject;
		camera2D.AddComponent<Camera>();
		camera2D.AddComponent<UICamera>();
		// The cameras uiCameraMng and nguiMng look up by path.
		ui.transform.Find("Root (3D)/UICamera_3D").gameObject.AddComponent<Camera>();
		GameObject missionCamera = ui.transform.Find("Root (3D)/CameraShaker/MissionCamera").gameObject;
		missionCamera.AddComponent<Camera>();
		missionCamera.AddComponent<CameraSwitcher>();
		ui.transform.Find("Root (3D)/UICamera_Capture").gameObject.AddComponent<Camera>();
		ui.transform.Find("Root (After3D)/UICamera_After3D").gameObject.AddComponent<Camera>();
		return ui;
	}

	static GameObject Group(GameObject parent, string name)
	{
		GameObject group = new GameObject(name);
		group.transform.SetParent(parent.transform, false);
		group.SetActive(false);
		return group;
	}

	static GameObject Root(string name)
	{
		GameObject root = new GameObject(name);
		root.SetActive(false);
		return root;
	}

	// The camera rig and the lights that Scene finds by name when the group comes on.
	static GameObject CamJoint()
	{
		GameObject joint = Root("CamJoint");
		new GameObject("CamJoint").transform.SetParent(joint.transform, false);
		foreach (string light in new[] { "camLight", "terrainLightMorning", "terrainLightNoon" })
		{
			new GameObject(light, typeof(Light)).transform.SetParent(joint.transform, false);
		}
		return joint;
	}
}
