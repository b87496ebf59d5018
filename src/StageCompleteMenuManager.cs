/*
 * Runs the stage-complete screen. SetPanelActive(true) brings the panel in, SetPanelInfo and
 * SetBadgeInfo fill its text and schedule the badge animations, and Update then slides the panel
 * in, fades the backdrop and pops each badge, shaking the panel as each one lands. The button
 * handlers only record which button was pressed; callers poll WasButtonPressed and
 * GetButtonPressed and call Reset to clear them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StageCompleteMenuManager : MonoBehaviour
{
	// Singleton
	public static StageCompleteMenuManager instance = null;

	public GameObject m_MainPanelObject;
	public GameObject m_RenderPanel;
	public UIButton m_RenderBG;
	
	public UIPanelManager m_PanelManager;	
	
	public SpriteText m_txtLevelNameHeader;
	public SpriteText m_txtTime;
	public SpriteText m_txtTimeLimit;
	public SpriteText m_txtItemsCollected;
	
	public PackedSprite[] m_BadgesFlat;		// In order of Badge Index
	public PackedSprite[] m_BadgesHighlighted;
	/// <summary>
	/// One timer per badge, in SetupBadge's Index order. A negative value is a delay that Update
	/// counts up at 1.7 per second before the badge starts showing.
	/// </summary>
	float[] m_BadgeEffectTimers = new float[PersistentGameData.NUM_PER_LEVEL_BADGES]
	{
		0f, 0f, 0f, 0f, 0f
	};
	
	private float m_TransitionTimer;
	private bool m_bPanelActive;
	private bool m_bButtonPressed;
	private int m_ButtonIndex;
	
	float m_ShakeIntensity;
	float m_ShakeRotation;
	float m_ScreenYOffset;
	
	void Awake()
	{
		instance = this;
		
		m_TransitionTimer = 0f;
	}
	
	public void Reset()
	{
		m_bButtonPressed = false;
		m_ButtonIndex = 0;
		m_TransitionTimer = 0f;
	}
	
	public int GetButtonPressed()
	{
		return m_ButtonIndex;
	}
	
	public bool WasButtonPressed()
	{
		return m_bButtonPressed;
	}
	
	/// <summary>
	/// The choice is stored as 0 menu, 1 restart or 2 next level, for GetButtonPressed to return.
	/// </summary>
	public void OnMenuButtonPressed()
	{
		SoundFXManager.instance.PlaySound("GuiButton");
		
		m_bButtonPressed = true;
		m_ButtonIndex = 0;
	}
	
	public void OnRestartButtonPressed()
	{
		SoundFXManager.instance.PlaySound("GuiButton");
		
		m_bButtonPressed = true;
		m_ButtonIndex = 1;
	}
	
	public void OnNextLevelButtonPressed()
	{
		SoundFXManager.instance.PlaySound("GuiButton");
		
		m_bButtonPressed = true;
		m_ButtonIndex = 2;
	}
	
	public void SetPanelInfo(int Area, int Stage, float Time, float TimeLimit, int ItemsCollected, int NumItems)
	{
		// Sets: Header text, stage time, target time, items collected.
		
		// Header
		string NewLevelNameHeader = TextManager.GetText("FE_STAGECOMPLETE_TITLE");
		NewLevelNameHeader = NewLevelNameHeader.Replace("(Number)", Area + "-" + Stage);

		m_txtLevelNameHeader.Text = NewLevelNameHeader;
		
		// Time
		string TimeText = TextManager.GetText("FE_STAGECOMPLETE_TIME");
		TimeText = TimeText.Replace("(StageTime)", Time.ToString("0.00"));
		TimeText = TimeText.Replace("(TargetTime)", Color.red.ToString() + TimeLimit.ToString("0.00"));
		
		m_txtTime.Text = TimeText;
		
		// Coins
		string CoinsText = TextManager.GetText("FE_STAGECOMPLETE_COINS");
		CoinsText = CoinsText.Replace("(Coins)", ItemsCollected.ToString());
		CoinsText = CoinsText.Replace("(Target)", NumItems.ToString());
		
		m_txtItemsCollected.Text = CoinsText;
		
		// A time equal to the limit still counts as within it and shows green.
		if(Time <= TimeLimit)
		{
			m_txtTimeLimit.Color = Color.green;
		}
		else
		{
			m_txtTimeLimit.Color = Color.red;
		}
	}
	
	public void SetBadgeInfo(	bool bBadgeCompleteLevelPre, bool bBadgeCompleteLevelPost,
								bool bBadgeAllCoinsPre, bool bBadgeAllCoinsPost,
								bool bBadgeWithinTimeLimitPre, bool bBadgeWithinTimeLimitPost,
								bool bBadgeSkullCollectedPre, bool bBadgeSkullCollectedPost,
								bool bBadgeDayCharmCollectedPre, bool bBadgeDayCharmCollectedPost)
	{
		// Each newly earned badge gets a delay one step longer than the last, so two new badges
		// start at -1 and -2 and appear about 0.59 s and 1.18 s in. SetupBadge returns true only
		// for new badges, so CurBadgeTimer above 1 means at least one was earned this run.
		float CurBadgeTimer = 1f;
		if(SetupBadge(bBadgeCompleteLevelPre, bBadgeCompleteLevelPost, 0, CurBadgeTimer))
		{
			CurBadgeTimer += 1f;
		}
		if(SetupBadge(bBadgeAllCoinsPre, bBadgeAllCoinsPost, 1, CurBadgeTimer))
		{
			CurBadgeTimer += 1f;
		}
		if(SetupBadge(bBadgeWithinTimeLimitPre, bBadgeWithinTimeLimitPost, 2, CurBadgeTimer))
		{
			CurBadgeTimer += 1f;
		}
		if(SetupBadge(bBadgeSkullCollectedPre, bBadgeSkullCollectedPost, 3, CurBadgeTimer))
		{
			CurBadgeTimer += 1f;
		}
		if(SetupBadge(bBadgeDayCharmCollectedPre, bBadgeDayCharmCollectedPost, 4, CurBadgeTimer))
		{
			CurBadgeTimer += 1f;
		}
		
		// If any badges were picked up, and the stage lasted the min amount of time, attempt to prompt the local player about leaving a review (if they haven't already).
		if(CurBadgeTimer > 1f && SaveManager.instance.m_Stat_PlayingTime > 1200f)
		{
			StartCoroutine("AskForReview");
		}
		
		// Randomly spin badges
		for(int i = 0; i < PersistentGameData.NUM_PER_LEVEL_BADGES; i++)
		{
			float ZRot = UnityEngine.Random.Range(-20f, 20f);
			
			m_BadgesFlat[i].gameObject.transform.rotation = Quaternion.Euler(0f, 0f, ZRot);
			m_BadgesHighlighted[i].gameObject.transform.rotation = Quaternion.Euler(0f, 0f, ZRot);
		}
	}
	
	IEnumerator AskForReview()
	{
		yield return new WaitForSeconds(2.0f);

		Helpers.AskForReview(false);
	}
	
	/// <summary>
	/// Already held badges get 100000, so Update shows them fully at once without crossing 0.4,
	/// which means no shake. Badges never earned get -100000 and stay hidden.
	/// </summary>
	bool SetupBadge(bool bPre, bool bPost, int Index, float CurBadgeTimer)
	{
		// Sets up badge effect, or prepares to if not ready.
		if(bPre == true)
		{
			m_BadgeEffectTimers[Index] = 100000f;					// Instantly get badged.
		}
		else
		{
			if(bPost == true)
			{
				m_BadgeEffectTimers[Index] = -CurBadgeTimer;
				return true;
			}
			
			m_BadgeEffectTimers[Index] = -100000f;
		}
		
		return false;
	}
	
	public void SetPanelActive(bool bActive)
	{
		if(bActive == true)
		{
			m_bPanelActive = true;
			m_bButtonPressed = false;
			m_MainPanelObject.SetActive(true);
			
			m_PanelManager.BringIn("StageComplete");
			
			// Starting at -0.2 delays the slide by about 0.12 s (0.2 / 1.7), and the shake is
			// zeroed so none carries over from the last showing.
			m_TransitionTimer = -0.2f;
			m_ShakeIntensity = 0f;
			m_ShakeRotation = 0f;
			m_ScreenYOffset = 0f;
			
			// Calling Update directly places the panel and badges this frame rather than on the
			// next one.
			Update();
		}
		else
		{
			m_bPanelActive = false;
			
			// Move off screen.
			m_PanelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Auto);
		}
	}

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(m_bPanelActive == false) return;
		
		UpdateShake();
		
		m_TransitionTimer += Time.deltaTime * 1.7f;
		
		// Position
		float YMove = Helpers.SpringFloat(m_TransitionTimer, 0f, 600f, 1f);
		
		m_RenderPanel.transform.localPosition = new Vector3(600f - YMove, m_ScreenYOffset, 0f);
		
		// BG
		float ClampedBGTimer = Mathf.Clamp(m_TransitionTimer, 0f, 1f);
		// Alpha rises linearly to 0.45 as the timer goes from 0 to 1.
		float Alpha = Mathf.Clamp(ClampedBGTimer * 0.45f, 0f, 0.45f);
		
		m_RenderBG.SetColor(new Color(1f, 1f, 1f, Alpha));
		
		// Update Badges
		for(int i = 0; i < m_BadgeEffectTimers.Length; i++)
		{
			float OldEffectTimer = Mathf.Clamp(m_BadgeEffectTimers[i], 0f, 1f);
			
			m_BadgeEffectTimers[i] += Time.deltaTime * 1.7f;
			
			float EffectTimer = Mathf.Clamp(m_BadgeEffectTimers[i], 0f, 1f);
			
			// Shake screen
			if(OldEffectTimer < 0.4f && EffectTimer >= 0.4f)
			{
				m_ShakeRotation = 0f;
				m_ShakeIntensity += 18f;
				m_ShakeIntensity = Mathf.Clamp(m_ShakeIntensity, 0f, 18f);
				
				// Play sound
				SoundFXManager.instance.PlaySound("BadgeCrash");
			}
			
			// Doubling ends the pop at timer 0.5, so scale falls from 1.45 to about 0.5 while
			// alpha rises from 0 to 1.
			EffectTimer *= 2f;	// Half way through normal timer.
			
			if(EffectTimer > 1f)
			{
				EffectTimer = 1f;
			}
			
			float Scale = Mathf.Cos(EffectTimer * 1.57f) * 0.95f;	// overshoot
			
			float FlatTimer = EffectTimer;
			m_BadgesHighlighted[i].transform.localScale = new Vector3(Scale + 0.5f, Scale + 0.5f, 1f);
			m_BadgesHighlighted[i].SetColor(new Color(202f/255.0f, 52f/255.0f, 42f/255.0f, FlatTimer));
		}		
	}
	
	void UpdateShake()
	{
		// Handles the shake made when a badge pops in.
		
		// Decay
		m_ShakeRotation += 0.06981317f * Time.deltaTime * 500f;
		// With intensity 18 the offset swings up to about ±36 units, and rotation advances about
		// 34.9 per second.
		m_ScreenYOffset = m_ShakeIntensity * (Mathf.PerlinNoise(m_ShakeRotation / 2.9f, 0) - 0.5f);
		m_ScreenYOffset *= -4f;
		
		// At 40 per second a full shake of 18 dies out in 0.45 s, and then the offset is reset to
		// 0.
		m_ShakeIntensity -= 40f * Time.deltaTime;
		if(m_ShakeIntensity < 0f)
		{
			m_ShakeIntensity = 0f;
			m_ScreenYOffset = 0f;
		}
	}
}
