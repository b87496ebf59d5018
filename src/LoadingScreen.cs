/*
 * Runs the loading scene. It fades in, reads the target scene from PlayerPrefs
 * "GameInfo_LoadingScene" (default "Game") and, for Game, shows a random tip. Once no transition
 * is running it starts an async load with scene activation held back and fills the progress bar.
 * It then waits for a play press or a 6 s timeout, fades out and lets the scene activate. The
 * first load of each scene stores its measured time, which later runs use to drive the bar by
 * elapsed time instead of by load progress.
 */
using UnityEngine;

public class LoadingScreen : MonoBehaviour
{
    /// <summary>
    /// Becomes true on the first frame the async load is started, so the load is requested only
    /// once.
    /// </summary>
    bool bLoadingLevel;

    public UISlider ProgressSlider;
    public UIButton btnPlay;
    
    public GameObject parentMsgBox;
	
	public SpriteText msgBoxText;
	public SpriteText msgBoxTextBottom;
	
    public GameObject msgSpr1;
    public GameObject msgSpr2;

    AsyncOperation LevelSync;

    bool bLoadComplete;
    bool bSceneActivated;
    bool bPlayPressed;
    /// <summary>
    /// Seconds left before play is treated as pressed automatically.
    /// </summary>
    float PlayTimeout = 6.0f;
    float PlayPulse;

    /// <summary>
    /// Adds up only frames where load progress is at most 0.85, so it measures the loading phase
    /// and not the wait for play.
    /// </summary>
    float RecordedLoadingTime;
    bool bHasPreviousLoadingTime;
    float PreviousLoadingTime;

    // Use this for initialization
    void Start()
    {
        // Update does not start the load until this fade-in has finished.
        TransitionManager.instance.StartTransition(TransitionManager.eTransitionType.TT_FADEIN, 0.3f);

        ProgressSlider.Value = 0.0f;
        bLoadComplete = false;
        bSceneActivated = false;
        PlayTimeout = 6.0f;

        // Determine loading scene to next load
        string LoadingScene = "Game";
        if (PlayerPrefs.HasKey("GameInfo_LoadingScene"))
            LoadingScene = PlayerPrefs.GetString("GameInfo_LoadingScene");

        msgSpr1.active = false;
        msgSpr2.active = false;
        
        // Determine previously recorded loading time (to accurately bar scale)
        RecordedLoadingTime = 0.0f;
        bHasPreviousLoadingTime = false;
        PreviousLoadingTime = 0.0f;
        
        string LoadingTimeKey = "GameInfo_LoadTime_" + LoadingScene;
        if (PlayerPrefs.HasKey(LoadingTimeKey))
        {
            PreviousLoadingTime = PlayerPrefs.GetFloat(LoadingTimeKey);
            bHasPreviousLoadingTime = true;
        }

        if (LoadingScene == "Game")
        {
            parentMsgBox.active = true;
            bPlayPressed = false;

            // Random on-screen msg
            int MsgIndex = Random.Range(0, 11);
            while (MsgIndex == 6)
                MsgIndex = Random.Range(0, 11);

            SetMsgBoxText(MsgIndex);
        }
        else
        {
            // Scenes other than Game need no press, so loading goes straight through once ready.
            btnPlay.active = false;
            parentMsgBox.SetActive(false);
            bPlayPressed = true;
        }
    }

