/*
 * Runs a vertical jumping minigame in which one character bounces on a fixed set of recycled
 * platforms while the world scrolls down as it climbs. Update advances it by a fixed 1/60 step
 * each frame. It polls playarea input first, then UpdateGame handles the select buttons and the
 * game-over timer, UpdatePlatforms moves and places the platform sprites, and UpdateMos applies
 * steering, gravity, scrolling, bounces and death. Game Y grows downward, so every sprite is
 * placed at the negated Y. ResetGame rebuilds the platforms and the character state, and is called
 * at start, after a death and on the S key.
 */
using UnityEngine;
using System.Collections.Generic;

public class DoodleMosGameManager : MonoBehaviour {
	public enum eDoodleGameState {
		GS_GETREADY,
		GS_PLAYING,
		GS_GAMEOVER
	};
	/// <summary>
	/// Number of platforms each reset creates; it also sets their vertical spacing, 512 / 8 = 64
	/// units by default, and being a float keeps that division fractional.
	/// </summary>
	public float m_PlatformCount = 8;

	public Camera					m_GUICamera;
	public SpriteText				m_txtCurrentScore;
	public SpriteText				m_txtHighScore;
	public PackedSprite				m_sprGUIDPad;
	public PackedSprite				m_sprGUIFire;
	public PackedSprite				m_sprGUISelect1;
	public PackedSprite				m_sprGUISelect2;
	public PackedSprite				m_sprDoodleMos;
	public PackedSprite				m_sprDoodleMosLeft;
	public PackedSprite				m_sprDoodleMosRight;
	public GameObject				m_grpBackground;
	public GameObject				m_pfbPlatform;
	public GameObject				m_pfbSpring;

	private float m_BackgroundXOffset;
	private float m_MosAnimFrame;

	private bool m_bMosFacingRight;
	private bool m_bMosDead;
	private float m_MosX;
	private float m_MosY;
	private float m_MosXV;
	private float m_MosYV;
	/// <summary>
	/// Ground line in game Y; it starts at 224 - 5 = 219 and is pushed down while the view scrolls,
	/// which turns off the floor bounce once it passes 224.
	/// </summary>
	private float m_BaseY;
	private float m_BaseHeight;

	private float m_GameOverTimer;
	private int m_CurrentScore;
	private int m_HighScore;

	/// <summary>
	/// Platforms are created only in ResetGame; during play they are recycled in place by
	/// SetupPlatform rather than destroyed.
	/// </summary>
	private List<DoodlePlatform> m_Platforms = new List<DoodlePlatform>();

	private eDoodleGameState m_GameState;

	/// <summary>
	/// The high score is zeroed only here, so it survives every ResetGame within the session.
	/// </summary>
	void Start() {
		Application.targetFrameRate = 60;

		m_CurrentScore = 0;
		m_HighScore = 0;

		ResetGame();

		playarea.instance.Init();
		playarea.instance.SetCamera(m_GUICamera);
	}

	/// <summary>
	/// Score is zeroed before the platforms are built, so every initial platform draws from the
	/// easiest bag and gets type 0.
	/// </summary>
	private void ResetGame() {
		m_GameState = eDoodleGameState.GS_PLAYING;

		foreach (DoodlePlatform curPlatform in m_Platforms) {
			Destroy(curPlatform.m_sprPlatform);
		}

		m_Platforms.Clear();
		
		m_bMosDead = false;
		m_MosX = 0;
		m_MosY = 30;
		m_MosXV = 0;
		// Positive Y velocity is downward, so the character starts falling toward the floor line.
		m_MosYV = 11;
		m_bMosFacingRight = false;
		m_BaseHeight = 5;
		m_BaseY = 224 - m_BaseHeight;

		m_CurrentScore = 0;
		m_GameOverTimer = 0;

		for (int i = 0; i < m_PlatformCount; i++) {
			DoodlePlatform newPlat = new DoodlePlatform();
			newPlat.m_sprPlatform = (GameObject)Instantiate(m_pfbPlatform);

			SetupPlatform(newPlat, i);

			m_Platforms.Add(newPlat);
		}
	}

	/// <summary>
	/// The step is fixed rather than measured, so game speed depends on actually reaching the 60
	/// fps target set in Start.
	/// </summary>
	private void Update() {
		float fDeltaTime = 1.0f / 60;

		playarea.instance.Update();

		UpdateGame(fDeltaTime);
		UpdatePlatforms(fDeltaTime);
		UpdateSprings(fDeltaTime);
		UpdateMos(fDeltaTime);

		m_txtCurrentScore.Text = "Score: " + m_CurrentScore;
		m_txtHighScore.Text = "High: " + m_HighScore;
	}

