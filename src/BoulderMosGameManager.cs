/*
 * Runs the boulder game scene. Each rendered frame it reads touch and pad input through
 * playarea.instance, latches a direction and the fire-held grab flag, and every 0.1 s of game time
 * advances the BoulderMap by one tick. A map is parsed from .tmx text, either one of the
 * m_LevelData assets or a file in the project folder, and handed to m_MapRenderer. After each tick
 * the Mos pixel position reported by the map places m_GameCamera, and a restart signal from the
 * map reloads the last level.
 */
using UnityEngine;
using System.IO;

public class BoulderMosGameManager : MonoBehaviour
{
  public enum eBoulderGameState
  {
    GS_GETREADY,
    GS_PLAYING,
    GS_GAMEOVER,
  }

  public Camera m_GUICamera;
  public Camera m_GameCamera;

  public PackedSprite m_sprGUIDPad;
  public PackedSprite m_sprGUIFire;
  public PackedSprite m_sprGUISelect1;
  public PackedSprite m_sprGUISelect2;
  public SpriteText m_txtCurrentScore;
  public SpriteText m_txtHighScore;

  public BoulderMapRenderer m_MapRenderer;

  public TextAsset[] m_LevelData;
  /// <summary>
  /// -1 stands for the first m_LevelData asset; a restart passes this value back to ResetGame.
  /// </summary>
  public int m_LastLevelLoaded = -1;

  private bool m_bCameraTending;
  private Vector2 m_DestCameraPos = new Vector2( 100, 100 );
  private Vector2 m_CurCameraPos = new Vector2( 100, 100 );
  private Vector2 m_CurMosPos = new Vector2( 100, 100 );
  /// <summary>
  /// LoadMap refills this same object in place and only replaces it when parsing fails.
  /// </summary>
  private BoulderMap m_CurrentMap = new BoulderMap();
  private float m_GameUpdateTimer;
  private float m_GameOverTimer;
  /// <summary>
  /// Held across frames until the next map tick consumes it and sets it back to none.
  /// </summary>
  private eTileDir m_ControlDir;
  /// <summary>
  /// Seconds until input is sampled again; set to 0.1 s once a direction is latched.
  /// </summary>
  private float m_ControlRepeatTimeout;
  private float m_CameraMovingTimer;
  private int m_CurrentScore;
  private int m_HighScore;
  private eBoulderGameState m_GameState;

  void Start()
  {
    Application.targetFrameRate = 60;
    m_LastLevelLoaded = -1;
    m_CurrentScore = 0;
    m_HighScore = 0;
    ResetGame( -1 );
    playarea.instance.Init();
    playarea.instance.SetCamera( m_GUICamera );
  }

  /// <summary>
  /// With -1 the first m_LevelData asset is parsed and m_LastLevelLoaded is left as it was; any
  /// other index reads that file from disk and is remembered for restarts. The renderer is given
  /// m_CurrentMap after loading because LoadMap may have replaced it.
  /// </summary>
  void ResetGame( int LocalLevelIndex = -1 )
  {
    m_GameState = eBoulderGameState.GS_PLAYING;

    if( LocalLevelIndex == -1 )
    {
      LoadMap( false, 0 );
    }
    else
    {
      LoadMap( true, LocalLevelIndex );
      m_LastLevelLoaded = LocalLevelIndex;
    }
    m_MapRenderer.m_CurrentMap = m_CurrentMap;

    m_DestCameraPos = new Vector2( 100, 100 );
    m_CurCameraPos = new Vector2( 100, 100 );
    m_CurMosPos = new Vector2( 100, 100 );
    m_bCameraTending = false;
    m_GameUpdateTimer = 0.0f;
    m_CurrentScore = 0;
    m_ControlDir = eTileDir.none;
    m_ControlRepeatTimeout = 0.0f;
    m_CameraMovingTimer = 0.0f;
  }

