/*
 * Runs one stage of play as a mode-driven state machine. Load destroys any leftover root object,
 * builds a new root and Map, works out area and stage from the map name, and passes saved badge,
 * skull, rock and day-charm state to the map and the stage title. The host then drives three entry
 * points: FixedUpdate for the 60 Hz simulation, FrameIndependentUpdate for per-frame countdowns
 * and menu polling, and LateUpdate. The modes move from Running through a completion delay and
 * result menus to Exiting and then Finished. After that the host reads IsGameFinished,
 * MoveToNextLevel and RestartPrestigeMode. The ghost list outlives restarts, and Kill(false) keeps
 * it for the next Load.
 */
using UnityEngine;
using Steamworks;
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine.Cloud.Analytics;

public class Game
{
	public enum eGameType
	{
		Standard,
		Prestige,
	};

	/// <summary>
	/// Running and the three *Delay modes keep the simulation ticking in FixedUpdate, while Paused,
	/// MoveDPad and the two menu modes freeze it; Exiting lasts only until the next
	/// FrameIndependentUpdate, which sets Finished.
	/// </summary>
	private enum eGameMode
	{
		Running,
		PrestigeStageCompleteDelay,
		StageCompleteDelay,
		StageComplete,
		PrestigeCompleteDelay,
		PrestigeComplete,
		Paused,
		MoveDPad,
		Exiting,
		Finished,
	};

	/// <summary>
	/// m_GameMode starts as Running because it is the enum's first value, and area and stage start
	/// at 0 until Load or Kill sets them.
	/// </summary>
	public	Game( eGameType a_Type ){
		m_Map = null;
		m_GameType = a_Type;
		m_bMoveToNextLevel = false;
		m_bEscapeKeyDown = false;
	}

	/// <summary>
	/// The finalizer calls Kill, so a Game collected without an explicit Kill still disables its
	/// camera and tears down the map.
	/// </summary>
	~Game(){
		Kill ();
	}

	/// <summary>
	/// Disables the camera before Map.Kill, then resets the timers and sets area and stage to -1;
	/// passing false keeps the ghost list so the next Load can show the same ghosts.
	/// </summary>
	public void Kill( bool bClearGhostList = true ){
		// Compares the reference itself, which bypasses any overloaded equality operator on Map.
		if (!System.Object.ReferenceEquals( m_Map, null )){
			m_Map.GetCamera().enabled = false;
			m_Map.Kill();
			m_Map = null;
		}

		ResetStats();
		m_CurrentArea = -1;
		m_CurrentStage = -1;

		if ( bClearGhostList == true ){
			m_CurrentGhostList.Clear();
		}
	}

	/// <summary>
	/// The 9999 fastest time and 1.0 target time only hold until Load or RestartMap reads the saved
	/// fastest time and the map's target time.
	/// </summary>
	public void ResetStats(){
		m_CurrentTime = 0.0f;
		m_FastestTime = 9999.0f;
		m_TargetTime = 1.0f;
		m_GameMode = eGameMode.Running;
	}
	
