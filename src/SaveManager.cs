using System;
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using InControl;

public class SaveManager
{
	// The static SaveManager instance
	private static SaveManager m_Instance;

	public CloudDocumentUpdated m_CloudUpdatedCallback;

	/// <summary>
	/// Singleton instance
	/// </summary>
	public static SaveManager instance
	{
		get { 
			// Created on first access, and Init loads the local save before the instance is
			// returned.
			if (m_Instance==null) {
				m_Instance = new SaveManager();
				m_Instance.Init();
			}
			return m_Instance; 
		}
	}
		
	// Stats Save
	public int m_Stat_NumJumps=0;
	public int m_Stat_NumWallJumps=0;
	public int m_Stat_NumDeathsWater=0;
	public int m_Stat_NumDeathsSlime=0;
	public int m_Stat_NumDeathsGas=0;
	public int m_Stat_NumDeathsLava=0;
	public int m_Stat_NumDeathsPoison=0;
	public int m_Stat_NumDeathsCrushed=0;
	public int m_Stat_NumDeathsEnemy=0;
	public float m_Stat_DistanceTravelled=0.0f;
	public float m_Stat_DistanceSwam=0.0f;
	public float m_Stat_DistanceFallen=0.0f;
	public int m_Stat_CoinsCollected=0;
	public int m_Stat_SkullsCollected=0;
	public float m_Stat_PlayingTime=0.0f;
	public float m_Stat_PlayingTimeUnderwater=0.0f;
	public int m_Stat_NumHeadBonks=0;
	public int m_Stat_NumCostumeChanges=0;
	public int m_Stat_NumPrestigeGames=0;

	// Minigame Save
	public int m_Minigame_HighScore_Flappy;
	public int m_Minigame_HighScore_Snake;
	public int m_Minigame_HighScore_Boulder;
	public int m_Minigame_HighScore_Runner;
	public int m_Minigame_HighScore_Doodle;

	// Ghost display settings
	private Boolean m_bRecentGhostsOn=true;
	private Boolean m_bFriendsGhostsOn=true;
	private Boolean m_bBestTimeGhostsOn=true;
	private Boolean m_bPeerGhostsOn=true;

	// Special: Prestige mode
	public int m_PrestigeModeBestArea=-1;
	public int m_PrestigeModeBestStage=-1;

	// Last Played
	public int m_LastPlayedArea=0;
	public int m_LastPlayedStage=0;
	private Boolean m_bNotificationPrestigeUnlockedShown = false;

	public Boolean NotificationPrestigeUnlockedShown {
		get { return m_bNotificationPrestigeUnlockedShown; }
	}

	public eControllerConfig ControllerConfig {
		get { return m_ControllerConfig; }
	}

	public Boolean DevMode {
		get { return m_bDevMode; }
	}

	public Boolean DebugLogging {
		get { return m_bDebugLogging; }
	}

	public int CTM {
		get { return m_CTM; }
	}

	// For Opened Wearable Items
	private int m_LastNumUnopenedWearableItems = -1;

	// For eControllerConfig
	private eControllerConfig m_ControllerConfig;

	// FOR TESTING ONLY
	private Boolean m_bDevMode=false;
	private Boolean m_bDebugLogging=false;

	// Current costume data
	private int m_CTM=0;
	private int m_CurrentCostume = 0;
	private int m_DifficultyLevel=0;

	// Current Addons
	private int m_CurrentAddonAccessories=-1;
	private int m_CurrentAddonClothing=-1;
	private int m_CurrentAddonHats=-1;
	private int m_CurrentAddonMasks=-1;

	private Vector3[] m_DPadButtonPos = new Vector3[3];
	private float m_VolumeMusic = 0.7f;
	private float m_VolumeFX = 1.0f;
	private Boolean m_bDPadVisible = true;

	// Configuration for keyboard defaults
	public KeyCode[] m_ControllerConfigKey = new KeyCode[] { KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.Space, KeyCode.Escape };

	// Configuration for gamepad defaults
	public InputControlType[] m_ControllerConfigPad = new InputControlType[] { InputControlType.DPadLeft, InputControlType.DPadRight, InputControlType.DPadUp, InputControlType.DPadDown, InputControlType.Action1, InputControlType.Start };

	// For Save Settings
	private Boolean m_bInitialised=false;

	// For Stages Array
	private List<SaveStageData> m_SaveStageDataList = new List<SaveStageData>();

	// For Areas Array
	private List<SaveAreaData> m_SaveAreaDataList = new List<SaveAreaData>();

	// For Achievement Array
	private List<SaveAchievementData> m_SaveAchievementDataList = new List<SaveAchievementData>();

	// For Flags Array
	private List<SaveFlagData> m_SaveFlagDataList = new List<SaveFlagData>();

	// For Day Charms Array
	private List<int> m_DayCharmDataList = new List<int>();

	// For Costumes Array
	private List<int> m_OpenedWearableItemsDataList = new List<int>();

	private int m_AchievementUploadIndex = 0; // We send them one by one
	private int m_UploadIndex = 0;

	/// <summary>
	/// Initializes a new instance of the <see cref="SaveManager"/> class.
	/// </summary>
	public SaveManager()
	{		

	}

	public void Touch()
	{
	}

	public void UpdateFromCloud()
	{
		// Whenever something changes on the cloud side, do a normal full
		// save of the data, so it will merge correctly
		Helpers.Log ("SaveManager: UpdateFromCloud Force SaveData");
		// A normal local save runs the cloud merge path. No callback is invoked here.
		SaveData(false,eMergeFlags.BestMerge);

		Helpers.Log ("SaveManager: UpdateFromCloud Trigger callback");
	}
	
	// Getter/Setters
	public Vector3 GetDPadButtonPos(int Index, Boolean bDefault=false)
		{
		// During loading of the data, or changed between devices (tablet/mobile),
		// we might attempt to load the data at an invalid index - in which case
		// retun 0,0,1 as the default value
			if (bDefault) {
				float Scale = Helpers.GetDPADScale();
				if (Helpers.IsTablet()) {
					switch (Index) {
					case 0:
						return new Vector3 (27.0f*Scale, 150.0f*Scale, 1.0f);
					case 1:
						return new Vector3 (92.0f*Scale, 127.0f*Scale, 1.0f);
					case 2:
						return new Vector3 (-24.0f*Scale, 148.0f*Scale, 1.0f);
					default:
						Helpers.Log ("Invalid DPad button");
						return new Vector3 (0.0f, 0.0f, 1.0f);
					}
				} else {
					switch (Index) {
					case 0:
						return new Vector3 (46.0f*Scale, 45.0f*Scale, 1.0f);
					case 1:
						return new Vector3 (138.0f*Scale, 45.0f*Scale, 1.0f);
					case 2:
						return new Vector3 (-58.0f*Scale, 45.0f*Scale, 1.0f);
					default:
						Helpers.Log ("Invalid DPad button");
						return new Vector3 (0.0f, 0.0f, 1.0f);
					}
				}
			} else {
				// With bDefault false, the index is not checked, so a value outside 0 to 2 throws.
				return (m_DPadButtonPos[Index]);
			}
		}

	public void SetDPadButtonPos(Vector3 Value, int Index)
		{
		m_DPadButtonPos[Index] = Value;
		}

	public Boolean GetDPadVisible()
		{
		return(m_bDPadVisible);
		}

	public void SetDPadVisible(Boolean bVisible)
		{
		m_bDPadVisible = bVisible;
		}

	public float GetVolumeMusic()
		{
		return(m_VolumeMusic);
		}

	public void SetVolumeMusic(float Volume)
		{
		m_VolumeMusic = Volume;
		}

	public float GetVolumeFX()
		{
		return(m_VolumeFX);
		}

	public void SetVolumeFX(float Volume)
		{
		m_VolumeFX = Volume;
		}

	public int GetDifficultyLevel()
		{
		return(0);
		}

	public void SetDifficultyLevel(int Level)
		{
		m_DifficultyLevel = Level;
		}

	public eControllerConfig GetControllerConfig()
		{
		return(m_ControllerConfig);
		}

	public void SetControllerConfig(eControllerConfig Config)
		{
		m_ControllerConfig = Config;
		// The play area may not be loaded yet, in which case only the stored setting changes.
		if (playarea.instance!=null)
			{
			playarea.instance.m_CurControllerConfig = Config;
			}
		}

	public Boolean GetDevMode()
		{
		return(m_bDevMode);
		}

	public void SetDevMode(Boolean bDevMode)
		{
		m_bDevMode = bDevMode;
		}

	public Boolean GetDebugLogging()
		{
		return(m_bDebugLogging);
		}

	public void SetDebugLogging(Boolean bDebugLogging)
		{
		m_bDebugLogging = bDebugLogging;
		}

	public int GetCTM()
		{
		return(m_CTM);
		}

	public void SetCTM(int CTM)
		{
		m_CTM = CTM;
		}

	public Boolean RecentGhostsOn
		{
		get { return(m_bRecentGhostsOn); }
		set { m_bRecentGhostsOn = value; }
		}

	public Boolean FriendsGhostsOn
		{
		get { return(m_bFriendsGhostsOn); }
		set { m_bFriendsGhostsOn = value; }
		}

	public Boolean BestTimeGhostsOn
		{
		get { return(m_bBestTimeGhostsOn); }
		set { m_bBestTimeGhostsOn = value; }
		}

	public Boolean PeerGhostsOn
		{
		get { return(m_bPeerGhostsOn); }
		set { m_bPeerGhostsOn = value; }
		}

	public int GetPrestigeModeBestArea()
		{
		return(m_PrestigeModeBestArea);
		}

	public int GetPrestigeModeBestStage()
		{
		return(m_PrestigeModeBestStage);
		}

	public void SetPrestigeModeBest(int Area, int Stage, Boolean bSaveData)
		{
		// Area (including 0) starts from 0.
		// Limit these to 0 - 4
		if (Area>4) {
			Area = 4;
		}
		// Stage (including 0) starts from 0
		// Limit these to 0 - 5
		if (Stage>5) {
			Stage = 5;
		}
		// Compare the prestige best with the current
		int CurrentBest = m_PrestigeModeBestArea*PersistentGameData.NUM_STAGES_PER_AREA+m_PrestigeModeBestStage;
		int TestValue = Area*PersistentGameData.NUM_STAGES_PER_AREA+Stage;
		if (TestValue>CurrentBest) {
			m_PrestigeModeBestArea = Area;
			m_PrestigeModeBestStage = Stage;
		}
		if (bSaveData) {
			SaveData(false, eMergeFlags.BestMerge);
		}
		}

	public int CurrentCostume
		{
		get { return(m_CurrentCostume); }
		set { m_CurrentCostume = value; }
		}

	public int CurrentAddonAccessories
		{
		get { return(m_CurrentAddonAccessories); }
		set { m_CurrentAddonAccessories = value; }
		}

	public int CurrentAddonClothing
		{
		get { return(m_CurrentAddonClothing); }
		set { m_CurrentAddonClothing = value; }
		}

	public int CurrentAddonHats
		{
		get { return(m_CurrentAddonHats); }
		set { m_CurrentAddonHats = value; }
		}

	public int CurrentAddonMasks
		{
		get { return(m_CurrentAddonMasks); }
		set { m_CurrentAddonMasks = value; }
		}

	public int GetLastPlayedArea()
		{
		return(m_LastPlayedArea);
		}

	public int GetLastPlayedStage()
		{
		return(m_LastPlayedStage);
		}

	public void SetLastPlayed(int Area, int Stage)
		{
		// Area (including 0) starts from 0.
		// Limit these to 0 - 4
		if (Area<0) {
			Area = 0;
		}
		if (Area>4) {
			Area = 4;
		}
		// Stage (including 0) starts from 0
		// Limit these to 0 - 5
		if (Stage>5) {
			Stage = 5;
		}
		if (Stage<0) {
			Stage = 0;
		}
		m_LastPlayedArea = Area;
		m_LastPlayedStage = Stage;
		// Not saved here, it is written with the next save
		}

	public void ResetLastNumUnopenedWearableItems()
		{
		// Sets the baseline so that items unlocked so far raise no costume popup.
		m_LastNumUnopenedWearableItems = GetNumUnopenedWearableItems();
		}

	public void SetNotificationPrestigeUnlockedShown(Boolean bNotificationPrestigeUnlockedShown) {
		m_bNotificationPrestigeUnlockedShown = bNotificationPrestigeUnlockedShown;
	}

