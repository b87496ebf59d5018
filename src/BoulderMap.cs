/*
 * Simulates the boulder grid one tick at a time. Update scans the cells row by row from the top,
 * left to right, and sends each cell by its type to a rule that falls, rolls, explodes, collects
 * or moves the Mos. Every read and write goes through the h-prefixed helpers, which address a
 * neighbour by eTileDir and, at the map edge, fall back to the cell itself on that axis. Each
 * write stamps the cell with the current m_Frame, and Update only handles cells stamped earlier,
 * so a cell moved ahead of the scan is not handled twice in one tick. Update returns true once no
 * Mos cell has been processed for more than 30 ticks.
 */
using UnityEngine;
using System;

public class BoulderMap
{
  public int m_Width;
  public int m_Height;
  /// <summary>
  /// Tick counter, advanced once per Update and compared with each cell's own m_Frame stamp.
  /// </summary>
  public int m_Frame;
  /// <summary>
  /// Value of m_Frame on the last tick a Mos cell was processed; Update measures the restart gap
  /// from it.
  /// </summary>
  public int m_FoundMosFrame;
  /// <summary>
  /// Compared with m_DiamondsCollected to open a PreExit; when it is 0 a PreExit opens on the first
  /// tick it is processed.
  /// </summary>
  public int m_DiamondsNeeded;
  public int m_DiamondsCollected;
  public bool m_bWon;
  public float m_Timer;

  /// <summary>
  /// Direction for this tick; eTileDir.none matches no case in the helpers, so the Mos then looks
  /// at its own cell and none of its actions apply.
  /// </summary>
  public eTileDir m_MosDir;
  /// <summary>
  /// When true the Mos acts on the neighbouring cell (digs, collects, pushes) but stays where it
  /// is.
  /// </summary>
  public bool m_bMosGrab;

  /// <summary>
  /// Row-major grid of m_Width * m_Height cells; cell (x, y) is at x + y * m_Width.
  /// </summary>
  public BoulderMapObject[] m_MapData;

  /// <summary>
  /// Each axis step is skipped when it would leave the map, so at x = 0 asking left returns (0, y)
  /// itself, and a diagonal at a side edge returns the straight vertical neighbour; direction none
  /// returns (x, y).
  /// </summary>
  private BoulderMapObject hget( int x, int y, eTileDir dir )
  {
    int rc = x + y * m_Width;
    switch( dir )
    {
      case eTileDir.up: if( y > 0 ) rc -= m_Width; break;
      case eTileDir.right: if( x < m_Width - 1 ) ++rc; break;
      case eTileDir.down: if( y < m_Height - 1 ) rc += m_Width; break;

      case eTileDir.downleft: if( y < m_Height - 1 ) rc += m_Width; if( x > 0 ) --rc; break;
      case eTileDir.downright: if( y < m_Height - 1 ) rc += m_Width; if( x < m_Width - 1 ) ++rc; break;
      case eTileDir.upleft: if( y > 0 ) rc -= m_Width; if( x > 0 ) --rc; break;
      case eTileDir.upright: if( y > 0 ) rc -= m_Width; if( x < m_Width - 1 ) ++rc; break;

      case eTileDir.left: if( x > 0 ) --rc; break;
    }

    return m_MapData[rc];
  }

  /// <summary>
  /// Writes into the same cell hget would return for dir, which defaults to (x, y) itself; the
  /// frame stamp is set before SetObjectParams is called.
  /// </summary>
  private void hset( int x, int y, eBoulderObjectType Type, eTileDir dir = eTileDir.none )
  {
    int index = x + y * m_Width;
    switch( dir )
    {
      case eTileDir.up: if( y > 0 ) index -= m_Width; break;
      case eTileDir.right: if( x < m_Width - 1 ) ++index; break;
      case eTileDir.down: if( y < m_Height - 1 ) index += m_Width; break;

      case eTileDir.downleft: if( y < m_Height - 1 ) index += m_Width; if( x > 0 ) --index; break;
      case eTileDir.downright: if( y < m_Height - 1 ) index += m_Width; if( x < m_Width - 1 ) ++index; break;
      case eTileDir.upleft: if( y > 0 ) index -= m_Width; if( x > 0 ) --index; break;
      case eTileDir.upright: if( y > 0 ) index -= m_Width; if( x < m_Width - 1 ) ++index; break;

      case eTileDir.left: if( x > 0 ) --index; break;
    }

    m_MapData[index].m_Type = Type;
    m_MapData[index].m_Frame = m_Frame;
    m_MapData[index].SetObjectParams();
  }

