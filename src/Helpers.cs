/*
 * A static utility class with no instance data that mixes runtime helpers with asset-building
 * helpers. The builders pad background images to power-of-two sizes and repack tilesets into
 * compacted textures with per-tile lookup tables. They write PNGs under the Resources iOS folders
 * only when the source file is not older than the cached output, and report write failures through
 * the shared static error log, which callers read and clear. The remaining members cover
 * reversible string wrapping, vector and easing maths, device checks cached in static fields, and
 * the store review prompt.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

public class Helpers
{
	/// <summary>
	/// Multiply a value in degrees by this to get radians, about 0.01745 per degree.
	/// </summary>
	public const float ONEDEGREEINRAD = Mathf.PI / 180.0f;

	/// <summary>
	/// Shared by every caller for the life of the process. GetErrorLog hands out this same list, so
	/// entries added later show up in a list a caller already holds.
	/// </summary>
	private static List<string> m_ErrorLog = new List<string>();

	private static List<Vector3> m_DebugPoints = new List<Vector3>();
	
	private static List<BBox> m_DebugBoxes = new List<BBox>();

	private static List<BCircle> m_DebugCircles = new List<BCircle>();

	public static void AddDebugBox(BBox Box)
	{
	}

	public static void AddDebugPoint(Vector3 Point)
	{
	}

	public static void AddDebugCircle(BCircle Circle)
	{
	}

	public static List<Vector3> GetDebugPoints()
	{
		return m_DebugPoints;
	}
	
	public static List<BBox> GetDebugBoxes()
	{
		return m_DebugBoxes;
	}

	public static List<BCircle> GetDebugCircles()
	{
		return m_DebugCircles;
	}

	public static void ClearDebugShapes()
	{
	}

	public static void AddError(string Error)
	{
		m_ErrorLog.Add(Error);
	}

	public static List<string> GetErrorLog()
	{
		return m_ErrorLog;
	}

	public static void ClearErrorLog()
	{
		m_ErrorLog.Clear();
	}

	/// <summary>
	/// Each part is offset and then weighted by a fixed constant, so outfits whose types hold fewer
	/// than 10 items each (100 accessories) get distinct keys.
	/// </summary>
	public static int GetCostumeKey(int CurrentAddonAccessories, int CurrentAddonClothing, int CurrentCostume, int CurrentAddonHats, int CurrentAddonMasks)
	{
		// Every input is shifted by its own offset before weighting. For example, all zeros give 3
		// + 6*100 + 9*1000 + 2*10000 + 15*100000 = 1529603.
		int Key = 0;

		CurrentAddonAccessories += 3;
		CurrentAddonClothing += 6;
		CurrentCostume += 9;		
		CurrentAddonHats += 2;
		CurrentAddonMasks += 15;

		Key += CurrentAddonAccessories;
		Key += (CurrentAddonClothing * 100);

		Key += (CurrentCostume * 1000);
		Key += (CurrentAddonHats * 10000);
		
		Key += (CurrentAddonMasks * 100000);

		return Key;
	}

	public static string SplitCamelCase(string str)
	{
		return str;
	}

	public static string UnwrapString(string str)
	{
		// Reverses WrapString: Base64 decoding gives one byte per character, and each byte is
		// XORed with the same position-dependent value used when wrapping.
		byte[] base64Data = Convert.FromBase64String(str);
		char[] unencryptedData = new char[base64Data.Length];
		int key = 158;
		int size = base64Data.Length;
		for (int i = 0; i < size; i++)
		{
			byte encryptedChar = base64Data[i];
			// The + and - bind tighter than ^, so the mask is (size - i + key). For a 3-byte
			// input, index 0 uses 161 and index 2 uses 159; the cast keeps the low 8 bits.
			byte unencryptedChar = (byte) (encryptedChar ^ size-i + key);
			unencryptedData[i] = (char) unencryptedChar;
		}
		
		return string.Intern(new string(unencryptedData));
	}
	
	public static string WrapString(string str)
	{
		int size = str.Length;
		byte[] encryptedData = new byte[size];
		int key = 158;
		for (int i = 0; i < encryptedData.Length; i++)
		{
			char unencryptedChar = str[i];
			// Same mask as UnwrapString, so XORing twice restores the character code. Both sides
			// must use the same key and the same length.
			byte encryptedChar = (byte) (unencryptedChar ^ size-i + key);
			encryptedData[i] = encryptedChar;
		}
		
		// Base64 keeps the result printable. Interning means equal wrapped strings share one
		// instance.
		string wrapperString = Convert.ToBase64String(encryptedData);
		
		return string.Intern(wrapperString);
	}

	public static void Log(string Msg)
	{
	}
	
	public static void LogError(string Msg)
	{
		Debug.LogError(Msg);
	}

	/// <summary>
	/// Day of the month, 1 to 31, taken from the local date.
	/// </summary>
	public static int GetCurrentDay()
	{
		return System.DateTime.Today.Day;
	}

	/// <summary>
	/// Relies on IsTablet's diagonal test: screens of 5 inches or more get a smaller scale.
	/// </summary>
	public static float GetDPADScale()
	{
		if (IsTablet())
		{
			return 0.75f;
		}

		return 1.0f;
	}

	/// <summary>
	/// The path is relative to a Resources folder and has no extension. The "as" cast yields null
	/// when the asset is missing or is not a texture.
	/// </summary>
	public static Texture2D GetTexture(string FileName, bool bClamp=false)
	{
		return Resources.Load(FileName, typeof(Texture2D)) as Texture2D;
	}

	/// <summary>
	/// Flattens area and stage row by row, so stage s of area a maps to a * stages-per-area + s.
	/// </summary>
	public static int GetGlobalStageIndex(int Area, int Stage)
	{
		return Area*PersistentGameData.NUM_STAGES_PER_AREA + Stage;
	}

	public static bool IsLastStage(int Area, int Stage)
	{
		if (Area == 4 && Stage == 5)
		{
			return true;
		}

		return false;
	}

	public static bool IsNextStageComplete(int Area, int Stage)
	{
		// Steps to the following stage, wrapping after stage 5 to stage 0 of the next area. For
		// example, (1, 5) becomes (2, 0).
		if (Stage < 5)
		{
			Stage++;
		}
		else
		{
			Area++;
			Stage = 0;
		}

		bool bBadgeFastestTime = false;
		bool bBadgeAllCoins = false;
		bool bBadgeSkull = false;
		bool bBadgeCompleted = false;

		SaveManager.instance.GetStageBadges(Area, Stage, ref bBadgeFastestTime, ref bBadgeAllCoins, ref bBadgeSkull, ref bBadgeCompleted);

		// Only the completed badge decides the result. The other badges are read and ignored.
		return bBadgeCompleted;
	}

	/// <summary>
	/// Both ends are inclusive, so InRange(1, 1, 2) is true. If a is greater than b, the result is
	/// false for every v.
	/// </summary>
	public static bool InRange(float a, float v, float b)
	{
		if ((a <= v) && (v <= b))
		{
			return true;
		}

		return false;
	}

	public static void WriteAllBytes(string OutPath, byte[] SourceDataPtr)
	{
		File.WriteAllBytes(OutPath, SourceDataPtr);
	}
	
	/// <summary>
	/// InDate is a count of elapsed seconds. The result starts with a space and is wrapped in
	/// parentheses, for example 7200 gives " (2 hours ago)".
	/// </summary>
	public static string GetDateString(uint InDate)
	{
		string DateString = "";
		float SecondsSinceSave = InDate;

		if (SecondsSinceSave < 0.0f)
		{
			SecondsSinceSave = 0;
		}

		if (SecondsSinceSave < 60.0f * 60.0f)
		{
			SecondsSinceSave /= 60.0f;
			int Minutes = (int) (SecondsSinceSave);
			// Anything under a minute, even 0 seconds, is reported as "1 minute ago".
			if (Minutes <= 0) { Minutes = 1; }

			if (Minutes == 1)
			{
				DateString = DateString + " (1 minute ago";
			}
			else
			{
				DateString = DateString + " (" + Minutes + " minutes ago";
			}
		}
		else if (SecondsSinceSave < 60.0f * 60.0f * 24.0f)
		{
			SecondsSinceSave /= 60.0f * 60.0f;
			int Hours = (int) (SecondsSinceSave);
			if (Hours <= 0) { Hours = 1; }

			if (Hours == 1)
			{
				DateString = DateString + " (1 hour ago";
			}
			else
			{
				DateString = DateString + " (" + Hours + " hours ago";
			}
		}
		else if (SecondsSinceSave < 60.0f * 60.0f * 24.0f * 30.0f)
		{
			// One to 29 days. For example, 100000 seconds is about 1.16 days, which truncates to 1
			// and reads "yesterday".
			SecondsSinceSave /= 60.0f * 60.0f * 24.0f;
			int Days = (int) (SecondsSinceSave);

			if (Days == 1)
			{
				DateString = DateString + " (yesterday";
			}
			else
			{
				DateString = DateString + " (" + Days + " days ago";
			}
		}
		else if (SecondsSinceSave < 60.0f * 60.0f * 24.0f * 30.0f * 12.0f)
		{
			// A month is counted as 30 days here, so 5184000 seconds reads "2 months ago".
			SecondsSinceSave /= 60.0f * 60.0f * 24.0f * 30.0f;
			int Months = (int) (SecondsSinceSave);

			if (Months == 1)
			{
				DateString = DateString + " (1 month ago";
			}
			else
			{
				DateString = DateString + " (" + Months + " months ago";
			}
		}
		else
		{
			// A year is 12 of those months, so 360 days.
			SecondsSinceSave /= 60.0f * 60.0f * 24.0f * 30.0f * 12.0f;
			int Years = (int) (SecondsSinceSave);
			
			if (Years == 1)
			{
				DateString = DateString + " (1 year ago";
			}
			else
			{
				DateString = DateString + " (" + Years + " years ago";
			}
		}

		DateString = DateString + ")";
		
		return DateString;
	}

	/// <summary>
	/// Welds vertices in quadratic time. A vertex merges into the first kept vertex within
	/// threshold whose UV is exactly equal, otherwise it is kept itself.
	/// </summary>
	public static void RemoveDuplicateVerts (Mesh mesh, float threshold) {
		var verts = mesh.vertices;
		var uvs = mesh.uv;
		var uniqueVerts = new List<Vector3>();
		var uniqueUVs = new List<Vector2>();
		int index=0;
		foreach (var vert in verts) {
			int uniq=0;
			foreach (var v in uniqueVerts) {
				// Kept vertices and kept UVs are appended together, so uniq indexes both lists in
				// step.
				if (Vector3.Distance(v,vert)<=threshold && mesh.uv[index]==uniqueUVs[uniq]) {
					goto skip;
				}
				uniq++;
			}
			uniqueVerts.Add(vert);
			uniqueUVs.Add(mesh.uv[index]);
			skip:
			index++;
		}
		// Triangles are remapped with the same test in the same order, so each index finds the
		// kept vertex its original vertex merged into.
		var tris = mesh.triangles;
		for (var i=0; i<tris.Length; i++) {
			for (var j=0; j<uniqueVerts.Count; j++) {
				if (Vector3.Distance(uniqueVerts[j], verts[tris[i]])<=threshold && uniqueUVs[j]==uvs[tris[i]]) {
					tris[i] = j;
					break;
				}
			}
		}
		// Clearing first lets a smaller vertex array be assigned without the old triangles
		// pointing past its end. Vertices must be set before triangles for the same reason. Only
		// positions, triangles and UVs are rebuilt.
		mesh.Clear();
		mesh.vertices = uniqueVerts.ToArray();
		mesh.triangles = tris;
		mesh.uv = uniqueUVs.ToArray();
		mesh.RecalculateBounds();
	}

	/// <summary>
	/// Returns the original size as "W,H", or "8,8" when the texture cannot be loaded. The PNG is
	/// written only when the source is not older than the existing iOS copy.
	/// </summary>
	public static string ConvertTexToNearestPowerOfTwo(string Name)
	{
		Texture2D SourceTex = GetTexture("Maps/Backgrounds/"+Name);
		if (SourceTex == null)
		{
			Helpers.Log("Couldn't convert background: "+Name);
			return "8,8";
		}

		string ResPath = Application.dataPath+"/../Assets/Resources/";

		string OutPath = ResPath+"Maps/Backgrounds/iOS/"+Name+"_iOS.png";

		int OldW = SourceTex.width;
		int NewW = NearestPower(OldW);
		int OldH = SourceTex.height;
		int NewH = NearestPower(OldH);

		string ReturnString = OldW + "," + OldH;

		// A file that does not exist reports a very early write time, so a missing iOS copy never
		// counts as newer and conversion goes ahead.
		DateTime FileWriteTime = System.IO.File.GetLastWriteTime(ResPath+"Maps/Backgrounds/"+Name+".png");
		DateTime CacheWriteTime = System.IO.File.GetLastWriteTime(OutPath);

		if (DateTime.Compare(FileWriteTime, CacheWriteTime) < 0)
		{
			Helpers.Log(Name + " texture is older than iOS version - skipping conversion");
			return ReturnString;
		}

		Helpers.Log("Converting background: "+Name+" from "+OldW+"x"+OldH+" to "+NewW+"x"+NewH);
		
		Texture2D NewTex = new Texture2D(NewW, NewH, TextureFormat.ARGB32, false);
		// Texture rows count from the bottom, so shifting each row up by NewH-OldH places the
		// image in the top-left of the new texture. For example, 300x200 becomes 512x256 with a
		// 56-row offset.
		for (int y=0; y<OldH; y++)
		{
			//Bottom Align
			NewTex.SetPixels(0, y+(NewH-OldH), OldW, 1, SourceTex.GetPixels(0, y, OldW, 1));
		}
		
		byte[] Result = NewTex.EncodeToPNG();

		try
		{
			Helpers.Log(Name + " texture is newer - building iOS version");
			WriteAllBytes(OutPath, Result);
		}
		catch
		{
			Helpers.LogError("Error trying to write iOS background file: "+Name);
			Helpers.AddError("Error trying to write iOS background file: "+Name);
		}

		return ReturnString;
	}

	/// <summary>
	/// Smallest power of two that is at least Num. For example, 300 gives 512, 256 gives 256, and
	/// anything up to 1 gives 1.
	/// </summary>
	static public int NearestPower(int Num)
	{
		int i=0;
		for (i=1; i<Num; i*= 2)
		{
		}
		
		return i;
	}

	/// <summary>
	/// Cuts InputTex into 20x20 tiles and drops empty ones. Each remaining tile is copied into the
	/// next free slot of a same-width texture. Every lookup is keyed by the source tile index.
	/// </summary>
	public static void AddTileBorder(Texture2D InputTex, string FileName, byte[] CollisionMask, ref Dictionary<int,int> FlatTileLookup, ref Dictionary<int, bool> FlatCoveringTileLookup,
		ref Dictionary<int, bool> FlatDamageTileLookup, ref Dictionary<int,bool> FlatNoCollisionLookup)
	{
		Texture2D MyTex = new Texture2D(InputTex.width, InputTex.height, TextureFormat.ARGB32, false);

		Color[] BlockData = new Color[400];
		Color[] NewBlockData = new Color[400];

		bool bValidTSX = true;

		if (CollisionMask != null)
		{
			// The mask has one byte per pixel at twice the width and twice the height, so
			// (2w)*(2h) = 4wh bytes. On a mismatch the mask is ignored rather than read.
			int MaskSize = InputTex.width * InputTex.height * 4; //Width and height are doubled but each pixel is only 1 byte
			if (CollisionMask.Length != MaskSize)
			{
				Helpers.LogError(
					"Image size of '" + InputTex.name + ".png' doesn't match TSX file width & height");
				Helpers.AddError("Image size of '" + InputTex.name + ".png' doesn't match TSX file width & height");
				bValidTSX = false;
			}
		}

		// Dictionary.Add fails on a duplicate key, so these tables must be empty before tiles are
		// added again.
		FlatTileLookup.Clear();
		FlatDamageTileLookup.Clear();
		FlatNoCollisionLookup.Clear();

		int NumSourceTiles = InputTex.width/20 * (InputTex.height/20);

		int SourceTilesPerRow = InputTex.width/20;
		int DestTilesPerRow = InputTex.width/20;

		int FlatNum = 0;

		for (int i=0; i<NumSourceTiles; i++)
		{
			// Tiles are numbered row by row from the top-left. For example, with 10 tiles per row,
			// tile 15 starts at (100, 20).
			int CurX = (i%SourceTilesPerRow)*20;
			int CurY = (i/SourceTilesPerRow)*20;

			if (GetBlock(InputTex, CurX, CurY, 20, 20, ref BlockData))
			{
				bool bCoversTile = false;

				bool bCausesDamage = false;
				bool bNoCollision = false;

				// A tile counts as covering only if all 400 pixels are opaque (alpha above 0.99)
				// and not pure black.
				int TotalSolidPixels = 0;

				int MyMaskX;
				int MyMaskY;

				for (int y=0; y<20; y++)
				{
					for (int x=0; x<20; x++)
					{
						int MyCheckX = x;
						int MyCheckY = y;
						if (MyCheckX < 0)  { MyCheckX = 0; }
						if (MyCheckX > 19) { MyCheckX = 19; }
						if (MyCheckY < 0)  { MyCheckY = 0; }
						if (MyCheckY > 19) { MyCheckY = 19; }
						
						int RefInd = MyCheckX + (MyCheckY) * 20;
						
						int BlockInd = x+y*20;
						Color NewCol = BlockData[RefInd];
						
						//Bool to see if the map should be able to cover a player or not
						if (NewCol.a > 0.99f)
						{
							if ((NewCol.r > 0.0f) || (NewCol.g > 0.0f) || (NewCol.b > 0.0f))
							{
								TotalSolidPixels++;
							}
						}

						//Clear where alpha is zero:
						if (NewCol.a <= 0.0f)
						{
							NewCol.r = 0.0f;
							NewCol.g = 0.0f;
							NewCol.b = 0.0f;
						}

						if (CollisionMask != null && bValidTSX == true)
						{
							//Handle the collision mask:
							MyMaskX = CurX + MyCheckX;
							MyMaskY = CurY + MyCheckY;

							MyMaskX *= 2;//CollisionMask is 2x as large as source tileset
							MyMaskY *= 2;

							// Mask rows are 2*width bytes long. Only the top-left byte of each 2x2
							// mask block under a tile pixel is sampled.
							byte MyValue = CollisionMask[(MyMaskX + ((MyMaskY)*InputTex.width*2))];
							
							// One matching byte anywhere in the tile is enough to set the flag for
							// the whole tile.
							if (MyValue == 244)
							{
								bCausesDamage = true;
							}
							
							if (MyValue == 253)
							{
								bCausesDamage = true;
							}
							if ((MyValue == 252) || (MyValue == 254))
							{
								bNoCollision = true;
							}
						}

						NewBlockData[BlockInd] = NewCol;
					}
				}

				//Determine if it's a covering tile
				if (TotalSolidPixels == (20*20))
				{
					bCoversTile = true;
				}

				// FlatNum counts only kept tiles, so later tiles slide back to fill slots left by
				// empty ones.
				int DestX = (FlatNum%DestTilesPerRow)*20;
				int DestY = (FlatNum/DestTilesPerRow)*20;

				SetBlock(MyTex, DestX, DestY, 20, 20, 1, 1, ref NewBlockData);

				// The tile's compacted slot. The covering and damage tables get an entry only when
				// their flag is true.
				FlatTileLookup.Add(i, FlatNum);
				if (bCoversTile)
				{
					FlatCoveringTileLookup.Add(i, bCoversTile);
				}
				if (bCausesDamage)
				{
					FlatDamageTileLookup.Add(i, bCausesDamage);
				}
				// Entries are added only for tiles where no no-collision byte was seen, and their
				// value is always false.
				if (!bNoCollision)
				{
					FlatNoCollisionLookup.Add(i, bNoCollision);
				}

				FlatNum++;
			}
		}

		byte[] Result = MyTex.EncodeToPNG();

		string ResPath = Application.dataPath+"/../Assets/Resources/";
		string OutPath = ResPath+"Maps/Tilesets/iOS/"+FileName+"_iOS.png";

		try
		{
			DateTime FileWriteTime = System.IO.File.GetLastWriteTime(ResPath+"Maps/Tilesets/"+FileName+".png");
			DateTime CacheWriteTime = System.IO.File.GetLastWriteTime(OutPath);

			// Writes when the source is at least as new as the cached copy. This also happens when
			// the copy is missing, because a missing file reports a very early time.
			if (DateTime.Compare(FileWriteTime, CacheWriteTime) >= 0)
			{
				Helpers.Log(FileName + " texture is newer - building iOS version");
				WriteAllBytes(OutPath, Result);
			}
			else
			{
				Helpers.Log(FileName + " texture is older than iOS version - skipping conversion");
			}
		}
		catch
		{
			Helpers.LogError("Error trying to write iOS tileset file: "+FileName);
			Helpers.AddError("Error trying to write iOS tileset file: "+FileName);
		}

	}

	/// <summary>
	/// Reads W*H pixels row by row into InputBlockData, with y counted from the top of the image.
	/// The array must hold at least W*H colours. Returns true once any pixel has alpha above zero.
	/// </summary>
	static private bool GetBlock(Texture2D InputTex, int CurX, int CurY, int W, int H, ref Color[] InputBlockData)
	{
		int i = 0;
		bool bContainsData = false;
		for (int y=CurY; y<(CurY+H); y++)
		{
			for (int x=CurX; x<(CurX+W); x++)
			{
				// Flips y, because texture rows count from the bottom while tile coordinates count
				// from the top.
				InputBlockData[i] = InputTex.GetPixel(x, InputTex.height-1 - (y));
				if (bContainsData == false)
				{
					Color MyPix = InputBlockData[i];

					if ((MyPix.r >= 0.0f) && (MyPix.g >= 0.0f) && (MyPix.b >= 0.0f) && (MyPix.a > 0.0f))
					{
						//Needed to detect "not completely empty" tiles:
						//(some end up being 0.00001234, 0.0, 0.0, 0.0)
						bContainsData = true;
					}
				}

				i++;
			}
		}
		
		return bContainsData;
	}
	
	/// <summary>
	/// Writes the block in the same top-down order GetBlock reads it.
	/// </summary>
	static private void SetBlock(Texture2D OutputTex, int CurX, int CurY, int W, int H, int RightBorder, int BottomBorder, ref Color[] OutputBlockData)
	{
		int i = 0;
		for (int y=CurY; y<(CurY+H); y++)
		{
			for (int x=CurX; x<(CurX+W); x++)
			{
				OutputTex.SetPixel(x, OutputTex.height-1 - (y), OutputBlockData[i]);
				i++;
			}
		}
		
		// A transparent column just right of the block and a transparent row just below it, each
		// extended by the border size.
		Color BorderCol = new Color(0.0f, 0.0f, 0.0f, 0.0f);
		
		for (int y=CurY; y<(CurY+H+BottomBorder); y++)
		{
			OutputTex.SetPixel(CurX+W, OutputTex.height-1 - (y), BorderCol);
		}
		
		for (int x=CurX; x<(CurX+W+RightBorder); x++)
		{
			OutputTex.SetPixel(x, OutputTex.height-1 - (CurY+H), BorderCol);
		}
	}
	
	/// <summary>
	/// Returns a folder path ending in "/". Editor, desktop and Android builds use
	/// persistentDataPath; any other platform uses the user's Documents folder.
	/// </summary>
	public static string GetFileFolderPath()
	{
		string DesPath = string.Empty;

		if (Application.isEditor || Application.platform == RuntimePlatform.WindowsPlayer ||
		    Application.platform == RuntimePlatform.LinuxPlayer || Application.platform == RuntimePlatform.OSXPlayer ||
		    Application.platform == RuntimePlatform.Android)
		{
			DesPath = Application.persistentDataPath + "/";
		}
		else
		{
			// Appends "Documents" only when the personal folder does not already end with it.
			string PathVar = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			
			if (!PathVar.EndsWith("Documents"))
			{
				PathVar = Path.Combine(PathVar, "Documents");
			}
			
			DesPath = PathVar + "/";
		}

		return DesPath;
	}

	// DeltaTend is just a way to 'tend' a float to over value,
	// but according to the clock, instead of a fixed framerate.
	// (This is surprisingly hard to do with a 'Lerp').
	public static void DeltaTend(ref float Current, float Target, float DeltaMult, float fDeltaTime)
	{
		// One whole step moves 20 percent of the remaining gap. TimeMult counts how many such
		// steps the elapsed time is worth.
		float PerFrameMult = 0.2f;
		
		float TimeMult = fDeltaTime*DeltaMult/PerFrameMult;
		
		// For example, DeltaMult 1 and 0.5 s give 2.5 steps. From 0 toward 100 the two whole steps
		// reach 20 and then 36, and the 0.5 remainder moves 0.1 of the gap, giving 42.4.
		int NumLoop = (int)TimeMult;
		TimeMult -= NumLoop;
		TimeMult *= PerFrameMult;
		
		for (int i=0; i<NumLoop; i++)
		{
			float Delta = Target - Current;
			Current = Current + Delta*PerFrameMult;
		}
		
		float MyDelta = Target - Current;
		Current = Current + MyDelta*TimeMult;
	}

	/// <summary>
	/// Angle in radians of the vector from v2 to v1, measured from the +x axis and in the range -pi
	/// to pi.
	/// </summary>
	public static float Vector2Angle(Vector2 v1, Vector2 v2)
	{
		return Mathf.Atan2(v1.y-v2.y, v1.x-v2.x);
	}

	public static float Vector2DistanceSqr(Vector2 v1, Vector2 v2)
	{
		return (v1.y-v2.y)*(v1.y-v2.y) + (v1.x-v2.x)*(v1.x-v2.x);
	}

	public static float Vector2DistanceSqr(Vector2 v1, float v2x, float v2y)
	{
		return (v1.y-v2y)*(v1.y-v2y) + (v1.x-v2x)*(v1.x-v2x);
	}

	/// <summary>
	/// The z part of the 3D cross product. It is positive when v2 lies counter-clockwise from v1,
	/// and zero when they are parallel.
	/// </summary>
	public static float Vector2Cross(Vector2 v1, Vector2 v2)
	{
		return v1.x * v2.y - v1.y * v2.x;
	}

	public static float SpringFloat(float time, float start, float delta, float duration) {
		// Progress is clamped to 0..1, so the result is start at t = 0 and exactly start + delta
		// at t = 1.
		float t = time/duration;
		t = Mathf.Clamp01(t);
		// The damped sine makes the curve overshoot. At t = 0.5 the factor is about 1.05, so the
		// value passes the target before settling.
		t = (Mathf.Sin(t * Mathf.PI * (0.2f + 2.5f * t * t * t)) * Mathf.Pow(1f - t, 2.2f) + t) * (1f + (1.2f * (1f - t)));
		return start + t*delta;
	}

	static private bool bHighPoweredSet = false;
	static private bool bHighPoweredValue = false;
	/// <summary>
	/// Evaluated on the first call and cached for the process lifetime.
	/// </summary>
	public static bool IsHighPowered()
	{
		if (!bHighPoweredSet) {
			bHighPoweredSet = true;
			bHighPoweredValue = Helpers.GetHighPowered();
		}

		return bHighPoweredValue;
	}

	private static bool GetHighPowered()
	{
		// graphicsShaderLevel 30 corresponds to Shader Model 3.0.
		if (SystemInfo.graphicsShaderLevel >= 30)
		{
			return true;
		}


		return false;
	}

	public static bool IsFixedFrameRate()
	{
		return true;
	}

	static private bool bIs60FPSCalculated = false;
	static private bool bIs60FPS = false;
	/// <summary>
	/// Cached after the first call. The result is true for shader level 40 or higher, or for level
	/// 30 or higher combined with any of the memory, image-effect or shadow conditions below.
	/// </summary>
	public static bool Is60FPS()
	{
		if (bIs60FPSCalculated)
		{
			return bIs60FPS;
		}

		bIs60FPS = false;
		if (SystemInfo.graphicsShaderLevel >= 40)
		{
			bIs60FPS = true;
		}
		
		//0 is a special case, opengl es 2.0
		if (SystemInfo.graphicsShaderLevel >= 30)
		{
			// graphicsMemorySize is in megabytes.
			if (SystemInfo.graphicsMemorySize > 100 && SystemInfo.supportsImageEffects)
			{
				bIs60FPS = true;
			}

			if (SystemInfo.graphicsMemorySize > 200)
			{
				bIs60FPS = true;
			}
			
			if (SystemInfo.supportsShadows)
			{
				bIs60FPS = true;
			}
		}
		
		bIs60FPSCalculated = true;
		return bIs60FPS;
	}

	/// <summary>
	/// Empty input gives 0. Only the low byte of each character counts.
	/// </summary>
	public static float GetStringChecksum(string InString)
	{
		int hash = 0; char chr;

		foreach (char c in InString)
		{
			chr = c;
			// Masking to 8 bits before each multiply keeps the hash bounded. For example, "A" (65)
			// gives 65 * (193 + 325) = 33670.
			hash += (byte)chr;
			hash &= 0xff;
			hash *= (193 + (byte)chr * 5);
		}

		return (float)hash;
	}

	/// <summary>
	/// h is in degrees and wrapped into 0..360. V at or below 0 gives black, and S at or below 0
	/// gives grey at level V.
	/// </summary>
	public static Color HSV2RGB(float h, float S, float V)
	{
		float R, G, B;

		while (h < 0)
		{
			h += 360.0f;
		}
		while (h >= 360)
		{
			h -= 360.0f;
		}
		if (V <= 0)
		{
			R=G=B=0;
		}
		else if (S <= 0)
		{
			R=G=B=V;
		}
		else
		{
			// The integer part picks one of six 60-degree sectors, and f is the position within
			// that sector. For example, h = 120, S = 1, V = 1 gives sector 2 with f = 0, so the
			// colour is (0, 1, 0).
			float hf = h/60.0f;
			int i = (int)(Math.Floor((double)hf));
			float f = hf-i;
			float pv = V * (1-S);
			float qv = V*(1-S*f);
			float tv = V*(1 - S * (1-f));

			switch (i)
			{
			case 0:
				R = V;
				G = tv;
				B = pv;
				break;
			case 1:
				R = qv;
				G = V;
				B = pv;
				break;
			case 2:
				R = pv;
				G = V;
				B = tv;
				break;
			case 3:
				R = pv;
				G = qv;
				B = V;
				break;
			case 4:
				R = tv;
				G = pv;
				B = V;
				break;
			case 5:
				R = V;
				G = pv;
				B = qv;
				break;
			case 6:
				R = V;
				G = tv;
				B = pv;
				break;
			case -1:
				R = V;
				G = pv;
				B = qv;
				break;
			default:
				R = G = B = V;
				break;
			}
		}

		return new Color(R, G, B, 1.0f);
	}

	// Strings have a maximum length of 65,534 in an Android APK, so need
	// to chop string into pieces and merge it on the fly on startup.
	public static string ConvertStringArrayToString(string[] array)
	{
		// Joins with no separator. An empty array gives an empty string.
		return string.Join("", array);
	}

	public static void AskForReview(bool bAlwaysShow)
	{
		if (bAlwaysShow)
		{
			EtceteraAndroid.askForReviewNow(TextManager.GetText("FE_RATEUS_HEADER3"), TextManager.GetText("FE_RATEUS_DESC3"),
			                                false);
		}
		else
		{
			// Range with integer bounds excludes 100, so each of the two text sets is shown half
			// of the time.
			int RandomDialog = UnityEngine.Random.Range(0, 100);
			if (RandomDialog < 50)
			{
				EtceteraAndroid.askForReview(2, 48, 36, TextManager.GetText("FE_RATEUS_HEADER"),
				                             TextManager.GetText("FE_RATEUS_DESC"), false);
			}
			else
			{
				EtceteraAndroid.askForReview(2, 48, 36, TextManager.GetText("FE_RATEUS_HEADER2"),
				                             TextManager.GetText("FE_RATEUS_DESC2"), false);
			}
		}
	}


	/// <summary>
	/// Counts bits in parallel. For example, 11 (binary 1011) becomes pair counts 0110, then nibble
	/// count 3, and multiplying by 0x01010101 sums the bytes into the top byte, which &gt;&gt; 24
	/// returns: 3.
	/// </summary>
	public static int NumberOfSetBits(int i)
	{
		// Java: use >>> instead of >>
		// C or C++: use uint32_t
		i = i - ((i >> 1) & 0x55555555);
		i = (i & 0x33333333) + ((i >> 2) & 0x33333333);
		return (((i + (i >> 4)) & 0x0F0F0F0F) * 0x01010101) >> 24;
	}

	/// <summary>
	/// A screen size in pixels divided by dpi gives inches. A diagonal of 5 inches or more counts
	/// as a tablet, and an unknown dpi of 0 never does.
	/// </summary>
	public static bool IsTablet()
	{
		float DPI = Screen.dpi;
		
		if (DPI != 0)
		{
			// For example, 1280x800 at 160 dpi is 8 by 5 inches, a diagonal of about 9.4, so it
			// counts as a tablet.
			Vector2 vScreen = new Vector2(Screen.width, Screen.height);
			vScreen /= DPI;
			
			float vScreenLength = vScreen.magnitude;
			
			if (vScreenLength >= 5.0f)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		else
		{
			return false;
		}
	}
}