	public void SetGhostUploaded(int Area, int Stage, Boolean bUploaded)
		{
		foreach (SaveStageData StageData in m_SaveStageDataList)
			{
			if ((StageData.m_Area==Area)&&(StageData.m_Stage==Stage))
				{
					// Found a record
					StageData.m_bGhostUploaded = bUploaded;
					// Do a full (auto-merge) save, but that will
					// unmerge it correctly
					SaveData(false, eMergeFlags.BestMerge);
				}
		}
	}

	public void SetGCUploaded(int Area, int Stage, Boolean bUploaded)
		{
		foreach (SaveStageData StageData in m_SaveStageDataList)
			{
			if ((StageData.m_Area==Area)&&(StageData.m_Stage==Stage))
				{
					// Found a record
					StageData.m_bGCScoreUploaded = bUploaded;
					// Do a full (auto-merge) save, but that will
					// unmerge it correctly
					SaveData(false, eMergeFlags.BestMerge);
				}
			}
		}

	public void ClearGCAchievementUploadedFlags()
	{
		foreach (SaveAchievementData AchieveData in m_SaveAchievementDataList) {
			AchieveData.m_bGCAchievementUploaded = false;
		}
	}

	public void SetGCAchievementUploaded(int ID, Boolean bUploaded)
		{
		foreach (SaveAchievementData AchieveData in m_SaveAchievementDataList)
			{
			if (AchieveData.m_ID==ID)
				{
					// Found a record
					AchieveData.m_bGCAchievementUploaded = bUploaded;
					// Do a full (auto-merge) save, but that will
					// unmerge it correctly
					SaveData(false, eMergeFlags.BestMerge);
				}
			}
		}

	public void QueueFastestTimeUploads()
	{
		if (m_SaveStageDataList.Count>0) {
			// Round-robin: each call looks at a single record, and the counter keeps rising across
			// calls. With 10 records, counter 13 picks record 3. Removing records only shifts
			// which one comes next.
			int Index = m_UploadIndex%m_SaveStageDataList.Count;
			m_UploadIndex++;

			SaveStageData StageData = m_SaveStageDataList[Index];
			if (!StageData.m_bGCScoreUploaded)
			{
				// The score is marked as uploaded only when the server manager accepts it. A
				// refusal leaves the flag false, so the record is tried again on a later pass.
				if (ServerManager.instance.AddGCFastestTimeUpload(StageData.m_Area, StageData.m_Stage, StageData.m_FastestTime))
				{
					StageData.m_bGCScoreUploaded = true;
				}
			}

			if (!StageData.m_bGhostUploaded)
			{
				// Load up the ghost file, and sync it
				Helpers.Log(string.Format("Queueing {0}:{1} for upload.", StageData.m_Area, StageData.m_Stage));

				int PackedStageIndex = Helpers.GetGlobalStageIndex(StageData.m_Area, StageData.m_Stage);

				// New way with 3 digits, supports up to 999 planned stages
				string FileName = string.Format("GhostReplay{0:000}", PackedStageIndex);

				string FolderPath = Helpers.GetFileFolderPath();
				string Filename = FolderPath + FileName + ".bytes";
				Byte[] CompressedData = null;
				if (File.Exists(Filename))
				{
					// Reads the whole replay file in one call, so its length must fit in an int.
					FileStream fsSource = new FileStream(Filename, FileMode.Open, FileAccess.Read);
					BinaryReader BRS = new BinaryReader(fsSource);
					int BytesToRead = (int)fsSource.Length;
					CompressedData = BRS.ReadBytes(BytesToRead);
					BRS.Close();
					fsSource.Close();
				}

				if (CompressedData!=null) 
				{
					ServerManager.instance.AddFastestTimeUpload(StageData.m_Area, StageData.m_Stage, StageData.m_FastestTime, CompressedData);
					StageData.m_bGhostUploaded = true;
				}
				else
				{
					// Mark as uploaded anyway (no data to upload)
					StageData.m_bGhostUploaded = true;
				}
			}

		}
	}

	public void QueueAchievementUploads()
	{
		if (m_SaveAchievementDataList.Count>0) {
			int Index = m_AchievementUploadIndex%m_SaveAchievementDataList.Count;
			m_AchievementUploadIndex++;

			SaveAchievementData AchieveData = m_SaveAchievementDataList[Index];
			if (!AchieveData.m_bGCAchievementUploaded)
			{
				if (ServerManager.instance.AddGCAchievementUpload(AchieveData.m_ID))
				{
					AchieveData.m_bGCAchievementUploaded = true;
				}
			}
		}
	}

	public void ResetLocalGhosts()
	{
		// Delete the files from the local ghost folder
		string FolderPath = Helpers.GetFileFolderPath();
		// Only packed indexes 0 to 29 are deleted. Replays written for higher indexes stay on
		// disk.
		for (int PackedStageIndex = 0; PackedStageIndex < 30; PackedStageIndex++) 
			{
			// In new code, files have a minimum of 3 digits, allowing for
			// up to 999 planned stages
			string FileName = string.Format("GhostReplay{0:000}", PackedStageIndex);
			string Filename = FolderPath + FileName + ".bytes";
			if (System.IO.File.Exists(Filename))
				{
				System.IO.File.Delete(Filename);
				}
			}

	}

	// Reset Data (for first time Run, or when user resets)
	/// <summary>
	/// Reset this instance of Save Settings
	/// </summary>
	public void Reset()
	{		
		// These take the default layout for the current device, so a reset on a tablet stores
		// tablet positions.
		m_DPadButtonPos [0] = GetDPadButtonPos (0, true);
		m_DPadButtonPos [1] = GetDPadButtonPos (1, true);
		m_DPadButtonPos [2] = GetDPadButtonPos (2, true);
		m_DifficultyLevel = 0;
		m_VolumeMusic = 1.0f;
		m_VolumeFX = 0.7f;
		m_bDPadVisible = true;
		m_ControllerConfig = eControllerConfig.KeyboardInverted;

		m_bDevMode = false;
		m_CTM = 0;
		// Ghost display settings
		m_bRecentGhostsOn = true;
		m_bFriendsGhostsOn = true;
		m_bBestTimeGhostsOn = true;
		m_bPeerGhostsOn = true;

		// Special: Prestige mode
		m_PrestigeModeBestArea = -1;
		m_PrestigeModeBestStage = -1;

		// Last played
		m_LastPlayedArea = 0;
		m_LastPlayedStage = 0;

		// Special: Costume data
		m_CurrentCostume = 0;
		m_CurrentAddonAccessories=-1;
		m_CurrentAddonClothing=-1;
		m_CurrentAddonHats=-1;
		m_CurrentAddonMasks=-1;

		// Special: Notifications
		m_bNotificationPrestigeUnlockedShown = false;

		// For costume unlocked notification
		m_LastNumUnopenedWearableItems = -1;

		// Stats Data
		m_Stat_NumJumps = 0;
		m_Stat_NumWallJumps = 0;
		m_Stat_NumDeathsWater = 0;
		m_Stat_NumDeathsSlime = 0;
		m_Stat_NumDeathsGas = 0;
		m_Stat_NumDeathsLava = 0;
		m_Stat_NumDeathsPoison = 0;
		m_Stat_NumDeathsCrushed = 0;
		m_Stat_NumDeathsEnemy = 0;
		m_Stat_DistanceTravelled = 0.0f;
		m_Stat_DistanceSwam = 0.0f;
		m_Stat_DistanceFallen = 0.0f;
		m_Stat_CoinsCollected = 0;
		m_Stat_SkullsCollected = 0;
		m_Stat_PlayingTime = 0.0f;
		m_Stat_PlayingTimeUnderwater = 0.0f;
		m_Stat_NumHeadBonks=0;
		m_Stat_NumCostumeChanges = 0;
		m_Stat_NumPrestigeGames = 0;

		m_Minigame_HighScore_Flappy = 0;
		m_Minigame_HighScore_Snake = 0;
		m_Minigame_HighScore_Boulder = 0;
		m_Minigame_HighScore_Runner = 0;
		m_Minigame_HighScore_Doodle = 0;

		// Replaces the key and pad arrays with new ones. Anything still holding the old arrays,
		// such as the play area, keeps the old values until UpdateControllerConfig runs.
		SetControllerConfigDefaults ();

		// SettingsData
		m_SaveStageDataList.Clear();
		m_SaveAreaDataList.Clear();
		m_SaveAchievementDataList.Clear();
		m_SaveFlagDataList.Clear();
		m_DayCharmDataList.Clear();
		m_OpenedWearableItemsDataList.Clear();
	}

	public void SetControllerConfigDefaults()
	{
		// Default controller configuration (left, right, up, down, jump, pause)
		m_ControllerConfigKey = new KeyCode[] { KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.Space, KeyCode.Escape };

		m_ControllerConfigPad = new InputControlType[] { InputControlType.DPadLeft, InputControlType.DPadRight, InputControlType.DPadUp, InputControlType.DPadDown, InputControlType.Action1, InputControlType.Start };

	}

	public float GetStageFastestTime(int Area, int Stage)
		{
		foreach (SaveStageData StageData in m_SaveStageDataList)
			{
			if ((StageData.m_Area==Area)&&(StageData.m_Stage==Stage))
				{
				return(StageData.m_FastestTime);
				}
			}
		// No record for this stage
		return(999.0f);
		}

	public float GetAreaFastestTime(int Area)
		{
		float TotalTime = 0.0f;
		int NumStages = 0;
		foreach (SaveStageData StageData in m_SaveStageDataList)
			{
			if ((StageData.m_Area==Area)&&(StageData.m_Stage>=0)&&(StageData.m_Stage<=5))
				{
				TotalTime += StageData.m_FastestTime;
				NumStages++;
				}
			}
		// Only valid when every stage of the area has a time
		if (NumStages==PersistentGameData.NUM_STAGES_PER_AREA)
			{
			return(TotalTime);
			}
		return(-1.0f);
		}

	public int GetNumStagesCompleted()
		{
		int TotalStagesCompleted = 0;
		foreach (SaveStageData StageData in m_SaveStageDataList)
			{
			// Check it's an Area that the player can see, and accounts for
			// areas not released yet
			if ((StageData.m_Area>=0)&&(StageData.m_Area<=4))
				{
				// Only include planned stages for targetted areas
				if ((StageData.m_Stage>=0)&&(StageData.m_Stage<=5))
					{
					if (StageData.m_bBadgeCompleted)
						{
						TotalStagesCompleted++;
						}
					}
				}
			}
		return(TotalStagesCompleted);
		}

	public int GetNumFastestTimes()
		{
		int TotalBadget = 0;
		foreach (SaveStageData StageData in m_SaveStageDataList)
			{
			// Check it's an Area that the player can see, and accounts for
			// areas not released yet
			if ((StageData.m_Area>=0)&&(StageData.m_Area<=4))
				{
				// Only include planned stages for targetted areas
				if ((StageData.m_Stage>=0)&&(StageData.m_Stage<=5))
					{
					if (StageData.m_bBadgeFastestTime)
						{
						TotalBadget++;
						}
					}
				}
			}
		return(TotalBadget);
		}

	public int GetNumStagesCompleted(int Area)
		{
		int TotalStagesCompleted = 0;
		foreach (SaveStageData StageData in m_SaveStageDataList)
			{
			if (StageData.m_Area==Area)
				{
				// Only include planned stages for targetted areas
				if ((StageData.m_Stage>=0)&&(StageData.m_Stage<=5))
					{
					if (StageData.m_bBadgeCompleted)
						{
						TotalStagesCompleted++;
						}
					}
				}
			}
		return(TotalStagesCompleted);
		}

	public int GetNumAllCoinsCollected()
		{
		int TotalStagesCoins = 0;
		foreach (SaveStageData StageData in m_SaveStageDataList)
			{
			// Check it's an Area that the player can see, and accounts for
			// areas not released yet
			if ((StageData.m_Area>=0)&&(StageData.m_Area<=4))
				{
				// Only include planned stages for targetted areas
				if ((StageData.m_Stage>=0)&&(StageData.m_Stage<=5))
					{
					if (StageData.m_bBadgeAllCoins)
						{
						TotalStagesCoins++;
						}
					}
				}
			}
		return(TotalStagesCoins);
		}