	public void Load( string MapName ){
		/// garbage collector may not have destroyed the previous root game object
		GameObject PRE_EXISTING_GAMEOBJECT = GameObject.Find ("_" + MapName);
		if (!System.Object.ReferenceEquals( PRE_EXISTING_GAMEOBJECT, null )){
			GameObject.Destroy (PRE_EXISTING_GAMEOBJECT);
		}
		/// create new map root game object
		m_MapRootGameObject = new GameObject();
		m_MapRootGameObject.name = "_" + MapName;
		m_MapRootGameObject.transform.position = new Vector3(0.0f, 0.0f, 0.0f);

		/// create map
		m_Map = new Map();
		m_MapName = MapName;

		/// determine area/map index
		if ( MapName.Length == 12 ){
			string AreaIndex = MapName.Substring(4, 1);
			string StageIndex = MapName.Substring(11, 1);

			try{
				m_CurrentArea = Convert.ToInt32( AreaIndex );
				m_CurrentStage = Convert.ToInt32( StageIndex );
			}catch{
				m_CurrentArea = -1;
				m_CurrentStage = -1;
				Helpers.Log("Can't extract area/stage from filename: " + MapName);
			}
		}else{
			Helpers.Log("Can't extract area/stage from filename: " + MapName);
		}

		// The charm counts as already collected unless today's charm belongs to this exact area
		// and stage and the save does not yet hold it.
		bool bDayCharmAlreadyCollected = true;	
		DayCharmItemData DayCharmData = DayCharmManager.GetDayCharmInfo (Helpers.GetCurrentDay ());
		if ((DayCharmData != null) && (DayCharmData.m_Area == m_CurrentArea) && (DayCharmData.m_Stage == m_CurrentStage) && (!SaveManager.instance.HasCollectedDayCharm (DayCharmData.m_Day))) {
			bDayCharmAlreadyCollected = false;
		}

		bool bBadgeFastestTime = false;
		bool bBadgeAllCoins = false;
		bool bBadgeSkull = false;
		bool bBadgeAllSkulls = false;
		bool bBadgeCompleted = false;
		// Fills the flags by ref from the save for this area and stage; these earlier badges drive
		// the stage title below.
		SaveManager.instance.GetStageBadges(m_CurrentArea, m_CurrentStage, ref bBadgeFastestTime, ref bBadgeAllCoins, ref bBadgeSkull, ref bBadgeCompleted);
		bool bCollectedSkullOnStage = SaveManager.instance.HasStageSkull(m_CurrentArea, m_CurrentStage);	

		bool bRockAlreadyCollected = SaveManager.instance.HasCollectedRock(m_CurrentArea);

		// The map has to be loaded before GetTargetTime, because the target time comes from the
		// map's data.
		m_Map.Load( m_MapRootGameObject, m_MapName, bCollectedSkullOnStage, bRockAlreadyCollected, bDayCharmAlreadyCollected );
		m_FastestTime = SaveManager.instance.GetStageFastestTime( m_CurrentArea, m_CurrentStage );
		m_TargetTime = m_Map.GetTargetTime();

		CameraGUI.instance.SetGUIVisible ( true );

		/// stage title
		bool bStagePrestigeCompleted = true;
		if ( m_GameType == eGameType.Prestige ){
			bStagePrestigeCompleted = false;
		}
		if ( bBadgeCompleted == false ){
			bStagePrestigeCompleted = false;
		}
		
		string StageName = TextManager.GetText("FE_PRESTIGE_STAGE");
		// Replaces the Number placeholder with the 1-based "area-stage" pair; area 0, stage 2
		// gives "1-3".
		StageName = StageName.Replace ((char)40+"Number"+(char)41, ((m_CurrentArea+1)+"-"+(m_CurrentStage+1)));                
		CameraGUI.instance.SetStageNameActive( StageName, true, bStagePrestigeCompleted, bBadgeCompleted, bBadgeAllCoins, bBadgeFastestTime, bCollectedSkullOnStage, bDayCharmAlreadyCollected );
	}


