/*
 * Drives the in-game HUD: the stage-name splash and its badges, the stage timer and its bar, the
 * oxygen bar and the distorted game map, the coin, skull and day-charm counters, the static
 * overlay, the death ripple, and the touch D-pad, including dragging its buttons to new places.
 * Awake publishes the component through the static instance property, sets the D-pad colours and
 * loads the D-pad positions from SaveManager. Unity's Update only advances the static fade and
 * slides the info and D-pad groups. Other code calls UpdateStageName, UpdateRippleFX,
 * UpdateButtonPresses and UpdateMoveDPad, and many of these step by fixed amounts such as 1/60 on
 * each call, so they expect one call per frame. The plain map, the distortable map and the ripple
 * map are swapped by SetOxygenLevel, SetRippleFX and UpdateRippleFX, which share m_sprGameMap.
 */
using UnityEngine;

public class CameraGUI : MonoBehaviour
{

	//=================================================================
	//Collectables display code
	//
	public SpriteText		m_txtCoins;
	public SpriteText		m_txtFPS;
	public SimpleSprite[]	m_DPadButtons;
	public GameObject				m_btnRestart;
	public SpriteText		m_txtStageName;
	public SimpleSprite		m_sprStageNameBG;
	public SimpleSprite		m_sprScrollTest;
	public PackedSprite[]	m_sprBadges;		//0 - Quest Completed	1 - All Coins
												//2 - Fastest Time		3 - Skull
												//4 - Daycharm
	public PackedSprite		m_sprCoins;			//Last Collected Coin Marker
	public PackedSprite		m_sprSkulls;
	public PackedSprite		m_sprDayCharms;
	public GameObject		m_grpDPAD;
	public GameObject		m_grpInfo;
	public GameObject		m_sprGameMap;
	public GameObject		m_sprGameMapDistortable;
	public SpriteSplitMesh	m_cmpGameMapDistortable;
	public UIProgressBar	m_sprOxygenBarFill;
	public UIButton			m_btnPause;
	public SimpleSprite		m_sprStatic;
	public SimpleSprite		m_sprStaticHappyFace;
	public SimpleSprite		m_sprStaticSadFace;
	public Material			m_matStatic;
	
	private bool		m_bStaticActive = false;
	private float		m_StaticAlpha = 0.0f;
	
	private bool		m_bRippleFXActive = false;
	private float		m_RippleFXAlpha = 0.0f;
	private Vector3		m_RippleFXCentre = Vector3.zero;
	private Camera		m_RippleFXCamera = null;
	public GameObject		m_sprGameMapRippleFX;
	public SpriteSplitMesh	m_cmpGameMapRippleFX;
	
	//Fade this in and out
	public float		m_SkullAlpha	 = 0.0f;
	public float		m_DayCharmAlpha	 = 0.0f;
	
	
	private	Color		m_OxygenBarColour = new Color();
	private	eStaticType m_StaticType	= eStaticType.Empty;
	
	private float	m_StageNameAlpha	= 0.0f;

	//Hide all the GUI if we're on the opening FMV
	private bool	m_bGUIVisible = true;
	private Vector3	m_InfoPos = new Vector3(0,0,0);
	private Vector3	m_DPadPos = new Vector3(0,0,0);

	/// <summary>
	/// Base coin marker position, x 192 and y -8. UpdateCoinShake rewrites only y, as -8 plus the
	/// current shake offset.
	/// </summary>
	private Vector3	m_CoinPos = new Vector3(16 * 12, -1 * 8,-1);

	//When you drag and drop a dpad button
	private bool	m_bDraggingDPadButton = false;
	/// <summary>
	/// Index of the button being dragged: 0 left, 1 right, 2 jump, or -1 when the last press was
	/// rejected.
	/// </summary>
	private int		m_DraggingDPadButtonIndex = 0;
	private Vector2 m_DraggingDPadButtonOffset = new Vector2(0,0);
	/// <summary>
	/// D-pad fade factor in [0,1]. UpdateButtonPresses multiplies it into the alpha of both button
	/// colours.
	/// </summary>
	private float	m_TransparentAlpha = 1.0f;

	/// <summary>
	/// Skull slot used when the day charm is hidden. When the day charm shows, the skull moves to
	/// slot 2, 36 units lower.
	/// </summary>
	private Vector3	m_CollectableSlot1Pos = new Vector3(1 * 16,-47,-1);
	private Vector3	m_CollectableSlot2Pos = new Vector3(1 * 16,-83,-1);