	public int GetNumSkullsCollected()
		{
		int TotalStagesSkulls = 0;
		foreach (SaveStageData StageData in m_SaveStageDataList)
			{
			// Check it's an Area that the player can see, and accounts for
			// areas not released yet
			if ((StageData.m_Area>=0)&&(StageData.m_Area<=4))
				{
				// Only include planned stages for targetted areas
				if ((StageData.m_Stage>=0)&&(StageData.m_Stage<=5))
					{
					if (StageData.m_bBadgeSkull)
						{
						TotalStagesSkulls++;
						}
					}
				}
			}
		return(TotalStagesSkulls);
		}

	public Boolean GetStageBadges(int Area, int Stage, ref Boolean bBadgeFastestTime, ref Boolean bBadgeAllCoins, ref Boolean bBadgeSkull, ref Boolean bBadgeCompleted)
		{
		foreach (SaveStageData StageData in m_SaveStageDataList)
			{
			if ((StageData.m_Area==Area)&&(StageData.m_Stage==Stage))
				{
				bBadgeFastestTime = StageData.m_bBadgeFastestTime;
				bBadgeAllCoins = StageData.m_bBadgeAllCoins;
				bBadgeSkull = StageData.m_bBadgeSkull;
				bBadgeCompleted = StageData.m_bBadgeCompleted;
				return(true);
				}
			}
		return(false);
		}

	public int GetTotalDayCharms()
		{ 
		return(m_DayCharmDataList.Count); 
		}

	public int GetTotalBadges()
		{ 
		int TotalBadges = 0;
		foreach (SaveStageData StageData in m_SaveStageDataList)
			{
			// Check it's an Area that the player can see, and accounts for
			// areas not released yet
				if ((StageData.m_Area>=0)&&(StageData.m_Area<=4))
					{
						if (StageData.m_bBadgeFastestTime)
							{
							TotalBadges++;
							}
						if (StageData.m_bBadgeAllCoins)
							{
							TotalBadges++;
							}
						if (StageData.m_bBadgeSkull)
							{
							TotalBadges++;
							}
						if (StageData.m_bBadgeCompleted)
							{
							TotalBadges++;
							}
					}
			}
		return(TotalBadges); 
		}

	public int GetBadgesAcquired(int Area)
		{
		int BadgesAcquired = 0;
		foreach (SaveStageData StageData in m_SaveStageDataList)
			{
			if (StageData.m_Area==Area) {
						if (StageData.m_bBadgeFastestTime)
						{
							BadgesAcquired++;
						}
						if (StageData.m_bBadgeAllCoins)
						{
							BadgesAcquired++;
						}
						if (StageData.m_bBadgeSkull)
						{
							BadgesAcquired++;
						}
						if (StageData.m_bBadgeCompleted)
						{
							BadgesAcquired++;
						}
					}
			}
		return(BadgesAcquired); 

		}

	// Return the total number of badges required
	public int GetBadgesRequired(int Area)
		{ 
		// We only need to complete this to unlock the next one
		int Result = 0;
		switch (Area)
			{
			case 0:
			default:
				Result = 0;
				break;
			case 1:
				Result = 6;
				break;
			case 2:
				Result = 18;
				break;
			case 3:
				Result = 34;
				break;
			case 4:
				Result = 56;
				break;
			case 5:
				// Area 5 asks for far more badges than areas 0 to 4 can hold. Any area not listed
				// here requires 0.
				Result = 840;
				break;
			}			
		return(Result); 
		}

	public int GetAreaOfLastCompletedStage()
		{ 
		int LargestArea = 0;

		// Cycle through all completed stages, and return the highest area
		foreach (SaveStageData StageData in m_SaveStageDataList)
			{
			// Completed records in any area count here, including area numbers above 4, which are
			// then clamped below.
			if (StageData.m_bBadgeCompleted)
				{
				if (StageData.m_Area>LargestArea)
					{
					LargestArea = StageData.m_Area;
					}
				}
			}
		// Limit the result if it's too high 
		// (because it can be 99 if they have the special badges)
		if (LargestArea>4)
			{
			LargestArea = 4;
			}

		return(LargestArea); 
		}

	public void GetAreaAndStageOfLastCompletedStage(ref int Area, ref int Stage)
	{
		Area = -1;
		Stage = -1;
		// Cycle through all completed stages, and return the highest area and stage
		foreach (SaveStageData StageData in m_SaveStageDataList) {
			if (StageData.m_bBadgeCompleted) {
				// Area and stage are maximised separately, not as a pair. Completed stages (1,5)
				// and (2,0) give area 2, stage 5. Both stay -1 when nothing is completed.
				if (StageData.m_Area > Area) {
					Area = StageData.m_Area;
				}
				if (StageData.m_Stage > Stage) {
					Stage = StageData.m_Stage;
				}

			}
		}
	}

	public float GetStageCompletion(int Area, int Stage)
	{

		// Get the completion for the stage, as the % of hearts (not stages)
		float Result = 0.0f;
		foreach (SaveStageData StageData in m_SaveStageDataList) {
			if ((StageData.m_Area == Area) && (StageData.m_Stage == Stage)) {
				if (StageData.m_bBadgeFastestTime) {
					Result += 0.25f;
				}
				if (StageData.m_bBadgeAllCoins) {
					Result += 0.25f;
				}
				if (StageData.m_bBadgeSkull) {
					Result += 0.25f;
				}
				if (StageData.m_bBadgeCompleted) {
					Result += 0.25f;
				}

				// Returns at the first matching record, with 0.25 for each of the 4 badges. Three
				// badges give 0.75.
				return (Result);
			}

		}
		return(Result);
	}

	public Boolean HasStageSkull(int Area, int Stage)
		{
		foreach (SaveStageData StageData in m_SaveStageDataList)
			{
			if ((StageData.m_Area==Area)&&(StageData.m_Stage==Stage))
				{
				if (StageData.m_bBadgeSkull)
					{
					return(true);
					}
				}
			}
		return(false);
		}

	public Boolean HasUnopenedWearableItems()
	{
		int NumBadges = GetTotalBadges();
		int NumCharms = GetTotalDayCharms();

		List<WearableItemData> Items = WearableItemManager.GetAllItems();
		// Stops at the first unopened item. GetNumUnopenedWearableItems counts them all with the
		// same rules.
		for (int i=0; i<Items.Count; i++)
		{
			Boolean bLocked = true;
			// An item unlocks only when both the total badge count and the day charm count reach
			// its requirements.
			if ((NumBadges>=Items[i].m_BadgesRequired)&&(NumCharms>=Items[i].m_DayCharmsRequired))
			{
				bLocked = false;
			}
			// Items come from one flat list, so the index is made type-relative by subtracting the
			// type's offset. An item at flat position 12 in a type that starts at 10 is stored as
			// index 2.
			Boolean bUnopened = !HasOpenedWearableItem(Items[i].m_Type, (i-WearableItemManager.GetTypeOffset(Items[i].m_Type)));
			if (bLocked)
			{
				bUnopened = false;
			}

			// Do not check anything that has a 0,0 status, because it means it's
			// already unlocked (placeholder item for default style)
			if ((Items[i].m_BadgesRequired == 0) && (Items[i].m_DayCharmsRequired == 0))
			{
				bUnopened = false;
			}
			if (bUnopened) 
			{
				// As soon as we have one unopened item, indicate this!
				return(true);
			}
		}
		return(false);
	}

	/// <summary>
	/// When bFilterByType is true, only items of FilterType are counted. Otherwise the FilterType
	/// value is ignored.
	/// </summary>
	public int GetNumUnopenedWearableItems(Boolean bFilterByType=false, eWearableItemType FilterType=eWearableItemType.Accessories)
		{
		int Result = 0;

		int NumBadges = GetTotalBadges();
		int NumCharms = GetTotalDayCharms();

		List<WearableItemData> Items = WearableItemManager.GetAllItems();
		for (int i=0; i<Items.Count; i++)
			{
			// Filter by type, for testing for each tab of opened/unopened costumes
			if (bFilterByType && (Items[i].m_Type != FilterType)) 
			{
				continue;
			}

			Boolean bLocked = true;
			if ((NumBadges>=Items[i].m_BadgesRequired)&&(NumCharms>=Items[i].m_DayCharmsRequired))
				{
				bLocked = false;
				}
			Boolean bUnopened = !HasOpenedWearableItem(Items[i].m_Type, (i-WearableItemManager.GetTypeOffset(Items[i].m_Type)));
			if (bLocked)
				{
				bUnopened = false;
				}
			// Do not check anything that has a 0,0 status, because it means it's
			// already unlocked (placeholder item for default style)
			if ((Items[i].m_BadgesRequired == 0) && (Items[i].m_DayCharmsRequired == 0))
				{
				bUnopened = false;
				}
			if (bUnopened)
				{
				Result++; 
				}
			}
		return(Result); 
		}

	public bool IsPrestigeActive ()
	{
		bool bResult = false;

		// Only allow this when the last stage is unlocked
		if (GetNumStagesCompleted () >= 6) {
			bResult = true;
		}
		// Add secret activation code, we need this for the badge
		// until the player has manually unlocked the functionality
		if (!GetDebugLogging ()) {
			bResult = false;
		}
		return (bResult);
	}

	public Boolean HasOpenedWearableItem(eWearableItemType Type, int Index)
		{
		// Packs the item type into the upper 16 bits and the index into the lower 16. Type 2 with
		// index 5 gives 0x20005 (131077). Indexes of 65536 or more are masked and would collide
		// with lower ones.
		int PackedMask = (int)Type<<16|(Index&0xffff);

		foreach (int DataItem in m_OpenedWearableItemsDataList)
			{
			if (DataItem==PackedMask)
				{
				return(true);
				}
			}
		return(false);
		}

	public Boolean HasOpenedWearableItemPacked(int SearchItem)
		{
		foreach (int DataItem in m_OpenedWearableItemsDataList)
			{
			if (DataItem==SearchItem) 
				{
				return(true);
				}
			}
		return(false);
		}

	public void SetOpenedWearableItem(eWearableItemType Type, int Index, Boolean bSaveData=true)
		{
		// We only add it if it's not already there
		if (!HasOpenedWearableItem(Type, Index)) 
			{
			// Store as a 16/16 packed structure
			int PackedMask = (int)Type<<16|(Index&0xffff);

			m_OpenedWearableItemsDataList.Add(PackedMask);
			if (bSaveData)
				{
				SaveData(false, eMergeFlags.BestMerge);
				}
			}
		}

	public Boolean HasCollectedDayCharm(int Day)
		{
		foreach (int DataItem in m_DayCharmDataList)
			{
			if (DataItem==Day) 
				{
				return(true);
				}
			}
		return(false);
		}

	public void SetDayCharmCollected(int Day, Boolean bSaveData=true)
		{
		// We only add it if it's not already there
		foreach (int DataItem in m_DayCharmDataList)
			{
			if (DataItem==Day) 
				{
				return;
				}
			}

		// Ok, it's not already collected, so add it
		m_DayCharmDataList.Add(Day);
		if (bSaveData)
			{
			SaveData(false, eMergeFlags.BestMerge);
			}
		}

	public Boolean HasCollectedRock(int Area)
		{
		foreach (SaveAreaData AreaData in m_SaveAreaDataList)
			{
			if (AreaData.m_Area==Area)
				{
				if (AreaData.m_bRockCollected)
					{
					return(true);
					}
				}
			}
		return(false);
		}

	public Boolean HasUsedCairn(int Area)
		{
		foreach (SaveAreaData AreaData in m_SaveAreaDataList)
			{
			if (AreaData.m_Area==Area)
				{
				if (AreaData.m_bCairnUsed)
					{
					return(true);
					}
				}
			}
		return(false);
		}

