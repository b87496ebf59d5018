/*
 * Drives a side-view camera that follows the player. Each game tick, UpdateCamera moves a
 * dead-zone box around the player's look-at point and picks a destination and a speed for each
 * axis. It then blends the destination toward the player's camera regions, pushes it away from map
 * avoid regions, and eases the camera toward it with DeltaTend. Game y grows downward and is
 * negated when the transform is placed. Screen shake adds a decaying Perlin-noise vertical offset.
 * OnPostRender draws pulsing warning quads over damage tiles in one tile row and at enemy x
 * positions.
 */
using System.Collections.Generic;
using UnityEngine;

public class FollowPlayerCamera : MonoBehaviour
{
    public Camera m_HeatHazeCamera;
    public Material m_LineMaterial;
    public Material m_DamageWarningMaterial;

    /// <summary>
    /// Both stay null until SetPlayer. With no player, UpdateCamera only advances shake. With no
    /// map, OnPostRender draws nothing and avoidance is skipped.
    /// </summary>
    private Map m_CurMap;
    private Player m_CurPlayer;

    /// <summary>
    /// Set to the look position on an axis only when that axis updates. Region blending and avoid
    /// offsets are applied to local copies each update, so they are never stored here.
    /// </summary>
    private Vector2 m_DestCamPosition;
    private Vector2 m_CurCamPosition;
    private Vector2 m_CurCamVelocity;
    /// <summary>
    /// The destination offset is set whenever the view would cross an avoid region and shrinks by
    /// 0.97 each update. The current offset chases it at rate 23 through DeltaTend.
    /// </summary>
    private Vector2 m_DestCamAvoidOffset;
    private Vector2 m_CurCamAvoidOffset;
    private Vector2 m_CurCamMovementSpeed;

    /// <summary>
    /// Dead-zone box in game coordinates. The destination on an axis only changes once the look
    /// position leaves it, or when it is collapsed onto that point.
    /// </summary>
    private Vector2 m_MovementAreaTopLeft;
    private Vector2 m_MovementAreaBottomRight;
    private Vector3 m_OldCamPos = new Vector3();
    /// <summary>
    /// These are DeltaTend rate multipliers. X drops back to 0.5 when idle, while Y decays toward a
    /// floor of 1.5.
    /// </summary>
    private float m_MovementXSpeed = 0.5f;
    private float m_MovementYSpeed = 1.5f;

    /// <summary>
    /// Degrees. It advances 360 per second of ticks, so the warning pulse repeats once a second.
    /// </summary>
    private float m_DamageWarningRot;
    /// <summary>
    /// Filled by the map each render. Only the first 22 entries are read.
    /// </summary>
    private short[] m_DamageWarningTiles = new short[32];
    /// <summary>
    /// Kept within 0..1. It rises while any warning quad is drawn and falls in GameTickUpdate.
    /// </summary>
    private float m_DamageWarningMasterAlpha;

    /// <summary>
    /// Clamped to 0..18, since (4.5 / 15) * 60 = 18.
    /// </summary>
    private float m_ShakeIntensity;
    private float m_ShakeRotation;
    private float m_ScreenYOffset;

    private int m_CurrentIntegerZoom = 3;

    /// <summary>
    /// Only stops GameTickUpdate. OnPostRender keeps drawing while paused.
    /// </summary>
    private bool m_bPaused;

