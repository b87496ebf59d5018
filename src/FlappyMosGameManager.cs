/*
 * Runs a side-scrolling flap minigame in which the character stays at a fixed X while pipe pairs
 * spawn at the right and slide left. Update advances it by a fixed 1/60 step. It polls input, then
 * UpdateGame handles the select buttons, info text, game-over timer and parallax scroll;
 * UpdateObstacles spawns, moves, scores and culls pipes; and UpdateMos applies gravity, flaps, and
 * ground and pipe collisions. Nothing falls, scrolls or spawns until the first flap sets
 * m_bGameStarted. The high score is loaded from SaveManager at start and written back when a round
 * beats it.
 */
using UnityEngine;
using System.Collections.Generic;

public class FlappyMosGameManager : MonoBehaviour {
	public enum eFlappyGameState {
		GS_GETREADY,
		GS_PLAYING,
		GS_GAMEOVER
	};

	public Camera					m_GUICamera;
	public PackedSprite				m_sprGUIDPad;
	public PackedSprite				m_sprGUIFire;
	public PackedSprite				m_sprGUISelect1;
	public PackedSprite				m_sprGUISelect2;
	public SpriteText				m_txtCurrentScore;
	public SpriteText				m_txtHighScore;
	public SpriteText				m_txtInfo;
	public GameObject				m_sprInfoBG;
	public PackedSprite				m_sprFlappyMos;
	public GameObject				m_grpBackground;
	public GameObject				m_grpGround;
	public GameObject				m_pfbPipeTop;
	public GameObject				m_pfbPipeBottom;

	/// <summary>
	/// Scroll speed in units per second; at 20, a pipe spawned at X 400 needs 850 / 20 = 42.5
	/// seconds to reach the -450 cull point.
	/// </summary>
	public float m_GameSpeed = 20.0f;

	private float m_BackgroundXOffset;
	private float m_GroundXOffset;
	private float m_MosAnimFrame;

	private float m_MosX;
	private float m_MosY;
	private float m_MosAccel;

	private float m_ObstacleCreationTimer;

	/// <summary>
	/// Tracks whether the touch was already held, so a held touch flaps only once, on its press.
	/// </summary>
	private bool m_bMouseDown;
	private bool m_bGameStarted;

	/// <summary>
	/// Total scroll distance driving the parallax layers; ResetGame leaves it unchanged.
	/// </summary>
	private float m_GameOffset;
	private float m_GameOverTimer;
	private int m_CurrentScore;
	private int m_HighScore;

	private List<FlappyObstacle> m_Obstacles = new List<FlappyObstacle>();

	private eFlappyGameState m_GameState;

	void Start() {
		Application.targetFrameRate = 60;

		m_CurrentScore = 0;
		m_HighScore = SaveManager.instance.m_Minigame_HighScore_Flappy;

		ResetGame();

		playarea.instance.Init();
		playarea.instance.SetCamera(m_GUICamera);
	}

	private void ResetGame() {
		m_BackgroundXOffset = 0;
		m_GroundXOffset = 0;
		m_MosAnimFrame = 0;
		m_GameState = eFlappyGameState.GS_PLAYING;

		foreach (FlappyObstacle curObstacle in m_Obstacles) {
			Destroy(curObstacle.m_sprPipeTop);
			Destroy(curObstacle.m_sprPipeBottom);
		}

		m_Obstacles.Clear();

		// The huge delay blocks spawning until UpdateMos sets it to 0.5 seconds on the first flap.
		m_ObstacleCreationTimer = 2000000;

		m_MosX = -170;
		m_MosY = -60;
		m_MosAccel = 0;

		m_CurrentScore = 0;
		m_GameOverTimer = 0;

		m_bMouseDown = false;
		m_bGameStarted = false;
	}

	private void Update() {
		float fDeltaTime = 1.0f / 60;

		playarea.instance.Update();

		UpdateGame(fDeltaTime);
		UpdateObstacles(fDeltaTime);
		UpdateMos(fDeltaTime);

		m_txtCurrentScore.Text = "Score: " + m_CurrentScore;
		m_txtHighScore.Text = "High: " + m_HighScore;
	}

