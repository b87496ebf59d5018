/*
 * Base class for level triggers: an axis-aligned box in doubled level coordinates plus attributes
 * parsed from a level object. Create must run first; it fills the box, parses mode, direction and
 * axis (logging and reporting any bad value and falling back to a default) and reads the bg,
 * fxName, flagName and fxActive values. Subclasses override Create, Reset, Update, PostCreate and
 * Kill and call the base versions. The bounds getters, intersection tests and distance helpers all
 * read m_XY, m_WH and m_XYCentre, so a subclass that changes the box must also recompute the
 * centre.
 */
using UnityEngine;
public class Trigger
{
	//------------------------------------------------
	//
	// Trigger
	//
	//------------------------------------------------
	
	public enum eMode
	{
		/// <summary>
		/// mapEnd is also the fallback when the mode attribute is missing or does not parse.
		/// </summary>
		mapEnd,
		mapCheckpoint,
		wind, 
		gas,
		boulderStop,
		mirror,
		warp,
		warpTarget,
		cameraRegion,
		oxygen,
		changeBG,
		rope,
		activateFX,
		showSecretArea, 				// Used to highlight the ususal area of secret areas - eg. sticky walls, standing rocks
		dandelions, 
		cairn, 
		cairnRock, 
		cameraAvoidRegion, 
		lightning, 
		horizontalRope, 				// flight path is horizontal onto the rope rather than pendular into it
		zipwire, 						// Special type of rope activated by walking into it
		eyeSocket, 						// Something that looks like an eye for things to attach to
		sequence,
		activateReverb,
	};
	
	/// <summary>
	/// Parsed case-sensitively from the axis attribute, default xy.
	/// </summary>
	public enum eAxis
	{
		x,
		y,
		xy,
		offset
	};
	
	/// <summary>
	/// Parsed case-sensitively from the direction attribute; only left gives m_bFacingRight false.
	/// </summary>
	protected enum eDirection
	{
		right,
		left,
		up,
		down
	};
	
	protected string m_Name;
	protected int m_StartX;
	protected int m_StartY;
	/// <summary>
	/// Sizes are in doubled units and are replaced by 40 by 120 when either one is zero or
	/// negative.
	/// </summary>
	protected int m_StartW;
	protected int m_StartH;
	
	protected bool m_bFacingRight; // Facing right

	/// <summary>
	/// m_XY is the top-left corner, with y growing downwards, as GetTopY and GetBottomY treat it.
	/// </summary>
	protected Vector2 m_XY;
	protected Vector2 m_XYCentre;
	protected Vector2 m_WH;
	
	protected eDirection m_Direction;
	protected eAxis m_Axis;
	protected eMode m_Mode;
	
	protected bool m_bActivated;
	/// <summary>
	/// Set to 0 when deactivated and raised to at least 1 when activated.
	/// </summary>
	protected float m_AnimFrame;
	
	protected string m_BGName;
	protected string m_FXName;
	protected string m_FlagName;
	protected bool m_FXActive;
	
	protected GameObject m_GameObject;
	
	protected SimpleSprite m_RenderSprite;
	
	/// <summary>
	/// Reused by GetBBox, so every call returns this same object, overwritten with the current
	/// bounds.
	/// </summary>
	private BBox m_CurrentBBox = new BBox();

	//------------------------------------------------
	// Constructor
	//------------------------------------------------

	public Trigger()
	{
	}

	//------------------------------------------------
	// Create
	//------------------------------------------------
	