    public void SetPlayer(Map Map, Player Player, bool bSnap)
    {
        m_CurPlayer = Player;
        m_CurMap = Map;
        // Clears motion and avoidance left over from the previous player or map.
        m_DestCamAvoidOffset.x = m_DestCamAvoidOffset.y = 0.0f;
        m_CurCamAvoidOffset.x = m_CurCamAvoidOffset.y = 0.0f;
        m_CurCamVelocity.x = m_CurCamVelocity.y = 0.0f;
        m_CurCamMovementSpeed.x = m_CurCamMovementSpeed.y = 0.0f;
        if (bSnap)
        {
            // Places the camera and dead zone directly on the look position before any simulated
            // steps.
            UpdateCamera(true);

            // Refreshes the player's triggers and camera regions first, so the settling steps
            // below blend toward them.
            Player.UpdateTriggers(Map, 0.0f);
            Player.SnapCameraRegions();

            float LastX = m_CurCamPosition.x;
            float LastY = m_CurCamPosition.y;
            int Limit = 0;
            // Runs up to 200 large 0.2 s steps until the camera stops moving. Each step also
            // decays shake by 1/3.
            for (Limit = 0; Limit < 200; Limit++)
            {
                UpdateCamera(false, 0.2f);

                float Diff = Mathf.Abs(m_CurCamPosition.x - LastX);
                Diff += Mathf.Abs(m_CurCamPosition.y - LastY);

                // Settled once the combined x and y movement in one step is under 0.003 units.
                if (Diff < 0.003f)
                {
                    break;
                }

                LastX = m_CurCamPosition.x;
                LastY = m_CurCamPosition.y;
            }

            // Limit ends at the breaking step's index, or at 200 if the camera never settled.
            if (Limit > 20)
            {
                Helpers.Log("Camera simulations: " + Limit);
            }
        }
    }

    public void Pause(bool bPause)
    {
        m_bPaused = bPause;
    }

    private void Start()
    {

    }

    /// <summary>
    /// Raises shake to Amount if it is larger, never lowering it. The source position is compared
    /// to the transform with y negated back into game coordinates.
    /// </summary>
    public void SetShakeIntensity(float Amount, Vector2 Pos)
    {
        Vector2 Offset = Pos - new Vector2(this.transform.position.x, -this.transform.position.y);
        // Vertical distance counts double, so sources above or below fall off sooner than ones to
        // the side.
        Offset.y *= 2;
        float OffsetLen = Offset.magnitude;
        // Beyond 800 the call is ignored. Between 600 and 800 the amount scales down linearly, so
        // at 700 it is halved.
        if (OffsetLen > 800)
        {
            return;
        }
        else if (OffsetLen > 600)
        {
            Amount *= (800 - OffsetLen) / 200.0f;
        }

        if (m_ShakeIntensity < Amount)
        {
            m_ShakeIntensity = Amount;
        }
        m_ShakeIntensity = Mathf.Clamp(m_ShakeIntensity, 0, (4.5f / 15) * 60);
    }

    /// <summary>
    /// Adds to the current shake using the same distance falloff.
    /// </summary>
    public float AddShakeIntensity(float Amount, Vector2 Pos)
    {
        float StartAmount = Amount;
        Vector2 Offset = Pos - new Vector2(this.transform.position.x, -this.transform.position.y);
        Offset.y *= 2;
        float OffsetLen = Offset.magnitude;
        if (OffsetLen > 800)
        {
            return 0;
        }
        else if (OffsetLen > 600)
        {
            Amount *= (800 - OffsetLen) / 200.0f;
        }
        m_ShakeIntensity += Amount;
        m_ShakeIntensity = Mathf.Clamp(m_ShakeIntensity, 0, (4.5f / 15) * 60);

        // Returns the share of Amount kept after falloff, for example 0.5 at distance 700 or 0
        // beyond 800. The clamp to 18 is not reflected in it.
        return (Amount / StartAmount);
    }

    /// <summary>
    /// Runs once per UpdateCamera, including the snap steps.
    /// </summary>
    private void UpdateShake()
    {
        // Perlin noise for smooth shake
        m_ShakeRotation += 0.58177644f;
        // Perlin output near 0..1, minus 0.5, times intensity and then 4, so full shake of 18
        // moves the screen by up to about ±36 units.
        m_ScreenYOffset = m_ShakeIntensity * (Mathf.PerlinNoise(m_ShakeRotation / 2.9f, 0.0f) - 0.5f);
        m_ScreenYOffset *= 4;

        // Loses 1/3 per update, so a full shake of 18 dies out in 54 updates. Reaching zero also
        // clears the offset.
        m_ShakeIntensity -= 20.0f / 60.0f;
        if (m_ShakeIntensity < 0)
        {
            m_ShakeIntensity = 0;
            m_ScreenYOffset = 0;
        }
    }

