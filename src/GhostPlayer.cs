/*
 * Replays a recorded ghost from GhostData as a sprite, with an optional name label and marker.
 * Create builds the prefab and picks the label colour. Each Update reads the current frame's
 * position, sprite cell, facing, gravity and alpha, then fades the label by vertical distance from
 * the map's reference Y and fades the sprite when the player is close. PostCameraUpdate eases the
 * label toward a stacked slot set by YOffset. Kill destroys the created object and texture.
 */
using UnityEngine;

public class GhostPlayer {
	GameObject m_GameObject;
	SimpleSprite m_RenderSprite;
	SpriteText m_RenderSpriteText;
	SimpleSprite m_RenderSpriteMarker;
	Color m_RenderSpriteTextColour;
	Color m_RenderSpriteSolidColour;
	Texture2D m_ServerGhostTex;

	bool m_bGameTimerStarted;
	GhostData m_GhostData;
	
	public float m_X;
	float m_Y;
	float m_DestYOffset;
	float m_CurYOffset;
	public bool m_bTextVisible;

	
	public GhostPlayer() {
	}

	public void Create(GameObject ObjectRoot, GhostData SavedGhostData) {
		m_GameObject = GamePrefabStore.instance.CreatePrefab("pfbGhostMos", false);
		m_GameObject.transform.parent = ObjectRoot.transform;

		m_RenderSprite = m_GameObject.GetComponent(typeof(SimpleSprite)) as SimpleSprite;
		m_RenderSpriteText = null;

		m_RenderSpriteSolidColour = new Color(1,1,1,1);
		m_RenderSpriteTextColour = new Color(1,1,1,1);

		// Child 0 of the prefab is taken as the name text and child 1 as the marker; both are
		// assumed to exist.
		m_RenderSpriteMarker = m_RenderSprite.transform.GetChild(1).GetComponent(typeof(SimpleSprite)) as SimpleSprite;
		m_RenderSpriteText = m_RenderSprite.transform.GetChild(0).GetComponent(typeof(SpriteText)) as SpriteText;

		// Only named ghosts show a label and marker. Otherwise both are deactivated, but the
		// references stay set, so Update still colours them.
		if ( SavedGhostData != null && SavedGhostData.GetName() != null ) {
			m_RenderSpriteText.Text = SavedGhostData.GetName();
			m_RenderSprite.gameObject.renderer.material = GamePrefabStore.instance.GetMaterial("MosGhostServer");
			m_ServerGhostTex = null;

			if ( SavedGhostData.GetCreateColourFromName() ) {
				float fNameChecksum = Helpers.GetStringChecksum(SavedGhostData.GetName());
				// Hue is the name checksum modulo 360; for example, a checksum of 725 gives hue 5.
				m_RenderSpriteTextColour = Helpers.HSV2RGB(fNameChecksum % 360, 0.5f, 0.95f); // Keep some white in so its more readable
			}
			
			m_RenderSpriteText.SetColor(m_RenderSpriteTextColour);
			m_RenderSpriteMarker.SetColor(m_RenderSpriteTextColour);
		}
		else {
			m_RenderSpriteText.gameObject.SetActive(false);
			m_RenderSpriteMarker.gameObject.SetActive(false);
		}

		m_RenderSprite.SetColor(m_RenderSpriteSolidColour);

		
		Reset();
		m_GhostData = SavedGhostData;

		m_CurYOffset = m_DestYOffset = 0;
		m_bTextVisible = false;
	}
	public void PostCreate(Map BaseMap) {
	}
	public void Kill() {
		if ( m_GameObject != null ) {
			GameObject.Destroy(m_GameObject);
			m_GameObject = null;
		}
		if ( m_ServerGhostTex != null ) {
			GameObject.Destroy(m_ServerGhostTex);
			m_ServerGhostTex = null;
		}
	}

	public void Reset() {
	}

	public void PostCameraUpdate(Map BaseMap, Camera CameraCmp, int YOffset) {
		if ( m_RenderSpriteText != null ) {
			// Each YOffset step is 16 units, and each call closes 6.5% of the remaining gap; for
			// example, going from 0 toward 32, the first call gives 2.08.
			m_DestYOffset = 16 * YOffset;
			m_CurYOffset = Mathf.Lerp(m_CurYOffset, m_DestYOffset, 0.065f);
			// The label sits 20 units right of the ghost and is pinned 200 below the camera plus
			// the eased offset, floored to whole units.
			Vector3 vPos = new Vector3(Mathf.Floor(m_X + 20), Mathf.Floor(CameraCmp.transform.position.y - 200 + m_CurYOffset), 10);
			m_RenderSpriteText.gameObject.transform.position = vPos;
		}
	}
	
