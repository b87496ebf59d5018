using System;
using UnityEngine;

// This is a custom script
public class Scorpion : Enemy
{           
    private int		m_RenderDirection;
    private float	m_WaitTimer;

    public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName)
    {        
        // Default construction
        base.Create (ObjectRoot, ObjectInfo,pfbName);                

        // Create member variables here
        InitDefaultValues();          
    }

    private void InitDefaultValues()
    {
        m_NumAnimFrames= 4;      // 4 Animation Frames
        m_FrameU = 0;               // Animation Row
        m_FrameV = 0;               // Animation Row
        m_WaitTimer= 0.0f;
        
        // Determine the direction to face and face that way
        m_RenderDirection = m_Direction;        
        m_AnimFrame= UnityEngine.Random.Range(0.0f, 100.0f);
    }

    public override bool Reset(Map BaseMap)
    {
        base.Reset(BaseMap);
        // Create member variables here
        InitDefaultValues();          
        return false;
    }

    // Updates the scorpion movement
     public override bool UpdateObject(Map BaseMap, Player CurPlayer, BBox PlayerBBox) 
     {
        UpdateScorpion(BaseMap, CurPlayer, PlayerBBox);
        BaseMap.AddEnemyPosition(m_XY);
        return false;
     }

    private void UpdateScorpion(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        float	fTime= 1.0f / 60.0f;   // Approximate time

        // Target x/y
        float	x= m_XY.x;
        float	y= m_XY.y;
        float	fSpeed= 125;
        bool	switchDir= false;
        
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
        m_AnimFrame+= (fTime * 10.0f);

        // Are we even on the floor?
        if ((BaseMap.GetPoint(null, m_XY.x + 20, m_XY.y + 1, eCollisionLayer.Foreground, 0) & (uint)(Map.COLLISION_BITS.COLLIDING)) != 0)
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
                for (int i= -3; i< 3; i++)
                {
                    float	testY= y + i;

                    if ((BaseMap.GetPoint(null, ((x + 20)), testY, eCollisionLayer.Foreground, 0) & (uint)(Map.COLLISION_BITS.BLOCKED)) != 0 && (hasMovedSafe== false))
                    {
                        y = testY;
                        hasMovedSafe = true;

                        break;
                    }
                }

                // Try and find a blocker in front of us - don't treat the floor as a blocker
                float	fOffset= m_Direction*14;
                // The wall probe is 19 below y, deeper than the rat's, which fits this sprite's
                // height.
                if ((BaseMap.GetPoint(null, (x + 20) + fOffset, y + 19, eCollisionLayer.Foreground, 0) & (uint)(Map.COLLISION_BITS.COLLIDING)) != 0)
                {
                    // We hit a wall, don't move safe
                    hasMovedSafe= false;                     
                }

                if (hasMovedSafe== true)
                {
                    // Test to see if we have reached the end of the route
                    if (m_Direction> 0)
                    {
                        // Test for floors ahead
                        uint	rightFloor= BaseMap.GetPoint(x + 40, m_XY.y - 16, eCollisionLayer.Foreground);
                        if ((rightFloor & (uint)(Map.COLLISION_BITS.BLOCKED)) != 0)
                        {
                            m_WaitTimer= 0.4f;
                            hasMovedSafe= false;
                        }
                    }
                    else
                    {
                        // Test for floors ahead
                        uint	leftFloor= BaseMap.GetPoint(x, m_XY.y-16, eCollisionLayer.Foreground);
                        if ((leftFloor & (uint)(Map.COLLISION_BITS.BLOCKED)) != 0)
                        {
                            m_WaitTimer= 0.4f;
                            hasMovedSafe= false;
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
                                            
                // Test if the player is close behind and stop to turn towards them
                BBox	playerAwareBBox= new BBox();

                // Check if the player is near the scorpion
                if (m_Direction> 0)
                {
                    // The box covers 160 units behind the scorpion; a hit stops it and starts the
                    // 0.4 s turn toward the player.
                    playerAwareBBox.Set(x - 160, y, 140, -20);
                }
                else
                {
                    playerAwareBBox.Set(x + 20, y, 160, -20);
                }

                if ((playerAwareBBox.IsIntersecting(PlayerBBox) == true) && (CurPlayer.IsKilled() == false))
                {
                    m_WaitTimer= 0.4f;
                    hasMovedSafe= false;     
                }
            }
            else
            {
                // See if the Player has just walked infront of the eyes and point at them
                BBox	playerAwareBBox= new BBox();
                
                // Check if the player is near the scorpion
                if (m_Direction< 0)
                {
                    playerAwareBBox.Set(x - 160, y, 140, -20);
                }
                else
                {
                    playerAwareBBox.Set(x + 20, y, 160, -20);
                }
                
                if ((playerAwareBBox.IsIntersecting(PlayerBBox) == true) && (CurPlayer.IsKilled() == false))
                {
                    switchDir= true;     
                }

                if (switchDir== true)
                {
                    // The reset comes before the decrement, so a continued sighting holds the
                    // timer just under 0.4, on the first turn frame.
                    m_WaitTimer= 0.4f;
                }
                
                // Wait some more
                m_WaitTimer-= fTime;
    
                // See if we have just elapsed the wait, flip and reset the wait to 0
                int		crinklyFrame= 0;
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
                    crinklyFrame= (int)(m_WaitTimer*5f*4f);
                    if (crinklyFrame> 3)
                    {
                        crinklyFrame= 3;
                    }

                    // Crinkly furry time
                    m_OverrideAnimFrame= 5 + crinklyFrame;
                }
                else if (m_WaitTimer<= 0.4f)
                {
                    // Crinkly furry anim
                    crinklyFrame= (int)((0.4f - m_WaitTimer)*5f*4f);
                    if (crinklyFrame> 3)
                    {
                        crinklyFrame= 3;
                    }
                    m_OverrideAnimFrame= 5 + crinklyFrame;
                }
                else
                {
                    // PUp the override anim so we use the walking frames now
                    m_OverrideAnimFrame= -1;
                }
            }

            // Test for collision with bbox enemy will be 31 by 20
            BBox	hitBox= new BBox(m_XY.x + 4, m_XY.y - 20, 31, 20);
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
}