	//Posns for the oxygen bar on the left hand side
	private	Vector3		m_OxygenBarTopPos		 = new Vector3(-69, -1 * 25, -1);
	private	Vector3		m_OxygenBarBottomPos	 = new Vector3(-69, -2 * 29, -1);
	
	private static CameraGUI m_Instance = null;

	//Access to the camera gui instance
	public static CameraGUI instance { get { return m_Instance; } }

	//D-Pad button colours
	private Color m_UnhighlightColour;
	private Color m_HighlightColour;
	

	//======================================================================================
	//Scroll Test
	//
	private bool	m_bScrollTestActive = false;
	private float	m_ScrollTestX = 0;

	//======================================================================================
	//Coin Shake
	private float	m_CoinShakeIntensity = 0.0f;
	private float	m_CoinShakeRotation = 0.0f;
	private	int		m_LastNumCoinsCollected = 0;


	//On/Off for the restart and pause buttons
	public void SetRestartButtonActive(bool bActive)
	{
		m_btnRestart.SetActive(bActive);
	}
	public void SetPauseButtonActive(bool bActive)
	{
		m_btnPause.gameObject.SetActive(bActive);
	}

	//Enable or disable the stage name splash display
	public void SetStageNameActive(string Name, bool bActive, bool bShowBadges,
									bool bBadgeCompleted, bool bBadgeAllCoins, bool bBadgeFastestTime,
									bool bSkullAlreadyCollected, bool bDayCharmAlreadyCollected)
	{
		if (bActive)
		{
			// The start value is 1.5, so UpdateStageName stays fully opaque for 30 steps of 1/60
			// while the clamped alpha is still 1, then fades over 60 more steps.
			m_StageNameAlpha = 1.5f;
			m_txtStageName.Text = Name;
			m_txtStageName.gameObject.SetActive(true);
			m_sprStageNameBG.gameObject.SetActive(true);
		}
		else
		{
			m_StageNameAlpha = 0.0f;
			m_txtStageName.gameObject.SetActive(false);
			m_sprStageNameBG.gameObject.SetActive(false);
		}
		
		//The first 3 badges are the checkmarks.
		//The second two are the skull and day charm.
		Color HighlightColour = new Color(0.85f, 0.85f, 0.85f, 1.0f);
		Color UnhighlightColour = new Color(0.791f, 0.203f, 0.164f, 1.0f);  
		// m_sprBadges must hold at least NUM_PER_LEVEL_BADGES entries. Each index i takes its
		// colour from the matching flag, in the order given in the m_sprBadges comment.
		for (int i = 0; i < PersistentGameData.NUM_PER_LEVEL_BADGES; i++)
		{
			PackedSprite sprBadge = m_sprBadges[i];
			if (!bShowBadges)
			{
				sprBadge.gameObject.SetActive(false);
			}
			else
			{
				sprBadge.gameObject.SetActive(true);
				
				switch(i)
				{
					case 0:
						if (bBadgeCompleted)
						{
							sprBadge.Color = UnhighlightColour;
						}
						else
						{
							sprBadge.Color = HighlightColour;
						}
						break;
					case 1:
						if (bBadgeAllCoins)
						{
							sprBadge.Color = UnhighlightColour;
						}
						else
						{
							sprBadge.Color = HighlightColour;
						}
						break;
					case 2:
						if (bBadgeFastestTime)
						{
							sprBadge.Color = UnhighlightColour;
						}
						else
						{
							sprBadge.Color = HighlightColour;
						}
						break;
					case 3:
						if (bSkullAlreadyCollected)
						{
							sprBadge.Color = UnhighlightColour;
						}
						else
						{
							sprBadge.Color = HighlightColour;
						}
						break;
					case 4:
						if (bDayCharmAlreadyCollected)
						{
							sprBadge.Color = UnhighlightColour;
						}
						else
						{
							sprBadge.Color = HighlightColour;
						}
						break;
				}					
			}
		}
		
		// Resets the collectable fades and the coin count for a new stage. The first
		// SetCollectables call then shakes the coin only if it reports more than zero coins.
		m_SkullAlpha	 = 0.0f;
		m_DayCharmAlpha	 = 0.0f;
		m_LastNumCoinsCollected = 0;
	}


