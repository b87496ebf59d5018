/*
 * Places a checkpoint sprite from level data and, on the lowest difficulty with prestige mode off,
 * animates it once the trigger is activated; otherwise it shows one fixed frame. The accessors
 * expose a position, gravity flag and facing, and store a game time, a use count and two held-item
 * flags for callers.
 */
using UnityEngine;

public class MapCheckpoint : Trigger
{
	protected bool m_bGravityPositive = true;
	protected bool m_bCheckPointValid = false;
	protected float m_CheckpointAnimFrame;
	protected float m_GameTime = 0.0f;
	protected int m_NumTimesUsed = 0;
	protected bool m_bSkullHeldWhenActivated = false;
	protected bool m_bDayCharmHeldWhenActivated = false;
	
	public override void Create (GameObject ObjectRoot, LevelComponentObject ObjectInfo)
	{
		base.Create(ObjectRoot, ObjectInfo);
		m_bGravityPositive = ObjectInfo.GetAttributeBool("gravityPositive", true);
		
		m_CheckpointAnimFrame = 0.0f;
		m_GameTime = 0.0f;
		m_NumTimesUsed = 0;
		m_bSkullHeldWhenActivated = false;
		m_bDayCharmHeldWhenActivated = false;
		
		// Animation is enabled only when the difficulty level is 0 and the PrestigeMode preference
		// is 0 or absent.
		bool bPrestigeModeActive = (PlayerPrefs.GetInt("PrestigeMode", 0) != 0);
		if(SaveManager.instance.GetDifficultyLevel() == 0 && !bPrestigeModeActive)
		{
			m_bCheckPointValid = true;
		}
		else
		{
			m_bCheckPointValid = false;
			m_AnimFrame = 4.0f; // - stylistic choice
		}
		
		m_GameObject = GamePrefabStore.instance.CreatePrefab("pfbCheckpoint", false);
		m_GameObject.transform.parent = ObjectRoot.transform;
	
		m_RenderSprite = m_GameObject.GetComponent(typeof(SimpleSprite)) as SimpleSprite;
	
		// For inverted gravity, the stored y is moved up 40 before placement and the sprite is
		// flipped. Afterward, m_XY.y is moved down by the height so GetCheckpointPos can return it
		// directly. Example: y 100 and height 60 give a placement at -120 and a stored y of 120.
		if(!m_bGravityPositive)
		{
			m_XY.y -= 40.0f;
			m_GameObject.transform.position = new Vector3(Mathf.Floor(m_XY.x), Mathf.Floor(-(m_XY.y+m_WH.y)),  430f); // - weird way of doing it but will have to do
			m_GameObject.transform.localScale = new Vector3(1.0f,-1.0f,1.0f);
			m_XY.y += m_WH.y;
		}
		else
		{
			m_GameObject.transform.position = new Vector3(Mathf.Floor(m_XY.x), Mathf.Floor(-(m_XY.y+m_WH.y)),  430f); // - weird way of doing it but will have to do
			m_GameObject.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
		}
	}
	
	public override void Kill ()
	{
		base.Kill ();
	}
	
	public override void Reset (Map BaseMap)
	{
		base.Reset (BaseMap);
	}

	public override void Update (Map BaseMap, bool bMapActive)
	{
		base.Update (BaseMap, bMapActive);
		
		if(m_bCheckPointValid == true)
		{
			float dt = 0.01666667f;
			if(m_bActivated == true)
			{
				m_CheckpointAnimFrame += dt*6.0f;
			
				// Frames advance 6 per second. Indices 0 to 4 fold to 0,1,2,1,0, and adding 1
				// gives the repeating sequence 1,2,3,2,1. This leaves frame 0 for the inactive
				// look.
				int Anim = (int)m_CheckpointAnimFrame%5;
				if(Anim > 2)
					Anim = 4-Anim;
				Anim++;
				m_AnimFrame = Anim;
			}
			else
			{
				m_AnimFrame = 0;
			}
		}
		
		// Each frame is a 20x60 cell starting at x = frame*20.
		m_RenderSprite.SetLowerLeftPixelAndDimensions((int)(m_AnimFrame) * 20, 59, 20, 60);
	}
	
	public override void PostCreate (Map BaseMap)
	{
		base.PostCreate (BaseMap);
	}
	
	public Vector2 GetCheckpointPos()
	{
		// For normal gravity this is the box's lower edge, y + height, since map y grows downward
		// (world y is its negation).
		if(m_bGravityPositive)
		{
			return new Vector2(m_XY.x, m_XY.y+m_WH.y);
		}
		else
		{
			return new Vector2(m_XY.x, m_XY.y);
		}
	}
	
	public bool GetCheckpointGravityPositive()
	{
		return m_bGravityPositive;
	}
	
	public float GetCheckpointGameTime()
	{
		return m_GameTime;
	}
	
	public void SetGameTime(float Time)
	{
		m_GameTime = Time;
	}
	
	public void IncrementTimesUsed()
	{
		m_NumTimesUsed++;
	}
	
	public int GetNumTimesUsed()
	{
		return m_NumTimesUsed;
	}
	
	public void SetNumTimesUsed(int Num)
	{
		m_NumTimesUsed = Num;
	}
	
	public bool GetCheckpointFacingRight()
	{
		return m_bFacingRight;
	}

	public bool GetSkullHeldWhenActivated()
	{
		return m_bSkullHeldWhenActivated;
	}
	
	public void SetSkullHeldWhenActivated(bool bHeld)
	{
		m_bSkullHeldWhenActivated = bHeld;
	}

	public void SetDayCharmHeldWhenActivated(bool bHeld)
	{
		m_bDayCharmHeldWhenActivated = bHeld;
	}
}
