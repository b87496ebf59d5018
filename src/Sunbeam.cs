/*
 * Reads a radius, an intensity and an RGBA colour from the level object. It then spawns the
 * sunbeam prefab at the centre of the emitter's rectangle, at depth 470 and turned 270 degrees
 * about x. Finally it colours the root particle system and sets its emission rate directly from
 * the intensity. Create stores the attributes before SetupSunbeamFX reads them.
 */
using UnityEngine;

public class Sunbeam : FXEmitter
{
	private	Color					m_Colour;
	private	float					m_Radius;
	private	float					m_Intensity;

	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public							Sunbeam()
	{
	}
	
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public override void			Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo)
	{
		base.Create(ObjectRoot, ObjectInfo);

		// store attribs
		m_Radius = ObjectInfo.GetAttributeFloat("radius", 55.0f);
		// Intensity defaults to 20 and is used unchanged as particles per second.
		m_Intensity = ObjectInfo.GetAttributeFloat("intensity", 20.0f);
		string ColourStr = ObjectInfo.GetAttributeString("colour", "140,140,140,65");
									
		// convet colour					
		string[] Component = ColourStr.Split(new char[] {','});
		// Malformed strings keep this value, 0.7 grey at alpha 65/255, which differs from the
		// attribute default of 140,140,140,65 (about 0.549 grey). A string with four parts
		// replaces it, with each part divided by 255.
		m_Colour = new Color(0.7f, 0.7f, 0.7f, 65.0f/255.0f);
		if(Component.Length == 4)
		{
			m_Colour.r = System.Convert.ToSingle(Component[0]) / 255.0f;
			m_Colour.g = System.Convert.ToSingle(Component[1]) / 255.0f;
			m_Colour.b = System.Convert.ToSingle(Component[2]) / 255.0f;
			m_Colour.a = System.Convert.ToSingle(Component[3]) / 255.0f;
		}
		else
		{
			Debug.LogError("Colour value on sunbeam emitter wrong!");
			Helpers.AddError("Colour value on sunbeam emitter wrong!");
		}

		// create gfx
		m_GameObject = GamePrefabStore.instance.CreatePrefab("pfbFXSunbeam");
		m_GameObject.transform.parent = ObjectRoot.transform;
		m_GameObject.transform.position = new Vector3(Mathf.Floor(m_XY.x + (m_WH.x * 0.5f)), Mathf.Floor(-((m_XY.y + (m_WH.y * 0.5f)))), 470);
		// This is the same 270 degree x rotation that the Gas prefabs receive.
		m_GameObject.transform.eulerAngles = new Vector3(270, 0, 0);
									
		// setup properties of the FX
		SetupSunbeamFX();
	}
	
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public override void			Kill()
	{
		base.Kill();
	}
	
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public override void			Update(Map BaseMap, Vector2 PlayerPos, bool bMapActive)
	{
		base.Update(BaseMap, PlayerPos, bMapActive);
	}
	
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public override void			PostCreate(Map BaseMap)
	{
		// Must do to get correct map XY
		base.PostCreate(BaseMap);
	}
	
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	private	void					SetupSunbeamFX()
	{
		ParticleSystem Emitter;
		Emitter = m_GameObject.GetComponent(typeof(ParticleSystem)) as ParticleSystem;
		if(Emitter != null)
			{
				Emitter.startColor = m_Colour;
				// No area or low-power scaling applies here, so the default gives 20 particles per
				// second whatever the rectangle's size.
				Emitter.emissionRate = m_Intensity;
				Emitter.Play();
			}
	}
}
