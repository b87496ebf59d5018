/*
 * Builds one parallax background from a level component's attributes. Create reads the image
 * names, sizes, repeat counts and scroll speeds, spawns a pfbBackground prefab under the level
 * root and hands the textures to its BGInfo. On the first Update, and again after the camera's
 * orthographic size changes, it parents the background to the camera and works out how far each
 * layer may travel. Every Update then turns the camera's position within the map into per-layer
 * offsets, adds the animated drift, wraps the result and passes it to BGInfo.SetOffsets. Create
 * must run before any other method.
 */
using UnityEngine;

public class Background
{
	public	string	m_Name;
	
	GameObject m_GameObject;		//This will hold the backgound's gameobject so that we can apply animations etc
	
	BGInfo m_CurBGInfo;
	
	string m_ImgBack;
	string m_ImgMid;
	string m_ImgFore;
	Vector2 m_ImgBackSize;
	Vector2 m_ImgMidSize;
	Vector2 m_ImgForeSize;
	Vector2 m_ImgBackRepeat;
	Vector2 m_ImgMidRepeat;
	Vector2 m_ImgForeRepeat;
	
	float m_ImgBackAnimatedSpeed;
	float m_ImgMidAnimatedSpeed;
	float m_ImgForeAnimatedSpeed;
	float m_ImgBackAnimatedOffset;
	float m_ImgMidAnimatedOffset;
	float m_ImgForeAnimatedOffset;
	
	/// <summary>
	/// Cleared by Create and whenever the camera's orthographic size changes, so the next Update
	/// recomputes the travel ranges.
	/// </summary>
	bool m_bSizesCalculated;
	
	Vector2 m_MovementBack = new Vector2();
	Vector2 m_MovementMid = new Vector2();
	Vector2 m_MovementFore = new Vector2();	
	
	/// <summary>
	/// Placeholder only; the first Update replaces it with the camera's orthographic size.
	/// </summary>
	float m_CurrentOrthographicHeight = 160;
	
	bool m_bActive;