	public Map GetMap(){ return m_Map; }

	
	/// <summary>
	/// Countdowns use Time.deltaTime, which is zero while Time.timeScale is 0, so they stand still
	/// during the pause menu.
	/// </summary>
	public void FrameIndependentUpdate(){

		/// game mode ordered by most used
		switch ( m_GameMode ){

		case eGameMode.StageCompleteDelay:
			// Keeps the value from before the decrement, so the leaderboard opens exactly once, on
			// the frame the countdown crosses LbShowTime. With a start of 16, LbShowTime is 13.5,
			// and a frame going from 13.52 to 13.49 opens it.
			float StageCompleteDelay = m_StageCompleteDelay;
			m_StageCompleteDelay -= Time.deltaTime;
			// Hides the GUI once more than one second of the delay has passed.
			if ( m_StageCompleteDelay < (m_StageCompleteDelayStart - 1.0f) ){
				CameraGUI.instance.SetGUIVisible ( false );
			}

			/// show leaderboard?
			if ( m_bShouldShowLeaderboard == true ){
				float LbShowTime = m_StageCompleteDelayStart - 2.5f;
				if ( StageCompleteDelay >= LbShowTime ){
					if ( m_StageCompleteDelay < LbShowTime ){
						LeaderboardManager.instance.SetPanelActive( true, m_CurrentTime, m_CurrentGhostList );
					}
				}
				/// allow any input to start to progress
				if ( m_StageCompleteDelay < LbShowTime ){
					bool bProgress = false;
					if ( playarea.instance.GetPadJumpSelectReleased() == true ){
						bProgress = true;
					}
					if ( playarea.instance.GetPadPauseBackReleased() == true ){
						bProgress = true;
					}
					if ( playarea.instance.GetMouseDownStatus() == true ){
						bProgress = true;
					}
					if ( bProgress == true ){
						m_StageCompleteDelay = -0.1f;
					}
				}
			}

			// The mode changes to StageComplete here, so badge awarding and saving run once per
			// completion.
			if ( m_StageCompleteDelay < 0.0f ){
				if ( m_bShouldShowLeaderboard == true ){
					LeaderboardManager.instance.SetPanelActive( false, 0.0f, null );
				}
				m_GameMode = eGameMode.StageComplete;
				m_Map.OnStageComplete();

				/// badges
				bool Badge_AllCoins = false;
				bool Badge_Completed = false;
				bool Badge_FastestTime = false;
				// GetStageBadges fills fastest time, all coins, skull, then completed.
				bool Badge_Skull = false;
				bool Badge_DayCharm = false;	

				SaveManager.instance.GetStageBadges( m_CurrentArea, m_CurrentStage, ref Badge_FastestTime, ref Badge_AllCoins, ref Badge_Skull, ref Badge_Completed );
				// -1 means this stage has no day charm.
				int DayCharmDay = DayCharmManager.GetDayCharmDay( m_CurrentArea, m_CurrentStage );
				if ( DayCharmDay != -1 ){
					if ( SaveManager.instance.HasCollectedDayCharm(DayCharmDay) == true ){
						Badge_DayCharm = true;
					}
				}

				Player Player = m_Map.GetCurrentPlayer();

				/// badge awarding
				bool BestTime = false;
				bool AllCoins = false;
				bool SkullCollected = false;
				// Completed is always true, because this block is only reached after the stage
				// timer finished.
				bool Completed = true;
				bool NewRock = false;
				bool DayCharmCollected = false;
				// Compared against the target time, not the previous fastest time; a target of
				// 30.0 and a time of 29.95 earns it.
				if ( m_CurrentTime <= m_TargetTime ){
					BestTime = true;
				}
				if ( m_Map.GetNumCoinsCollected() >= m_Map.GetNumCoins() ){
					AllCoins = true;
				}
				if ( m_Map.GetNumSkullsCollected() > 0 ){
					SkullCollected = true;
				}
				if ( m_Map.GetRockCollected() == true ){
					NewRock = true;
				}
				if ( ( m_Map.GetDayCharmCollected() == true ) && ( m_Map.GetDayCharmAlreadyCollected() == false ) ){
					DayCharmCollected = true;
				}

				// Called even when no new rock was found, passing false.
				SaveManager.instance.SetRockCollected( m_CurrentArea, NewRock, false );
				if ( NewRock == true ){
					m_Map.SetRockAlreadyCollected( true );
				}
				if ( DayCharmCollected == true ){
					SaveManager.instance.SetDayCharmCollected( DayCharmManager.GetDayCharmDay( m_CurrentArea, m_CurrentStage ), false );
				}

				// When SetStageInfo returns true, the best-time ghost is refreshed from the replay
				// file; otherwise the save is written here.
				if ( SaveManager.instance.SetStageInfo( m_CurrentArea, m_CurrentStage, m_CurrentTime, Player.GetGhostData(), BestTime, AllCoins, SkullCollected, Completed ) == true ){
					// stage complete
					// remove previous fastest best time ghost
					// replace with new best time ghost from the save data
					/// remove previous best time ghost
					if ( m_CurrentGhostList != null ){
						foreach( GhostData Ghost in m_CurrentGhostList ){
							// Only the first ghost with colour-from-name off is removed, which is
							// how LoadLocalBestTimeGhost marks the local best-time ghost when a
							// player ID is available. The break also matters because changing a
							// List during foreach makes the next MoveNext throw
							// InvalidOperationException.
							if ( Ghost.GetCreateColourFromName() == false ){
								Debug.Log ("Remove previous fastest time");
								m_CurrentGhostList.Remove( Ghost );
								break;
							}
						}
					}
					/// get the new stage complete fastest best time from the save
					LoadLocalBestTimeGhost( m_CurrentArea, m_CurrentStage );	// adds one ghost to the playarea
				}else{
					SaveManager.instance.SaveData ( false, SaveManager.eMergeFlags.BestMerge );
				}

				SaveManager.instance.UpdateAchievements();

				StageCompleteMenuManager.instance.SetPanelActive( true );
				StageCompleteMenuManager.instance.SetPanelInfo( (m_CurrentArea+1), (m_CurrentStage+1), m_CurrentTime, m_TargetTime, m_Map.GetNumCoinsCollected(), m_Map.GetNumCoins() );
				StageCompleteMenuManager.instance.SetBadgeInfo( Badge_Completed, Completed, Badge_AllCoins, AllCoins, Badge_FastestTime, BestTime, Badge_Skull, SkullCollected, Badge_DayCharm, DayCharmCollected );
				{
					// The event name uses the 1-based stage, for example "stageComplete 1-3".
					UnityAnalytics.CustomEvent(
						"stageComplete " + (m_CurrentArea + 1) + "-" + (m_CurrentStage + 1),
						new Dictionary<string, object>
						{
							{ "time", m_CurrentTime },
							{ "coinsCollected", m_Map.GetNumCoinsCollected() },
							{ "badgeCompleted", Completed },
							{ "badgeAllCoins", AllCoins },
							{ "badgeFastestTime", BestTime },
							{ "badgeSkull", SkullCollected },
							{ "dayCharmCollected", DayCharmCollected}
						}
					);
				}
			}
			break;

		// Prestige runs never show the leaderboard; the GUI hides in the last second of the
		// 3-second delay.
		case eGameMode.PrestigeStageCompleteDelay:
			m_StageCompleteDelay -= Time.deltaTime;
			if ( m_StageCompleteDelay < 1.0f ){
				CameraGUI.instance.SetGUIVisible ( false );
			}
			if ( m_StageCompleteDelay < 0.0f ){
				
				SaveManager.instance.SetPrestigeModeBest( m_CurrentArea, m_CurrentStage, true );
				SaveManager.instance.UpdateAchievements();
				// The prestige run ends on the last stage or when Helpers.IsNextStageComplete
				// reports false; otherwise Exiting with m_bMoveToNextLevel set tells the host to
				// load the next stage.
				if ( Helpers.IsLastStage( m_CurrentArea, m_CurrentStage ) || ( Helpers.IsNextStageComplete( m_CurrentArea, m_CurrentStage ) == false ) ){
					/// complete
					m_GameMode = eGameMode.PrestigeComplete;
					
					PrestigeCompleteMenuManager.instance.SetPanelActive( true );
					PrestigeCompleteMenuManager.instance.SetPanelInfo( m_CurrentArea, m_CurrentStage, true );
				}else{
					/// move to next stage
					m_bRestartPrestigeMode = false;
					m_bMoveToNextLevel = true;
					m_GameMode = eGameMode.Exiting;
				}
			}
			break;
			
		case eGameMode.StageComplete:
			UpdateGame_StageComplete();
			break;

		// Entered when the player dies in Prestige mode; after 3 seconds the results panel opens
		// with false, where a finished run passes true.
		case eGameMode.PrestigeCompleteDelay:
			m_PrestigeCompleteDelay -= Time.deltaTime;
			if ( m_PrestigeCompleteDelay < 1.0f ){
				CameraGUI.instance.SetGUIVisible ( false );
			}
			if ( m_PrestigeCompleteDelay < 0.0f ){
				m_GameMode = eGameMode.PrestigeComplete;
				
				PrestigeCompleteMenuManager.instance.SetPanelActive( true );
				PrestigeCompleteMenuManager.instance.SetPanelInfo( m_CurrentArea, m_CurrentStage, false );
			}
			break;
			
		case eGameMode.PrestigeComplete:
			UpdateGame_PrestigeComplete();
			break;
			
		case eGameMode.Paused:
			UpdateGame_Paused();
			break;
			
		case eGameMode.MoveDPad:
			UpdateGame_MoveDPad();
			break;
			
		// Closes both panels and sets Finished in this same call, and Finished is kept until the
		// host polls IsGameFinished.
		case eGameMode.Exiting:
			PauseMenuManager.instance.SetPanelActive ( false, false );
			StageCompleteMenuManager.instance.SetPanelActive ( false );
			m_GameMode = eGameMode.Finished;
			break;

		case eGameMode.Finished:
			break;
		}

		return;
	}