	//=================================================================================
	//Stage Timer Code
	//
	public SpriteText		m_txtTimerCurrent;
	public SpriteText		m_txtTimerTarget;
	public SpriteText		m_txtTimerFastest;

	public SimpleSprite		m_sprTimeLimitCur;		//The progress bar

	//The time limit (in seconds)
	public void SetTimerCurrent(float Time, float TargetTime)
	{
		// Shows whole seconds and the tenths digit, truncated rather than rounded: 12.37 becomes
		// "12.3".
		m_txtTimerCurrent.Text	= ((int)Time) + "." + (((int)(Time*10)) % 10);
		m_txtTimerTarget.Text	= ((int)TargetTime) + "." + (((int)(TargetTime*10)) % 10);
		
		// Fraction of the target time still left. For example, Time 15 with TargetTime 60 gives
		// 0.75, so the bar is 36 of 48 pixels wide.
		float time_percent = 1.0f - Time / TargetTime;
		time_percent = Mathf.Clamp(time_percent, 0.0f, 1.0f);
		m_sprTimeLimitCur.SetPixelDimensions((int)(time_percent * 48), 2);
		// Once the time runs out, the bar is hidden rather than drawn at zero width.
		if (time_percent <= 0.0f)
		{
			m_sprTimeLimitCur.gameObject.SetActive(false);
		}
		else
		{
			m_sprTimeLimitCur.gameObject.SetActive(true);
		}
	}
	
	//[0..1]
	public void SetOxygenLevel(bool bActive, float fLevel)
	{
		if (bActive)
		{
			float	fLevelClamped = fLevel;
			fLevelClamped = Mathf.Clamp(fLevelClamped, 0.0f, 1.0f);
			if (fLevelClamped > 0)
			{
				m_sprOxygenBarFill.Value = fLevelClamped;
				m_sprOxygenBarFill.gameObject.SetActive(true);
				m_sprOxygenBarFill.transform.localPosition = m_OxygenBarBottomPos;
			}
			else
			{
				m_sprOxygenBarFill.gameObject.SetActive(false);
			}
			
			// Below an oxygen level of 0.35 the map swaps to the distortable copy, with amplitude
			// (0.35 - level) * 17. A level of 0.1 gives 4.25 and an empty tank gives 5.95. The
			// unclamped fLevel is used here, so negative levels distort further.
			if (fLevel < 0.75f - 0.4f)
			{
				m_cmpGameMapDistortable.SetAmplitude((0.75f - 0.4f - fLevel)*17);
				m_sprGameMap.SetActive(false);
				m_sprGameMapDistortable.SetActive(true);
			}
			else
			{
				m_cmpGameMapDistortable.SetAmplitude(0);
				m_sprGameMap.SetActive(true);
				m_sprGameMapDistortable.SetActive(false);
			}
		}
		else
		{
			m_sprOxygenBarFill.gameObject.SetActive(false);	
			m_sprGameMap.SetActive(true);
			m_sprGameMapDistortable.SetActive(false);
		}
	}

	public void SetGUIVisible(bool bVisible)
	{
		m_bGUIVisible = bVisible;
	}
	
	private void UpdateCoinShake()
	{
		// Steps the Perlin sample point along x. The result times twice the intensity gives a
		// vertical offset within about plus or minus the intensity.
		m_CoinShakeRotation += 0.36070138f;
		float		fCoinYPos = m_CoinShakeIntensity * (Mathf.PerlinNoise(m_CoinShakeRotation / 2.9f, 0.0f) - 0.5f);
		fCoinYPos *= 2.0f;
		// Intensity drops by 1/6 per call, so one coin's 5 settles after 30 calls and the cap of 8
		// after 48. When it drops below zero, the offset snaps to zero so the marker rests exactly
		// at y -8.
		m_CoinShakeIntensity -= 0.16666667f;
		if (m_CoinShakeIntensity < 0.0f)
		{
			m_CoinShakeIntensity = 0.0f;	
			fCoinYPos = 0.0f;
		}
		m_CoinPos.y = (-1 * 8) + fCoinYPos;
		m_sprCoins.transform.localPosition = m_CoinPos;
	}
	
