/*
 * Fades the screen by tinting a set of sprites; the single instance is reached through a static
 * field. StartTransition sets the state, colour and length, and Update recomputes alpha each frame
 * from the elapsed time, with steps capped at 1/30 s. On completion it returns to idle and raises
 * the matching static event. A fade-in goes from opaque black to clear and hides the sprites; a
 * fade-out goes from clear to opaque black and stays there. A whiteout rises to white over the
 * first half and clears over the second. Awake starts the sprites opaque black, so each scene
 * begins covered until a fade-in.
 */
using UnityEngine;

public class TransitionManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so the most recently woken manager is the one every caller uses.
	/// </summary>
	public static TransitionManager instance;

	public delegate void TransitionManagerEventHandler();
	/// <summary>
	/// Static events stay subscribed across instances until handlers remove themselves.
	/// </summary>
	public static event TransitionManagerEventHandler TransitionStarted;
	public static event TransitionManagerEventHandler OnFadeInCompletedEvent;
	public static event TransitionManagerEventHandler OnFadeOutCompletedEvent;

	
	public enum eTransitionType
	{
		TT_FADEIN,
		TT_FADEOUT,
		TT_WHITEOUT
	};
	private enum eTransitionState
	{
		TS_IDLE,
		TS_FADEIN,
		TS_FADEOUT,
		TS_WHITEOUT
	};
	
	public SimpleSprite[] m_FadeSprites;
	
	private eTransitionState		m_State;
	
	private float					m_TransitionLength;
	private float					m_CurrentTransitionTime;
	
	private Color					m_CurColour;
	
	// Use this for initialization
	void Awake()
	{
		instance = this;
		
		m_State = eTransitionState.TS_IDLE;
		
		// Opaque black from the start keeps the scene hidden until a fade-in is requested.
		m_CurColour = new Color(0.0f,0.0f,0.0f,1.0f);

		foreach(SimpleSprite Spr in m_FadeSprites)
		{
			Spr.gameObject.SetActive(true);
			Spr.SetColor(m_CurColour);
		}
	}
	
	public void StartTransition(eTransitionType TransitionType, float TransitionLength)
	{		
		bool TransitionStartedFlag = false;
		if(TransitionType == eTransitionType.TT_FADEIN)
		{											
			m_TransitionLength = TransitionLength;
			m_CurrentTransitionTime = 0.0f;
			
			m_CurColour.r = m_CurColour.g = m_CurColour.b = 0.0f;
			m_CurColour.a = 1.0f;
			
			foreach(SimpleSprite Spr in m_FadeSprites)
			{
				Spr.SetColor(m_CurColour);
				Spr.gameObject.SetActive(true);
			}
			
			m_State = eTransitionState.TS_FADEIN;
			
			TransitionStartedFlag = true;
			
			// A zero-length fade-in clears at once and hides the sprites, but TransitionStarted is
			// still raised below.
			if( TransitionLength == 0.0f )
			{
				foreach(SimpleSprite Spr in m_FadeSprites)
					Spr.gameObject.SetActive(false);
					
				m_State = eTransitionState.TS_IDLE;
			}
		}
		else if(TransitionType == eTransitionType.TT_FADEOUT)
		{
			// A fade-out requested while one is already running is ignored, so its timing and end
			// event are not reset.
			if(m_State != eTransitionState.TS_FADEOUT)
			{
				if(m_State == eTransitionState.TS_FADEIN)
				{
					// Reverses a fade-in part way: at 0.2 s of 0.5 s, t is 0.4 and a 0.5 s
					// fade-out resumes at 0.3 s. The black alpha then moves from 0.6 to 0.66
					// instead of jumping to 0.
					float t = m_CurrentTransitionTime/m_TransitionLength;
					m_TransitionLength = TransitionLength;
					m_CurrentTransitionTime = (1.0f-t) * TransitionLength;
				}
				else
				{
					m_TransitionLength = TransitionLength;
					m_CurrentTransitionTime = 0.0f;
				}
				m_CurColour.r = m_CurColour.g = m_CurColour.b = 0.0f;
				// Alpha 0 is set at once; Update replaces it from the resumed time on the next
				// frame.
				m_CurColour.a = 0.0f;
				
				foreach(SimpleSprite Spr in m_FadeSprites)
				{
					Spr.gameObject.SetActive(true);
					Spr.SetColor(m_CurColour);
				}
				
				m_State = eTransitionState.TS_FADEOUT;
				
				TransitionStartedFlag = true;
			}
		}
		else if(TransitionType == eTransitionType.TT_WHITEOUT)
		{
			m_TransitionLength = TransitionLength;
			m_CurrentTransitionTime = 0.0f;
		
			m_CurColour.r = m_CurColour.g = m_CurColour.b = 1.0f;
			m_CurColour.a = 0.0f;
			
			// A whiteout does not recolour the sprites here; Update sets the white tint on its
			// first frame.
			foreach(SimpleSprite Spr in m_FadeSprites)
			{
				Spr.gameObject.SetActive(true);
			}		

			m_State = eTransitionState.TS_WHITEOUT;
			
			TransitionStartedFlag = true;
		}
		else
		{
			m_TransitionLength = TransitionLength;
			m_CurrentTransitionTime = 0.0f;
			
			m_State = eTransitionState.TS_IDLE;
		}
		
		// Raised only when a state was entered, so an ignored repeat fade-out raises nothing.
		if( TransitionStartedFlag && TransitionStarted != null )
			TransitionStarted();
	}
	
	/// <summary>
	/// True for every non-idle state, including whiteout; IsNormalFade excludes whiteout.
	/// </summary>
	public bool IsInTransition()
	{
		if( m_State == eTransitionState.TS_IDLE )
			return false;
		else
			return true;
	}
	public bool IsNormalFade()
	{
		if( m_State == eTransitionState.TS_FADEIN 
         || m_State == eTransitionState.TS_FADEOUT )
			return true;
		else
			return false;
	}

	public float GetAlpha()
	{
		return 1;
	}
	
	void Update()
	{  
		// When idle, the sprites keep their last colour and active state.
		if( m_State == eTransitionState.TS_IDLE )
			return;
		
		float Alpha = 0.0f;
		
		switch(m_State)
		{
			case eTransitionState.TS_FADEIN:
				// Fade-in alpha is the covered fraction of time; black opacity is 1 minus it, from
				// 1 down to 0.
				Alpha = m_CurrentTransitionTime/m_TransitionLength;
				if( Alpha < 0.0f ) Alpha = 0.0f;
				if( Alpha > 1.0f ) Alpha = 1.0f;
				
				// Colour
				m_CurColour.r = m_CurColour.g = m_CurColour.b = 0.0f;
				m_CurColour.a = 1.0f-Alpha;
				
				foreach(SimpleSprite Spr in m_FadeSprites)
					Spr.SetColor(m_CurColour);
				break;
			case eTransitionState.TS_WHITEOUT:
				// The first half raises white opacity from 0 to 1; the second half lowers it back
				// to 0.
				if ( m_CurrentTransitionTime < m_TransitionLength / 2.0f )
				{
					Alpha = m_CurrentTransitionTime/(m_TransitionLength/2.0f);
					if( Alpha < 0.0f ) Alpha = 0.0f;
					if( Alpha > 1.0f ) Alpha = 1.0f;
				
					// Colour
					m_CurColour.r = m_CurColour.g = m_CurColour.b = 1.0f;
					m_CurColour.a = Alpha;
				
					foreach(SimpleSprite Spr in m_FadeSprites)
						Spr.SetColor(m_CurColour);
				}
				else
				{
					Alpha = (m_CurrentTransitionTime - m_TransitionLength / 2.0f)/(m_TransitionLength/2.0f);
					if( Alpha < 0.0f ) Alpha = 0.0f;
					if( Alpha > 1.0f ) Alpha = 1.0f;
				
					// Colour
					m_CurColour.r = m_CurColour.g = m_CurColour.b = 1.0f;
					m_CurColour.a = 1.0f - Alpha;
				
					foreach(SimpleSprite Spr in m_FadeSprites)
						Spr.SetColor(m_CurColour);
				}
				break;
			case eTransitionState.TS_FADEOUT:
				// Intentional overrun to ensure fade to opacity
				Alpha = m_CurrentTransitionTime/m_TransitionLength * 1.1f;
				if( Alpha < 0.0f ) Alpha = 0.0f;
				if( Alpha > 1.0f ) Alpha = 1.0f;
				
				// Colour
				m_CurColour.r = m_CurColour.g = m_CurColour.b = 0.0f;
				m_CurColour.a = Alpha;
				
				foreach(SimpleSprite Spr in m_FadeSprites)
					Spr.SetColor(m_CurColour);
				break;		
		}
	
		float FrameStep = Time.deltaTime;
		// A frame of 0.1 s advances only 0.0333 s, so a slow frame cannot skip most of a fade.
		if( FrameStep > (1.0f/30.0f) ) 
			FrameStep = (1.0f/30.0f);
			
		m_CurrentTransitionTime += FrameStep;
		// The time is clamped to the length so a reversal later starts from exactly 1.
		if( m_CurrentTransitionTime > m_TransitionLength )
		{
			m_CurrentTransitionTime = m_TransitionLength;
			if( m_State == eTransitionState.TS_FADEIN )
			{
				// Transition completed, deactivate
				foreach(SimpleSprite Spr in m_FadeSprites)
					Spr.gameObject.SetActive(false);
				
				m_State = eTransitionState.TS_IDLE;
				
				if( OnFadeInCompletedEvent != null )
					OnFadeInCompletedEvent();
			}
			else if( m_State == eTransitionState.TS_FADEOUT )
			{
				// Transition completed
				m_CurColour.r = m_CurColour.g = m_CurColour.b = 0.0f;		
				// The sprites stay active and opaque black, covering the screen until the next
				// fade-in.
				m_CurColour.a = 1.0f;
				foreach(SimpleSprite Spr in m_FadeSprites)
					Spr.SetColor(m_CurColour);
				
				m_State = eTransitionState.TS_IDLE;
				
				if( OnFadeOutCompletedEvent != null )
					OnFadeOutCompletedEvent();
			}
			else if( m_State == eTransitionState.TS_WHITEOUT )
			{
				// Transition completed
				foreach(SimpleSprite Spr in m_FadeSprites)
					Spr.gameObject.SetActive(false);
				
				// The whiteout ends with the sprites hidden and, unlike the two fades, raises no
				// completion event.
				m_State = eTransitionState.TS_IDLE;
			}
		}
	}
}
