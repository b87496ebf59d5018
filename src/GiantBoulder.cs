/*
 * Runs giant boulders as two kinds of enemy in one class. A giantBoulder spawner counts down
 * spawnDelay and then asks the map to spawn a giantBoulderInstance, whose launch velocity is built
 * from spawnAngle and spawnVelocity. The instances fall, bounce and roll. On each step an instance
 * applies gravity, probes three points on its rim for contact, lifts itself out of the ground,
 * redirects and damps its vertical speed, and returns true when it should be removed, creating an
 * explosion effect if the player is near. An instance takes nothing from its spawner except the
 * attributes copied onto the new object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GiantBoulder : Enemy 
{
    protected  Vector2  m_StartBoulderVel      = new Vector2(0, 0);
    protected float     m_BoulderSpawnCountdown;
    protected float     m_BoulderCurrentTimer;
    protected float     m_BoulderSpawnAngle;
    protected float     m_BoulderSpawnVelocity;
    protected Vector2   m_BoulderStartXY;
    protected Vector2   m_BoulderVel;
    protected float     m_BoulderRotation;
	protected bool		m_DynamicCollision;
	private List<DynamicComponent>	m_NearbyPlatforms;
	


    override public void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName)
    {
        base.Create(ObjectRoot, ObjectInfo, pfbName);

        m_BoulderSpawnCountdown     = ObjectInfo.GetAttributeFloat("spawnDelay", 1.0f);
        m_BoulderSpawnAngle         = ObjectInfo.GetAttributeFloat("spawnAngle", 0.0f);
        m_BoulderSpawnVelocity      = ObjectInfo.GetAttributeFloat("spawnVelocity", 0.0f);
    
        m_StartBoulderVel.x         = ObjectInfo.GetAttributeFloat("boulderVelocityX", 0.0f);
        m_StartBoulderVel.y         = ObjectInfo.GetAttributeFloat("boulderVelocityY", 0.0f);
		m_DynamicCollision			= ObjectInfo.GetAttributeBool("dynamicCollision", false);

        m_FrameSizeU = 60;
        m_FrameSizeV = 60;

        InitDefaultValues();
    }

    void InitDefaultValues()
    {
        m_BoulderRotation   = UnityEngine.Random.Range(0.0f, 360.0f);
        m_BoulderVel        = new Vector2(m_StartBoulderVel.x, m_StartBoulderVel.y);
        // The start position marks the centre of the 50-unit zone around the spawn point in which
        // edge and floor checks are skipped.
        m_BoulderStartXY    = m_XY;
        m_BoulderCurrentTimer = 0.0f;
       
        switch(m_Type)
        {
        case eType.giantBoulder:
        case eType.giantBoulderInstance:
            m_NumAnimFrames = 1;
            m_FrameU = 0;
            m_FrameV = 0;

            // The centred anchor makes the per-frame z rotation spin the sprite about its middle.
            m_RenderSprite.anchor = SpriteRoot.ANCHOR_METHOD.MIDDLE_CENTER;
            break;            
        }
		
		
		m_RenderZValue = 427;
    
    }

    public override bool Reset(Map BaseMap)
    {          
        base.Reset(BaseMap);

        // Only the spawner reinitialises on reset; an instance returns true instead.
        if(m_Type == eType.giantBoulder)
        {
            InitDefaultValues();
        }
        else
        {
            return true; 
        }


        return false;
    }
      
    public override bool UpdateObject(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        bool hasDestroyed = false;
        
        switch(m_Type)
        {
        case eType.giantBoulder:
            UpdateBoulder(BaseMap, CurPlayer, PlayerBBox);
            break;
        case eType.giantBoulderInstance:
            hasDestroyed = UpdateBoulderInstance(BaseMap, CurPlayer, PlayerBBox);
            break;
        }

        if(m_Type == eType.giantBoulderInstance)
        {
                  // Instances write their accumulated rotation to the transform every frame, and
                  // the spawner is never rotated.
                  m_GameObject.transform.eulerAngles = new Vector3(0,0,m_BoulderRotation);
        }

        return hasDestroyed;
    }


    bool UpdateBoulderInstance(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    { 
		bool shouldDestroy = false;
		
        float deltaTime = 1.0f / 60.0f;
        
        float newX = m_XY.x;
        float newY = m_XY.y;
        
        //Gravity
        m_BoulderVel.y += 5.81f * deltaTime;
        // Velocity is in units per frame and y grows downward, so gravity adds 5.81/60, about
        // 0.097, per frame; moving right turns the sprite by -1.25 degrees per unit of x speed.
        m_BoulderRotation -= m_BoulderVel.x * 1.25f;
        
        newX += m_BoulderVel.x;
        newY += m_BoulderVel.y;

        float Dist = (m_XY - m_BoulderStartXY).magnitude;
        // Once a boulder is more than 50 units from its spawn point, one moving sideways faster
        // than 0.1 probes 72 units ahead and 9 below its centre, and if that probe's lowest flag
        // bit is clear the boulder is marked for removal.
        if( Dist > 50.0f)
        {
            if( m_BoulderVel.x > 0.1f)
            {
                if( (BaseMap.GetPoint( m_NearbyPlatforms, newX + 72.0f, newY + 9.0f, eCollisionLayer.Foreground, 0.0f) & 1u) == (uint)0 )
                {
                    shouldDestroy = true;
                }
            }
            else if( m_BoulderVel.x < -0.1f)
            {
                if( (BaseMap.GetPoint( m_NearbyPlatforms, newX - 72.0f, newY + 9.0f, eCollisionLayer.Foreground, 0.0f) & 1u) == (uint)0 )
                {
                    shouldDestroy = true;
                }
            }		
        }
        
       
        if( !shouldDestroy)
        {
	        int hitFloorIndex = IsBoulderHittingFloor(BaseMap, newX, newY);
			// The floor response is also suppressed inside that 50-unit zone.
			if( Dist <= 50.0f ) 
				hitFloorIndex = -1;
			
	        if(hitFloorIndex != -1)
	        {
	            float found = 0;
	            // Tries lifting the contact probe by 1 to 5 units and keeps the last lift whose
	            // second flag bit is set; if lifts 2 and 3 both match, the boulder rises 3 units.
	            for(int i = 1; i < 6; i++)
	            {
	                switch(hitFloorIndex)
	                {
	                    case 0:
	                        if((BaseMap.GetPoint( m_NearbyPlatforms, newX + 18.0f - 60.0f, newY + 42.0f - (float)i, eCollisionLayer.Foreground, 0.0f) & 2u) != 0)
	                        {
	                            found = -(float)i;
	                        }
	                        break;
	                    case 1:                    
	                        if((BaseMap.GetPoint( m_NearbyPlatforms, newX + 60.0f - 60.0f, newY + 60.0f - (float)i, eCollisionLayer.Foreground, 0.0f) & 2u) != 0)
	                        {
	                            found = -(float)i;
	                        }
	                        break;
	                    case 2:                    
	                        if((BaseMap.GetPoint( m_NearbyPlatforms, newX + 102.0f - 60.0f, newY + 42.0f - (float)i, eCollisionLayer.Foreground, 0.0f) & 2u) != 0)
	                        {
	                            found = -(float)i;
	                        }
	                        break;
	                }
	            }
	
	            newY += found;
	            
	            // A hit on the lower-left probe (index 0) adds 40% of the vertical speed to x, and
	            // a lower-right hit subtracts it, turning part of the fall into sideways roll.
	            if(hitFloorIndex == 0)
	            {
	                m_BoulderVel.x += m_BoulderVel.y * 0.4f;           
	            }
	            if(hitFloorIndex == 2)
	            {
	                m_BoulderVel.x -= m_BoulderVel.y * 0.4f;   
	            }
	            
	            // The bounce reverses the vertical speed and keeps 32% of it: falling at 10 per
	            // frame becomes -3.2.
	            m_BoulderVel.y = -m_BoulderVel.y * 0.32f;
	        }
		}
        
		
		m_XY.x = newX;
        m_XY.y = newY;

		// With dynamicCollision set, reaching a boulderStop trigger also removes the boulder.
		if(	m_DynamicCollision && BaseMap.HasHitTrigger( newX, newY, Trigger.eMode.boulderStop) )
		{
			shouldDestroy = true;
		}
		
		// The player dies on overlap with a 60-unit circle around the centre, even on the frame
		// the boulder is removed.
		BCircle BoulderBBox = new BCircle( m_XY.x, m_XY.y, 60.0f);
        if( PlayerBBox.IsIntersecting(BoulderBBox) )
        {
            CurPlayer.SetPlayerKilled(eKilledReason.Enemy, null);
        }    
		if(shouldDestroy )
		{
			float DistSqr = Helpers.Vector2DistanceSqr( CurPlayer.GetPosition(), m_XY);
			// The explosion effect is created only within 950 units of the player, with the
			// distances compared as squares so no square root is needed.
			if( DistSqr < (950.0f*950.0f))
			{
				Vector3 FXPos = m_GameObject.transform.position;
				FXPos.z = 450.0f;
				GameObject ExplosionFX = GamePrefabStore.instance.CreatePrefab("BoulderExplosionFXSmokeLarge", false);
				ExplosionFX.transform.position = FXPos;
			}
		}
		
		return shouldDestroy;
    }
    
    void UpdateBoulder(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {        
        float deltaTime = 1.0f / 60.0f;
        
        // The timer starts at 0 and a boulder spawns only once it goes negative, so the first
        // boulder appears on the second update and later ones follow roughly every spawnDelay
        // seconds.
        if(m_BoulderCurrentTimer < 0.0f)
        {
            m_BoulderCurrentTimer = m_BoulderSpawnCountdown;
            
            
            LevelComponentObject NewBoulder = new LevelComponentObject();
            // The spawn position is halved when copied onto the new object.
            NewBoulder.m_X = m_StartX / 2;
            NewBoulder.m_Y = m_StartY / 2;
            
            NewBoulder.SetAttributeString("type", "giantBoulderInstance");

            // An angle of 0 launches straight up, (0, -v), since y grows downward, and 90 degrees
            // launches right, (v, 0).
            float x = Mathf.Sin(m_BoulderSpawnAngle * Mathf.Deg2Rad) * m_BoulderSpawnVelocity;
            float y = -Mathf.Cos(m_BoulderSpawnAngle * Mathf.Deg2Rad) * m_BoulderSpawnVelocity;            

            NewBoulder.SetAttributeFloat("boulderVelocityX", x);
            NewBoulder.SetAttributeFloat("boulderVelocityY", y);
			NewBoulder.SetAttributeBool("dynamicCollision", m_DynamicCollision);  
			
            BaseMap.SpawnEnemy(NewBoulder);
        }
        else
        {
            m_BoulderCurrentTimer -= deltaTime;
        }      
    }        

    /// <summary>
    /// Probes three rim points at (-42, +42), (0, +60) and (+42, +42) from the centre, each about
    /// 60 units out since 42 times the square root of 2 is about 59.4, and returns the index of the
    /// first whose lowest flag bit is clear, or -1.
    /// </summary>
    int IsBoulderHittingFloor(Map BaseMap, float NewX, float NewY)
    {
        int retVal = -1;
        if( (BaseMap.GetPoint( m_NearbyPlatforms, NewX + 18.0f - 60.0f, NewY + 42.0f, eCollisionLayer.Foreground, 0.0f) & 1u) == (uint)0 )
        {
            retVal = 0;
        }
        else if( (BaseMap.GetPoint( m_NearbyPlatforms, NewX + 60.0f - 60.0f, NewY + 60.0f, eCollisionLayer.Foreground, 0.0f) & 1u) == (uint)0 )
        {
            retVal = 1;
        }
        else if( (BaseMap.GetPoint( m_NearbyPlatforms, NewX + 102.0f - 60.0f, NewY + 42.0f, eCollisionLayer.Foreground, 0.0f) & 1u) == (uint)0 )
        {
            retVal = 2;
        }
        
        return retVal;
      
    }
}