  void Update()
  {
    // Fixed step of 1/60 s per frame rather than measured frame time, so game speed follows the
    // real frame rate.
    float fDeltaTime = 0.016666668f;

    playarea.instance.Update();

    bool bSelect1 = false;
    bool bSelect2 = false;

    // Select1 is checked every frame regardless of game state; a touch within 60 units of its
    // sprite stores FromMG = 1 in PlayerPrefs and loads the Game scene.
    if( playarea.instance.GetMouseDownStatus() )
    {
      Vector2 txy = playarea.instance.GetMouseXY( true );

      Vector2 TouchSelect1 = new Vector2( m_sprGUISelect1.transform.position.x, m_sprGUISelect1.transform.position.y );
      if( ( txy - TouchSelect1 ).magnitude < 60 )
        bSelect1 = true;

      Vector2 TouchSelect2 = new Vector2( m_sprGUISelect2.transform.position.x, m_sprGUISelect2.transform.position.y );
      if( ( txy - TouchSelect2 ).magnitude < 60 )
        bSelect2 = true;
    }

    if( bSelect1 )
    {
      PlayerPrefs.SetInt( "FromMG", 1 );
      Application.LoadLevel( "Game" );
    }

    UpdateGame( fDeltaTime );

    // Shows diamonds collected against the count found when the map was loaded, not
    // m_CurrentScore.
    m_txtCurrentScore.Text = "Score: " + m_CurrentMap.m_DiamondsCollected + "/" + m_CurrentMap.m_DiamondsNeeded;
    m_txtHighScore.Text = "High: " + m_HighScore;
  }

