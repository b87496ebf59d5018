/*
 * Controls the startup scene. Start copies the inspector platform, store, SKU and vendor choices
 * into levelinfo.instance, keeps the screen awake and sets a 60 fps target. Update quits on
 * Escape, follows landscape orientation and runs a state machine. In it the starting state loads
 * the "Game" scene at once and moves to IS_END. The other states describe timed fade-in, hold and
 * fade-out steps through TransitionManager, where a click jumps to IS_END.
 */
using UnityEngine;

public class Intro : MonoBehaviour
{
	// Inspector variables
	public eGamePlatform m_GamePlatform = eGamePlatform.IOS;
    public eGameIAPSystem m_GameIAPSystem = eGameIAPSystem.APPLE;
	public eGameSKU m_GameSKU;
	public eGameVendor m_GameVendor;

    /// <summary>
    /// Both screens are hidden in Start and shown or hidden only by their own fade states.
    /// </summary>
    public GameObject m_EMScreen;
    public GameObject m_PublisherScreen;

    // Internal variables
    public enum eIntroState
    {
        IS_FADEIN_PUBLISHER,
        IS_WAIT_PUBLISHER,
        IS_FADEOUT_PUBLISHER,
        IS_FADEIN_EM,
        IS_WAIT_EM,
        IS_FADEOUT_EM,
        IS_FADEIN_TITLE,
        IS_WAIT_TITLE,
        IS_FADEOUT_TITLE,
        IS_END
    };

    eIntroState m_CurState = eIntroState.IS_FADEIN_PUBLISHER;
    /// <summary>
    /// Countdown in seconds for the current state, reduced by Time.deltaTime each frame.
    /// </summary>
    float m_StateTimer = 0.0f;


    // Called after every object is created and initialised (so safe to access them)
    void Start()
    {
        // Resets the machine so it starts in the load-game state regardless of the field
        // initialiser.
        m_CurState = eIntroState.IS_FADEIN_PUBLISHER;
        m_StateTimer = 0.0f;

        m_EMScreen.SetActive(false);
        m_PublisherScreen.SetActive(false);

        // Never sleep
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

		// initialise game levelinfo
		levelinfo.instance.GamePlatform = m_GamePlatform;
		levelinfo.instance.GameIAPSystem = m_GameIAPSystem;
		levelinfo.instance.GameSKU = m_GameSKU;
		levelinfo.instance.GameVendor = m_GameVendor;

        // Only a target; the actual frame rate can be lower.
        Application.targetFrameRate = 60;
    }
    
    // Update is called once per frame
    void Update()
    {
        // Enable escape key quit for Windows
        if( Input.GetKeyDown(KeyCode.Escape) )
            Application.Quit();

        // Keep the screen locked to one orientation (due to multiple orientation handling)
        DeviceOrientation CurrentOrientation = Input.deviceOrientation;
        // Only the two landscape readings change orientation; portrait, face-up or unknown
        // readings keep the current one.
        if( CurrentOrientation == DeviceOrientation.LandscapeRight )
            Screen.orientation = ScreenOrientation.LandscapeRight;
        else if( CurrentOrientation == DeviceOrientation.LandscapeLeft )
            Screen.orientation = ScreenOrientation.LandscapeLeft;

        switch(m_CurState)
        {
            case eIntroState.IS_FADEIN_PUBLISHER:
                // Load game now
                Application.LoadLevel("Game");
                m_CurState = eIntroState.IS_END;
                break;
            
            case eIntroState.IS_WAIT_PUBLISHER:
                // Countdown, and allow click to skip
                m_StateTimer -= Time.deltaTime;
                // When the hold time runs out, a 0.5 s fade-out starts, and 0.6 s is given so the
                // fade finishes before the screen is hidden.
                if( m_StateTimer < 0.0f )
                {
                    TransitionManager.instance.StartTransition(TransitionManager.eTransitionType.TT_FADEOUT,0.5f);
                    m_CurState = eIntroState.IS_FADEOUT_PUBLISHER;
                    m_StateTimer = 0.6f;
                }
                else if( m_StateTimer < (3.5f - 0.7f) )
                {
                    if( Input.GetMouseButtonDown(0) )
                    {
                        TransitionManager.instance.StartTransition(TransitionManager.eTransitionType.TT_FADEOUT,0.5f);
                        m_CurState = eIntroState.IS_END;
                        m_StateTimer = 0.6f;
                    }
                }
                break;
            
            case eIntroState.IS_FADEOUT_PUBLISHER:
                m_StateTimer -= Time.deltaTime;
                // Once the 0.6 s has passed, the fade-out has ended and the next screen can be
                // swapped in behind the black cover.
                if( m_StateTimer < 0.0f )
                {
                    // Transition completed
                    m_PublisherScreen.SetActive(false);

                    m_CurState = eIntroState.IS_FADEIN_EM;
                }
                else if (Input.GetMouseButtonDown(0))
                {
                    // A click here ends the sequence without hiding the publisher screen.
                    m_CurState = eIntroState.IS_END;
                    m_StateTimer = 0.6f;
                }
                break;
            
            // Runs for one frame only. It shows the screen, starts a 0.5 s fade-in and sets a 3.5
            // s hold.
            case eIntroState.IS_FADEIN_EM:
                m_EMScreen.SetActive(true);
                TransitionManager.instance.StartTransition(TransitionManager.eTransitionType.TT_FADEIN,0.5f);
                m_CurState = eIntroState.IS_WAIT_EM;
                m_StateTimer = 3.5f;
                break;
            
            case eIntroState.IS_WAIT_EM:
                // Countdown
                m_StateTimer -= Time.deltaTime;
                // Unlike the publisher hold, a click is accepted for the whole EM hold.
                if( m_StateTimer < 0.0f )
                {
                    TransitionManager.instance.StartTransition(TransitionManager.eTransitionType.TT_FADEOUT,0.5f);
                    m_CurState = eIntroState.IS_FADEOUT_EM;
                    m_StateTimer = 0.6f;
                }
                else if( Input.GetMouseButtonDown(0) )
                {
                    TransitionManager.instance.StartTransition(TransitionManager.eTransitionType.TT_FADEOUT,0.5f);
                    m_CurState = eIntroState.IS_END;
                    m_StateTimer = 0.6f;
                }
                break;
            
            case eIntroState.IS_FADEOUT_EM:
                m_StateTimer -= Time.deltaTime;
                if( m_StateTimer < 0.0f )
                {
                    // Transition completed
                    m_EMScreen.SetActive(false);
                    // Hides the EM screen only after the fade-out has covered it.
                    m_CurState = eIntroState.IS_END;
                    m_StateTimer = 0.0f;
                }
                else if( Input.GetMouseButtonDown(0) )
                {
                    m_CurState = eIntroState.IS_END;
                    m_StateTimer = 0.6f;
                }
                break;
            
            // Terminal state; nothing further happens in this scene.
            case eIntroState.IS_END:
                // Do nothing
                break;
        }
    }
}
