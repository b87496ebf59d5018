/*
 * Implements two enemy kinds in one class: a stationary fire spawner and the short-lived flame jet
 * it creates. The spawner counts down by a fixed step each frame. Whenever the countdown drops
 * below zero, it restarts from the spawn delay and, if the player is within 1250 units, asks the
 * map to spawn a fire instance with the same direction. The spawn comes with a flame sound whose
 * volume falls off over 600 units. Each instance builds its flame prefab pointing in its direction
 * and grows a kill box to 200 units over its first 0.4 seconds. It can kill for just under 2
 * seconds and asks to be removed after 4.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

//----------------------------------------------------------------------------
//----------------------------------------------------------------------------

public class Fire : Enemy
{
	/// <summary>
	/// Direction the jet points, parsed from text in Create.
	/// </summary>
	protected eDirection		m_FireSpawnDirection;
	protected float				m_StartFireSpawnCountdown;
	protected float				m_StartFireCurrentTimer;
	protected float				m_FireSpawnCountdown;
	protected float				m_FireCurrentTimer;
	/// <summary>
	/// Age of a fire instance in seconds; it drives the box length, the kill window and removal.
	/// </summary>
	protected float				m_FireTimer;

	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------

	protected enum eDirection
	{
		right,
		left,
		up,
		down,
	}

	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------

	public Fire()
	{
	}

	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------

	public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName)
	{
		// The base receives no prefab name; only the instance kind creates a visual, further down.
		base.Create(ObjectRoot, ObjectInfo, null);
		
		try 
		{
			// The parse ignores case, and an unknown name falls back to right. Enum.Parse also
			// accepts numeric text, so a direction stored as a number parses as well.
			m_FireSpawnDirection = (eDirection)Enum.Parse(typeof(eDirection), ObjectInfo.GetAttributeString("spawnDirection", "right"), true);
		}
		catch
		{
			Debug.Log("Warning: Fire direction type not recognised - " + ObjectInfo.GetAttributeString("spawnDirection", "right"));
			m_FireSpawnDirection = eDirection.right;
		}

		m_StartFireSpawnCountdown	= ObjectInfo.GetAttributeFloat("spawnDelay", 1.0f);
		m_StartFireCurrentTimer		= ObjectInfo.GetAttributeFloat("timeOffset", 0.0f);

		//offset based on spawn direction
		switch (m_Type)
		{
			case Enemy.eType.fireInstance:
			{
				//move the instance into the center of the fire
				m_StartX += 20;
				m_StartY -= 20;

				//create a flaming fire when it's created
                m_GameObject = GamePrefabStore.instance.CreatePrefab("pfbFire", true);
				m_GameObject.transform.parent = ObjectRoot.transform;

				switch (m_FireSpawnDirection)
				{
					case eDirection.left:
					{
						m_StartX -= 40;
						// The flame prefab is yawed or pitched to point along the spawn direction.
						m_GameObject.transform.eulerAngles = new Vector3(0.0f, 270.0f, 0.0f);
					}
					break;

					case eDirection.right:
					{
						m_StartX += 40;
						m_GameObject.transform.eulerAngles = new Vector3(0.0f, 90.0f, 0.0f);
					}
					break;
					
					case eDirection.up:
					{
						m_StartY -= 40;
						m_GameObject.transform.eulerAngles = new Vector3(270.0f, 0.0f, 0.0f);
					}
					break;

					case eDirection.down:
					{
						m_StartY += 40;
						m_GameObject.transform.eulerAngles = new Vector3(90.0f, 0.0f, 0.0f);
					}
					break;
				}

				m_XY.x = m_StartX;
				m_XY.y = m_StartY;
			}
			break;

			case Enemy.eType.fire:
			{

			}
			break;
		}

		InitDefaultValues();
	}

	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------

	private void InitDefaultValues()
	{
		m_FireTimer				= 0.0f;
		m_bFacingRight			= false;
		// Both countdowns restart from values captured in Create, so Reset replays the same
		// timing.
		m_FireSpawnCountdown	= m_StartFireSpawnCountdown;
		m_FireCurrentTimer		= m_StartFireCurrentTimer;
	}

	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------

	public override bool Reset(Map BaseMap)
	{
		base.Reset(BaseMap);
		InitDefaultValues();
		return false;
	}

	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------

	public override bool UpdateObject(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
	{
		bool bRemoveObject = false;

		switch (m_Type)
		{
			case Enemy.eType.fire:
			{
				UpdateFire(BaseMap, CurPlayer, PlayerBBox);
			}
			break;

			case Enemy.eType.fireInstance:
			{
				bRemoveObject = UpdateFireInstance(BaseMap, CurPlayer, PlayerBBox);
			}		
			break;
		}

		return bRemoveObject;
	}

	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------

	private bool UpdateFireInstance(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
	{
		bool bRemoveObject = false;

		float DT			= 1.0f / 60.0f;
		m_FireTimer			+= DT;

		BBox FireBBox = new BBox(m_XY.x - 20.0f, m_XY.y - 3.0f, 40.0f, 6.0f);
		float Length = 0.0f;

		//calculate how large box is based on timestamp
		Length = Mathf.Clamp(m_FireTimer * 2.5f, 0.0f, 1.0f);
		Length *= 200.0f;

		switch (m_FireSpawnDirection)
		{
			case eDirection.left:
			{
				// Growing leftward, the box keeps its right edge at x + 40 and extends Length to
				// the left; at Length 100 it spans x − 60 to x + 40.
				FireBBox = new BBox(m_XY.x - (Length - 40.0f), m_XY.y - 15.0f, Length, 30.0f);
			}
			break;

			case eDirection.right:
			{
				// Growing rightward, the box keeps its left edge at x − 40.
				FireBBox = new BBox(m_XY.x - 40.0f, m_XY.y - 15.0f, Length, 30.0f);
			}
			break;
			
			case eDirection.up:
			{
				// Up mirrors left on Y, keeping the lower edge at y + 40.
				FireBBox = new BBox(m_XY.x - 15.0f, m_XY.y - (Length - 40.0f), 30.0f, Length);
			}
			break;

			case eDirection.down:
			{
				FireBBox = new BBox(m_XY.x - 15.0f, m_XY.y - 40.0f, 30.0f, Length);
			}
			break;
		}

		//check if we should kill the player
		if ((m_FireTimer > 0.0f) && (m_FireTimer < (1.95f)))
		{
			if (PlayerBBox.IsIntersecting(FireBBox))
			{
				CurPlayer.SetPlayerKilled(eKilledReason.Enemy);
			}
		}

		if (m_FireTimer > 4.0f)
		{
			// Returned through UpdateObject; the caller carries out the removal.
			bRemoveObject = true;
		}

		return bRemoveObject;
	}

	//----------------------------------------------------------------------------
	//----------------------------------------------------------------------------

	private void UpdateFire(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
	{
		float DT = 1.0f / 60.0f;
		// The countdown must drop below zero rather than reach it, so with a time offset of 0 the
		// first spawn comes on the second update.
		if (m_FireCurrentTimer < 0.0f)
		{
			m_FireCurrentTimer = m_FireSpawnCountdown;

			// Squared distance is compared with 1250², avoiding a square root unless a spawn is
			// possible.
			float PlayerDistSqr = Helpers.Vector2DistanceSqr(CurPlayer.GetPosition(), m_XY);
			if (PlayerDistSqr < (1250.0f * 1250.0f))
			{
				//spawn a new enemy
				LevelComponentObject lco = new LevelComponentObject();
				lco.m_X = m_StartX / 2;
				lco.m_Y = m_StartY / 2;
				lco.SetAttributeString("type", "fireInstance");
				// The direction is stored as its integer value.
				lco.SetAttributeInt("spawnDirection", (int)m_FireSpawnDirection);
				
				// Volume falls linearly to zero at 600 units: at 300 it is 0.5 and plays at 0.25.
				// Beyond 600 the check below skips the sound, but the spawn still happens.
				float Volume = 1.0f - (Mathf.Clamp(Mathf.Sqrt(PlayerDistSqr), 0, 600) / 600.0f);
				if (Volume > 0.01f)
				{
					SoundFXManager.instance.PlaySound("FlameJet", Volume * 0.5f, true);
				}

                BaseMap.SpawnEnemy(lco);
			}
		}
		else
		{
			m_FireCurrentTimer -= DT;
		}
	}
}
