/*
 * After an initial delay, a fish leaps out along a fixed angle, falls under gravity back into the
 * water, drifts, then returns to its start and repeats. UpdateJumpingFish runs an up, air and down
 * state machine keyed on a water-layer flag at the fish's position, with Splash marking each
 * crossing. UpdateObject then rotates the sprite to the current angle. Reset restores the first
 * phase and the delay.
 */
using UnityEngine;

public class JumpingFish : Enemy
{
    protected Vector2 m_CurVelocityXY;
    protected float m_TimeOffset;
    protected float m_Angle;
    protected float m_CurrentAngle;

    protected float m_Timer;
    protected eJumpMode m_JumpMode;

    protected enum eJumpMode
    {
        up,
        air,
        down
    }

    public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName)
    {
        base.Create(ObjectRoot, ObjectInfo, pfbName);
        
        m_Angle = ObjectInfo.GetAttributeFloat("angle", 20.0f);
        m_TimeOffset = ObjectInfo.GetAttributeFloat("timeOffset", 0.0f);
        // Applied only in Create, so Reset, which calls only InitDefaultValues, keeps this shifted
        // start without adding 20 again.
        m_StartX += 20;
        m_StartY += 20;

        InitDefaultValues();
    }
    private void InitDefaultValues()
    {
        m_JumpMode = eJumpMode.up;
        switch (m_Type)
        {
            case eType.jumpingFish:
                m_NumAnimFrames = 1;
                m_FrameU = 0;
                m_FrameV = 0;
                m_RenderSprite.anchor = SpriteRoot.ANCHOR_METHOD.MIDDLE_CENTER;
                break;
        }
        // Launch speed is 360 along the angle: at 20° the velocity is about (123, -338). An angle
        // of 0 or more faces right; a negative angle faces left.
        m_CurVelocityXY = new Vector2(Mathf.Sin(m_Angle * Mathf.Deg2Rad) * 360.0f, -Mathf.Cos(m_Angle * Mathf.Deg2Rad) * 360.0f);
        m_CurrentAngle = m_Angle;
        if (m_Angle >= 0)
        {
            m_bFacingRight = true;
        }
        else
        {
            m_bFacingRight = false;
        }
        // A negative timer is the start delay. UpdateJumpingFish only counts it up, with no
        // movement, animation or hit test, until it reaches zero.
        m_Timer = -m_TimeOffset;
        m_XY = new Vector2(m_StartX, m_StartY);
    }
    public override bool Reset(Map BaseMap)
    {
        base.Reset(BaseMap);
        InitDefaultValues();
        return false;
    }

    public override void PostCreate(Map BaseMap)
    {
        base.PostCreate(BaseMap);
    }

    public override bool UpdateObject(Map BaseMap, Player CurPlayer, BBox PlayerBBox)        // return true to destroy
    {
        switch (m_Type)
        {
            case eType.jumpingFish:
                UpdateJumpingFish(BaseMap, CurPlayer, PlayerBBox);
                break;
        }

        // update position
        if (m_bFacingRight)
        {
            // Z rotation is 90 minus the current angle, so 20° gives 70°; a left-facing fish gets
            // a further 180°.
            m_GameObject.transform.eulerAngles = new Vector3(0.0f, 0.0f, 90.0f - m_CurrentAngle);
        }
        else
        {
            m_GameObject.transform.eulerAngles = new Vector3(0.0f, 0.0f, 90.0f - m_CurrentAngle + 180.0f);
        }

        return false;
    }

    private void UpdateJumpingFish(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        Vector2 MoveXY = new Vector2(m_XY.x, m_XY.y);
        float DeltaTime = 1.0f / 60.0f;
        if (m_Timer < 0.0f)
        {
            m_Timer += DeltaTime;
            return;
        }
        switch (m_JumpMode)
        {
            case eJumpMode.up:
                m_Timer += DeltaTime;
                m_CurVelocityXY = new Vector2(Mathf.Sin(m_Angle * Mathf.Deg2Rad) * 360.0f, -Mathf.Cos(m_Angle * Mathf.Deg2Rad) * 360.0f);
                m_CurrentAngle = m_Angle;
                // Velocity and angle are reapplied on every up frame. Leaving this phase needs
                // more than 0.2 s in it and no flag 0x0004 in the water point at the fish.
                if (m_Timer > 0.2f && (BaseMap.GetPoint(m_XY.x, m_XY.y, eCollisionLayer.Water) & 0x0004) == 0)
                {
                    m_Timer = 0.0f;
                    m_JumpMode = eJumpMode.air;
                    Splash(12.0f);
                }
                break;
            case eJumpMode.air:
                // Each air frame adds 9.11 to the y velocity, so from -338 at 20° it changes sign
                // after about 37 frames. The angle meanwhile changes by +1.4° per frame facing
                // right or -1.4° facing left.
                m_CurVelocityXY.y += 9.11f;
                if (m_bFacingRight)
                {
                    m_CurrentAngle += 1.4f;
                }
                else
                {
                    m_CurrentAngle -= 1.4f;
                }
                // m_Timer was zeroed at launch and is not advanced in the air, so the 1.5 s down
                // phase counts from zero once flag 0x0004 reappears.
                if ((BaseMap.GetPoint(m_XY.x, m_XY.y, eCollisionLayer.Water) & 0x0004) != 0)
                {
                    m_JumpMode = eJumpMode.down;
                    Splash(-12.0f);
                }
                break;
            case eJumpMode.down:
                m_Timer += DeltaTime;
                // Velocity decays 1% per frame. After 1.5 s (90 frames) the position snaps to the
                // start, and the damped velocity is still added once after the snap on that frame.
                m_CurVelocityXY *= 0.99f;
                if (m_Timer > 1.5f)
                {
                    m_Timer = 0.0f;
                    MoveXY = m_XY = new Vector2(m_StartX, m_StartY);
                    m_JumpMode = eJumpMode.up;
                }
                break;
        }
        MoveXY += m_CurVelocityXY * DeltaTime;
        m_XY = MoveXY;
        m_AnimFrame += DeltaTime * 5.0f;        // play the animation back at normal speed

        // Box 26 × 26, spanning x-8 to x+18 and y-12 to y+14 around the centre-anchored sprite.
        BBox CollisionBox = new BBox(m_XY.x - 20.0f + 12.0f, m_XY.y - 12.0f, 26.0f, 26.0f);
        if (PlayerBBox.IsIntersecting(CollisionBox))
        {
            CurPlayer.SetPlayerKilled(eKilledReason.Enemy, null);
        }
    }

    private void Splash(float fAmount)
    {
        float MedianX = m_XY.x;
        WaterSurface.instance.Splash(MedianX, fAmount);

        // The map y is negated to place the effect in world space.
        Vector3 FXPos = new Vector3(m_XY.x, -m_XY.y, 400.0f);
        FXPos.z = 400.0f;
        GameObject FX = GamePrefabStore.instance.CreatePrefab("pfbSplashFX", false);
        FX.transform.position = FXPos;
    }
}