  private void hclear( int x, int y, eTileDir dir )
  {
    hset( x, y, eBoulderObjectType.Space, dir );
  }

  /// <summary>
  /// The source is cleared before the target is written, so when the target is clamped back onto
  /// (x, y) at an edge the write wins: a Mos at x = 0 moving left is cleared and rewritten as Mos
  /// in the same cell.
  /// </summary>
  private void hmove( int x, int y, eTileDir dir, eBoulderObjectType Type )
  {
    hclear( x, y, eTileDir.none );
    hset( x, y, Type, dir );
  }

  /// <summary>
  /// Turns the neighbour in dir into ExplodeToSpace0, then for each direction around it starts a
  /// further explosion by a recursive call on an explodable cell, or turns a consumable cell into
  /// ExplodeToSpace0.
  /// </summary>
  private void hexplode( int x, int y, eTileDir dir )
  {
    int tx = x;
    int ty = y;
    switch( dir )
    {
      case eTileDir.up: --ty; break;
      case eTileDir.right: ++tx; break;
      case eTileDir.down: ++ty; break;

      case eTileDir.downleft: --tx; ++ty; break;
      case eTileDir.downright: ++tx; ++ty; break;
      case eTileDir.upleft: --tx; --ty; break;
      case eTileDir.upright: ++tx; --ty; break;

      case eTileDir.left: --tx; break;
    }

    eBoulderObjectType Type = eBoulderObjectType.ExplodeToSpace0;
    hset( tx, ty, Type, eTileDir.none );
    // Each count from 1 to 8 is cast straight to eTileDir; a value that hget's switch does not
    // handle addresses the centre cell itself.
    for( int count = 1; count < 9; ++count )
    {
      if( hisexplodable( tx, ty, (eTileDir)count ) )
      {
        hexplode( tx, ty, (eTileDir)count );
      }
      else if( hisconsumable( tx, ty, (eTileDir)count ) )
      {
        hset( tx, ty, Type, (eTileDir)count );
      }
    }
  }

  /// <summary>
  /// Pushes the object in the dir neighbour one more step in dir when the cell beyond is empty,
  /// succeeding only when Random.Range(1, 4) returns 1, one chance in three because the upper bound
  /// is exclusive. The boulder moves first, so its old cell is Space before the Mos moves into it;
  /// with m_bMosGrab set only the boulder moves.
  /// </summary>
  private void hpush( int x, int y, eTileDir dir )
  {
    int tx = x;
    int ty = y;
    switch( dir )
    {
      case eTileDir.up: --ty; break;
      case eTileDir.right: ++tx; break;
      case eTileDir.down: ++ty; break;

      case eTileDir.downleft: --tx; ++ty; break;
      case eTileDir.downright: ++tx; ++ty; break;
      case eTileDir.upleft: --tx; --ty; break;
      case eTileDir.upright: ++tx; --ty; break;

      case eTileDir.left: --tx; break;
    }

    if( hisempty( tx, ty, dir ) )
    {
      if( UnityEngine.Random.Range( 1, 4 ) == 1 )
      {
        hmove( tx, ty, dir, eBoulderObjectType.Boulder );
        if( !m_bMosGrab )
          hmove( x, y, dir, eBoulderObjectType.Mos );
      }
    }
  }

