/*
 * Builds a left- or right-facing conveyor prefab from the "direction" attribute. It stretches the
 * sprite to the object's width and moves the prefab's second child to the far end. Parsing ignores
 * case, and unrecognised values are logged and treated as right.
 */
using UnityEngine;
using System;

public class Conveyor : FXEmitter
{
	protected enum eDirection
	{
		right,
		left
	}

	protected eDirection m_ConveyorDirection;

	// Constructor
	public Conveyor()
	{
	}

	// General
	override public void Create( GameObject ObjectRoot, LevelComponentObject ObjectInfo )
	{
		base.Create( ObjectRoot, ObjectInfo );

		try
		{
			// Enum.Parse throws on a name outside eDirection. The catch turns that into a logged
			// warning and the right-facing default.
			m_ConveyorDirection = ( eDirection )System.Enum.Parse( typeof( eDirection ), ObjectInfo.GetAttributeString( "direction", "right" ), true );
		}
		catch
		{
			Debug.Log( "Warning: Conveyor direction type not recognised - " + ObjectInfo.GetAttributeString( "direction", "right" ) );
			m_ConveyorDirection = eDirection.right;
		}

		// Adjust it upwards a bit
		if ( m_bUsingDefaultSize )
		{
			m_XY.y += 200;
		}
		
		// Create Conveyor
		if ( m_ConveyorDirection == eDirection.right )
		{
			m_GameObject = GamePrefabStore.instance.CreatePrefab( "pfbEnemy_ConveyorRight", false );
		}
		else
		{
			m_GameObject = GamePrefabStore.instance.CreatePrefab( "pfbEnemy_ConveyorLeft", false );
		}
		m_GameObject.transform.parent = ObjectRoot.transform;
		m_GameObject.transform.position = new Vector3( Mathf.Floor(m_XY.x), Mathf.Floor(-m_XY.y), 400 - 105 );
		m_Sprite = ((SimpleSprite)m_GameObject.GetComponent(typeof(SimpleSprite)));
		// Child 1 is placed 40 units short of the right edge and one unit lower in z. For a
		// 200-wide conveyor it sits at local x 160.
		m_GameObject.transform.GetChild(1).localPosition = new Vector3( m_WH.x - 40, 0, -1 );

		m_Sprite.Setup( m_WH.x, 40 );
		// The pixel rectangle is half the object's width wide, starting at x 20. A 200-wide
		// conveyor therefore samples 100 pixels.
		m_Sprite.SetLowerLeftPixelAndDimensions( 20, 19,(int)(m_WH.x / 2), 20 );
	}
	
	override public void Kill()
	{
		base.Kill();
	}
	
	override public void Update( Map BaseMap, Vector2 PlayerPos, bool bMapActive )
	{
		base.Update( BaseMap, PlayerPos, bMapActive );
	}

	// Extra
	override public void PostCreate( Map BaseMap )
	{
		base.PostCreate( BaseMap );
	}
}
