/*
 * Runs a collectible eye that bobs at its start point and starts trailing the player once they
 * come within 85 units. When an eye-socket trigger is found within 80 units it switches to homing
 * on it, and it locks in place on arrival. The mode machine in UpdateEye carries the chase
 * position and velocity from one mode into the next, so the socket approach starts from wherever
 * the player-follow left it. If the stage completes in the reached mode, a save flag named by the
 * level is set to 1. On later loads, InitDefaultValuesPostCreate reads that flag and places the
 * eye in its socket from the start. On high-powered devices, a particle trail's lifetime and
 * emission follow how far the eye moved this frame.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

//----------------------------------------------------------------------------
//----------------------------------------------------------------------------

public class Eye : Enemy
{
	//properties
	private Vector2	    m_InternalXY;
	protected float		m_TopY;
	protected float		m_BottomY;
	protected float		m_OffsetX;
	protected float		m_OffsetY;
    /// <summary>
    /// Sprite column chosen per level, since the eye has a single animation frame.
    /// </summary>
    protected int       m_FixedAnimFrame;
	protected string	m_FlagName;
	/// <summary>
	/// Set when the follow mode finds a socket; the socket-homing mode reads it every frame, and
	/// that mode is only entered after it is set.
	/// </summary>
	protected Trigger	m_EyeSocketTrigger;

	protected eMode		m_Mode;
	protected float		m_ChaseDestX;
	protected float		m_ChaseDestY;
	protected float		m_ChaseVelX;
	protected float		m_ChaseVelY;
	protected float		m_ChasePlayerX;
	protected float		m_ChasePlayerY;
	protected float		m_CurChaseDestX;
	protected float		m_CurChaseDestY;
	protected float		m_ActivationRadius;

    protected ParticleSystem m_GhostParticleSys;

    /// <summary>
    /// Modes only move forward, from idle to following the player to following a socket to reached;
    /// only a reset returns the eye to idle.
    /// </summary>
    protected enum eMode
	{
		idle,
		followingMos,
		followingEyeSocket,
		reachedEyeSocket,
	}

	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------

	public Eye()
	{
	}

	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------

	public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName)
	{
		base.Create(ObjectRoot, ObjectInfo, pfbName);

		m_OffsetX			= ObjectInfo.GetAttributeFloat("offsetX", 50.0f) * 2.0f;
		m_OffsetY			= ObjectInfo.GetAttributeFloat("offsetY", -50.0f) * 2.0f;
        m_FixedAnimFrame    = ObjectInfo.GetAttributeInt("animFrame", 0);
		// The text "null" is the default when the level gives no flag name.
		m_FlagName			= ObjectInfo.GetAttributeString("flagName", "null");
		m_ActivationRadius	= 85.0f;

		InitDefaultValues();

        

        //create FX, only on High Power
        if (Helpers.IsHighPowered())
        {
            // The trail prefab is parented under the level root, and its particle system handle is
            // kept for UpdateEye to tune.
            m_GameObjectFX = GamePrefabStore.instance.CreatePrefab("pfbFXEyePath");
            m_GameObjectFX.transform.parent = ObjectRoot.transform;

            m_GhostParticleSys = m_GameObjectFX.GetComponent(typeof(ParticleSystem)) as ParticleSystem;
        }
        else
        {
            m_GameObjectFX = null;
            m_GhostParticleSys = null;
        }
    }

	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------

	private void InitDefaultValues()
	{
		m_Mode					= eMode.idle;
		m_NumAnimFrames			= 1;
		m_FrameU				= m_FixedAnimFrame;
		m_FrameV				= 0;
		m_AnimFrame				= 0.0f;
		// Position returns to the level start; PostCreate then copies it into m_XY, so Reset needs
		// both calls in that order.
		m_InternalXY.x			= (float)m_StartX;
		m_InternalXY.y			= (float)m_StartY;
		m_RenderZValue			= 150.0f;
	}

	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------

	private void InitDefaultValuesPostCreate(Map BaseMap)
	{
		if (SaveManager.instance.DoesFlagExist(m_FlagName))
		{
			// Only a stored value of 1 counts as collected; a missing flag or any other value
			// leaves the eye idle at its start.
			if (SaveManager.instance.GetFlagValue(m_FlagName) == 1)
			{
				Trigger EyeSocket = BaseMap.GetEyeSocketTrigger(m_FlagName);
				// If the map has no matching socket, the flag is ignored and the eye starts idle.
				if (EyeSocket != null)
				{
					m_Mode				= eMode.reachedEyeSocket;
					m_InternalXY		= EyeSocket.GetCentre();
				}
			}
		}

		m_XY = m_InternalXY;
	}

	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------

	public override bool Reset(Map BaseMap)
	{
		base.Reset(BaseMap);
		InitDefaultValues();
		InitDefaultValuesPostCreate(BaseMap);
        return false;
	}

	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------

	public override void PostCreate(Map BaseMap)
	{
		base.PostCreate(BaseMap);
		InitDefaultValuesPostCreate(BaseMap);
	}

	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------

	public override void OnStageCompleted()
	{
		//set the flag when we complete the stage
		if (m_Mode == eMode.reachedEyeSocket)
		{
			// The flag is only ever raised here; an eye that was not seated leaves any stored
			// value untouched.
			SaveManager.instance.SetFlag(m_FlagName, 1);
		}
	}

	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------

	public override bool UpdateObject(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
	{
		UpdateEye(BaseMap, CurPlayer, PlayerBBox);
		return false;
	}

	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------

	private void UpdateEye(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
	{
		float DT = 1.0f / 60.0f;

		Vector2 OldXY = new Vector2(m_XY.x, m_XY.y);

		switch (m_Mode)
		{
			case eMode.followingEyeSocket:
			{
				m_AnimFrame += DT * 8.0f;

				// Homing is a damped spring: each frame adds a pull of 0.492 toward the socket to
				// the velocity, moves by it, then damps it.
				Vector2 Dir = m_EyeSocketTrigger.GetCentre() - new Vector2(m_XY.x, m_XY.y);
				float Dist = Dir.magnitude;
				Dir.Normalize();
				m_ChaseVelX += Dir.x * 0.492f;
				m_ChaseVelY += Dir.y * 0.492f;

				m_ChaseDestX += m_ChaseVelX;
				// Position advances before damping here, whereas the player-follow mode damps
				// first.
				m_ChaseDestY += m_ChaseVelY;				

				float Damp = 0.92f;
				// Inside 10 units the damping shrinks with distance; at 5 units it is 0.92 × 0.5 =
				// 0.46, so the eye brakes hard as it settles.
				if (Dist < 10)
				{
					Damp *= Dist / 10.0f;
				}

				m_ChaseVelX *= Damp;
				m_ChaseVelY *= Damp;

				m_XY.x = m_ChaseDestX;
				m_XY.y = m_ChaseDestY;

                // Dist was measured before this frame's move, so seating is decided on the
                // previous position.
                if (Dist < 1.0f)
				{
					m_Mode = eMode.reachedEyeSocket;

                    GameObject obj = null;
                    obj = GamePrefabStore.instance.CreatePrefab("EyeSocketFX", true);                    
                    SoundFXManager.instance.PlaySound("Skull", 1.0f, true);
			
					// The effect is placed at +20 X and -20 Y from the eye. Y is negated for the
					// world transform because map Y grows downward, as the "upwards" step in the
					// follow mode shows, with a fixed depth of 450.
					Vector3 Pos = new Vector3(m_XY.x + 20.0f, m_XY.y - 20.0f, 0.0f);
					Pos.y = -Pos.y;
					Pos.z = 450.0f;
					obj.transform.position = Pos;

					ParticleSystem ps = obj.GetComponent(typeof(ParticleSystem)) as ParticleSystem;
					if (ps != null)
					{
						ps.Play();
					}
				}
			}
			break;

			case eMode.idle:
			{
				Vector2 TargetPos = new Vector2(m_InternalXY.x, m_InternalXY.y);

				m_AnimFrame		 += DT * 8.0f;

				float MosDistSq = CurPlayer.GetDistanceSq(m_XY.x, m_XY.y);
				// Squared distances are compared, so no square root is needed; the radius of 85
				// becomes 7225.
				if (MosDistSq < (m_ActivationRadius * m_ActivationRadius))
				{
					m_Mode = eMode.followingMos;

					// The chase position starts at the eye's current bobbed spot and the velocity
					// at zero, so following begins without a jump.
					m_ChaseDestX = TargetPos.x;
                    m_ChaseDestY = TargetPos.y + Mathf.Sin(m_AnimFrame * 0.3f) * 12.0f;

					m_ChaseVelX = 0.0f;
					m_ChaseVelY = 0.0f;
					// Smoothed copy of the player's position, which followingMos eases toward the
					// real one.
					m_ChasePlayerX = CurPlayer.GetPosition().x;
					m_ChasePlayerY = CurPlayer.GetPosition().y;
				}

				m_XY.x = TargetPos.x;
                // Bobs up and down by up to 12 units around the resting point.
                m_XY.y = TargetPos.y + Mathf.Sin(m_AnimFrame * 0.3f) * 12.0f;
			}
			break;

			case eMode.followingMos:
			{
				m_AnimFrame += DT * 8.0f;

				Vector2 MosPos = CurPlayer.GetPosition();
                // The tracked target lags the player, a little faster horizontally (rate 5.2) than
                // vertically (4.2).
                Helpers.DeltaTend(ref m_ChasePlayerX, MosPos.x, 5.2f, DT);
				Helpers.DeltaTend(ref m_ChasePlayerY, MosPos.y, 4.2f, DT);

				Vector2 Dir = new Vector2(m_ChasePlayerX, m_ChasePlayerY) - new Vector2(m_XY.x, m_XY.y);
				Dir.y -= 48;	//move a bit upwards (so it's like he's next to us!)
				float Dist = Dir.magnitude;				
				Dir.Normalize();
				m_ChaseVelX += Dir.x * 0.292f;
				m_ChaseVelY += Dir.y * 0.292f;

				float Damp = 0.92f;
                // Closer than 160 units the damping falls linearly from 0.92 toward 0.736; at 80
                // units it is 0.92 × 0.5 / 5 + 0.736 = 0.828.
                if (Dist < 160.0f)
				{
					Damp = ((Damp * (Dist / 160.0f)) / 5.0f) + 0.736f;
				}

				if (Dist < 3.0f)
				{
					// Under 3 units the damping is multiplied by itself scaled by distance: at 1.5
					// units about 0.738 becomes 0.738 × 0.738 × 0.5 ≈ 0.272.
					Damp *= (Damp * (Dist / 3.0f));
				}

				if (Dist < 0.5f)
				{
					// Under half a unit the velocity is zeroed, so the eye stops where it is.
					Damp = 0.0f;
				}

				m_ChaseVelX *= Damp;
				m_ChaseVelY *= Damp;

				m_ChaseDestX += m_ChaseVelX;
				m_ChaseDestY += m_ChaseVelY;

				m_XY.x = m_ChaseDestX;
				m_XY.y = m_ChaseDestY;

				// Within 80 units of an eye socket, the target switches from the player to that
				// socket.
				Trigger EyeSocket = BaseMap.NearEyeSocketTrigger(m_XY.x, m_XY.y, 80.0f);
				if (EyeSocket != null)
				{
					m_Mode = eMode.followingEyeSocket;
					m_EyeSocketTrigger = EyeSocket;
				}
			}
			break;

			case eMode.reachedEyeSocket:
			{
				//do nothing
			}
			break;
		}

        if (m_GhostParticleSys != null)
        {
            Vector2 DeltaPos = m_XY - OldXY;
            // This frame's movement is multiplied by 3 and clamped to 1..10. A still eye gives
            // lifetime 5.25 and emission 2.5; a move of 10/3 units or more gives 0.525 and 25.
            float Mag = DeltaPos.magnitude * 3.0f;
            Mag = Mathf.Clamp(Mag, 1.0f, 10.0f);
             
            m_GhostParticleSys.startLifetime = (1.0f / Mag) * 7.0f * 0.75f;
            m_GhostParticleSys.emissionRate = 25.0f * Mag * 0.1f;
        }
	}

	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------

	private Vector2 GetOffset(float TValue)
	{
		return new Vector2(m_StartX + m_OffsetX * TValue, m_StartY + m_OffsetY * TValue);
	}
}
