/*
 * Runs an endless side-scrolling runner: each frame Update handles input and scoring, scrolls
 * platforms and crates left at m_GameSpeed, then moves the runner under gravity and lands it on
 * platforms. Platforms spawn on a timer at the right edge through AddObstacle and are destroyed
 * once past the left edge. Some wide platforms carry a crate that cuts the speed by 40% when
 * touched, after which it tumbles away. Falling below the area switches to game over, and after a
 * short delay ResetGame rebuilds the starting platform. Y grows downward and is negated when
 * written to transforms.
 */
using System.Collections.Generic;
using UnityEngine;

public class RunnerMosGameManager : MonoBehaviour
{
	/// <summary>
	/// Start calls ResetGame, which sets this back to 550, so an Inspector value does not survive.
	/// </summary>
	public float		m_GameSpeed = 550.0f;

	private float	m_BackgroundXOffset;
	private float	m_GroundXOffset;

	/// <summary>
	/// Advances 20 frames per second and is masked to eight animation frames.
	/// </summary>
	private float	m_MosAnimFrame;
	private float	m_MosX;
	private float	m_MosY;
	/// <summary>
	/// Vertical velocity in units per frame, added to m_MosY each frame; negative values move up.
	/// </summary>
	private float	m_MosAccel;
	/// <summary>
	/// Seconds since the last jump; releasing before 0.2 seconds halves the upward speed for a
	/// short hop.
	/// </summary>
	private float	m_MosJumpTimer;
	private bool	m_bOnGround;

	/// <summary>
	/// Counts down in base-speed seconds until the next platform spawns.
	/// </summary>
	private float	m_ObstacleCreationTimer;

	List<RunnerObstacle>	m_Obstacles = new List<RunnerObstacle>();
	List<RunnerObstacle>	m_Crates = new List<RunnerObstacle>();

	/// <summary>
	/// Latch so that a held press triggers only one jump; cleared in UpdateMos once the press ends.
	/// </summary>
	private bool	m_bMouseDown;
	/// <summary>
	/// Distance scrolled; the score is this divided by 20.
	/// </summary>
	private float	m_GameOffset;
	private float	m_GameOverTimer;

	private int		m_CurrentScore;
	private int		m_HighScore;

	public PackedSprite	m_sprGUIDPad;
	public PackedSprite m_sprGUIFire;
	public PackedSprite m_sprGUISelect1;
	public PackedSprite m_sprGUISelect2;
	public SpriteText	m_txtCurrentScore;
	public SpriteText	m_txtHighScore;

	public Camera		m_GUICamera;

	public PackedSprite	m_sprRunnerMos;
	public GameObject	m_grpBackground;
	public GameObject	m_pfbCrate;
	public LevelComponent[]	m_pfbPlatforms;
	public float[]	m_pfbPlatformWidths;

	public enum eRunnerGameState
	{
		GS_GETREADY,
		GS_PLAYING,
		GS_GAMEOVER
	}
	private eRunnerGameState		m_GameState;

	void Start()
	{
		Application.targetFrameRate = 60;

		m_CurrentScore = 0;
		m_HighScore = 0;

		// Replaces any assigned prefabs with the four cached RunnerPlatform0000 to 0003 components
		// and their widths.
		int	iMaxPlatforms = 4;
		m_pfbPlatforms = new LevelComponent[iMaxPlatforms];
		m_pfbPlatformWidths = new float[iMaxPlatforms];

		for(int i=0; i<iMaxPlatforms; i++)
		{
			m_pfbPlatforms[i] = LevelComponentCache.Get("RunnerPlatform" + i.ToString("0000"), false, false);
			m_pfbPlatformWidths[i] = m_pfbPlatforms[i].GetSize().x;
		}

		ResetGame();

		playarea.instance.Init();
		playarea.instance.SetCamera(m_GUICamera);
	}