	/// <summary>
	/// Returns true only for a run with fewer than all coins, no skull and no newly collected day
	/// charm, and with at least one named ghost that has colour-from-name set. Collecting 10 of 10
	/// coins returns false straight away.
	/// </summary>
	private bool ShouldShowLeaderboard(){
		if ( m_Map.GetNumCoinsCollected() >= m_Map.GetNumCoins() ){
			return false;
		}
		if ( m_Map.GetNumSkullsCollected() > 0 ){
			return false;
		}
		if ( ( m_Map.GetDayCharmCollected() == true ) && ( m_Map.GetDayCharmAlreadyCollected() == false ) ){
			return false;
		}
		int NumPlayerGhosts = 0;
		foreach ( GhostData Ghost in m_CurrentGhostList ){
			// Ghosts with a null name are skipped before the colour check and never count.
			if ( Ghost.GetName() == null ){
				continue;
			}
			if ( Ghost.GetCreateColourFromName() == true ){
				NumPlayerGhosts++;
			}
		}
		if ( NumPlayerGhosts < 1 ){
			return false;
		}
		return true;
	}
	

	/// fixed time update at 60FPS
	public void FixedUpdate(){
		/// game mode ordered by most used
		switch ( m_GameMode ){
		// The delay modes still run the simulation, so the player and map keep moving while the
		// completion or prestige countdown runs.
		case eGameMode.PrestigeStageCompleteDelay:
		case eGameMode.StageCompleteDelay:
		case eGameMode.PrestigeCompleteDelay:
		case eGameMode.Running:
			UpdateGame_Running();
			break;
		}

		/// always update the camera
		FollowPlayerCamera Camera = m_Map.GetCameraCmp();
		// The camera ticks in every mode, including paused and menu modes.
		if ( Camera != null ){
			Camera.GameTickUpdate();
		}

		/// post update camera after everything has moved
		switch ( m_GameMode ){
		// The post-camera update runs only in the same modes that ran the simulation above.
		case eGameMode.Running:
		case eGameMode.PrestigeStageCompleteDelay:
		case eGameMode.StageCompleteDelay:
		case eGameMode.PrestigeCompleteDelay:
			if ( !System.Object.ReferenceEquals( m_Map, null )){
				m_Map.PostCameraUpdate( true ); /// passing true for GameTickRate (fixed update in FPS - 60.0)
			}
			break;
		}

		return;
	}

