/*
 * Holds the inspector-assigned prefabs and materials, and hands out objects and textures through a
 * singleton set in Awake. Prefabs are found by name and can be served from a fixed-size pool of
 * pre-spawned, deactivated instances. CreatePrefab either activates a free pooled instance or
 * makes a new one, and DestroyPrefab parks pooled instances again instead of destroying them.
 * Awake also renders the current costume into a 128 × 128 greyscale PNG and loads it into the
 * ghost material. UpdateCostumeGreyscale can instead save one PNG per costume key, which
 * LoadServerGhostTexture reads back.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Describes one pooled prefab. NumWarmInstances is the count pre-spawned in Awake and then the
/// number of filled slots; it must not exceed MaxWarmInstances, which sizes both arrays.
/// WarmInstancesActive[i] is true while slot i is handed out.
/// </summary>
[Serializable]
public class GamePrefab
{
	public GameObject Prefab;
	public int NumWarmInstances;
	public int MaxWarmInstances;
	
	public GameObject[] WarmInstances;
	public Boolean[] WarmInstancesActive;
}

public class GamePrefabStore : MonoBehaviour
{
	public GamePrefab[] m_Prefabs;
	public Material[] m_Materials;
	
	private Dictionary<string, GamePrefab> m_PrefabsLookup;
	private Dictionary<string, Texture2D> m_TextureLookup;
	
	public GameObject m_pfbBlankQuad;
	public Material m_matMosGhost;
	
	private static GamePrefabStore m_Instance;
	
	public static GamePrefabStore instance
	{
		get
		{
			return m_Instance;
		}
	}
	
	/// <summary>
	/// Caches loaded textures by path. A missing texture is not cached, so each later request for
	/// that path loads and logs again.
	/// </summary>
	public Texture2D GetTexture(String filePath)
	{
		if (m_TextureLookup.ContainsKey(filePath) == true)
		{
			return m_TextureLookup[filePath];
		}
		
		Texture2D pTexture = Helpers.GetTexture(filePath, false);
		if (pTexture != null)
		{
			m_TextureLookup[filePath] = pTexture;
		}
		else
		{
			Helpers.Log("Couldn't find texture: " + filePath);
		}
		
		return pTexture;
	}
	
	/// <summary>
	/// Scans the materials in order, ignoring case, and returns the first match or null.
	/// </summary>
	public Material GetMaterial(String Name)
	{
		foreach(Material mat in m_Materials)
		{
			if (String.Equals(mat.name, Name, StringComparison.OrdinalIgnoreCase) == true)
			{
				return mat;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Destroys each pooled instance and sets each pool's count to 0, so later pooled CreatePrefab
	/// calls instantiate and fill again from slot 0.
	/// </summary>
	public void ResetWarmedInstances()
	{
		foreach(GamePrefab prefab in m_Prefabs)
		{
			for(int i=0; i<prefab.NumWarmInstances; i++)
			{
				Destroy(prefab.WarmInstances[i]);
			}
			
			prefab.NumWarmInstances = 0;
		}
	}
	
	/// <summary>
	/// A pooled instance is deactivated, moved far away, parented back under this store and marked
	/// free; any other object is destroyed. Setting the parameter to null clears only the local
	/// copy, not the caller's reference.
	/// </summary>
	public void DestroyPrefab(GameObject Prefab)
	{
		if (Prefab != null)
		{
			foreach(GamePrefab prefab in m_Prefabs)
			{
				for(int i=0; i<prefab.NumWarmInstances; i++)
				{
					if (prefab.WarmInstances[i] == Prefab)
					{
						prefab.WarmInstancesActive[i] = false;
						prefab.WarmInstances[i].transform.position = new Vector3(10000,100000,0);
						prefab.WarmInstances[i].transform.parent = this.transform;
						prefab.WarmInstances[i].SetActive(false);
						
						return;
					}
				}
			}
			
			Destroy(Prefab);
			Prefab = null;
		}
	}
	
	/// <summary>
	/// With bUsePrewarmed, the first free pooled instance is reactivated and returned still
	/// parented to this store at its parked position, so the caller must place it. If every slot is
	/// busy, a new instance is made and, while slots remain, stored as a busy pool entry. Without
	/// bUsePrewarmed, a fresh unpooled instance at the origin is returned. A name missing from the
	/// lookup throws KeyNotFoundException from the indexer.
	/// </summary>
	public GameObject CreatePrefab(String Name, bool bUsePrewarmed=false)
	{
		bool bAddInstance = false;
		GamePrefab prefab = m_PrefabsLookup[Name];
		if (bUsePrewarmed == true && prefab != null)
		{
			for(int i=0; i<prefab.NumWarmInstances; i++)
			{
				if (prefab.WarmInstancesActive[i] == false)
				{
					prefab.WarmInstancesActive[i] = true;
					prefab.WarmInstances[i].SetActive(true);
					
					return prefab.WarmInstances[i];
				}
			}
			
			// No free prewarmed object, so we have to create a new one for this usage and store if space left in the prewarmed list
			if(prefab.NumWarmInstances < prefab.MaxWarmInstances)
			{
				bAddInstance = true;
			}
		}
		
		if (prefab != null)
		{
			GameObject newObj = Instantiate(prefab.Prefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
			
			if (bAddInstance == true)
			{
				prefab.WarmInstances[prefab.NumWarmInstances] = newObj;
				prefab.WarmInstancesActive[prefab.NumWarmInstances] = true;
				prefab.NumWarmInstances = prefab.NumWarmInstances + 1;
			}
			
			return newObj;
		}
		
		Helpers.Log("Can't find: " + Name + " prefab");
		return null;
	}
	
	private void Awake()
	{
		// The lookups are built here, so GetTexture and CreatePrefab must not run before this
		// Awake.
		m_Instance = this;
		m_PrefabsLookup = new Dictionary<string, GamePrefab>();
		m_TextureLookup = new Dictionary<string, Texture2D>();
		
		int x=0;
		foreach(GamePrefab prefab in m_Prefabs)
		{
			// Prefabs are keyed by prefab name, and a later duplicate name replaces the earlier
			// one. The entry goes in first: the pre-spawn below looks it up.
			m_PrefabsLookup[prefab.Prefab.name] = prefab;
			if(prefab.MaxWarmInstances > 0)
			{
				// Pre-spawn instances for faster execution
				prefab.WarmInstances = new GameObject[prefab.MaxWarmInstances];
				prefab.WarmInstancesActive = new Boolean[prefab.MaxWarmInstances];
				
				// Pre-spawning calls CreatePrefab without pooling, so filling these slots does not
				// also add the objects as new pool entries.
				for(int i=0; i<prefab.NumWarmInstances; i++)
				{
					prefab.WarmInstances[i] = CreatePrefab(prefab.Prefab.name);
					
					// move inactive instances away
					prefab.WarmInstances[i].transform.parent = this.transform;
					prefab.WarmInstances[i].transform.position = new Vector3(10000,10000,0);
					prefab.WarmInstances[i].SetActive(false);
					prefab.WarmInstancesActive[i] = false;
				}
			}
			
			x++;
		}
		
		// Setup greyscale version of costume
		UpdateCostumeGreyscale(SaveManager.instance.CurrentAddonAccessories, SaveManager.instance.CurrentAddonClothing, SaveManager.instance.CurrentCostume, SaveManager.instance.CurrentAddonHats, SaveManager.instance.CurrentAddonMasks);
		
		// see if there is a custom ghost file and load that into memory
		LoadMosGhostTexture();
	}
	
	/// <summary>
	/// Replaces the pixels of the ghost material's texture with CustomMosGhost.png from the file
	/// folder if that file exists; otherwise the texture is left as it is. Awake calls this right
	/// after UpdateCostumeGreyscale has written that file. The cast requires the material's main
	/// texture to be a Texture2D.
	/// </summary>
	public void LoadMosGhostTexture()
	{
		string dir = Helpers.GetFileFolderPath();
		string filename = dir + "CustomMosGhost.png";
		
		if (File.Exists(filename) == true)
		{
			FileStream f = new FileStream(filename, FileMode.Open, FileAccess.Read);
			
			BinaryReader reader = new BinaryReader(f);
			int count = (int)f.Length;
			byte[] data = reader.ReadBytes(count);
			reader.Close();
			f.Close();
			
			((Texture2D)m_matMosGhost.mainTexture).LoadImage(data);
			((Texture2D)m_matMosGhost.mainTexture).Apply();
		}
	}
	
	/// <summary>
	/// Reads Key.png, as written by UpdateCostumeGreyscale with bUseKeyFilename, into a new
	/// point-filtered texture; LoadImage replaces the 128 × 128 size with the PNG's own size.
	/// Returns null when no file exists.
	/// </summary>
	public Texture2D LoadServerGhostTexture(int Key)
	{
		Texture2D pMosGhostTexture = null;
		
		string dir = Helpers.GetFileFolderPath();
		string filename = dir + Key.ToString() + ".png";
		
		if (File.Exists(filename) == true)
		{
			FileStream f = new FileStream(filename, FileMode.Open, FileAccess.Read);
			
			BinaryReader reader = new BinaryReader(f);
			int count = (int)f.Length;
			byte[] data = reader.ReadBytes(count);
			reader.Close();
			f.Close();
			
			pMosGhostTexture = new Texture2D(128, 128, TextureFormat.ARGB32, false);
			pMosGhostTexture.LoadImage(data);
			pMosGhostTexture.filterMode = FilterMode.Point;
			pMosGhostTexture.Apply();
		}
		
		return pMosGhostTexture;
	}
	
	/// <summary>
	/// Renders the five wearable layers with a temporary orthographic camera, reads back the
	/// pixels, turns them grey and saves a PNG. With bUseKeyFilename the file is named by the
	/// costume key, and the render is skipped when that file already exists. Otherwise
	/// CustomMosGhost.png is overwritten on each call. Returns the key either way.
	/// </summary>
	public int UpdateCostumeGreyscale(int CurrentAddonAccessories, int CurrentAddonClothing, int CurrentCostume, int CurrentAddonHats, int CurrentAddonMasks, bool bUseKeyFilename=false)
	{
		int iCurrentKey = Helpers.GetCostumeKey(CurrentAddonAccessories, CurrentAddonClothing, CurrentCostume, CurrentAddonHats, CurrentAddonMasks);
		if (bUseKeyFilename == true)
		{
			string dir = Helpers.GetFileFolderPath();
			string filename = dir + iCurrentKey.ToString() + ".png";
			
			if (File.Exists(filename) == true)
			{
				// Costume already exists
				return iCurrentKey;
			}
		}
		
		Helpers.Log("Update costume greyscale: " + iCurrentKey + " " + bUseKeyFilename);
		
		GameObject goCostumeCam = new GameObject();
		goCostumeCam.AddComponent(typeof(Camera));
		// orthographicSize is half the view height, so 64 gives a view 128 units tall on the
		// 128-pixel target, one unit per pixel.
		goCostumeCam.camera.orthographicSize = 64.0f;
		// With zero rotation the camera at z 5000 looks along +z toward the quads placed at 5010
		// plus their depth.
		goCostumeCam.transform.position = new Vector3(0.0f, 0.0f, 5000.00f);
		goCostumeCam.transform.eulerAngles = new Vector3(0, 0, 0);
		goCostumeCam.camera.orthographic = true;
		goCostumeCam.camera.backgroundColor = new Color(0.0f, 0, 0, 0.0f);
		goCostumeCam.camera.nearClipPlane = -10.0f;
		goCostumeCam.camera.clearFlags = CameraClearFlags.SolidColor;
		
		int width = 128;
		int height = 128;
		
		Texture2D GhostImage = new Texture2D(width, height, TextureFormat.ARGB32, false);
		
		GameObject[] goQuads = new GameObject[5];
		// Indexed by i, which is cast to eWearableItemType below, so each depth belongs to one
		// item type. A smaller value puts a quad nearer the camera, so it is drawn over the
		// others.
		float[] depths = new float[] {-1.75f, -1.5f, -1.0f, -2.0f, -1.75f};
		
    	for (int i=0; i<5; i++)
    	{
			float fDepth = depths[i];
			goQuads[i] = Instantiate(m_pfbBlankQuad, new Vector3(0, 0, 5010+fDepth), Quaternion.Euler(new Vector3(0, 0, 0))) as GameObject; 
			
			eWearableItemType eType = (eWearableItemType)i;
			int iUsedItemIndex = -1;
			switch(eType)
			{
			case eWearableItemType.Accessories:
				iUsedItemIndex = CurrentAddonAccessories;
				break;
			case eWearableItemType.Clothing:
				iUsedItemIndex = CurrentAddonClothing;
				break;
			case eWearableItemType.Costumes:
				iUsedItemIndex = CurrentCostume;
				break;
			case eWearableItemType.Hats:
				iUsedItemIndex = CurrentAddonHats;
				break;
			case eWearableItemType.Masks:
				iUsedItemIndex = CurrentAddonMasks;
				break;
			}
			
			// A negative index means nothing of that type is worn, and the quad is hidden. An
			// index past the list end is clamped to the last item; e.g. 7 with 5 items uses item
			// 4.
			if (iUsedItemIndex >= 0)
			{
				List<WearableItemData> pItems = WearableItemManager.GetAvailableItems(eType);
				if (iUsedItemIndex >= pItems.Count)
				{
					iUsedItemIndex = pItems.Count - 1;
				}
				WearableItemData pWearableData = pItems[iUsedItemIndex];
				
				string sFilename = "Shared/Mos/" + pWearableData.m_Type.ToString() + "/" + pWearableData.m_Texture;
				Texture2D ItemTexture = GamePrefabStore.instance.GetTexture(sFilename);
				goQuads[i].renderer.material.mainTexture = ItemTexture;
				
				goQuads[i].SetActive(true);
			}
			else
			{
				goQuads[i].SetActive(false);
			}
		}
		
		RenderTexture rt = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);
		rt.Create();
		// ReadPixels copies from RenderTexture.active, so rt is made active before rendering and
		// reading.
		RenderTexture.active = rt;
		goCostumeCam.camera.targetTexture = rt;
		goCostumeCam.camera.Render();
		
		GhostImage.ReadPixels(new Rect(0.0f, 0.0f, width, height), 0, 0, false);
	    GhostImage.Apply();
		
		for (int y=0; y<height; y++)
		{
			for (int x=0; x<width; x++)
			{
				Color col;
				
				col = GhostImage.GetPixel(x, y);
				
				float oldR = col.r; 
				float oldG = col.g; 
				float oldB = col.b; 
				// Uses the Rec. 709 luma weights; e.g. pure red becomes grey 0.2126. Alpha is then
				// scaled to 39 percent.
				float newR = (0.2126f * oldR) + (0.7152f * oldG) + (0.0722f * oldB);
				
				col.r = newR;
				col.g = newR;
				col.b = newR;
				col.a *= 0.39f;
				
				GhostImage.SetPixel(x, y, col);
			}
		}
		
		// The render texture is released only after ReadPixels and the pixel loop; the active
		// target is cleared first.
		RenderTexture.active = null;
		rt.DiscardContents(true, true);
		rt.Release();
		GameObject.DestroyImmediate(rt);
		
		byte[] bytes = GhostImage.EncodeToPNG();
		if (bUseKeyFilename == false)
		{
			File.WriteAllBytes(Helpers.GetFileFolderPath() + "CustomMosGhost.png", bytes);
		}
		else
		{
			File.WriteAllBytes(Helpers.GetFileFolderPath() + iCurrentKey.ToString() + ".png", bytes);
		}
		
		GameObject.DestroyImmediate(GhostImage);
		GhostImage = null;
		
		// The quads are hidden at once and destroyed at the end of the frame, and the camera is
		// destroyed after them.
		for (int i=0; i<5; i++)
    	{
			goQuads[i].SetActive(false);
			GameObject.Destroy(goQuads[i], 0.0f);
		}
		
		GameObject.Destroy(goCostumeCam);
		
		return iCurrentKey;
	}
}