	void ResetGame()
	{
		m_BackgroundXOffset = 0.0f;
		m_GroundXOffset = 0.0f;
		m_MosAnimFrame = 0.0f;

		m_GameState = eRunnerGameState.GS_PLAYING;

		m_bOnGround = false;

		m_GameOffset = 0;

		// Sprites are destroyed before the lists are cleared, or they would stay in the scene.
		foreach(RunnerObstacle	Obstacle in m_Obstacles)
		{
			Destroy(Obstacle.m_sprObstacle);
		}
		foreach(RunnerObstacle	Crate in m_Crates)
		{
			Destroy(Crate.m_sprObstacle);
		}

		m_Obstacles.Clear();
		m_Crates.Clear();

		RunnerObstacle	First = new RunnerObstacle();
		int	iPlatformType = 0;
		First.m_sprObstacle = m_pfbPlatforms[iPlatformType].CreateMeshes(gameObject, false, null);
		// The runner starts at X -170 and Y 100, on top of this platform.
		First.m_X = -400;
		First.m_Y = 100;
		First.m_RenderYOffset = 0;
		First.m_Width = m_pfbPlatformWidths[iPlatformType];
		First.m_bAddedToScore = false;

		m_Obstacles.Add(First);

		// Times the next spawn so it begins as this platform's right edge reaches X 400, plus a
		// 0.2 s gap. Example: width 1000 gives 200/550 ≈ 0.36 s, then 0.56 s.
		m_ObstacleCreationTimer = (First.m_Width - 800) / m_GameSpeed;
		m_ObstacleCreationTimer += 0.2f;

		m_MosX = -170.0f;
		m_MosY = 100;
		m_MosAccel = 0;

		m_GameSpeed = 550.0f;
		m_GameOverTimer = 0;
		m_bMouseDown = false;
	}

	// Update is called once per frame
	void Update()
	{
		// A fixed step rather than Time.deltaTime, so the game slows down if frames run below 60
		// per second.
		float	fDeltaTime = 1.0f / 60.0f;

		playarea.instance.Update();

		UpdateGame(fDeltaTime);

		UpdateObstacles(fDeltaTime);
		UpdateCrates(fDeltaTime);

		UpdateMos(fDeltaTime);

		// Recovers from a crate slowdown. After a crate cuts 550 to 330, the gap shrinks by 2% per
		// frame.
		m_GameSpeed = Mathf.Lerp(m_GameSpeed, 550.0f, 0.02f);

		m_txtCurrentScore.Text = "Score: " + m_CurrentScore + "m";
		m_txtHighScore.Text = "High: " + m_HighScore + "m";
	}

	void UpdateObstacles(float fDeltaTime)
	{
		if(m_GameState != eRunnerGameState.GS_PLAYING)
		{
			return;
		}

		// Scaling by speed keeps the spacing between platforms constant in distance when the game
		// slows.
		m_ObstacleCreationTimer -= fDeltaTime * (m_GameSpeed / 550.0f);

		if(m_ObstacleCreationTimer < 0)
		{
			float	fWidth = AddObstacle();
			// Width/550 is how long the new platform takes to pass X 400 at base speed. The random
			// extra gap is 110 to 357 units.
			m_ObstacleCreationTimer = fWidth / 550.0f;
			m_ObstacleCreationTimer += Random.Range(0.2f, 0.65f);
		}

		MoveObstacles(fDeltaTime);
	}

	void MoveObstacles(float fDeltaTime)
	{
		for(int i=0; i<m_Obstacles.Count; i++)
		{
			RunnerObstacle	Obstacle = m_Obstacles[i];

			Obstacle.m_X -= fDeltaTime * m_GameSpeed;

			// i-- makes up for RemoveAt shifting the next item into slot i.
			if(Obstacle.m_X + Obstacle.m_Width < -450)
			{
				Destroy(Obstacle.m_sprObstacle);
				m_Obstacles.RemoveAt(i);
				i--;
			}
			else
			{
				Obstacle.m_sprObstacle.transform.localPosition = new Vector3(Obstacle.m_X, -Obstacle.m_Y + Obstacle.m_RenderYOffset, 3 - 300);
			}
		}
	}

	void UpdateCrates(float fDeltaTime)
	{
		if(m_GameState != eRunnerGameState.GS_PLAYING)
		{
			return;
		}

		MoveCrates(fDeltaTime);
	}

	void MoveCrates(float fDeltaTime)
	{
		for(int i=0; i<m_Crates.Count; i++)
		{
			RunnerObstacle	Crate = m_Crates[i];

			Crate.m_X -= fDeltaTime * m_GameSpeed;

			// Crates are removed once they leave the left edge or fall below Y 300.
			if(Crate.m_X + Crate.m_Width < -490 || Crate.m_Y > 300)
			{
				Destroy(Crate.m_sprObstacle);
				m_Crates.RemoveAt(i);
				i--;
			}
			else
			{
				// A hit crate falls with damped gravity and spins two turns per second. Adding
				// back 98% of the scroll leaves it drifting left at only 2% of the speed.
				if(Crate.m_bHit)
				{
					Crate.m_YAccel += 0.4f;
					Crate.m_YAccel *= 0.95f;
					Crate.m_X += fDeltaTime * m_GameSpeed * 0.98f;
					Crate.m_Y += Crate.m_YAccel;
					Crate.m_Rot -= 360 * 2 * fDeltaTime;
				}

				Crate.m_sprObstacle.transform.localPosition = new Vector3(Crate.m_X, -Crate.m_Y, 3);
				Crate.m_sprObstacle.transform.eulerAngles = new Vector3(0, 0, Crate.m_Rot);
			}
		}
	}