	// SetStageInfo returns true if it's their fastest time so far for the stage
	public Boolean SetStageInfo(int Area, int Stage, float FastestTime, 
								GhostData Ghost, 
								Boolean bBadgeFastestTime, 
								Boolean bBadgeAllCoins, 
								Boolean bBadgeSkull, 
								Boolean bBadgeCompleted)
		{

		// Rejects negative indexes before any replay file is written.
		if ((Area<0)||(Stage<0))
			{
			Helpers.LogError("Illegal area/stage number!");
			return(false);
			}

		// Compress the data first
		Byte[] CompressedData = Ghost.GetCompressedData();

		int PackedStageIndex = Helpers.GetGlobalStageIndex(Area, Stage);

		// The ghost replay is written to a local file for the fastest time,
		// so it can be uploaded later
		// New way with 3 digits, supports up to 999 planned stages
		string FileName = string.Format("GhostReplay{0:000}", PackedStageIndex);

		string FolderPath = Helpers.GetFileFolderPath();
		string Filename = FolderPath + FileName + ".bytes";

		// Badges are only ever set, never cleared. They are updated even when the run is slower,
		// but in that case the method returns without saving, so those badge changes reach disk
		// only at the next save.
		foreach (SaveStageData StageData in m_SaveStageDataList) {
			if ((StageData.m_Area == Area) && (StageData.m_Stage == Stage)) {
				// Set any badges to true if set
				if (bBadgeFastestTime) {
					StageData.m_bBadgeFastestTime = true;
				}
				if (bBadgeAllCoins) {
					StageData.m_bBadgeAllCoins = true;
				}
				if (bBadgeSkull) {
					StageData.m_bBadgeSkull = true;
				}
				if (bBadgeCompleted) {
					StageData.m_bBadgeCompleted = true;
				}

				// Found a record
				if (FastestTime < StageData.m_FastestTime) {
					Helpers.WriteAllBytes(Filename, CompressedData);
					StageData.m_FastestTime = FastestTime;
					StageData.m_bGhostUploaded = false;
					StageData.m_bGCScoreUploaded = false;
					// Do a full (auto-merge) save, but that will
					// unmerge it correctly
					SaveData(false, eMergeFlags.BestMerge);
					return (true);
				} 
				else 
				{
					return(false);
				}
			}


		}

		// Otherwise add it
		Helpers.WriteAllBytes(Filename, CompressedData);
		SaveStageData NewStageData = new SaveStageData();
		NewStageData.m_Area = Area;
		NewStageData.m_Stage = Stage;
		NewStageData.m_FastestTime = FastestTime;
		NewStageData.m_bGhostUploaded = false;
		NewStageData.m_bGCScoreUploaded = false;
		if (bBadgeFastestTime) {
			NewStageData.m_bBadgeFastestTime = true;
		}
		if (bBadgeAllCoins) {
			NewStageData.m_bBadgeAllCoins = true;
		}
		if (bBadgeSkull) {
			NewStageData.m_bBadgeSkull = true;
		}
		if (bBadgeCompleted) {
			NewStageData.m_bBadgeCompleted = true;
		}
		m_SaveStageDataList.Add(NewStageData);

		// Do a full (auto-merge) save, but that will
		// unmerge it correctly
		SaveData(false, eMergeFlags.BestMerge);

		return(true);	// No record, so sure, it's the fastest
		}

	public void SetCairnUsed(int Area, Boolean bCairnUsed, Boolean bSaveData=true)
		{
		// Passing false returns at once, so this method can only set the cairn, never clear it.
		if (!bCairnUsed)
			{
			return;
			}
		// A negative area is only logged. It is still stored below.
		if (Area<0)
			{
			Helpers.LogError("Illegal area number!");
			}
		foreach (SaveAreaData AreaData in m_SaveAreaDataList)
			{
			if (AreaData.m_Area==Area)
				{
				// Found a record
				AreaData.m_bCairnUsed = bCairnUsed;
				if (bSaveData)
					{
					SaveData(false, eMergeFlags.BestMerge);
					}
				return;
				}
			}
		// Didn't find it, so add it
		SaveAreaData NewAreaData = new SaveAreaData();
		NewAreaData.m_Area = Area;
		NewAreaData.m_bCairnUsed = bCairnUsed;
		NewAreaData.m_bRockCollected = false;
		m_SaveAreaDataList.Add(NewAreaData);
		if (bSaveData)
			{
			SaveData(false, eMergeFlags.BestMerge);
			}
		}

	public void SetRockCollected(int Area, Boolean bRockCollected, Boolean bSaveData=true)
		{
		// As with the cairn, false is ignored, so a collected rock cannot be cleared here.
		if (!bRockCollected)
			{
			return;
			}
		if (Area<0)
			{
			Helpers.LogError("Illegal area number!");
			}
		foreach (SaveAreaData AreaData in m_SaveAreaDataList)
			{
			if (AreaData.m_Area==Area)
				{
				// Found a record
				AreaData.m_bRockCollected = bRockCollected;
				if (bSaveData)
					{
					SaveData(false, eMergeFlags.BestMerge);
					}
				return;
				}
			}
		// Didn't find it, so add it
		SaveAreaData NewAreaData = new SaveAreaData();
		NewAreaData.m_Area = Area;
		NewAreaData.m_bCairnUsed = false;
		NewAreaData.m_bRockCollected = bRockCollected;
		m_SaveAreaDataList.Add(NewAreaData);
		if (bSaveData)
			{
			SaveData(false, eMergeFlags.BestMerge);
			}
		}

	/// <summary>
	/// Init this instance of Save Settings
	/// </summary>
	private void Init()
	{	
		// Init runs only once per instance. Reset runs first so any field the file lacks keeps its
		// default value.
		if (!m_bInitialised) 
		{
			m_bInitialised=true;

			// Set the default data first
			Reset();

			// Load the data from the local save file
			if (!LoadDataInternal("SaveManagerLocal", false))
				{
				// We don't have a save file, so save the default values
				// set at this point
				SaveData(false,eMergeFlags.FullRemote);
				}
			else
				{
				// Do a full (auto-merge) save, so that it will auto-merge
				// with local and cloud saves, ready for upload or local save
				SaveData(false,eMergeFlags.BestMerge);
				}
		}
	}
	
	// This internal version controls loading/checking/decrypting as required
	public Boolean LoadData(Boolean bFromCloud=false)
		{
		if (bFromCloud)
			{
			return(LoadDataInternal("SaveManagerCloud", true));
			}
		else
			{
			return(LoadDataInternal("SaveManagerLocal", false));
			}
		}
		
		
	// This internal version controls loading/checking/decrypting as required
	public Boolean SaveData(Boolean bToCloud=false, eMergeFlags MergeFlags=eMergeFlags.BestMerge)
		{
		if (bToCloud)
			{
			return(SaveDataInternal("SaveManagerCloud", true));
			}
		else
			{
			// When we are saving local data, we need to do a data-Merge first
			// Load the cloud data into a temporary save manager
			SaveManager CloudSaveManager = new SaveManager();
			CloudSaveManager.Reset();
			// LoadDataInternal returns false whenever bFromCloud is true, so with the loaders in
			// this class CloudDataExisted is false and the else branch runs. The merge path only
			// matters if cloud loading starts returning data.
			Boolean CloudDataExisted = CloudSaveManager.LoadData(true);

			if (CloudDataExisted)
				{
				// Merge the cloud data with ours
				int MergeCount = Merge(CloudSaveManager, MergeFlags);
				Helpers.Log("Merged cloud with: " + MergeCount + " changes");

				// SaveDataInternal returns false for the cloud target without writing, so this and
				// the matching call below only keep the call order in place. The local save at the
				// end is the one that reaches disk.
				SaveDataInternal("SaveManagerCloud", true);

				// Update the controller configuration parameters
				UpdateControllerConfig();
				}
			else
				{
				SaveDataInternal("SaveManagerCloud", true);

				// Update the controller configuration parameters
				UpdateControllerConfig();
				}
			// Only the local write's result is returned. A cloud write can report false without
			// making SaveData fail.
			return(SaveDataInternal("SaveManagerLocal", false));
			}
		}

	// This internal version simply does the load without any decryption
	private Boolean LoadDataInternal(string FileName, Boolean bFromCloud)
		{
		if (bFromCloud)
		{
			// Loading from the cloud is not supported
			return(false);
		}
		else
		{
			// Work out which device we are so we can check for file
			string FolderPath = Helpers.GetFileFolderPath();
			string Filename = FolderPath+FileName+".txt";

			Helpers.Log("Loading save data locally: " + FileName);

			if (File.Exists(Filename))
			{
				LoadJSON(Filename, false);
			}
			else
			{
				Helpers.Log("Save data from local not found!");
				return(false);
			}
		}
		return(true);
		}

	// This internal version simply does the save without any encryption
	private Boolean SaveDataInternal(string FileName, Boolean bToCloud)
	{
		if (bToCloud)
		{
			// We never write to the Cloud
			return(false);
			}
		else
			{

			// Work out which device we are so we can check for file
			string FolderPath = Helpers.GetFileFolderPath();
			string Filename = FolderPath + FileName + ".txt";

			Helpers.Log("Saving local save data: " + FileName);

			SaveJSON(Filename, false);
			}
		return(true);
		}
		
	// Take the remote value if it is higher, returns 1 if changed
	private int MergeHighestInt(int RemoteVal, ref int LocalVal)
		{
		if (RemoteVal>LocalVal) 
			{
			LocalVal = RemoteVal;
			return(1);
			}
		else 
			{
			return(0);
			}
		}
	private int MergeHighestFloat(float RemoteVal, ref float LocalVal)
		{
		if (RemoteVal>LocalVal) 
			{
			LocalVal = RemoteVal;
			return(1);
			}
		else 
			{
			return(0);
			}
		}

	public enum eDifficulty { Easy, Hard };

	// Options for merging - if the current save picks
	// new stuff from the input, then it returns number
	// of changes made, otherwise it returns 0
	public enum eMergeFlags
		{
		FullRemote,	// Full Remote, keep none of our local settings
		BestMerge	// Allow local best data to overwrite cloud, effectively synkcing all cloud data locally
		}