    void SetMsgBoxText(int MsgIndex)
    {
		string LocKey = "LOADING_MSG_" + MsgIndex;
		
		string FinalMsg = TextManager.GetText(LocKey);	
		// Break up message if too big
		int ScanID = FinalMsg.IndexOf("#");
		if( ScanID >= 0 )
		{
			// The top line is raised 18 units to make room for the bottom line; single-line text
			// sits at y 0.
			msgBoxText.transform.localPosition = new Vector3(-17f, 18f, -0.1f);
			msgBoxText.Text = FinalMsg.Substring(0,ScanID);
			
			msgBoxTextBottom.active = true;
			msgBoxTextBottom.Text = FinalMsg.Substring(ScanID+1,FinalMsg.Length-1-ScanID);
		}
		else
		{		
			msgBoxText.transform.localPosition = new Vector3(-17f, 0f, -0.1f);
			msgBoxText.Text = FinalMsg;
			
			msgBoxTextBottom.active = false;
		}
    	
        msgSpr1.active = false;
        msgSpr2.active = false;

        // Messages 2 and 4 each show their own extra sprite; both sprites were hidden first so
        // only one can be visible.
        if (MsgIndex == 2)
        {
            msgSpr1.active = true;
        }
        if (MsgIndex == 4)
        {
            msgSpr2.active = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        PlayPulse += Time.deltaTime * 6.5f;
        // Brightness swings between 0.71 and 0.99 at 6.5 radians per second.
        float PulseScale = 0.85f + Mathf.Sin(PlayPulse) * 0.14f;
        btnPlay.renderer.material.color = new Color(PulseScale, PulseScale, PulseScale, 1.0f);

        PlayTimeout -= Time.deltaTime;
        // After 6 s the load continues as if play had been pressed.
        if (PlayTimeout < 0.0f)
        {
            bPlayPressed = true;
        }

        if (bLoadComplete)
        {
            // Wait for transition to complete
            if (!TransitionManager.instance.IsInTransition() && !bSceneActivated)
            {
                string LoadingScene = "Game";
                if (PlayerPrefs.HasKey("GameInfo_LoadingScene"))
                    LoadingScene = PlayerPrefs.GetString("GameInfo_LoadingScene");

                // Store loading time
                string LoadingTimeKey = "GameInfo_LoadTime_" + LoadingScene;
                // Only the first measured time is stored, so later loads never replace it.
                if (!PlayerPrefs.HasKey(LoadingTimeKey))
                {
                    PlayerPrefs.SetFloat(LoadingTimeKey, RecordedLoadingTime);
                }

                bSceneActivated = true;
                // Releases the held-back activation so the loaded scene replaces this one.
                LevelSync.allowSceneActivation = true;
            }
        }
        else
        {
            // Nothing moves while any transition runs, including the opening fade-in.
            if (!TransitionManager.instance.IsInTransition())
            {
                if (bLoadingLevel)
                {
                    // Leading
                    if (LevelSync.progress <= 0.85f)
                    {
                        RecordedLoadingTime += Time.deltaTime;

                        if (bHasPreviousLoadingTime)
                        {
                            // With 4 s stored and 2 s elapsed: 0.5 * 0.875 + 0.065 = 0.5025,
                            // clamped to the range 0.065 to 0.94.
                            float TimeProgress = RecordedLoadingTime / PreviousLoadingTime;
                            float ScreenProgress = Mathf.Clamp(TimeProgress * (0.94f - 0.065f) + 0.065f, 0.065f, 0.94f);
                            ProgressSlider.Value = ScreenProgress;
                        }
                        else
                        {
                            // Rescale here
                            float RescaledProgress = LevelSync.progress * (1.0f / 0.85f);
                            float ScreenProgress = Mathf.Clamp(RescaledProgress * (0.94f - 0.065f) + 0.065f, 0.065f, 0.94f);
                            // Eases toward the target at a rate of 4 per second, so jumps in
                            // progress show as smooth movement.
                            ProgressSlider.Value = Mathf.Lerp(ProgressSlider.Value, ScreenProgress, 4.0f * Time.deltaTime);
                        }
                    }
                    else
                    {
                        // Trailing
                        if (bPlayPressed)
                        {
                            // Fades out and fills the bar; the next frames wait for the fade
                            // before activating.
                            TransitionManager.instance.StartTransition(TransitionManager.eTransitionType.TT_FADEOUT, 0.3f);
                            ProgressSlider.Value = 1.0f;
                            bLoadComplete = true;
                        }
                        else
                        {
                            // The play button appears only once loading is ready and play has not
                            // yet been pressed.
                            btnPlay.active = true;
                            ProgressSlider.Value = Mathf.Lerp(ProgressSlider.Value, 1.0f, 4.0f * Time.deltaTime);
                        }
                    }
                }
                else
                {
                    // Initialise
                    bLoadingLevel = true;

                    string LoadingScene = "Game";
                    if (PlayerPrefs.HasKey("GameInfo_LoadingScene"))
                        LoadingScene = PlayerPrefs.GetString("GameInfo_LoadingScene");

                    // If loading Game, load map here
                    if (LoadingScene == "Game")
                    {
                        if (PlayerPrefs.HasKey("GameInfo_TrackIndex"))
                        {
                            // Index 0 loads Track1 and any other stored index loads Track2.
                            if (PlayerPrefs.GetInt("GameInfo_TrackIndex") == 0)
                                LevelSync = Application.LoadLevelAsync("Track1");
                            else
                                LevelSync = Application.LoadLevelAsync("Track2");
                        }
                        else
                        {
                            // Default to track 1
                            LevelSync = Application.LoadLevelAsync("Track1");
                        }
                    }

                    if (LoadingScene == "MainMenu")
                    {
                        LevelSync = Application.LoadLevelAsync("MainMenu");
                    }

                    // Holding activation back keeps the new scene from replacing this one until
                    // Update allows it.
                    LevelSync.allowSceneActivation = false;
                }
            }
        }
    }

    /// <summary>
    /// Sets the flag that the ready phase of Update checks before fading out.
    /// </summary>
    void OnPlayEvent()
    {
        bPlayPressed = true;
    }
}