	void UpdateGame(float fDeltaTime)
	{
		bool bPlay1 = false;
		bool bPlay2 = false;

		if(playarea.instance.GetMouseDownStatus())
		{
			Vector2	MousePos = playarea.instance.GetMouseXY(true);

			Vector2	PlayPos1 = new Vector2(m_sprGUISelect1.transform.position.x, m_sprGUISelect1.transform.position.y);
			Vector2	PlayPos2 = new Vector2(m_sprGUISelect2.transform.position.x, m_sprGUISelect2.transform.position.y);

			if((MousePos - PlayPos1).magnitude < 60)
			{
				bPlay1 = true;
			}
			if((MousePos - PlayPos2).magnitude < 60)
			{
				bPlay2 = true;
			}
		}


		// A press within 60 units of the first select sprite leaves for the Game scene and sets
		// the FromMG flag.
		if(bPlay1)
		{
			PlayerPrefs.SetInt("FromMG", 1);
			Application.LoadLevel("Game");
		}

		switch(m_GameState)
		{
			case eRunnerGameState.GS_PLAYING:
				m_GameOffset += fDeltaTime * m_GameSpeed;
				// One point per 20 units; at 550 units per second that is 27.5 per second.
				m_CurrentScore = (int)((m_GameOffset / 20));
				break;

			case eRunnerGameState.GS_GAMEOVER:
				m_GameOverTimer += fDeltaTime;
				// After 0.4 s of game over, the high score is updated and play restarts.
				if(m_GameOverTimer > 0.4f)
				{
					if(m_CurrentScore > m_HighScore)
					{
						m_HighScore = m_CurrentScore;
					}
					ResetGame();
				}
				break;
		}

		// Wraps every 432 units and moves at half the ground distance for parallax.
		m_BackgroundXOffset = (-m_GameOffset / 2) % 432;
		m_GroundXOffset = (-m_GameOffset / 1) % 432;

		m_grpBackground.transform.localPosition = new Vector3(-400 + m_BackgroundXOffset, 0, 10);
	}

	void UpdateMos(float fDeltaTime)
	{
		switch(m_GameState)
		{
			case eRunnerGameState.GS_PLAYING:
				m_MosAnimFrame += fDeltaTime * 20;
				// The run animation is held at frame 0 while airborne.
				if(!m_bOnGround)
				{
					m_MosAnimFrame = 0;
				}

				m_MosAccel += 0.4f;

				// Falling past Y 456 ends the run.
				if(m_MosY > 456)
				{
					m_MosY = 456;
					m_GameState = eRunnerGameState.GS_GAMEOVER;
				}

				if(m_bOnGround)
				{
					bool	bJump = false;
					if(playarea.instance.GetPadJumpSelectPressed(true))
					{
						bJump = true;
					}

					// A mouse press only counts on the frame it begins, thanks to the latch.
					if(playarea.instance.GetMouseDownStatus() && !m_bMouseDown)
					{
						m_bMouseDown = true;
						bJump = true;
					}

					if(bJump)
					{
						// With 0.4 gravity per frame, this rises for about 23 frames and about 108
						// units.
						m_MosAccel = -9.3f;
						m_MosJumpTimer = 0;
					}
				}
				else
				{
					// Releasing early halves the velocity once, because the latch clears at the
					// end of this method.
					if(!playarea.instance.GetMouseDownStatus() && m_bMouseDown)
					{
						if(m_MosJumpTimer < 0.2f)
						{
							m_MosAccel /= 2;
						}
					}
					if(playarea.instance.GetPadJumpSelectReleased())
					{
						if(m_MosJumpTimer < 0.2f)
						{
							m_MosAccel /= 2;
						}
					}
				}

				m_MosY += m_MosAccel;
				m_MosJumpTimer += fDeltaTime;

				BBox	MosBBox = new BBox(m_MosX - 14, m_MosY - 10, 28, 10);

				// m_bOnGround is recomputed each frame, so walking off an edge starts a fall.
				m_bOnGround = false;
				foreach(RunnerObstacle	Obstacle in m_Obstacles)
				{
					BBox	ObstacleBBox = new BBox(Obstacle.m_X, Obstacle.m_Y, Obstacle.m_Width + 6, 6);

					// Only landing while not rising, so a jump passes up through a platform and
					// then snaps to its top.
					if(m_MosAccel >= 0 && ObstacleBBox.IsIntersecting(MosBBox))
					{
						m_bOnGround = true;
						m_MosY = Obstacle.m_Y;
						m_MosAccel = 0;
					}
				}

				foreach(RunnerObstacle	Crate in m_Crates)
				{
					BBox	CrateBBox = new BBox(Crate.m_X - 15, Crate.m_Y - 15, 30, 30);

					// m_bHit makes each crate slow the game only once.
					if(!Crate.m_bHit)
					{
						if(CrateBBox.IsIntersecting(MosBBox))
						{
							Crate.m_bHit = true;
							m_GameSpeed *= 0.6f;
						}
					}
				}
				break;

			case eRunnerGameState.GS_GAMEOVER:
				m_MosAccel += 0.4f;

				m_MosY += m_MosAccel;

				if(m_MosY > 456)
				{
					m_MosY = 456;
					m_GameState = eRunnerGameState.GS_GAMEOVER;
				}
				break;
		}

		m_sprRunnerMos.transform.localPosition = new Vector3(m_MosX, -m_MosY, 3);
		// & 7 loops the frame counter over eight frames.
		m_sprRunnerMos.PlayAnim((int)m_MosAnimFrame & 7);

		if(playarea.instance.GetMouseDownStatus() == false)
		{
			m_bMouseDown = false;
		}
	}