	/// <summary>
	/// Places a platform in band Idx and picks its type from a weighted bag chosen by the current
	/// score. X is uniform in [-256, 186]. Y is 512 / count * Idx, plus or minus 4, minus 256; for
	/// example, Idx 3 with 8 platforms gives 192 - 256 = -64, plus or minus 4.
	/// </summary>
	void SetupPlatform(DoodlePlatform CurPlatform, int Idx) {
		CurPlatform.m_X = Random.Range(0f, 1f) * 442;
		CurPlatform.m_X -= 256;
		CurPlatform.m_Y = 0;
		CurPlatform.m_Y += 512 / m_PlatformCount * Idx;
		CurPlatform.m_Y += Random.Range(-4f, 4f);
		CurPlatform.m_Y -= 256;
		CurPlatform.m_XV = 1f;

		int[] PlatformBag;
		int[] PlatformBagHardest = { 2, 3, 3, 3, 4, 4, 4, 4 };
		int[] PlatformBagHarder = { 2, 2, 2, 3, 3, 3, 3, 4, 4, 4, 4 };
		int[] PlatformBagSuperHard = { 2, 2, 2, 3, 3, 3, 3, 3 };
		int[] PlatformBagHard = { 1, 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3 };
		int[] PlatformBagNormal = { 1, 1, 1, 1, 2, 2 };
		int[] PlatformBagEasy = { 1 };

		// Score tiers pick the bag; for example, at score 300 the normal bag yields type 0 with
		// 4/6 chance and type 1 with 2/6.
		if (m_CurrentScore >= 5000) {
			PlatformBag = PlatformBagHardest;
		} else if (m_CurrentScore >= 2000 && m_CurrentScore < 5000) {
			PlatformBag = PlatformBagHarder;
		} else if (m_CurrentScore >= 1000 && m_CurrentScore < 2000) {
			PlatformBag = PlatformBagSuperHard;
		} else if (m_CurrentScore >= 500 && m_CurrentScore < 1000) {
			PlatformBag = PlatformBagHard;
		} else if (m_CurrentScore >= 100 && m_CurrentScore < 500) {
			PlatformBag = PlatformBagNormal;
		} else {
			PlatformBag = PlatformBagEasy;
		}

		// Scaling by 0.999 keeps the floored index below Length; for a 6-entry bag the maximum is
		// floor(5.994) = 5.
		int val = (int)Mathf.Floor(Random.Range(0f, 0.999f) * PlatformBag.Length);

		// Bag values 1 to 4 become types 0 to 3, which also serve as the animation index.
		CurPlatform.m_Type = PlatformBag[val] - 1;

		((PackedSprite)CurPlatform.m_sprPlatform.GetComponent(typeof(PackedSprite))).PlayAnim(CurPlatform.m_Type);
	}

	private void UpdatePlatforms(float fDeltaTime) {
		for (int i = 0; i < m_Platforms.Count; i++) {
			DoodlePlatform curPlatform = m_Platforms[i];

			// Only type 1 moves, at 1 unit per frame, reversing once it is beyond ±256; the check
			// runs before the move, so it can overshoot by one step.
			if (curPlatform.m_Type == 1) {
				if (curPlatform.m_X < -256) { curPlatform.m_XV = -curPlatform.m_XV; }
				if (curPlatform.m_X > 256) { curPlatform.m_XV = -curPlatform.m_XV; }

				curPlatform.m_X += curPlatform.m_XV;
			}

			// z = 4 keeps platforms behind the character, which is drawn at z = 3.
			curPlatform.m_sprPlatform.transform.localPosition = new Vector3(curPlatform.m_X, -curPlatform.m_Y, 4);
		}
	}

	private void UpdateSprings(float fDeltaTime) {
	}

	/// <summary>
	/// A press within 60 units of the left select sprite stores the FromMG flag and loads the Game
	/// scene. In the game-over state, it waits 2 seconds, keeps the better score and resets.
	/// </summary>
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
			case eDoodleGameState.GS_PLAYING: // Play Game
				break;
			case eDoodleGameState.GS_GAMEOVER: // Game Over
				m_GameOverTimer += fDeltaTime;

