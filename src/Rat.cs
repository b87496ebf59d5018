using System;
using System.Collections.Generic;
using UnityEngine;

// This is a custom script
public class Rat : Enemy
{    
    protected enum eDirection
    {
        right,
        left
    }    

    protected eDirection	m_SpawnDirection;
    private int		m_RenderDirection;
    protected bool	m_DynamicCollision;
    protected bool	m_CanJump;
    protected bool	m_IsJumping;
    protected float	m_JumpingLandY;
    protected float	m_JumpingAccel;
    private float	m_WaitTimer;

    // Keep a handle on any platforms, so we can align ourselves to them properly - shouldnt' be too big of an array
    List<DynamicComponent>	m_NearbyPlatforms;

    public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName)
    {        
        // Default construction
        base.Create (ObjectRoot, ObjectInfo,pfbName);                

        m_DynamicCollision= ObjectInfo.GetAttributeBool("dynamicCollision", false);
        m_CanJump= ObjectInfo.GetAttributeBool("canJump", false);

        // Parsing ignores case; any unknown value is logged and falls back to right.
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
        m_NumAnimFrames= 6;      // 6 Animation Frames
        m_FrameU = 0;               // Animation Row
        m_FrameV = 0;               // Animation Row
        m_IsJumping = false;
        m_WaitTimer= 0.0f;
        // A random phase keeps rats from animating in step.
        m_AnimFrame= UnityEngine.Random.Range(0.0f, 100.0f);
                                   
        // Determine the direction to face and face that way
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
        // m_Direction drives movement and m_RenderDirection drives facing; they differ only during
        // the turn animation.
        m_RenderDirection= m_Direction;        
    }

    /// <summary>
    /// Probes up to about 60 units below the front of the body (x+20) for a blocking tile, keeping
    /// the first platform found so the rat can ride it.
    /// </summary>
    public override void PostCreate(Map BaseMap)
    {
        // See if we are on a platform
        if (m_DynamicCollision== true)
        {
            DynamicComponent	dynamicComp= null;

            float fppInc = 3.0f;
            // 3-unit steps, so a floor thinner than 3 units can be missed.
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
        
        InitDefaultValues();          
        return false;
    }

    // Updates the rat movement
     public override bool UpdateObject(Map BaseMap, Player CurPlayer, BBox PlayerBBox) 
     {
        UpdateRat(BaseMap, CurPlayer, PlayerBBox);
        BaseMap.AddEnemyPosition(m_XY);
        return false;
     }

    private void UpdateRat(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        float	fTime= 1.0f / 60.0f;   // Approximate time

        // Target x/y
        float	x= m_XY.x;
        float	y= m_XY.y;
        // Both branches give 1.8, so canJump does not change speed: 75*1.8 = 135 units per second.
        float	fSpeedMultiplier= 1.8f;
        
        if (m_CanJump== true)
        {
            fSpeedMultiplier= 1.8f;
        }

        float	fSpeed= 75 * fSpeedMultiplier;

        // Test to see if we can move forwards - test the collision map
        if (m_Direction> 0)
        {
            x+= fSpeed*fTime;	
        }
        else
        {
            x-= fSpeed*fTime;
        }

        // Animate the UV frame
        m_AnimFrame+= (fTime * 9.0f * fSpeedMultiplier);

        // See any movement on our platform
        if (m_NearbyPlatforms!= null)
        {
            // Only the first platform is followed; the list is only ever created with one entry.
            Vector2	platformMovement= m_NearbyPlatforms[0].GetMovementLastUpdate();

            // Add to object Pos directly, which don't want to affect the target x/y
            m_XY+= platformMovement;

            // Also apply to update
            x+= platformMovement.x;
            y+= platformMovement.y;
        }

        // Are we even on the floor?
        if (m_IsJumping== false && (BaseMap.GetPoint(m_NearbyPlatforms, m_XY.x + 20, m_XY.y + 1, eCollisionLayer.Foreground, 0) & (uint)(Map.COLLISION_BITS.COLLIDING)) != 0)
        {
            // Move up the gap
            m_XY.y+= 1.0f;
        }
        else
        {
            // See if we have waited long enough
            if (m_WaitTimer<= 0)
            {
                if (m_IsJumping== true)
                {
                    // The jump starts at a negative (upward) velocity; each update it is damped by
                    // 0.98 and gravity of 0.4 is added, until y passes the take-off height, which
                    // is then used as the landing height.
                    y+= m_JumpingAccel;
                    m_JumpingAccel*= 0.98f;
                    m_JumpingAccel+= 0.400f;
    
                    if (y> m_JumpingLandY)
                    {
                        y= m_JumpingLandY;
                        m_IsJumping= false;
                    }

                    m_XY.x= x;
                    m_XY.y= y;

                    // Use the jumping sprite
                    m_OverrideAnimFrame= 5;
                }
                else
                {
                    
                    // Work out which sprite to use - walking or jump
                    m_OverrideAnimFrame= -1;

                    // Test for floors infront
                    bool	hasMovedSafe= false;
                    // Looks for floor from 3 above to 2 below the current y, so steps of up to 3
                    // units are followed; the first hit wins.
                    for (int i= -3; i< 3; i++)
                    {
                        float	testY= y + i;
    
                        // The hasMovedSafe test is redundant here because of the break.
                        if ((BaseMap.GetPoint(m_NearbyPlatforms, ((x + 20)), testY, eCollisionLayer.Foreground, 0) & (uint)(Map.COLLISION_BITS.BLOCKED)) != 0 && (hasMovedSafe== false))
                        {
                            y = testY;
                            hasMovedSafe = true;
    
                            break;
                        }
                    }

                    // Try and find a blocker in front of us - don't treat the floor as a blocker
                    float	fOffset= m_Direction*14;
                    // The wall probe sits 14 ahead and 9 below y; hitting it cancels any step-up
                    // found above.
                    if ((BaseMap.GetPoint(m_NearbyPlatforms, (x + 20) + fOffset, y + 9, eCollisionLayer.Foreground, 0) & (uint)(Map.COLLISION_BITS.COLLIDING)) != 0)
                    {
                        // We hit a wall, don't move safe
                        hasMovedSafe= false;

                        // See if we can jump, and find a suitable space to land on
                        if (m_CanJump== true)
                        {                                    
                            // Test for a wall ahead in 8? steps directly forward
                            if ((BaseMap.GetPoint(m_NearbyPlatforms, (x + 20) + (fOffset * 8.3f), y - 3, eCollisionLayer.Foreground, 0) & (uint)(Map.COLLISION_BITS.COLLIDING)) != 0 &&
                                (BaseMap.GetPoint(m_NearbyPlatforms, (x + 20) + (fOffset * 8.3f), y + 3, eCollisionLayer.Foreground, 0) & (uint)(Map.COLLISION_BITS.BLOCKED)) != 0)
                            {
                                    hasMovedSafe= true;
                                    m_IsJumping= true;
                                    m_JumpingLandY= y;

                                // Cheap and nasty hack - if the floor is high - so lower the jump height
                                if ((BaseMap.GetPoint(m_NearbyPlatforms, (x + 20) + (fOffset * 5.5f), y + 3, eCollisionLayer.Foreground, 0) & (uint)(Map.COLLISION_BITS.BLOCKED)) != 0)
                                {
                                    // Jump a bit
                                    m_JumpingAccel= -6.9f;
                                }
                                else
                                {
                                    // Jump high
                                    m_JumpingAccel= -10.8f;
                                }
                            }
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
                }
            }
            else
            {
                // Wait some more
                m_WaitTimer-= fTime;
    
                // See if we have just elapsed the wait, flip and reset the wait to 0
                int		crinklyFrame= 0;
                // The turn wait lasts 0.4 s; in the second half (below 0.2) the rat faces the new
                // way before it moves.
                if (m_WaitTimer<= 0.0f)
                {
                    m_WaitTimer= 0.0f;
                    m_Direction= -m_Direction;
                    m_RenderDirection= m_Direction;

                    // Reset the animation frame and stop crinkly furry anim
                    m_OverrideAnimFrame= -1;
                    m_AnimFrame= 0;
                }
                else if (m_WaitTimer< 0.2f)
                {
                    m_RenderDirection= -m_Direction;

                    // Crinkly furry anim (backwards)
                    crinklyFrame= (int)(m_WaitTimer*5f*5f);
                    if (crinklyFrame> 5)
                    {
                        crinklyFrame= 5;
                    }

                    // Crinkly furry time
                    m_OverrideAnimFrame= 6 + 1 + crinklyFrame;
                }
                else if (m_WaitTimer<= 0.4f)
                {
                    // Crinkly furry anim
                    crinklyFrame= (int)((0.4f - m_WaitTimer)*5f*5f);
                    if (crinklyFrame> 5)
                    {
                        crinklyFrame= 5;
                    }
                    m_OverrideAnimFrame= 6 + 1 + crinklyFrame;
                }
                else
                {
                    // PUp the override anim so we use the walking frames now
                    m_OverrideAnimFrame= -1;
                }
            }

            // Test for collision with bbox enemy will be 32 by 21
            BBox	hitBox= new BBox(m_XY.x + 2, m_XY.y - 21, 32, 21);
            if (PlayerBBox.IsIntersecting(hitBox)== true)
            {
                CurPlayer.SetPlayerKilled(eKilledReason.Enemy, null);
            }                        
        }

        // Face the right direction - if we are facing the wrong direction, then flip it, don't do rotation
        if (m_RenderDirection> 0)
        {
            m_bFacingRight= true;
        }
        else
        {
            m_bFacingRight= false;
        }        
    }

    /// <summary>
    /// While inactive the rat still rides its platform so it stays in place on it.
    /// </summary>
    public override bool UpdateInactiveObject(Map BaseMap, Player CurPlayer, BBox PlayerBBox) 
     {
        // See any movement on our platform
        if (m_NearbyPlatforms!= null)
        {
            Vector2	platformMovement= m_NearbyPlatforms[0].GetMovementLastUpdate();

            // Add to object Pos directly, which don't want to affect the target x/y
            m_XY+= platformMovement;
        }
        return false;
     }
}
