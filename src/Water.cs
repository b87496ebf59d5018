/*
 * Creates a water particle emitter and a splashback prefab for a level component, positioned from
 * the inherited area m_XY and m_WH. The particle lifetime is set from the area height; the other
 * overrides only defer to FXEmitter.
 */
using UnityEngine;

public class Water : FXEmitter {

	public Water() : base() {
	}

	public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo) {
		base.Create(ObjectRoot, ObjectInfo);

		m_GameObject = GamePrefabStore.instance.CreatePrefab("pfbFXWater", false);
		m_GameObject.transform.parent = ObjectRoot.transform;
		// The emitter sits 20 units above the area's top at depth 400, and the splashback sits at
		// the area's bottom at depth 380.
		m_GameObject.transform.position = new Vector3(Mathf.Floor(m_XY.x), Mathf.Floor(-(m_XY.y + -20)), 400);
		
		m_GameObjectChild = GamePrefabStore.instance.CreatePrefab("pfbFXWaterSplashback", false);
		m_GameObjectChild.transform.parent = ObjectRoot.transform;
		m_GameObjectChild.transform.position = new Vector3(Mathf.Floor(m_XY.x), Mathf.Floor(-(m_XY.y + m_WH.y)), 380);

		SetupWaterFX();
	}

	public override void Kill() {
		base.Kill();
	}
	
	public override void Update(Map BaseMap, Vector2 PlayerPos, bool bMapActive) {
		base.Update(BaseMap, PlayerPos, bMapActive);
	}

	public override void PostCreate(Map BaseMap) {
		base.PostCreate(BaseMap);
	}

	private void SetupWaterFX() {
		ParticleSystem fxSystem = m_GameObject.GetComponent(typeof(ParticleSystem)) as ParticleSystem;
		if ( fxSystem != null ) {
			float YTravel = m_WH.y + 30;
			// Fall time from rest: d = 1/2 at^2, so t = sqrt(2d / a)
			float T = Mathf.Sqrt(2 * YTravel / 294.3f);

			fxSystem.startLifetime = T;
			fxSystem.Play();
		}
	}
}