				if (m_GameOverTimer > 2.0f) {
					if (m_CurrentScore > m_HighScore) {
						m_HighScore = m_CurrentScore;
					}

					ResetGame();
				}
				break;
		}
	}

	private void UpdateMos(float fDeltaTime) {
		switch (m_GameState) {
			case eDoodleGameState.GS_PLAYING: // Play Game
				// Touch steering splits the screen at x = 0: pressing the left half counts as
				// left, and anything else counts as right.
				Vector2 gamePadValue = playarea.instance.GetMouseXY(true);
				bool bTouchLeft = false;
				bool bTouchRight = false;

				if (playarea.instance.GetMouseDownStatus()) {
					if (gamePadValue.x < 0) {
						bTouchLeft = true;
					} else {
						bTouchRight = true;
					}
				}

				if (playarea.instance.GetPadLeftPressed(false) || bTouchLeft) {
					// Steering adds 0.21 per frame; with no input, 0.13 per frame is applied
					// toward zero.
					m_MosXV -= 0.21f;
					m_bMosFacingRight = false;
				} else if (playarea.instance.GetPadRightPressed(false) || bTouchRight) {
					m_MosXV += 0.21f;
					m_bMosFacingRight = true;
				} else {
					if (m_MosXV < 0) {
						m_MosXV += 0.13f;
					}

					if (m_MosXV > 0) {
						m_MosXV -= 0.13f;
					}
				}

				m_MosXV = Mathf.Clamp(m_MosXV, -8, 8);

				m_MosX += m_MosXV;

				// Horizontal wrap: passing 256 moves the character 512 to the opposite edge.
				if (m_MosX > 128 + 128) m_MosX -= 512;
				if (m_MosX < -128 - 128) m_MosX += 512;

				// The floor bounce applies only while the base line is still above 224.
				if (m_MosY > m_BaseY && m_BaseY < 224) {
					m_MosYV = -8;
				}

				// Death requires both the base line and the character to be below 224, and it is
				// latched once.
				if (m_BaseY > 224 && m_MosY > 224 && m_bMosDead == false) {
					m_bMosDead = true;
				}

				// The scroll threshold is 224 - 256 = -32. At or below it (Y >= -32), the
				// character moves itself; above it, the character holds position and the world
				// moves instead.
				float perspValue = 224;
				perspValue -= 256;

				if (m_MosY >= perspValue) {
					m_MosY += m_MosYV;
					m_MosYV += 0.2f;
				} else {
					// While rising, platforms shift down by the rise speed. Any platform past 224
					// is re-rolled and moved up 512; for example, one at Y 226 becomes -286 with a
					// fresh X and a type drawn from the current score's bag.
					foreach (DoodlePlatform curPlatform in m_Platforms) {
						if (m_MosYV < 0) {
							curPlatform.m_Y -= m_MosYV;
						}

						if (curPlatform.m_Y > 224) {
							float lowestPlatformY = curPlatform.m_Y;

							SetupPlatform(curPlatform, 0);

							curPlatform.m_Y = lowestPlatformY - 512;
						}
					}

					m_BaseY -= m_MosYV;

					m_MosYV += 0.2f;

					// Once the velocity turns non-negative, the character starts descending again,
					// which lets it drop back below the scroll threshold.
					if (m_MosYV >= 0) {
						m_MosY += m_MosYV;
						m_MosYV += 0.2f;
					}
					// Score counts frames spent in the scrolling branch.
					m_CurrentScore++;
				}


				// After death, platforms drift up by 12 per frame for 1.5 seconds, then the better
				// score is kept and the game resets.
				if (m_bMosDead) {
					foreach (DoodlePlatform curPlatform in m_Platforms) {
						curPlatform.m_Y -= 12f;
					}

					m_GameOverTimer += 1.0f / 60;

					if (m_GameOverTimer > 1.5f) {
						if (m_CurrentScore > m_HighScore) {
							m_HighScore = m_CurrentScore;
						}

						ResetGame();
					}
				}

				// Landing happens only while falling. The test passes when MosX is within (X - 26,
				// X + 42) and MosY is within 15 units below the platform's Y. For example, a
				// platform at (0, 100) and the character at (10, 105) gives 2 < 34, 2 > -34 and
				// 100 < 105 < 115, which launches at -8.
				foreach (DoodlePlatform curPlatform in m_Platforms) {
					if (m_MosYV > 0) {
						if (m_MosX + -8 < curPlatform.m_X + 34 &&
									m_MosX - 8 > curPlatform.m_X - 34 &&
									m_MosY > curPlatform.m_Y &&
									m_MosY < curPlatform.m_Y + 15
							) {
							m_MosYV = -8;
						}
					}
				}

				if (Input.GetKeyDown(KeyCode.S)) {
					ResetGame();
				}

				break;
			case eDoodleGameState.GS_GAMEOVER: // Game Over
				break;
		}

		m_sprDoodleMos.transform.localPosition = new Vector3(m_MosX, -m_MosY, 3);

		// Animation 2 is used when facing right and 0 otherwise, set on all three character
		// sprites together.
		if (m_bMosFacingRight == true) {
			m_sprDoodleMos.PlayAnim(2);
			m_sprDoodleMosLeft.PlayAnim(2);
			m_sprDoodleMosRight.PlayAnim(2);
		} else {
			m_sprDoodleMos.PlayAnim(0);
			m_sprDoodleMosLeft.PlayAnim(0);
			m_sprDoodleMosRight.PlayAnim(0);
		}
	}
}
