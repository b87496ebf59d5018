/*
 * Runs a ten-by-ten wrap-around snake minigame that cycles through get-ready, playing and
 * game-over states. Each frame, Update calls UpdateGame to drive the state machine and messages,
 * then UpdateSnake to read touch and pad input and advance the snake on a fixed step. The snake
 * and food lists are handed by reference to a SnakeRenderer, which draws whatever they hold.
 * m_SnakeUpdateTimer is shared between the two update methods: parking it at a large negative
 * value freezes movement until UpdateGame sets it back to 0. A beaten high score is stored through
 * SaveManager when the game-over pause ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SnakeMosGameManager : MonoBehaviour 
{
	public Camera	m_GUICamera		= null;
	public PackedSprite	m_sprGUIDPad= null;
	public PackedSprite	m_sprGUIFire= null;
	public PackedSprite	m_sprGUISelect1= null;
	public PackedSprite	m_sprGUISelect2= null;
	
	public SpriteText	m_txtInfo	= null;
	public GameObject	m_sprInfoBG	= null;
	public SpriteText	m_txtCurrentScore	= null;
	public SpriteText	m_txtHighScore	= null;
	
	
	
	public SnakeRenderer m_SnakeRenderer = null;
	
	
	
	public int m_WorldWidth = 10;
	public int m_WorldHeight = 10;
	
	/// <summary>
	/// Cells in order from tail (index 0) to head (last index). Coordinates are not wrapped when
	/// stored, so they can drift outside 0..9; only NormalizeXPos and NormalizeYPos map them onto
	/// the board.
	/// </summary>
	private List<SnakePosition> m_CurrentSnake = new List<SnakePosition>();
	private List<FoodPosition> m_CurrentFoodList = new List<FoodPosition>();
	
	/// <summary>
	/// Direction codes are 0 up (Y decreases), 1 right (X increases), 2 down (Y increases) and 3
	/// left. m_NewSnakeDirection holds the latest input and is copied here only on a movement step.
	/// </summary>
	private int m_SnakeDirection = 0;
	private int m_NewSnakeDirection = 0;
	
	
	
	/// <summary>
	/// Step accumulator; a step happens each time it reaches 0.13 seconds.
	/// </summary>
	private float m_SnakeUpdateTimer = 0;
	
	private float m_GameOverTimer = 0;
	private float m_GetReadyTimer = 0;
	
	private int m_CurrentScore = 0;
	private int m_HighScore = 0;
	
	private eSnakeGameState m_GameState = eSnakeGameState.GS_GETREADY;
	
	public enum eSnakeGameState
	{
		GS_GETREADY,
		GS_PLAYING,
		GS_GAMEOVER,
	}

	
	void Start () 
	{
		Application.targetFrameRate = 60;
		
		m_CurrentScore = 0;
		m_HighScore = SaveManager.instance.m_Minigame_HighScore_Snake;
		
		ResetGame();
		
		playarea.instance.Init();
		playarea.instance.SetCamera(m_GUICamera);
	}
	
	void ResetGame()
	{
		m_GameState = eSnakeGameState.GS_GETREADY;
		
		m_CurrentFoodList.Clear();
		// The renderer gets the same list object, so later Add and RemoveAt calls are visible to
		// it without being assigned again.
		m_SnakeRenderer.m_CurrentFoodList = m_CurrentFoodList;
		AddFood();
		
		m_CurrentSnake.Clear();
		m_SnakeRenderer.m_CurrentSnake = m_CurrentSnake;
		
		SnakePosition pos01 = new SnakePosition();
		SnakePosition pos02 = new SnakePosition();
		SnakePosition pos03 = new SnakePosition();
		SnakePosition pos04 = new SnakePosition();
		SnakePosition pos05 = new SnakePosition();
		
		pos01.m_X = 3;
		pos01.m_Y = 5;
		pos02.m_X = 4;
		pos02.m_Y = 5;
		pos03.m_X = 5;
		pos03.m_Y = 5;
		pos04.m_X = 6;
		pos04.m_Y = 5;
		pos05.m_X = 7;
		pos05.m_Y = 5;
		
		// The snake starts as five cells on row 5, from the tail at x 3 to the head at x 7,
		// heading right.
		m_SnakeDirection = 1;
		m_NewSnakeDirection = 1;
		
		m_CurrentSnake.Add(pos01);
		m_CurrentSnake.Add(pos02);
		m_CurrentSnake.Add(pos03);
		m_CurrentSnake.Add(pos04);
		m_CurrentSnake.Add(pos05);
		
		m_CurrentScore = 0;
		
		// At 1/60 per frame this value never climbs back to 0.13 during a session, so the snake
		// stays still until UpdateGame sets the timer to 0 after Get Ready.
		m_SnakeUpdateTimer = -10000;
		m_GetReadyTimer		= 0;
	}
	
	// Update is called once per frame
	void Update () 
	{
		// A fixed 1/60 s step is used instead of the measured frame time, so game speed follows
		// the frame rate requested in Start.
		float fDeltaTime = 1.0f / 60.0f;
		
		playarea.instance.Update();

		// UpdateGame runs first, so on the frame that leaves Get Ready the timer is already reset
		// to 0 before UpdateSnake adds to it.
		UpdateGame(fDeltaTime);
		UpdateSnake(fDeltaTime);
		
		m_txtCurrentScore.Text	= "Score: " + m_CurrentScore;
		m_txtHighScore.Text		= "High: " + m_HighScore;
	}
	
	void UpdateSnake(float fDeltaTime)
	{
		bool LeftPress = false, RightPress = false, UpPress = false, DownPress = false, FastPress = false,
			ChangeSkin1 = false, ChangeSkin2 = false;
		Vector2 mouseXY = playarea.instance.GetMouseXY(true);
		Vector2 RelativeMouseXY = mouseXY - new Vector2(m_sprGUIDPad.transform.position.x, m_sprGUIDPad.transform.position.y);
		float TouchDistance = RelativeMouseXY.magnitude;
		// Maps the touch offset to compass degrees with 0 meaning up. Example: a touch straight
		// above the pad centre gives atan2(1, 0) = π/2, plus 3π/2 = 2π, which is 360 and wraps to
		// 0. An offset to the right gives π + 3π/2, which is 450 and wraps to 90.
		float angle = Mathf.Atan2(RelativeMouseXY.normalized.y, -RelativeMouseXY.normalized.x);
		angle += (3.0f * Mathf.PI / 2.0f);
		angle *= (180/Mathf.PI);
		angle %= 360;
		if (playarea.instance.GetMouseDownStatus())
		{
			Vector2 BtnTouchPos = playarea.instance.GetMouseXY(true);
			Vector2 VectorFireBtn = BtnTouchPos - new Vector2(m_sprGUIFire.transform.position.x, m_sprGUIFire.transform.position.y);
			if (VectorFireBtn.magnitude < 80.0f)
			{
				FastPress = true;
			}
			Vector2 ChoiseBtn1 = BtnTouchPos - new Vector2(m_sprGUISelect1.transform.position.x, m_sprGUISelect1.transform.position.y);
			if (ChoiseBtn1.magnitude < 60.0f)
			{
				ChangeSkin1 = true;
			}
			Vector2 ChoiseBtn2 = BtnTouchPos - new Vector2(m_sprGUISelect2.transform.position.x, m_sprGUISelect2.transform.position.y);
			if (ChoiseBtn2.magnitude < 60.0f)
			{
				ChangeSkin2 = true;
			}
			// The D-pad only reacts within 90 units of its centre. An angle of exactly 45, 135,
			// 225 or 315 sets no direction.
			if (TouchDistance < 90.0f)
			{
				if (angle > 315 || angle < 45) UpPress = true;
				if (angle > 45 && angle < 135) RightPress = true;
				if (angle > 135 && angle < 225) DownPress = true;
				if (angle > 225 && angle < 315) LeftPress = true;
			}
		}
		if (ChangeSkin1)
		{
			PlayerPrefs.SetInt("FromMG", 1);
			Application.LoadLevel("Game");
		}
		// These checks run in order, so if several are true the last one wins; down overrides up,
		// which overrides right, which overrides left.
		if (playarea.instance.GetPadLeftPressed() || LeftPress)
		{
			m_NewSnakeDirection = 3;
		}
		if (playarea.instance.GetPadRightPressed() || RightPress)
		{
			m_NewSnakeDirection = 1;
		}
		if (playarea.instance.GetPadUpPressed() || UpPress)
		{
			m_NewSnakeDirection = 0;
		}
		if (playarea.instance.GetPadDownPressed() || DownPress)
		{
			m_NewSnakeDirection = 2;
		}

		if (FastPress)
		{
			// Holding the fire button doubles the accumulation rate, so a step comes about every
			// 0.065 s instead of every 0.13 s.
			m_SnakeUpdateTimer += (fDeltaTime * 2.00f);
		}
		else
		{
			m_SnakeUpdateTimer += fDeltaTime;
		}
		if (m_SnakeUpdateTimer < 0.13f)
		{
			return;
		}
		
		// At most one step is taken per call, and subtracting keeps the remainder instead of
		// dropping it.
		m_SnakeUpdateTimer -= 0.130f;
		
		// Reads the last two cells, so the snake must always have at least two.
		SnakePosition beforeHeadPos = m_CurrentSnake[m_CurrentSnake.Count - 2];
		SnakePosition headPos = m_CurrentSnake[m_CurrentSnake.Count - 1];
		SnakePosition newHeadPos = new SnakePosition();
		
		newHeadPos.m_X = headPos.m_X;
		newHeadPos.m_Y = headPos.m_Y;
		
		bool inSameWay = false;
		// Ignores a requested direction that would move the head straight back onto the cell
		// behind it. For example, when heading right, the neck is at x-1, so asking for left sets
		// inSameWay and the old direction is kept.
		switch(m_NewSnakeDirection)
		{
		case 0: // up
			if ((newHeadPos.m_Y - 1) == beforeHeadPos.m_Y && newHeadPos.m_X == beforeHeadPos.m_X)
			{
				inSameWay = true;
			}
			
			break;
			
		case 1: // right
			if (newHeadPos.m_Y == beforeHeadPos.m_Y && (newHeadPos.m_X + 1) == beforeHeadPos.m_X)
			{
				inSameWay = true;
			}
			break;
			
		case 2: // down
			if ((newHeadPos.m_Y + 1) == beforeHeadPos.m_Y && newHeadPos.m_X == beforeHeadPos.m_X)
			{
				inSameWay = true;
			}
			break;
			
		case 3: // left
			if (newHeadPos.m_Y == beforeHeadPos.m_Y && (newHeadPos.m_X - 1) == beforeHeadPos.m_X)
			{
				inSameWay = true;
			}
			break;
		}
		
		if (inSameWay == false)
		{
			m_SnakeDirection = m_NewSnakeDirection;
		}

		switch(m_SnakeDirection)
		{
		case 0: // up
			newHeadPos.m_Y--;
			break;
			
		case 1: // right
			newHeadPos.m_X++;
			break;
			
		case 2: // down
			newHeadPos.m_Y++;
			break;
			
		case 3: // left
			newHeadPos.m_X--;
			break;
		}
		
		m_CurrentSnake.Add(newHeadPos);

		// Check if newHead is Food
		bool isFoodExist = false;
		for(int i = 0; i < m_CurrentFoodList.Count; i++)
		{
			FoodPosition food = m_CurrentFoodList[i];
			
			if (NormalizeXPos(food.m_X) == NormalizeXPos(newHeadPos.m_X) && NormalizeYPos(food.m_Y) == NormalizeYPos(newHeadPos.m_Y))
			{
				// The score is the length including the new head, before any tail removal. The
				// first bite of a five-cell snake scores 6.
				m_CurrentScore += m_CurrentSnake.Count;
				m_CurrentFoodList.RemoveAt(i);
				i--;
				isFoodExist = true;
			}
		}
		
		if (isFoodExist)
		{
			AddFood();
		}
		else
		{
			// When no food is eaten, the tail is dropped so the length stays the same; eating
			// skips this, so the snake grows by one.
			m_CurrentSnake.RemoveAt(0);
		}
		
		// Check if newHeadPos is GameOver.
		for(int i = 0; i < m_CurrentSnake.Count - 1; i++)
		{
			// The loop stops before the last index so the new head is not compared with itself.
			// Positions are wrapped first, so cells that meet after crossing an edge still
			// collide.
			SnakePosition oldPos = m_CurrentSnake[i];
			
			if (NormalizeXPos(oldPos.m_X) == NormalizeXPos(newHeadPos.m_X) && NormalizeYPos(oldPos.m_Y) == NormalizeYPos(newHeadPos.m_Y))
			{
				// GAME OVER
				m_GameState = eSnakeGameState.GS_GAMEOVER;
				m_GameOverTimer = 0;
				// Freezes movement for the game-over pause; ResetGame reapplies the same value.
				m_SnakeUpdateTimer = -10000;
				break;
			}
		}
	}
	
	void AddFood()
	{
		FoodPosition newFoodPos = new FoodPosition();
		bool isLocationFound = true;

		do 
		{
			isLocationFound = true;

			// The int overload of Random.Range excludes its upper bound, so food lands on cells
			// 0..9. The loop retries until the cell is not under any snake segment.
			newFoodPos.m_X = UnityEngine.Random.Range(0, 10);
			newFoodPos.m_Y = UnityEngine.Random.Range(0, 10);
			// The type 0..5 picks which food sprite the renderer draws.
			newFoodPos.m_Type = UnityEngine.Random.Range(0, 6);
			
			for (int i = 0; i < m_CurrentSnake.Count; i++)
			{
				SnakePosition snakePos = m_CurrentSnake[i];

				if (NormalizeXPos(snakePos.m_X) == NormalizeXPos(newFoodPos.m_X) && NormalizeYPos(snakePos.m_Y) == NormalizeYPos(newFoodPos.m_Y))
				{
					isLocationFound = false;
					break;
				}
			}
		} while(isLocationFound == false);
		
		m_CurrentFoodList.Add(newFoodPos);
	}
	
	
	void UpdateGame(float fDeltaTime)
	{
		switch(m_GameState)
		{
		case eSnakeGameState.GS_GETREADY:
		{	
			m_GetReadyTimer += fDeltaTime;
			
			if (m_GetReadyTimer > 2.50f)
			{
				m_sprInfoBG.SetActive(false);
				m_txtInfo.gameObject.SetActive(false);
				m_SnakeUpdateTimer = 0;
				m_GameState = eSnakeGameState.GS_PLAYING;
			}
			else
			{
				m_sprInfoBG.SetActive(true);
				m_txtInfo.gameObject.SetActive(true);
				m_txtInfo.Text = "Get Ready!";
			}
		}
			break;
			
		case eSnakeGameState.GS_PLAYING:
			// Restores the list that may have been set to null while blinking in the game-over
			// state.
			m_SnakeRenderer.m_CurrentSnake = m_CurrentSnake;
			break;

		case eSnakeGameState.GS_GAMEOVER:
		{	
			m_GameOverTimer += fDeltaTime;
			
			m_sprInfoBG.SetActive(true);
			m_txtInfo.gameObject.SetActive(true);
			
			if (m_CurrentScore > m_HighScore)
			{
				m_txtInfo.Text = "Game Over\nNew High Score!";
			}
			else
			{
				m_txtInfo.Text = "Game Over";
			}
			
			// The value changes every 1/20 s, so the snake and food are hidden on every other 0.05
			// s slice of the pause.
			int iBlinking = (int)(m_GameOverTimer * 20);
			if ((iBlinking & 1) == 0)
			{
				m_SnakeRenderer.m_CurrentSnake = null;
			}
			else
			{
				m_SnakeRenderer.m_CurrentSnake = m_CurrentSnake;
			}
			
			if (m_GameOverTimer > 2.5f)
			{
				// The New High Score message is chosen before this point, while m_HighScore still
				// holds the old value.
				if (m_CurrentScore > m_HighScore)
				{
					m_HighScore = m_CurrentScore;
					SaveManager.instance.m_Minigame_HighScore_Snake = m_HighScore;
					SaveManager.instance.SaveData(false, SaveManager.eMergeFlags.BestMerge);
				}
				
				ResetGame();
			}
		}
			break;
		}
	}
	
	int NormalizeXPos(int Pos)
	{
		// Wraps any coordinate above -100000 into 0..9. Example: -1 becomes 99999 % 10 = 9, and 10
		// becomes 0.
		return (Pos + 100000) % 10;
	}
	int NormalizeYPos(int Pos)
	{
		return (Pos + 100000) % 10;
	}
}
