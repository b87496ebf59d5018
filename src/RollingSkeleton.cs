using System;
using System.Collections.Generic;
using UnityEngine;

// This is a custom script
public class RollingSkeleton : Enemy
{    
    protected enum eDirection
    {
        right,
        left
    }    

    protected eDirection	m_SpawnDirection;
    private int		m_RenderDirection;
    protected bool	m_DynamicCollision;
    private float	m_WaitTimer;
    protected bool	m_bIsRolling;
    private float	m_RollingRotation;

    // Keep a handle on any platforms, so we can align ourselves to them properly - shouldnt' be too big of an array
    List<DynamicComponent>	m_NearbyPlatforms;
    protected float		m_PlayerVisibleTimer;

    public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName)
    {        
        // Default construction
        base.Create (ObjectRoot, ObjectInfo,pfbName);                

        m_DynamicCollision= ObjectInfo.GetAttributeBool("dynamicCollision", false);

        try
        {
            m_SpawnDirection= (eDirection) Enum.Parse(typeof(eDirection), ObjectInfo.GetAttributeString("spawnDirection", "right"), true);
        }
        catch
        {
            Debug.Log("Warning: Enemy direction type not recognised - " + ObjectInfo.GetAttributeString("spawnDirection", "right") );
            m_SpawnDirection= eDirection.right;
        }
        
        // Create member variables here
        InitDefaultValues();          
    }

    private void InitDefaultValues()
    {
        m_NumAnimFrames= 8;      // 8 Animation Frames
        m_FrameU = 0;               // Animation Row
        m_FrameV = 0;               // Animation Row
        m_WaitTimer= 0.0f;
        
        if (m_bIsRolling== true)
        {
            if (m_RenderSprite.anchor!= SpriteRoot.ANCHOR_METHOD.BOTTOM_LEFT)
            {
                m_RenderSprite.SetAnchor(SpriteRoot.ANCHOR_METHOD.BOTTOM_LEFT);
            }
            m_XY_VisualOffset.x= m_XY_VisualOffset.y= 0;
        }
        m_bIsRolling= false;
        m_RollingRotation= 0.0f;
    
        // Determine the direction to face and face that way
        m_RenderDirection = m_Direction;                       
        m_AnimFrame= UnityEngine.Random.Range(0.0f, 100.0f);
        m_PlayerVisibleTimer= 0.0f;
        // Clears any leftover roll rotation on reset.
        m_GameObject.transform.eulerAngles= new Vector3(0, 0, 0);

        if (m_SpawnDirection== eDirection.right)
        {
            m_bFacingRight= true;
            m_Direction= 1;
        }
        else
        {
            m_Direction= -1;
            m_bFacingRight= false;
        }
        
        m_RenderDirection= m_Direction;
    }

    public override void PostCreate(Map BaseMap)
    {
        // See if we are on a platform
        if (m_DynamicCollision== true)
        {
            DynamicComponent	dynamicComp= null;

            float fppInc = 3.0f;
            for (float fpp= 1.0f; fpp< 60.0f; fpp+= fppInc)
            {
                uint	bits= BaseMap.GetPoint(m_XY.x + 20, m_XY.y + fpp, ref dynamicComp, eCollisionLayer.Foreground, null);

                // See if we have a blocked
                if ((bits & (uint)(Map.COLLISION_BITS.BLOCKED)) != 0)
                {
                    m_NearbyPlatforms= new List<DynamicComponent>();
                    m_NearbyPlatforms.Add(dynamicComp);

                    break;
                }
            }
        }
    }

    public override bool Reset(Map BaseMap)
    {
        base.Reset(BaseMap);
        // Create member variables here
        InitDefaultValues();          
        return false;
    }

    // Updates the skeleton movement
     public override bool UpdateObject(Map BaseMap, Player CurPlayer, BBox PlayerBBox) 
     {
        UpdateRollingSkeleton(BaseMap, CurPlayer, PlayerBBox);
        BaseMap.AddEnemyPosition(m_XY);
        return false;
     }   

    private void UpdateRollingSkeleton(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        float	fTime= 1.0f / 60.0f;   // Approximate time

        // Target x/y
        float	x= m_XY.x;
        float	y= m_XY.y;
        float	fSpeed= 95;
        
        // Test to see if we can move forwards - test the collision map
        if (m_bIsRolling== true)
        {
            // Double speed
            fSpeed*= 2.0f;
        }
        
        if (m_Direction> 0)
        {
            x+= fSpeed*fTime;	
        }
        else
        {
            x-= fSpeed*fTime;
        }

        // Animate the UV frame
        m_AnimFrame+= (fTime * 17.0f);

        // See any movement on our platform
        if (m_NearbyPlatforms!= null)
        {
            Vector2	platformMovement= m_NearbyPlatforms[0].GetMovementLastUpdate();

            // Add to object Pos directly, which don't want to affect the target x/y
            m_XY+= platformMovement;

            // Also apply to update
            x+= platformMovement.x;
            y+= platformMovement.y;
        }

        // Are we even on the floor?
        if ((BaseMap.GetPoint(m_NearbyPlatforms, m_XY.x + 20, m_XY.y + 1, eCollisionLayer.Foreground, 0) & (uint)(Map.COLLISION_BITS.COLLIDING)) != 0)
        {
            // Move up the gap
            m_XY.y+= 1.0f;
        }
        else
        {
            // See if we have waited long enough
            if (m_WaitTimer<= 0)
            {
                // Test for floors infront
                bool	hasMovedSafe= false;
                // Unlike the rat, this loop has no break: the lowest-offset floor hit sets y, but
                // a wall probe at testY+6 on any of the six rows still cancels the move.
                for (int i= -3; i< 3; i++)
                {
                    float	testY= y + i;

                    if ((BaseMap.GetPoint(m_NearbyPlatforms, ((x + 20)), testY, eCollisionLayer.Foreground, 0) & (uint)(Map.COLLISION_BITS.BLOCKED)) != 0 && (hasMovedSafe== false))
                    {
                        y = testY;
                        hasMovedSafe = true;
                    }
                    
                    // Try and find a blocker in front of us			
                    float	fOffset= m_Direction*14;
                    if ((BaseMap.GetPoint(m_NearbyPlatforms, (x + 20) + fOffset, testY + 6, eCollisionLayer.Foreground, 0) & (uint)(Map.COLLISION_BITS.COLLIDING)) != 0)
                    {
                        // We hit a wall, don't move safe
                        hasMovedSafe= false;   
                    }
                }

                if (hasMovedSafe== true)
                {
                    // Test to see if we have reached the end of the route
                    if (m_Direction> 0)
                    {
                        // Test for floors ahead
                        uint	rightFloor= BaseMap.GetPoint(x + 38, m_XY.y - 16, eCollisionLayer.Foreground);
                        if ((rightFloor & (uint)(Map.COLLISION_BITS.BLOCKED)) != 0)
                        {
                            hasMovedSafe= false;
                            m_WaitTimer= 0.4f;
                        }
                    }
                    else
                    {
                        // Test for floors ahead
                        uint	leftFloor= BaseMap.GetPoint(x + 2, m_XY.y-16, eCollisionLayer.Foreground);
                        if ((leftFloor & (uint)(Map.COLLISION_BITS.BLOCKED)) != 0)
                        {
                            hasMovedSafe= false;
                            m_WaitTimer= 0.4f;
                        }
                    }
                }
                else
                {
                    // Wait some more
                    m_WaitTimer= 0.4f;
                }

                if (hasMovedSafe== true)
                {
                    m_XY.x= x;
                    m_XY.y= y;
                }

                // A roll ends the first time the move is blocked or the route ends; the anchor,
                // rotation and visual offset are put back so the standing sprite lines up again.
                if (m_bIsRolling== true)
                {
                    if (hasMovedSafe== false)
                    {
                        m_bIsRolling= false;

                        // The anchor is only changed when it differs, so it is not reset every
                        // update.
                        if (m_RenderSprite.anchor!= SpriteRoot.ANCHOR_METHOD.BOTTOM_LEFT)
                        {
                            m_RenderSprite.SetAnchor(SpriteRoot.ANCHOR_METHOD.BOTTOM_LEFT);
                        }
                        m_GameObject.transform.eulerAngles= new Vector3(0, 0, 0);
                        m_XY_VisualOffset.x= m_XY_VisualOffset.y= 0;
                    }
                    else
                    {
                        // Frame 8 is the rolling frame, just after the 8 walking frames.
                        m_OverrideAnimFrame= 8;

                        if (m_RenderSprite.anchor!= SpriteRoot.ANCHOR_METHOD.MIDDLE_CENTER)
                        {
                            m_RenderSprite.SetAnchor(SpriteRoot.ANCHOR_METHOD.MIDDLE_CENTER);
                        }
                        if (m_Direction< 0)
                        {
                            // 1100 degrees per second, turning clockwise when moving right.
                            m_RollingRotation+= 1100 * fTime;
                        }
                        else
                        {
                            m_RollingRotation-= 1100 * fTime;
                        }
                        m_GameObject.transform.eulerAngles= new Vector3(0, 0, m_RollingRotation);

                        // The visual offset moves the middle-centre pivot onto the body, which
                        // keeps the sprite in place while it rotates.
                        m_XY_VisualOffset.x= 17;
                        m_XY_VisualOffset.y= -18;
                    }
                }
                else
                {
                    m_OverrideAnimFrame= -1;

                    // Test if the player is close infront and run at them for a short while
                    BBox	playerAwareBBox= new BBox();

                    // Check if the player is near the skeleton
                    if (m_Direction< 0)
                    {
                        // The sight box reaches 200 units ahead (180 wide, starting 200 back, when
                        // facing left) and 20 upward from the feet.
                        playerAwareBBox.Set(x - 200, y, 180, -20);
                    }
                    else
                    {
                        playerAwareBBox.Set(x + 20, y, 200, -20);
                    }

                    if ((playerAwareBBox.IsIntersecting(PlayerBBox) == true) && (CurPlayer.IsKilled() == false))
                    {
                        // Seeing the player only starts the timer; once started it keeps counting
                        // even if the player leaves, so any glimpse leads to a roll about 0.3 s
                        // later.
                        if (m_PlayerVisibleTimer<= 0)
                        {
                            m_PlayerVisibleTimer+= fTime;
                        }
                    }

                    if (m_PlayerVisibleTimer> 0)
                    {
                        // Count up how long we are visible to player
                        m_PlayerVisibleTimer+= fTime;
                    }

                    // Turn on Rolling skeleton mode if we have seen the player for a bit
                    if (m_PlayerVisibleTimer> 0.3f)
                    {
                        m_PlayerVisibleTimer= 0.0f;
                        m_bIsRolling= true;
                    }
                }

            }
            else
            {
                // Wait some more
                m_WaitTimer-= fTime;
    
                // See if we have just elapsed the wait, flip and reset the wait to 0
                if (m_WaitTimer<= 0.0f)
                {
                    m_WaitTimer= 0.0f;
                    m_Direction= -m_Direction;
                    m_RenderDirection= m_Direction;

                    // Reset the animation frame and stop tail wagging
                    m_OverrideAnimFrame= -1;
                    m_AnimFrame= 0;
                }
                else if (m_WaitTimer< 0.1f)
                {
                    m_RenderDirection= -m_Direction;

                    // Tail wagging (backwards)
                    m_OverrideAnimFrame= 9;
                }
                else if (m_WaitTimer< 0.17f)
                {
                    m_RenderDirection= -m_Direction;

                    // tail wagging (backwards)
                    m_OverrideAnimFrame= 10;
                }
                else if (m_WaitTimer< 0.25f)
                {
                    // tail wagging
                    m_OverrideAnimFrame= 11;
                }
                else if (m_WaitTimer< 0.32f)
                {
                    // tail wagging (backwards)
                    m_OverrideAnimFrame= 10;
                }
                else if (m_WaitTimer< 0.38f)
                {
                    // tail wagging
                    m_OverrideAnimFrame= 9;
                }
                else
                {
                    // PUp the override anim so we use the walking frames now
                    m_OverrideAnimFrame= -1;
                }
            }

            // Test for collision with bbox enemy will be 17 by 34
            BBox	hitBox= new BBox(m_XY.x + 9, m_XY.y - 34, 17, 34);
            if (PlayerBBox.IsIntersecting(hitBox)== true)
            {
                CurPlayer.SetPlayerKilled(eKilledReason.Enemy, null);
            }                        
        }

        // Face the right direction        
        if (m_RenderDirection> 0)
        {
            m_bFacingRight= true;
        }
        else
        {
            m_bFacingRight= false;
        }
    }
    public override bool UpdateInactiveObject(Map BaseMap, Player CurPlayer, BBox PlayerBBox) 
     {
        // Platform riding while inactive also depends on m_bGravityPositive.
        if (m_bGravityPositive == true && m_NearbyPlatforms!= null)
        {
            Vector2	platformMovement= m_NearbyPlatforms[0].GetMovementLastUpdate();
            // Add to object Pos directly, which don't want to affect the target x/y
            m_XY+= platformMovement;
        }

        return false;
     }
}