	/// <summary>
	/// Merge the specified newer save game data online, into our current
	/// save game data values - we only ever choose our values if greater 
	/// than the current setting to keep the highest figures
	/// </summary>
	private int Merge(SaveManager RemoteSaveManager, eMergeFlags MergeFlags)
		{
		int ChangeCount = 0;
		switch (MergeFlags)
			{
			case eMergeFlags.FullRemote:
				{		
				// Starts at -1 so a full copy reports a change even when nothing differs. Each
				// prestige improvement then adds 1 on top of that.
				ChangeCount = 0-1;	// Always signal a change when doing full merge

				// Settings data - ALWAYS overwrite when doing full merge
				m_Stat_NumJumps = RemoteSaveManager.m_Stat_NumJumps;
				m_Stat_NumWallJumps = RemoteSaveManager.m_Stat_NumWallJumps;
				m_Stat_NumDeathsWater = RemoteSaveManager.m_Stat_NumDeathsWater;
				m_Stat_NumDeathsSlime = RemoteSaveManager.m_Stat_NumDeathsSlime;
				m_Stat_NumDeathsGas = RemoteSaveManager.m_Stat_NumDeathsGas;
				m_Stat_NumDeathsLava = RemoteSaveManager.m_Stat_NumDeathsLava;
				m_Stat_NumDeathsPoison = RemoteSaveManager.m_Stat_NumDeathsPoison;
				m_Stat_NumDeathsCrushed = RemoteSaveManager.m_Stat_NumDeathsCrushed;
				m_Stat_NumDeathsEnemy = RemoteSaveManager.m_Stat_NumDeathsEnemy;
				m_Stat_DistanceTravelled = RemoteSaveManager.m_Stat_DistanceTravelled;
				m_Stat_DistanceSwam = RemoteSaveManager.m_Stat_DistanceSwam;
				m_Stat_DistanceFallen = RemoteSaveManager.m_Stat_DistanceFallen;
				m_Stat_CoinsCollected = RemoteSaveManager.m_Stat_CoinsCollected;
				m_Stat_SkullsCollected = RemoteSaveManager.m_Stat_SkullsCollected;
				m_Stat_PlayingTime = RemoteSaveManager.m_Stat_PlayingTime;
				m_Stat_PlayingTimeUnderwater = RemoteSaveManager.m_Stat_PlayingTimeUnderwater;
				m_Stat_NumHeadBonks = RemoteSaveManager.m_Stat_NumHeadBonks;
				m_Stat_NumCostumeChanges = RemoteSaveManager.m_Stat_NumCostumeChanges;
				m_Stat_NumPrestigeGames = RemoteSaveManager.m_Stat_NumPrestigeGames;

				// eControllerConfig
				m_ControllerConfig = RemoteSaveManager.m_ControllerConfig;
				// For testing only
				m_bDevMode = RemoteSaveManager.m_bDevMode;

				// Ghost display settings
				m_bRecentGhostsOn = RemoteSaveManager.m_bRecentGhostsOn;
				m_bFriendsGhostsOn = RemoteSaveManager.m_bFriendsGhostsOn;
				m_bBestTimeGhostsOn = RemoteSaveManager.m_bBestTimeGhostsOn;
				m_bPeerGhostsOn = RemoteSaveManager.m_bPeerGhostsOn;

				// Notifications
				m_bNotificationPrestigeUnlockedShown = RemoteSaveManager.m_bNotificationPrestigeUnlockedShown;

				// Special: Prestige mode
				int CurrentBest = m_PrestigeModeBestArea*PersistentGameData.NUM_STAGES_PER_AREA+m_PrestigeModeBestStage;
				int TestValue = RemoteSaveManager.m_PrestigeModeBestArea*PersistentGameData.NUM_STAGES_PER_AREA+RemoteSaveManager.m_PrestigeModeBestStage;
				if (TestValue>CurrentBest) 
					{
					m_PrestigeModeBestArea = RemoteSaveManager.m_PrestigeModeBestArea;
					m_PrestigeModeBestStage = RemoteSaveManager.m_PrestigeModeBestStage;
					ChangeCount++;
					}

				// Last played is taken from the remote
				m_LastPlayedArea = RemoteSaveManager.m_LastPlayedArea;
				m_LastPlayedStage = RemoteSaveManager.m_LastPlayedStage;

				// Special: Costume Data
				m_CurrentCostume = RemoteSaveManager.m_CurrentCostume;
				m_CurrentAddonAccessories = RemoteSaveManager.m_CurrentAddonAccessories;
				m_CurrentAddonClothing = RemoteSaveManager.m_CurrentAddonClothing;
				m_CurrentAddonHats = RemoteSaveManager.m_CurrentAddonHats;
				m_CurrentAddonMasks = RemoteSaveManager.m_CurrentAddonMasks;

				// Current/general settings data
				m_VolumeMusic = RemoteSaveManager.m_VolumeMusic;
				m_VolumeFX = RemoteSaveManager.m_VolumeFX;
				m_bDPadVisible = RemoteSaveManager.m_bDPadVisible;
				m_DifficultyLevel = RemoteSaveManager.m_DifficultyLevel;
				m_DPadButtonPos[0] = RemoteSaveManager.m_DPadButtonPos[0];
				m_DPadButtonPos[1] = RemoteSaveManager.m_DPadButtonPos[1];
				m_DPadButtonPos[2] = RemoteSaveManager.m_DPadButtonPos[2];
				// The key and pad arrays are copied element by element into the existing arrays.
				// Both sides must hold at least 6 entries.
				for (int i=0; i<6; i++)
					{
					m_ControllerConfigKey[i] = RemoteSaveManager.m_ControllerConfigKey[i];
					m_ControllerConfigPad[i] = RemoteSaveManager.m_ControllerConfigPad[i];
					}

				// Data arrays
				m_SaveStageDataList = RemoteSaveManager.m_SaveStageDataList;
				m_SaveAreaDataList = RemoteSaveManager.m_SaveAreaDataList;
				m_SaveAchievementDataList = RemoteSaveManager.m_SaveAchievementDataList;
				m_SaveFlagDataList = RemoteSaveManager.m_SaveFlagDataList;
				// Costumes Array
				m_DayCharmDataList = RemoteSaveManager.m_DayCharmDataList;
				m_OpenedWearableItemsDataList = RemoteSaveManager.m_OpenedWearableItemsDataList;
				}
				break;

			case eMergeFlags.BestMerge:
				{ 
				// If they've seen the notification popup for it, it
				// can never be 'shown' again
				if ((RemoteSaveManager.m_bNotificationPrestigeUnlockedShown)&&
					(!m_bNotificationPrestigeUnlockedShown)) 
					{
				m_bNotificationPrestigeUnlockedShown = true;
				ChangeCount++;
					}

				// Only merge settings, but not last played setting, because
				// that is always updated locally

				// Settings/Stats - best entry wins
				ChangeCount += MergeHighestInt(RemoteSaveManager.m_Stat_NumJumps, ref m_Stat_NumJumps);
				ChangeCount += MergeHighestInt(RemoteSaveManager.m_Stat_NumDeathsWater, ref m_Stat_NumDeathsWater);
				ChangeCount += MergeHighestInt(RemoteSaveManager.m_Stat_NumDeathsSlime, ref m_Stat_NumDeathsSlime);
				ChangeCount += MergeHighestInt(RemoteSaveManager.m_Stat_NumDeathsGas, ref m_Stat_NumDeathsGas);
				ChangeCount += MergeHighestInt(RemoteSaveManager.m_Stat_NumDeathsLava, ref m_Stat_NumDeathsLava);
				ChangeCount += MergeHighestInt(RemoteSaveManager.m_Stat_NumDeathsPoison, ref m_Stat_NumDeathsPoison);
				ChangeCount += MergeHighestInt(RemoteSaveManager.m_Stat_NumDeathsCrushed, ref m_Stat_NumDeathsCrushed);
				ChangeCount += MergeHighestInt(RemoteSaveManager.m_Stat_NumDeathsEnemy, ref m_Stat_NumDeathsEnemy);
				ChangeCount += MergeHighestFloat(RemoteSaveManager.m_Stat_DistanceTravelled, ref m_Stat_DistanceTravelled);
				ChangeCount += MergeHighestFloat(RemoteSaveManager.m_Stat_DistanceSwam, ref m_Stat_DistanceSwam);
				ChangeCount += MergeHighestFloat(RemoteSaveManager.m_Stat_DistanceFallen, ref m_Stat_DistanceFallen);
				ChangeCount += MergeHighestInt(RemoteSaveManager.m_Stat_CoinsCollected, ref m_Stat_CoinsCollected);
				ChangeCount += MergeHighestInt(RemoteSaveManager.m_Stat_SkullsCollected, ref m_Stat_SkullsCollected);
				ChangeCount += MergeHighestFloat(RemoteSaveManager.m_Stat_PlayingTime, ref m_Stat_PlayingTime);
				ChangeCount += MergeHighestFloat(RemoteSaveManager.m_Stat_PlayingTimeUnderwater, ref m_Stat_PlayingTimeUnderwater);
				ChangeCount += MergeHighestInt(RemoteSaveManager.m_Stat_NumHeadBonks, ref m_Stat_NumHeadBonks);
				ChangeCount += MergeHighestInt(RemoteSaveManager.m_Stat_NumCostumeChanges, ref m_Stat_NumCostumeChanges);
				ChangeCount += MergeHighestInt(RemoteSaveManager.m_Stat_NumPrestigeGames, ref m_Stat_NumPrestigeGames);
				// Don't merge Current costume either

				// Stage array also contains other badge merging, this will
				// merge decided best of both
				foreach (SaveStageData RemoteStageData in RemoteSaveManager.m_SaveStageDataList)
					{
					Boolean bFound = false;
					foreach (SaveStageData LocalStageData in m_SaveStageDataList) 
						{
						if ((LocalStageData.m_Area==RemoteStageData.m_Area)
						    &&(LocalStageData.m_Stage==RemoteStageData.m_Stage))
							{
							bFound = true;
							// Always keep lower number, as it's faster
							if (RemoteStageData.m_FastestTime<LocalStageData.m_FastestTime)
								{
								LocalStageData.m_FastestTime = RemoteStageData.m_FastestTime;
								ChangeCount++;
								}
							if ((RemoteStageData.m_bBadgeFastestTime)&&(!LocalStageData.m_bBadgeFastestTime))
								{
								LocalStageData.m_bBadgeFastestTime = true;
								ChangeCount++;
								}
							if ((RemoteStageData.m_bBadgeAllCoins)&&(!LocalStageData.m_bBadgeAllCoins))
								{
								LocalStageData.m_bBadgeAllCoins = true;
								ChangeCount++;
								}
							if ((RemoteStageData.m_bBadgeSkull)&&(!LocalStageData.m_bBadgeSkull))
								{
								LocalStageData.m_bBadgeSkull = true;
								ChangeCount++;
								}
							if ((RemoteStageData.m_bBadgeCompleted)&&(!LocalStageData.m_bBadgeCompleted))
								{
								LocalStageData.m_bBadgeCompleted = true;
								ChangeCount++;
								}
							}
						}
					// Don't have that stage record saved locally, so add to the list
					if (!bFound)
						{
						SaveStageData StageData = new SaveStageData();
						StageData.m_Area = RemoteStageData.m_Area;
						StageData.m_Stage = RemoteStageData.m_Stage;
						StageData.m_FastestTime = RemoteStageData.m_FastestTime;
						// Records that arrive only from the remote side are marked as already
						// uploaded, so the upload queue does not send them again from this device.
						StageData.m_bGhostUploaded = true;
						StageData.m_bGCScoreUploaded = true;
						StageData.m_bBadgeFastestTime = RemoteStageData.m_bBadgeFastestTime;
						StageData.m_bBadgeAllCoins = RemoteStageData.m_bBadgeAllCoins;
						StageData.m_bBadgeSkull = RemoteStageData.m_bBadgeSkull;
						StageData.m_bBadgeCompleted = RemoteStageData.m_bBadgeCompleted;
						m_SaveStageDataList.Add(StageData);
						}
					}

				// Area array
				foreach (SaveAreaData RemoteAreaData in RemoteSaveManager.m_SaveAreaDataList)
					{
					Boolean bFound = false;
					foreach (SaveAreaData LocalAreaData in m_SaveAreaDataList) 
						{
						if (LocalAreaData.m_Area==RemoteAreaData.m_Area)
							{
							bFound = true;
							if ((RemoteAreaData.m_bCairnUsed)&&(!LocalAreaData.m_bCairnUsed))
								{
								LocalAreaData.m_bCairnUsed = true;
								ChangeCount++;
								}
							if ((RemoteAreaData.m_bRockCollected)&&(!LocalAreaData.m_bRockCollected))
								{
								LocalAreaData.m_bRockCollected = true;
								ChangeCount++;
								}
							}
						}
					// Don't have that area record saved locally, so add to the list
					if (!bFound)
						{
						SaveAreaData AreaData = new SaveAreaData();
						AreaData.m_Area = RemoteAreaData.m_Area;
						AreaData.m_bCairnUsed = RemoteAreaData.m_bCairnUsed;
						AreaData.m_bRockCollected = RemoteAreaData.m_bRockCollected;
						m_SaveAreaDataList.Add(AreaData);
						}
				}

				// Achievement array
				foreach (SaveAchievementData RemoteAchieveData in RemoteSaveManager.m_SaveAchievementDataList)
					{
					Boolean bFound = false;
					foreach (SaveAchievementData LocalAchieveData in m_SaveAchievementDataList) 
						{
						// Achievements already held locally keep the local uploaded flag. Only
						// missing IDs are copied over, together with the remote flag.
						if (LocalAchieveData.m_ID==RemoteAchieveData.m_ID)
							{
							bFound = true;
							}
						}
					// Don't have that achievement record saved locally, so add to the list
					if (!bFound)
						{
						SaveAchievementData AchieveData = new SaveAchievementData();
						AchieveData.m_ID = RemoteAchieveData.m_ID;
						AchieveData.m_bGCAchievementUploaded = RemoteAchieveData.m_bGCAchievementUploaded;
						m_SaveAchievementDataList.Add(AchieveData);
						}
				}

				// Flags array
				foreach (SaveFlagData RemoteFlagData in RemoteSaveManager.m_SaveFlagDataList)
					{
					Boolean bFound = false;
					foreach (SaveFlagData LocalFlagData in m_SaveFlagDataList) 
						{
						if (LocalFlagData.m_ID==RemoteFlagData.m_ID)
							{
							bFound = true;
							// Flags that exist on both sides keep the higher value, so a flag that
							// was set to 1 on either side stays at 1.
							ChangeCount += MergeHighestInt(RemoteFlagData.m_Value, ref LocalFlagData.m_Value);
							}
						}
					// Don't have that flag record saved locally, so add to the list
					if (!bFound)
						{
						SaveFlagData FlagData = new SaveFlagData();
						FlagData.m_ID = RemoteFlagData.m_ID;
						FlagData.m_Value = RemoteFlagData.m_Value;
						m_SaveFlagDataList.Add(FlagData);
						}
				}

				// Day Charms array
				foreach (int RemoteDayCharm in RemoteSaveManager.m_DayCharmDataList)
					{
					if (!HasCollectedDayCharm(RemoteDayCharm)) 
						{
						// Save it locally
						SetDayCharmCollected(RemoteDayCharm, false);
						ChangeCount++;
						}
					}

				// Opened Costumes array
				foreach (int RemoteOpenedCostumes in RemoteSaveManager.m_OpenedWearableItemsDataList)
					{
					if (!HasOpenedWearableItemPacked(RemoteOpenedCostumes)) 
						{
						// Save it locally
						m_OpenedWearableItemsDataList.Add(RemoteOpenedCostumes);
						ChangeCount++;
						}
					}
				}
				break;
			}
		return(ChangeCount);
		}
		