	float AddObstacle()
	{
		RunnerObstacle	Obstacle = new RunnerObstacle();

		// The integer Range excludes its upper bound, giving types 0 to 3.
		int	iPlatformType = Random.Range(0, m_pfbPlatforms.Length);


		bool	bPreviousSegment = false;
		float	fPreviousY = 0;
		if(m_Obstacles.Count > 0)
		{
			bPreviousSegment = true;
			fPreviousY = m_Obstacles[m_Obstacles.Count - 1].m_Y;
		}

		Obstacle.m_sprObstacle = m_pfbPlatforms[iPlatformType].CreateMeshes(gameObject, false, null);
		Obstacle.m_X = 400;
		// Since Y grows downward, a difference below -60 means a step up of more than 60, which is
		// clamped. Example: previous 100, roll 0, diff -100, giving 40. Drops are not limited.
		Obstacle.m_Y = Random.Range(-60.0f, 180.0f);

		int	iStartOfPlatform = m_pfbPlatforms[iPlatformType].m_MapHeight;
		iStartOfPlatform-= 8;

		if(iStartOfPlatform < 0)
		{
			iStartOfPlatform = 0;
		}

		// Example: m_MapHeight 10 gives (10-8)*40 = 80. Heights of 8 or below give 0.
		Obstacle.m_RenderYOffset = iStartOfPlatform * 40;

		if(bPreviousSegment)
		{
			float	fDiff = Obstacle.m_Y - fPreviousY;

			if(fDiff < -60)
			{
				fDiff = -60;
			}

			Obstacle.m_Y = fPreviousY + fDiff;
		}
		Obstacle.m_Width = m_pfbPlatformWidths[iPlatformType];
		Obstacle.m_bAddedToScore = false;

		m_Obstacles.Add(Obstacle);

		// Platforms wider than 370 have a one-in-three chance of a crate. It sits at least 140
		// units from the left end and 160 from the right, 15 units above the top.
		if(Obstacle.m_Width > 370 && Random.Range(0, 3) == 0)
		{
			int	iCratesToAdd = 1;
			for(int i=0; i < iCratesToAdd; i++)
			{
				RunnerObstacle	Crate = new RunnerObstacle();
				Crate.m_sprObstacle = Instantiate(m_pfbCrate) as GameObject;
				Crate.m_X = Obstacle.m_X + Random.Range(140.0f, Obstacle.m_Width - 160.0f);
				Crate.m_Y = Obstacle.m_Y - 15;
				Crate.m_Rot = 0;
				Crate.m_YAccel = 0;
				Crate.m_Width = 30;
				Crate.m_bAddedToScore = false;
				Crate.m_bHit = false;
				m_Crates.Add(Crate);
			}
		}

		// The width sets the next spawn timer in UpdateObstacles.
		return Obstacle.m_Width;
	}
}
