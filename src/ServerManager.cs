/*
 * Runs the player's online session against Play Games services (through PlayGameServices and
 * GPGManager) and a custom HTTP server reached with Unity WWW requests. Update drives an eMode
 * state machine: sign in, load a leaderboard's scores to collect friends, then register the player
 * and friends with the server. After a player ID is known, either cached in PlayerPrefs or
 * returned by registration, each frame also runs upload timers that ask SaveManager to queue work,
 * polls in-flight fastest-time uploads, and polls a two-step fastest-time pack download whose
 * parsed entries go out through static events. Play Games score and achievement submissions go one
 * at a time, guarded by in-progress flags and 120-second back-off timers that the callbacks set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

////////////////////////////////////////////////////////////////
//
// ServerManager
//
// This class handles our connection to the google game community leaderboards
// and the custom upload/download server

public class ServerManager: MonoBehaviour
{
	////////////////////////////////////////////////////////////////
	//
	// DATA
	
	static public ServerManager instance;

	/// <summary>
	/// Raised with the entries parsed from a pack file, only when the whole file read cleanly; a
	/// pack with a zero count delivers an empty list.
	/// </summary>
	public static event Action<List<FastestTimePackEntry>> DownloadFastestTimeDataSuccessEvent;
	/// <summary>
	/// Raised with "Not registered", "Unknown error" or "Bad pack file", depending on where the
	/// download stopped.
	/// </summary>
	public static event Action<string> DownloadFastestTimeDataFailEvent;

	/// <summary>
	/// Held Base64-encoded until Awake replaces it with the decoded UTF-8 text; every request URL
	/// is this value with a script or folder path appended directly.
	/// </summary>
	string m_ServerURL = "aHR0cDovL3d3dy5waHlzbW90cm9uLmNvLnVrL21vczIv";

	/// <summary>
	/// Current step of the sign-in and registration sequence that Update advances; Play Games
	/// callbacks also move it.
	/// </summary>
	eMode m_Mode;
	/// <summary>
	/// Starts negative in Awake so Update returns early until enough frame time has passed; it is
	/// never reset, so the delay applies once per instance.
	/// </summary>
	float m_ActiveTimer;
	/// <summary>
	/// Countdown in seconds shared by both retry modes; whichever path enters a retry mode sets it
	/// first.
	/// </summary>
	float m_TimeOut;
	/// <summary>
	/// Seconds until SaveManager is first asked to queue achievement uploads; once it reaches zero
	/// it is held there, so the request repeats every frame.
	/// </summary>
	float m_AchievementUploadTimeOut;

	/// <summary>
	/// Same role for fastest-time uploads, except a failed server upload pushes it back to 120
	/// seconds.
	/// </summary>
	float m_FastestTimeUploadTimeOut;

	/// <summary>
	/// Registration request polled by the PlayerRegistrationInProgress case.
	/// </summary>
	WWW m_CurWWW;

	/// <summary>
	/// True from DownloadFastestTimeData until the download succeeds or fails; while set, new
	/// download requests are ignored.
	/// </summary>
	bool m_bDownloadingFastestTimeData;
	/// <summary>
	/// 0 while waiting for the reply that names the pack, 1 while waiting for the pack file itself.
	/// </summary>
	int m_DownloadingFastestTimeMode;
	/// <summary>
	/// Global stage index saved at request time so step 0 can build the pack file name.
	/// </summary>
	int m_DownloadingFastestTimeStage;

	WWW m_DownloadFastestTimeDataWWW;

	/// <summary>
	/// Gates uploads, downloads and the upload timers; set from PlayerPrefs in Awake or by a
	/// successful registration, and never cleared.
	/// </summary>
	bool m_bPlayerIDAvailable;

	/// <summary>
	/// Players seen in the loaded leaderboard scores other than the local player; sent to the
	/// server during registration.
	/// </summary>
	List<ServerPlayer> m_Friends = new List<ServerPlayer>();
	ServerPlayer m_Player = new ServerPlayer();

	/// <summary>
	/// Server uploads still in flight; each is removed the frame its WWW finishes.
	/// </summary>
	List<FastestTimeUpload> m_FastestTimeUploads = new List<FastestTimeUpload>();

	/// <summary>
	/// Maps "LDR{area}_{stage}" and "LDR{area}_ALL" keys to Play Games leaderboard IDs; filled in
	/// Start.
	/// </summary>
	Dictionary<string, string> m_AndroidStageScoreboardIDList = new Dictionary<string, string>();
	/// <summary>
	/// Maps game achievement numbers to Play Games achievement IDs; filled in Start.
	/// </summary>
	Dictionary<int, string> m_AndroidAchievementIDList = new Dictionary<int, string>();

	/// <summary>
	/// Back-off before the next Play Games score submission is accepted; set to 120 after a failure
	/// and counted down to zero each frame.
	/// </summary>
	float m_GCFastestTimeUploadTimeOut;
	/// <summary>
	/// True between submitScore and its success or failure callback; blocks further submissions.
	/// </summary>
	bool m_bGCFastestTimeUploadInProgress;
	float m_GCFastestTimeUploadTime = 999999.0f;
	/// <summary>
	/// Area and stage of the pending submission, kept so the callbacks can report the right record
	/// to SaveManager.
	/// </summary>
	int m_GCFastestTimeUploadArea = -1;
	/// <summary>
	/// Set to -1 when the area aggregate is submitted, so that submission's success callback does
	/// not start another aggregate.
	/// </summary>
	int m_GCFastestTimeUploadStage = -1;
	int m_GCFastestTimeUploadCallbackStage;

	float m_GCAchievementUploadTimeOut;
	bool m_bGCAchievementUploadInProgress;
	/// <summary>
	/// Achievement number reported to SaveManager by the achievement callbacks.
	/// </summary>
	int m_GCAchievementUploadID = -1;
	/// <summary>
	/// Only the first sign-in attempt of a session, when no earlier success is recorded, uses the
	/// interactive authenticate; later ones are silent.
	/// </summary>
	bool m_GPFirstAuthentication = true;

	////////////////////////////////////////////////////////////////
	//
	// FUNCTIONS

	void Awake()
	{
		// Last Awake to run wins; SaveManager and other callers reach the manager through this
		// field.
		instance = this;

		// Decoded once here; every URL built later relies on the plain form.
		byte[] serverURLBase264ByteArray = Convert.FromBase64String(m_ServerURL);
		m_ServerURL = System.Text.Encoding.UTF8.GetString(serverURLBase264ByteArray);

		Helpers.Log("ServerManager: instance init");
		m_Mode = eMode.Startup;
		
		m_TimeOut = 100;

		// These 5-second delays only count down in frames where a player ID is available, since
		// the update methods run only then.
		m_AchievementUploadTimeOut = 5;
		m_FastestTimeUploadTimeOut = 5;
		m_GCFastestTimeUploadTimeOut = 5;
		m_GCAchievementUploadTimeOut = 5;

		m_bDownloadingFastestTimeData = false;

		// Update does nothing for the first 3.2 seconds of frame time, delaying the first sign-in
		// attempt.
		m_ActiveTimer = -3.2f;

		m_bGCFastestTimeUploadInProgress = false;

		// A cached ID lets uploads and downloads start before sign-in and registration finish; a
		// successful registration later overwrites both values.
		if (PlayerPrefs.HasKey("PlayerId"))
		{
			m_bPlayerIDAvailable = true;
			
			m_Player.m_PlayerId = PlayerPrefs.GetString("PlayerId");
			m_Player.m_DisplayName = PlayerPrefs.GetString("PlayerDisplayName");
		}
	}
	
	public bool IsPlayerIDAvailable()
	{
		return m_bPlayerIDAvailable;
	}

	/// <summary>
	/// Returns the cached name, or the one set when leaderboard scores last loaded; null before
	/// either.
	/// </summary>
	public string GetPlayerDisplayName()
	{
		return m_Player.m_DisplayName;
	}

	void Start()
	{
		// The authentication and score-loading handlers act only while m_Mode is
		// GCAuthenticationInProgress; the submission handlers act only while their own upload flag
		// is set.
		GPGManager.authenticationSucceededEvent				+= GPOnPlayerAuthenticated;
		GPGManager.authenticationFailedEvent				+= GPOnPlayerFailedToAuthenticate;
		GPGManager.unlockAchievementFailedEvent				+= GPOnReportAchievementFailed;
		GPGManager.unlockAchievementSucceededEvent			+= GPOnReportAchievementFinished;
		GPGManager.submitScoreFailedEvent					+= GPOnReportScoreFailed;
		GPGManager.submitScoreSucceededEvent				+= GPOnReportScoreFinished;
		GPGManager.loadScoresSucceededEvent					+= GPOnLoadScoresFinished;
		GPGManager.loadScoresFailedEvent					+= GPOnLoadScoresFailed;

        // Keys use the same "LDR{area}_{stage}" format that AddGCFastestTimeUpload builds: 5 areas
        // with 6 stages each, plus one aggregate board per area below.
        m_AndroidStageScoreboardIDList["LDR0_0"] = "YOUR_LEADERBOARD_ID_0_0";
        m_AndroidStageScoreboardIDList["LDR0_1"] = "YOUR_LEADERBOARD_ID_0_1";
        m_AndroidStageScoreboardIDList["LDR0_2"] = "YOUR_LEADERBOARD_ID_0_2";
        m_AndroidStageScoreboardIDList["LDR0_3"] = "YOUR_LEADERBOARD_ID_0_3";
        m_AndroidStageScoreboardIDList["LDR0_4"] = "YOUR_LEADERBOARD_ID_0_4";
        m_AndroidStageScoreboardIDList["LDR0_5"] = "YOUR_LEADERBOARD_ID_0_5";

        m_AndroidStageScoreboardIDList["LDR1_0"] = "YOUR_LEADERBOARD_ID_1_0";
        m_AndroidStageScoreboardIDList["LDR1_1"] = "YOUR_LEADERBOARD_ID_1_1";
        m_AndroidStageScoreboardIDList["LDR1_2"] = "YOUR_LEADERBOARD_ID_1_2";
        m_AndroidStageScoreboardIDList["LDR1_3"] = "YOUR_LEADERBOARD_ID_1_3";
        m_AndroidStageScoreboardIDList["LDR1_4"] = "YOUR_LEADERBOARD_ID_1_4";
        m_AndroidStageScoreboardIDList["LDR1_5"] = "YOUR_LEADERBOARD_ID_1_5";

        m_AndroidStageScoreboardIDList["LDR2_0"] = "YOUR_LEADERBOARD_ID_2_0";
        m_AndroidStageScoreboardIDList["LDR2_1"] = "YOUR_LEADERBOARD_ID_2_1";
        m_AndroidStageScoreboardIDList["LDR2_2"] = "YOUR_LEADERBOARD_ID_2_2";
        m_AndroidStageScoreboardIDList["LDR2_3"] = "YOUR_LEADERBOARD_ID_2_3";
        m_AndroidStageScoreboardIDList["LDR2_4"] = "YOUR_LEADERBOARD_ID_2_4";
        m_AndroidStageScoreboardIDList["LDR2_5"] = "YOUR_LEADERBOARD_ID_2_5";

        m_AndroidStageScoreboardIDList["LDR3_0"] = "YOUR_LEADERBOARD_ID_3_0";
        m_AndroidStageScoreboardIDList["LDR3_1"] = "YOUR_LEADERBOARD_ID_3_1";
        m_AndroidStageScoreboardIDList["LDR3_2"] = "YOUR_LEADERBOARD_ID_3_2";
        m_AndroidStageScoreboardIDList["LDR3_3"] = "YOUR_LEADERBOARD_ID_3_3";
        m_AndroidStageScoreboardIDList["LDR3_4"] = "YOUR_LEADERBOARD_ID_3_4";
        m_AndroidStageScoreboardIDList["LDR3_5"] = "YOUR_LEADERBOARD_ID_3_5";

        m_AndroidStageScoreboardIDList["LDR4_0"] = "YOUR_LEADERBOARD_ID_4_0";
        m_AndroidStageScoreboardIDList["LDR4_1"] = "YOUR_LEADERBOARD_ID_4_1";
        m_AndroidStageScoreboardIDList["LDR4_2"] = "YOUR_LEADERBOARD_ID_4_2";
        m_AndroidStageScoreboardIDList["LDR4_3"] = "YOUR_LEADERBOARD_ID_4_3";
        m_AndroidStageScoreboardIDList["LDR4_4"] = "YOUR_LEADERBOARD_ID_4_4";
        m_AndroidStageScoreboardIDList["LDR4_5"] = "YOUR_LEADERBOARD_ID_4_5";

        // Aggregate boards are submitted from GPOnReportScoreFinished after a stage time succeeds.
        m_AndroidStageScoreboardIDList["LDR0_ALL"] = "YOUR_LEADERBOARD_ID_0_ALL";
        m_AndroidStageScoreboardIDList["LDR1_ALL"] = "YOUR_LEADERBOARD_ID_1_ALL";
        m_AndroidStageScoreboardIDList["LDR2_ALL"] = "YOUR_LEADERBOARD_ID_2_ALL";
        m_AndroidStageScoreboardIDList["LDR3_ALL"] = "YOUR_LEADERBOARD_ID_3_ALL";
        m_AndroidStageScoreboardIDList["LDR4_ALL"] = "YOUR_LEADERBOARD_ID_4_ALL";

        
        // Achievement numbers are grouped by hundreds; AddGCAchievementUpload rejects any number
        // not in this map.
        m_AndroidAchievementIDList[0] = "YOUR_ACHIEVEMENT_ID_0";
        m_AndroidAchievementIDList[1] = "YOUR_ACHIEVEMENT_ID_1";
        m_AndroidAchievementIDList[2] = "YOUR_ACHIEVEMENT_ID_2";
        m_AndroidAchievementIDList[3] = "YOUR_ACHIEVEMENT_ID_3";

        m_AndroidAchievementIDList[100] = "YOUR_ACHIEVEMENT_ID_100";
        m_AndroidAchievementIDList[101] = "YOUR_ACHIEVEMENT_ID_101";
        m_AndroidAchievementIDList[102] = "YOUR_ACHIEVEMENT_ID_102";
        m_AndroidAchievementIDList[103] = "YOUR_ACHIEVEMENT_ID_103";
        m_AndroidAchievementIDList[104] = "YOUR_ACHIEVEMENT_ID_104";
        m_AndroidAchievementIDList[105] = "YOUR_ACHIEVEMENT_ID_105";

        m_AndroidAchievementIDList[200] = "YOUR_ACHIEVEMENT_ID_200";
        m_AndroidAchievementIDList[201] = "YOUR_ACHIEVEMENT_ID_201";
        m_AndroidAchievementIDList[202] = "YOUR_ACHIEVEMENT_ID_202";
        m_AndroidAchievementIDList[203] = "YOUR_ACHIEVEMENT_ID_203";
        m_AndroidAchievementIDList[204] = "YOUR_ACHIEVEMENT_ID_204";
        m_AndroidAchievementIDList[205] = "YOUR_ACHIEVEMENT_ID_205";
        m_AndroidAchievementIDList[206] = "YOUR_ACHIEVEMENT_ID_206";

        m_AndroidAchievementIDList[300] = "YOUR_ACHIEVEMENT_ID_300";
        m_AndroidAchievementIDList[301] = "YOUR_ACHIEVEMENT_ID_301";
        m_AndroidAchievementIDList[302] = "YOUR_ACHIEVEMENT_ID_302";

        m_AndroidAchievementIDList[400] = "YOUR_ACHIEVEMENT_ID_400";
        m_AndroidAchievementIDList[401] = "YOUR_ACHIEVEMENT_ID_401";
        m_AndroidAchievementIDList[402] = "YOUR_ACHIEVEMENT_ID_402";
        m_AndroidAchievementIDList[403] = "YOUR_ACHIEVEMENT_ID_403";
        m_AndroidAchievementIDList[404] = "YOUR_ACHIEVEMENT_ID_404";
        m_AndroidAchievementIDList[405] = "YOUR_ACHIEVEMENT_ID_405";
        m_AndroidAchievementIDList[406] = "YOUR_ACHIEVEMENT_ID_406";
        m_AndroidAchievementIDList[407] = "YOUR_ACHIEVEMENT_ID_407";
        m_AndroidAchievementIDList[408] = "YOUR_ACHIEVEMENT_ID_408";
        m_AndroidAchievementIDList[409] = "YOUR_ACHIEVEMENT_ID_409";
        m_AndroidAchievementIDList[410] = "YOUR_ACHIEVEMENT_ID_410";

        m_AndroidAchievementIDList[500] = "YOUR_ACHIEVEMENT_ID_500";
        m_AndroidAchievementIDList[501] = "YOUR_ACHIEVEMENT_ID_501";
        m_AndroidAchievementIDList[502] = "YOUR_ACHIEVEMENT_ID_502";
        m_AndroidAchievementIDList[503] = "YOUR_ACHIEVEMENT_ID_503";
        m_AndroidAchievementIDList[504] = "YOUR_ACHIEVEMENT_ID_504";

        m_AndroidAchievementIDList[600] = "YOUR_ACHIEVEMENT_ID_600";

        m_AndroidAchievementIDList[700] = "YOUR_ACHIEVEMENT_ID_700";
        m_AndroidAchievementIDList[701] = "YOUR_ACHIEVEMENT_ID_701";
        m_AndroidAchievementIDList[702] = "YOUR_ACHIEVEMENT_ID_702";

        m_AndroidAchievementIDList[800] = "YOUR_ACHIEVEMENT_ID_800";
        m_AndroidAchievementIDList[801] = "YOUR_ACHIEVEMENT_ID_801";
        m_AndroidAchievementIDList[802] = "YOUR_ACHIEVEMENT_ID_802";
        m_AndroidAchievementIDList[803] = "YOUR_ACHIEVEMENT_ID_803";
        m_AndroidAchievementIDList[804] = "YOUR_ACHIEVEMENT_ID_804";
        m_AndroidAchievementIDList[805] = "YOUR_ACHIEVEMENT_ID_805";
        m_AndroidAchievementIDList[806] = "YOUR_ACHIEVEMENT_ID_806";
        m_AndroidAchievementIDList[807] = "YOUR_ACHIEVEMENT_ID_807";
        m_AndroidAchievementIDList[808] = "YOUR_ACHIEVEMENT_ID_808";
        m_AndroidAchievementIDList[809] = "YOUR_ACHIEVEMENT_ID_809";

        m_AndroidAchievementIDList[900] = "YOUR_ACHIEVEMENT_ID_900";

        m_AndroidAchievementIDList[1000] = "YOUR_ACHIEVEMENT_ID_1000";
        m_AndroidAchievementIDList[1001] = "YOUR_ACHIEVEMENT_ID_1001";
        m_AndroidAchievementIDList[1002] = "YOUR_ACHIEVEMENT_ID_1002";
        m_AndroidAchievementIDList[1003] = "YOUR_ACHIEVEMENT_ID_1003";
        m_AndroidAchievementIDList[1004] = "YOUR_ACHIEVEMENT_ID_1004";
        m_AndroidAchievementIDList[1005] = "YOUR_ACHIEVEMENT_ID_1005";
        m_AndroidAchievementIDList[1006] = "YOUR_ACHIEVEMENT_ID_1006";
	}

	void OnDisable()
	{
		// Removes the authentication, achievement and score-submission handlers added in Start.
		GPGManager.authenticationSucceededEvent				-= GPOnPlayerAuthenticated;
		GPGManager.authenticationFailedEvent				-= GPOnPlayerFailedToAuthenticate;
		GPGManager.unlockAchievementFailedEvent				-= GPOnReportAchievementFailed;
		GPGManager.unlockAchievementSucceededEvent			-= GPOnReportAchievementFinished;
		GPGManager.submitScoreFailedEvent					-= GPOnReportScoreFailed;
		GPGManager.submitScoreSucceededEvent				-= GPOnReportScoreFinished;
	}

	void OnApplicationFocus(bool bFocus)
	{
		// The normal waits are an hour or ten minutes; cutting to 3 seconds makes the retry fire
		// soon after Update runs again.
		if (!bFocus)
		{
			//Reduce timeout of game services on going out of focus (so speeds up easily periodic calls)
			if (m_Mode == eMode.GCAuthenticationRetryTimeout ||
			    m_Mode == eMode.PlayerRegistrationRetryTimeout)
			{
				Helpers.Log ("Focus - remove timeout on GC");
				m_TimeOut = 3;
			}
		}
	}

	void Update()
	{
		//This staggers the server load
		m_ActiveTimer += Time.deltaTime;
		// Returning here also skips the upload and download polling below during the start delay.
		if (m_ActiveTimer < 0.0f)
		{
			return;
		}

		switch(m_Mode)
		{
			// Leaves Startup at once, since StartGCAuthentication always sets a new mode.
			case eMode.Startup:
			{
				StartGCAuthentication();
				break;
			}

			case eMode.GCAuthenticationInProgress:
			{
				// Waits for a Play Games callback to move to GCAuthenticationComplete or a retry
				// mode.
				break;
			}

			case eMode.GCAuthenticationRetryTimeout:
			{
				m_TimeOut -= Time.deltaTime;
				// Retries sign-in once the countdown passes zero; StartGCAuthentication sets a new
				// mode, so this happens once per countdown.
				if (m_TimeOut < 0.0f)
				{
					StartGCAuthentication();
				}
				break;
			}

			case eMode.GCAuthenticationComplete:
			{
				// Entered from GPOnLoadScoresFinished, so m_Player and m_Friends are filled before
				// the request is built.
				StartPlayerRegistration();
				break;
			}

			case eMode.PlayerRegistrationInProgress:
			{
				// Polled every frame until the request finishes; the reply is then checked and the
				// mode always leaves this state.
				if (m_CurWWW.isDone)
				{
                    bool bSuccess = true;
				
					// Success needs no error, non-empty text, exactly three '#'-separated fields
					// and a first field of "TRUE"; for example "TRUE#TRUE#42,1,4" succeeds and
					// stores friend IDs [42,1,4].
					if (String.IsNullOrEmpty (m_CurWWW.error))
					{
						if (!String.IsNullOrEmpty (m_CurWWW.text))
						{
							string[] pResults = m_CurWWW.text.Split ('#');
						
							if (pResults.Length != 3) // TRUE/FALSE#FRIENDS#42,1,4,6,35
							{
								bSuccess = false;
							}
							else
							{
								if (pResults[0] != "TRUE")
								{
									bSuccess = false;
								}
							
								//Update Friends as my favourite friends
								if (pResults[1] == "TRUE")
								{
									// This runs whenever there are three fields, even if the first
									// is not "TRUE", so stored friend IDs follow the second field
									// either way.
									string[] pFriends = pResults[2].Split(',');
									int[] pFriendsAsInt = new int[pFriends.Length];
									for (int i = 0; i < pFriends.Length; ++i)
									{
										try
										{
											// A non-numeric entry is stored as 0, so "42,x,4"
											// saves [42,0,4].
											pFriendsAsInt[i] = Convert.ToInt32(pFriends[i]);
										}
										catch
										{
											pFriendsAsInt[i] = 0;
										}
									}
                                    PlayerPrefsX.SetIntArray("FriendServerIDs", pFriendsAsInt);
                                }
								else
								{
									// A second field other than "TRUE" clears any friend IDs
									// stored before.
									PlayerPrefs.DeleteKey("FriendServerIDs");
								}
							}
						}
						else
						{
							bSuccess = false;
						}
					}
					else
					{
						bSuccess = false;
					}

					if (!bSuccess)
					{
						Helpers.Log ("Player registration failed");
						// m_bPlayerIDAvailable keeps its value, so a cached ID keeps uploads
						// running while registration waits 10 minutes to retry.
						m_Mode = eMode.PlayerRegistrationRetryTimeout;
						m_TimeOut = 600.0f; //10 mins
					}
					else
					{
						Helpers.Log ("Player registration success");
						m_bPlayerIDAvailable = true;
					
						// Persisted so the next launch starts with an ID available in Awake.
						PlayerPrefs.SetString("PlayerId", m_Player.m_PlayerId);
						PlayerPrefs.SetString("PlayerDisplayName", m_Player.m_DisplayName);

						// Nothing in Update leaves ReadyForRequests; later sign-in callbacks are
						// ignored because the mode is no longer GCAuthenticationInProgress.
						m_Mode = eMode.ReadyForRequests;
					}
				}

				break;
			}

			case eMode.PlayerRegistrationRetryTimeout:
			{
				m_TimeOut -= Time.deltaTime;
				if (m_TimeOut < 0.0f)
				{
					StartPlayerRegistration();
				}
				break;
			}

			case eMode.ReadyForRequests:
			{
				break;
			}
		}
	

		// Runs in every mode once an ID exists, including during sign-in retries.
		if (m_bPlayerIDAvailable)
		{
			UpdateAchievementUploads();
			UpdateFastestTimeUploads();
			UpdateFastestTimeDownload();
		}

	}

	/// <summary>
	/// Advances the fastest-time download one step per completed WWW: step 0 reads the pack number,
	/// step 1 reads and parses the pack file.
	/// </summary>
	void UpdateFastestTimeDownload()
	{
		if (m_bDownloadingFastestTimeData && m_DownloadFastestTimeDataWWW.isDone)
		{
			switch (m_DownloadingFastestTimeMode)
			{
				// The reply must be "TRUE#" followed by a pack number, for example "TRUE#5512";
				// fields after the second are ignored.
				case 0: //Already have the address for the googlecode file
				{
					bool bSuccess = true;
					int PackID = 99999999;
				
					if (String.IsNullOrEmpty (m_DownloadFastestTimeDataWWW.error))
					{
						if (!String.IsNullOrEmpty (m_DownloadFastestTimeDataWWW.text))
						{
							string[] pResults = m_DownloadFastestTimeDataWWW.text.Split ('#');
						
							if (pResults.Length < 2) // TRUE/5512
							{
								bSuccess = false;
							}
							else
							{
								if (pResults[0] != "TRUE")
								{
									bSuccess = false;
								}
								else
								{
									try
									{
										// A non-numeric pack number falls back to 0 while still
										// counting as success, so pack 0 is then requested.
										PackID = Convert.ToInt32(pResults[1]);
									}
									catch
									{
										Helpers.Log ("Invalid pack index: " + pResults[1]);
										PackID = 0;
									}
								}
							}
						}
						else
						{
							bSuccess = false;
						}
					}
					else
					{
						bSuccess = false;
					}

					if (bSuccess)
					{
						Helpers.Log ("Retrieving pack file with ID: " + PackID);
						// For stage 7 and pack 5512 this appends "packfiles/007_5512.BIN"; {0:000}
						// pads to three digits, and larger indices keep all their digits.
						string sURL = m_ServerURL + "packfiles/" + string.Format("{0:000}", m_DownloadingFastestTimeStage) + "_" + PackID.ToString() + ".BIN";
						m_DownloadFastestTimeDataWWW = new WWW(sURL);
						// Reusing the same field means the next completed WWW is handled by case
						// 1.
						m_DownloadingFastestTimeMode = 1;
					}
					else
					{
						if (DownloadFastestTimeDataFailEvent != null)
						{
							DownloadFastestTimeDataFailEvent("Unknown error");
						}
						// Clearing both fields lets a later DownloadFastestTimeData call start a
						// new download.
						m_DownloadFastestTimeDataWWW = null;
						m_bDownloadingFastestTimeData = false;
					}
					break;
				}

				case 1: //googlecode address for a pack file - retrieve it
				{
					// A file is only read with no error and a byte array present; otherwise the
					// failure event reports "Unknown error".
					if (String.IsNullOrEmpty (m_DownloadFastestTimeDataWWW.error) && m_DownloadFastestTimeDataWWW.bytes != null)
					{
						byte[] pBytes = m_DownloadFastestTimeDataWWW.bytes;
						// The file needs more than the 4-byte entry count to be parsed.
						if (pBytes.Length > 4)
						{
							Stream pStream = new MemoryStream(pBytes);
							BinaryReader pBinaryReader = new BinaryReader(pStream);
							// BinaryReader reads little-endian, so the server must write the count
							// and every field in that byte order.
							int NumEntries = pBinaryReader.ReadInt32();
							int TempInt = 0;
							List<FastestTimePackEntry> DownloadedList = new List<FastestTimePackEntry>();

							//Every entry holds at least 11 ints and 3 length fields
							bool bValidPack = NumEntries >= 0 && NumEntries <= (pBytes.Length - 4) / 56;
							try
							{
								// With the bound from bValidPack, a 1004-byte file allows at most
								// (1004 - 4) / 56 = 17 entries; a larger count marks the pack bad
								// before any entry is read.
								for (int i = 0; bValidPack && i < NumEntries; ++i)
								{
									FastestTimePackEntry pEntry = new FastestTimePackEntry();

									//Read in same order as they are written in the server
									//First 32 bit ints
									TempInt = pBinaryReader.ReadInt32();
									// The 11 fixed ints are read in this exact order, each 4
									// bytes; reordering any read would shift every following
									// field.
									pEntry.m_DateTime = (uint)TempInt;
									TempInt = pBinaryReader.ReadInt32();
									pEntry.m_CostumeAccessories = TempInt;
									TempInt = pBinaryReader.ReadInt32();
									pEntry.m_CostumeClothing = TempInt;
									TempInt = pBinaryReader.ReadInt32();
									pEntry.m_CostumeCostume = TempInt;
									TempInt = pBinaryReader.ReadInt32();
									pEntry.m_CostumeHats = TempInt;
									TempInt = pBinaryReader.ReadInt32();
									pEntry.m_CostumeMasks = TempInt;
									TempInt = pBinaryReader.ReadInt32();
									pEntry.m_FriendType = TempInt;
									TempInt = pBinaryReader.ReadInt32();
									// Any non-zero value counts as true.
									pEntry.m_HasReplayData = (TempInt != 0);
									pEntry.m_WorldRanking = pBinaryReader.ReadInt32();
									pEntry.m_ID = pBinaryReader.ReadInt32();
									// Stored on the wire as whole milliseconds: 65432 becomes
									// 65.432 seconds.
									pEntry.m_FastestTime = pBinaryReader.ReadInt32() / 1000.0f;

									//Then 2 utf8 base64 strings
									TempInt = pBinaryReader.ReadInt32();
									// Each length is checked against the bytes left before
									// reading, so a bad length marks the pack bad instead of
									// returning a short array.
									if (!IsValidPackBlockLength(pStream, TempInt))
									{
										bValidPack = false;
										break;
									}
									byte[] pConvertedBytes = pBinaryReader.ReadBytes(TempInt);
									// The player ID bytes are decoded straight from UTF-8 with no
									// Base64 step.
									pEntry.m_PlayerId = Encoding.UTF8.GetString(pConvertedBytes);
						
									TempInt = pBinaryReader.ReadInt32();
									if (!IsValidPackBlockLength(pStream, TempInt))
									{
										bValidPack = false;
										break;
									}
									pConvertedBytes = pBinaryReader.ReadBytes(TempInt);
									try
									{
										// The display name is Base64 text; it is decoded to UTF-8
										// and cut to 32 characters.
										string Base64DisplayName = Encoding.UTF8.GetString(pConvertedBytes);
										byte[] DisplayNameBytes = Convert.FromBase64String(Base64DisplayName);
										pEntry.m_DisplayName = Encoding.UTF8.GetString(DisplayNameBytes);
										if (pEntry.m_DisplayName.Length > 32)
										{
											pEntry.m_DisplayName = pEntry.m_DisplayName.Substring(0, 32); //Just in case something has bypassed the server check
										}
									}
									catch
									{
										Debug.LogError("Error decoding UTF8 base64 server DN!");
										// A name that fails to decode does not spoil the pack; the
										// entry keeps "Unknown".
										pEntry.m_DisplayName = "Unknown";
									}

									//Then optional ghost data
									TempInt = pBinaryReader.ReadInt32();
									// A length of zero or less means the entry has no ghost and
									// m_GhostData stays unset.
									if (TempInt > 0)
									{
										if (!IsValidPackBlockLength(pStream, TempInt))
										{
											bValidPack = false;
											break;
										}
										byte[] pGhostData = pBinaryReader.ReadBytes(TempInt);
										pEntry.m_GhostData = new GhostData();
										// The name is set before the compressed data is applied.
										pEntry.m_GhostData.SetName(pEntry.m_DisplayName);
										pEntry.m_GhostData.SetFromCompressedData(pGhostData);
										// Friend type 2 switches off colour-from-name for this
										// ghost.
										if (pEntry.m_FriendType == 2)
										{
											pEntry.m_GhostData.SetCreateColourFromName(false);
										}
									}
									
									DownloadedList.Add(pEntry);
								}
							}
							catch (EndOfStreamException)
							{
								// Any read past the end discards the whole pack, including entries
								// already parsed.
								bValidPack = false;
							}

							// Closing here runs for valid and invalid packs alike, after the loop
							// has finished or stopped.
							pBinaryReader.Close();
							pStream.Close();

							// Subscribers get either the complete list or a failure, never a
							// partial list.
							if (bValidPack)
							{
								if (DownloadFastestTimeDataSuccessEvent != null)
								{
									DownloadFastestTimeDataSuccessEvent(DownloadedList);
								}
							}
							else if (DownloadFastestTimeDataFailEvent != null)
							{
								DownloadFastestTimeDataFailEvent("Bad pack file");
							}
						}
						else if (DownloadFastestTimeDataFailEvent != null)
						{
							DownloadFastestTimeDataFailEvent("Bad pack file");
						}

						// Cleared on every outcome of step 1, so a new download can start.
						m_DownloadFastestTimeDataWWW = null;
						m_bDownloadingFastestTimeData = false;
					}
					else
					{
						if (DownloadFastestTimeDataFailEvent != null)
						{
							DownloadFastestTimeDataFailEvent("Unknown error");
						}
						m_DownloadFastestTimeDataWWW = null;
						m_bDownloadingFastestTimeData = false;
					}

					break;
				}
			}
		}
	}

	public void ShowGCLeaderboards(int Area = -1, int Stage = -1)
	{
	}
	
	public void ShowGCAchievements()
	{
		// When signed in, the achievements screen opens at once.
		if (PlayGameServices.isSignedIn())
		{
			PlayGameServices.showAchievements();
		}
		else if (m_Mode == eMode.GCAuthenticationRetryTimeout && m_TimeOut > 0.5f)
		{
			// When not signed in but waiting to retry, the countdown is cut to 0.5 seconds so
			// Update tries sign-in again soon; nothing is shown this time.
			m_TimeOut = 0.5f;
		}
	}

	public bool ReadyForRequests()
	{
		// Reports only whether an ID exists; the current mode is not consulted.
		return m_bPlayerIDAvailable;
	}

	void UpdateAchievementUploads()
	{
		//Only upload achievements when possible
		//Otherwise store them in the save game, and resend
		m_AchievementUploadTimeOut -= Time.deltaTime;
		m_GCAchievementUploadTimeOut -= Time.deltaTime;
		// Clamped at zero so IsGCUploadBusy and AddGCAchievementUpload see no back-off once it
		// expires.
		if (m_GCAchievementUploadTimeOut <= 0.0f)
		{
			m_GCAchievementUploadTimeOut = 0.0f;
		}

		if (m_AchievementUploadTimeOut <= 0.0f)
		{
			m_AchievementUploadTimeOut = 0.0f;
			// From here on SaveManager is asked every frame; m_AchievementUploadTimeOut is never
			// raised again.
			SaveManager.instance.QueueAchievementUploads();
		}
	}

	void UpdateFastestTimeUploads()
	{
		//Only upload fastest times when possible
		//Otherwise store them in the save game, and resend
		m_FastestTimeUploadTimeOut -= Time.deltaTime;
		m_GCFastestTimeUploadTimeOut -= Time.deltaTime;
		// Back-off for Play Games score submissions, set to 120 by GPOnReportScoreFailed.
		if (m_GCFastestTimeUploadTimeOut <= 0.0f)
		{
			m_GCFastestTimeUploadTimeOut = 0.0f;
		}

		if (m_FastestTimeUploadTimeOut <= 0.0f)
		{
			m_FastestTimeUploadTimeOut = 0.0f;
			// Asked every frame while the timeout stays at zero; a failure below pushes the next
			// request 120 seconds away.
			SaveManager.instance.QueueFastestTimeUploads();
		}

		//Work through uploads in progress
		int NumUploads = m_FastestTimeUploads.Count;
		// Finished uploads are removed in place, so the index and the count both step back to keep
		// later items from being skipped.
		for (int i = 0; i < NumUploads; ++i)
		{
			FastestTimeUpload pUpload = m_FastestTimeUploads[i];
			if (pUpload.m_WWW.isDone)
			{
				//Check result came back
				bool bSuccess = true;
				
				if (String.IsNullOrEmpty (pUpload.m_WWW.error))
				{
					if (!String.IsNullOrEmpty (pUpload.m_WWW.text))
					{
						string[] pResults = pUpload.m_WWW.text.Split ('#');

						if (pResults.Length <= 0) // TRUE/420
						{
							bSuccess = false;
						}
						else
						{
							// Split always returns at least one element, so the outcome rests on
							// the first field being "TRUE".
							if (pResults[0] != "TRUE")
							{
								bSuccess = false;
							}
						}
					}
					else
					{
						bSuccess = false;
					}
				}
				else
				{
					bSuccess = false;
				}

				if (bSuccess)
				{
					Helpers.Log ("Fastest time uploaded");
					// Marks the ghost for this area and stage as uploaded in the save data.
					SaveManager.instance.SetGhostUploaded(pUpload.m_CurrentArea, pUpload.m_CurrentStage, true);
				}
				else
				{
					//If we see another failure in 2 minutes (or so), don't resend until then
					Helpers.Log ("Fastest time upload failed");
					SaveManager.instance.SetGhostUploaded(pUpload.m_CurrentArea, pUpload.m_CurrentStage, false);
					// Uploads already in the list are still polled; only new queuing waits.
					m_FastestTimeUploadTimeOut = 120.0f;
				}

				m_FastestTimeUploads.RemoveAt(i);
				i--;
				NumUploads--;
			}
		}
	}

	public WWW IncrementCairnCount(int Area)
	{
		//Set query string all in one go
		string SendURL = m_ServerURL + "cmd_icd.php?";
		// The caller owns the returned WWW and polls it; nothing here reads the reply.
		SendURL += "area=" + Area;
		
		//Send the actual request
		return new WWW(SendURL);
	}

	public WWW DownloadCairnCounts()
	{
		//Set query string all in one go
		string SendURL = m_ServerURL + "cmd_gcd.php";
		
		//Send the actual request
		return new WWW(SendURL);
	}

	public void DownloadFastestTimeData(int Area,
		                                int Stage,
		                                bool bIncludeGhostData = false,
		                                bool bFriends = true,
		                                bool bBestTime = true,
		                                bool bPeers = true)
	{
		if (m_bPlayerIDAvailable)
		{
			// A call while a download is running is dropped with no event raised.
			if (!m_bDownloadingFastestTimeData)
			{
				m_bDownloadingFastestTimeData = true;

                int GlobalMode = 0;
                if (bFriends)
                {
                    // Bits: friends 1, best time 2, peers 4. The defaults give 7; friends and
                    // peers only gives 5.
                    GlobalMode |= (1 << 0);
                }
                if (bBestTime)
                {
                    GlobalMode |= (1 << 1);
                }
                if (bPeers)
                {
                    GlobalMode |= (1 << 2);
                }

                //Set query string all in one go
				string SendURL = m_ServerURL + "cmd_ggd.php?";
				// The ID is Base64-encoded, then URL-escaped because Base64 can contain '+', '/'
				// and '='.
				SendURL += "ne=" + WWW.EscapeURL(ToBase64(m_Player.m_PlayerId));
				SendURL += "&stage=" + Helpers.GetGlobalStageIndex(Area, Stage);
                SendURL += "&ov=2";
                SendURL += "&gtm=" + GlobalMode;

				m_DownloadingFastestTimeMode = 0;
				// The same global index goes into the query and later into the pack file name.
				m_DownloadingFastestTimeStage = Helpers.GetGlobalStageIndex(Area, Stage);
				m_DownloadFastestTimeDataWWW = new WWW(SendURL);
			}
		}
		else
		{
			if (DownloadFastestTimeDataFailEvent != null)
			{
				DownloadFastestTimeDataFailEvent("Not registered");
			}
		}
	}

	public void AddFastestTimeUpload(int Area, int Stage, float Time, byte[] Ghost)
	{
		// Without an ID the upload is dropped; SaveManager's queue gets no failure report for it.
		if (m_bPlayerIDAvailable)
		{
			FastestTimeUpload pUpload = new FastestTimeUpload();
			pUpload.m_CurrentArea = Area;
			pUpload.m_CurrentStage = Stage;
			pUpload.m_FastestTime = Time;

			//Set query string all in one go
			string SendURL = m_ServerURL + "cmd_rbt.php?";
			SendURL += "ne=" + WWW.EscapeURL(ToBase64 (m_Player.m_PlayerId));
			SendURL += "&stage=" + Helpers.GetGlobalStageIndex(Area, Stage);
			// The time goes as a decimal in seconds; the server gets milliseconds only through
			// Play Games.
			SendURL += "&besttime=" + Time;
			
			//Set binary stream to upload
			byte[] bytes = Ghost;
			// Ghost must be non-null, since its length is read here.
			SendURL += "&filesize=" + bytes.Length;
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers["Content-Type"] = "application/binary";

			// Supplying bytes makes WWW send a POST with the ghost as its body; the result is
			// checked in UpdateFastestTimeUploads.
			pUpload.m_WWW = new WWW(SendURL, bytes, headers);
			m_FastestTimeUploads.Add(pUpload);
		}
	}

	public bool IsGCUploadBusy()
	{
		//Only sending one time at a time as its a bit slow - have to wait for
		if (m_GCFastestTimeUploadTimeOut > 0.0f)
		{
			// These are the three checks AddGCFastestTimeUpload makes, so false here means a
			// submission can start if the stage has a leaderboard.
			return true;
		}
		if (!m_bPlayerIDAvailable)
		{
			return true;
		}
		if (m_bGCFastestTimeUploadInProgress)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Returns true only when a submission was started; false means the caller should try again
	/// later or that the stage has no board.
	/// </summary>
	public bool AddGCFastestTimeUpload(int Area, int Stage, float Time)
	{
		if (!m_bPlayerIDAvailable)
		{
			return false;
		}
		if (m_bGCFastestTimeUploadInProgress)
		{
			return false;
		}
		if (m_GCFastestTimeUploadTimeOut > 0.0f)
		{
			return false;
		}

        //Find ID for this stage - format for droplist StageArea_StageNo
        //eg stage 0,0 = L0_0 - African Intro Stage (note these are sorted alphabetically by GP so are in stage order) -- LDR0_0 for android
        string IDString = string.Format("LDR{0}_{1}", Area, Stage);

		// An area or stage with no board, such as stage 6, returns false without changing any
		// state.
		if (m_AndroidStageScoreboardIDList.ContainsKey(IDString))
		{
			//Store the area and stage so the callback method knows them
			m_GCFastestTimeUploadArea = Area;
			m_GCFastestTimeUploadStage = Stage;

			string ScoreBoardID = m_AndroidStageScoreboardIDList[IDString];
            Helpers.Log("Uploading GP time for " + ScoreBoardID);

            // Seconds become whole milliseconds, truncated: 65.4321 is sent as 65432.
            PlayGameServices.submitScore(ScoreBoardID, (long)(Time * 1000.0f));
            // Cleared by GPOnReportScoreFinished or GPOnReportScoreFailed.
            m_bGCFastestTimeUploadInProgress = true;
			
			return true;
		}
		
		return false;
	}

	public bool AddGCAchievementUpload(int ID)
	{
		// Like the score path, only one achievement submission runs at a time, and a failure
		// blocks new ones for 120 seconds.
		if (!m_bPlayerIDAvailable)
		{
			return false;
		}
		if (m_bGCAchievementUploadInProgress)
		{
			return false;
		}
		if (m_GCAchievementUploadTimeOut > 0.0f)
		{
			return false;
		}

        if (m_AndroidAchievementIDList.ContainsKey(ID))
        {
            //Store the ID so the callback method knows it
            m_GCAchievementUploadID = ID;

            Helpers.Log("Uploading GP achievement for ID: " + ID);

            string AchievementID = m_AndroidAchievementIDList[ID];

            //Use special PlayGameServices.incrementAchievement if more than 1 at a time for saving effort
            PlayGameServices.unlockAchievement(AchievementID, true);
            // Cleared by the achievement success or failure callback, which also report
            // m_GCAchievementUploadID to SaveManager.
            m_bGCAchievementUploadInProgress = true;

            return true;
        }

        return false;
	}

	void StartGCAuthentication()
	{
		// Signed in already goes straight to loading scores; otherwise a login attempt is decided
		// by the persisted failure count.
		if (!PlayGameServices.isSignedIn())
		{
			Helpers.Log("StartGPAuthentication: Log-In");

			//Test not connecting after 3 times
			int NumFailures = PlayerPrefs.GetInt("GPNumLoginFailures", 0);
			bool bTryLogin = true;
			
			// After more than 3 failures, attempts happen only at counts 6, 11, 20, 40 and 100;
			// count 5 waits another hour, count 6 tries.
			if (NumFailures > 3)
			{
				//Test if this bug is reset by a newly released patch
				//IF NOT - final method, allow only 1 connect attempt per level restart
				bTryLogin = false;
				if (NumFailures == 6)
				{
					bTryLogin = true;
				}
				if (NumFailures == 11)
				{
					bTryLogin = true;
				}
				if (NumFailures == 20)
				{
					bTryLogin = true;
				}
				if (NumFailures == 40)
				{
					bTryLogin = true;
				}
				if (NumFailures == 100)
				{
					bTryLogin = true;
				}
			}

			//Only try to connect when debug logging is on
			if (!SaveManager.instance.GetDebugLogging())
			{
				// With debug logging off, no attempt is made and the counter is set to -1, which
				// the increment below brings to 0.
				bTryLogin = false;
				PlayerPrefs.SetInt("GPNumLoginFailures", -1); //Reset
			}

			if (bTryLogin)
			{
				// A recorded past success means a silent attempt is enough.
				if (PlayerPrefs.GetInt("GPLoginSuccess", 0) == 1)
				{
					PlayGameServices.attemptSilentAuthentication();
				}
				else
				{
					if (m_GPFirstAuthentication)
					{
						PlayGameServices.authenticate();
					}
					else
					{
						PlayGameServices.attemptSilentAuthentication();
					}
					
					m_GPFirstAuthentication = false;
				}
				
				// The authentication callbacks move on from here; they ignore events arriving in
				// any other mode.
				m_Mode = eMode.GCAuthenticationInProgress;
			}
			else
			{
				m_Mode = eMode.GCAuthenticationRetryTimeout;
				// This hour can be cut to 3 seconds by losing focus or to 0.5 seconds by
				// ShowGCAchievements.
				m_TimeOut = 60.0f * 60.0f; //1 hour
				
				//Up failure score (might have changed with debug)
				int NumInternalFailures = PlayerPrefs.GetInt("GPNumLoginFailures", 0);
				++NumInternalFailures;
				// The count is read again here because it may have just been reset to -1.
				PlayerPrefs.SetInt("GPNumLoginFailures", NumInternalFailures);
			}
		}
		else
		{
			Helpers.Log("StartGPAuthentication: Already logged in");
			// Loading scores collects friends; GPOnLoadScoresFinished then moves to
			// GCAuthenticationComplete, the same route taken after a fresh sign-in.
			PlayGameServices.loadScoresForLeaderboard("YOUR_LEADERBOARD_ID_0_0", GPGLeaderboardTimeScope.ALL_TIME, true, false);
			m_Mode = eMode.GCAuthenticationInProgress;
		}
	}

	void StartPlayerRegistration()
	{
		Helpers.Log ("ServerManager: StartPlayerRegistration");
		//Set query string all in one go
		string SendURL = m_ServerURL + "cmd_rp.php?";
		// Every identity field is Base64 of the UTF-8 text, built by ToBase64.
		SendURL += "ne=" + WWW.EscapeURL (ToBase64 (m_Player.m_PlayerId));
		SendURL += "&de=" + WWW.EscapeURL (ToBase64 (m_Player.m_DisplayName));
		SendURL += "&ss=" + ToBase64 (SaveManager.instance.GetStatsString ());
		SendURL += "&ci=" + ToBase64 (SaveManager.instance.GetCostumeString ());
		if (m_Friends.Count > 0)
		{
			// Friend IDs are joined with '!'; two friends A and B give "fs=" followed by Base64(A)
			// + "!" + Base64(B).
			SendURL += "&fs=";
			for (int i = 0; i < m_Friends.Count; ++i)
			{
				//Check if valid friends list
				ServerPlayer pFriend = m_Friends[i];
				if (String.IsNullOrEmpty(pFriend.m_PlayerId))
				{
					// Friends without an ID are left out of the list.
					continue;
				}

				SendURL += WWW.EscapeURL(ToBase64(pFriend.m_PlayerId));
				if (i != m_Friends.Count - 1)
				{
					SendURL += "!";
				}
			}
		}

		//Send the actual request
		m_CurWWW = new	WWW(SendURL);
		// Update polls m_CurWWW from this mode on.
		m_Mode = eMode.PlayerRegistrationInProgress;
	}

	//Convert passed string to base64
	string ToBase64(string InputText)
	{
		// Encodes UTF-8 bytes as Base64; "ab" becomes "YWI=". A null string throws, so callers
		// depend on the ID and name being set.
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(InputText));
	}

	//A block length read from a pack file must fit in the bytes that remain
	static bool IsValidPackBlockLength(Stream pStream, int Length)
	{
		// With a 100-byte stream at position 60, lengths 0 to 40 pass; -1 or 41 fail.
		return Length >= 0 && Length <= pStream.Length - pStream.Position;
	}

	////////////////////////////////////////////////////////////////
	//
	// CALLBACKS

	//failed: (String error)
	void GPOnPlayerFailedToAuthenticate(string Error)
	{
		//Android or IPhone GP
		Helpers.Log("playerFailedToAuthenticate: " + Error);
		
		//If google stuff in the background (no callback method support by unity)
		if (m_Mode != eMode.GCAuthenticationInProgress)
		{
			// Failures outside a sign-in this class started do not change its state.
			Helpers.Log ("playerFailedToAuthenticate - halting here as not part of game code");
			return;
		}
		
		//If error say later
		//android.content.res.Resources$NotFoundException
		//we occasionally are launched before GP has initialised, also some clients may not be compatible at all
		m_Mode = eMode.GCAuthenticationRetryTimeout;
		// Sign-in is retried after 10 minutes by the GCAuthenticationRetryTimeout case.
		m_TimeOut = 10.0f * 60.0f; //10 mins
		
		int NumFailures = PlayerPrefs.GetInt("GPNumLoginFailures", 0);
		++NumFailures;
		// This count decides in StartGCAuthentication whether later attempts are made.
		PlayerPrefs.SetInt("GPNumLoginFailures", NumFailures);
	}

	//succeeded: (String userId)
	void GPOnPlayerAuthenticated(string UserID)
	{
		//Android or IPhone GP
		Helpers.Log("playerAuthenticated");
		
		//If google stuff in the background (no callback method support by unity)
		if (m_Mode != eMode.GCAuthenticationInProgress)
		{
			Helpers.Log ("playerAuthenticated - halting here as not part of game code");
			return;
		}
		
		// Recording success makes later attempts silent; resetting the count re-enables attempts
		// on every retry.
		PlayerPrefs.SetInt("GPLoginSuccess", 1);
		PlayerPrefs.SetInt("GPNumLoginFailures", 0);

		//Hopefully user is authenticated now load stuff (might not be if not authenticated) - load stuff if its not auto authorise
		PlayGameServices.loadScoresForLeaderboard("YOUR_LEADERBOARD_ID_0_0", GPGLeaderboardTimeScope.ALL_TIME, true, false);
	}

	//String ID, List<GPGScore> scores
	void GPOnLoadScoresFinished(List<GPGScore> Scores)
	{
		// Scores comes from the library's callback and must not be null for this log line.
		Helpers.Log("GPOnLoadScoresFinished:" + Scores.Count);

		if (m_Mode != eMode.GCAuthenticationInProgress)
		{
			Helpers.Log ("GPOnLoadScoresFinished - halting here as not part of game code");
			return;
		}
		
		// Rebuilt from scratch on each load, so friends from an earlier load do not linger.
		m_Friends.Clear();
		
		m_Player.m_PlayerId = PlayGameServices.getLocalPlayerInfo().playerId;
		m_Player.m_DisplayName = PlayGameServices.getLocalPlayerInfo().name;
		
		// Every score owner except the local player is added as a friend.
		foreach (GPGScore Score in Scores)
		{
			//Found our player id
			if (Score.playerId == m_Player.m_PlayerId)
			{
				//Found our player id, not sure why, but thanks
				continue;
			}
			
			//Found a friend
			ServerPlayer pPlayer = new ServerPlayer();
			pPlayer.m_PlayerId = Score.playerId;
			pPlayer.m_DisplayName = Score.displayName;
			// After the loop the mode moves to GCAuthenticationComplete, so the next Update starts
			// registration with this list.
			m_Friends.Add(pPlayer);
		}
		
		//Restart registration (will first return to server for friends update)
		m_Mode = eMode.GCAuthenticationComplete;
	}
	
	//String ID, String Error
	void GPOnLoadScoresFailed(string ID, string Error)
	{
		Helpers.Log ("GPOnLoadScoresFailed: " + Error);

		if (m_Mode != eMode.GCAuthenticationInProgress)
		{
			Helpers.Log("GPOnLoadScoresFailed - halting here as not part of game code");
			return;
		}
		
		// The whole sign-in path, scores load included, is retried after 10 minutes.
		m_Mode = eMode.GCAuthenticationRetryTimeout;
		m_TimeOut = 10.0f * 60.0f; //10 mins
	}
	
	//String ID, String Error
	void GPOnReportAchievementFailed(string ID, string Error)
	{
		Helpers.Log ("reportAchievementFailed: " + ID + " " + Error);

		// Only acts on failures of a submission this class started.
		if (m_bGCAchievementUploadInProgress)
		{
			m_bGCAchievementUploadInProgress = false;
			// The save data records the failure, and new achievement submissions are blocked for
			// 120 seconds.
			SaveManager.instance.SetGCAchievementUploaded(m_GCAchievementUploadID, false);
		
			//If we see another failure in 2 minutes (or so), don't resend until then
			m_GCAchievementUploadTimeOut = 120.0f;
		}
	}
	
	//String ID, Boolean newlyUnlocked
	void GPOnReportAchievementFinished(string ID, bool NewlyUnlocked)
	{
		Helpers.Log ("reportAchievementFinished: " + ID);

		if (m_bGCAchievementUploadInProgress)
		{
			m_bGCAchievementUploadInProgress = false;
			// No back-off after success, so the next achievement can be submitted at once.
			SaveManager.instance.SetGCAchievementUploaded(m_GCAchievementUploadID, true);
		}
	}
	
	//String ID, String Error
	void GPOnReportScoreFailed(string ID, string Error)
	{
		Helpers.Log ("reportScoreFailed: " + ID + " " + Error);

		if (m_bGCFastestTimeUploadInProgress)
		{
			m_bGCFastestTimeUploadInProgress = false;
			// New score submissions are blocked for 120 seconds after this.
			SaveManager.instance.SetGCUploaded(m_GCFastestTimeUploadArea, m_GCFastestTimeUploadStage, false);
			
			//If we see another failure in 2 minutes (or so), don't resend until then
			m_GCFastestTimeUploadTimeOut = 120.0f;
		}
	}
	
	//String ID, Dictionary<String,Object> Dict
	void GPOnReportScoreFinished(string ID, Dictionary<string,object> Dict)
	{
		Helpers.Log("reportScoreFinished: " + ID);

		if (m_bGCFastestTimeUploadInProgress)
		{
			m_bGCFastestTimeUploadInProgress = false;
			// A stage of -1 marks the aggregate submission, whose success only clears the flag.
			if (m_GCFastestTimeUploadStage >= 0)
			{
				SaveManager.instance.SetGCUploaded(m_GCFastestTimeUploadArea, m_GCFastestTimeUploadStage, true);
				//Upload ALL score
				float Aggregate = SaveManager.instance.GetAreaFastestTime(m_GCFastestTimeUploadArea);
				if (Aggregate > 0)
				{
					string AllScoreIDString = string.Format("LDR{0}_ALL", m_GCFastestTimeUploadArea);
					if (m_AndroidStageScoreboardIDList.ContainsKey(AllScoreIDString))
					{
                        // The aggregate's own success callback then stops here instead of
                        // submitting again.
                        m_GCFastestTimeUploadStage = -1; //So does not loop endlessly

						string ScoreBoardID = m_AndroidStageScoreboardIDList[AllScoreIDString];
                        Helpers.Log("Uploading GP aggregate time for " + ScoreBoardID);
					    PlayGameServices.submitScore(ScoreBoardID, (long)(Aggregate * 1000.0f));
                        // The flag stays set until the aggregate submission reports back.
                        m_bGCFastestTimeUploadInProgress = true;
					}
				}
			}
		}
	}

	////////////////////////////////////////////////////////////////
	//
	// DATA

	enum eMode
	{
		/// <summary>
		/// The normal order is Startup, GCAuthenticationInProgress, GCAuthenticationComplete,
		/// PlayerRegistrationInProgress, ReadyForRequests; each retry mode loops back to its own
		/// step.
		/// </summary>
		Startup,
		GCAuthenticationInProgress,
		GCAuthenticationRetryTimeout,
		GCAuthenticationComplete,

		PlayerRegistrationInProgress,
		PlayerRegistrationRetryTimeout,

		/// <summary>
		/// Final state, reached only after a successful registration.
		/// </summary>
		ReadyForRequests,

	}
}
