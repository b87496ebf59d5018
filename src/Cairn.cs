using UnityEngine;
/// <summary>
/// Displays a shared count for its area and fetches it asynchronously from the server at creation
/// time.
/// </summary>
public class Cairn : Trigger
{
	protected int		m_Area;						// The cairn zone this cairn is in
	protected int		m_CairnCount;
	protected SpriteText m_txtCairnCount;
	protected WWW 		m_hCairnCountDownload;

	public Cairn()
	{
	}
	
	//------------------------------------------------
	// Create
	//------------------------------------------------
	
	public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo)
	{
		base.Create(ObjectRoot, ObjectInfo);
		
		// Count is updated from server.
		m_CairnCount = 0;
		
		// But the area number must be in the level data
		m_Area = ObjectInfo.GetAttributeInt("area", -1);
		
		m_GameObject = GamePrefabStore.instance.CreatePrefab("pfbCairn", false);
		m_GameObject.transform.parent = ObjectRoot.transform;
		m_RenderSprite = m_GameObject.GetComponent(typeof(SimpleSprite)) as SimpleSprite;
		
		// The width is fixed at 80 but the height is kept, so the centre has to be recomputed.
		m_StartW = 80;
		m_WH = new Vector2(m_StartW, m_StartH);
		m_XYCentre = m_XY + m_WH * 0.5f;
		
		SpriteText[] TextObject = m_GameObject.GetComponentsInChildren<SpriteText>();
		if (TextObject != null)
		{
			foreach (SpriteText ThisSpriteText in TextObject)
			{
				// When several SpriteText children exist, the last one found is the one used.
				m_txtCairnCount = ThisSpriteText;
			}
		}
		
		// Get count from server
		if (ServerManager.instance != null)
		{
			m_hCairnCountDownload = ServerManager.instance.DownloadCairnCounts();
		}
		
		// Y is negated and taken at the bottom edge so the sprite stands on the trigger's floor.
		m_GameObject.transform.position = new Vector3(Mathf.Floor(m_XY.x), Mathf.Floor(-(m_XY.y + m_WH.y)), 430.0f);
	}
	
	//------------------------------------------------
	// Destroy
	//------------------------------------------------
	
	public override void Kill()
	{
		base.Kill();
	}
	
	//------------------------------------------------
	// Reset (for restarting at a checkpoint)
	//------------------------------------------------
	
	public override void Reset(Map BaseMap)
	{
		base.Reset(BaseMap);
	}
	
	//------------------------------------------------
	// Update
	//------------------------------------------------
	
	public override void Update(Map BaseMap, bool bMapActive)
	{
		base.Update(BaseMap, bMapActive);
		
		// Server updated our count?
		if(m_hCairnCountDownload != null && m_hCairnCountDownload.isDone)
		{
			bool bSuccess = true;
			
			// Expected reply is "TRUE#" followed by exactly 12 comma-separated counts; any other
			// shape counts as a failure.
			if(string.IsNullOrEmpty(m_hCairnCountDownload.error) == true &&
			   string.IsNullOrEmpty(m_hCairnCountDownload.text) == false)
			{
				// TRUE#12,11,10,0,3,2,4,5,6,8,7,1
				string[] Split1 = m_hCairnCountDownload.text.Split(new char[]{'#'});
				
				if(Split1.Length != 2)
				{
					bSuccess = false;
				}
				else
				{
					if(Split1[0] != "TRUE")
					{
						bSuccess = false;
					}
					else
					{
						string[] CountArr = Split1[1].Split(new char[]{','});
						
						if(CountArr.Length != 12)
						{
							bSuccess = false;
						}
						else
						{
							// Have to assume server downloads ordered by area number
							if(m_Area >= 0 && m_Area < CountArr.Length)
							{
								// A non-numeric entry throws here, which leaves the download
								// handle set.
								m_CairnCount = System.Convert.ToInt32(CountArr[m_Area]);
							}
							
							// Update text
							UpdateCairnCountText();
						}
					}
				}
			}
			else
			{
				bSuccess = false;
			}
			
			// Cleared whether or not parsing succeeded, so each request is handled once.
			m_hCairnCountDownload = null;
			
			if(bSuccess == false)
			{
				Debug.Log("Cairn count download failed");
			}
		}
	}
	
	//------------------------------------------------
	// PostCreate - tidy up after everything has been created
	//------------------------------------------------
	
	public override void PostCreate(Map BaseMap)
	{
		base.PostCreate(BaseMap);
	}
	
	private void UpdateCairnCountText()
	{
		if(m_txtCairnCount != null)
		{
			m_txtCairnCount.Text = m_CairnCount.ToString("#,##0");
		}
	}
	
	//
	// Updates count if we're allowed to use it. Returns TRUE if count was incremented
	//
	public bool IncrementCairnCount()
	{
		// Allowed once per area according to save data. The reply to the increment request is
		// parsed by Update like a count download.
		if(SaveManager.instance.HasUsedCairn(m_Area) == false)
		{
			// Increment local copy
			SaveManager.instance.SetCairnUsed(m_Area, true, true);
			m_CairnCount++;
			
			// Update text
			UpdateCairnCountText();
			
			// Increment on server
			if (ServerManager.instance != null)
			{
				m_hCairnCountDownload = ServerManager.instance.IncrementCairnCount(m_Area);
			}
			
			return true;
		}
		
		return false;
	}
}
