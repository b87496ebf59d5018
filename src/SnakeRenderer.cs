/*
 * Draws the snake game's food and snake cells as textured quads in immediate mode after the
 * attached camera renders. It reads lists shared by the game manager, taking a sprite from a
 * 16-by-8 atlas for each cell; snake sprites are chosen by where the neighbouring segments lie.
 * Setting m_CurrentSnake to null hides everything, including the food.
 */
using System.Collections.Generic;
using UnityEngine;

public class SnakeRenderer : MonoBehaviour 
{
	
	public Material		m_matSnakeSprites	= null;
	/// <summary>
	/// Reference to the game manager's list; null means draw nothing this frame.
	/// </summary>
	public List<SnakePosition> m_CurrentSnake	= null;
	public List<FoodPosition> m_CurrentFoodList =null;
	
	// Use this for initialization
	void Start () 
	{
		
			
	}
	
	void OnPostRender()
	{
		if (m_CurrentSnake == null)
		{
			return;
		}
		// The material pass has to be set before GL.Begin so the quads use the sprite atlas.
		m_matSnakeSprites.SetPass(0);
		
		GL.Begin(GL.QUADS);
		
		float fTexCoordMinX = 0.0f;
		// Atlas cells are 1/16 of the texture wide and 1/8 high, so it holds 16 columns and 8
		// rows.
		float fTexCoordMaxX = 1.0f/16.0f;
		
		float fTexCoordMinY = 0.875f;
		float fTexCoordMaxY = 1.000f;
		
		float z = 0.0f;
		float alpha = 1.0f;
		GL.Color(new Color(1.0f, 1.0f, 1.0f, alpha));

		
		
		// Each board cell is 48 units square, so the ten cells span 480 units.
		float spriteWidth = 48;
		
		Vector3 vVertex00 = new Vector3(0, 0, z);
		Vector3 vVertex10 = new Vector3(0, 0, z);
		Vector3 vVertex11 = new Vector3(0, 0, z);
		Vector3 vVertex01 = new Vector3(0, 0, z);
		
		for(int i = 0;i < m_CurrentFoodList.Count; i++)
		{
			FoodPosition food		= m_CurrentFoodList[i];
			
			// Food sprites sit in columns 4 to 9 of the top row, one for each food type from 0 to
			// 5.
			int		iColumnIdx = 4 + food.m_Type;
			int			iRowIdx = 0;

			fTexCoordMinX = 0.0625f * iColumnIdx;
			fTexCoordMaxX = fTexCoordMinX + 0.0625f;

			// Row 0 is the top of the texture: row 0 covers v from 0.875 to 1.0, and row 1 covers
			// 0.75 to 0.875.
			fTexCoordMaxY = 1.000f - (0.125f * iRowIdx);
			fTexCoordMinY = fTexCoordMaxY - 0.125f;

			// Uses the same wrap as the manager's NormalizeXPos and NormalizeYPos, so cells
			// outside 0..9 are drawn on the board.
			int pos_x = (food.m_X + 100000) % 10;
			int pos_y = (food.m_Y + 100000) % 10;
			
			vVertex00.x = pos_x * spriteWidth;
			vVertex00.y = (-pos_y) * spriteWidth;
			vVertex10.x = (pos_x + 1) * spriteWidth;
			vVertex10.y = (-pos_y) * spriteWidth;
			vVertex11.x = vVertex10.x;
			vVertex11.y = vVertex00.y + spriteWidth;
			vVertex01.x = vVertex00.x;
			vVertex01.y = vVertex00.y + spriteWidth;
			
			// Centres the board: cell (0,0) covers x -240..-192 and y 208..256, while cell (9,9)
			// covers x 192..240 and y -224..-176. Grid row 0 is at the top.
			vVertex00.x -= 240;
			vVertex10.x -= 240;
			vVertex11.x -= 240;
			vVertex01.x -= 240;
			
			vVertex00.y += 208;
			vVertex10.y += 208;
			vVertex11.y += 208;
			vVertex01.y += 208;
			
			// Corners are emitted in the order bottom-left, bottom-right, top-right, top-left,
			// each with its matching texture corner.
			GL.TexCoord2(fTexCoordMinX, fTexCoordMinY);
			GL.Vertex(vVertex00);
			
			GL.TexCoord2(fTexCoordMaxX, fTexCoordMinY);
			GL.Vertex(vVertex10);
			
			GL.TexCoord2(fTexCoordMaxX, fTexCoordMaxY);
			GL.Vertex(vVertex11);
			
			GL.TexCoord2(fTexCoordMinX, fTexCoordMaxY);
			GL.Vertex(vVertex01);
		}
		
		for(int i = 0;i < m_CurrentSnake.Count; i++)
		{
			SnakePosition snakePos	= m_CurrentSnake[i];
			
			int iColumnIdx	= 0;
			int iRowIdx		= 0;
			
			// Tail
			if (i == 0)
			{
				// The tail sprite is chosen by where the next cell lies. This reads index 1, so
				// the list needs at least two cells.
				SnakePosition nextPos	= m_CurrentSnake[i+1];
				// Stored coordinates are not wrapped, so neighbours still differ by exactly one
				// even across a board edge, and these comparisons keep working there.
				if (nextPos.m_Y > snakePos.m_Y)
				{
					iColumnIdx = 1;
					iRowIdx = 2;
				}
				else if (nextPos.m_Y < snakePos.m_Y)
				{
					iColumnIdx = 1;
					iRowIdx = 3;
				}
				else if (nextPos.m_X > snakePos.m_X)
				{
					iColumnIdx = 0;
					iRowIdx = 2;
				}
				else if (nextPos.m_X < snakePos.m_X)
				{
					iColumnIdx = 0;
					iRowIdx = 3;
				}
			}
			// Head
			else if(i == (m_CurrentSnake.Count - 1))
			{
				// The head sprite faces away from the previous cell. For example, a previous cell
				// to the left (smaller X) means the snake moves right and uses column 1.
				SnakePosition prevPos	= m_CurrentSnake[i-1];
				
				if (prevPos.m_Y > snakePos.m_Y)
				{
					iColumnIdx = 2;
					iRowIdx = 0;
				}
				else if (prevPos.m_Y < snakePos.m_Y)
				{
					iColumnIdx = 3;
					iRowIdx = 0;
				}
				else if (prevPos.m_X > snakePos.m_X)
				{
					iColumnIdx = 0;
					iRowIdx = 0;
				}
				else if (prevPos.m_X < snakePos.m_X)
				{
					iColumnIdx = 1;
					iRowIdx = 0;
				}
			}
			// Others
			else
			{
				SnakePosition prevPos	= m_CurrentSnake[i-1];
				SnakePosition nextPos	= m_CurrentSnake[i+1];
				
				// Straight middle pieces are tested first: horizontal uses column 0 and vertical
				// uses column 1 of row 1. If no test matches, the cell keeps column 0, row 0.
				if (prevPos.m_Y == nextPos.m_Y && prevPos.m_Y == snakePos.m_Y)
				{
					iColumnIdx = 0;
					iRowIdx = 1;
				}
				else if (prevPos.m_X == nextPos.m_X && prevPos.m_X == snakePos.m_X)
				{
					iColumnIdx = 1;
					iRowIdx = 1;
				}
				else if (prevPos.m_Y > snakePos.m_Y && nextPos.m_Y == snakePos.m_Y && nextPos.m_X > snakePos.m_X)
				{
					iColumnIdx = 2;
					iRowIdx = 1;
				}
				else if (prevPos.m_Y > snakePos.m_Y && nextPos.m_Y == snakePos.m_Y && nextPos.m_X < snakePos.m_X)
				{
					iColumnIdx = 3;
					iRowIdx = 1;
				}
				else if (prevPos.m_Y < snakePos.m_Y && nextPos.m_Y == snakePos.m_Y && nextPos.m_X > snakePos.m_X)
				{
					iColumnIdx = 2;
					iRowIdx = 2;
				}
				else if (prevPos.m_Y < snakePos.m_Y && nextPos.m_Y == snakePos.m_Y && nextPos.m_X < snakePos.m_X)
				{
					iColumnIdx = 3;
					iRowIdx = 2;
				}
				else if (nextPos.m_Y > snakePos.m_Y && prevPos.m_Y == snakePos.m_Y && prevPos.m_X > snakePos.m_X)
				{
					iColumnIdx = 2;
					iRowIdx = 1;
				}
				else if (nextPos.m_Y > snakePos.m_Y && prevPos.m_Y == snakePos.m_Y && prevPos.m_X < snakePos.m_X)
				{
					iColumnIdx = 3;
					iRowIdx = 1;
				}
				else if (nextPos.m_Y < snakePos.m_Y && prevPos.m_Y == snakePos.m_Y && prevPos.m_X > snakePos.m_X)
				{
					iColumnIdx = 2;
					iRowIdx = 2;
				}
				else if (nextPos.m_Y < snakePos.m_Y && prevPos.m_Y == snakePos.m_Y && prevPos.m_X < snakePos.m_X)
				{
					iColumnIdx = 3;
					iRowIdx = 2;
				}
			}
			
			fTexCoordMinX = 0.0625f * iColumnIdx;
			fTexCoordMaxX = fTexCoordMinX + 0.0625f;

			fTexCoordMaxY = 1.000f - (0.125f * iRowIdx);
			fTexCoordMinY = fTexCoordMaxY - 0.125f;

			int pos_x = (snakePos.m_X + 100000) % 10;
			int pos_y = (snakePos.m_Y + 100000) % 10;
			
			vVertex00.x = pos_x * spriteWidth;
			vVertex00.y = (-pos_y) * spriteWidth;
			vVertex10.x = (pos_x + 1) * spriteWidth;
			vVertex10.y = (-pos_y) * spriteWidth;
			vVertex11.x = vVertex10.x;
			vVertex11.y = vVertex00.y + spriteWidth;
			vVertex01.x = vVertex00.x;
			vVertex01.y = vVertex00.y + spriteWidth;
			
			vVertex00.x -= 240;
			vVertex10.x -= 240;
			vVertex11.x -= 240;
			vVertex01.x -= 240;
			
			vVertex00.y += 208;
			vVertex10.y += 208;
			vVertex11.y += 208;
			vVertex01.y += 208;
			
			
			GL.TexCoord2(fTexCoordMinX, fTexCoordMinY);
			GL.Vertex(vVertex00);
			

			GL.TexCoord2(fTexCoordMaxX, fTexCoordMinY);
			GL.Vertex(vVertex10);

			GL.TexCoord2(fTexCoordMaxX, fTexCoordMaxY);
			GL.Vertex(vVertex11);

			GL.TexCoord2(fTexCoordMinX, fTexCoordMaxY);
			GL.Vertex(vVertex01);
		}
		
		
		
		// A single Begin and End pair covers all the food and snake quads.
		GL.End();
		
	}

}