	//=================================================================================
	//Collectables Code
	//
	public void SetCollectables(int NumCoinsCollected, int TotalCoins, int NumSkullsCollected, bool bDayCharmCollected)
	{		
		//Have we collected a new coin?
		if (NumCoinsCollected != m_LastNumCoinsCollected)
		{
			// Only an increase shakes the coin. A decrease just records the new count. Coins
			// collected in quick succession add up, but the total is capped at 8.
			if (NumCoinsCollected > m_LastNumCoinsCollected)
			{
				m_CoinShakeIntensity += 5.0f;
				m_CoinShakeIntensity = Mathf.Clamp(m_CoinShakeIntensity, 0.0f, 8.0f);
			}
			m_LastNumCoinsCollected = NumCoinsCollected;
		}
		
		UpdateCoinShake();
		m_txtCoins.Text = NumCoinsCollected + "/" + TotalCoins;

		//Skulls and Day Charms fade in from transparent (not collected) to
		//fully opaque (collected) and fade out again when no longer held.
		if (NumSkullsCollected > 0)
		{
			// Fades in by 1/15 per call, taking 15 calls, but fades out by 0.005 per call, taking
			// 200 calls from full. The day charm below uses the same rates.
			m_SkullAlpha += 0.06666667f;
		}
		else
		{
			m_SkullAlpha -= 0.1f * 0.05f;
		}
		if (bDayCharmCollected)
		{
			m_DayCharmAlpha += 0.06666667f;
		}
		else
		{
			m_DayCharmAlpha -= 0.1f*0.05f;
		}
		m_SkullAlpha		= Mathf.Clamp(m_SkullAlpha,		0.0f, 1.0f);
		m_DayCharmAlpha	= Mathf.Clamp(m_DayCharmAlpha,	0.0f, 1.0f);
		
		//Display the skull in the section below
		//the coin count.
		if (m_SkullAlpha > 0.0f)
		{
			m_sprSkulls.gameObject.SetActive(true);
			m_sprSkulls.Color = new Color(1,1,1,m_SkullAlpha);
			// The skull moves to the lower slot whenever the day charm is even partly visible, so
			// the two never overlap.
			if (m_DayCharmAlpha > 0.0f)
			{
				m_sprSkulls.transform.localPosition = m_CollectableSlot2Pos;
			}
			else
			{
				m_sprSkulls.transform.localPosition = m_CollectableSlot1Pos;
			}
		}
		else
		{
			m_sprSkulls.gameObject.SetActive(false);
		}
		
		//Display the daycharm in the section below
		//the coin count.
		if (m_DayCharmAlpha > 0.0f)
		{
			m_sprDayCharms.gameObject.SetActive(true);
			m_sprDayCharms.Color = new Color(1,1,1,m_DayCharmAlpha);
		}
		else
		{
			m_sprDayCharms.gameObject.SetActive(false);
		}
	}

	//The fastest time ever done on this level
	public void SetTimerFastest(float Time)
	{
		m_txtTimerFastest.Text = ((int)Time) + "." + (((int)(Time*10)) % 10);
		// Values above 998 or at 0.01 and below are treated as no recorded time, and the text is
		// hidden.
		if (Time > 998 || Time <= 0.01f)
		{
			m_txtTimerFastest.gameObject.SetActive(false);
		}
		else
		{
			m_txtTimerFastest.gameObject.SetActive(true);
		}
	}
	
	//====================================================================================
	//XBox Static Code
	//
	public float		GetStaticAlpha()
	{
		return m_StaticAlpha;	
	}
	public void			SetStatic(bool bActive, eStaticType Type, bool bOverrideStartValue = false, float fStartValue = 0.0f)
	{
	    m_bStaticActive = bActive;
		// Passing Empty keeps the previous face, so callers can switch the static on or off
		// without changing it. The Empty case below therefore applies only before any face has
		// been set.
		if (Type != eStaticType.Empty)
		{
			m_StaticType = Type;
		}
		if(bOverrideStartValue)
		{
			m_StaticAlpha = fStartValue; 	
		}
		
		//Update the static type
		switch (m_StaticType)
		{
			case eStaticType.Empty:
				m_sprStaticHappyFace.gameObject.SetActive(false);
				m_sprStaticSadFace.gameObject.SetActive(false);
				break;
			case eStaticType.HappyFace:
				m_sprStaticHappyFace.gameObject.SetActive(true);
				m_sprStaticSadFace.gameObject.SetActive(false);
				break;
			case eStaticType.SadFace:
				m_sprStaticHappyFace.gameObject.SetActive(false);
				m_sprStaticSadFace.gameObject.SetActive(true);
				break;
		}
	}
	