	/// <summary>
	/// Time.timeScale was set to 0 by OnPauseButtonPressed. Continue, restart and exit restore it
	/// to 1, while the D-pad editor keeps it at 0 and returns here. The camera is unpaused for any
	/// pressed button.
	/// </summary>
	private void UpdateGame_Paused(){
		if ( PauseMenuManager.instance.WasButtonPressed() == true ){
			GetMap().GetCameraCmp().Pause( false );
			switch ( PauseMenuManager.instance.GetButtonPressed() ){
			case 0:
				/// continue
				Time.timeScale = 1.0f;
				m_GameMode = eGameMode.Running;
				PauseMenuManager.instance.SetPanelActive ( false, false );
				break;
				
			case 1:
				/// restart
				Time.timeScale = 1.0f;
				m_GameMode = eGameMode.Running;
				PauseMenuManager.instance.SetPanelActive ( false, false );
				OnRestartButtonPressed();
				break;
				
			case 2:
				/// exit
				Time.timeScale = 1.0f;
				StageCompleteMenuManager.instance.SetPanelActive ( false );
				PauseMenuManager.instance.SetPanelActive ( false, false );
				m_GameMode = eGameMode.Exiting;
				// Exiting from pause writes the save with BestMerge before the host unloads the
				// stage.
				SaveManager.instance.SaveData ( false, SaveManager.eMergeFlags.BestMerge );
				break;
				
			case 3:
				/// move D pad buttons
				m_GameMode = eGameMode.MoveDPad;
				PauseMenuManager.instance.SetPanelActive ( false, false );
				MoveDPadManager.instance.SetPanelActive ( true );
				break;
			}
		}
	}

	/// <summary>
	/// Button 1 stays in the editor because bExit is false; buttons 0 and 2 and any other index go
	/// back to the pause menu. With no press, UpdateMoveDPad keeps the dragging of the pad going.
	/// </summary>
	private void UpdateGame_MoveDPad(){
		if ( MoveDPadManager.instance.WasButtonPressed() == true ){
			bool bExit = true;
			switch ( MoveDPadManager.instance.GetButtonPressed() ){
			case 0:
				/// default
				CameraGUI.instance.LoadDPadPositions( false );
				CameraGUI.instance.SaveDPadPositions();
				break;

			case 1:
				/// reset and exit
				CameraGUI.instance.LoadDPadPositions( true );
				CameraGUI.instance.SaveDPadPositions();
				MoveDPadManager.instance.Reset();
				bExit = false;
				break;

			case 2:
				/// update
				CameraGUI.instance.SaveDPadPositions();
				break;
			}
			
			if ( bExit == true ){
				MoveDPadManager.instance.SetPanelActive ( false );
				m_GameMode = eGameMode.Paused;
				PauseMenuManager.instance.SetPanelActive ( true, (m_GameType == eGameType.Prestige)?true:false );
			}
		}else{
			CameraGUI.instance.UpdateMoveDPad();
		}
	}
	
	/// <summary>
	/// Restart sets Running before RestartMap; with default arguments RestartMap does a full
	/// restart, and its ResetStats sets Running again.
	/// </summary>
	private void UpdateGame_StageComplete(){
		if ( StageCompleteMenuManager.instance.WasButtonPressed() == true ){
			switch ( StageCompleteMenuManager.instance.GetButtonPressed() ){
			case 0:
				/// exit
				StageCompleteMenuManager.instance.SetPanelActive ( false );
				PauseMenuManager.instance.SetPanelActive ( false, false );
				m_GameMode = eGameMode.Exiting;
				break;
				
			case 1:
				/// restart
				m_GameMode = eGameMode.Running;
				StageCompleteMenuManager.instance.SetPanelActive ( false );
				OnRestartButtonPressed();
				break;
				
			case 2:
				/// next level
				StageCompleteMenuManager.instance.SetPanelActive ( false );
				PauseMenuManager.instance.SetPanelActive ( false, false );
				m_bMoveToNextLevel = true;
				m_GameMode = eGameMode.Exiting;
				break;
			}
		}
	}