	public virtual void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo)
	{
		m_Name = ObjectInfo.m_Name;
		// Shifting left by one doubles the level values; every trigger position and size is kept
		// in these doubled units.
		m_StartX = ObjectInfo.m_X << 1;
		m_StartY = ObjectInfo.m_Y << 1;
		m_StartW = ObjectInfo.m_Width << 1;
		m_StartH = ObjectInfo.m_Height << 1;
		
		if(m_StartW <= 0 || m_StartH <= 0)
		{
			// Default
			m_StartW = 40;
			m_StartH = 120;
			
			// With the default size the box is moved up by its height, so the level's y becomes
			// the bottom edge; e.g. level y 100 doubles to 200, giving a box from 80 to 200.
			m_StartY -= m_StartH;
		}
		
		m_XY = new Vector2(m_StartX, m_StartY);
		m_WH = new Vector2(m_StartW, m_StartH);
		m_XYCentre = m_XY + m_WH * 0.5f;
		
		m_bActivated = false;
		m_AnimFrame = 0.0f;
		
		//
		// Find out our mode
		//
		
		try
		{
			// ignoreCase is true here, so "MapEnd" parses too. Enum.Parse also accepts numeric
			// strings, so "3" gives gas.
			m_Mode = (eMode)System.Enum.Parse(typeof(eMode), ObjectInfo.GetAttributeString("mode", "mapEnd") , true);
		}
		catch
		{
			Debug.Log("Warning: Trigger mode not recognised - " + ObjectInfo.GetAttributeString("mode", "mapEnd"));
			
			// Report the error
			Helpers.AddError("Trigger '" + m_Name + "' has an invalid 'mode' or no mode at all");
			
			// Fall back to the default
			m_Mode = eMode.mapEnd;
		}
		
		try
		{
			// Case-sensitive, unlike mode. A bad value falls back to left, not to the attribute
			// default right.
			m_Direction = (eDirection)System.Enum.Parse(typeof(eDirection), ObjectInfo.GetAttributeString("direction", "right"));
		}
		catch
		{
			Debug.Log("Warning: Trigger direction not recognised - " + ObjectInfo.GetAttributeString("direction", "right"));
			
			// Report the error
			Helpers.AddError("Trigger '" + m_Name + "' has an invalid 'direction' or no direction at all");
			
			// Fall back to the default
			m_Direction = eDirection.left;
		}
		
		// up and down both count as facing right.
		if (m_Direction == eDirection.left)
		{
			m_bFacingRight = false;
		}
		else
		{
			m_bFacingRight = true;
		}
		
		try
		{
			// Case-sensitive parse with default xy.
			m_Axis = (eAxis)System.Enum.Parse(typeof(eAxis), ObjectInfo.GetAttributeString("axis", "xy"));
		}
		catch
		{
			Debug.Log("Warning: Trigger axis not recognised - " + ObjectInfo.GetAttributeString("axis", "xy"));
			
			Helpers.AddError("Trigger '" + m_Name + "' has an invalid 'axis' or no direction at all");
			
			// Fall back to the default
			m_Axis = eAxis.xy;
		}
		
		// These default to the literal text "null", not to a null reference.
		m_BGName = ObjectInfo.GetAttributeString("bg", "null");
		m_FXName = ObjectInfo.GetAttributeString("fxName", "null");
		m_FlagName = ObjectInfo.GetAttributeString("flagName", "null");
		m_FXActive = ObjectInfo.GetAttributeBool("fxActive", true);
	}
	
	//------------------------------------------------
	// Destroy
	//------------------------------------------------
	
	public virtual void Kill()
	{
		// Both references are cleared, so a second Kill does nothing and SetVisible becomes a
		// no-op afterwards.
		if (m_GameObject != null)
		{
			// Destroy the GameObject
			GameObject.Destroy(m_GameObject);
			m_GameObject = null;
			m_RenderSprite = null;
		}
	}
	
	//------------------------------------------------
	// Called once when we are leaving the current map after beating it
	//------------------------------------------------
	
	public virtual void OnStageCompleted()
	{
	}
	
	//------------------------------------------------
	// Reset (for restarting at a checkpoint)
	//------------------------------------------------
	
	public virtual void Reset(Map BaseMap)
	{
	}
	
	//------------------------------------------------
	// GetBGName()
	//------------------------------------------------
	
	public string GetBGName()
	{
		return m_BGName;
	}
	
	//------------------------------------------------
	// GetFlagName()
	//------------------------------------------------
	
	public string GetFlagName()
	{
		return m_FlagName;
	}
	
	//------------------------------------------------
	// GetFXName()
	//------------------------------------------------
	
	public string GetFXName()
	{
		return m_FXName;
	}

	//------------------------------------------------
	// GetFXActive()
	//------------------------------------------------
	
	public bool GetFXActive()
	{
		return m_FXActive;
	}

	//------------------------------------------------
	// GetAxis()
	//------------------------------------------------
	
	public eAxis GetAxis()
	{
		return m_Axis;
	}

	//------------------------------------------------
	// GetMode()
	//------------------------------------------------
	
	public eMode GetMode()
	{
		return m_Mode;
	}
	
	//------------------------------------------------
	// GetCentre()
	//------------------------------------------------
	
	public Vector2 GetCentre()
	{
		return m_XYCentre;
	}
	
	//------------------------------------------------
	// GetCentreDist()
	//------------------------------------------------
	
	public float GetCentreDist(Vector2 FromPos)
	{
		// Result is 1 on the box edge along the dominant axis. It is unsigned, so positions on
		// either side of the centre produce positive values.
		Vector2 Diff = FromPos - m_XYCentre;
		
		// Get the distance, normalised for our width and height
		Diff.x /= m_WH.x * 0.5f;
		// E.g. box 80 by 40 with centre (40,20) and point (80,25): x gives 40/40 = 1 and y gives
		// 5/20 = 0.25, so the result is 1, on the edge. A zero width or height divides by zero.
		Diff.y /= m_WH.y * 0.5f;
		
		// Pick the bigger one
		return Mathf.Max(Mathf.Abs(Diff.x), Mathf.Abs(Diff.y));
	}

	//------------------------------------------------
	// GetDistanceFrom()
	//------------------------------------------------
	
	public float GetDistanceFrom(Vector2 FromPos)
	{
		Vector2 Diff = FromPos - m_XYCentre;
		
		// Plain Euclidean distance to the centre, unlike the box-normalised GetCentreDist.
		return Diff.magnitude;
	}

	//------------------------------------------------
	// Update
	//------------------------------------------------
	
	public virtual void Update(Map BaseMap, bool bMapActive)
	{
	}

	//------------------------------------------------
	// GetName()
	//------------------------------------------------
	
	public string GetName()
	{
		return m_Name;
	}

	//------------------------------------------------
	// GetLeftX()
	//------------------------------------------------
	
	public float GetLeftX()
	{
		return m_XY.x;
	}
	
	//------------------------------------------------
	// GetCentreX()
	//------------------------------------------------
	
	public float GetCentreX()
	{
		return m_XYCentre.x;
	}

	//------------------------------------------------
	// GetCentreY()
	//------------------------------------------------
	
	public float GetCentreY()
	{
		return m_XYCentre.y;
	}

	//------------------------------------------------
	// GetWidth()
	//------------------------------------------------
	
	public float GetWidth()
	{
		return m_WH.x;
	}

	//------------------------------------------------
	// GetHeight()
	//------------------------------------------------
	
	public float GetHeight()
	{
		return m_WH.y;
	}

	//------------------------------------------------
	// GetRightX()
	//------------------------------------------------
	
	public float GetRightX()
	{
		return m_XY.x + m_WH.x;
	}

	//------------------------------------------------
	// GetTopY()
	//------------------------------------------------
	
	public float GetTopY()
	{
		return m_XY.y;
	}

	//------------------------------------------------
	// GetBottomY()
	//------------------------------------------------
	
	public float GetBottomY()
	{
		return m_XY.y + m_WH.y;
	}

	//------------------------------------------------
	// GetBBox()
	//------------------------------------------------
	
	public BBox GetBBox()
	{
		// Refreshed on every call, so a result kept from an earlier call shows the newest values.
		m_CurrentBBox.Set(m_XY.x, m_XY.y, m_WH.x, m_WH.y);
		
		return m_CurrentBBox;
	}

	//------------------------------------------------
	// IsIntersecting
	//------------------------------------------------
	
	public bool IsIntersecting(Vector2 Pos, bool bIncludeMosSize = false)
	{
		// Widened test: 40 extra units on the left and 50 above and below, with none added on the
		// right. All edges count as inside.
		if (bIncludeMosSize == true)
		{
			// Include the mouse size
			
			if (Pos.x < m_XY.x - 40)
			{
				return false;
			}
			
			if (Pos.x > m_XY.x + m_WH.x)
			{
				return false;
			}
			
			// Include the mouse size
			if (Pos.y < m_XY.y - 50)
			{
				return false;
			}
			
			if (Pos.y > m_XY.y + m_WH.y + 50)
			{
				return false;
			}
			
			return true;	
		}
		
		// Edges count as inside, so a point exactly on m_XY.x + m_WH.x returns true.
		if (Pos.x < m_XY.x)
		{
			return false;
		}
		
		if (Pos.x > m_XY.x + m_WH.x)
		{
			return false;
		}
		
		if (Pos.y < m_XY.y)
		{
			return false;
		}
		
		
		if (Pos.y > m_XY.y + m_WH.y)
		{
			return false;
		}
		
		return true;
	}
	
	// A faster version of the above, using separate floats.  Used so we
	//  don't have to set up vectors
	public bool IsIntersecting(float X, float Y)
	{
		// Same inclusive edges as the Vector2 overload without the widened margins.
		if (X < m_XY.x)
			return false;
		
		if (X > m_XY.x + m_WH.x)
			return false;
		
		if (Y < m_XY.y)
			return false;
		
		
		if (Y > m_XY.y + m_WH.y)
			return false;
		
		return true;
	}
	
	//------------------------------------------------
	// SetActivated()
	//------------------------------------------------
	
	public void SetActivated(bool bActive)
	{
		m_bActivated = bActive;
		
		if (bActive == false)
		{
			m_AnimFrame = 0.0f;
		}
		else
		{
			// Activating keeps any m_AnimFrame already at 1 or more, so an advanced value is not
			// restarted.
			if (m_AnimFrame < 1.0f)
			{
				m_AnimFrame = 1.0f;
			}
		}
	}

	//------------------------------------------------
	// StoreDirection()
	//------------------------------------------------
	
	public void StoreCurrentDirection(bool bFacingRight)
	{
		// Overwrites the facing that Create derived from the direction attribute.
		m_bFacingRight = bFacingRight;
	}
	
	//------------------------------------------------
	// StoreBackground()
	//------------------------------------------------
	
	public void StoreCurrentBackground(string Name)
	{
		// Overwrites the bg attribute value that GetBGName returns.
		m_BGName = Name;
	}
	
	//------------------------------------------------
	// GetActivated()
	//------------------------------------------------
	
	public bool GetActivated()
	{
		return m_bActivated;
	}
	
	//------------------------------------------------
	// SetVisible()
	//------------------------------------------------
	
	public void SetVisible(bool bVisible)
	{
		if (m_GameObject != null)
		{
			// Does nothing after Kill, or for triggers that never create a game object.
			m_GameObject.SetActive(bVisible);	
		}
	}
	
	//------------------------------------------------
	// PostCreate - tidy up after everything has been created
	//------------------------------------------------
	
	public virtual void PostCreate(Map BaseMap)
	{
	}
}