	//Set up the ripple FX (when he dies)
	public void	SetRippleFX(bool bActive, float X, float Y, Camera FXCamera)
	{
		// Restores the plain map only when a running ripple is switched off. Switching on is left
		// to UpdateRippleFX, which swaps the maps on its next call.
		if (m_bRippleFXActive && !bActive)
		{
			m_sprGameMap.SetActive(true);
			m_sprGameMapRippleFX.SetActive(false);
		}
		m_bRippleFXActive = bActive;
		// Reset even when deactivating. UpdateRippleFX then returns early, so a running ripple's
		// map is swapped back here.
		m_RippleFXAlpha = 1;
		// A world-space point. UpdateRippleFX projects it through m_RippleFXCamera, so that camera
		// must be non-null whenever the ripple is active.
		m_RippleFXCentre = new Vector3(X,Y,1);
		m_RippleFXCamera = FXCamera;
		m_cmpGameMapRippleFX.SetTimer(0.0f);
	}

	//Update the static and slide the GUI groups in and out
	void Update ()
	{	
		UpdateStatic();
		
		// The FPS text is forced off every frame, whatever FPSUpdate writes into it.
		m_txtFPS.gameObject.SetActive(false);
		if (m_bGUIVisible)
		{
			// Showing snaps both groups straight back. Hiding slides the info group up at 140
			// units per second to 120, taking about 0.86 s, and the D-pad down at 690 per second
			// to -300, taking about 0.43 s.
			m_InfoPos.y = 0;
			m_DPadPos.y = 0;
		}
		else
		{
			m_InfoPos.y += Time.deltaTime * 140;
			m_DPadPos.y -= Time.deltaTime * 690;
			m_InfoPos.y = Mathf.Clamp(m_InfoPos.y, 0, 120);
			m_DPadPos.y = Mathf.Clamp(m_DPadPos.y, -300, 0);
		}
		m_grpInfo.transform.localPosition = m_InfoPos;
		m_grpDPAD.transform.localPosition = m_DPadPos;
	}
	
	//Update the stage name, 
	public void UpdateStageName(bool bActive)
	{
		if (m_StageNameAlpha > 0.0f)
		{
			// The countdown runs only while bActive is true, so passing false freezes the splash
			// at its current alpha.
			if (bActive)
			{
				m_StageNameAlpha -= (1.0f/60.0f);	 	
			}
			
			float	fAlpha = Mathf.Clamp(m_StageNameAlpha, 0.0f, 1.0f);
			Color	StageNameColour = new Color(1.0f, 1.0f, 1.0f, fAlpha);
			m_txtStageName.Color = StageNameColour;
			
			StageNameColour.a = 0.1f * fAlpha;
			m_sprStageNameBG.Color = StageNameColour;
			
			// Each badge keeps the RGB chosen in SetStageNameActive, and only its alpha follows
			// the fade.
			foreach (PackedSprite Badge in m_sprBadges)
			{
				StageNameColour = Badge.Color;
				StageNameColour.a = fAlpha;
				Badge.Color = StageNameColour;
			}
		}
	}
	
	//Update the XBOX static via color changes
	private void UpdateStatic()
	{
		if(m_bStaticActive)
		{
			// Two units per second, so a full fade in or out takes half a second. The clamp keeps
			// the value within [0,1].
			m_StaticAlpha += Time.deltaTime*2.0f;
		}
		else
		{
			m_StaticAlpha -= Time.deltaTime*2.0f;
		}
		m_StaticAlpha = Mathf.Clamp(m_StaticAlpha, 0.0f, 1.0f);
		
		if(m_StaticAlpha > 0.0f)
		{
			m_sprStatic.gameObject.SetActive(true);
			// A new random texture offset each frame makes the noise texture flicker.
			m_matStatic.SetTextureOffset("_MainTex", new Vector2(Random.Range(0.0f, 8.0f), Random.Range(0.0f, 8.0f)));
			Color SpriteColor = new Color(1.0f, 1.0f, 1.0f, m_StaticAlpha);
			m_sprStatic.SetColor(SpriteColor);
			SpriteColor.a *= 0.5f;
			// The faces draw at half the static's alpha and grow from a scale of 0.35 at alpha 0
			// to 0.7 at full strength.
			float fScale = 0.35f + 0.35f * m_StaticAlpha;
			Vector3 GFXScale = new Vector3(fScale, fScale, 1.0f);
			
			m_sprStaticHappyFace.SetColor(SpriteColor);
			m_sprStaticHappyFace.gameObject.transform.localScale = GFXScale;
			m_sprStaticSadFace.SetColor(SpriteColor);
			m_sprStaticSadFace.gameObject.transform.localScale = GFXScale;
		}
		else
		{
			m_sprStatic.gameObject.SetActive(false);
		}
	}
	