    /// <summary>
    /// Uses a fixed 1/60 s step rather than frame time.
    /// </summary>
    public void GameTickUpdate()
    {
        if (!m_bPaused)
        {
            UpdateCamera(false);

            float fDeltaTime = 1.0f / 60.0f;
            m_DamageWarningRot += 360 * fDeltaTime;
            // Falls 2 per second of ticks. OnPostRender adds 4 per second while drawing, so
            // warnings fade in while shown and fade out after.
            m_DamageWarningMasterAlpha -= 2 * fDeltaTime;
            if (m_DamageWarningMasterAlpha < 0)
            {
                m_DamageWarningMasterAlpha = 0;
            }
        }
    }

    /// <summary>
    /// Returns the unfloored, unshaken position in game coordinates.
    /// </summary>
    public float GetCameraXCentre()
    {
        return (m_CurCamPosition.x);
    }

    public float GetCameraYCentre()
    {
        return (m_CurCamPosition.y);
    }

    /// <summary>
    /// Runs after this camera renders and draws quads with GL using the warning material.
    /// </summary>
    private void OnPostRender()
    {
        if (m_CurMap != null)
        {
            // Starts 440 units left of and 200 units below the camera centre, in 40-unit tiles.
            // The int casts truncate toward zero.
            float X = m_CurCamPosition.x - 440.0f;
            float Y = m_CurCamPosition.y + 200.0f;
            int TileX = (int)(X / 40.0f);
            int TileY = (int)(Y / 40.0f);

            int NumTiles = 22;
            // Reads 22 tiles of the damage layer from TileX along row TileY.
            m_CurMap.GetTiles(TileX, TileY, eCollisionLayer.Damage, ref m_DamageWarningTiles, NumTiles);

            m_DamageWarningMaterial.SetPass(0);
            GL.Begin(GL.QUADS);

            // Covers the texture's 0..0.625 by 0.375..1 sub-rectangle.
            float StartU = 0.0f;
            float EndU = 0.625f;
            float StartV = 0.375f;
            float EndV = 1.0f;
            float EndZ = 0.0f;
            // At full master alpha the pulse ranges from 0.27 to 0.57.
            float Alpha = (0.42f + (Mathf.Sin(m_DamageWarningRot * Mathf.Deg2Rad) * 0.15f));
            Alpha *= m_DamageWarningMasterAlpha;
            GL.Color(new Color(1, 1, 1, Alpha));
            // Converts to transform space, with y negated, and sets a fixed offset of 218 for the
            // row.
            float Y1 = -m_CurCamPosition.y - 218.0f;
            Vector3 DamagePos = new Vector3((float)TileX * 40.0f, Y1, EndZ);
            Vector3 DamagePos2 = new Vector3((TileX + 1) * 40.0f, Y1, EndZ);
            Vector3 DamagePos3 = new Vector3(DamagePos2.x, DamagePos.y + 40.0f, EndZ);
            Vector3 DamagePos4 = new Vector3(DamagePos.x, DamagePos.y + 40.0f, EndZ);

            bool bDrew = false;
            for (int ii = 0; ii < NumTiles; ii++)
            {
                short CurTile = m_DamageWarningTiles[ii];
                // Only tiles in 1..9999 get a quad, and every tile step moves the quad 40 units
                // right.
                if (CurTile > 0 && CurTile < 10000)
                {
                    // U runs from EndU to StartU across the quad, so the texture appears mirrored
                    // horizontally.
                    GL.TexCoord2(EndU, StartV);
                    GL.Vertex(DamagePos);

                    GL.TexCoord2(StartU, StartV);
                    GL.Vertex(DamagePos2);

                    GL.TexCoord2(StartU, EndV);
                    GL.Vertex(DamagePos3);

                    GL.TexCoord2(EndU, EndV);
                    GL.Vertex(DamagePos4);

                    bDrew = true;
                }

                DamagePos.x += 40.0f;
                DamagePos2.x += 40.0f;
                DamagePos3.x += 40.0f;
                DamagePos4.x += 40.0f;
            }

            // Enemy quads use each enemy's x but the same row height as the tiles, so enemy y is
            // ignored.
            List<Vector2> EnemyPositions = m_CurMap.GetLastEnemyPositions();
            int NumEnemies = EnemyPositions.Count;
            for (int ii = 0; ii < NumEnemies; ii++)
            {
                DamagePos.x = EnemyPositions[ii].x;
                DamagePos.y = Y1;

                DamagePos2.x = DamagePos.x + 40.0f;
                DamagePos2.y = DamagePos.y;

                DamagePos3.x = DamagePos2.x;
                DamagePos3.y = DamagePos.y + 40.0f;

                DamagePos4.x = DamagePos.x;
                DamagePos4.y = DamagePos.y + 40.0f;

                GL.TexCoord2(EndU, StartV);
                GL.Vertex(DamagePos);

                GL.TexCoord2(StartU, StartV);
                GL.Vertex(DamagePos2);

                GL.TexCoord2(StartU, EndV);
                GL.Vertex(DamagePos3);

                GL.TexCoord2(EndU, EndV);
                GL.Vertex(DamagePos4);

                bDrew = true;
            }



            GL.End();

            // Uses real frame time, so the raised alpha shows on the next render.
            if (bDrew)
            {
                m_DamageWarningMasterAlpha += 4 * Time.deltaTime;
                if (m_DamageWarningMasterAlpha > 1.0f)
                {
                    m_DamageWarningMasterAlpha = 1;
                }
            }
        }
    }