  /// <summary>
  /// These tests go through hget, so at the edge they test (x, y) itself: a Mos at the right edge
  /// asking right sees its own Mos cell, which is neither empty, dirt nor a boulder, so nothing
  /// happens.
  /// </summary>
  private bool hisempty( int x, int y, eTileDir dir )
  {
    return hget( x, y, dir ).m_Type == eBoulderObjectType.Space ? true : false;
  }
  private bool hisdirt( int x, int y, eTileDir dir )
  {
    return hget( x, y, dir ).m_Type == eBoulderObjectType.Dirt ? true : false;
  }
  private bool hisboulder( int x, int y, eTileDir dir )
  {
    return hget( x, y, dir ).m_Type == eBoulderObjectType.Boulder ? true : false;
  }
  private bool hismos( int x, int y, eTileDir dir )
  {
    return hget( x, y, dir ).m_Type == eBoulderObjectType.Mos ? true : false;
  }
  private bool hisexit( int x, int y, eTileDir dir )
  {
    return hget( x, y, dir ).m_Type == eBoulderObjectType.Exit ? true : false;
  }
  private bool hisdiamond( int x, int y, eTileDir dir )
  {
    return hget( x, y, dir ).m_Type == eBoulderObjectType.Diamond ? true : false;
  }
  private bool hisfallingdiamond( int x, int y, eTileDir dir )
  {
    return hget( x, y, dir ).m_Type == eBoulderObjectType.DiamondFalling ? true : false;
  }
  /// <summary>
  /// These three read flags on the object rather than its type.
  /// </summary>
  private bool hisexplodable( int x, int y, eTileDir dir )
  {
    return hget( x, y, dir ).m_bExplodable;
  }
  private bool hisconsumable( int x, int y, eTileDir dir )
  {
    return hget( x, y, dir ).m_bConsumable;
  }
  private bool hisrounded( int x, int y, eTileDir dir )
  {
    return hget( x, y, dir ).m_bRounded;
  }
  /// <summary>
  /// Pushing boulders is limited to left and right by this check.
  /// </summary>
  private bool hhorizontal( eTileDir dir )
  {
    return dir == eTileDir.left || dir == eTileDir.right ? true : false;
  }