	//Update the ripple GFX.
	public void UpdateRippleFX()
	{
		if (m_bRippleFXActive)
		{
			// SetRippleFX starts the value at 1, so the ripple runs for 60 calls until it passes
			// 2.
			m_RippleFXAlpha += (1.0f/60.0f);
		}
		else
		{
			return;
	    }
			
		//Convert to screen space.
		float	fAlpha = Mathf.Clamp(m_RippleFXAlpha, 0.0f, 2.0f);
		// Turns the viewport point into HUD units centred on the screen. Subtracting 0.5 centres
		// it, then x is scaled by 614.4 and y by 384. For example, viewport (0.75, 0.5) becomes
		// (153.6, 0).
		Vector3 vecScreenPos = m_RippleFXCamera.WorldToViewportPoint(m_RippleFXCentre);
		vecScreenPos.x -= 0.5f;
		vecScreenPos.y -= 0.5f;
		vecScreenPos.x *= 614.4f;
		vecScreenPos.y *= 12*32;
		
		//Update ripple filter
		m_cmpGameMapRippleFX.SetAmplitude(Mathf.Sin(fAlpha * (3.14f/2.0f))*12);
		m_cmpGameMapRippleFX.SetCentre(vecScreenPos);
		m_sprGameMap.SetActive(false);
		m_sprGameMapRippleFX.SetActive(true);
		
		//Disable effect once it's run its course
		if (m_RippleFXAlpha > 2.0f)
		{
			m_RippleFXAlpha = 2.0f;
			m_bRippleFXActive = false;
			m_sprGameMap.SetActive(true);
			m_sprGameMapRippleFX.SetActive(false);
		}
	}
	
	//=================================================================================================
	//FPS hack
	//
	private	float	m_LastFPS = 60.0f;
	private float	m_LastTime = 0.0f;
	private	void	FPSUpdate()
	{
		//Calculate framerate
		if (m_LastTime <= 0.0f)
		{
			m_LastTime = Time.realtimeSinceStartup;
			return;
		}
		
		float deltaTime = Time.realtimeSinceStartup - m_LastTime;
		m_LastTime = Time.realtimeSinceStartup;
		
		// Readings are scaled up by 1%, clamped to 10–100, then moved 1% of the way toward the new
		// value per call. This heavily smooths the displayed figure.
		float fFPS = (1.0f / deltaTime) * 1.01f;
		
		//Clamp FPS readings
		if (fFPS > 100)
		{
			fFPS = 100;
		}
		if (fFPS < 10)
		{
			fFPS = 10;
		}
		m_LastFPS = Mathf.Lerp(m_LastFPS, fFPS, 0.01f);
		m_txtFPS.Text = "" + (int)m_LastFPS + " fps";
	}
		