	private string GetJSON()
		{
		JSON json = new JSON();

		JSON SettingsNode = new JSON();
		SettingsNode["DPadButtonPos0"] = (JSON)m_DPadButtonPos[0];
		SettingsNode["DPadButtonPos1"] = (JSON)m_DPadButtonPos[1];
		SettingsNode["DPadButtonPos2"] = (JSON)m_DPadButtonPos[2];
		SettingsNode["DifficultyLevel"] = m_DifficultyLevel;
		SettingsNode["VolumeMusic"] = m_VolumeMusic;
		SettingsNode["VolumeFX"] = m_VolumeFX;
		SettingsNode["DPadVisible"] = m_bDPadVisible;
		SettingsNode["ControllerConfig"] = m_ControllerConfig;
		SettingsNode["DevMode"] = m_bDevMode;
		SettingsNode["DebugLogging"] = m_bDebugLogging;

		// Ghost display settings
		SettingsNode["RecentGhostsOn"] = m_bRecentGhostsOn;
		SettingsNode["FriendsGhostsOn"] = m_bFriendsGhostsOn;
		SettingsNode["BestTimeGhostsOn"] = m_bBestTimeGhostsOn;
		SettingsNode["PeerGhostsOn"] = m_bPeerGhostsOn;

		// Notifications
		SettingsNode["NotificationPrestigeUnlockedShown"] = m_bNotificationPrestigeUnlockedShown;

		SettingsNode["PrestigeModeBestArea"] = m_PrestigeModeBestArea;
		SettingsNode["PrestigeModeBestStage"] = m_PrestigeModeBestStage;

		SettingsNode["LastPlayedArea"] = m_LastPlayedArea;
		SettingsNode["LastPlayedStage"] = m_LastPlayedStage;

		// Character costume Save
		SettingsNode["CurrentCostume"] = m_CurrentCostume;
		SettingsNode["CurrentAddonAccessories"] = m_CurrentAddonAccessories;
		SettingsNode["CurrentAddonClothing"] = m_CurrentAddonClothing;
		SettingsNode["CurrentAddonHats"] = m_CurrentAddonHats;
		SettingsNode["CurrentAddonMasks"] = m_CurrentAddonMasks;

		// Controller configuration
		for (int i = 0; i < 6; i++)
			{
			SettingsNode["ConfigKey" + i] = (int)m_ControllerConfigKey[i];
			SettingsNode["ConfigPad" + i] = (int)m_ControllerConfigPad[i];
			}

		SettingsNode["Stat_NumJumps"] = m_Stat_NumJumps;
		SettingsNode["Stat_NumWallJumps"] = m_Stat_NumWallJumps;
		SettingsNode["Stat_NumDeathsWater"] = m_Stat_NumDeathsWater;
		SettingsNode["Stat_NumDeathsSlime"] = m_Stat_NumDeathsSlime;
		SettingsNode["Stat_NumDeathsGas"] = m_Stat_NumDeathsGas;
		SettingsNode["Stat_NumDeathsLava"] = m_Stat_NumDeathsLava;
		SettingsNode["Stat_NumDeathsPoison"] = m_Stat_NumDeathsPoison;
		SettingsNode["Stat_NumDeathsCrushed"] = m_Stat_NumDeathsCrushed;
		SettingsNode["Stat_NumDeathsEnemy"] = m_Stat_NumDeathsEnemy;
		SettingsNode["Stat_DistanceTravelled"] = m_Stat_DistanceTravelled;
		SettingsNode["Stat_DistanceSwam"] = m_Stat_DistanceSwam;
		SettingsNode["Stat_DistanceFallen"] = m_Stat_DistanceFallen;
		SettingsNode["Stat_CoinsCollected"] = m_Stat_CoinsCollected;
		SettingsNode["Stat_SkullsCollected"] = m_Stat_SkullsCollected;
		SettingsNode["Stat_PlayingTime"] = m_Stat_PlayingTime;
		SettingsNode["Stat_PlayingTimeUnderwater"] = m_Stat_PlayingTimeUnderwater;
		SettingsNode["Stat_NumHeadBonks"] = m_Stat_NumHeadBonks;
		SettingsNode["Stat_NumCostumeChanges"] = m_Stat_NumCostumeChanges;
		SettingsNode["Stat_NumPrestigeGames"] = m_Stat_NumPrestigeGames;

		SettingsNode["Minigame_HighScore_Boulder"] = m_Minigame_HighScore_Boulder;
		SettingsNode["Minigame_HighScore_Snake"] = m_Minigame_HighScore_Snake;
		SettingsNode["Minigame_HighScore_Flappy"] = m_Minigame_HighScore_Flappy;
		SettingsNode["Minigame_HighScore_Doodle"] = m_Minigame_HighScore_Doodle;
		SettingsNode["Minigame_HighScore_Runner"] = m_Minigame_HighScore_Runner;

		json["SettingsData"] = SettingsNode;

		// m_SaveStageDataList initialized
		List<JSON> YourListOfSaveStageData = new List<JSON>();
		foreach (SaveStageData StageData in m_SaveStageDataList)
			{
				JSON StageNode = (JSON)StageData;
				YourListOfSaveStageData.Add(StageNode);
			}
		json["SaveStageDataList"] = YourListOfSaveStageData;

		// m_SaveAreaDataList initialized
		List<JSON> YourListOfSaveAreaData = new List<JSON>();
		foreach (SaveAreaData AreaData in m_SaveAreaDataList)
			{
				JSON AreaNode = (JSON)AreaData;
				YourListOfSaveAreaData.Add(AreaNode);
			}
		json["SaveAreaDataList"] = YourListOfSaveAreaData;

		// m_SaveAchievementDataList initialized
		List<JSON> YourListOfSaveAchieveData = new List<JSON>();
		foreach (SaveAchievementData AchieveData in m_SaveAchievementDataList)
			{
				JSON AchieveNode = (JSON)AchieveData;
				YourListOfSaveAchieveData.Add(AchieveNode);
			}
		json["SaveAchievementDataList"] = YourListOfSaveAchieveData;

		// m_SaveFlagDataList initialized
		List<JSON> YourListOfSaveFlagData = new List<JSON>();
		foreach (SaveFlagData FlagData in m_SaveFlagDataList)
			{
				JSON FlagNode = (JSON)FlagData;
				YourListOfSaveFlagData.Add(FlagNode);
			}
		json["SaveFlagDataList"] = YourListOfSaveFlagData;

		// m_DayCharmDataList initialized
		List<JSON> YourListOfDayCharmData = new List<JSON>();
		foreach (int DayCharmData in m_DayCharmDataList)
			{
			JSON DayCharmNode = new JSON();
			// Each day charm is stored as an object under m_Day, and ParseJSON reads it back under
			// the same key.
			DayCharmNode["m_Day"] = DayCharmData;
				YourListOfDayCharmData.Add(DayCharmNode);
			}
		json["DayCharmDataList"] = YourListOfDayCharmData;
							
		// m_OpenedWearableItemsDataList initialized
		List<JSON> YourListOfOpenWearableItemsData = new List<JSON>();
		foreach (int OpenedWearableItemsData in m_OpenedWearableItemsDataList)
			{
			JSON OpenedWearableItemsNode = new JSON();
			// Stores the packed type/index value, and ParseJSON reads it back under m_Item.
			OpenedWearableItemsNode["m_Item"] = OpenedWearableItemsData;
				YourListOfOpenWearableItemsData.Add(OpenedWearableItemsNode);
			}
		json["OpenedWearableItemsDataList"] = YourListOfOpenWearableItemsData;

		// The output is wrapped here and unwrapped in LoadJSON. Both sides must use the same
		// helper pair or the file will not parse.
		return(Helpers.WrapString(json.serialized));
		}

	// This imports the JSON save file
	private void LoadJSON(string Filename, Boolean bFromCloud)
		{
		if (bFromCloud)
			{
			// Loading from the cloud is not supported
			}
		else
			{
			string data; 

			using (StreamReader sr = new StreamReader(Filename))
				{
				data = sr.ReadToEnd();
				} 
			ParseJSON(Helpers.UnwrapString(data));
			}
		}
		
	
	// This exports the JSON save file
	private void SaveJSON(string Filename, Boolean bToCloud)
		{
		string json_data = GetJSON();

		if (bToCloud)
			{
			// Don't save to cloud
			}
		else
			{
			StreamWriter writer = File.CreateText(Filename);
			writer.Write(json_data);
			writer.Close();
			}
		}