	public void Update(Map BaseMap, Player CurPlayer, bool bMapActive, int CurrentFrame) {
		if ( m_GhostData != null ) {
			// Move
			int iU0;
			int iV0;
			bool bFacingRight;
			bool bGravityPositive;
			float fAlpha;
			m_GhostData.GetFrameInfo(CurrentFrame, out m_X, out m_Y, out iU0, out iV0, out bFacingRight, out bGravityPositive, out fAlpha);

			// Render info
			if ( m_RenderSpriteText != null ) {
				// Make the alpha a smooth transition towards the end
				float fAlphaMultiplier = 0;
				// The fade starts 210 units above or below the reference Y and completes over a
				// further 60 units; for example, m_Y at the reference minus 240 gives 30/60, which
				// halves the label alpha.
				if ( m_Y < BaseMap.m_LastEnemyPositionCamCentreY - 210 ) {
					fAlphaMultiplier = (BaseMap.m_LastEnemyPositionCamCentreY - 210) - m_Y;
				}
				if ( m_Y > BaseMap.m_LastEnemyPositionCamCentreY + 210 ) {
					fAlphaMultiplier = m_Y - (BaseMap.m_LastEnemyPositionCamCentreY + 210);
				}
				fAlphaMultiplier = Mathf.Clamp(fAlphaMultiplier / 60, 0, 1);
				m_RenderSpriteTextColour.a = fAlpha * (1 - fAlphaMultiplier);
				if ( m_RenderSpriteTextColour.a > 0 ) {
					m_bTextVisible = true;
				}
				else {
					m_bTextVisible = false;
				}

				// A label pushed to slot 4 or beyond (offset 64 or more) fades across the next
				// slot and is fully transparent from slot 5.
				float fCurCountup = m_CurYOffset / 16;
				if ( fCurCountup >= 4 ) {
					float fAlphaMult = fCurCountup - 4;
					if ( fAlphaMult > 1 ) {
						fAlphaMult = 1;
					}
					m_RenderSpriteTextColour.a *= 1 - fAlphaMult;
				}
					
			
				m_RenderSpriteText.SetColor(m_RenderSpriteTextColour);
			}
			float fSqr = Helpers.Vector2DistanceSqr(CurPlayer.GetPosition(), m_X, m_Y);
			// Within 160 units of the player, alpha scales from 0.22 at 110 units or closer up to
			// 1 at 160; for example, 135 gives 0.5. This then replaces the label alpha computed
			// above.
			if ( fSqr < 160 * 160 ) {
				float fDist = Mathf.Sqrt(fSqr);
				if ( fDist >= 110 ) {
					fAlpha *= Mathf.Clamp((fDist - 110) / 50, 0.22f, 1);
				}
				else {
					fAlpha *= 0.22f;
				}
				m_RenderSpriteTextColour.a = fAlpha;
			}
			if ( m_RenderSpriteMarker != null ) {
				m_RenderSpriteMarker.SetColor(m_RenderSpriteTextColour);
			}

			m_RenderSpriteSolidColour.a = fAlpha;			
			m_RenderSprite.SetColor(m_RenderSpriteSolidColour);
			if ( bGravityPositive ) {
				// Recorded y is negated into world y; 0.01 is added before flooring, then 1 is
				// added.
				m_GameObject.transform.position = new Vector3(m_X, Mathf.Floor(-(m_Y + 0.01f))+1, 430);
			}
			else {
				// With gravity reversed the ghost is drawn 50 units lower.
				m_GameObject.transform.position = new Vector3(m_X, Mathf.Floor(-(m_Y + 0.01f))+1-50, 430);
			}

			// Source cells are 20 by 25 pixels. Facing right sets iU1 to iU0 - 1, giving a width
			// of -20.
			int iV1 = iV0 + 1;
			int iU1 = iU0 + 1;
			if ( bFacingRight ) {
				iU1 = iU0 - 1;
			}
			// With gravity reversed, the source rectangle moves up one 25-pixel row.
			if ( !bGravityPositive ) {
				iV1--;
				iV0++;
			}
			// For example, cell (3,2) facing left with positive gravity gives a lower-left pixel
			// of (60, 74) and a size of 20 by 25.
			m_RenderSprite.SetLowerLeftPixelAndDimensions((iU0) * 20, (iV1) * 25 - 1, (iU1 - iU0) * 20, (iV1 - iV0) * 25);
		}
	}
}