	/// <summary>
	/// Continue leaves m_bMoveToNextLevel unchanged, while restart clears it and sets
	/// m_bRestartPrestigeMode for the host to read after Finished.
	/// </summary>
	private void UpdateGame_PrestigeComplete(){
		if ( PrestigeCompleteMenuManager.instance.WasButtonPressed() == true ){
			switch ( PrestigeCompleteMenuManager.instance.GetButtonPressed() ){
			case 0:
				/// continue
				PrestigeCompleteMenuManager.instance.SetPanelActive ( false );
				PauseMenuManager.instance.SetPanelActive ( false, false );
				m_bRestartPrestigeMode = false;
				m_GameMode = eGameMode.Exiting;
				break;
				
			case 1:
				/// restart
				PrestigeCompleteMenuManager.instance.SetPanelActive ( false );
				PauseMenuManager.instance.SetPanelActive ( false, false );
				m_bMoveToNextLevel = false;
				m_bRestartPrestigeMode = true;
				m_GameMode = eGameMode.Exiting;
				break;
			}
		}
	}

	private void ExitMap(){

		m_GameMode = eGameMode.Exiting;

		return;
	}

	/// <summary>
	/// Runs once per fixed tick. It advances the map, refreshes the HUD, handles death and restart,
	/// starts the completion delay, checks for pause and advances the run timer.
	/// </summary>
	private void UpdateGame_Running(){
		/// update the map first so that the coin collectable status updates this frame
		if ( !System.Object.ReferenceEquals( m_Map, null )){
			m_Map.FixedUpdate( m_CurrentTime );
		}

		/// update GUI (out of date by one frame if map is updated after)
		Player Player = m_Map.GetCurrentPlayer();
		CameraGUI.instance.SetRestartButtonActive ( (m_GameType == eGameType.Standard)?true:false );
		CameraGUI.instance.SetTimerCurrent ( m_CurrentTime, m_TargetTime );
		CameraGUI.instance.SetTimerFastest ( m_FastestTime );
		CameraGUI.instance.SetCollectables ( m_Map.GetNumCoinsCollected(), m_Map.GetNumCoins(), m_Map.GetNumSkullsCollected(), (m_Map.GetDayCharmCollected() == true)&&(m_Map.GetDayCharmAlreadyCollected() == false)?true:false );
		CameraGUI.instance.UpdateStageName( ( m_CurrentTime > 0.0f )?true:false );

		if ( Player != null ){
			bool bOxygenLow = false;
			float OxygenLevel = 0.0f;
			if ( Player.m_bKilled == true ){
				/// wait a bit before restarting
				if ( Player.m_KilledTimer < 1.8f ){
					CameraGUI.instance.SetStatic( false, eStaticType.Empty );
				}else{
					switch( m_GameType ){
					case eGameType.Standard:
						if ( CameraGUI.instance.GetStaticAlpha() <= 0.0f ){
							SoundFXManager.instance.PlaySound("Static");
						}
						CameraGUI.instance.SetStatic	( true, GetRestartStaticType() );
						if ( Player.m_KilledTimer > 2.3f ){
							RestartMap( true, true );
						}
						break;

					case eGameType.Prestige:
						if ( m_GameMode != eGameMode.PrestigeCompleteDelay ){
							m_GameMode = eGameMode.PrestigeCompleteDelay;
							m_PrestigeCompleteDelay = 3.0f;
						}
						break;
					}
				}

				OxygenLevel = Player.GetOxygenLevel();
				// Oxygen counts as low below 1.0, and the level is passed to the GUI whether the
				// player is alive or dead.
				bOxygenLow = (OxygenLevel < 1.0f)?true:false;
			}else{
				/// alive
				CameraGUI.instance.SetStatic( false, eStaticType.Current );

				OxygenLevel = Player.GetOxygenLevel();
				bOxygenLow = (OxygenLevel < 1.0f)?true:false;
			}
			CameraGUI.instance.SetOxygenLevel( bOxygenLow, OxygenLevel );
			CameraGUI.instance.UpdateRippleFX();

			/// stage timer has finished
			if ( Player.IsGameTimerFinished() == true ){
				// Only Running starts a completion, so later ticks in a delay mode ignore the
				// finished timer. The delay lasts 16 seconds with a leaderboard and 3 without, and
				// the start value is kept for the relative thresholds.
				if ( m_GameMode == eGameMode.Running ){
					m_bShouldShowLeaderboard = ShouldShowLeaderboard();
					if ( m_GameType == eGameType.Standard ){
						m_GameMode = eGameMode.StageCompleteDelay;
					}else{
						m_GameMode = eGameMode.PrestigeStageCompleteDelay;
						/// no lb for prestige mode
						m_bShouldShowLeaderboard = false;
					}
					if ( m_bShouldShowLeaderboard == true ){
						m_StageCompleteDelay = m_StageCompleteDelayStart = 16.0f;
					}else{
						m_StageCompleteDelay = m_StageCompleteDelayStart = 3.0f;
					}
				}
			}

			// The debounce is removed so the same press is not seen again; OnPauseButtonPressed
			// only pauses from Running but plays its sound in any mode.
			if ( playarea.instance.GetPadPauseBackPressed( true ) == true ){
				OnPauseButtonPressed();
				playarea.instance.RemoveDebouncePauseBack();
			}

			if ( Player.IsGameTimerRunning() == true ){
				// Time advances by a fixed 1/60 per tick rather than real time, so 1800 ticks give
				// 30.0 seconds whatever the frame rate.
				m_CurrentTime += 1.0f / 60.0f;
			}
		}
	}

