/*
 * Drives the stats screen: SetPanelActive(true) shows the panel, fills the scroll list from
 * SaveManager values and starts sliding the top and bottom button groups in, while
 * SetPanelActive(false) starts sliding them out. Update passes the frame time to
 * UpdateTransitions, which advances one shared timer. When the slide-out ends, UpdateTransitions
 * clears the list, dismisses the panel and runs the stored callback; the back button uses this to
 * return to the options panel. The class also has CPU and GPU timing benchmarks that return
 * elapsed seconds multiplied by 10000.
 */
using UnityEngine;

public class StatsManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so other scripts reach the stats screen that woke most recently.
	/// </summary>
	public static StatsManager instance;
	
	public GameObject m_pfbBenchmarkItem;
	
	/// <summary>
	/// Transition progress from 0 to 1. Both directions count it upward at 1.7 per second, so a
	/// slide lasts about 0.59 seconds.
	/// </summary>
	private float m_TransitionTimer;
	private bool m_bInTransition;
	private int m_TransitionDir;	// -1 or 1
	/// <summary>
	/// Run once when a slide-out finishes; only SetPanelActive(false) sets it.
	/// </summary>
	private OnTransitionComplete m_TransitionCallbackFunc;

	public GameObject m_MainPanelObject;
	public UIPanelManager m_PanelManager;
	public UIScrollList m_ScrollListStats;
	public GameObject m_pfbStatsListItem;
	public GameObject m_DefaultButton;
	public GameObject m_grpButtonsTop;
	public GameObject m_grpButtonsBottom;

	public delegate void OnTransitionComplete ();

	void Awake ()
	{
		instance = this;
	}

	void OnEnable()
	{
	}
	
	void OnDisable()
	{
	}
	
	
	
	public void Reset()
	{
	}
	
	/// <summary>
	/// Showing the panel activates it and rebuilds the list before the slide-in starts. The
	/// immediate UpdateTransitions(0) call puts the button groups at their start positions before
	/// the first frame is drawn. Hiding only starts the slide-out; UpdateTransitions dismisses the
	/// panel later.
	/// </summary>
	public void SetPanelActive( bool bActive, OnTransitionComplete CallbackFunc = null )
	{
		if ( bActive )
		{
			m_MainPanelObject.SetActive(true);
			m_PanelManager.BringIn( "Stats" );
			UpdateScrollList();
			UIManager.instance.SetPadFocus( m_DefaultButton.GetComponent(typeof(IUIObject)) as IUIObject, -1 );

			m_bInTransition = true;
			m_TransitionTimer = 0.0f;
			m_TransitionDir = 1;
			UpdateTransitions(0.0f);
		}
		else
		{
			m_bInTransition = true;
			m_TransitionTimer = 0.0f;
			m_TransitionDir = -1;

			m_TransitionCallbackFunc = CallbackFunc;
		}
	}

	/// <summary>
	/// Returns the n-th prime by trial division up to the square root of each candidate. For n = 3,
	/// 2 and 3 are counted, 4 is skipped and 5 brings count to 3; a then becomes 6 and 5 is
	/// returned. For n of 0 or less the loop never runs and 1 is returned.
	/// </summary>
	public long FindPrimeNumber( int n )
	{
		int count = 0;
		long a = 2;
		while( count < n )
		{
			long b = 2;
			int prime = 1;	// to check if found a prime
			while( b * b <= a )
			{
				if( a % b == 0 )
				{
					prime = 0;
					break;
				}                   
				b++;
			}
			if( prime > 0 )
				count++;
			a++;
		}
		return ( a - 1 );
	}
	
	/// <summary>
	/// Times a search for the 5000th prime on the real-time clock; scaling by 10000 turns 0.05
	/// seconds into 500.
	/// </summary>
	private int GetCPUBenchmark()
	{
		float BenchmarkStartTime = Time.realtimeSinceStartup;
		FindPrimeNumber(5000);
		float BenchmarkTime = ( Time.realtimeSinceStartup - BenchmarkStartTime ) * 10000.0f;
		return (int)BenchmarkTime;
	}
	
		
	
	
	/// <summary>
	/// Times 200 offscreen renders of the benchmark prefab into a 256x256 texture, on the same
	/// seconds-times-10000 scale as the CPU benchmark.
	/// </summary>
	private int GetGPUBenchmark()
	{
		// Create our own camera
		GameObject BenchmarkCameraObject = new GameObject();
		BenchmarkCameraObject.AddComponent(typeof(Camera));
		Camera BenchmarkCamera = BenchmarkCameraObject.camera;
		
		BenchmarkCamera.orthographicSize = 512.0f;
		// The camera sits at z 5000 and the test object is placed at 5010, in front of it along
		// the new object's default forward axis.
		BenchmarkCamera.transform.position = new Vector3( 0.0f, 0.0f, 5000.0f );
		BenchmarkCamera.orthographic = true;
		BenchmarkCamera.backgroundColor = new Color( 0.0f, 0.0f, 0.0f, 0.0f );
		BenchmarkCamera.nearClipPlane = -10.0f;
		BenchmarkCamera.clearFlags = CameraClearFlags.SolidColor;
		
		// Instantiate our test object
		GameObject xform = Instantiate( m_pfbBenchmarkItem, new Vector3( 0.0f, 0.0f, 5010.0f ), Quaternion.Euler(new Vector3( 0.0f, 0.0f, 0.0f ) ) ) as GameObject; 

		// Create our benchmark texture
		RenderTexture BenchmarkTexture = new RenderTexture( 256, 256, 24, RenderTextureFormat.ARGB32 );
		BenchmarkTexture.Create();
		RenderTexture.active = BenchmarkTexture;
		// The single render before the clock starts is kept out of the timing.
		BenchmarkCamera.targetTexture = BenchmarkTexture;

		// Warm up the renderer (some platforms might need this)
		BenchmarkCamera.Render();

		// Start the benchmark
		float BenchmarkStartTime = Time.realtimeSinceStartup;

		for( int j = 0; j < 200; j++ )
		{
			// Render our scene to our offscreen texture
			BenchmarkCamera.Render();
		}
		float BenchmarkTime = ( Time.realtimeSinceStartup - BenchmarkStartTime ) * 10000.0f;

		// Clean up
		RenderTexture.active = null;
		// The texture, the test object and the camera are all torn down, so repeated runs don't
		// pile up objects.
		BenchmarkTexture.DiscardContents( true, true );
		BenchmarkTexture.Release();
		DestroyImmediate( BenchmarkTexture );
		xform.SetActive( false );
		Destroy(xform, 0 );
		Destroy(BenchmarkCameraObject );

		return (int)BenchmarkTime;
	}
		
	
	private void UpdateScrollList()
	{
		m_ScrollListStats.ClearList(true);	
		
		string HoursString = TextManager.GetText("FE_STATS_HOURS_MINS");
		// Playing time is split into whole hours and leftover minutes: 3725 gives 1 hour and (62 %
		// 60) = 2 minutes, which replace the placeholders in the localised template.
		string TempString = HoursString.Replace( "(Hours)", ((int)SaveManager.instance.m_Stat_PlayingTime/3600).ToString() );
		TempString = TempString.Replace( "(Mins)", (((int)SaveManager.instance.m_Stat_PlayingTime/60)%60).ToString() );
		
		AddStat( TextManager.GetText("FE_STATS_PLAYING_TIME"), TempString );

		AddStat( TextManager.GetText("FE_STATS_STAGES_COMPLETED"), SaveManager.instance.GetNumStagesCompleted().ToString()+"/30" );
		AddStat( TextManager.GetText("FE_STATS_BADGES_EARNED"), SaveManager.instance.GetTotalBadges().ToString()+"/120" );
		
		string KMString = TextManager.GetText("FE_STATS_DISTANCE_KM");
		// The stored distance is divided by 10000 and shown with one decimal, so 123456 appears as
		// 12.3.
		string TempString2 = KMString.Replace( "(Distance)", ( SaveManager.instance.m_Stat_DistanceTravelled / 10000.0f ).ToString( "f1" ) );
		
		AddStat( TextManager.GetText("FE_STATS_DISTANCE_TRAVELLED"), TempString2 );
	
		AddStat( TextManager.GetText("FE_STATS_SKULLS_COLLECTED"), SaveManager.instance.GetNumSkullsCollected().ToString()+"/30" );
		AddStat( TextManager.GetText("FE_STATS_CHARMS_COLLECTED"), SaveManager.instance.GetTotalDayCharms().ToString()+"/30" );
		AddStat( TextManager.GetText("FE_STATS_COINS_COLLECTED"), SaveManager.instance.m_Stat_CoinsCollected.ToString() );
		
		// The death counts for each cause are added up into one total.
		int Total = SaveManager.instance.m_Stat_NumDeathsEnemy + 
					SaveManager.instance.m_Stat_NumDeathsWater +
					SaveManager.instance.m_Stat_NumDeathsSlime +
					SaveManager.instance.m_Stat_NumDeathsGas +
					SaveManager.instance.m_Stat_NumDeathsLava +
					SaveManager.instance.m_Stat_NumDeathsPoison +
					SaveManager.instance.m_Stat_NumDeathsCrushed;
		
		AddStat( TextManager.GetText("FE_STATS_DEATHS"), Total.ToString() );
	}
	
	private void AddStat( string Desc, string Value )
	{
		// The following code is necessary to ensure the list item transforms are all correct (takes a couple of cycles to initialise properly otherwise)
		UIListItemContainer container = ( m_ScrollListStats.CreateItem (m_pfbStatsListItem) ) as UIListItemContainer;
		// The item's previous active state is saved here so it can be restored after Setup runs on
		// a forced-active object.
		bool WasActive = container.transform.gameObject.activeInHierarchy;
		container.transform.gameObject.SetActive(true);
		
		StatListItem item = container.GetComponent( typeof( StatListItem) ) as StatListItem;
		item.Setup( Desc, Value );
		
		container.transform.gameObject.SetActive(WasActive);

	}
	
	void Start ()
	{
	}
	
	void Update ()
	{
		UpdateTransitions (Time.deltaTime);
	}
	
	/// <summary>
	/// Ignored during a transition, so a second press can't restart the slide-out or replace its
	/// callback.
	/// </summary>
	void OnBackButtonPressed()
	{
		if ( m_bInTransition == true )
			return;

		SoundFXManager.instance.PlaySound("GuiBackButton", 1.0f);

		SetPanelActive( false, OnBackButtonPressed_TransitionComplete );
	}
	
	void OnBackButtonPressed_TransitionComplete()
	{
		OptionsManager.instance.SetPanelActive(true);
	}

	/// <summary>
	/// In both directions the timer is clamped to 1 and the flag cleared on the frame it passes 1,
	/// so that frame still draws the final positions.
	/// </summary>
	void UpdateTransitions( float fDeltaTime )
	{
		if ( m_bInTransition == false )
			return;

		if ( m_TransitionDir > 0 )
		{	// IN
			m_TransitionTimer += fDeltaTime * 1.7f;

			if ( m_TransitionTimer > 1.0f )
			{
				m_bInTransition = false;
				m_TransitionTimer = 1.0f;
			}

			float fTimer = Mathf.Clamp( m_TransitionTimer, 0.0f, 1.0f );
			float fValue = Helpers.SpringFloat( fTimer, 0, 265.0f, 1.0f );
			// The top group sits at 265 minus the spring value and the bottom group at -80 plus
			// it, so both move toward 0 as the spring value grows toward its target.
			m_grpButtonsTop.transform.localPosition = new Vector3( 0f, 265 - fValue, 0f );

			float fTimer2 = Mathf.Clamp( m_TransitionTimer * 1.0f, 0.0f, 1.0f );
			float fValue2 = Helpers.SpringFloat( fTimer2, 0, 80.0f, 1.0f );
			m_grpButtonsBottom.transform.localPosition = new Vector3( 0f, -80 + fValue2, 0f );
		}
		else
		{	// OUT
			m_TransitionTimer += fDeltaTime * 1.7f;

			if ( m_TransitionTimer > 1.0f )
			{
				m_bInTransition = false;
				m_TransitionTimer = 1.0f;

				// done
				m_ScrollListStats.ClearList(true);
				// The finishing work runs before the final positions are written below; the
				// callback may open another panel, such as the options screen.
				m_PanelManager.Dismiss( UIPanelManager.MENU_DIRECTION.Forwards );

				if( m_TransitionCallbackFunc != null )
					m_TransitionCallbackFunc();
			}

			float fTimer = Mathf.Clamp( m_TransitionTimer * 1.0f, 0.0f, 1.0f );
			float fValue = Helpers.SpringFloat( fTimer, 0, 265.0f, 1.0f );
			// The slide-out mirrors the slide-in: the spring value offsets the top group upward
			// and the bottom group downward.
			m_grpButtonsTop.transform.localPosition = new Vector3( 0f, fValue, 0f );

			float fValue2 = Helpers.SpringFloat( fTimer, 0, 80.0f, 1.0f );
			m_grpButtonsBottom.transform.localPosition = new Vector3( 0f, -fValue2, 0f );
		}
	}	
	
	
}
