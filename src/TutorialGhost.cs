/*
 * Plays back recorded ghost data as a looping sprite. Create loads a binary resource by name,
 * decodes it into GhostData and creates the ghost prefab. Each Update then reads one recorded
 * frame, positions the sprite, picks its sheet cell, fades it near both loop ends and tints a
 * marker child from a 16-entry palette. Frames advance by one per Update from the start time to
 * the end time, both given in seconds and converted at 60 frames per second, then wrap. If the
 * resource is missing, only an error is recorded and Update does nothing.
 */
using UnityEngine;
using System.IO;

public class TutorialGhost : FXEmitter
{
	protected string				m_Filename;
	protected int					m_StartTime;
	protected int					m_EndTime;
	private GhostData				m_GhostData;
	private	int						m_CurrentFrame;
	private	SimpleSprite			m_RenderSprite;
	private	SimpleSprite			m_RenderSpriteMarker;
	/// <summary>
	/// Holds sixteen RGB triples stored flat, three floats per entry; Update reads them with an
	/// offset that is always a multiple of 3.
	/// </summary>
	static private float[] m_PaletteRGB = new float[]
		{
			0.0f, 0.0f, 0.0f,
			1.0f, 1.0f, 1.0f,
			0.8784314f, 0.2509804f, 0.2509804f,
			0.3764706f, 1.0f, 1.0f,
			0.8784314f, 0.3764706f, 0.8784314f,
			0.2509804f, 0.8784314f, 0.2509804f,
			0.2509804f, 0.2509804f, 0.8784314f,
			1.0f, 1.0f, 0.2509804f,
			0.8784314f, 0.627451f, 0.2509804f,
			0.6117647f, 0.45490196f, 0.28235295f,
			1.0f, 0.627451f, 0.627451f,
			0.32941177f, 0.32941177f, 0.32941177f,
			0.53333336f, 0.53333336f, 0.53333336f,
			0.627451f, 1.0f, 0.627451f,
			0.627451f, 0.627451f, 1.0f,
			0.7529412f, 0.7529412f, 0.7529412f
		};
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public							TutorialGhost()
									{
									}
	
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public override void			Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo)
									{
										base.Create(ObjectRoot, ObjectInfo);

										// store attribs
										m_Filename	= ObjectInfo.GetAttributeString("filename", "null");
										// Seconds become frame numbers at 60 per second, so the
										// defaults give frames 0 to 300.
										m_StartTime	= (int)(ObjectInfo.GetAttributeFloat("start", 0.0f) * 60.0f);
										m_EndTime	= (int)(ObjectInfo.GetAttributeFloat("end", 5.0f) * 60.0f);

										// load ghost from file
										TextAsset ghostFile = (TextAsset)Resources.Load("Shared/"+m_Filename, typeof(TextAsset));
										
										// A null result means nothing was found at Shared/ plus
										// the filename, in which case m_GhostData and m_GameObject
										// stay unset.
										if(ghostFile != null)
											{
											Stream S = new MemoryStream(ghostFile.bytes);
											BinaryReader BR = new BinaryReader(S);
											// Reads the whole stream, which holds exactly the
											// TextAsset's bytes, into one array for
											// SetFromCompressedData.
											byte[] ghostBytes = BR.ReadBytes((int)S.Length);

											m_GhostData = new GhostData();
											m_GhostData.SetFromCompressedData(ghostBytes);

											BR.Close();
											S.Close();
											
											// Create the gfx
											m_GameObject = GamePrefabStore.instance.CreatePrefab("pfbGhostMos");
											m_GameObject.transform.parent = ObjectRoot.transform;
											m_RenderSprite = m_GameObject.GetComponent(typeof(SimpleSprite)) as SimpleSprite;
											// The marker is the second child (index 1) of the
											// sprite's transform and must hold a SimpleSprite.
											m_RenderSpriteMarker = m_RenderSprite.transform.GetChild(1).GetComponent(typeof(SimpleSprite)) as SimpleSprite;
											
											m_CurrentFrame = m_StartTime;
											}
										else
											{
											Debug.Log("Warning: TutorialGhost not found - " + m_Filename);
											Helpers.AddError("Warning: TutorialGhost not found - " + m_Filename);
											}
									}
	
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public override void			Kill()
									{
									base.Kill();
									// Destroys the created prefab and clears the reference, which
									// is already null if the resource was never found.
									if(m_GameObject != null)
										{
										UnityEngine.Object.Destroy(m_GameObject);
										m_GameObject = null;
										}
									}
	
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public override void			Update(Map BaseMap, Vector2 PlayerPos, bool bMapActive)
									{
									base.Update(BaseMap, PlayerPos, bMapActive);

									if(m_GhostData != null)
										{
										float PosX;
										float PosY;
										int x0;
										int y0;
										bool FlipX;
										bool Stand;
										float Alpha;
										m_GhostData.GetFrameInfo(m_CurrentFrame, out PosX, out PosY, out x0, out y0, out FlipX, out Stand, out Alpha);
										// The alpha returned with the frame is replaced here. With
										// a start of 0 and an end of 300, frame 5 gives 0.25,
										// frame 290 gives 0.5, and frames between 20 and 280 give
										// 1.
										Alpha = 1.0f;
										if(m_CurrentFrame < m_StartTime + 20)
											Alpha = (float)(m_CurrentFrame - m_StartTime) / 20.0f;
										else
										if(m_CurrentFrame > m_EndTime - 20)
											Alpha = (float)(m_EndTime - m_CurrentFrame) / 20.0f;
										// The ghost sprite's colour is written only while fading,
										// but the marker below always gets the current alpha.
										if(Alpha < 1.0f)
											m_RenderSprite.SetColor(new Color(1.0f, 1.0f, 1.0f, Alpha));

										// The palette index steps every 7 frames and wraps after
										// 16 entries, which is 112 frames. For example, frame 50
										// gives 50 / 7 = 7 and an offset of 21.
										int PaletteOffset = (((m_CurrentFrame / 7) & 15) * 3);
										m_RenderSpriteMarker.SetColor(new Color(m_PaletteRGB[PaletteOffset+0], m_PaletteRGB[PaletteOffset+1], m_PaletteRGB[PaletteOffset+2], Alpha));

										if(Stand)
											{
											// Standing frames use the floored, negated recorded y
											// plus 1; all other frames are placed 50 units lower.
											m_GameObject.transform.position = new Vector3(PosX, Mathf.Floor(-(PosY + 0.01f))+1, 430);
											}
										else
											{
											m_GameObject.transform.position = new Vector3(PosX, Mathf.Floor(-(PosY + 0.01f))+1-50, 430);
											}

										// Each cell is 20 by 25 pixels; flipping gives a negative
										// width, and non-standing frames get a negative height.
										// Standing at x0 2, y0 3 yields (40, 99, 20, 25), the
										// flipped version yields (40, 99, -20, 25), and the
										// non-standing version yields (40, 74, 20, -25).
										int y1 = (y0 + 1);
										int x1 = x0 + 1;
										if(FlipX == true)
											{
											x1 = x0 - 1;
											}
										if(Stand == false)
											{
											y1 -= 1;
											y0 += 1;
											}
										
										m_RenderSprite.SetLowerLeftPixelAndDimensions(x0 * 20, y1 * 25 - 1, (x1 - x0) * 20, (y1 - y0) * 25);							
										
										m_CurrentFrame++;
										// Wraps back to the start frame, so playback loops over
										// frames start to end minus 1.
										if(m_CurrentFrame >= m_EndTime)
										{
											m_CurrentFrame = m_StartTime;
										}
											
										}
									}
	
	//--------------------------------------------------------------------------------------
	//
	//--------------------------------------------------------------------------------------
	public override void			PostCreate(Map BaseMap)
									{
									// Must do to get correct map XY
									base.PostCreate(BaseMap);
									}
}