	private void UpdateObstacles(float fDeltaTime) {
		if (m_GameState != eFlappyGameState.GS_PLAYING) {
			return;
		}

		// After each spawn, the next one is delayed by a random 0.95 to 2 seconds.
		m_ObstacleCreationTimer -= fDeltaTime;
		if (m_ObstacleCreationTimer < 0) {
			m_ObstacleCreationTimer = Random.Range(0.95f, 2.0f);

			AddObstacle();
		}

		for (int i = 0; i < m_Obstacles.Count; i++) {
			FlappyObstacle curObstacle = m_Obstacles[i];

			curObstacle.m_X -= fDeltaTime * m_GameSpeed;

			// A pipe scores once, when its right edge (width 96) plus 16 passes MosX; with MosX at
			// -170, that happens once X drops below -282.
			if (curObstacle.m_X + 96 + 16 < m_MosX && curObstacle.m_bAddedToScore == false) {
				m_CurrentScore++;
				curObstacle.m_bAddedToScore = true;
			}

			if (curObstacle.m_X < -450) {
				Destroy(curObstacle.m_sprPipeTop);
				Destroy(curObstacle.m_sprPipeBottom);

				// Decrementing i after RemoveAt keeps the next pipe from being skipped.
				m_Obstacles.RemoveAt(i);
				i--;
			} else {
				curObstacle.m_sprPipeTop.transform.localPosition = new Vector3(curObstacle.m_X, -curObstacle.m_Y, 4);
				// The bottom pipe sits Gap units below the top pipe's Y, leaving the opening
				// between them.
				curObstacle.m_sprPipeBottom.transform.localPosition = new Vector3(curObstacle.m_X, -(curObstacle.m_Y + curObstacle.m_Gap), 4);
			}
		}
	}

	private void UpdateGame(float fDeltaTime) {
		bool leftHit = false;
		bool rightHit = false;

		if (playarea.instance.GetMouseDownStatus()) {
			Vector2 mouseDownXY = playarea.instance.GetMouseXY(true);

			// Left select button
			if ((mouseDownXY - new Vector2(m_sprGUISelect1.transform.position.x, m_sprGUISelect1.transform.position.y)).magnitude < 60) {
				leftHit = true;
			}

			// Right select button
			if ((mouseDownXY - new Vector2(m_sprGUISelect2.transform.position.x, m_sprGUISelect2.transform.position.y)).magnitude < 60) {
				rightHit = true;
			}
		}

		if (leftHit) {
			PlayerPrefs.SetInt("FromMG", 1);

			Application.LoadLevel("Game");
		}

		switch (m_GameState) {
			case eFlappyGameState.GS_PLAYING: // Play Game
				// Before the first flap, the instructions are shown and the scroll offset does not
				// advance.
				if (m_bGameStarted == false) {
					m_sprInfoBG.SetActive(true);
					m_txtInfo.gameObject.SetActive(true);
					m_txtInfo.Text = "Tap to Flap\nAvoid the pillars";
				}
				else {
					m_sprInfoBG.SetActive(false);
					m_txtInfo.gameObject.SetActive(false);

					m_GameOffset += fDeltaTime * m_GameSpeed;
				}
				break;
			case eFlappyGameState.GS_GAMEOVER: // Game Over
				m_GameOverTimer += fDeltaTime;
				m_sprInfoBG.SetActive(true);
				m_txtInfo.gameObject.SetActive(true);
				if (m_CurrentScore > m_HighScore) {
					m_txtInfo.Text = "Game Over\nNew High Score!";
				}
				else {
					m_txtInfo.Text = "Game Over";
				}

				// After 2 seconds of game over, a better score is stored in SaveManager and saved
				// before the round resets.
				if (m_GameOverTimer > 2.0f) {
					if (m_CurrentScore > m_HighScore) {
						m_HighScore = m_CurrentScore;

						SaveManager.instance.m_Minigame_HighScore_Flappy = m_HighScore;
						SaveManager.instance.SaveData(false, SaveManager.eMergeFlags.BestMerge);
					}

					ResetGame();
				}
				break;
		}

		// The background scrolls at half speed and the ground at full speed, both wrapping every
		// 432 units; C# % keeps the dividend's sign. For example, an offset of 1000 gives -68 and
		// -136.
		m_BackgroundXOffset = -m_GameOffset / 2 % 432;
		m_GroundXOffset = -m_GameOffset / 1 % 432;
		
		m_grpBackground.transform.localPosition = new Vector3(-400 + m_BackgroundXOffset, 0, 10);
		m_grpGround.transform.localPosition = new Vector3(-400 + m_GroundXOffset, 0, 0);
	}

