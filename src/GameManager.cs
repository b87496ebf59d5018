/*
 * Drives one level of play at a time as a singleton Unity component. Start sets the frame rate and
 * shared services, LoadLevel builds a Game from the level name and mode stored in PlayerPrefs, and
 * Update advances that Game with a fixed 1/60-second step. When the Game reports it has finished,
 * Update kills it, nulls m_CurrentGame and hands control to ModeSwitcher for the next level, a
 * prestige restart or the frontend, so per-frame work is skipped until the next load. Ghost
 * replays are requested from ServerManager, arrive later through a static success event and are
 * added to the current Game.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;


public class GameManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so other objects can reach it only after this component has awoken; a second
	/// GameManager would overwrite it.
	/// </summary>
	public static GameManager m_Instance;
	private Game m_CurrentGame = null;						// The current game or null if not playing
	private string m_LevelName = string.Empty;
	public Camera m_GUICamera;
	public Camera m_GameCamera;
	private int m_ScreenshotTaken = 0;
	/// <summary>
	/// Seconds of simulation owed but not yet run; Update keeps this between 0 and 0.050833333
	/// after each clamp.
	/// </summary>
	private float m_UpdateAccumulator = 0.0f;
	private float m_LastTimeSinceStartup = 0.0f;
	
	private void Awake()
	{
		m_Instance = this;
	}
	
	// Use this for initialization
	private void Start()
	{
		// Fixed-rate builds pair the target with a matching vsync interval: 60 with every refresh,
		// or 30 with every second refresh. Otherwise vsync is off and the target is capped at 60.
		if(Helpers.IsFixedFrameRate())
		{
			if(Helpers.Is60FPS())
			{
				Application.targetFrameRate = 60;
				QualitySettings.vSyncCount = 1;
			}
			else
			{
				Application.targetFrameRate = 30;
				QualitySettings.vSyncCount = 2;
			}
		}
		else
		{
			Application.targetFrameRate = 60;
			QualitySettings.vSyncCount = 0;
		}
		
		SaveManager.instance.Touch();
		
		playarea.instance.Init();
		playarea.instance.SetCamera(m_GUICamera);
		
		RenderSettings.ambientLight = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		
		// This is the default level when none has been saved yet; LoadLevel reads the same key
		// again before loading.
		m_LevelName = PlayerPrefs.GetString("LastLevelName", "Area0_Stage0");
	}
	
	private void OnEnable()
    {
        // The event is static, so it is removed again in OnDisable; without that it would keep
        // calling into this component after it is disabled.
        ServerManager.DownloadFastestTimeDataSuccessEvent += OnDownloadFastestTimeDataSuccessEvent;
    }

	/// <summary>
	/// Only starts the request; the ghosts reach the Game later through
	/// OnDownloadFastestTimeDataSuccessEvent. In prestige mode nothing is requested. Area and stage
	/// come from PlayerPrefs, and the three ghost toggles come from SaveManager.
	/// </summary>
	public void LoadServerGhosts()
	{
		bool bIsPrestige = (PlayerPrefs.GetInt("PrestigeMode", 0) != 0);
		
		if (!bIsPrestige)
		{
			ServerManager.instance.DownloadFastestTimeData(PlayerPrefs.GetInt("CurrentArea", 0), PlayerPrefs.GetInt("CurrentStage", 0), true, SaveManager.instance.FriendsGhostsOn, SaveManager.instance.BestTimeGhostsOn, SaveManager.instance.PeerGhostsOn);
		}
	}
	
	private void OnDisable()
    {
        ServerManager.DownloadFastestTimeDataSuccessEvent -= OnDownloadFastestTimeDataSuccessEvent;
    }
	
	/// <summary>
	/// Kills any running Game first, so only one exists at a time, then builds a Prestige or
	/// Standard game from the PrestigeMode preference.
	/// </summary>
	public void LoadLevel()
	{
		if (m_CurrentGame != null)
		{
			m_CurrentGame.Kill(true);
			m_CurrentGame = null;
		}
		
		m_LevelName = PlayerPrefs.GetString("LastLevelName", "Area0_Stage0");
		bool bIsPrestige = (PlayerPrefs.GetInt("PrestigeMode", 0) != 0);
		
		// Standard non-threaded version
		Game.eGameType type = (bIsPrestige) ? Game.eGameType.Prestige : Game.eGameType.Standard;
		m_CurrentGame = new Game(type);
		// Both caches are cleared after the new Game exists and before Load, so Load builds the
		// level against empty caches.
		TileSetCache.Reset();
		LevelComponentCache.Reset();
		m_CurrentGame.Load(m_LevelName);
		// Setting the camera and forcing the GPU upload need the map that Load created, so these
		// calls must follow Load.
		m_CurrentGame.GetMap().SetCamera(m_GameCamera);
		m_CurrentGame.GetMap().ForceGPUUpload();
	}
	
	/// <summary>
	/// With an empty name the previous m_LevelName is loaded again. Otherwise the path is cut to a
	/// bare file name, e.g. "Levels/Area1_Stage2.txt" becomes "Area1_Stage2", and saved as the last
	/// level. Unlike LoadLevel, this always builds a Standard game, binds the shared textures first
	/// and resets only LevelComponentCache.
	/// </summary>
	private void FileSelectedCallback(string LevelName)
	{
		if (LevelName.Length != 0)
		{
			m_LevelName = Path.GetFileNameWithoutExtension(LevelName);
			PlayerPrefs.SetString("LastLevelName", m_LevelName);
			Helpers.Log(m_LevelName);
		}
		
		m_CurrentGame = new Game(Game.eGameType.Standard);
		LevelComponentCache.Reset();
		LoadDynamicTextures();
		m_CurrentGame.Load(m_LevelName);
		m_CurrentGame.GetMap().SetCamera(m_GameCamera); 
	}
	
	/// <summary>
	/// Stores 1 for full screen and 0 otherwise.
	/// </summary>
	private void OnApplicationQuit()
	{
		PlayerPrefs.SetInt("fullScreen", (Screen.fullScreen==true)?1:0);
	}

	/// <summary>
	/// Only regaining focus sends a pause press; losing focus does nothing here.
	/// </summary>
	private void OnApplicationFocus(bool bFocus)
	{
		if (bFocus == false)
		{
			return;
		}
		OnPauseButtonPressed();
	}
	
	/// <summary>
	/// Sends a pause press both when the app pauses and when it resumes, because a_bPause is not
	/// read.
	/// </summary>
	private void OnApplicationPause(bool a_bPause)
	{
		OnPauseButtonPressed();
	}
	
	/// <summary>
	/// Collects each entry's ghost data in list order; if no Game is running, the list is dropped.
	/// </summary>
	private void OnDownloadFastestTimeDataSuccessEvent(List<FastestTimePackEntry> ReplayList)
    {
		List<GhostData> ghostList = new List<GhostData>();
		foreach(FastestTimePackEntry ftpe in ReplayList)
		{
			ghostList.Add(ftpe.m_GhostData);
		}
		
		if (ReferenceEquals(m_CurrentGame, null) == true)
		{
			return;
		}
		m_CurrentGame.AddGhostPlayers(ghostList, true);
    }
	
	private void Update()
	{
		if (ReferenceEquals(m_CurrentGame, null) == true)
		{
			return;
		}
		
		playarea.instance.Update();
		
		m_ScreenshotTaken++;
		
		if (m_CurrentGame != null)
		{
			// The frame time is floored at 1/60 s and padded by 0.00033333333, so each frame owes
			// at least one step. At 60 fps, 0.0166667 + 0.0003333 = 0.017 runs one FixedUpdate and
			// leaves 0.0003333. At 30 fps, 0.0336667 runs two steps. The clamp at 0.050833333
			// allows at most three steps per frame (3 × 0.0166667 = 0.05) and drops the rest of a
			// long stall.
			float fSmoothDelta = Time.smoothDeltaTime;
			if (fSmoothDelta < (1.0f / 60.0f) )
			{
				fSmoothDelta = (1.0f / 60.0f);
			}
			
			m_UpdateAccumulator += fSmoothDelta + 0.00033333333f;
			m_UpdateAccumulator = Mathf.Clamp(m_UpdateAccumulator, 0.0f, 0.050833333f);
			
			float fTimeStep = (1.0f / 60.0f);
			while (m_UpdateAccumulator >= fTimeStep)
			{
				m_CurrentGame.FixedUpdate();
				m_UpdateAccumulator -= fTimeStep;
			}
			
			// Runs once per rendered frame, after all of that frame's fixed steps.
			m_CurrentGame.FrameIndependentUpdate();
			
			// Leftovers under 0.003 s are dropped, so the per-frame padding does not build up into
			// extra steps over many frames.
			if (m_UpdateAccumulator < 0.003f)
			{
				m_UpdateAccumulator = 0;
			}
		}
		
		// MoveToNextLevel gives the starting choice, and the checks below can only turn it off. On
		// every path the Game is killed and m_CurrentGame is nulled, so later frames return early.
		if (m_CurrentGame.IsGameFinished() == true)
		{
			bool bWildpants = m_CurrentGame.MoveToNextLevel();
			bool bIsPrestige = (PlayerPrefs.GetInt("PrestigeMode", 0) != 0);
			
			if (bIsPrestige)
			{
				// In prestige mode a true RestartPrestigeMode ends the run here, before any area,
				// stage or badge check.
				if (m_CurrentGame.RestartPrestigeMode())
				{
					m_CurrentGame.Kill(true);
					m_CurrentGame = null;
					
					ModeSwitcher.instance.SwitchToRestartPrestige();
					return;
				}
			}

			int iArea = PlayerPrefs.GetInt("CurrentArea", 0);
			int iStage = PlayerPrefs.GetInt("CurrentStage", 0);
			
			// There is no next level after the last stage, so play returns to the frontend.
			if (bWildpants == true && Helpers.IsLastStage(iArea, iStage) == true)
			{
				bWildpants = false;
			}
			
			// Stage 5 of areas 0 to 3 leads into the next area. That move is blocked until the
			// total badge count reaches what area iArea+1 requires, and while unpaid, as on the stage map.
			if (iStage == 5 && bWildpants == true && iArea < 4)
			{
				int iRequiredBadges = SaveManager.instance.GetBadgesRequired(iArea + 1);
				int iTotalBadges = SaveManager.instance.GetTotalBadges();
				if (iTotalBadges < iRequiredBadges || SaveManager.instance.GetDebugLogging() == false)
				{
					bWildpants = false;
				}
			}
			
			// Prestige play only advances to a stage that Helpers reports as already complete.
			if (bIsPrestige && bWildpants == true && Helpers.IsNextStageComplete(iArea, iStage) == false)
			{
				bWildpants = false;
			}
			
			if (bWildpants == true)
			{
				m_CurrentGame.Kill(true);
				m_CurrentGame = null;
				
				ModeSwitcher.instance.SwitchToNextLevel();
			}
			else
			{
				m_CurrentGame.Kill(true);
				m_CurrentGame = null;
				
				ModeSwitcher.instance.SwitchToFrontend();
			}
		}
	}
	
	/// <summary>
	/// Forwards to the current Game and does nothing between levels, when m_CurrentGame is null.
	/// </summary>
	private void OnRestartButtonPressed()
	{
		if (m_CurrentGame != null)
		{
			m_CurrentGame.OnRestartButtonPressed();
		}
	}
	
	public void OnPauseButtonPressed()
	{
		if (m_CurrentGame != null)
		{
			m_CurrentGame.OnPauseButtonPressed();
		}
	}
	
	/// <summary>
	/// Runs after every Update in the frame, so the Game sees the state left by that frame's fixed
	/// steps.
	/// </summary>
	private void LateUpdate()
	{
		if (m_CurrentGame != null)
		{
			m_CurrentGame.LateUpdate();
		}
	}
	
	/// <summary>
	/// Binds textures loaded through Helpers to the shared materials before a level loads.
	/// GetMaterial returns null for an unknown name and the result is used directly, so each name
	/// here must exist in GamePrefabStore.m_Materials.
	/// </summary>
	private void LoadDynamicTextures()
	{
		GamePrefabStore.instance.GetMaterial("Enemies_PoisonBubble").mainTexture = Helpers.GetTexture("Shared/Enemies_PoisonBubble", false);
		GamePrefabStore.instance.GetMaterial("Enemies_Knight").mainTexture = Helpers.GetTexture("Shared/Enemies_Knight", false);
		GamePrefabStore.instance.GetMaterial("Enemies_KnightAxe").mainTexture = Helpers.GetTexture("Shared/Enemies_KnightAxe", false);
		GamePrefabStore.instance.GetMaterial("Enemies_Worm").mainTexture = Helpers.GetTexture("Shared/Enemies_Worm", false);
		GamePrefabStore.instance.GetMaterial("Enemies_Ceiling").mainTexture = Helpers.GetTexture("Shared/Enemies_Ceiling", false);
		GamePrefabStore.instance.GetMaterial("Enemies_Arrows").mainTexture = Helpers.GetTexture("Shared/Enemies_Arrows", false);
		GamePrefabStore.instance.GetMaterial("Enemies_Bat").mainTexture = Helpers.GetTexture("Shared/Enemies_Bat", false);
		GamePrefabStore.instance.GetMaterial("Enemies_Bee").mainTexture = Helpers.GetTexture("Shared/Enemies_Bee", false);
		GamePrefabStore.instance.GetMaterial("Enemies_Hoverfly").mainTexture = Helpers.GetTexture("Shared/Enemies_Hoverfly", false);
		GamePrefabStore.instance.GetMaterial("Enemies_BigSaw").mainTexture = Helpers.GetTexture("Shared/Enemies_BigSaw", false);
		GamePrefabStore.instance.GetMaterial("Enemies_Boulder").mainTexture = Helpers.GetTexture("Shared/Enemies_Boulder", false);
		GamePrefabStore.instance.GetMaterial("Enemies_GiantBoulder").mainTexture = Helpers.GetTexture("Shared/Enemies_GiantBoulder", false);
		GamePrefabStore.instance.GetMaterial("Enemies_Cannon").mainTexture = Helpers.GetTexture("Shared/Enemies_Cannon", false);
		GamePrefabStore.instance.GetMaterial("Enemies_ChaseBee").mainTexture = Helpers.GetTexture("Shared/Enemies_ChaseBee", false);
		GamePrefabStore.instance.GetMaterial("Enemies_Clinger").mainTexture = Helpers.GetTexture("Shared/Enemies_Clinger", false);
		GamePrefabStore.instance.GetMaterial("Enemies_Spider").mainTexture = Helpers.GetTexture("Shared/Enemies_Spider", false);
		GamePrefabStore.instance.GetMaterial("Enemies_Ghost").mainTexture = Helpers.GetTexture("Shared/Enemies_Ghost", false);
		GamePrefabStore.instance.GetMaterial("Enemies_FireGhost").mainTexture = Helpers.GetTexture("Shared/Enemies_FireGhost", false);
		GamePrefabStore.instance.GetMaterial("Enemies_ClingerSaw").mainTexture = Helpers.GetTexture("Shared/Enemies_ClingerSaw", false);
		GamePrefabStore.instance.GetMaterial("Enemies_Jellyfish").mainTexture = Helpers.GetTexture("Shared/Enemies_Jellyfish", false);
		GamePrefabStore.instance.GetMaterial("Enemies_ChaseFish").mainTexture = Helpers.GetTexture("Shared/Enemies_ChaseFish", false);
		GamePrefabStore.instance.GetMaterial("Enemies_Fish").mainTexture = Helpers.GetTexture("Shared/Enemies_Fish", false);
		GamePrefabStore.instance.GetMaterial("Enemies_FlamingBullet").mainTexture = Helpers.GetTexture("Shared/Enemies_FlamingBullet", false);
		GamePrefabStore.instance.GetMaterial("Enemies_Orb").mainTexture = Helpers.GetTexture("Shared/Enemies_Orb", false);
		GamePrefabStore.instance.GetMaterial("Enemies_Scorpion").mainTexture = Helpers.GetTexture("Shared/Enemies_Scorpion", false);
		GamePrefabStore.instance.GetMaterial("Enemies_Skeleton").mainTexture = Helpers.GetTexture("Shared/Enemies_Skeleton", false);
		GamePrefabStore.instance.GetMaterial("Enemies_SkeletonRolling").mainTexture = Helpers.GetTexture("Shared/Enemies_SkeletonRolling", false);
		GamePrefabStore.instance.GetMaterial("Enemies_Spring").mainTexture = Helpers.GetTexture("Shared/Enemies_Spring", false);
		GamePrefabStore.instance.GetMaterial("Enemies_Statue").mainTexture = Helpers.GetTexture("Shared/Enemies_Statue", false);
		GamePrefabStore.instance.GetMaterial("Enemies_Flamer").mainTexture = Helpers.GetTexture("Shared/Enemies_Flamer", false);
		GamePrefabStore.instance.GetMaterial("Enemies_Zombie").mainTexture = Helpers.GetTexture("Shared/Enemies_Zombie", false);
		GamePrefabStore.instance.GetMaterial("Enemies_Snake").mainTexture = Helpers.GetTexture("Shared/Enemies_Snake", false);
		GamePrefabStore.instance.GetMaterial("Enemies_Rat").mainTexture = Helpers.GetTexture("Shared/Enemies_Rat", false);
		GamePrefabStore.instance.GetMaterial("Enemies_Eye").mainTexture = Helpers.GetTexture("Shared/Enemies_Eye", false);
		// Enemies_Eye also gets a palette texture in its _PalTex slot, in addition to its main
		// texture.
		GamePrefabStore.instance.GetMaterial("Enemies_Eye").SetTexture("_PalTex", Helpers.GetTexture("Shared/Enemies_Eye_Palette", false));
		GamePrefabStore.instance.GetMaterial("Enemies_BoulderShine").mainTexture = Helpers.GetTexture("Shared/Enemies_Boulder_shading", false);
		GamePrefabStore.instance.GetMaterial("Enemies_GiantBoulderShine").mainTexture = Helpers.GetTexture("Shared/Enemies_GiantBoulder_shading", false);
		GamePrefabStore.instance.GetMaterial("Rope").mainTexture = Helpers.GetTexture("Shared/Rope", false);
		GamePrefabStore.instance.GetMaterial("Vine").mainTexture = Helpers.GetTexture("Shared/Vine", false);
		GamePrefabStore.instance.GetMaterial("Chain").mainTexture = Helpers.GetTexture("Shared/Chain", false);
		GamePrefabStore.instance.GetMaterial("CodeSpeaker").mainTexture = Helpers.GetTexture("Shared/CodeSpeaker", false);
		GamePrefabStore.instance.GetMaterial("GhostParticle").mainTexture = Helpers.GetTexture("Shared/FogGhost", false);
		GamePrefabStore.instance.GetMaterial("CoinFXMat").mainTexture = Helpers.GetTexture("Shared/CoinAnim", false);
		GamePrefabStore.instance.GetMaterial("MosBeam").mainTexture = Helpers.GetTexture("Shared/MosBeam", false);
		GamePrefabStore.instance.GetMaterial("Cairn").mainTexture = Helpers.GetTexture("Shared/Cairn", false);
		GamePrefabStore.instance.GetMaterial("CairnRock").mainTexture = Helpers.GetTexture("Shared/CairnRock", false);
		GamePrefabStore.instance.GetMaterial("FogParticle").mainTexture = Helpers.GetTexture("Shared/Fog", false);
		GamePrefabStore.instance.GetMaterial("Dust").mainTexture = Helpers.GetTexture("Shared/Dust", false);
		// GasParticle reuses the Fog texture, just as ConveyorLeft and ConveyorRight below share
		// Conveyor.
		GamePrefabStore.instance.GetMaterial("GasParticle").mainTexture = Helpers.GetTexture("Shared/Fog", false);
		GamePrefabStore.instance.GetMaterial("Coin").mainTexture = Helpers.GetTexture("Shared/Collectables", false);
		GamePrefabStore.instance.GetMaterial("Mos").mainTexture = Helpers.GetTexture("Shared/Mos", false);
		GamePrefabStore.instance.GetMaterial("WaterSurface").mainTexture = Helpers.GetTexture("Shared/WaterTile", false);
		GamePrefabStore.instance.GetMaterial("Lava").mainTexture = Helpers.GetTexture("Shared/LavaTile", false);
		GamePrefabStore.instance.GetMaterial("Checkpoint").mainTexture = Helpers.GetTexture("Shared/Checkpoint", false);
		GamePrefabStore.instance.GetMaterial("StageEnd").mainTexture = Helpers.GetTexture("Shared/StageEnd", true);
		GamePrefabStore.instance.GetMaterial("Mirror").mainTexture = Helpers.GetTexture("Shared/Mirror", false);
		GamePrefabStore.instance.GetMaterial("Drips").mainTexture = Helpers.GetTexture("Shared/Drips", false);
		GamePrefabStore.instance.GetMaterial("DandelionSpore").mainTexture = Helpers.GetTexture("Shared/DandelionSpores", false);
		GamePrefabStore.instance.GetMaterial("DamageWarning").mainTexture = Helpers.GetTexture("Shared/DamageWarning", false);
		GamePrefabStore.instance.GetMaterial("ConveyorLeft").mainTexture = Helpers.GetTexture("Shared/Conveyor", false);
		GamePrefabStore.instance.GetMaterial("ConveyorRight").mainTexture = Helpers.GetTexture("Shared/Conveyor", false);
		GamePrefabStore.instance.GetMaterial("LightningFork").mainTexture = Helpers.GetTexture("Shared/LightningFork", false);
	}

	/// <summary>
	/// Builds a white copy of the fog texture whose alpha is the old alpha times the old red; e.g.
	/// r 0.5 and a 0.8 give white at alpha 0.4. The copy is written as a PNG to
	/// Assets/Resources/Shared/Fog_iOS.png beside the data folder, and a failed write is logged,
	/// not thrown.
	/// </summary>
	private void ConvertFogTexture()
	{
		Texture2D FogTex = Helpers.GetTexture("Shared/Fog", false);
		if (FogTex == null)
		{
			Helpers.Log("Couldn't convert fog texture!");
		}
		int w = FogTex.width;
		int h = FogTex.width;
		int h2 = FogTex.height;
		
		Texture2D NewTex = new Texture2D(w, h, TextureFormat.ARGB32, false);
		for (int y=0; y<h2; y++)
		{
			for (int x=0; x<w; x++)
			{
				Color col;
				
				col = FogTex.GetPixel(x, y);
				
				col.a *= col.r;
				col.r = 1.0f;
				col.g = 1.0f;
				col.b = 1.0f;
				
				NewTex.SetPixel(x, y, col);
			}
		}
		
		byte[] bytes = NewTex.EncodeToPNG();
		String AssetPath = Application.dataPath + "/" + "../Assets/Resources/";
		String FilePath = AssetPath + "Shared/Fog_iOS.png";
		
		try
		{
			Helpers.WriteAllBytes(FilePath, bytes);
		}
		catch
		{
			Helpers.LogError("Error trying to write fog gfx!");
		}
	}
}
