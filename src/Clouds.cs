/*
 * Creates a cloud prefab in Create but waits until the first Update, when a Map is passed in, to
 * parent it to the named map background. SetActive only records the flag, and Reset restores the
 * originally active state.
 */
using UnityEngine;

public class Clouds : FXEmitter
{
	private Color m_Colour;
	private string m_Background;

	// Constructor
	public Clouds()
	{
	}

	// General
	override public void Create( GameObject ObjectRoot, LevelComponentObject ObjectInfo )
	{
		base.Create( ObjectRoot, ObjectInfo );

		// Create Cloud
		m_Background = ObjectInfo.GetAttributeString( "background", "null" );
		m_GameObject = GamePrefabStore.instance.CreatePrefab( "pfbFXClouds", false );
		m_bParentSet = false;
	}
	
	override public void Kill()
	{
		base.Kill();
	}
	
	override public void Reset( Map BaseMap )
	{
		base.Reset( BaseMap );

		SetActive( m_bOriginallyActive );
	}

	override public void SetActive( bool bActive )
	{
		m_bActive = bActive;
	}
	
	override public void Update( Map BaseMap, Vector2 PlayerPos, bool bMapActive )
	{
		base.Update( BaseMap, PlayerPos, bMapActive );

		float DeltaTime = 1.0f / 60.0f;

		// m_bParentSet makes the reparenting happen once. After that, localPosition is relative to
		// the background's transform, so the clouds move with it.
		if ( !m_bParentSet )
		{
			m_bParentSet = true;
			m_GameObject.transform.parent = BaseMap.GetBackground( m_Background, 1 ).transform;
			m_GameObject.transform.localPosition = new Vector3( 750, -100, 0.5f );
		}
	}

	// Extra
	override public void PostCreate( Map BaseMap )
	{
		base.PostCreate( BaseMap );
	}
}