	/// <summary>
	/// The ref flags are only ever set to true, never cleared. The caller must reset them each
	/// frame, and any flags it already set, such as from keys, also light the matching buttons
	/// below.
	/// </summary>
	public void UpdateButtonPresses(ref bool bLeftKeyDown, ref bool bRightKeyDown, ref bool bJumpKeyDown)
	{
		Vector2 MousePositionXY = playarea.instance.GetMouseXY(true);
		Vector2 MousePositionXY2 = playarea.instance.GetMouseXY2(true);
		
		//Check for touch collision
		float Distance = 0;
		if(playarea.instance.GetMouseDownStatus())
		{	
			// Each of the two touch points presses the nearest button, however far away it is.
			// Touches above y 90 are rejected.
			switch(GetClosestButtonIndex(MousePositionXY, ref Distance, 90.0f))
			{
				case 0:
					bLeftKeyDown = true;
					break;
				case 1:
					bRightKeyDown = true;
					break;
				case 2:
					bJumpKeyDown = true;
					break;
			}
		}
		if(playarea.instance.GetMouseDown2Status())
		{	
			switch(GetClosestButtonIndex(MousePositionXY2, ref Distance, 90.0f))
			{
				case 0:
					bLeftKeyDown = true;
					break;
				case 1:
					bRightKeyDown = true;
					break;
				case 2:
					bJumpKeyDown = true;
					break;
			}
		}
		
		//If a game pad's in use we fade the DPAD away
		if (playarea.instance.IsPadInUse() || SaveManager.instance.GetDPadVisible() == false)
		{
			// Fades by 2/60 per call, so the D-pad takes 30 calls to vanish or reappear. From this
			// call on, unpressed buttons use alpha 0.75 and pressed ones 1.0, both times the fade,
			// replacing Awake's 0.25 and 0.5.
			m_TransparentAlpha -= 2.0f / 60.0f;
		}
		else
		{
			m_TransparentAlpha += 2.0f / 60.0f;
		}
		m_TransparentAlpha = Mathf.Clamp(m_TransparentAlpha, 0.0f, 1.0f);
		
		m_UnhighlightColour.a = m_TransparentAlpha*0.75f;
		m_HighlightColour.a = m_TransparentAlpha*1.0f;
		
		//Update the visual for each joypad button
		if(!bLeftKeyDown)
		{
			m_DPadButtons[0].Color = m_UnhighlightColour;
		}	
		else
		{
			m_DPadButtons[0].Color = m_HighlightColour;
		}
		
		if(!bRightKeyDown)
		{
			m_DPadButtons[1].Color = m_UnhighlightColour;
		}	
		else
		{
			m_DPadButtons[1].Color = m_HighlightColour;
		}
		
		if(!bJumpKeyDown)
		{
			m_DPadButtons[2].Color = m_UnhighlightColour;
		}	
		else
		{
			m_DPadButtons[2].Color = m_HighlightColour;
		}
	}
	
	//Find out which button the mouse click is closest too
	//uses magnitude compares, (no sqrt needed).
	int GetClosestButtonIndex(Vector2 a_WorldPos, ref float fDistance, float MaxY)
	{
		// z is set to 2, the same plane UpdateMoveDPad places dragged buttons on.
		Vector3 WorldPos = new Vector3(a_WorldPos.x, a_WorldPos.y, 2);
		
		//Test for rejection first
		if (WorldPos.y > MaxY)
		{
			// A rejected touch returns -1 and leaves fDistance unchanged.
			return -1;
		}
		
		float LeftD		= (WorldPos - m_DPadButtons[0].gameObject.transform.position).sqrMagnitude;
		float RightD	= (WorldPos - m_DPadButtons[1].gameObject.transform.position).sqrMagnitude;
		float JumpD		= (WorldPos - m_DPadButtons[2].gameObject.transform.position).sqrMagnitude;
		
		// Compares squared distances. When Left and Right tie, the else branch runs, and any tie
		// with Jump returns Jump.
		if(LeftD < RightD)
		{
			if(LeftD < JumpD)
			{
				fDistance = LeftD; return 0;
			}
			else
			{
				fDistance = JumpD; return 2;
			}
		}
		else
		{
			if(RightD < JumpD)
			{
				fDistance = RightD; return 1;
			}
			else
			{
				fDistance = JumpD; return 2;
			}
		}
	}
	
