/*
 * Draws a three-layer background (back, mid, fore), each layer made of two sprites placed side by
 * side. Setup gives each pair the same texture and size and places the second sprite one width to
 * the right of the first. SetOffsets then moves each layer from the offsets Background.Update
 * computes, and Kill destroys the sprites' materials. Every array must hold at least two sprites,
 * because indices 0 and 1 are used directly.
 */
using UnityEngine;

public class BGInfo : MonoBehaviour {
	
		public float TestX = 0.0f;
		public float TestY = 0.0f;
	
		public SimpleSprite[] bgListBack;		//This contains both back ground images
		public SimpleSprite[] bgListMid;		//This contains both back ground images
		public SimpleSprite[] bgListFore;		//This contains both back ground images
	
		
		/// <summary>
		/// Called once by Background.Create with sizes that are already doubled. The int casts
		/// there drop any fraction, and each layer gets its own width, height and texture.
		/// </summary>
		public void Setup(int BackW, int BackH, int MidW, int MidH, int ForeW, int ForeH, Texture2D texBack, Texture2D texMid, Texture2D texFore) {
			
			SetupSprites(bgListBack, BackW, BackH, texBack);
			SetupSprites(bgListMid, MidW, MidH, texMid);
			SetupSprites(bgListFore, ForeW, ForeH, texFore);
			
		}
			
		/// <summary>
		/// Releases the materials of all six sprites. Background.Kill calls this before destroying
		/// the prefab's game object.
		/// </summary>
		public void Kill() {
			Destroy(bgListBack[0].gameObject.renderer.material);
			Destroy(bgListBack[1].gameObject.renderer.material);
			
			bgListBack[0].gameObject.renderer.material.mainTexture = null;
			bgListBack[1].gameObject.renderer.material.mainTexture = null;
			
			Destroy(bgListMid[0].gameObject.renderer.material);
			Destroy(bgListMid[1].gameObject.renderer.material);
			
			bgListMid[0].gameObject.renderer.material.mainTexture = null;
			bgListMid[1].gameObject.renderer.material.mainTexture = null;
			
			
			Destroy(bgListFore[0].gameObject.renderer.material);
			Destroy(bgListFore[1].gameObject.renderer.material);
			
			bgListFore[0].gameObject.renderer.material.mainTexture = null;
			bgListFore[1].gameObject.renderer.material.mainTexture = null;
		}
		
		
		/// <summary>
		/// Both sprites share one texture and one W×H size. The first sits at the origin and the
		/// second at x = W, so a pair spans 2W; for example, W = 1024 puts them at 0 and 1024.
		/// </summary>
		void SetupSprites(SimpleSprite[] SpriteList, int W, int H, Texture2D tex) {
			
			SpriteList[0].gameObject.renderer.material.mainTexture = tex;
			SpriteList[1].gameObject.renderer.material.mainTexture = tex;
			
			SpriteList[0].Setup(W, H, new Vector2(0, H/2f), new Vector2(W/2f, H/2f));
			SpriteList[1].Setup(W, H, new Vector2(0, H/2f), new Vector2(W/2f, H/2f));
			
			SpriteList[0].transform.localPosition = new Vector3(0, 0, 0);
			SpriteList[1].transform.localPosition = new Vector3(W, 0, 0);
		}
		
		/// <summary>
		/// X is negated so a larger offset shifts the layer left, and Floor snaps it to whole
		/// units: a back offset of (300.6, 40.2) gives (-301, 40, 3). Only the first sprite of each
		/// layer is moved here.
		/// </summary>
		public void SetOffsets(Vector2 MovementBack, Vector2 MovementMid, Vector2 MovementFore) {
			bgListBack[0].transform.localPosition = new Vector3((Mathf.Floor(-MovementBack.x)), (Mathf.Floor(MovementBack.y)), 3);		//Z ordering from coupling with distance from camera plane
			bgListMid[0].transform.localPosition  = new Vector3((Mathf.Floor(-MovementMid.x)), (Mathf.Floor(MovementMid.y)), 2);		//Z ordering from coupling with distance from camera plane
			bgListFore[0].transform.localPosition = new Vector3((Mathf.Floor(-MovementFore.x)), (Mathf.Floor(MovementFore.y)), 1);		//Z ordering from coupling with distance from camera plane
		}
}
