/*
 * Runs a timed flame hazard in two roles picked by m_Type. One is an emitter that counts down and,
 * while the player is within 1250 units, spawns a flameInstance through BaseMap.SpawnEnemy. The
 * other is that instance, which shows a pfbFlame prefab turned toward its direction and kills a
 * player inside its reach during part of its life. The emitter passes position and direction in a
 * LevelComponentObject, using the attribute names that Create reads. Reset restores the timers
 * from the values read in Create.
 */
using UnityEngine;

public class Flame : Enemy
{
    protected enum eDirection
    {
        right,
        left,
        up,
        down,
    }

    protected eDirection m_FlameSpawnDirection;
    protected float m_StartFlameSpawnCountdown;
    protected float m_StartFlameCurrentTimer;
    protected float m_FlameSpawnCountdown;
    protected float m_FlameCurrentTimer;
    protected float m_FlameTimer;

    public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName)
    {
        base.Create(ObjectRoot, ObjectInfo, null);
        try
        {
            // Parsing ignores case and also accepts numeric text such as "1" for left; UpdateFlame
            // writes the direction as the enum's integer. Text that names no direction logs a
            // warning and falls back to right.
            m_FlameSpawnDirection = (eDirection)System.Enum.Parse(typeof(eDirection),
                ObjectInfo.GetAttributeString("spawnDirection", "right"), true);
        }
        catch
        {
            Debug.Log("Warning: Flame direction type not recognised - " + ObjectInfo.GetAttributeString("spawnDirection", "right"));
            m_FlameSpawnDirection = eDirection.right;
        }
        m_StartFlameSpawnCountdown = ObjectInfo.GetAttributeFloat("spawnDelay", 1.0f);
        m_StartFlameCurrentTimer = ObjectInfo.GetAttributeFloat("timeOffset", 0.0f);
        switch (m_Type)
        {
            case eType.flameInstance:
                {
                    // An instance first moves 20 in +x and 20 in −y, then 40 more along its
                    // direction. For example, a right flame given (100, 200) ends with m_XY at
                    // (160, 180).
                    m_StartX += 20;
                    m_StartY -= 20;

                    m_GameObject = GamePrefabStore.instance.CreatePrefab("pfbFlame");
                    m_GameObject.transform.parent = ObjectRoot.transform;

                    switch (m_FlameSpawnDirection)
                    {
                        case eDirection.left:
                            m_StartX -= 40;
                            m_GameObject.transform.eulerAngles = new Vector3(0.0f, 270.0f, 0.0f);
                            break;
                        case eDirection.right:
                            m_StartX += 40;
                            m_GameObject.transform.eulerAngles = new Vector3(0.0f, 90.0f, 0.0f);
                            break;
                        case eDirection.up:
                            m_StartY -= 40;
                            m_GameObject.transform.eulerAngles = new Vector3(270.0f, 0, 0.0f);
                            break;
                        case eDirection.down:
                            m_StartY += 40;
                            m_GameObject.transform.eulerAngles = new Vector3(90.0f, 0, 0.0f);
                            break;
                    }
                    m_XY = new Vector2((float)m_StartX, (float)m_StartY);
                    break;
                }
        }
        InitDefaultValues();
    }

    private void InitDefaultValues()
    {
        m_FlameTimer = 0.0f;
        m_bFacingRight = false;
        m_FlameSpawnCountdown = m_StartFlameSpawnCountdown;
        m_FlameCurrentTimer = m_StartFlameCurrentTimer;
    }

    public override bool Reset(Map BaseMap)
    {
        base.Reset(BaseMap);
        InitDefaultValues();
        return false;
    }

    public override bool UpdateObject(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        bool bRemove = false;
        switch (m_Type)
        {
            case eType.flame:
                UpdateFlame(BaseMap, CurPlayer, PlayerBBox);
                break;
            case eType.flameInstance:
                bRemove = UpdateFlameInstance(BaseMap, CurPlayer, PlayerBBox);
                break;
        }
        return bRemove;
    }

    private bool UpdateFlameInstance(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        bool bRemove = false;
        // The step is a fixed 1/60 per update, so the thresholds below count updates rather than
        // measured time.
        float FDT = 1.0f / 60.0f;
        m_FlameTimer += FDT;
        // Each direction case below replaces this box with a strip 30 wide and 160 long. The strip
        // reaches 120 units ahead of m_XY in the spawn direction and 40 behind it.
        BBox pBBox = new BBox(m_XY.x - 20, m_XY.y - 3, 40, 6); // Reduce height as there is no fire at the bottom
        switch (m_FlameSpawnDirection)
        {
            case eDirection.left:
                pBBox = new BBox(m_XY.x - 120, m_XY.y - 15, 40 + 120, 30);
                break;
            case eDirection.right:
                pBBox = new BBox(m_XY.x - 20 - 20, m_XY.y - 15, 40 + 120, 30);
                break;
            case eDirection.up:
                pBBox = new BBox(m_XY.x - 15, m_XY.y - 120, 30, 40 + 120);
                break;
            case eDirection.down:
                pBBox = new BBox(m_XY.x - 15, m_XY.y - 20 - 20, 30, 40 + 120);
                break;
        }

        // The flame is lethal only while the timer is between 0.65 and 1.95, roughly updates 40 to
        // 117. Before and after that, touching it does nothing.
        if (m_FlameTimer > 0.65f && m_FlameTimer < 1.95f)
        {
            if (PlayerBBox.IsIntersecting(pBBox))
            {
                CurPlayer.SetPlayerKilled(eKilledReason.Enemy);
            }
        }
        // Past 3.0, about 180 updates, the instance returns true, which UpdateObject passes on as
        // its own result.
        if (m_FlameTimer > 3.0f)
        {
            bRemove = true;
        }
        return bRemove;
    }

    private void UpdateFlame(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        float FDT = 1.0f / 60.0f;

        // With timeOffset 0 the first spawn comes on the second update, since 0 is not below zero.
        // After a spawn the timer restarts at spawnDelay, so a delay of 1.0 gives a spawn roughly
        // every 62 updates.
        if (m_FlameCurrentTimer < 0)
        {
            m_FlameCurrentTimer = m_FlameSpawnCountdown;

            float Dsq = Helpers.Vector2DistanceSqr(CurPlayer.GetPosition(), m_XY);

            // Squared distances are compared against 1250², so no square root is needed. A cycle
            // that finds the player farther away spawns nothing but still restarts the timer.
            if (Dsq < (1250.0f * 1250.0f))
            {
                LevelComponentObject nlco = new LevelComponentObject();

                // The spawn record holds half the emitter's start coordinates. The new instance
                // then applies its own +20/−20 and 40-unit offsets in Create.
                nlco.m_X = m_StartX / 2;
                nlco.m_Y = m_StartY / 2;
                nlco.SetAttributeString("type", "flameInstance");
                nlco.SetAttributeInt("spawnDirection", (int)m_FlameSpawnDirection);

                BaseMap.SpawnEnemy(nlco);
            }
        }
        else
        {
            m_FlameCurrentTimer -= FDT;
        }
    }

}