	//Update the display
	public void UpdateMoveDPad()
	{
		if(!m_bDraggingDPadButton)
		{
			Vector2 MousePositionXY = playarea.instance.GetMouseXY(true);
			
			//Check for touch collision
			float Distance = 0;
			if(playarea.instance.GetMouseDownStatus())
			{	
				// Picking up a button uses a lower limit: the touch must be below y 25 and within
				// 50 units of a button, which is 2500 squared.
				m_DraggingDPadButtonIndex = GetClosestButtonIndex(MousePositionXY, ref Distance, 25.0f);
				if (m_DraggingDPadButtonIndex != -1 && Distance < 50*50)
				{
					m_bDraggingDPadButton = true;
					Vector3 BtnPos = m_DPadButtons[m_DraggingDPadButtonIndex].gameObject.transform.position;
					// The offset keeps the grab point fixed relative to the button, so the button
					// does not jump to the finger.
					m_DraggingDPadButtonOffset = new Vector2(BtnPos.x,BtnPos.y) - MousePositionXY;
				}
			}
			
			//Update the visual for each joypad button
			m_DPadButtons[0].Color = m_UnhighlightColour;
			m_DPadButtons[1].Color = m_UnhighlightColour;
			m_DPadButtons[2].Color = m_UnhighlightColour;
		}
		else
		{
			m_DPadButtons[m_DraggingDPadButtonIndex].Color = m_HighlightColour;
			
			//While a button's dragging update its position
			if(!playarea.instance.GetMouseDownStatus())
			{
				// The drag ends when the press is released. The button stays where it was last
				// placed.
				m_bDraggingDPadButton = false;
			}
			else
			{
				Vector2 MousePositionXY = playarea.instance.GetMouseXY(true);
				MousePositionXY += m_DraggingDPadButtonOffset;
				Vector3 WorldPos = new Vector3(MousePositionXY.x, MousePositionXY.y, 2);
				
				//Ensure it doesn't go too high up the screen
				if (WorldPos.y > 60)
				{
					WorldPos.y = 60;
				}
				if (WorldPos.y < -127)
				{
					WorldPos.y = -127;					
				}
				
				// Half the screen width in HUD units, with the height treated as 320. For example,
				// a 16:9 screen gives about ±284.4.
				float fScreenHalfWidth = Screen.width / (float)Screen.height * (16*10);	
				float fX = WorldPos.x;
				if (fX < -fScreenHalfWidth)
				{
					fX = -fScreenHalfWidth;
				}
				if (fX > fScreenHalfWidth)
				{
					fX = fScreenHalfWidth;
				}
				WorldPos.x = fX;
				
				//Pixel Align
				WorldPos.x = Mathf.Floor(WorldPos.x);
				WorldPos.y = Mathf.Floor(WorldPos.y);
				WorldPos.z = Mathf.Floor(WorldPos.z);
				
				//Apply changes
				m_DPadButtons[m_DraggingDPadButtonIndex].gameObject.transform.position = WorldPos;
			}
		}
	}
	
	void Awake()
	{
		m_Instance = this;
		
		//Setup button colours
		m_UnhighlightColour = new Color(1.0f, 1.0f, 1.0f, 0.25f);
		m_HighlightColour = new Color(1.0f, 1.0f, 1.0f, 0.5f);
		
		//Load in the dpad positions from the current save state
		LoadDPadPositions(false);
		
		//Set the scales
		float ScaleF = Helpers.GetDPADScale();
		m_DPadButtons[0].gameObject.transform.localScale = new Vector3(ScaleF,ScaleF,1);
		m_DPadButtons[1].gameObject.transform.localScale = new Vector3(ScaleF,ScaleF,1);
		m_DPadButtons[2].gameObject.transform.localScale = new Vector3(ScaleF,ScaleF,1);
	}
	
	/// <summary>
	/// bDefaults is passed straight to SaveManager, which decides between the saved and default
	/// layout. Index 0 is left, 1 right and 2 jump, as in UpdateButtonPresses.
	/// </summary>
	public	void	LoadDPadPositions(bool bDefaults)
	{
		m_DPadButtons[0].gameObject.transform.localPosition = SaveManager.instance.GetDPadButtonPos(0, bDefaults);
		m_DPadButtons[1].gameObject.transform.localPosition = SaveManager.instance.GetDPadButtonPos(1, bDefaults);
		m_DPadButtons[2].gameObject.transform.localPosition = SaveManager.instance.GetDPadButtonPos(2, bDefaults);	
	}	
	
	public	void	SaveDPadPositions()
	{
		SaveManager.instance.SetDPadButtonPos(m_DPadButtons[0].gameObject.transform.localPosition, 0);
		SaveManager.instance.SetDPadButtonPos(m_DPadButtons[1].gameObject.transform.localPosition, 1);
		SaveManager.instance.SetDPadButtonPos(m_DPadButtons[2].gameObject.transform.localPosition, 2);
		// Writes the three local positions first and then saves them together.
		SaveManager.instance.SaveData(false, SaveManager.eMergeFlags.BestMerge);
	}
}