	// This imports from JSON data
	private void ParseJSON(string InputText)
		{
		JSON json = new JSON();
		json.serialized = InputText;

		// Now clear these arrays, we haven't used SetStageData for
		// the import data!
		m_SaveStageDataList.Clear();
		m_SaveAreaDataList.Clear();
		m_SaveAchievementDataList.Clear();
		m_SaveFlagDataList.Clear();
		m_DayCharmDataList.Clear();
		m_OpenedWearableItemsDataList.Clear();

		if (json.ContainsJSON("SettingsData")) {
			JSON SettingsNode = json.ToJSON("SettingsData");

			// Get DPad positions
			m_DPadButtonPos[0] = (Vector3)SettingsNode.ToJSON ("DPadButtonPos0");
			m_DPadButtonPos[1] = (Vector3)SettingsNode.ToJSON ("DPadButtonPos1");
			m_DPadButtonPos[2] = (Vector3)SettingsNode.ToJSON ("DPadButtonPos2");

			// Get Current settings
			m_DifficultyLevel = SettingsNode.ToInt ("DifficultyLevel");
			// Not present in older save files, only just added!
			if (SettingsNode ["VolumeMusic"] != null) {
				m_VolumeMusic = SettingsNode.ToFloat ("VolumeMusic");
			}
			if (SettingsNode ["VolumeFX"] != null) {
				m_VolumeFX = SettingsNode.ToFloat ("VolumeFX");
			}
			if (SettingsNode ["DPadVisible"] != null) {
				m_bDPadVisible = SettingsNode.ToBoolean ("DPadVisible");
			} else {
				m_bDPadVisible = true;
			}
			if (SettingsNode ["ControllerConfig"] != null) {
				// Enum.Parse throws if the stored name is not a member of eControllerConfig.
				m_ControllerConfig = (eControllerConfig)Enum.Parse (typeof(eControllerConfig), SettingsNode.ToString ("ControllerConfig"));
			} else {
				Helpers.Log ("Warning: ControllerConfig not recognised!");
				m_ControllerConfig = eControllerConfig.KeyboardInverted;
			}
			if (SettingsNode ["DevMode"] != null) {
				m_bDevMode = SettingsNode.ToBoolean ("DevMode");
			} else {
				m_bDevMode = false;
			}
			if (SettingsNode ["DebugLogging"] != null) {
				m_bDebugLogging = SettingsNode.ToBoolean ("DebugLogging");
			} else {
				m_bDebugLogging = false;
			}

			// Notifications
			if (SettingsNode ["NotificationPrestigeUnlockedShown"] != null) {
				m_bNotificationPrestigeUnlockedShown = SettingsNode.ToBoolean ("NotificationPrestigeUnlockedShown");
			} else {
				m_bNotificationPrestigeUnlockedShown = false;
			}
			if (SettingsNode ["RecentGhostsOn"] != null) {
				m_bRecentGhostsOn = SettingsNode.ToBoolean ("RecentGhostsOn");
			} else {
				m_bRecentGhostsOn = true;
			}
			if (SettingsNode ["FriendsGhostsOn"] != null) {
				m_bFriendsGhostsOn = SettingsNode.ToBoolean ("FriendsGhostsOn");
			} else {
				m_bFriendsGhostsOn = true;
			}
			if (SettingsNode ["BestTimeGhostsOn"] != null) {
				m_bBestTimeGhostsOn = SettingsNode.ToBoolean ("BestTimeGhostsOn");
			} else {
				m_bBestTimeGhostsOn = true;
			}
			if (SettingsNode ["PeerGhostsOn"] != null) {
				m_bPeerGhostsOn = SettingsNode.ToBoolean ("PeerGhostsOn");
			} else {
				m_bPeerGhostsOn = true;
			}
			if (SettingsNode ["PrestigeModeBestArea"] != null) {
				m_PrestigeModeBestArea = SettingsNode.ToInt ("PrestigeModeBestArea");
			} else {
				m_PrestigeModeBestArea = -1;
			}
			if (SettingsNode ["PrestigeModeBestStage"] != null) {
				m_PrestigeModeBestStage = SettingsNode.ToInt ("PrestigeModeBestStage");
			} else {
				m_PrestigeModeBestStage = -1;
			}
			if (SettingsNode ["LastPlayedArea"] != null) {
				m_LastPlayedArea = SettingsNode.ToInt ("LastPlayedArea");
			} else {
				m_LastPlayedArea = 0;
			}
			if (SettingsNode ["LastPlayedStage"] != null) {
				m_LastPlayedStage = SettingsNode.ToInt ("LastPlayedStage");
			} else {
				m_LastPlayedStage = 0;
			}
			if (SettingsNode ["CurrentCostume"] != null) {
				m_CurrentCostume = SettingsNode.ToInt ("CurrentCostume");
			} else {
				m_CurrentCostume = 0;
			}
			if (SettingsNode ["CurrentAddonAccessories"] != null) {
				m_CurrentAddonAccessories = SettingsNode.ToInt ("CurrentAddonAccessories");
			} else {
				m_CurrentAddonAccessories = -1;
			}
			if (SettingsNode ["CurrentAddonClothing"] != null) {
				m_CurrentAddonClothing = SettingsNode.ToInt ("CurrentAddonClothing");
			} else {
				m_CurrentAddonClothing = -1;
			}
			if (SettingsNode ["CurrentAddonHats"] != null) {
				m_CurrentAddonHats = SettingsNode.ToInt ("CurrentAddonHats");
			} else {
				m_CurrentAddonHats = -1;
			}
			if (SettingsNode ["CurrentAddonMasks"] != null) {
				m_CurrentAddonMasks = SettingsNode.ToInt ("CurrentAddonMasks");
			} else {
				m_CurrentAddonMasks = -1;
			}
			// The presence of ConfigKey0 gates all 12 key and pad entries. A file that has
			// ConfigKey0 must hold every ConfigKey and ConfigPad from 0 to 5.
			if (SettingsNode ["ConfigKey0"] != null) {
				for (int i = 0; i < 6; i++) {
					m_ControllerConfigKey [i] = (KeyCode)SettingsNode.ToInt ("ConfigKey" + i);
					m_ControllerConfigPad [i] = (InputControlType)SettingsNode.ToInt ("ConfigPad" + i);
				}
			}

			// After load, allow the player instance to re-configure (if loaded)
			if (playarea.instance != null) {
				playarea.instance.m_CurControllerConfig = m_ControllerConfig;
				playarea.instance.m_ControllerConfigKey = m_ControllerConfigKey;
				playarea.instance.m_ControllerConfigPad = m_ControllerConfigPad;
			}

			// Get Stats
			m_Stat_NumJumps = SettingsNode.ToInt ("Stat_NumJumps");
			m_Stat_NumWallJumps = SettingsNode.ToInt ("Stat_NumWallJumps");
			m_Stat_NumDeathsWater = SettingsNode.ToInt ("Stat_NumDeathsWater");
			m_Stat_NumDeathsSlime = SettingsNode.ToInt ("Stat_NumDeathsSlime");
			m_Stat_NumDeathsGas = SettingsNode.ToInt ("Stat_NumDeathsGas");
			m_Stat_NumDeathsLava = SettingsNode.ToInt ("Stat_NumDeathsLava");
			m_Stat_NumDeathsPoison = SettingsNode.ToInt ("Stat_NumDeathsPoison");
			m_Stat_NumDeathsCrushed = SettingsNode.ToInt ("Stat_NumDeathsCrushed");
			m_Stat_NumDeathsEnemy = SettingsNode.ToInt ("Stat_NumDeathsEnemy");
			m_Stat_DistanceTravelled = SettingsNode.ToFloat ("Stat_DistanceTravelled");
			m_Stat_DistanceSwam = SettingsNode.ToFloat ("Stat_DistanceSwam");
			m_Stat_DistanceFallen = SettingsNode.ToFloat ("Stat_DistanceFallen");
			m_Stat_CoinsCollected = SettingsNode.ToInt ("Stat_CoinsCollected");
			m_Stat_SkullsCollected = SettingsNode.ToInt ("Stat_SkullsCollected");
			m_Stat_PlayingTime = SettingsNode.ToFloat ("Stat_PlayingTime");
			m_Stat_PlayingTimeUnderwater = SettingsNode.ToFloat ("Stat_PlayingTimeUnderwater");
			m_Stat_NumHeadBonks = SettingsNode.ToInt ("Stat_NumHeadBonks");
			// Not present in older save files, only just added!
			if (SettingsNode ["Stat_NumCostumeChanges"] != null) {
				m_Stat_NumCostumeChanges = SettingsNode.ToInt ("Stat_NumCostumeChanges");
			} else {
				m_Stat_NumCostumeChanges = 0;
			}
			if (SettingsNode ["Stat_NumPrestigeGames"] != null) {
				m_Stat_NumPrestigeGames = SettingsNode.ToInt ("Stat_NumPrestigeGames");
			} else {
				m_Stat_NumPrestigeGames = 0;
			}
			m_Minigame_HighScore_Boulder = SettingsNode.ToInt ("Minigame_HighScore_Boulder");
			m_Minigame_HighScore_Snake = SettingsNode.ToInt ("Minigame_HighScore_Snake");
			m_Minigame_HighScore_Flappy = SettingsNode.ToInt ("Minigame_HighScore_Flappy");
			m_Minigame_HighScore_Doodle = SettingsNode.ToInt ("Minigame_HighScore_Doodle");
			m_Minigame_HighScore_Runner = SettingsNode.ToInt ("Minigame_HighScore_Runner");
		}

		if (json.ContainsJSON("SaveStageDataList"))
			{
			JSON[] myStageList = json.ToArray<JSON>("SaveStageDataList");
			for (int i = 0; i < myStageList.Length; i++)
				{	
				m_SaveStageDataList.Add((SaveStageData)myStageList[i]);
				}
			}

		if (json.ContainsJSON("SaveAreaDataList"))
			{
			JSON[] myAreaList = json.ToArray<JSON>("SaveAreaDataList");
			for (int i = 0; i < myAreaList.Length; i++)
				{	
				m_SaveAreaDataList.Add((SaveAreaData)myAreaList[i]);
				}
			}
		
		if (json.ContainsJSON("SaveAchievementDataList"))
			{
			JSON[] myAchieveList = json.ToArray<JSON>("SaveAchievementDataList");
			for (int i = 0; i < myAchieveList.Length; i++)
				{	
				m_SaveAchievementDataList.Add((SaveAchievementData)myAchieveList[i]);
				}
			}
			
		if (json.ContainsJSON("SaveFlagDataList"))
			{
			JSON[] myFlagList = json.ToArray<JSON>("SaveFlagDataList");
			for (int i = 0; i < myFlagList.Length; i++)
				{	
				m_SaveFlagDataList.Add((SaveFlagData)myFlagList[i]);
				}
			}
			
		if (json.ContainsJSON("DayCharmDataList"))
			{
			JSON[] myDayCharmList = json.ToArray<JSON>("DayCharmDataList");
			for (int i = 0; i < myDayCharmList.Length; i++)
				{	
				m_DayCharmDataList.Add(myDayCharmList[i].ToInt("m_Day"));
				}
			}
			
		if (json.ContainsJSON("OpenedWearableItemsDataList"))
			{
			JSON[] myOpenedWearableItemsDataList = json.ToArray<JSON>("OpenedWearableItemsDataList");
			for (int i = 0; i < myOpenedWearableItemsDataList.Length; i++)
				{	
				m_OpenedWearableItemsDataList.Add(myOpenedWearableItemsDataList[i].ToInt("m_Item"));
				}
			}
		}
		
	public void UpdateControllerConfig()
		{
		// Allow the player instance to re-configure (if loaded)
		if (playarea.instance!=null) 
			{
			playarea.instance.m_CurControllerConfig = m_ControllerConfig;
			playarea.instance.m_ControllerConfigKey = m_ControllerConfigKey;
			playarea.instance.m_ControllerConfigPad = m_ControllerConfigPad;
			}
		}
	
	private Boolean SetAchievement(int ID,int BadgeType) {
		// See if it exists first!
		foreach (SaveAchievementData AchieveData in m_SaveAchievementDataList) {
			// An achievement that is already recorded returns false and shows no popup, so
			// repeated calls from UpdateAchievements stay quiet.
			if (AchieveData.m_ID == ID) {
				// Found it
				return(false);
			}

		}
		SaveAchievementData NewAchieveData = new SaveAchievementData ();
		NewAchieveData.m_ID = ID;
		NewAchieveData.m_bGCAchievementUploaded = false;
		m_SaveAchievementDataList.Add (NewAchieveData);

		// Show the achievement
		if (AchievementPopup.instance != null) {

			// Word this all nicely, and localize    
			string Achievement = TextManager.GetText ("FE_ACHIEVEMENT_" + ID.ToString());

			// Show the popup with the badge
			AchievementPopup.instance.AddAchievement(
				Achievement,
				BadgeType);
		}
		return(true);
	}

	// Secret Flag Methods
	public Boolean DoesFlagExist(String ID)
		{ 
		// See if it exists first!
		foreach (SaveFlagData FlagData in m_SaveFlagDataList) {
			if (FlagData.m_ID == ID) {
				// Found it
				return(true);
			}

		}
			return(false);
		}


	public int GetFlagValue(String ID)
		{ 
		// See if it exists first!
		foreach (SaveFlagData FlagData in m_SaveFlagDataList) {
			if (FlagData.m_ID == ID) {
				// Found it
				return(FlagData.m_Value);
			}

		}
		// -1 is returned for a missing flag, which cannot be told apart from a flag stored as -1.
		// Use DoesFlagExist when that matters.
		return(-1);
		}

	public Boolean SetFlag(String ID, int Value, Boolean bSaveData=true)
		{ 
		// See if it exists first!
		foreach (SaveFlagData FlagData in m_SaveFlagDataList) {
			if (FlagData.m_ID == ID) {
				// Found it
				FlagData.m_Value = Value;
				if (bSaveData)
					{
					// Do a full (auto-merge) save
					SaveData(false, eMergeFlags.BestMerge);
					}
				// Returns false when an existing flag was updated and true only when a new flag
				// was added.
				return(false);
				}
			}
		// Otherwise add it
		SaveFlagData NewFlagData = new SaveFlagData();
		NewFlagData.m_ID = ID;
		NewFlagData.m_Value = Value;
		m_SaveFlagDataList.Add(NewFlagData);

		if (bSaveData)
			{
			// Do a full (auto-merge) save
			SaveData(false, eMergeFlags.BestMerge);
			}
		return(true);
		} 

