// Stand-in for the game's Unity scenes ("Intro", "Game" and the five mini-games): the objects each holds and the wiring the code needs.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityPlayer
{
	public class Scenes : SceneKit
	{
		// Clip names the code plays (PlaySound/GetClip), CodeSpeaker's digits included.
		private const string SOUNDS = "ArrowFired ArrowHitWall AxeThrow BadgeCrash BlockFall BubblePop Coin CoinUnderwater DayCharm Death DeathCrush "
			+ "DeathLava DeathPoison DeathWater FireballFired FireballHitWall FlameJet GelEnter GelLeave GuiBackButton GuiButton GuiChangeCostume "
			+ "GuiOpenPresent HitCheckpoint HitRoof ImpactCrash Jump Land LevelComplete LevelStart Lightning LogoClick Pause Restart Skull SlimeFall "
			+ "Static SwitchGravity SwitchNormal Trampoline WallSlide WaterDrip WaterDripGround WaterEntry WaterLeave radiostatic stop 0 1 2 3 4 5 6 7 8 9";

		// Material names passed to GamePrefabStore.GetMaterial (HorizontalRope's gfxType gives rope, vine, chain).
		private const string MATERIALS = "Cairn CairnRock Caustic Chain Checkpoint CodeSpeaker Coin CoinFXMat ConveyorLeft ConveyorRight DamageWarning "
			+ "DandelionSpore Drips Dust Enemies_Arrows Enemies_Bat Enemies_Bee Enemies_BigSaw Enemies_Boulder Enemies_BoulderShine Enemies_Cannon "
			+ "Enemies_Ceiling Enemies_ChaseBee Enemies_ChaseFish Enemies_Clinger Enemies_ClingerSaw Enemies_Eye Enemies_FireGhost Enemies_Fish "
			+ "Enemies_Flamer Enemies_FlamingBullet Enemies_Ghost Enemies_GiantBoulder Enemies_GiantBoulderShine Enemies_Hoverfly Enemies_Jellyfish "
			+ "Enemies_Knight Enemies_KnightAxe Enemies_Orb Enemies_PoisonBubble Enemies_Rat Enemies_Scorpion Enemies_Skeleton Enemies_SkeletonRolling "
			+ "Enemies_Snake Enemies_Spider Enemies_Spring Enemies_Statue Enemies_Worm Enemies_Zombie FogParticle GasParticle GhostParticle Lava "
			+ "LightningFork Mirror Mos MosBeam MosGhostServer MosVideo Rope StageEnd Vine WaterSurface";

		// Prefab names passed to GamePrefabStore.CreatePrefab, by what the code takes from their instances (spec: see SceneKit.Prefab).
		private static readonly string[] PREFABS =
		{
			"SimpleSprite: pfbEnemy pfbEnemy_Eye pfbEnemy_Bee pfbEnemy_Ghost pfbEnemy_FireGhost pfbEnemy_Hoverfly pfbEnemy_BigSaw pfbEnemy_Fish "
				+ "pfbEnemy_ChaseBee pfbEnemy_ChaseFish pfbEnemy_Jellyfish pfbEnemy_Zombie pfbEnemy_Flamer pfbEnemy_Snake pfbEnemy_Rat pfbEnemy_PogoZombie "
				+ "pfbEnemy_Knight pfbEnemy_KnightAxe pfbEnemy_Skeleton pfbEnemy_SkeletonRolling pfbEnemy_Bat pfbEnemy_Clinger pfbEnemy_ClingerSaw "
				+ "pfbEnemy_Worm pfbEnemy_Spider pfbEnemy_Ceiling pfbEnemy_Scorpion pfbEnemy_Orbit pfbEnemy_Boulder pfbEnemy_GiantBoulder pfbEnemy_Cannon "
				+ "pfbEnemy_Arrows pfbEnemy_ArrowsInstance pfbEnemy_FlamingBullet pfbEnemy_FlamingBulletInstance pfbEnemy_PoisonBubble "
				+ "pfbEnemy_PoisonBubbleInstance pfbEnemy_Statue pfbEnemy_Skull pfbDrip pfbCairnRock pfbCheckpoint pfbMirror pfbPlayerMos pfbCostumeAddon",
			"SimpleSprite|ParticleSystem: pfbEnemy_FlamingBulletInstanceWithTrail",
			"SimpleSprite|SimpleSprite|SimpleSprite|SimpleSprite: pfbEnemy_Spring",
			"SimpleSprite AudioSource|AudioSource: pfbEnemy_CodeSpeaker",
			"SimpleSprite|SimpleSprite|SimpleSprite: pfbEnemy_ConveyorLeft pfbEnemy_ConveyorRight",
			"SimpleSprite|SpriteText: pfbCairn",
			"SimpleSprite|SimpleSprite: pfbStageEnd",
			"SimpleSprite|SpriteText|SimpleSprite: pfbGhostMos",
			"MosBeam: pfbMosBeam",
			"RopeObject Rigidbody2D: pfbRope",
			"BGInfo: pfbBackground",
			"Light: pfbSecretAreaLight pfbSlimeLight pfbWebLight",
			"ParticleSystem|ParticleSystem: pfbFXRisingGhosts pfbFXRain",
			"|ParticleSystem|ParticleSystem|ParticleSystem: pfbFXAurora",
			"ParticleSystem: ALT_CheckpointFX ALT_CheckpointFX180 ALT_CoinPickupFX ALT_DayCharmPickupFX ALT_SkullPickupRingFX ALT_pfbFXSmokePuffs "
				+ "ALT_pfbFXWallSlideSmoke BoulderExplosionFXSmoke BoulderExplosionFXSmokeLarge CannonExplosionFX EyeSocketFX LavaWarningFX LevelCompleteFX "
				+ "pfbCandle pfbCrushFX pfbFire pfbFireworkGreen pfbFireworkRed pfbFireworkYellow pfbFlame pfbSplashFX pfbFXBubblePuffs pfbFXCandleHeatHaze "
				+ "pfbFXClouds pfbFXConfetti pfbFXDandelions pfbFXDust pfbFXDynamicComponentGrindSand pfbFXEyePath pfbFXFireGhostTrail pfbFXFlamerTrail "
				+ "pfbFXFog pfbFXGas pfbFXGasSmoke pfbFXGasSmokeBubbles pfbFXGenericSmokePuff pfbFXGhostTrail pfbFXGrindSmoke pfbFXHeatHaze pfbFXImpactSmoke "
				+ "pfbFXLavaEmbers pfbFXLavaSmokeFall pfbFXLeaves pfbFXMosDrips pfbFXRisingMist pfbFXSand pfbFXSandDustDown pfbFXSandDustLeft "
				+ "pfbFXSandDustRight pfbFXSandDustUp pfbFXSandPuffs pfbFXSkullHalo pfbFXStars pfbFXSunbeam pfbFXVentSmoke pfbFXWater "
				+ "pfbFXWaterBubblesEntry pfbFXWaterBubblesSwimming pfbFXWaterSplashback",
		};

		private static readonly string[] WARM = { "ALT_CoinPickupFX", "ALT_SkullPickupRingFX", "ALT_DayCharmPickupFX", "LevelCompleteFX", "ALT_CheckpointFX", "ALT_CheckpointFX180" };

		// Panels under the frontend's UIPanelManager (name: manager on it); the dialogs are shown by SetActive only.
		private const string FRONTEND_PANELS = "PreIntro:PreIntroManager Intro:IntroManager AreaSelect:AreaSelectMenuManager "
			+ "StageSelect:StageSelectMenuManager ServerSelect:ServerSelectMenuManager Options:OptionsManager Stats:StatsManager "
			+ "ControllerConfig:ControllerConfigManager Costumes:CostumesManager DayCharms:DayCharmsMenuManager BadgeAward:BadgeAwardManager "
			+ "GenericDialog:GenericDialogManager Volumes:VolumesDialogManager Ghosts:GhostsDialogManager ContactUs:ContactUsDialogManager "
			+ "PrestigeStart:PrestigeStartMenuManager";
		private const string GAME_PANELS = "Pause:PauseMenuManager MoveDPad:MoveDPadManager StageComplete:StageCompleteMenuManager "
			+ "Leaderboard:LeaderboardManager PrestigeComplete:PrestigeCompleteMenuManager";

		private List<GameObject> m_PanelManagers = new List<GameObject>();

		private static readonly string[] MINIGAMES = { "MiniGame_FlappyMos", "MiniGame_DoodleMos", "MiniGame_SnakeMos", "MiniGame_BoulderMos", "MiniGame_RunnerMos" };

		// Builds the named scene between BeginScene and EndScene, so Awake runs after the wiring; false for an unknown scene.
		public bool Build(string scene)
		{
			EngineHost.BeginScene();
			bool bKnown = true;
			if (scene == "Intro")
			{
				Obj("Intro", null, "Intro");
			}
			else if (scene == "Game")
			{
				BuildGame();
			}
			else if (Array.IndexOf(MINIGAMES, scene) >= 0)
			{
				BuildMiniGame(scene);
			}
			else
			{
				bKnown = false;
			}
			Fill();
			foreach (GameObject panels in m_PanelManagers)
			{
				PanelHider hider = (PanelHider)Add(Obj("PanelHider", panels.transform.parent.gameObject), typeof(PanelHider));
				hider.m_Panels = panels;
			}
			EngineHost.EndScene();
			return bKnown;
		}

		private void BuildGame()
		{
			// UIManager wakes first: SoundFXManager's Awake hands it the sound callback.
			Obj("UIManager", null, "UIManager");
			Obj("SoundFXManager", null, "SoundFXManager").GetComponent<SoundFXManager>().SoundList = Clips(SOUNDS.Split(' '));
			Obj("MusicManager", null, "MusicManager").GetComponent<MusicManager>().m_Tracks = Clips(Enum.GetNames(typeof(MusicManager.eMusicTrack)));
			foreach (string service in "TransitionManager ServerManager RopeManager UnityAnalyticsIntegration ResizeManager".Split(' '))
			{
				Obj(service, null, service);
			}
			BuildPrefabStore(Obj("GamePrefabStore", null, "GamePrefabStore").GetComponent<GamePrefabStore>());

			GameObject frontend = Obj("Frontend", null);
			GameObject game = Obj("Game", null);
			game.SetActive(false);
			ModeSwitcher switcher = Obj("ModeSwitcher", null, "ModeSwitcher").GetComponent<ModeSwitcher>();
			switcher.m_ObjFrontend = frontend;
			switcher.m_ObjGame = game;

			Camera guiCamera = GuiCamera(frontend);
			Obj("FrontendManager", frontend, "FrontendManager").GetComponent<FrontendManager>().m_GUICamera = guiCamera;
			GameObject panels = Panels(frontend, FRONTEND_PANELS);
			Find<PreIntroManager>(panels).m_GUICamera = guiCamera;
			BuildStageSelect(Find<StageSelectMenuManager>(panels), guiCamera);
			BuildOptions(Find<OptionsManager>(panels));
			// The pop-up has its own camera and shows over the frontend and the game alike; its texts and trophy sit on its panel.
			AchievementPopup popup = Obj("AchievementPopup", null, "AchievementPopup").GetComponent<AchievementPopup>();
			popup.m_PopupPanel = Obj("m_PopupPanel", popup.gameObject);
			popup.m_txtAchievementName = (SpriteText)Add(Obj("m_txtAchievementName", popup.m_PopupPanel), typeof(SpriteText));
			popup.m_txtGenericText = (SpriteText)Add(Obj("m_txtGenericText", popup.m_PopupPanel), typeof(SpriteText));
			popup.m_sprTrophy = (PackedSprite)Add(Obj("m_sprTrophy", popup.m_PopupPanel), typeof(PackedSprite));

			GameManager manager = Obj("GameManager", game, "GameManager").GetComponent<GameManager>();
			switcher.m_ObjGameManager = manager;
			manager.m_GUICamera = GuiCamera(game);
			Add(manager.m_GUICamera.gameObject, typeof(CameraGUI));
			manager.m_GameCamera = Obj("GameCamera", game, "Camera FollowPlayerCamera GameCameraGUI").GetComponent<Camera>();
			manager.m_GameCamera.orthographic = true;
			manager.m_GameCamera.GetComponent<FollowPlayerCamera>().m_HeatHazeCamera = Obj("HeatHazeCamera", game, "Camera").GetComponent<Camera>();
			Obj("WaterSurface", game, "WaterSurface");
			Panels(game, GAME_PANELS);
		}

		private static AudioClip[] Clips(string[] names)
		{
			return Array.ConvertAll(names, name => new AudioClip { name = name });
		}

		private void BuildPrefabStore(GamePrefabStore store)
		{
			List<GamePrefab> prefabs = new List<GamePrefab>();
			foreach (string line in PREFABS)
			{
				string[] parts = line.Split(": ");
				foreach (string name in parts[1].Split(' '))
				{
					// The effects the player asks for pooled get a warm pool, as the scene's store gives them.
					int warm = Array.IndexOf(WARM, name) >= 0 ? 5 : 0;
					prefabs.Add(new GamePrefab { Prefab = Prefab(name, parts[0]), NumWarmInstances = warm, MaxWarmInstances = warm });
				}
			}
			store.m_Prefabs = prefabs.ToArray();
			// Ropes are built in rope units (one is 47 map units) from links half a unit wide, so a rope of n units gets about 2n links.
			GameObject link = Prefab("m_pfbRopeLink", "MeshRenderer Rigidbody2D HingeJoint2D Collider2D");
			link.transform.localScale = new Vector3(1f / 16f, 1f / 16f, 1f);
			prefabs.Find(prefab => prefab.Prefab.name == "pfbRope").Prefab.GetComponent<RopeObject>().m_pfbRopeLink = link;
			store.m_Materials = Array.ConvertAll(MATERIALS.Split(' '), name =>
			{
				Material mat = Mat(name);
				mat.mainTexture = Tex(name, 4);
				return mat;
			});
			store.m_pfbBlankQuad = Prefab("pfbBlankQuad", "MeshRenderer");
			store.m_matMosGhost = Mat("MosGhost");
			store.m_matMosGhost.mainTexture = Tex("MosGhost", 128);
		}

		private Camera GuiCamera(GameObject parent)
		{
			Camera camera = Obj("GUICamera", parent, "Camera").GetComponent<Camera>();
			camera.orthographic = true;
			camera.orthographicSize = 160f;
			return camera;
		}

		// A UIPanelManager holding one child panel per "name:manager"; each manager sits on its panel, which is its main panel object.
		private GameObject Panels(GameObject parent, string panels)
		{
			GameObject go = Obj("Panels", parent, "UIPanelManager");
			m_PanelManagers.Add(go);
			foreach (string panel in panels.Split(' '))
			{
				string[] parts = panel.Split(':');
				GameObject obj = Obj(parts[0], go, parts[1]);
				Component manager = Get(obj, parts[1]);
				Set(manager, "m_MainPanelObject", obj);
				Set(manager, "m_PanelManager", go.GetComponent<UIPanelManager>());
			}
			return go;
		}

		private static T Find<T>(GameObject panels) where T : Component
		{
			return (T)panels.GetComponentsInChildren(typeof(T), true)[0];
		}

		// The stage map: one button group per area, 400 apart on the scrolling list, each with a StageButton per stage.
		private void BuildStageSelect(StageSelectMenuManager stageSelect, Camera guiCamera)
		{
			stageSelect.m_GUI2DCamera = guiCamera;
			stageSelect.m_ScrollingAreaList = Obj("m_ScrollingAreaList", stageSelect.gameObject);
			stageSelect.m_StageButtons = new GameObject[PersistentGameData.NUM_AREAS];
			stageSelect.m_StageButtonsGold = new GameObject[PersistentGameData.NUM_AREAS];
			for (int area = 0; area < PersistentGameData.NUM_AREAS; area++)
			{
				GameObject group = Obj("Area" + area, stageSelect.m_ScrollingAreaList, "MeshRenderer");
				group.transform.localPosition = new Vector3(area * 400f, 0f, 0f);
				for (int stage = 0; stage < PersistentGameData.NUM_STAGES_PER_AREA; stage++)
				{
					GameObject button = Obj("Stage" + stage, group, "MeshRenderer StageButton UIButton");
					button.transform.localPosition = new Vector3((stage % 3) * 100f - 100f, (stage / 3) * -80f + 40f, 0f);
					// The button tells its StageButton when pad focus lands on it.
					StageButton stageButton = button.GetComponent<StageButton>();
					stageButton.m_StageButton = button.GetComponent<UIButton>();
					stageButton.m_StageButton.scriptWithMethodToInvoke = stageButton;
					stageButton.m_StageButton.methodToInvokeOnFocus = "ButtonInFocus";
				}
				stageSelect.m_StageButtons[area] = group;
				stageSelect.m_StageButtonsGold[area] = Obj("Gold", group, "MeshRenderer");
			}
		}

		// The options list items, in list order (8 More Games and 9 DevMode are removed when the list is first shown).
		private void BuildOptions(OptionsManager options)
		{
			options.m_OptionsList = Obj("m_OptionsList", options.gameObject, "UIScrollList").GetComponent<UIScrollList>();
			foreach (string item in "Volume Ghosts ControllerConfig Stats Achievements RateGame ResetData Credits MoreGames DevMode ContactUs".Split(' '))
			{
				GameObject button = Obj(item + "Button", Obj(item, options.m_OptionsList.gameObject, "UIListItemContainer"), "UIButton");
				SpriteText label = (SpriteText)Add(Obj("label", button), typeof(SpriteText));
				label.Text = item;
				if (typeof(OptionsManager).GetField("m_" + item + "Button") != null)
				{
					Set(options, "m_" + item + "Button", button);
				}
				if (typeof(OptionsManager).GetField("m_" + item + "ButtonText") != null)
				{
					Set(options, "m_" + item + "ButtonText", label);
				}
			}
			options.m_FlagModeButtonText = (SpriteText)Add(Obj("Flag", options.m_DevModeButtonText.gameObject), typeof(SpriteText));
		}

		private void BuildMiniGame(string scene)
		{
			string type = scene.Substring("MiniGame_".Length) + "GameManager";
			GameObject go = Obj(type, null, type);
			Component manager = Get(go, type);
			Set(manager, "m_GUICamera", GuiCamera(null));
			// The touch pads: their positions are the touch centres (D-pad and fire at the bottom, the exit button top right).
			string[] pads = { "m_sprGUIDPad", "m_sprGUIFire", "m_sprGUISelect1", "m_sprGUISelect2" };
			Vector3[] places = { new Vector3(-170f, -90f, 0f), new Vector3(170f, -90f, 0f), new Vector3(190f, 120f, 0f), new Vector3(-190f, 120f, 0f) };
			for (int i = 0; i < pads.Length; i++)
			{
				GameObject pad = Obj(pads[i], go, "PackedSprite");
				pad.transform.localPosition = places[i];
				Set(manager, pads[i], pad.GetComponent<PackedSprite>());
			}
			if (scene == "MiniGame_FlappyMos")
			{
				// The scene's speed: at the default 20 the 96-wide pipes would overlap.
				((FlappyMosGameManager)manager).m_GameSpeed = 120f;
			}
			else if (scene == "MiniGame_SnakeMos")
			{
				((SnakeMosGameManager)manager).m_SnakeRenderer = Obj("GameCamera", null, "Camera SnakeRenderer").GetComponent<SnakeRenderer>();
			}
			else if (scene == "MiniGame_BoulderMos")
			{
				BoulderMosGameManager boulder = (BoulderMosGameManager)manager;
				boulder.m_GameCamera = Obj("GameCamera", null, "Camera BoulderMapRenderer").GetComponent<Camera>();
				boulder.m_GameCamera.orthographic = true;
				boulder.m_MapRenderer = boulder.m_GameCamera.GetComponent<BoulderMapRenderer>();
				boulder.m_MapRenderer.m_GameCamera = boulder.m_GameCamera;
				boulder.m_LevelData = new TextAsset[] { (TextAsset)Resources.Load("Shared/BoulderMos/Level000", typeof(TextAsset)) };
			}
		}
	}
}