  /// <summary>
  /// m_MosDir is stored first because UpdateMos reads it. fOutMosX and fOutMosY are written only on
  /// ticks where a Mos cell is processed, at 48 units per cell; otherwise they keep the caller's
  /// values.
  /// </summary>
  public bool Update( eTileDir ControlDir, ref float fOutMosX, ref float fOutMosY )
  {
    m_MosDir = ControlDir;
    for( int y = 0; y < m_Height; ++y )
    {
      for( int x = 0; x < m_Width; ++x )
      {
        int index = ( x ) + ( y * m_Width );
        BoulderMapObject obj = m_MapData[index];
        // A freshly loaded map has m_Frame 0 and every cell stamped 0, so the first call processes
        // nothing and only advances m_Frame to 1.
        if( obj.m_Frame < m_Frame )
        {
          switch( obj.m_Type )
          {
            case eBoulderObjectType.PreExit: // pre-exit
              // Uses >=, so a map with no diamonds opens its exit on the first tick the PreExit is
              // processed.
              if( m_DiamondsCollected >= m_DiamondsNeeded ) // open the exit once we've collected enough
                hset( x, y, eBoulderObjectType.Exit );
              break;
            case eBoulderObjectType.Mos: // mos
              // (x, y) is where the Mos was before moving, so the position is corrected from the
              // neighbours: if it moved right from (3, 2) to (4, 2), index + 1 holds Mos and
              // fOutMosX becomes 3 * 48 + 48 = 192.
              UpdateMos( x, y );
              {
                fOutMosX = x * 48.0f;
                fOutMosY = y * 48.0f;
                if( m_MapData[index + 1].m_Type == eBoulderObjectType.Mos )
                  fOutMosX += 48.0f;
                if( m_MapData[index - 1].m_Type == eBoulderObjectType.Mos )
                  fOutMosX -= 48.0f;
                if( m_MapData[index + m_Width].m_Type == eBoulderObjectType.Mos )
                  fOutMosY += 48.0f;
                if( m_MapData[index - m_Width].m_Type == eBoulderObjectType.Mos )
                  fOutMosY -= 48.0f;
              }
              break;
            case eBoulderObjectType.Boulder: // boulder
              UpdateBoulder( x, y );
              break;
            case eBoulderObjectType.Diamond: // diamond
              UpdateDiamond( x, y );
              break;
            case eBoulderObjectType.BoulderFalling: // boulder falling
              UpdateBoulderFalling( x, y );
              break;
            case eBoulderObjectType.DiamondFalling: // diamond falling
              UpdateDiamondFalling( x, y );
              break;
            // An explosion steps through five stages, one per tick: a cell exploded during frame F
            // becomes Space during the tick at frame F + 5.
            case eBoulderObjectType.ExplodeToSpace0: // explosion to space
              hset( x, y, eBoulderObjectType.ExplodeToSpace1 );
              break;
            case eBoulderObjectType.ExplodeToSpace1: // explosion to space
              hset( x, y, eBoulderObjectType.ExplodeToSpace2 );
              break;
            case eBoulderObjectType.ExplodeToSpace2: // explosion to space
              hset( x, y, eBoulderObjectType.ExplodeToSpace3 );
              break;
            case eBoulderObjectType.ExplodeToSpace3: // explosion to space
              hset( x, y, eBoulderObjectType.ExplodeToSpace4 );
              break;
            case eBoulderObjectType.ExplodeToSpace4: // explosion to space
              hset( x, y, eBoulderObjectType.Space );
              break;
          }
        }
      }
    }

    m_Frame++;

    // If a Mos was last processed at frame 10, this first returns true after the tick at frame 40,
    // when m_Frame is 41 and the gap is 31.
    return m_Frame - m_FoundMosFrame > 30 ? true : false;
  }

  /// <summary>
  /// With space below, a resting boulder only turns into BoulderFalling in place and moves on a
  /// later tick. Resting on a rounded object, it rolls left when both left and down-left are empty,
  /// tries right only if left is blocked, and the rolled copy is already BoulderFalling.
  /// </summary>
  private void UpdateBoulder( int x, int y )
  {
    if( hisempty( x, y, eTileDir.down ) )
      hset( x, y, eBoulderObjectType.BoulderFalling );
    else if( hisrounded( x, y, eTileDir.down ) && hisempty( x, y, eTileDir.left ) && hisempty( x, y, eTileDir.downleft ) )
      hmove( x, y, eTileDir.left, eBoulderObjectType.BoulderFalling );
    else if( hisrounded( x, y, eTileDir.down ) && hisempty( x, y, eTileDir.right ) && hisempty( x, y, eTileDir.downright ) )
      hmove( x, y, eTileDir.right, eBoulderObjectType.BoulderFalling );
  }

  private void UpdateMos( int x, int y )
  {
    // Set before the won and timer checks, so a Mos that can no longer act still counts as present
    // and does not trigger a restart.
    m_FoundMosFrame = m_Frame;

    if( m_bWon )
      return;
    if( m_Timer <= 0.0f )
      return;

    // Grabbing works the neighbour without moving: dirt and diamonds, resting or falling, are
    // cleared in place, and only a diamond raises the count.
    if( m_bMosGrab )
    {
      if( hisdirt( x, y, m_MosDir ) )
      {
        hclear( x, y, m_MosDir );
      }
      else if( hisdiamond( x, y, m_MosDir ) || hisfallingdiamond( x, y, m_MosDir ) )
      {
        hclear( x, y, m_MosDir );
        ++m_DiamondsCollected;
      }
      else if( hhorizontal( m_MosDir ) && hisboulder( x, y, m_MosDir ) )
      {
        hpush( x, y, m_MosDir );
      }
    }
    else
    {
      // Walking moves into space or dirt, and into a resting diamond while counting it; a falling
      // diamond, a PreExit or anything else blocks the step. Reaching an Exit moves onto it and
      // sets m_bWon, after which UpdateMos returns early every tick.
      if( hisempty( x, y, m_MosDir ) || hisdirt( x, y, m_MosDir ) )
      {
        hmove( x, y, m_MosDir, eBoulderObjectType.Mos );
      }
      else if( hisdiamond( x, y, m_MosDir ) )
      {
        hmove( x, y, m_MosDir, eBoulderObjectType.Mos );
        ++m_DiamondsCollected;
      }
      else if( hhorizontal( m_MosDir ) && hisboulder( x, y, m_MosDir ) )
      {
        hpush( x, y, m_MosDir );
      }
      else if( hisexit( x, y, m_MosDir ) )
      {
        hmove( x, y, m_MosDir, eBoulderObjectType.Mos );
        m_bWon = true;
      }
    }
  }