	private void UpdateMos(float fDeltaTime) {
		switch (m_GameState) {
			case eFlappyGameState.GS_PLAYING: // Play Game
				m_MosAnimFrame += fDeltaTime * 10f;

				if (m_bGameStarted) {
					// Gravity adds 0.33 per frame, but only after the first flap, so the character
					// hovers until then.
					m_MosAccel += 0.33f;
				}

				m_MosY += m_MosAccel;

				// The ceiling at -240 only clamps the position; it does not end the game.
				if (m_MosY < -240) {
					m_MosY = -240;
				}

				// Hitting the ground at 92 bounces with half the speed reversed and ends the
				// round.
				if (m_MosY > 92) {
					m_MosY = 92;
					m_MosAccel = -m_MosAccel / 2;

					m_GameState = eFlappyGameState.GS_GAMEOVER;
				}

				// Holds whether the game had started before this frame's input, so the first flap
				// can be detected below.
				bool bStartedThisFrame = m_bGameStarted;
				if (playarea.instance.GetPadJumpSelectPressed(true)) {
					// A flap replaces the velocity with -159 / 30 = -5.3 rather than adding to it.
					m_MosAccel = -159 / 30f;
					m_bGameStarted = true;
				}

				if (playarea.instance.GetMouseDownStatus() == true && m_bMouseDown == false) {
					m_bMouseDown = true;

					m_MosAccel = -159 / 30f;
					m_bGameStarted = true;
				}

				if (bStartedThisFrame == false && m_bGameStarted == true) {
					m_ObstacleCreationTimer = 0.5f;
				}

				// Collision uses a radius-15 circle offset by (1, 5) from the character position.
				BCircle mosCircle = new BCircle(m_MosX + 1, m_MosY + 5, 15);

				foreach (FlappyObstacle curObstacle in m_Obstacles) {
					// Each pipe collides as a 96-wide box extending 400 units up from Y and 400
					// units down from Y + Gap.
					BBox topCollider = new BBox(curObstacle.m_X, curObstacle.m_Y - 400, 96, 400);
					BBox bottomCollider = new BBox(curObstacle.m_X, curObstacle.m_Y + curObstacle.m_Gap, 96, 400);

					if (topCollider.IsIntersecting(mosCircle) == true) {
						m_GameState = eFlappyGameState.GS_GAMEOVER;
					} else if (bottomCollider.IsIntersecting(mosCircle) == true) {
						// When the character hits the lower pipe while past its left edge and
						// above Y + Gap, its velocity is reversed and divided by 1.3 before the
						// round ends.
						if (m_MosX > curObstacle.m_X && m_MosY < curObstacle.m_Y + curObstacle.m_Gap) {
							m_MosAccel = -m_MosAccel / 1.3f;
						}

						m_GameState = eFlappyGameState.GS_GAMEOVER;
					}
				}

				break;
			// After game over, the character keeps falling and bouncing on the ground, but there
			// is no flap input and no collision.
			case eFlappyGameState.GS_GAMEOVER:
				m_MosAccel += 0.33f;

				m_MosY += m_MosAccel;

				if (m_MosY > 92) {
					m_MosY = 92;
					m_MosAccel = -m_MosAccel / 2;

					m_GameState = eFlappyGameState.GS_GAMEOVER;
				}

				break;
		}

		// Tilt is twice the upward speed, clamped to ±30 degrees; for example, a fresh flap of
		// -5.3 gives 10.6 degrees.
		float addRot = -m_MosAccel * 2;

		addRot = Mathf.Clamp(addRot, -30, 30);

		m_sprFlappyMos.transform.localPosition = new Vector3(m_MosX, -m_MosY, 3);
		m_sprFlappyMos.transform.eulerAngles = new Vector3(0, 0, addRot);
		// The frame counter advances 10 per second only while playing, and & 3 cycles animations 0
		// to 3.
		m_sprFlappyMos.PlayAnim((int)m_MosAnimFrame & 0x03);

		// Clearing the flag on release lets the next press flap again.
		if (playarea.instance.GetMouseDownStatus() == false) {
			m_bMouseDown = false;
		}
	}

	private void AddObstacle() {
		FlappyObstacle newObstacle = new FlappyObstacle();

		newObstacle.m_sprPipeTop = (GameObject)Instantiate(m_pfbPipeTop);
		newObstacle.m_sprPipeBottom = (GameObject)Instantiate(m_pfbPipeBottom);
		newObstacle.m_X = 400;
		// The gap's top lies in [-165, 5] and its height in [90, 120], with the pair starting at X
		// 400.
		newObstacle.m_Y = Random.Range(-100f, 70f);
		newObstacle.m_Y -= 65;
		newObstacle.m_Gap = Random.Range(90f, 120f);
		newObstacle.m_bAddedToScore = false;

		m_Obstacles.Add(newObstacle);
	}
}