  private void UpdateGame( float fDeltaTime )
  {
    switch( m_GameState )
    {
      case eBoulderGameState.GS_PLAYING:
        m_ControlRepeatTimeout -= fDeltaTime;
        // Input is read only once the repeat timeout has run out, so after a direction is latched
        // new input waits 0.1 s.
        if( m_ControlRepeatTimeout <= 0.0f )
        {
          bool bUp = false;
          bool bDown = false;
          bool bLeft = false;
          bool bRight = false;
          bool bFire = false;
          bool bSelect1 = false;
          bool bSelect2 = false;

          Vector2 Touch = playarea.instance.GetMouseXY( true );
          Touch.x -= m_sprGUIDPad.transform.position.x;
          Touch.y -= m_sprGUIDPad.transform.position.y;
          float fDistance = Touch.magnitude;
          // Angle of the touch around the D-pad in degrees, clockwise from up: an offset of (0, 1)
          // gives 90° plus 270° = 360°, folded to 0 (up), and (1, 0) gives 180° + 270° = 450°,
          // folded to 90 (right). The sum is never below 90°, so the modulo only folds values
          // above 360.
          float angle = Mathf.Atan2( Touch.normalized.y, -Touch.normalized.x );
          angle += ( Mathf.PI / 2 ) * 3;
          angle *= Mathf.Rad2Deg;
          angle %= 360;

          if( playarea.instance.GetMouseDownStatus() )
          {
            Vector2 txy = playarea.instance.GetMouseXY( true );

            Vector2 TouchFire = new Vector2( m_sprGUIFire.transform.position.x, m_sprGUIFire.transform.position.y );
            if( ( txy - TouchFire ).magnitude < 80 )
            {
              bFire = true;
            }

            Vector2 TouchSelect1 = new Vector2( m_sprGUISelect1.transform.position.x, m_sprGUISelect1.transform.position.y );
            if( ( txy - TouchSelect1 ).magnitude < 60 )
              bSelect1 = true;

            Vector2 TouchSelect2 = new Vector2( m_sprGUISelect2.transform.position.x, m_sprGUISelect2.transform.position.y );
            if( ( txy - TouchSelect2 ).magnitude < 60 )
              bSelect2 = true;

            // Only touches within 90 units of the pad centre give a direction; angles of exactly
            // 45, 135, 225 or 315 fall in no sector.
            if( fDistance < 90 )
            {
              if( angle > 315.0f || angle < 45.0f )
                bUp = true;
              if( angle > 45.0f && angle < 135.0f )
                bRight = true;
              if( angle > 135.0f && angle < 225.0f )
                bDown = true;
              if( angle > 225.0f && angle < 315.0f )
                bLeft = true;
            }
          }

          // Pad buttons are combined with the touch result, either one setting the flag.
          if( playarea.instance.GetPadLeftPressed( false ) )
            bLeft = true;
          if( playarea.instance.GetPadRightPressed( false ) )
            bRight = true;
          if( playarea.instance.GetPadUpPressed( false ) )
            bUp = true;
          if( playarea.instance.GetPadDownPressed( false ) )
            bDown = true;
          // Holding fire grabs: Mos works the next cell without stepping into it.
          m_CurrentMap.m_bMosGrab = bFire;

          // Later tests overwrite earlier ones, so with several directions held down wins, then
          // up, then right, then left.
          if( bLeft )
            m_ControlDir = eTileDir.left;
          if( bRight )
            m_ControlDir = eTileDir.right;
          if( bUp )
            m_ControlDir = eTileDir.up;
          if( bDown )
            m_ControlDir = eTileDir.down;

          if( m_ControlDir != eTileDir.none )
            m_ControlRepeatTimeout = 0.1f;
        }

        m_GameUpdateTimer += fDeltaTime;
        // The timer is reduced by 0.1 instead of zeroed so the remainder carries over; at 1/60 s
        // per frame a tick comes about every sixth frame.
        if( m_GameUpdateTimer >= 0.1f )
        {
          m_GameUpdateTimer -= 0.1f;

          float fHackX, fHackY;
          fHackX = 0.0f; fHackY = 0.0f;
          // Both values start at 0 and stay 0 when the map processed no Mos this tick.
          bool bRestart = m_CurrentMap.Update( m_ControlDir, ref fHackX, ref fHackY );
          m_ControlDir = eTileDir.none;

          // m_LastLevelLoaded is -1 unless a level came from disk, so a restart normally reloads
          // the first m_LevelData asset.
          if( bRestart )
          {
            ResetGame( m_LastLevelLoaded );
          }

          // Both coordinates must be positive, so a Mos in column 0 or row 0, or no Mos at all,
          // leaves m_CurMosPos unchanged.
          if( fHackX > 0 && fHackY > 0 )
          {
            m_CurMosPos.x = fHackX;
            m_CurMosPos.y = fHackY;
          }
        }

        {
          float fDiffX = ( m_CurMosPos.x + 24.0f ) - m_DestCameraPos.x;
          float fDiffY = ( m_CurMosPos.y + 24.0f ) - m_DestCameraPos.y;

          m_CameraMovingTimer -= fDeltaTime;

          if( fDiffX > 120 )
          {
            m_DestCameraPos.x = m_CurMosPos.x + 110;
            m_CameraMovingTimer = 0.75f;
          }
          if( fDiffX < -120 )
          {
            m_DestCameraPos.x = m_CurMosPos.x - 110;
            m_CameraMovingTimer = 0.75f;
          }
          if( fDiffY > 190 )
          {
            m_DestCameraPos.y = m_CurMosPos.y + 110;
            m_CameraMovingTimer = 0.75f;
          }
          if( fDiffY < -190 )
          {
            m_DestCameraPos.y = m_CurMosPos.y - 110;
            m_CameraMovingTimer = 0.75f;
          }

          if( m_CurCameraPos.x < m_DestCameraPos.x - 4 )
            m_CurCameraPos.x += 512.0f * fDeltaTime;
          else if( m_CurCameraPos.x > m_DestCameraPos.x + 4 )
            m_CurCameraPos.x -= 512.0f * fDeltaTime;

          if( m_CurCameraPos.y < m_DestCameraPos.y - 4 )
            m_CurCameraPos.y += 512.0f * fDeltaTime;
          else if( m_CurCameraPos.y > m_DestCameraPos.y + 4 )
            m_CurCameraPos.y -= 512.0f * fDeltaTime;

          // The camera follows m_CurMosPos directly, with the row-based y negated and both axes
          // clamped, so a Mos at (96, 48) puts the camera at (256, -208).
          m_GameCamera.transform.localPosition = new Vector3(
            Mathf.Clamp( m_CurMosPos.x, 256.0f, 10240.0f ),
            Mathf.Clamp( -m_CurMosPos.y, -10240.0f, -208.0f ),
            0.0f );
        }
        break;

      // After 2.3 s keeps the higher of score and high score, then reloads the first level asset
      // and returns to GS_PLAYING through ResetGame.
      case eBoulderGameState.GS_GAMEOVER:
        m_GameOverTimer += fDeltaTime;
        if( m_GameOverTimer > 2.3f )
        {
          if( m_CurrentScore > m_HighScore )
            m_HighScore = m_CurrentScore;
          ResetGame( -1 );
        }
        break;
    }
  }