  /// <summary>
  /// Same rules as UpdateBoulder, producing DiamondFalling.
  /// </summary>
  private void UpdateDiamond( int tx, int ty )
  {
    if( hisempty( tx, ty, eTileDir.down ) )
      hset( tx, ty, eBoulderObjectType.DiamondFalling );
    else if( hisrounded( tx, ty, eTileDir.down ) && hisempty( tx, ty, eTileDir.left ) && hisempty( tx, ty, eTileDir.downleft ) )
      hmove( tx, ty, eTileDir.left, eBoulderObjectType.DiamondFalling );
    else if( hisrounded( tx, ty, eTileDir.down ) && hisempty( tx, ty, eTileDir.right ) && hisempty( tx, ty, eTileDir.downright ) )
      hmove( tx, ty, eTileDir.right, eBoulderObjectType.DiamondFalling );
  }

  /// <summary>
  /// Keeps falling while the cell below is empty; landing on an explodable cell explodes that cell
  /// instead of stopping; on a rounded cell it rolls left, then right; otherwise it settles back to
  /// Boulder. Only this falling state sets off an explosion, never a resting Boulder.
  /// </summary>
  private void UpdateBoulderFalling( int x, int y )
  {
    if( hisempty( x, y, eTileDir.down ) )
      hmove( x, y, eTileDir.down, eBoulderObjectType.BoulderFalling );
    else if( hisexplodable( x, y, eTileDir.down ) )
      hexplode( x, y, eTileDir.down );
    else if( hisrounded( x, y, eTileDir.down ) && hisempty( x, y, eTileDir.left ) && hisempty( x, y, eTileDir.downleft ) )
      hmove( x, y, eTileDir.left, eBoulderObjectType.BoulderFalling );
    else if( hisrounded( x, y, eTileDir.down ) && hisempty( x, y, eTileDir.right ) && hisempty( x, y, eTileDir.downright ) )
      hmove( x, y, eTileDir.right, eBoulderObjectType.BoulderFalling );
    else
      hset( x, y, eBoulderObjectType.Boulder );
  }

  /// <summary>
  /// Mirrors UpdateBoulderFalling but settles back to Diamond.
  /// </summary>
  private void UpdateDiamondFalling( int x, int y )
  {
    if( hisempty( x, y, eTileDir.down ) )
      hmove( x, y, eTileDir.down, eBoulderObjectType.DiamondFalling );
    else if( hisexplodable( x, y, eTileDir.down ) )
      hexplode( x, y, eTileDir.down );
    else if( hisrounded( x, y, eTileDir.down ) && hisempty( x, y, eTileDir.left ) && hisempty( x, y, eTileDir.downleft ) )
      hmove( x, y, eTileDir.left, eBoulderObjectType.DiamondFalling );
    else if( hisrounded( x, y, eTileDir.down ) && hisempty( x, y, eTileDir.right ) && hisempty( x, y, eTileDir.downright ) )
      hmove( x, y, eTileDir.right, eBoulderObjectType.DiamondFalling );
    else
      hset( x, y, eBoulderObjectType.Diamond );
  }
}
