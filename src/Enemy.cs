/*
 * Base class for level enemies. It builds an enemy from level object attributes, keeps its
 * position, facing and animation state, and draws it through a prefab and its SimpleSprite. Create
 * runs first, then PostCreate once the map exists. After that the map calls Update each frame,
 * which decides whether the enemy is active, passes the frame to the overridable UpdateObject or
 * UpdateInactiveObject, and then copies m_XY and the current animation frame to the scene. Reset
 * returns the enemy to its start state, and Kill hands its prefabs back to GamePrefabStore.
 */
using System;

using UnityEngine;


public class Enemy
{
    /////////////////////////////////////////////
    /// VARS ////////////////////////////////////

    // Static Data
    protected string m_Name;
    protected LevelComponent	m_LevelComponent;
    protected int m_StartX;
    protected int m_StartY;
    /// <summary>
    /// Z used for both prefabs; InitDefaultValues sets it to 425 and subclasses may change it
    /// afterwards.
    /// </summary>
    protected float m_RenderZValue;
    
    // Properties 
    protected enum eType {
        zombie,
        flamer,
        ceiling,
        clinger,
        clingerSaw,
        scorpion,
        bee,
        fish,
        chaseBee,
        chaseFish,
        orbit,
        orbitEight,
        splineBee,
        splineFish,
        boulder,
        boulderInstance,
        giantBoulder,
        giantBoulderInstance,
        lavaBlob,
        arrow,
        arrowInstance,
        flamingBullet,
        flamingBulletInstance,
        poisonBubble,
        poisonBubbleInstance,
        bat,
        splineBat,
        jumpingFish,
        flame,
        flameInstance,
        fire,
        fireInstance,
        bigSaw,
        splineBigSaw,
        hoverfly,
        cannon,
        cannonInstance,
        ghost,
        splineGhost,
        spider,
        spring,
        statue,
        skeleton,
        knight,
        worm,
        pogoZombie,
        snake,
        rat,
        rollingSkeleton,
        jellyfish,
        splineJellyfish,
        knightAxe,
        knightAxeInstance,
        fireGhost,
        splineFireGhost,
        eye
    };
    protected eType m_Type;

    protected GameObject        m_GameObject;
    protected GameObject m_GameObjectFX;
    protected SimpleSprite      m_RenderSprite;

    protected DynamicComponent m_CurrentPlatform;
    protected DynamicComponent m_CurrentSidePlatform;

    protected Vector2 m_XY;
    protected Vector2 m_XY_VisualOffset;
    protected int               m_Direction; // 1 = forward, -1 = back
    protected enum eEaseMode
    {
        linear,
        quartic
    };
    protected eEaseMode m_EaseMode;

    protected float             m_AnimFrame;
    protected int               m_NumAnimFrames;
    /// <summary>
    /// Frames wrap onto the next sprite sheet row after this many; the default of 128 keeps most
    /// animations on a single row.
    /// </summary>
    protected int               m_NumAnimFramesPerLine;

    protected int               m_FrameU;
    protected int               m_FrameV;
    protected int               m_FrameSizeU;
    protected int               m_FrameSizeV;
    /// <summary>
    /// -1 means no override. Values of 0 or more pick that frame on the current row, and values
    /// below -1 pick frame -value on the row above (see UpdateSprite).
    /// </summary>
    protected int               m_OverrideAnimFrame = -1;

    protected bool              m_bFacingRight;
    protected bool              m_bGravityPositive;
    protected bool              m_bAlwaysActive;