	public void UpdateAchievements()
	{
		// The count is taken before the checks. SetAchievement only adds entries, so a larger
		// count afterwards means at least one new achievement and a save is needed.
		int CurrentNumAchievements = m_SaveAchievementDataList.Count;	// To check if we have changed them, so we only save when necessary

		// First, check the current progress against the achievements
		// Skull Count
		int NumTotalSkullsCollected = GetNumSkullsCollected ();
		int NumStagesCompleted = GetNumStagesCompleted ();
		int NumTotalCoinsCollected = GetNumAllCoinsCollected ();
		if (NumTotalSkullsCollected >= 1) {
			SetAchievement (0, 0);	// Conk 1 Skull
		}
		if (NumTotalSkullsCollected >= 6) {
			SetAchievement (1, 0);	// Conk 1 Skull per area
		}
		if (NumTotalSkullsCollected >= 20) {
			SetAchievement (2, 1);	// Conk more than half
		}
		if (NumTotalSkullsCollected >= 30) {
			SetAchievement (3, 2);	// Conk them all
		}

		// Stages Completed
		if (NumStagesCompleted >= 1) {
			SetAchievement (100, 0);	// Complete 1
		}
		if (NumStagesCompleted >= 6) {
			SetAchievement (101, 0);	// Complete each area
		}
		if (NumStagesCompleted >= 12) {
			SetAchievement (102, 1);	// Complete a few
		}
		if (NumStagesCompleted >= 18) {
			SetAchievement (103, 1);	// Complete most
		}
		if (NumStagesCompleted >= 24) {
			SetAchievement (104, 2);	// Complete most
		}
		if (NumStagesCompleted >= 30) {
			SetAchievement (105, 2);	// Complete All
		}

		// Total Coins
		if (NumTotalCoinsCollected >= 1) {
			SetAchievement (200, 0);	// Collect Coins in 1 stage
		}
		if (NumTotalCoinsCollected >= 6) {
			SetAchievement (201, 0);	// Collect coins in each area
		}
		if (NumTotalCoinsCollected >= 20) {
			SetAchievement (202, 1);	// Collect most
		}
		if (NumTotalCoinsCollected >= 30) {
			SetAchievement (203, 2);	// Collect all
		}

		// Coins Collected
		if (m_Stat_CoinsCollected >= 100) {
			SetAchievement (204, 0);	// 100 coins
		}
		if (m_Stat_CoinsCollected >= 500) {
			SetAchievement (205, 1);	// 500 coins
		}
		if (m_Stat_CoinsCollected >= 1000) {
			SetAchievement (206, 2);	// 1000 coins
		}

		// Playing Time
		if (m_Stat_PlayingTime >= 3600.0f) {
			SetAchievement (300, 0);	// 1 Hour
		}
		if (m_Stat_PlayingTime >= 7200.0f) {
			SetAchievement (301, 1);	// 2 Hours
		}
		if (m_Stat_PlayingTime >= 18000.0f) {
			SetAchievement (302, 2);	// 5 Hours
		}

		// Number of Deaths
		int Stat_NumDeathsTotal = m_Stat_NumDeathsCrushed+m_Stat_NumDeathsEnemy+
								  m_Stat_NumDeathsGas+m_Stat_NumDeathsLava+
								  m_Stat_NumDeathsPoison+m_Stat_NumDeathsSlime+
								  m_Stat_NumDeathsWater;
		if (Stat_NumDeathsTotal >= 1) {
			SetAchievement (400, 0);	// 1 Death
		}
		if (Stat_NumDeathsTotal >= 50) {
			SetAchievement (401, 1);	// 50 Deaths
		}
		if (Stat_NumDeathsTotal >= 100) {
			SetAchievement (402, 2);	// 100 Deaths
		}
		if (m_Stat_NumDeathsWater >= 5) {
			SetAchievement (403, 0);	// Water Deaths
		}
		if (m_Stat_NumDeathsSlime >= 5) {
			SetAchievement (404, 0);	// Slime Deaths
		}
		if (m_Stat_NumDeathsGas >= 5) {
			SetAchievement (405, 0);	// Gas Deaths
		}
		if (m_Stat_NumDeathsLava >= 5) {
			SetAchievement (406, 0);	// Lava Deaths
		}
		if (m_Stat_NumDeathsLava >= 15) {
			SetAchievement (407, 1);	// Lots of Lava Deaths
		}
		if (m_Stat_NumDeathsCrushed >= 5) {
			SetAchievement (408, 0);	// Rock Deaths
		}
		if (m_Stat_NumDeathsEnemy >= 5) {
			SetAchievement (409, 0);	// Enemy Deaths
		}
		if (m_Stat_NumDeathsEnemy >= 100) {
			SetAchievement (410, 1);	// Lots of Enemy Deaths
		}

		// Day Charms
		int NumDayCharmsCollected = m_DayCharmDataList.Count;
		if (NumDayCharmsCollected >= 1) {
			SetAchievement (500, 0);	// 1 Charms
		}
		if (NumDayCharmsCollected >= 10) {
			SetAchievement (501, 0);	// 10 Charms
		}
		if (NumDayCharmsCollected >= 20) {
			SetAchievement (502, 1);	// 20 Charms
		}
		if (NumDayCharmsCollected >= 29) {
			SetAchievement (503, 1);	// 29 Charms
		}
		if (NumDayCharmsCollected >= 30) {
			SetAchievement (504, 2);	// 30 Charms
		}

		// Costume Changes
		if (m_Stat_NumCostumeChanges >= 1) {
			SetAchievement (600, 0);	// 1 Costume Change
		}

		// Other player info
		if (m_Stat_NumPrestigeGames >= 1) {
			SetAchievement (700, 0);	// 1 Prestige mode game finished
		}
		if (m_Stat_NumPrestigeGames >= 10) {
			SetAchievement (701, 1);	// 10 Prestige mode games finished
		}
		if (m_PrestigeModeBestStage >= 5) {
			SetAchievement (702, 2);	// Best prestige mode stage reached
		}

		// Distance Travelled
		float Dist_Ctm_Horizontal = m_Stat_DistanceTravelled/10000.0f;
		// The distance is divided by 10000, so 25000 counts as 2.5 and passes the threshold of 1
		// but not the threshold of 5.
		if (Dist_Ctm_Horizontal >= 1)
			{
				SetAchievement (800, 0);	// 1 Ctm of exploration
			}
		if (Dist_Ctm_Horizontal >= 5)
			{
				SetAchievement (801, 1);	// 5 Ctm's of exploration
			}
		if (Dist_Ctm_Horizontal >= 10)
			{
				SetAchievement (802, 2);	// 10 Ctm's of exploration
			}
		float Dist_Ctm_Swimming = m_Stat_DistanceSwam/10000.0f;
		if (Dist_Ctm_Swimming >= 1)
			{
			SetAchievement (803, 1);	// 1 Ctm of exploration swimming
			}
		float Dist_Ctm_Vertical = m_Stat_DistanceFallen/10000.0f;
		if (Dist_Ctm_Vertical >= 1)
			{
			SetAchievement (804, 1);	// 1 Ctm of exploration falling
			}
		if (Dist_Ctm_Vertical >= 3)
			{
			SetAchievement (805, 2);	// 3 Ctm's of exploration falling
			}

		if (m_Stat_NumJumps >= 1000)
			{
			SetAchievement (806, 0);	// 1000 Jumps
			}
		if (m_Stat_NumJumps >= 5000)
			{
			SetAchievement (807, 1);	// 5000 Jumps
			}
		if (m_Stat_NumWallJumps >= 100)
			{
			SetAchievement (808, 0);	// 100 Wall Jumps
			}
		if (m_Stat_NumWallJumps >= 1000)
			{
			SetAchievement (809, 1);	// 1000 Wall Jumps
			}
		// Checked after all the other thresholds, so achievements granted earlier in this same
		// call count toward the 50.
		if (m_SaveAchievementDataList.Count >= 50)
			{
			SetAchievement (900, 3);	// 50 Achievements won
			}

		// special
		if (DoesFlagExist("eyeFlag01")) {
			if (GetFlagValue ("eyeFlag01") == 1) {
			SetAchievement (1000, 2);
			}
		}
		if (DoesFlagExist("eyeFlag02")) {
			if (GetFlagValue ("eyeFlag02") == 1) {
			SetAchievement (1001, 2);
			}
		}
		if (DoesFlagExist("eyeFlag03")) {
			if (GetFlagValue ("eyeFlag03") == 1) {
				SetAchievement (1002, 2);
			}
		}
		if (DoesFlagExist("codeSpeakerHeard")) {
			if (GetFlagValue ("codeSpeakerHeard") == 1) {
				SetAchievement (1003, 2);
			}
		}
		if (DoesFlagExist("warpTunnelUnlocked")) {
			if (GetFlagValue ("warpTunnelUnlocked") == 1) {
				SetAchievement (1004, 2);
			}
		}
		if (DoesFlagExist("warpTunnelEntered")) {
			if (GetFlagValue ("warpTunnelEntered") == 1) {
				SetAchievement (1005, 2);
			}
		}
		if (DoesFlagExist("finalPuzzleComplete")) {
			if (GetFlagValue ("finalPuzzleComplete") == 1) {
				SetAchievement (1006, 3);
			}
		}

	// Save any achievements made
	if (m_SaveAchievementDataList.Count > CurrentNumAchievements)
		{
		Debug.Log ("Achievements updated, saving");
		SaveData(false, eMergeFlags.BestMerge);
		}

	// General unlockables here
	// Costumes
		int NumCur = GetNumUnopenedWearableItems();
		// -1 means no baseline has been taken yet. The first call takes the current count
		// silently, so items that were already unlocked do not raise a popup.
		if (m_LastNumUnopenedWearableItems == -1)
		{
			// We haven't set a value to ignore, so use the current
			// so they don't get a new unlock message
			m_LastNumUnopenedWearableItems = NumCur;	
		}
		else
		{
			// Only an increase raises the popup. A drop in the count is not written back, so the
			// baseline stays at its highest value until it is reset.
			if (NumCur>m_LastNumUnopenedWearableItems)
			{
				m_LastNumUnopenedWearableItems = NumCur;
				// Show the achievement
				if (AchievementPopup.instance != null) {

					// Word this all nicely, and localize    
					string Achievement = TextManager.GetText ("FE_COSTUME_UNLOCKED");

					// Show the popup with the badge
					AchievementPopup.instance.AddAchievement(
						Achievement,
						5);				// This must be 'MysteryCostume' to see the mystery costume award
				}
			}
		}

		// Other things
		if (IsPrestigeActive () && (!m_bNotificationPrestigeUnlockedShown)) {
			// The flag is set before the save, so the save stores it and the popup is not raised
			// again.
			m_bNotificationPrestigeUnlockedShown = true;

			// Show the achievement
			if (AchievementPopup.instance != null) {

				// Word this all nicely, and localize    
				string Achievement = TextManager.GetText ("FE_PRESTIGE_UNLOCKED");

				// Show the popup with the badge
				AchievementPopup.instance.AddAchievement(
					Achievement,
					4);				// This must be 'questionmark' to be the prestige questionmark
			}
			// prevent spamming until next game load
			SaveData(false, eMergeFlags.BestMerge);
			}
	}

	/// <summary>
	/// Returns 12 comma-separated integers in a fixed order. Anything that reads this string
	/// depends on that order.
	/// </summary>
	public string GetStatsString()
		{
		string ResultString = String.Empty;

			// Rather than use JSON here, just do a CSV value so it's really small
			ResultString = ResultString + ((int)(instance.m_Stat_PlayingTime/60.0f)).ToString() + ",";		// Time taken (in minutes, just to check that they've actually got a set of stats)

			ResultString = ResultString + GetNumStagesCompleted().ToString() + ",";
			ResultString = ResultString + GetNumFastestTimes().ToString() + ",";
			ResultString = ResultString + GetNumAllCoinsCollected().ToString() + ",";
			ResultString = ResultString + GetNumSkullsCollected().ToString() + ",";

			ResultString = ResultString + 
				((int)(instance.m_Stat_DistanceTravelled/10000.0f)).ToString() + ",";				// Ctm's travelled
			ResultString = ResultString + GetTotalDayCharms().ToString() + ",";						// Day Charms

				ResultString = ResultString + m_Stat_CoinsCollected.ToString() + ",";
				int TotalDeaths = m_Stat_NumDeathsEnemy + m_Stat_NumDeathsWater +
								  m_Stat_NumDeathsSlime + m_Stat_NumDeathsGas +
								  m_Stat_NumDeathsLava + m_Stat_NumDeathsPoison +
								  m_Stat_NumDeathsCrushed;
				ResultString = ResultString + TotalDeaths.ToString() + ",";
				ResultString = ResultString + m_Stat_NumJumps.ToString() + ",";
				ResultString = ResultString + m_Stat_NumWallJumps.ToString();

		return(ResultString);
		}

		/// <summary>
		/// The order is accessories, clothing, costume, hats, masks. -1 means no add-on is worn.
		/// </summary>
		public string GetCostumeString() {
			string ResultString = String.Empty;

				ResultString = ResultString + m_CurrentAddonAccessories.ToString() + ",";
				ResultString = ResultString + m_CurrentAddonClothing.ToString() + ",";
				ResultString = ResultString + m_CurrentCostume.ToString() + ",";
				ResultString = ResultString + m_CurrentAddonHats.ToString() + ",";
				ResultString = ResultString + m_CurrentAddonMasks.ToString();

			return(ResultString);
		}
}
