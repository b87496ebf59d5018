/*
 * Base class for level particle and decoration emitters. Create reads position, size, angle, type,
 * direction, an optional parent component and an active flag from the level object. PostCreate
 * runs once the map exists; it hides inactive emitters and links the emitter to a named dynamic
 * component. Update, Reset and OnStageCompleted do nothing here and are left to subclasses, which
 * own m_GameObject and m_GameObjectChild; SetActive and Kill act on whichever of the two exist.
 */
using System;

using UnityEngine;


public class FXEmitter
{
    /////////////////////////////////////////////
    /// VARS ////////////////////////////////////

    // Static Data
    public string m_Name;
    protected int m_StartX;
    protected int m_StartY;
    protected int m_StartW;
    protected int m_StartH;
    protected float m_StartAngle;

    protected Vector2 m_XY;
    protected Vector2 m_WH;

    protected string m_FlagName;

    protected bool m_bUsingDefaultSize;
    
    // Properties 
    public enum eType
    {
        dust,
        fog,
        rain,
        drips,
        vent,
        embers,
        gas,
        candle,
        sand,
        water,
        sandDust,
        leaves,
        skull,
        conveyor,
        sunbeam,
        aurora,
        risingMist,
        risingGhosts,
        fireworks,
        stars,
        clouds,
        codeSpeaker,
        tutorialGhost,
    };
    protected enum eDirection
    {
        right,
        left,
        up,
        down
    };

    protected string m_ParentComponent;
    protected DynamicComponent m_ParentComponentObject;
    protected Vector2 m_ParentComponentOffset;
    
    protected eType m_Type;
    protected eDirection m_Direction;

    protected bool      m_bOriginallyActive;
    protected bool	    m_bActive;

    protected GameObject m_ObjectRoot;
    protected GameObject m_GameObject;
    protected GameObject m_GameObjectChild;
    protected SimpleSprite m_Sprite;

    protected bool m_bParentSet;


    public virtual void Create( GameObject ObjectRoot, LevelComponentObject ObjectInfo )
    {
        m_Name = ObjectInfo.m_Name;
        // Level units are doubled into pixels, as for enemies.
        m_StartX = ObjectInfo.m_X * 2;
        m_StartY = ObjectInfo.m_Y * 2;
        m_StartW = ObjectInfo.m_Width * 2;
        m_StartH = ObjectInfo.m_Height * 2;

        m_ParentComponentObject = null;

        m_ObjectRoot = ObjectRoot;
        m_bUsingDefaultSize = false;

        // A missing or non-positive size falls back to 200 by 200, and Y moves up by that height
        // so the box's bottom edge stays on the placed point; e.g. a start Y of 300 becomes 100.
        if (m_StartW <= 0 || m_StartH <= 0)
        {
            m_bUsingDefaultSize = true;
            m_StartW = 200;
            m_StartH = 200;

            m_StartY -= m_StartH;
        }
        
        m_XY = new Vector2(m_StartX, m_StartY);
        m_WH = new Vector2(m_StartW, m_StartH);

        m_StartAngle = ObjectInfo.GetAttributeFloat("angle", 0f);
        // Missing attributes default to the literal string "null", which PostCreate treats as
        // having no parent.
        m_ParentComponent = ObjectInfo.GetAttributeString("parentComponent", "null");
        m_FlagName = ObjectInfo.GetAttributeString("flagName", "null");

		try
		{
		    // Type parsing ignores case and falls back to fog, also recording a level error.
		    m_Type = (eType)Enum.Parse(typeof(eType), ObjectInfo.GetAttributeString("type", "fog"), true);
		}
		catch
		{
			Debug.Log( "Warning: FX type not recognised - " + ObjectInfo.GetAttributeString("type", "fog") );
			Helpers.AddError( "FX '" + m_Name + "' has an invalid 'type' or no type at all" );
			m_Type = eType.fog;
		}

        try
        {
            // Direction parsing is case-sensitive. A missing attribute reads as right, while an
            // unparseable one falls back to left and records a level error.
            m_Direction = (eDirection)Enum.Parse(typeof(eDirection), ObjectInfo.GetAttributeString("direction", "right"));
        }
        catch
        {
            Debug.Log("Warning: FX direction not recognised - " + ObjectInfo.GetAttributeString("direction", "right"));
            Helpers.AddError("FX '" + m_Name + "' has an invalid 'direction' or no direction at all");
            m_Direction = eDirection.left;
        }
		
		// Both flags start from the active attribute; SetActive later changes m_bActive while
		// m_bOriginallyActive keeps the level value.
		m_bOriginallyActive = m_bActive = ObjectInfo.GetAttributeBool("active", true);
    }

    public virtual void Kill()
    {
        if (m_GameObject != null)
        {
            // The objects are destroyed directly here, unlike Enemy, which returns its prefabs to
            // GamePrefabStore.
            GameObject.Destroy(m_GameObject);
            m_GameObject = null;
        }

        if (m_GameObjectChild != null)
        {
            GameObject.Destroy(m_GameObjectChild);
            m_GameObjectChild = null;
        }
    }
    
    public virtual void Reset(Map BaseMap)
    {
    }

    public virtual void SetActive(bool bActive)
    {
        m_bActive = bActive;

        if (m_GameObject != null)
        {
            m_GameObject.SetActive( m_bActive );
        }

        if (m_GameObjectChild != null)
        {
            m_GameObjectChild.SetActive( m_bActive );
        }
    }
    
    public virtual void Update(Map BaseMap, Vector2 PlayerPos, bool bMapActive)
    {
    }

    public virtual void OnStageCompleted()
    {

    }

    public virtual void PostCreate(Map BaseMap)
    {
        if (m_bActive == false)
        {
            if (m_GameObject != null)
            {
                m_GameObject.SetActive(false);
            }

            if (m_GameObjectChild != null)
            {
                m_GameObjectChild.SetActive(false);
            }
        }

        // The parent lookup happens here rather than in Create because it needs the map's dynamic
        // components. On failure the emitter keeps a null parent and an error is recorded.
        if (string.IsNullOrEmpty(m_ParentComponent)==false && m_ParentComponent!="null")
		{
			m_ParentComponentObject = BaseMap.GetDynamicComponent(m_ParentComponent);
            if (m_ParentComponentObject == null)
            {
                Debug.LogError( "Couldn't find dynamic component for fx emitter parent: " + m_ParentComponent );
                Helpers.AddError( "Couldn't find dynamic component for fx emitter parent: " + m_ParentComponent );
                return;
            }

			m_ParentComponentOffset = new Vector2(0f,0f);
            // The offset is the emitter's position relative to the parent at this moment, e.g. an
            // emitter at (400, 200) and a parent at (350, 180) give (50, 20).
            m_ParentComponentOffset = m_XY - m_ParentComponentObject.GetPosition();
        }
    }
}