  /// <summary>
  /// For a local level the index is appended to Level00, so index 3 reads Level003.tmx and index 12
  /// reads Level0012.tmx; a failed read logs and returns, leaving m_CurrentMap as it was.
  /// </summary>
  private void LoadMap( bool bLocal, int LevelIndex )
  {
    StringReader sr = null;

    if( bLocal )
    {
      string sFolder = Application.dataPath + "/../Assets/Resources/Shared/BoulderMos/";
      string sFilename = sFolder + "Level00" + LevelIndex.ToString() + ".tmx";

      string sFileContents = null;

      try
      {
        StreamReader sr0 = new StreamReader( sFilename );
        sFileContents = sr0.ReadToEnd();
        sr0.Close();
      }
      catch
      {
        Debug.Log( "Loading local map failed: " + sFilename );
        return;
      }

      sr = new StringReader( sFileContents );
    }
    else
    {
      sr = new StringReader( m_LevelData[LevelIndex].text );
    }

    try
    {
      // ReadLine returns null at the end of the text, so text without a layer line throws on
      // s.IndexOf and ends in the catch below.
      for( ; ; )
      {
        string s = sr.ReadLine();

        int loc = s.IndexOf( "<layer name" );
        if( loc != -1 )
        {
          // Width and height are the quoted values after width=" and height=" on the layer line;
          // the counters are reset here so a reload starts from frame 0 with a timer of 100.
          string widthstr = s.Substring( s.IndexOf( "width=\"" ) + 7 );
          widthstr = widthstr.Substring( 0, widthstr.IndexOf( "\"" ) );
          string heightstr = s.Substring( s.IndexOf( "height=\"" ) + 8 );
          heightstr = heightstr.Substring( 0, heightstr.IndexOf( "\"" ) );
          m_CurrentMap.m_Width = System.Convert.ToInt32( widthstr );
          m_CurrentMap.m_Height = System.Convert.ToInt32( heightstr );
          m_CurrentMap.m_Frame = 0;
          m_CurrentMap.m_FoundMosFrame = 0;
          m_CurrentMap.m_DiamondsNeeded = 0;
          m_CurrentMap.m_DiamondsCollected = 0;
          m_CurrentMap.m_bWon = false;
          m_CurrentMap.m_Timer = 100.0f;
          m_CurrentMap.m_MosDir = eTileDir.none;
          m_CurrentMap.m_bMosGrab = false;
          break;
        }
      }

      for( ; ; )
      {
        string s = sr.ReadLine();

        int loc = s.IndexOf( "<tile gid=\"" );
        if( loc != -1 )
        {
          // Reads exactly m_Width * m_Height consecutive lines from the first tile line on, one
          // cell each in row-major order.
          int count = m_CurrentMap.m_Width * m_CurrentMap.m_Height;
          m_CurrentMap.m_MapData = new BoulderMapObject[count];

          for( int i = 0; i < count; ++i )
          {
            // The gid digits start at character 14: for the line '   <tile gid="12"/>' the two
            // characters are 12, while for gid 5 the second one is a quote and only 5 is kept. A
            // three-digit gid would be read as its first two digits.
            string letter = s.Substring( 14, 2 );
            if( letter[ 1 ] == '"' )
              letter = s.Substring( 14, 1 );
            m_CurrentMap.m_MapData[i] = new BoulderMapObject();
            BoulderMapObject o = m_CurrentMap.m_MapData[i];
            // The gid is cast directly to eBoulderObjectType, so tile ids in the file are the enum
            // values.
            o.m_Type = (eBoulderObjectType)System.Convert.ToInt32( letter );
            if( o.m_Type == eBoulderObjectType.Diamond )
              ++m_CurrentMap.m_DiamondsNeeded;
            // Each diamond on the map raises the target, and exits start closed as PreExit until
            // Update opens them.
            if( o.m_Type == eBoulderObjectType.Exit )
              o.m_Type = eBoulderObjectType.PreExit;
            o.SetObjectParams();
            // With the map's m_Frame also 0, this stamp means the first Update processes no cells.
            o.m_Frame = 0;
            s = sr.ReadLine();
          }
          break;
        }
      }
    }
    catch
    {
      // Any parse error, including running out of lines, replaces the map with a new empty
      // BoulderMap whose m_MapData is null.
      Debug.Log( "Parsing local map failed" );
      m_CurrentMap = new BoulderMap();
    }

    sr.Close();
  }
}