    /// <summary>
    /// Set by Update once the player comes within range, and kept until InitDefaultValues clears it
    /// on Reset; ignored when m_bAlwaysActive is set.
    /// </summary>
    protected bool m_bCurrentlyActive;

    
    public virtual void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName)
    {
        m_Name = ObjectInfo.m_Name;
        // Level coordinates are doubled into world pixels, e.g. m_X = 15 gives m_StartX = 30.
        m_StartX = ObjectInfo.m_X * 2;
        m_StartY = ObjectInfo.m_Y * 2;
        m_bAlwaysActive = ObjectInfo.GetAttributeBool("alwaysActive", true);
        m_bCurrentlyActive = false;

        try
        {
            // The parse ignores case; an unknown name throws, is logged and falls back to zombie.
            m_Type = (eType)Enum.Parse(typeof(eType), ObjectInfo.GetAttributeString("type", "zombie"), true);
        }
        catch
        {
            Debug.Log("Warning: Enemy type not recognised - " + ObjectInfo.GetAttributeString("type", "zombie"));
            m_Type = eType.zombie;
        }

        try
        {
            m_EaseMode = (eEaseMode)Enum.Parse(typeof(eEaseMode), ObjectInfo.GetAttributeString("easeMode", "linear"), true);
        }
        catch
        {
            Debug.Log("Warning: Enemy ease mode not recognised - " + ObjectInfo.GetAttributeString("easeMode", "linear"));
            m_EaseMode = eEaseMode.linear;
        }

        m_bGravityPositive = ObjectInfo.GetAttributeBool("gravityPositive", true);
        if (!m_bGravityPositive)
        {
            // Ceiling enemies start 20 pixels higher, applied before InitDefaultValues copies the
            // start point into m_XY.
            m_StartY -= 20;
        }

        // This binds to Enemy's own private InitDefaultValues. Subclasses declare their own
        // private method of the same name and call it themselves after base.Create.
        InitDefaultValues();

        if (string.IsNullOrEmpty(pfbName) == false)
        {
            m_GameObject = GamePrefabStore.instance.CreatePrefab(pfbName, true);
            m_GameObject.transform.parent = ObjectRoot.transform;
            m_RenderSprite = m_GameObject.GetComponent(typeof(SimpleSprite)) as SimpleSprite;
        }
        else
        {
            m_GameObject = null;
            m_RenderSprite = null;
        }

        // Runs after the prefab exists so the Y flip can reach its transform; with no prefab it
        // returns early and neither flips nor moves m_XY.
        SetGravityPositive(m_bGravityPositive);
    }

    public virtual void PostCreate( Map BaseMap )
    {
        
    }

    public virtual void OnStageCompleted()
    {

    }

    public void Kill()
    {
        // Both prefabs go back to the store and the references are cleared, so
        // UpdateRenderPosition skips them afterwards.
        GamePrefabStore.instance.DestroyPrefab(m_GameObject);
        GamePrefabStore.instance.DestroyPrefab(m_GameObjectFX);
        m_GameObject = null;
        m_GameObjectFX = null;
    }

    public virtual bool Reset(Map BaseMap)
    {
        // Restores the start position stored by Create, then re-applies the ceiling flip and its
        // offset.
        InitDefaultValues();
        SetGravityPositive( m_bGravityPositive );

        return false;
    }

    void InitDefaultValues()
    {
        m_CurrentPlatform = null;
        m_CurrentSidePlatform = null;

        m_Direction = 1;
        m_bFacingRight = true;

        m_NumAnimFrames = 1;
        m_NumAnimFramesPerLine = 128;
        m_RenderZValue = 425.0f;

        m_OverrideAnimFrame = -1;

        m_FrameSizeU = 20;
        m_FrameSizeV = 20;

        m_bCurrentlyActive = false;

        m_XY = new Vector2(m_StartX, m_StartY);
        m_XY_VisualOffset = new Vector2(0.0f, 0.0f);
    }

    public virtual bool UpdateObject( Map BaseMap, Player CurPlayer, BBox PlayerBBox )
    {
        return false;
    }

    public virtual bool UpdateInactiveObject( Map BaseMap, Player CurPlayer, BBox PlayerBBox )
    {
        return false;
    }

    /// <summary>
    /// Returns true only when UpdateObject asks for the enemy to be removed; the result of
    /// UpdateInactiveObject is discarded.
    /// </summary>
    public bool Update(Map BaseMap, bool bMapActive)
    {
        bool bKillObject = false;

        Player CurPlayer = BaseMap.GetCurrentPlayer();
        BBox PlayerBBox = CurPlayer.GetBBox();

        const float mapKeepAliveDist_X = 700.0f; // The distance from the player in X within which this entity becomes active
        const float mapKeepAliveDist_Y = 350.0f; // The distance from the player in Y within which this entity becomes active

        if (bMapActive)
        {
            if (m_bAlwaysActive || m_bCurrentlyActive)
            {
                bKillObject = UpdateObject(BaseMap, CurPlayer, PlayerBBox);
            }
            else
            {
                Vector2 DiffVec = CurPlayer.GetPosition() - m_XY;
                // Activation uses a box, not a circle: e.g. a player 600 pixels away in X and 300
                // in Y activates the enemy, but UpdateObject first runs on the following call.
                if (Mathf.Abs(DiffVec.x) < mapKeepAliveDist_X && Mathf.Abs(DiffVec.y) < mapKeepAliveDist_Y)
                {
                    m_bCurrentlyActive = true;
                }
            }
        }
        else
        {
            UpdateInactiveObject(BaseMap, CurPlayer, PlayerBBox);
        }
        // The render position is refreshed on every call, including while the map is inactive or
        // the enemy has not yet activated.
        UpdateRenderPosition();

        return bKillObject;
    }

    public void UpdateRenderPosition()
    {
        UpdateSprite();

        if (m_GameObject != null)
        {
            // World Y grows downward, so it is negated for the scene and both axes are floored to
            // whole pixels; e.g. y = 10 and y = 10.5 both give a scene Y of -10.
            m_GameObject.transform.position = new Vector3(Mathf.Floor(m_XY.x + m_XY_VisualOffset.x), Mathf.Floor(-(m_XY.y + 0.01f + m_XY_VisualOffset.y)) + 1f, m_RenderZValue);

            if (m_GameObjectFX != null)
            {
                // The effect object ignores the visual offset, sits 20 pixels right and up of the
                // enemy and is 2 units further in Z; it is only placed while the main object
                // exists.
                m_GameObjectFX.transform.position = new Vector3(Mathf.Floor(m_XY.x) + 20.0f, Mathf.Floor(-(m_XY.y + 0.01f)) + 1f + 20.0f, m_RenderZValue + 2f);
            }
        }
    }

    void UpdateSprite()
    {
        if (m_RenderSprite == null)
            return;

        // A frame count of zero hides the prefabs instead of drawing, which also avoids the modulo
        // by zero below.
        if (m_NumAnimFrames == 0)
        {
            if (m_GameObject != null)
            {
                m_GameObject.SetActive(false);
            }

            if (m_GameObjectFX != null)
            {
                m_GameObjectFX.SetActive(false);
            }
            return;
        }

        // E.g. m_AnimFrame 13.7 with 8 frames gives frame 5 on row m_FrameV; with 200 frames and
        // 128 per line, frame 150 becomes frame 22 one row down.
        int FrameNum = ((int)m_AnimFrame) % m_NumAnimFrames;
        int	lineOffset = FrameNum / m_NumAnimFramesPerLine;
        FrameNum -= (lineOffset * m_NumAnimFramesPerLine);

        int U = m_FrameU;
        int V = m_FrameV + lineOffset;

        if (m_OverrideAnimFrame != -1)
        {
            // E.g. an override of -3 draws frame 3 on the row above m_FrameV.
            if (m_OverrideAnimFrame < -1)
            {
                V--;
                FrameNum = -m_OverrideAnimFrame;
            }
            else
            {
                FrameNum = m_OverrideAnimFrame;
            }
        }

        int EndU, EndV;
        // Facing right gives a negative width, which mirrors the sprite horizontally.
        if (m_bFacingRight)
        {
            U += (1 * FrameNum);
            U += 1;

            EndU = (U - 1);
            EndV = (V + 1);
        }
        else
        {
            U += (1 * FrameNum);

            EndU = (U + 1);
            EndV = (V + 1);
        }

        // The arguments are the lower-left pixel X and Y, then width and height. Facing left with
        // frame 3, m_FrameU 0, row 0 and 20-pixel frames gives (60, 19, 20, 20); facing right
        // gives (80, 19, -20, 20).
        m_RenderSprite.SetLowerLeftPixelAndDimensions((U * m_FrameSizeU), (EndV * m_FrameSizeV)-1, (EndU - U) * m_FrameSizeU, (EndV - V) * m_FrameSizeV);
    }



    protected float EaseT(float PosT, float EaseDuration, float TotalDuration)
    {
        // Linear mode returns the input unchanged. Otherwise a PosT in 0 to 1 follows a quadratic
        // ease-in-out curve, e.g. 0.25 gives 0.125 and 0.75 gives 0.875.
        if (m_EaseMode == eEaseMode.linear)
            return PosT;

        // Otherwise deal with easing
        float fRetVal = 0f;

        PosT *= 2f;
        if (PosT < 1f)
            fRetVal = 0.5f * PosT * PosT;
        else
        {
            PosT -= 1f;
            fRetVal = -0.5f * ((PosT) * (PosT - 2f) - 1f);
        }

        return fRetVal;
    }

    void SetGravityPositive(bool bPositive)
    {
        if (m_GameObject == null)
            return;

        m_bGravityPositive = bPositive;
        if (m_bGravityPositive)
        {
            m_GameObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        }
        else
        {
            m_GameObject.transform.localScale = new Vector3( 1.0f, -1.0f, 1.0f );
            // Flipping also moves m_XY up 20 pixels; because Reset re-runs this after
            // InitDefaultValues, the shift is applied again on every reset.
            m_XY.y -= 20;
        }
    }
}