	public void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo) {
		m_Name = ObjectInfo.m_Name;
		// A missing image attribute yields the name "null", so the texture path becomes
		// Maps/Backgrounds/iOS/null_iOS.
		m_ImgBack = ObjectInfo.GetAttributeString("imgBack", "null");
		m_ImgMid = ObjectInfo.GetAttributeString("imgMid", "null");
		m_ImgFore = ObjectInfo.GetAttributeString("imgFore", "null");
		
		// Sizes are doubled, so the default "512,256" becomes 1024×512. These doubled values drive
		// sprite setup, travel ranges and wrapping.
		m_ImgBackSize = StringToVec(ObjectInfo, ObjectInfo.GetAttributeString("imgBackSize", "512,256"))*2;
		m_ImgMidSize = StringToVec(ObjectInfo, ObjectInfo.GetAttributeString("imgMidSize", "512,256"))*2;
		m_ImgForeSize = StringToVec(ObjectInfo, ObjectInfo.GetAttributeString("imgForeSize", "512,256"))*2;
		
		m_ImgBackRepeat = StringToVec(ObjectInfo, ObjectInfo.GetAttributeString("imgBackRepeat", "1,1"));
		m_ImgMidRepeat = StringToVec(ObjectInfo, ObjectInfo.GetAttributeString("imgMidRepeat", "1,1"));
		m_ImgForeRepeat = StringToVec(ObjectInfo, ObjectInfo.GetAttributeString("imgForeRepeat", "1,1"));
		
		m_ImgBackAnimatedSpeed = ObjectInfo.GetAttributeFloat("imgBackAnimatedSpeed", 0.0f);
		m_ImgMidAnimatedSpeed = ObjectInfo.GetAttributeFloat("imgMidAnimatedSpeed", 0.0f);
		m_ImgForeAnimatedSpeed = ObjectInfo.GetAttributeFloat("imgForeAnimatedSpeed", 0.0f);
		
		// Offsets grow by the speed once per Update call, so speeds are measured per frame.
		m_ImgBackAnimatedOffset = 0.0f;
		m_ImgMidAnimatedOffset = 0.0f;
		m_ImgForeAnimatedOffset = 0.0f;

		m_GameObject = GamePrefabStore.instance.CreatePrefab("pfbBackground", false);
		m_GameObject.transform.parent = ObjectRoot.transform;
				
		m_CurBGInfo = m_GameObject.GetComponent(typeof(BGInfo)) as BGInfo;
		m_CurBGInfo.Setup((int)m_ImgBackSize.x, (int)m_ImgBackSize.y, (int)m_ImgMidSize.x, (int)m_ImgMidSize.y, (int)m_ImgForeSize.x, (int)m_ImgForeSize.y, 
						  Helpers.GetTexture("Maps/Backgrounds/iOS/" + m_ImgBack + "_iOS", false), 
						  Helpers.GetTexture("Maps/Backgrounds/iOS/" + m_ImgMid + "_iOS", false), 
						  Helpers.GetTexture("Maps/Backgrounds/iOS/" + m_ImgFore + "_iOS", false));
		
		
		m_bSizesCalculated = false;
		
		m_bActive = ObjectInfo.GetAttributeBool("active", true);
		if(m_bActive == false) {
			m_GameObject.SetActive(false);
		}
	}
	
	public bool IsActive() {
		return m_bActive;
	}
	
	public void SetActive(bool bActive) {
		m_bActive = bActive;
		m_GameObject.SetActive(m_bActive);
	}
	
	/// <summary>
	/// The null check makes a second call do nothing. BGInfo releases its materials before the
	/// object is destroyed.
	/// </summary>
	public void Kill() {
		if(m_GameObject != null) {
			m_CurBGInfo = m_GameObject.GetComponent(typeof(BGInfo)) as BGInfo;
			m_CurBGInfo.Kill();
			Object.Destroy(m_GameObject);
			
			m_GameObject = null;
		}
	}
	
	/// <summary>
	/// Splits on commas and parses the first two parts with the invariant culture, so "1.5" reads
	/// the same in any locale; any extra parts are ignored. A missing part or a bad number is
	/// caught, reported and turned into (1,1), which becomes (2,2) when used as a size.
	/// </summary>
	private Vector2 StringToVec(LevelComponentObject ObjectInfo, string InString) {
		string[] Temp;
		Temp = InString.Split(',');
		float A;
		float B;
		try {
		A = System.Convert.ToSingle(Temp[0], System.Globalization.CultureInfo.InvariantCulture);
		B = System.Convert.ToSingle(Temp[1], System.Globalization.CultureInfo.InvariantCulture);
		return new Vector2(A,B);
		} catch {
			Helpers.AddError("Error reading: '" + InString + "' parameter as part of '" + ObjectInfo.m_Name + "' background.");
			Debug.LogError("Error reading: '" + InString + "' parameter as part of '" + ObjectInfo.m_Name + "' background.");
		    return new Vector2(1, 1);
		}
	}
	
	public void Update(Map BaseMap) {
		
		//Movement
		Camera Cam = BaseMap.GetCamera() as Camera;
		
		if(m_bSizesCalculated == false) {
			m_bSizesCalculated = true;
			
			m_CurrentOrthographicHeight = Cam.orthographicSize;
			
			// Visible width in world units is the aspect ratio times the visible height. A
			// 1024×768 screen with an orthographic size of 160 gives 1.333 × 320 ≈ 426.67.
			float PixelWidth = (float)Screen.width / (float)Screen.height * (m_CurrentOrthographicHeight * 2);
			m_GameObject.transform.localPosition = new Vector3(-PixelWidth / 2, m_CurrentOrthographicHeight, 4);
			
			m_GameObject.transform.parent = BaseMap.GetCamera().transform;
			m_GameObject.transform.localPosition = new Vector3(0,0,600);
			
			//Size difference.
			m_MovementBack.x = m_ImgBackSize.x - PixelWidth;
			
			//Repeat difference
			m_MovementBack.x += (m_ImgBackRepeat.x - 1) * m_ImgBackSize.x;
			
			
			// Vertical travel is clamped at 0, so a layer no taller than the view never moves
			// vertically.
			m_MovementBack.y = m_ImgBackSize.y - (m_CurrentOrthographicHeight * 2);
			m_MovementBack.y += (m_ImgBackRepeat.y - 1) * m_ImgBackSize.y;
			if(m_MovementBack.y < 0) m_MovementBack.y = 0;
			
			
			
			//Size difference.
			m_MovementMid.x = m_ImgMidSize.x - PixelWidth;
			
			//Repeat difference
			m_MovementMid.x += (m_ImgMidRepeat.x - 1) * m_ImgMidSize.x;
			

			
			m_MovementMid.y = m_ImgMidSize.y - (m_CurrentOrthographicHeight * 2);
			m_MovementMid.y += (m_ImgMidRepeat.y - 1) * m_ImgMidSize.y;
			if(m_MovementMid.y < 0) m_MovementMid.y = 0;
			
			

			//Size difference.
			m_MovementFore.x = m_ImgForeSize.x - PixelWidth;
			
			//Repeat difference
			m_MovementFore.x += (m_ImgForeRepeat.x - 1) * m_ImgForeSize.x;
			

			
			m_MovementFore.y = m_ImgForeSize.y - (m_CurrentOrthographicHeight * 2);
			m_MovementFore.y += (m_ImgForeRepeat.y - 1) * m_ImgForeSize.y;
			if(m_MovementFore.y < 0) m_MovementFore.y = 0;
			
			
			//Lets see.... let's reposition the camera quad...
			m_GameObject.transform.localPosition = new Vector3(Mathf.Floor(-PixelWidth / 2), m_CurrentOrthographicHeight-(32), 600);
		}

		m_ImgBackAnimatedOffset += m_ImgBackAnimatedSpeed;
		m_ImgMidAnimatedOffset += m_ImgMidAnimatedSpeed;
		m_ImgForeAnimatedOffset += m_ImgForeAnimatedSpeed;
		
		// Camera position as a fraction of map size. Y is negated, so a camera at negative y gives
		// a positive fraction.
		Vector2 PercPos = (Vector2)Cam.transform.position;
		Vector2 MapSize = BaseMap.GetMapSize();
		
		PercPos.x /= MapSize.x; 
		PercPos.y /= MapSize.y;
		PercPos.y = -PercPos.y;	

		Vector2 BackOffset = new Vector2(0, 0);		
		Vector2 MidOffset = new Vector2(0, 0);		
		Vector2 ForeOffset = new Vector2(0, 0);	
		
		// Clamping to 0..1 stops layers from over-scrolling when the camera is past the map edges.
		// A camera at x 500 on a 1000-wide map gives 0.5, which is 298.67 of 597.33.
		float BackXFraction = Mathf.Clamp(PercPos.x, 0, 1);		
		float MidXFraction = Mathf.Clamp(PercPos.x, 0, 1);
		float ForeXFraction = Mathf.Clamp(PercPos.x, 0, 1);
			
		float BackYFraction = Mathf.Clamp(PercPos.y, 0, 1);			
		float MidYFraction = Mathf.Clamp(PercPos.y, 0, 1);
		float ForeYFraction = Mathf.Clamp(PercPos.y, 0, 1);		

		BackOffset = new Vector2(m_MovementBack.x * BackXFraction, m_MovementBack.y * BackYFraction);
		MidOffset = new Vector2(m_MovementMid.x * MidXFraction, m_MovementMid.y * MidYFraction);
		ForeOffset = new Vector2(m_MovementFore.x * ForeXFraction, m_MovementFore.y * ForeYFraction);
		
		BackOffset.x += m_ImgBackAnimatedOffset;
		MidOffset.x += m_ImgMidAnimatedOffset;
		ForeOffset.x += m_ImgForeAnimatedOffset;
				
		// Wraps each offset into the layer size, e.g. 2645.33 % 1024 = 597.33. C# % keeps the
		// dividend's sign, so negative x gets one size added back. Y cannot be negative here
		// because its travel and fraction are both at least 0.
		BackOffset.x %= m_ImgBackSize.x;
		BackOffset.y %= m_ImgBackSize.y;
		MidOffset.x %= m_ImgMidSize.x;
		MidOffset.y %= m_ImgMidSize.y;
		ForeOffset.x %= m_ImgForeSize.x;
		ForeOffset.y %= m_ImgForeSize.y;
		
		if(BackOffset.x < 0) BackOffset.x += m_ImgBackSize.x;
		if(MidOffset.x < 0) MidOffset.x += m_ImgMidSize.x;
		if(ForeOffset.x < 0) ForeOffset.x += m_ImgForeSize.x;
		
		m_CurBGInfo.SetOffsets(BackOffset, MidOffset, ForeOffset);
		

		// Checked after this frame's offsets are applied, so the new size takes effect on the next
		// Update.
		if(m_CurrentOrthographicHeight != Cam.orthographicSize) {
			m_bSizesCalculated = false;
		}
	}
	
	public string GetName() {
		return m_Name;
	}
	
	/// <summary>
	/// 0 is back, 1 is mid and 2 is fore, and any other value falls back to back. Only the first
	/// sprite of each layer is returned.
	/// </summary>
	public GameObject GetLayer(int Layer) {
		switch(Layer) {
			case 0:
				return m_CurBGInfo.bgListBack[0].transform.gameObject;
			case 1:
				return m_CurBGInfo.bgListMid[0].transform.gameObject;
			case 2:
				return m_CurBGInfo.bgListFore[0].transform.gameObject;
			default:
				return m_CurBGInfo.bgListBack[0].transform.gameObject;			
		}
	}
	
	public void PostCreate(Map BaseMap) {
		
	}
}