    /// <summary>
    /// Snap jumps straight to the result. Otherwise the camera eases toward the result over
    /// fDeltaTime.
    /// </summary>
    private void UpdateCamera(bool bSnap, float fDeltaTime = 1.0f / 60.0f)
    {
        // Shake advances even when there is no player to follow.
        UpdateShake();

        if (m_CurPlayer == null)
        {
            return;
        }

        Vector2 PlayerVelocity = m_CurPlayer.GetVelocity();
        Vector2 LookPos = m_CurPlayer.GetCameraLookAtPosition();

        int NumRegions = m_CurPlayer.GetNumCameraRegions();

        // The dead zone is 130 × 80 units, widened to 300 × 300 once the player is killed.
        float MovementAreaHalfX = 65;
        float MovementAreaHalfY = 40;

        // Airborne thresholds: the player may move 180 up or 100 down from the camera before it
        // follows.
        float MovementUpSlowdownY = 180;
        float MovementDownSlowdownY = 100;

        if (m_CurPlayer.m_bKilled)
        {
            MovementAreaHalfX = 150;
            MovementAreaHalfY = 150;
        }

        if (bSnap)
        {
            // The camera and dead zone centre on the look position, and both speeds go back to
            // their starting values.
            m_CurCamPosition = m_DestCamPosition = LookPos;

            m_MovementAreaTopLeft = LookPos;
            m_MovementAreaBottomRight = LookPos;

            m_MovementAreaTopLeft.x -= MovementAreaHalfX;
            m_MovementAreaTopLeft.y -= MovementAreaHalfY;
            m_MovementAreaBottomRight.x += MovementAreaHalfX;
            m_MovementAreaBottomRight.y += MovementAreaHalfY;

            m_MovementXSpeed = 0.5f;
            m_MovementYSpeed = 1.5f;
        }
        else
        {
            bool bUpdateX = false;
            bool bUpdateY = false;

            // Shifts the box so the look position sits on the crossed edge. For example, with a
            // box spanning 100..230 and a look x of 240, the box becomes 110..240 and x updates.
            if (LookPos.x <= m_MovementAreaTopLeft.x)
            {
                m_MovementAreaTopLeft.x = LookPos.x;
                m_MovementAreaBottomRight.x = LookPos.x + (MovementAreaHalfX * 2.0f);
                bUpdateX = true;
            }
            if (LookPos.x > m_MovementAreaBottomRight.x)
            {
                m_MovementAreaTopLeft.x = LookPos.x - (MovementAreaHalfX * 2.0f);
                m_MovementAreaBottomRight.x = LookPos.x;
                bUpdateX = true;
            }

            // On the ground, y is tested against the camera position ±40, not against the box.
            if (m_CurPlayer.WasOnGroundRecently())
            {
                if (LookPos.y < m_CurCamPosition.y - MovementAreaHalfY)
                {
                    m_MovementAreaTopLeft.y = LookPos.y;
                    m_MovementAreaBottomRight.y = LookPos.y + (MovementAreaHalfY * 2.0f);
                    bUpdateY = true;
                }
                if (LookPos.y > m_CurCamPosition.y + MovementAreaHalfY)
                {
                    m_MovementAreaTopLeft.y = LookPos.y - (MovementAreaHalfY * 2.0f);
                    m_MovementAreaBottomRight.y = LookPos.y;
                    bUpdateY = true;
                }
            }
            else
            {
                // Airborne, the looser 180 up / 100 down limits stop the camera from chasing every
                // jump.
                bool bInWater = false;
                if (m_CurPlayer.IsInWater() || m_CurPlayer.IsInSlime())
                {
                    bInWater = true;
                }

                if (LookPos.y < m_CurCamPosition.y - MovementUpSlowdownY)
                {
                    m_MovementAreaTopLeft.y = LookPos.y;
                    m_MovementAreaBottomRight.y = LookPos.y + (MovementAreaHalfY * 2.0f);
                    bUpdateY = true;
                }
                if (LookPos.y > m_CurCamPosition.y + MovementDownSlowdownY)
                {
                    m_MovementAreaTopLeft.y = LookPos.y - (MovementAreaHalfY * 2.0f);
                    m_MovementAreaBottomRight.y = LookPos.y;
                    bUpdateY = true;
                }
                // Sinking through water or slime faster than 1.2 always pulls the camera down.
                if (bInWater && PlayerVelocity.y > 1.2f)
                {
                    m_MovementAreaTopLeft.y = LookPos.y - (MovementAreaHalfY * 2.0f);
                    m_MovementAreaBottomRight.y = LookPos.y;
                    bUpdateY = true;
                }
            }

            // Collapses the box onto the look position, so both axes update every tick.
            if(m_CurPlayer.IsOnPlatform() && !m_CurPlayer.m_bKilled)
            {
                bool bBouncyPlatform = m_CurPlayer.IsPlatformBouncy();

                m_MovementAreaTopLeft = LookPos;
                m_MovementAreaBottomRight = LookPos;
                bUpdateX = true;
                bUpdateY = true;

                // Against the later +0.1 per tick ramp at 60 Hz, y speed settles near 0.1 / 0.06 ≈
                // 1.67 on a still platform and 0.1 / 0.015 ≈ 6.67 on one moving vertically. Bouncy
                // platforms halve it again, to roughly 0.19–0.2.
                if (!m_CurPlayer.IsPlatformMovingVertically())
                {
                    m_MovementYSpeed *= 0.94f;
                }
                else
                {
                    m_MovementYSpeed *= 0.985f;
                }

                if (bBouncyPlatform)
                {
                    m_MovementYSpeed *= 0.5f;
                }
            }

            // The cap rises to 20.5 while the player is alive on a rope or in slime, where both
            // axes follow directly.
            float MaxSpeed = 10.0f;
            if (m_CurPlayer.IsOnRope() || m_CurPlayer.IsInSlime())
            {
                if (!m_CurPlayer.m_bKilled)
                {
                    m_MovementAreaTopLeft = LookPos;
                    m_MovementAreaBottomRight = LookPos;
                    bUpdateX = true;
                    bUpdateY = true;
                    MaxSpeed = 20.5f;
                }
            }

            // X speed ramps by 7 per second up to the cap, so going from 0.5 to 10 takes about
            // 1.36 s. When the axis is idle it snaps back to 0.5.
            if (bUpdateX)
            {
                m_DestCamPosition.x = LookPos.x;
                m_MovementXSpeed += fDeltaTime * 7;
                if (m_MovementXSpeed > MaxSpeed)
                {
                    m_MovementXSpeed = MaxSpeed;
                }
            }
            else
            {
                m_MovementXSpeed = 0.5f;
            }

            // Y speed ramps by 6 per second while updating. When idle it decays by 7 per second to
            // 1.5 instead of resetting.
            if (bUpdateY)
            {
                m_DestCamPosition.y = LookPos.y;
                m_MovementYSpeed += fDeltaTime * 6;
                if (m_MovementYSpeed > MaxSpeed)
                {
                    m_MovementYSpeed = MaxSpeed;
                }
            }
            else
            {
                m_MovementYSpeed -= fDeltaTime * 7;
                if (m_MovementYSpeed < 1.5f)
                {
                    m_MovementYSpeed = 1.5f;
                }
            }
        }

        float DestCamMovementSpeedX = m_MovementXSpeed;
        float DestCamMovementSpeedY = m_MovementYSpeed;

        float DestCameraX = m_DestCamPosition.x;
        float DestCameraY = m_DestCamPosition.y;
        // Regions apply in order, each blending from the previous result. Eased progress moves the
        // destination toward the region and the speed toward 2.
        for (int ii = 0; ii < NumRegions; ii++)
        {
            float PosT = 0;
            Trigger.eAxis Axis = Trigger.eAxis.xy;

            Vector2 RegionPosition = m_CurPlayer.GetCameraRegionPosition(ii, ref PosT, ref Axis);
            float Eased = EaseT(PosT, 0.2f, 1.0f);
            switch (Axis)
            {
                case Trigger.eAxis.x:
                    {
                        DestCameraX = ((RegionPosition.x - DestCameraX) * Eased) + DestCameraX;

                        DestCamMovementSpeedX = ((2 - DestCamMovementSpeedX) * Eased) + DestCamMovementSpeedX;
                    }
                    break;
                case Trigger.eAxis.y:
                    {
                        DestCameraY = ((RegionPosition.y - DestCameraY) * Eased) + DestCameraY;
                        DestCamMovementSpeedY = ((2 - DestCamMovementSpeedY) * Eased) + DestCamMovementSpeedY;
                    }
                    break;
                case Trigger.eAxis.xy:
                    {
                        DestCameraX = ((RegionPosition.x - DestCameraX) * Eased) + DestCameraX;
                        DestCameraY = ((RegionPosition.y - DestCameraY) * Eased) + DestCameraY;

                        DestCamMovementSpeedX = ((2 - DestCamMovementSpeedX) * Eased) + DestCamMovementSpeedX;
                        DestCamMovementSpeedY = ((2 - DestCamMovementSpeedY) * Eased) + DestCamMovementSpeedY;
                    }
                    break;
                case Trigger.eAxis.offset:
                    {
                        // This reduces to adding RegionPosition scaled by the eased progress, an
                        // offset rather than a target.
                        DestCameraX = (((DestCameraX + RegionPosition.x) - DestCameraX) * Eased) + DestCameraX;
                        DestCameraY = (((DestCameraY + RegionPosition.y) - DestCameraY) * Eased) + DestCameraY;

                        DestCamMovementSpeedX = ((2 - DestCamMovementSpeedX) * Eased) + DestCamMovementSpeedX;
                        DestCamMovementSpeedY = ((2 - DestCamMovementSpeedY) * Eased) + DestCamMovementSpeedY;
                    }
                    break;
            }
        }

        // Each edge of the current view is checked for an avoid region. Any overlap of the
        // destination view past that region's edge becomes an offset pushing back.
        if (m_CurMap != null)
        {
            // Camera avoid
            float AspectRatio = (float)Screen.width / (float)Screen.height;

            // The half width follows the screen aspect ratio, so it is about 379.3 at 16:9.
            float CameraHalfHeight = 213.332f;
            float CameraHalfWidth = AspectRatio * CameraHalfHeight;

            // Passed by ref to every query and never reset, so a value the map sets carries into
            // the later edges.
            float CameraAvoidBufferZone = 1;

            float LeftX = m_CurCamPosition.x - CameraHalfWidth;
            float LeftXY = m_CurCamPosition.y;
            // For example, with the region's right edge at 500, a destination x of 800 and a half
            // width of 379.3, the overlap is 79.3, so the offset becomes +79.3 times the buffer.
            Trigger LeftRegion = m_CurMap.GetCameraAvoidRegion(bSnap, LeftX, LeftXY, Trigger.eAxis.x, ref CameraAvoidBufferZone);
            if (LeftRegion != null)
            {
                float LeftDestX = DestCameraX - CameraHalfWidth;
                if (LeftDestX < LeftRegion.GetRightX())
                {
                    m_DestCamAvoidOffset.x = (LeftRegion.GetRightX() - LeftDestX) * CameraAvoidBufferZone;
                }
            }

            float RightX = m_CurCamPosition.x + CameraHalfWidth;
            float RightXY = m_CurCamPosition.y;
            Trigger RightRegion = m_CurMap.GetCameraAvoidRegion(bSnap, RightX, RightXY, Trigger.eAxis.x, ref CameraAvoidBufferZone);
            if (RightRegion != null)
            {
                float RightDestX = DestCameraX + CameraHalfWidth;
                if (RightDestX > RightRegion.GetLeftX())
                {
                    // Overlap on the right gives a negative x offset, pushing the view left.
                    m_DestCamAvoidOffset.x = -(RightDestX - RightRegion.GetLeftX()) * CameraAvoidBufferZone;
                }
            }

            float TopX = m_CurCamPosition.x;
            float TopY = m_CurCamPosition.y + CameraHalfHeight;
            // Uses the view edge at y + half height. Overlap there gives a negative y offset.
            Trigger TopRegion = m_CurMap.GetCameraAvoidRegion(bSnap, TopX, TopY, Trigger.eAxis.y, ref CameraAvoidBufferZone);
            if (TopRegion != null)
            {
                float TopDestY = DestCameraY + CameraHalfHeight;
                if (TopDestY > TopRegion.GetTopY())
                {
                    m_DestCamAvoidOffset.y = -(TopDestY - TopRegion.GetTopY()) * CameraAvoidBufferZone;
                }
            }

            float BottomX = m_CurCamPosition.x;
            float BottomY = m_CurCamPosition.y - CameraHalfHeight;
            Trigger BottomRegion = m_CurMap.GetCameraAvoidRegion(bSnap, BottomX, BottomY, Trigger.eAxis.y, ref CameraAvoidBufferZone);
            if (BottomRegion != null)
            {
                float BottomDestY = DestCameraY - CameraHalfHeight;
                if (BottomDestY < BottomRegion.GetBottomY())
                {
                    m_DestCamAvoidOffset.y = (BottomRegion.GetBottomY() - BottomDestY) * CameraAvoidBufferZone;
                }
            }
        }

        // With rate 23 at 1/60 s, each axis closes about a third of the remaining gap per tick.
        DeltaTend(ref m_CurCamAvoidOffset.x, m_DestCamAvoidOffset.x, 23, fDeltaTime);
        DeltaTend(ref m_CurCamAvoidOffset.y, m_DestCamAvoidOffset.y, 23, fDeltaTime);
        DestCameraX += m_CurCamAvoidOffset.x;
        DestCameraY += m_CurCamAvoidOffset.y;
        // Offsets are never cleared directly. They decay to about 16% after 60 updates once no
        // region sets them.
        m_DestCamAvoidOffset = m_DestCamAvoidOffset * 0.97f;

        // Try to smooth out Y drop
        float PlayerDistToCamY = (LookPos.y - m_CurCamPosition.y);
        // If the player is more than 140 below the camera, the camera jumps 20% toward that limit
        // before easing. For example, with the camera at 0 and the look position at 240, the
        // target is 100 and the camera moves to 20.
        if (PlayerDistToCamY > 140.0f)
        {
            m_CurCamPosition.y = Mathf.Lerp(m_CurCamPosition.y, LookPos.y - 140.0f, 0.2f);
        }

        if (bSnap)
        {
            m_CurCamPosition.x = DestCameraX;
            m_CurCamPosition.y = DestCameraY;
        }
        else
        {
            DeltaTend(ref m_CurCamPosition.x, DestCameraX, DestCamMovementSpeedX, fDeltaTime);
            DeltaTend(ref m_CurCamPosition.y, DestCameraY, DestCamMovementSpeedY, fDeltaTime);
        }

        // Floors to whole units and negates y for the transform. Shake is added after flooring, so
        // it is not snapped.
        this.camera.transform.position = new Vector3(Mathf.Floor(m_CurCamPosition.x * 1.0f) / 1.0f, Mathf.Floor(-m_CurCamPosition.y * 1.0f) / 1.0f + m_ScreenYOffset, 0.0f);

        // The orthographic size is reset to a fixed 256 every update.
        this.camera.orthographicSize = 256.0f;

        // The optional heat-haze camera copies size and position so its view lines up.
        if (m_HeatHazeCamera != null)
        {
            m_HeatHazeCamera.orthographicSize = this.camera.orthographicSize;
            m_HeatHazeCamera.transform.position = this.camera.transform.position;
        }
    }