	public void LateUpdate(){
		if ( m_Map != null ){
			m_Map.LateUpdate();
		}
		return;
	}

	/// <summary>
	/// A manual restart goes back to the start with no ghost stored and flashes the static effect.
	/// </summary>
	public void OnRestartButtonPressed(){
		CameraGUI.instance.SetStatic( false, eStaticType.Empty, true, 1.0f );
		SoundFXManager.instance.PlaySound("Restart");
		SoundFXManager.instance.PlaySound("Static");
		RestartMap();
	}

	/// <summary>
	/// In Standard mode an available checkpoint gives SadFace if it has been used before and
	/// HappyFace if not, and Empty when there is none; Prestige always gives SadFace. Used for the
	/// death static.
	/// </summary>
	private eStaticType GetRestartStaticType(){
		switch ( m_GameType ){
		case eGameType.Standard:
			int TimesUsed = 0;
			if ( m_Map.IsCheckpointAvailable( ref TimesUsed ) == true ){
				if ( TimesUsed > 0 ){
					return eStaticType.SadFace;
				}else{
					return eStaticType.HappyFace;
				}
			}else{
				return eStaticType.Empty;
			}

		case eGameType.Prestige:
		default:
			return eStaticType.SadFace;
		}
	}

	/// if bFromCheckpoint is false then use the initial position instead
	private void RestartMap( bool bStoreGhost = false, bool bFromCheckpoint = false ){
		SaveManager.instance.UpdateAchievements();

		Vector2 Position = new Vector2();
		bool bFacingRight = true;
		bool bGravityPositive = true;
		string DefaultBackground = "null";
		float CameraRotation = 0.0f;
		CameraGUI.instance.SetGUIVisible ( true );

		if ( ( bFromCheckpoint == true ) && ( m_Map.IsCheckpointAvailable(ref Position, ref bFacingRight, ref bGravityPositive, ref DefaultBackground, ref CameraRotation, 0 ) == true ) ){
			/// teleport back to checkpoint
			bool bSkullHeldWhenActivated = m_Map.GetCheckpointAvailable().GetSkullHeldWhenActivated();
			m_Map.GetCurrentPlayer().Reset( false );
			m_Map.ResetTriggers();
			m_Map.ResetDynamicComponents( bFromCheckpoint );
			m_Map.ResetEnemies();
			m_Map.ResetFXEmitters();
			m_Map.GetCurrentPlayer().SetPosition( Position );
			m_Map.GetCurrentPlayer().SetFacingRight( bFacingRight );
			m_Map.GetCurrentPlayer().SetGravityPositive( bGravityPositive, false );
			// "null" is the initial value; the background switches only when the checkpoint
			// replaced it.
			if ( DefaultBackground != "null" ){
				m_Map.SwitchActiveBackground( DefaultBackground );
			}
			m_Map.SetCamera (m_Map.GetCamera());
			/// increment checkpoint activated count
			m_Map.GetCheckpointAvailable().IncrementTimesUsed();
			/// allow the user to keep the skull they picked up until an additional checkpoint is activated (and don't reset the day charms)
			if ( bSkullHeldWhenActivated == false ){
				/// reset skullss and day charms
				m_Map.ResetSkullsDayCharms();
			}
		}else{
			/// reset timer
			if ( ( bStoreGhost == true ) && ( SaveManager.instance.RecentGhostsOn == true ) ){
				// The failed run's ghost is appended before ResetStats, so the list grows by one
				// for each death without a checkpoint.
				m_CurrentGhostList.Add( m_Map.GetCurrentPlayer().GetGhostData() );
			}
			ResetStats();

			/// restart from beginning
			m_Map.GetCurrentPlayer().Reset( true );
			m_Map.GetCurrentPlayer().MoveToInitialPosition();
			m_Map.SetBackgroundToDefault();
			m_Map.ResetTriggers();
			m_Map.ResetDynamicComponents( false );
			m_Map.ResetEnemies();
			m_Map.ResetFXEmitters();
			m_Map.ResetCheckpoints();
			m_Map.CreateCollectables( true );
			// The fastest and target times are read again because ResetStats overwrote them.
			m_FastestTime = SaveManager.instance.GetStageFastestTime( m_CurrentArea, m_CurrentStage );
			m_TargetTime = m_Map.GetTargetTime();
			m_Map.SetCamera (m_Map.GetCamera());

			/// kill previous ghost players
			m_Map.KillGhostPlayers();

			/// add new ghost player(s)
			m_Map.AddGhostPlayers( m_CurrentGhostList );
		}
	}

	/// <summary>
	/// Setting timeScale to 0 also stops every Time.deltaTime countdown in FrameIndependentUpdate.
	/// </summary>
	public void OnPauseButtonPressed(){
		SoundFXManager.instance.PlaySound("Pause");
		if ( m_GameMode == eGameMode.Running ){
			m_GameMode = eGameMode.Paused;
			Time.timeScale = 0.0f;
			PauseMenuManager.instance.SetPanelActive ( true, (m_GameType == eGameType.Prestige)?true:false );
			GetMap().GetCameraCmp().Pause( true );
		}
	}

	public bool IsGameFinished(){
		if ( m_GameMode == eGameMode.Finished ){
			return true;
		}
		return false;
	}

	/// <summary>
	/// The host reads these flags after IsGameFinished returns true.
	/// </summary>
	public bool MoveToNextLevel(){ return m_bMoveToNextLevel; }
	public bool RestartPrestigeMode(){ return m_bRestartPrestigeMode; }

	/// additional ghost players to add (can be null)
	/// bAddToRunningMap (set to false for uninited maps - then instead call AddGhostPlayers after calling Load for this object)
	public void AddGhostPlayers( List<GhostData> InputAdditionalGhostList, bool bAddToRunningMap ){
		List<GhostData> AdditionalGhostList = new List<GhostData>();

		foreach ( GhostData Ghost in ( InputAdditionalGhostList ?? new List<GhostData>() ) ){
			if ( Ghost != null ){
				AdditionalGhostList.Add( Ghost );
			}
		}
		if ( AdditionalGhostList.Count > 0 ){
			m_CurrentGhostList.AddRange( AdditionalGhostList );
			if ( bAddToRunningMap ){
				m_Map.AddGhostPlayers( AdditionalGhostList );
			}
		}

		return;
	}

	public void LoadLocalBestTimeGhost( int Area, int Stage ){
		List<GhostData> AdditionalGhostList = new List<GhostData>();

		int GlobalStageIndex = Helpers.GetGlobalStageIndex( Area, Stage );
		// Global stage index 7 gives "GhostReplay007"; if the file is absent, nothing is added.
		string FileName = string.Format ("GhostReplay{0:000}", GlobalStageIndex);
		string FolderName = Helpers.GetFileFolderPath();	// could be read-only
		
		// The folder path is joined by plain concatenation, so it has to end with a separator.
		string FilePath = FolderName + FileName + ".bytes";
		byte[] CompressedData = null;
		if ( File.Exists ( FilePath ) == true ){
			FileStream MyFile = new FileStream( FilePath, FileMode.Open, FileAccess.Read );
			BinaryReader Reader = new BinaryReader( MyFile );
			// The whole file is read in one call, with its length cast to int.
			int NumBytes = (int)MyFile.Length;
			CompressedData = Reader.ReadBytes( NumBytes );
			Reader.Close();
			MyFile.Close();

			GhostData Ghost = new GhostData();
			Ghost.SetFromCompressedData( CompressedData );

			/// use steam ID if available
			if ( ServerManager.instance.IsPlayerIDAvailable() ){
				Ghost.SetName( ServerManager.instance.GetPlayerDisplayName() );
				Ghost.SetCreateColourFromName( false );
			}

			AdditionalGhostList.Add( Ghost );

			AddGhostPlayers( AdditionalGhostList, true );
		}

		return;
	}

	/// game play
	private Map				m_Map;
	private GameObject		m_MapRootGameObject;
	private string			m_MapName;
	private float			m_CurrentTime;			/// current time for this replay in seconds
	private float			m_FastestTime;			/// fastest time for the current map, in seconds
	private float			m_TargetTime;			/// target time to reach (gold badge)
	/// <summary>
	/// Holds recent run ghosts, the local best-time ghost and externally added ghosts; 32 is only
	/// the starting capacity.
	/// </summary>
	private List<GhostData>	m_CurrentGhostList = new List<GhostData>(32);	/// all of the ghosts (recent and from settings)
	private int				m_CurrentArea;
	private int				m_CurrentStage;
	private	eGameMode		m_GameMode;
	private eGameType		m_GameType;
	/// <summary>
	/// Counts down from m_StageCompleteDelayStart, which is 16 or 3, and the GUI-hide and
	/// leaderboard thresholds are measured from that start.
	/// </summary>
	private float			m_StageCompleteDelay;
	private float			m_StageCompleteDelayStart;
	private float			m_PrestigeCompleteDelay;
	
	/// <summary>
	/// Set only when the prestige flow reaches Exiting, for the host to read.
	/// </summary>
	private bool			m_bRestartPrestigeMode;
	private bool			m_bMoveToNextLevel;

	/// display on stage completed
	private bool			m_bShouldShowLeaderboard;

	private bool			m_bEscapeKeyDown;
}