    /// <summary>
    /// Eases Current toward Target exponentially in fixed 1/15 sub-steps, so the result depends
    /// little on how time is split. For example, 1/60 s at rate 23 gives 5.75 sub-steps, which is 5
    /// whole ones plus a 0.75 fraction.
    /// </summary>
    public void DeltaTend(ref float Current, float Target, float DeltaMult, float fDeltaTime)
    {
        float Int = 1.0f / 15.0f;
        float DeltaTime = (fDeltaTime * DeltaMult) / Int;
        int IntManyTimes = (int)DeltaTime;
        DeltaTime -= IntManyTimes;
        DeltaTime *= Int;
        // Each whole sub-step closes 1/15 of the remaining gap.
        for (int ii = 0; ii < IntManyTimes; ii++)
        {
            float Delta = Target - Current;
            Current = Current + Delta * Int;
        }

        // The leftover fraction moves linearly. In the example it closes 0.05 of the gap, leaving
        // about 67% after the step.
        float NewDelta = Target - Current;
        Current = Current + NewDelta * DeltaTime;
    }

    /// <summary>
    /// Quadratic ease-in-out of PosT over 0..1, giving 0.125 at 0.25, 0.5 at 0.5 and 0.875 at 0.75.
    /// PosT is not clamped.
    /// </summary>
    protected float EaseT(float PosT, float EaseDuration, float TotalDuration)
    {
        float ReturnT = 0.0f;
        PosT *= 2;
        // PosT is doubled, so the first half accelerates and the second half mirrors it,
        // decelerating to 1.
        if (PosT < 1)
        {
            ReturnT = 0.5f * PosT * PosT;
        }
        else
        {
            PosT--;
            ReturnT = -0.5f * ((PosT) * (PosT - 2) - 1);
        }

        return (ReturnT);
    }

}
