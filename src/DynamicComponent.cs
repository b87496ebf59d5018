using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A plain class rather than a MonoBehaviour, so nothing calls it on its own: its owner must call
/// Create, PostCreate, then Update once per frame, and Kill to release the Unity objects it made.
/// </summary>
public class DynamicComponent
{
    /// <summary>
    /// Chooses which edge of the platform a grind or impact particle emitter is attached to; none
    /// means Create makes no emitter for that effect, and every FX method then skips it.
    /// </summary>
    enum eFXSide
    {
        none,
        top,
        bottom,
        left,
        right
    }

    /// <summary>
    /// Parsed case-insensitively from the "mode" attribute and selecting the Update branch; an
    /// unrecognised string falls back to normal. Only normal, flag, flagVisible and normalTiltable
    /// start active, in both Create and Reset.
    /// </summary>
    enum eMode
    {
        flag,
        flagVisible,
        normal,
        mounted,
        steerable,
        crumbling,
        falling,
        fallretract,
        bouncy,
        pushable,
        decoration,
        switchButton,
        switchButtonGravity,
        switchButtonSequence,
        switchButtonFlag,
        rotating,
		normalTiltable,
        mountedTiltable
    }

    /// <summary>
    /// The numbers beside the values are the z depths UpdateRenderPosition uses; normal is drawn at
    /// z 0. Decoration mode forces liquid whatever the attribute says.
    /// </summary>
    enum eDrawMode
    {
        liquid,      //130
        back,        //50
        front,       //-50
        normal
    }

    /// <summary>
    /// With pingpong the timeline is start pause, forward leg, end pause, back leg; with loop the
    /// timer returns to zero as soon as the forward leg ends, so Create and Reset take StartPause +
    /// Duration as the cycle length.
    /// </summary>
    enum eLoopMode
    {
        pingpong,
        loop
    }

    /// <summary>
    /// Used by switch buttons: left and right presses come only through OnHitByObjectSide, up and
    /// down presses only through OnHitByObject, each also needing a matching SideDir.
    /// </summary>
    enum ePushDirection
    {
        left,
        right,
        up,
        down
    }

    /// <summary>
    /// Circle uses m_CurrentRotation directly as the angle; pendulum uses the sine of
    /// m_CurrentRotation times m_PendulumAngle, so the piece swings back and forth instead of
    /// spinning.
    /// </summary>
    enum eRotatingMode
    {
        circle,
        pendulum
    }

    /// <summary>
    /// Selects the curve EaseT applies to a normalised progress value between 0 and 1 before
    /// GetOffset turns it into a position.
    /// </summary>
    enum eEaseMode
    {
        linear,
        quartic,
        linearSmooth,
        sine,
        cubic
    }

    /// <summary>
    /// Returned by GetName and quoted in error messages when a spline or switch target cannot be
    /// found.
    /// </summary>
    private string m_Name;

    /// <summary>
    /// Shared geometry fetched from LevelComponentCache by the "tmxName" attribute; it supplies the
    /// meshes, the size and every tile or point test in local coordinates.
    /// </summary>
    private LevelComponent m_LevelComponent;
    /// <summary>
    /// Map-space origin of the piece, twice the object's coordinates (y is shifted by 20 first);
    /// GetOffset measures all straight-line motion from here.
    /// </summary>
    private int m_StartX;
    private int m_StartY;
    private float m_StartRotation;
    private eMode m_Mode;
    private ePushDirection m_PushDirection;
    private eEaseMode m_EaseMode;
    /// <summary>
    /// Displacement reached at T = 1 when no spline is set, doubled like the start position. Switch
    /// presses overwrite these with a 20-unit nudge, and the linearSmooth ease reads them to size
    /// its eased ends.
    /// </summary>
    private float m_OffsetX;
    private float m_OffsetY;
    /// <summary>
    /// Fraction of the cycle to start at; Create and Reset clamp it to 0..1 before multiplying by
    /// the cycle length.
    /// </summary>
    private float m_TimeOffset;
    /// <summary>
    /// Save-flag name; "null" is the default string stored when the attribute is absent.
    /// </summary>
    private string m_FlagName;
    private string m_Spline;
    /// <summary>
    /// Comma-separated names of other dynamic components that PostCreate deactivates and a
    /// completed press of this switch reactivates.
    /// </summary>
    private string m_SwitchTrigger;

    /// <summary>
    /// Name of the Sequence trigger a switchButtonSequence reports to, and the value it adds there
    /// when pressed.
    /// </summary>
    private string m_SequenceParent;
    private int m_SequenceValue;

    /// <summary>
    /// Timings are in timer units; most modes add 1/60 per Update while running, so 1.0 is 60
    /// Update calls (bouncy adds 1/53).
    /// </summary>
    private float m_Duration;
    private float m_DurationBack;
    private float m_StartPause;
    private float m_EndPause;
    /// <summary>
    /// Fraction of each frame's target displacement actually applied in the smoothed modes; 0.18 by
    /// default, so a target 10 units away moves the piece 1.8 units this frame.
    /// </summary>
    private float m_SmoothLevel;
    private eDrawMode m_DrawMode;
    private eLoopMode m_LoopMode;
    private eRotatingMode m_RotatingMode;
    private bool m_AnimationX;
    private bool m_AnimationY;
    private float m_AnimationXSpeed;
    private float m_AnimationYSpeed;
    /// <summary>
    /// Multiplies the amplitude of the bouncy mode's damped oscillation.
    /// </summary>
    private float m_BounceSize;
    /// <summary>
    /// Tilt in degrees produced when the spring's current value is 1; default 6.
    /// </summary>
    private float m_SteerableRotation;
    private bool m_bHighWobble;

    /// <summary>
    /// Reusable list filled by the map with components near a moving pushable block; created only
    /// for pushable mode and null otherwise.
    /// </summary>
    private List<DynamicComponent> m_NearbyPlatforms;

    /// <summary>
    /// Square whose side is the platform's diagonal, centred on the platform, so it contains the
    /// piece at any angle; created in Create only for rotating, tiltable and steerable modes, and
    /// its centre is the pivot GetPoint rotates about.
    /// </summary>
    private BBox m_RotatingBBox;
    /// <summary>
    /// Single instance reused by GetBBox, so every caller receives the same object and its values
    /// change on the next call.
    /// </summary>
    private BBox m_CurrentBBox = new BBox();

    //fancy effects
    private Vector2 m_LastXY;
    private bool m_bLavaSplash;
    private bool m_bGrindSand;
    /// <summary>
    /// Vertical offset of the sand emitters, doubled from the attribute and lowered by 10, so an
    /// attribute of 5 gives 0.
    /// </summary>
    private float m_GrindSandOffset;
    /// <summary>
    /// Sand emitters at the top-left and top-right corners, parented to the level root rather than
    /// the platform so they stay where they were placed.
    /// </summary>
    private GameObject m_GrindSandFX_TL;
    private ParticleSystem m_GrindSandFX_TLCmp;
    private GameObject m_GrindSandFX_TR;
    private ParticleSystem m_GrindSandFX_TRCmp;

    private eFXSide m_GrindFXSide;
    private GameObject m_GrindFXSideObject;
    private ParticleSystem m_GrindFXSideObjectCmp;
    /// <summary>
    /// Scales side-grind emission with the length of the chosen edge: edge length in 40-unit tiles
    /// divided by 4.
    /// </summary>
    private float m_GrindFXSideEmissionMultiplier = 1.0f;
    private bool m_ShakeCameraStart;
    private bool m_ShakeCameraEnd;
    private bool m_ShakeCameraMoving;

    /// <summary>
    /// Impact emitters play once when a movement cycle starts or ends; both are parented to the
    /// platform mesh and move with it.
    /// </summary>
    private eFXSide m_ImpactFXStartSide;
    private eFXSide m_ImpactFXEndSide;
    private GameObject m_ImpactFXObjectStart;
    private GameObject m_ImpactFXObjectEnd;
    private ParticleSystem m_ImpactFXObjectStartCmp;
    private ParticleSystem m_ImpactFXObjectEndCmp;
    private float m_ImpactFXEmissionMultiplier = 1.0f;


    /// <summary>
    /// Root mesh object created by the LevelComponent; its position and rotation are the only
    /// visual output of Update.
    /// </summary>
    private GameObject m_GameObject;
    /// <summary>
    /// When set, GetOffset follows this spline instead of the straight start-plus-offset line.
    /// </summary>
    private Spline m_SplineObject;
    /// <summary>
    /// Resolved switch targets; entries stay null for names the map could not find, and the
    /// activation loop skips them.
    /// </summary>
    private DynamicComponent[] m_SwitchTriggerObjects;

    /// <summary>
    /// Position the mode logic computes each frame, without bobbing; m_XY is the published
    /// position, bobbing included.
    /// </summary>
    private Vector2 m_InternalXY;
    /// <summary>
    /// For the tiltable modes, last frame's position before the rotation correction shifted
    /// m_InternalXY; smoothing measures from this so the correction does not feed back into the
    /// next frame.
    /// </summary>
    private Vector2 m_PreRotCorrectionInternalXY;
    private Vector2 m_XY;
    /// <summary>
    /// Per-mode clock. Switch buttons also park it at 9999 or 10000.9 to mark a finished press so
    /// the completion work runs only once.
    /// </summary>
    private float m_Timer;

    /// <summary>
    /// Meaning depends on the mode: running for timed movers, triggered for falling and crumbling,
    /// landed for fallretract, pressed for switches and bouncing for bouncy.
    /// </summary>
    private bool m_bActive;
    private bool m_bFalling;

    /// <summary>
    /// Vertical speed in units per frame while falling; each falling frame adds it to y and then
    /// grows it by 0.3.
    /// </summary>
    private float m_YAccel;
    /// <summary>
    /// Landing height a fallretract piece holds at before retracting.
    /// </summary>
    private float m_FallYPos;

    /// <summary>
    /// Bobbing adds a 6-unit sine wave to the published y in Update.
    /// </summary>
    private bool m_bIsBobbing;
    /// <summary>
    /// Set by OnHitByObject for switch modes and cleared at the end of every Update, so it is true
    /// only when a hit arrived since the previous Update.
    /// </summary>
    private bool m_bIsBeingTouched;
    private bool m_bResetOnCheckpoint;
    /// <summary>
    /// Bobbing phase in degrees; m_BobbingSpeed adds to the phase step after a hard landing and
    /// decays by 2% per active frame.
    /// </summary>
    private float m_BobbingTimer;
    private float m_BobbingSpeed;

    private float m_PushingSpeed;
    /// <summary>
    /// Horizontal velocity of a pushable block in units per frame, built up by side hits and kept
    /// between -4 and 4.
    /// </summary>
    private float m_PushingAccel;

    /// <summary>
    /// Downward speed of a pushable block; ActivateMovement seeds it at 0.06 so the gravity checks
    /// in Update start running.
    /// </summary>
    private float m_PushingAccelY;

    /// <summary>
    /// Height below the platform within which the player triggers a falling piece; from
    /// "fallActivationHeight" doubled, or measured in PostCreate when that is zero or less.
    /// </summary>
    private float m_PlatformFallDistance;
    /// <summary>
    /// Height of the empty rows below the solid part of the component, so falling probes test where
    /// the platform's solid bottom really is.
    /// </summary>
    private float m_PlatformCollisionOffsetBottom;

    /// <summary>
    /// Current angle in degrees; rotating and decoration add m_RotationSpeed / 60 per Update,
    /// tiltable and steerable set it from the spring.
    /// </summary>
    private float m_CurrentRotation;
    private float m_PendulumAngle; //used when set to pendulum mode
    private float m_RotationSpeed;

    /// <summary>
    /// Spring that turns the player's position on the platform into a tilt value; its target is
    /// clamped to -1..1 and Reset sets its constants.
    /// </summary>
    private SteerableSpring m_CurSteerableT = new SteerableSpring();
    
    /// <summary>
    /// Smoothed, decaying player offset that moves a steerable piece along its path.
    /// </summary>
    private float m_CurSteerableMovementT;
    private float m_CurAnimationX;
    private float m_CurAnimationY;
    /// <summary>
    /// Change of m_XY over the last Update, bobbing included; GetMovementLastUpdate hands it to
    /// whatever stands on the piece.
    /// </summary>
    private Vector2 m_MovementLastUpdate;
    /// <summary>
    /// Angle change in degrees over the last Update; the rotating case of GetMovementLastUpdate
    /// uses it to carry a rider around the pivot.
    /// </summary>
    private float m_AngleChangeLastUpdate;
    private float m_AngleLastUpdate;
    /// <summary>
    /// Size of the component in map units, used for edges, centres and probe points throughout.
    /// </summary>
    private Vector2 m_PlatformSize;

    public DynamicComponent()
    {
    }

    /// <summary>
    /// Reads every attribute from ObjectInfo, creates the meshes and emitters and sets starting
    /// state for the mode. Each enum attribute is parsed the same way: Enum.Parse ignoring case,
    /// and on any exception a logged warning and a fixed fallback value, so a bad level file never
    /// stops creation.
    /// </summary>
    public void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo)
    {
        m_Name = ObjectInfo.m_Name;

        //TILED
        m_StartX = ObjectInfo.m_X * 2;
        // Example: an object at m_Y 100 starts at map y (100 - 20) * 2 = 160.
        m_StartY = (ObjectInfo.m_Y - 20) * 2;
        m_MovementLastUpdate = new Vector2(0, 0);
        m_AngleLastUpdate = 0;
        m_AngleChangeLastUpdate = 0;

        string TMXName = ObjectInfo.GetAttributeString("tmxName", "null");
        m_LevelComponent = LevelComponentCache.Get(TMXName);
        // The mesh object is made from the cached component with ObjectRoot passed in;
        // m_GameObject must exist before UpdateRenderPosition and before the side and impact
        // emitters are parented to it.
        m_GameObject = m_LevelComponent.CreateMeshes(ObjectRoot);
        m_PlatformSize = m_LevelComponent.GetSize();

        // All three position fields start at the same point so the first Update's smoothing and
        // velocity effects see no jump.
        m_XY = m_LastXY = new Vector2(m_StartX, m_StartY);
        m_InternalXY = new Vector2(m_StartX, m_StartY);
        m_PreRotCorrectionInternalXY = new Vector2(m_StartX, m_StartY);
        m_Timer = 0;
        m_SplineObject = null;
        m_SwitchTriggerObjects = null;
        m_PlatformFallDistance = 120;
        m_PlatformCollisionOffsetBottom = 0;
        m_StartRotation = ObjectInfo.GetAttributeFloat("startRotation", 0);
        m_bIsBeingTouched = false;
        // m_DrawMode has not been parsed yet, so this first placement uses the enum's default
        // value (liquid); every Update places the object again with the parsed mode.
        UpdateRenderPosition();

        try
        {
            m_Mode = (eMode)Enum.Parse(typeof(eMode), ObjectInfo.GetAttributeString("mode", "normal"), true);
        }
        catch
        {
            Debug.Log("Warning: Dynamic component mode not recognised - " + ObjectInfo.GetAttributeString("mode", "normal"));
            m_Mode = eMode.normal;
        }

        try
        {
            m_PushDirection = (ePushDirection)Enum.Parse(typeof(ePushDirection), ObjectInfo.GetAttributeString("pushDirection", "down"), true);
        }
        catch
        {
            Debug.Log("Warning: Dynamic component push direction not recognised - " + ObjectInfo.GetAttributeString("pushDirection", "down"));
            m_PushDirection = ePushDirection.down;
        }

        try
        {
            m_EaseMode = (eEaseMode)Enum.Parse(typeof(eEaseMode), ObjectInfo.GetAttributeString("easeMode", "linear"), true);
        }
        catch
        {
            Debug.Log("Warning: Dynamic component ease mode not recognised - " + ObjectInfo.GetAttributeString("easeMode", "linear"));
            m_EaseMode = eEaseMode.linear;
        }

        // Offsets are doubled to match the doubled start coordinates.
        m_OffsetX = ObjectInfo.GetAttributeFloat("offsetX", 0) * 2;
        m_OffsetY = ObjectInfo.GetAttributeFloat("offsetY", 0) * 2;
        // Zero when the attribute is absent, which makes PostCreate measure the distance itself
        // for falling mode.
        m_PlatformFallDistance = ObjectInfo.GetAttributeFloat("fallActivationHeight", 0) * 2;
        m_TimeOffset = ObjectInfo.GetAttributeFloat("timeOffset", 0);
        m_FlagName = ObjectInfo.GetAttributeString("flagName", "null");
        m_Spline = ObjectInfo.GetAttributeString("spline", "null");
        m_SwitchTrigger = ObjectInfo.GetAttributeString("switchTrigger", "null");
        m_SequenceParent = ObjectInfo.GetAttributeString("sequenceParent", "null");
        m_SequenceValue = ObjectInfo.GetAttributeInt("sequenceValue", 0);

        m_Duration = ObjectInfo.GetAttributeFloat("duration", 1);
        // The default for the return leg is the forward duration read just above, so these two
        // reads must stay in this order.
        m_DurationBack = ObjectInfo.GetAttributeFloat("durationBack", m_Duration);
        m_StartPause = ObjectInfo.GetAttributeFloat("startPause", 0);
        m_EndPause = ObjectInfo.GetAttributeFloat("endPause", 0);
        m_SmoothLevel = ObjectInfo.GetAttributeFloat("smoothLevel", 0.18f);
        m_BounceSize = ObjectInfo.GetAttributeFloat("bounceSize", 1f);
        m_SteerableRotation = ObjectInfo.GetAttributeFloat("steerableRotation", 6);

        // The wobble setting goes to the spring here; its other constants are set by Reset.
        m_bHighWobble = ObjectInfo.GetAttributeBool("highWobble", true);
        m_CurSteerableT.SetHighWobble(m_bHighWobble);

        m_bIsBobbing = ObjectInfo.GetAttributeBool("bobbing", false);
        m_bResetOnCheckpoint = ObjectInfo.GetAttributeBool("resetOnCheckpoint", true);

        m_AnimationX = ObjectInfo.GetAttributeBool("animationX", false);
        m_AnimationY = ObjectInfo.GetAttributeBool("animationY", false);
        m_AnimationXSpeed = ObjectInfo.GetAttributeFloat("animationXSpeed", 80);
        m_AnimationYSpeed = ObjectInfo.GetAttributeFloat("animationYSpeed", 80);

        m_bLavaSplash = ObjectInfo.GetAttributeBool("lavaSplash", false);
        m_ShakeCameraStart = ObjectInfo.GetAttributeBool("shakeCameraStart", false);
        m_ShakeCameraEnd = ObjectInfo.GetAttributeBool("shakeCameraEnd", false);
        m_ShakeCameraMoving = ObjectInfo.GetAttributeBool("shakeCameraMoving", false);

        m_bGrindSand = ObjectInfo.GetAttributeBool("grindSand", false);
        // Example: grindSandOffset 5 becomes 10, then 0 after the next step lowers it by 10.
        m_GrindSandOffset = ObjectInfo.GetAttributeFloat("grindSandOffset", 0) * 2;
        m_GrindSandOffset -= 10f;

        try
        {
            m_GrindFXSide = (eFXSide)Enum.Parse(typeof(eFXSide), ObjectInfo.GetAttributeString("grindEffectSide", "none"), true);
        }
        catch
        {
            Debug.Log("Warning: Grind fx side not recognised - " + ObjectInfo.GetAttributeString("grindEffectSide", "none"));
            m_GrindFXSide = eFXSide.none;
        }

        try
        {
            m_ImpactFXStartSide = (eFXSide)Enum.Parse(typeof(eFXSide), ObjectInfo.GetAttributeString("impactEffectStartSide", "none"), true);
        }
        catch
        {
            Debug.Log("Warning: Impact fx start side not recognised - " + ObjectInfo.GetAttributeString("impactEffectStartSide", "none"));
            m_ImpactFXStartSide = eFXSide.none;
        }

        try
        {
            m_ImpactFXEndSide = (eFXSide)Enum.Parse(typeof(eFXSide), ObjectInfo.GetAttributeString("impactEffectEndSide", "none"), true);
        }
        catch
        {
            Debug.Log("Warning: Impact fx end side not recognised - " + ObjectInfo.GetAttributeString("impactEffectEndSide", "none"));
            m_ImpactFXEndSide = eFXSide.none;
        }

        try
        {
            m_DrawMode = (eDrawMode)Enum.Parse(typeof(eDrawMode), ObjectInfo.GetAttributeString("drawMode", "back"), true);
        }
        catch
        {
            Debug.Log("Warning: Dynamic component draw mode not recognised - " + ObjectInfo.GetAttributeString("drawMode", "back"));
            m_DrawMode = eDrawMode.back;
        }

        try
        {
            m_LoopMode = (eLoopMode)Enum.Parse(typeof(eLoopMode), ObjectInfo.GetAttributeString("loopMode", "pingpong"), true);
        }
        catch
        {
            Debug.Log("Warning: Dynamic component Loop mode not recognised - " + ObjectInfo.GetAttributeString("loopMode", "pingpong"));
            m_LoopMode = eLoopMode.pingpong;
        }

        try
        {
            m_RotatingMode = (eRotatingMode)Enum.Parse(typeof(eRotatingMode), ObjectInfo.GetAttributeString("rotatingMode", "circle"), true);
        }
        catch
        {
            Debug.Log("Warning: Dynamic component rotating mode not recognised - " + ObjectInfo.GetAttributeString("rotatingMode", "circle"));
            m_RotatingMode = eRotatingMode.circle;
        }

        if (m_Mode == eMode.flagVisible)
        {
            m_OffsetY = 10000; //very high offsetY so that it's culled during non-render frames
            m_OffsetX = 0;
        }
        // Same rule as Reset: these four modes run immediately, the others wait for a hit, a
        // switch or their own trigger.
        if (m_Mode == eMode.normal || m_Mode == eMode.flag ||
            m_Mode == eMode.flagVisible || m_Mode == eMode.normalTiltable)
        {
            m_bActive = true;
        }
        else
        {
            m_bActive = false;
        }

        m_bFalling = false;

        // Example: startPause 1, duration 2, endPause 0.5, durationBack 2 give a 5.5 cycle; a
        // timeOffset of 0.5 puts the timer at 2.75, which is 1.75 into the forward leg. In loop
        // mode the cycle is 3, giving 1.5.
        float LoopingTimer = m_StartPause + m_Duration + m_EndPause + m_DurationBack;
        if (m_LoopMode == eLoopMode.loop)
        {
            LoopingTimer = m_StartPause + m_Duration;
        }
        m_TimeOffset = Mathf.Clamp(m_TimeOffset, 0.0f, 1.0f);
        m_Timer = m_TimeOffset * LoopingTimer;

        // Phase seed taken from Perlin noise at the start position and scaled by 360 so it reads
        // as degrees.
        m_BobbingTimer = Mathf.PerlinNoise(m_XY.x, m_XY.y) * 360;
        m_BobbingSpeed = 0;

        m_PushingSpeed = 0.0f;
        m_PushingAccel = 0.0f;
        m_PushingAccelY = 0.0f;
        m_CurrentRotation = m_StartRotation;
        m_RotationSpeed = ObjectInfo.GetAttributeFloat("rotationSpeed", 0.0f);
        m_PendulumAngle = ObjectInfo.GetAttributeFloat("pendulumAngle", 0.0f);
        // The configured swing in degrees is stored as its sine and later used as a radian
        // amplitude: 30 degrees becomes 0.5, so the pendulum swings between -0.5 and 0.5 radians.
        m_PendulumAngle = Mathf.Sin(m_PendulumAngle * Mathf.Deg2Rad);

        // A crumbling piece starts with its fall flag already set but inactive, so once a hit
        // activates it Update waits out the start pause and then drops.
        if (m_Mode == eMode.crumbling)
        {
            m_Timer = 0;
            m_bFalling = true;
        }

        // Every case ends with goto default, so the emitter setup under default runs for every
        // mode after the mode-specific setup.
        switch (m_Mode)
        {
            // Flag pieces are positioned by GetOffset(m_Timer) with the timer never advancing, so
            // the timer is the position parameter. A set flag leaves it at 0, the start; otherwise
            // 1 pushes the piece to the 10000-unit offset set above.
            case eMode.flagVisible:
                {
                    m_StartPause = 0f;
                    m_Duration = 1f;
                    m_EndPause = 0f;
                    m_DurationBack = 0f;

                    if (SaveManager.instance.DoesFlagExist(m_FlagName) && SaveManager.instance.GetFlagValue(m_FlagName) == 1)
                    {
                        m_TimeOffset = 0;
                        m_Timer = 0;
                    }
                    else
                    {
                        m_TimeOffset = 1;
                        m_Timer = 1;
                    }
                }
                goto default;

            // With the flag already saved as 1 the piece sits at the end of its offset; otherwise
            // it stays at the time-offset position computed above.
            case eMode.flag:
                {
                    if (SaveManager.instance.DoesFlagExist(m_FlagName) && SaveManager.instance.GetFlagValue(m_FlagName) == 1)
                    {
                        m_TimeOffset = 1;
                        m_Timer = 1;

                        m_StartPause = 0f;
                        m_Duration = 1f;
                        m_EndPause = 0f;
                        m_DurationBack = 0f;
                    }
                }
                goto default;
            case eMode.rotating:
            case eMode.normalTiltable:
            case eMode.mountedTiltable:
            // Example: a 120 by 40 platform has a diagonal of about 126.5, so the box runs from
            // start x + 60 - 63.25 and start y + 20 - 63.25 with side 126.5.
            case eMode.steerable:
                {
                    //setup bounding box for rotating object
                    m_RotatingBBox = new BBox();
                    float BoxSize = m_PlatformSize.magnitude;
                    float BoxX = m_StartX;
                    float BoxY = m_StartY;
                    BoxX += m_PlatformSize.x / 2;
                    BoxY += m_PlatformSize.y / 2;
                    BoxX -= BoxSize / 2;
                    BoxY -= BoxSize / 2;
                    m_RotatingBBox.Set(BoxX, BoxY, BoxSize, BoxSize);
                }
                goto default;
            case eMode.decoration:
                {
                    // Decoration always draws at liquid depth and its scroll offsets start at
                    // zero.
                    m_DrawMode = eDrawMode.liquid;
                    m_CurAnimationX = 0;
                    m_CurAnimationY = 0;
                }
                goto default;
            case eMode.pushable:
                {
                    m_NearbyPlatforms = new List<DynamicComponent>(8);
                }
                goto default;
            // Shared setup for all modes: zero fall speed, then create the emitters the attributes
            // ask for.
            default:
                m_YAccel = 0;

                //grind sand fx
                if (m_bGrindSand)
                {
                    m_GrindSandFX_TL = GamePrefabStore.instance.CreatePrefab("pfbFXDynamicComponentGrindSand", false);
                    m_GrindSandFX_TL.transform.parent = ObjectRoot.transform;
                    // The sand emitters are placed in render space (y negated, z 400) at the
                    // platform's top corners, lowered by the grind offset.
                    m_GrindSandFX_TL.transform.position = new Vector3(m_XY.x, -m_XY.y - m_GrindSandOffset, 400);
                    m_GrindSandFX_TLCmp = m_GrindSandFX_TL.GetComponent(typeof(ParticleSystem)) as ParticleSystem;

                    m_GrindSandFX_TR = GamePrefabStore.instance.CreatePrefab("pfbFXDynamicComponentGrindSand", false);
                    m_GrindSandFX_TR.transform.parent = ObjectRoot.transform;
                    m_GrindSandFX_TR.transform.position = new Vector3(m_XY.x + m_PlatformSize.x, -m_XY.y - m_GrindSandOffset, 400);
                    m_GrindSandFX_TRCmp = m_GrindSandFX_TR.GetComponent(typeof(ParticleSystem)) as ParticleSystem;
                }

                if (m_GrindFXSide != eFXSide.none)
                {
                    // Side and impact emitters are parented to the platform mesh, so their local
                    // positions are relative to its top-left corner with y negative downward, and
                    // they move and rotate with it.
                    m_GrindFXSideObject = GamePrefabStore.instance.CreatePrefab("pfbFXGrindSmoke", false);
                    m_GrindFXSideObject.transform.parent = m_GameObject.transform;

                    // Edge lengths in 40-unit tiles; each side sets scale 0 on the axis across the
                    // edge and the edge length on the axis along it.
                    float W = (m_PlatformSize.x / 40.0f);
                    float H = (m_PlatformSize.y / 40.0f);

                    switch (m_GrindFXSide)
                    {
                        case eFXSide.left:
                            m_GrindFXSideObject.transform.localPosition = new Vector3(0, -(m_PlatformSize.y / 2), 280);
                            m_GrindFXSideObject.transform.localScale = new Vector3(0, H, 1);
                            // Example: a platform 120 units high gives H = 3 and a multiplier of
                            // 0.75.
                            m_GrindFXSideEmissionMultiplier = (H / 4.0f);
                            break;
                        case eFXSide.right:
                            m_GrindFXSideObject.transform.localPosition = new Vector3(m_PlatformSize.x, -(m_PlatformSize.y / 2), 280);
                            m_GrindFXSideObject.transform.localScale = new Vector3(0, H, 1);
                            m_GrindFXSideEmissionMultiplier = (H / 4.0f);
                            break;
                        case eFXSide.top:
                            m_GrindFXSideObject.transform.localPosition = new Vector3(m_PlatformSize.x / 2, 0, 280);
                            m_GrindFXSideObject.transform.localScale = new Vector3(W, 0, 1);
                            m_GrindFXSideEmissionMultiplier = (W / 4.0f);
                            break;
                        case eFXSide.bottom:
                            m_GrindFXSideObject.transform.localPosition = new Vector3(m_PlatformSize.x / 2, -m_PlatformSize.y, 280);
                            m_GrindFXSideObject.transform.localScale = new Vector3(W, 0, 1);
                            m_GrindFXSideEmissionMultiplier = (W / 4.0f);
                            break;
                    }
                    m_GrindFXSideObjectCmp = m_GrindFXSideObject.GetComponent(typeof(ParticleSystem)) as ParticleSystem;
                }

                // Start-impact emitter, laid out with the same side rules as the grind emitter;
                // PostCreate lifts it when the side is bottom.
                if (m_ImpactFXStartSide != eFXSide.none)
                {
                    m_ImpactFXObjectStart = GamePrefabStore.instance.CreatePrefab("pfbFXImpactSmoke", false);
                    m_ImpactFXObjectStart.transform.parent = m_GameObject.transform;

                    float W = (m_PlatformSize.x / 40.0f);
                    float H = (m_PlatformSize.y / 40.0f);

                    switch (m_ImpactFXStartSide)
                    {
                        case eFXSide.left:
                            m_ImpactFXObjectStart.transform.localPosition = new Vector3(0, -(m_PlatformSize.y / 2), 280);
                            m_ImpactFXObjectStart.transform.localScale = new Vector3(0, H, 1);
                            m_ImpactFXEmissionMultiplier = (H / 4.0f);
                            break;
                        case eFXSide.right:
                            m_ImpactFXObjectStart.transform.localPosition = new Vector3(m_PlatformSize.x, -(m_PlatformSize.y / 2), 280);
                            m_ImpactFXObjectStart.transform.localScale = new Vector3(0, H, 1);
                            m_ImpactFXEmissionMultiplier = (H / 4.0f);
                            break;
                        case eFXSide.top:
                            m_ImpactFXObjectStart.transform.localPosition = new Vector3(m_PlatformSize.x / 2, 0, 280);
                            m_ImpactFXObjectStart.transform.localScale = new Vector3(W, 0, 1);
                            m_ImpactFXEmissionMultiplier = (W / 4.0f);
                            break;
                        case eFXSide.bottom:
                            m_ImpactFXObjectStart.transform.localPosition = new Vector3(m_PlatformSize.x / 2, -m_PlatformSize.y, 280);
                            m_ImpactFXObjectStart.transform.localScale = new Vector3(W, 0, 1);
                            m_ImpactFXEmissionMultiplier = (W / 4.0f);
                            break;
                    }
                    m_ImpactFXObjectStartCmp = m_ImpactFXObjectStart.GetComponent(typeof(ParticleSystem)) as ParticleSystem;
                }

                // End-impact emitter, laid out like the start one; a bottom side is adjusted later
                // in PostCreate.
                if (m_ImpactFXEndSide != eFXSide.none)
                {
                    m_ImpactFXObjectEnd = GamePrefabStore.instance.CreatePrefab("pfbFXImpactSmoke", false);
                    m_ImpactFXObjectEnd.transform.parent = m_GameObject.transform;

                    float W = (m_PlatformSize.x / 40.0f);
                    float H = (m_PlatformSize.y / 40.0f);

                    switch (m_ImpactFXEndSide)
                    {
                        case eFXSide.left:
                            m_ImpactFXObjectEnd.transform.localPosition = new Vector3(0, -(m_PlatformSize.y / 2), 280);
                            m_ImpactFXObjectEnd.transform.localScale = new Vector3(0, H, 1);
                            m_ImpactFXEmissionMultiplier = (H / 4.0f);
                            break;
                        case eFXSide.right:
                            m_ImpactFXObjectEnd.transform.localPosition = new Vector3(m_PlatformSize.x, -(m_PlatformSize.y / 2), 280);
                            m_ImpactFXObjectEnd.transform.localScale = new Vector3(0, H, 1);
                            m_ImpactFXEmissionMultiplier = (H / 4.0f);
                            break;
                        case eFXSide.top:
                            m_ImpactFXObjectEnd.transform.localPosition = new Vector3(m_PlatformSize.x / 2, 0, 280);
                            m_ImpactFXObjectEnd.transform.localScale = new Vector3(W, 0, 1);
                            m_ImpactFXEmissionMultiplier = (W / 4.0f);
                            break;
                        case eFXSide.bottom:
                            m_ImpactFXObjectEnd.transform.localPosition = new Vector3(m_PlatformSize.x / 2, -m_PlatformSize.y, 280);
                            m_ImpactFXObjectEnd.transform.localScale = new Vector3(W, 0, 1);
                            m_ImpactFXEmissionMultiplier = (W / 4.0f);
                            break;
                    }
                    m_ImpactFXObjectEndCmp = m_ImpactFXObjectEnd.GetComponent(typeof(ParticleSystem)) as ParticleSystem;
                }
                break;
        }
    }

    /// <summary>
    /// Persists a pressed switchButtonFlag by writing 1 for its flag into the save data; an
    /// unpressed one writes nothing.
    /// </summary>
    public void OnStageCompleted()
    {
        if (m_Mode == eMode.switchButtonFlag)
        {
            if (m_bActive)
            {
                SaveManager.instance.SetFlag(m_FlagName, 1);
            }
        }
    }

    /// <summary>
    /// Reacts to a flag change broadcast by the map. Once the save data already holds 1 for the
    /// changed flag, the change is ignored, whether or not the name matches this piece.
    /// </summary>
    public void OnFlagModified(string FlagName, int Value)
    {
        if (SaveManager.instance.DoesFlagExist(FlagName) && SaveManager.instance.GetFlagValue(FlagName) == 1)
            return;

        if (FlagName != m_FlagName)
            return;

        switch (m_Mode)
        {
            // Value 1 shows the piece at its start position; any other value sends it to the
            // 10000-unit hiding offset.
            case eMode.flagVisible:
                {
                    m_StartPause = 0f;
                    m_Duration = 1f;
                    m_EndPause = 0f;
                    m_DurationBack = 0f;

                    if (Value == 1)
                    {
                        m_TimeOffset = 0;
                        m_Timer = 0;
                    }
                    else
                    {
                        m_TimeOffset = 1;
                        m_Timer = 1;
                    }
                }
                break;
            // Only a value of 1 moves a flag piece to its end position; a value of 0 leaves it
            // where it is.
            case eMode.flag:
                {
                    if (Value == 1)
                    {
                        m_TimeOffset = 1;
                        m_Timer = 1;

                        m_StartPause = 0f;
                        m_Duration = 1f;
                        m_EndPause = 0f;
                        m_DurationBack = 0f;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Restores per-mode state for a level restart; a checkpoint restart leaves pieces with
    /// resetOnCheckpoint false exactly as they are.
    /// </summary>
    public void Reset(Map BaseMap, bool bFromCheckpoint)
    {
        if (bFromCheckpoint && !m_bResetOnCheckpoint)
        {
            return;
        }

        if (m_Mode == eMode.normal || m_Mode == eMode.flag ||
            m_Mode == eMode.flagVisible || m_Mode == eMode.normalTiltable)
        {
            m_bActive = true;
        }
        else
        {
            m_bActive = false;
        }

        m_bFalling = false;
        // Recomputes the starting timer exactly as Create does, from the clamped time offset and
        // the cycle length for the loop mode.
        float LoopingTimer = m_StartPause + m_Duration + m_EndPause + m_DurationBack;
        if (m_LoopMode == eLoopMode.loop)
        {
            LoopingTimer = m_StartPause + m_Duration;
        }
        m_TimeOffset = Mathf.Clamp(m_TimeOffset, 0.0f, 1.0f);
        m_Timer = m_TimeOffset * LoopingTimer;
        m_YAccel = 0;

        // Spring constants are set here and not in Create, so Reset must run before the tilt and
        // steer modes behave as intended.
        m_CurSteerableT.SetConstants(2, 0.5f, 30);
        m_CurSteerableT.SetCurrent(0, true);
        m_CurSteerableT.SetTarget(0);
        m_CurSteerableMovementT = 0;

        if (m_Mode == eMode.decoration)
        {
            m_CurrentRotation = m_StartRotation;
            m_CurAnimationX = 0;
            m_CurAnimationY = 0;
        }

        if (m_Mode == eMode.rotating)
        {
            m_CurrentRotation = m_StartRotation;
        }

        // These modes are forced to circle so GetPoint undoes their tilt using the plain angle.
        if (m_Mode == eMode.steerable || m_Mode == eMode.normalTiltable || m_Mode == eMode.mountedTiltable)
        {
            m_CurrentRotation = m_StartRotation;
            m_RotatingMode = eRotatingMode.circle;
        }

        if (m_Mode == eMode.pushable)
        {
            m_XY = m_LastXY = new Vector2(m_StartX, m_StartY);
            m_InternalXY = new Vector2(m_StartX, m_StartY);
            m_PushingAccel = 0;
            m_PushingAccelY = 0;
        }

        // GetOffset(0) is the spline's start when a spline is set, otherwise the start point.
        if (m_Mode == eMode.crumbling)
        {
            m_Timer = 0;
            m_bFalling = true;
            m_XY = m_LastXY = m_InternalXY = GetOffset(0);
        }

        if (m_Mode == eMode.falling)
        {
            m_Timer = 0;
            m_bActive = false;
            m_bFalling = false;
            m_XY = m_LastXY = m_InternalXY = GetOffset(0);
        }

        if (m_Mode == eMode.normal || m_Mode == eMode.normalTiltable)
        {
            m_XY = m_LastXY = new Vector2(m_StartX, m_StartY);
            m_InternalXY = new Vector2(m_StartX, m_StartY);
            m_PreRotCorrectionInternalXY = new Vector2(m_StartX, m_StartY);
        }

        // Broadcasts flag value 0 through the map; m_bActive is already false from the rule above,
        // so the switch reads as unpressed.
        if (m_Mode == eMode.switchButtonFlag)
        {
            BaseMap.OnFlagModified(m_FlagName, 0);
        }
    }

    /// <summary>
    /// Resolves the comma-separated switch targets by name and deactivates each one found, so they
    /// wait for this switch. Missing names are reported through Debug.LogError and Helpers.AddError
    /// and leave a null entry.
    /// </summary>
    public void DeactivateSwitchTriggers(Map BaseMap)
    {
        if (!string.IsNullOrEmpty(m_SwitchTrigger) && m_SwitchTrigger != "null")
        {
            string[] Triggers = m_SwitchTrigger.Split(',');
            if (Triggers.Length > 0)
            {
                m_SwitchTriggerObjects = new DynamicComponent[Triggers.Length];
                int Idx = 0;
                foreach (string Trigger in Triggers)
                {
                    m_SwitchTriggerObjects[Idx] = BaseMap.GetDynamicComponent(Trigger);
                    if (m_SwitchTriggerObjects[Idx] != null)
                    {
                        m_SwitchTriggerObjects[Idx].SetActive(false);
                    }
                    else
                    {
                        Debug.LogError("Couldn't find trigger object for switch button: " + Trigger);
                        Helpers.AddError("Switch button '" + m_Name + "' - couldn't find trigger object called: " + Trigger);
                    }
                    Idx++;
                }
            }
            else
            {
                m_SwitchTriggerObjects = null;
            }
        }
    }

    /// <summary>
    /// Destroys the five optional emitters and the mesh object, nulling each reference so a second
    /// call does nothing.
    /// </summary>
    public void Kill()
    {
        if (m_ImpactFXObjectStart != null)
        {
            MonoBehaviour.Destroy(m_ImpactFXObjectStart);
            m_ImpactFXObjectStart = null;
        }

        if (m_ImpactFXObjectEnd != null)
        {
            MonoBehaviour.Destroy(m_ImpactFXObjectEnd);
            m_ImpactFXObjectEnd = null;
        }

        if (m_GrindSandFX_TL != null)
        {
            MonoBehaviour.Destroy(m_GrindSandFX_TL);
            m_GrindSandFX_TL = null;
        }

        if (m_GrindSandFX_TR != null)
        {
            MonoBehaviour.Destroy(m_GrindSandFX_TR);
            m_GrindSandFX_TR = null;
        }

        if (m_GrindFXSideObject != null)
        {
            MonoBehaviour.Destroy(m_GrindFXSideObject);
            m_GrindFXSideObject = null;
        }

        if (m_GameObject != null)
        {
            MonoBehaviour.Destroy(m_GameObject);
            m_GameObject = null;
        }
    }

    /// <summary>
    /// Second setup pass, run once the map's other objects exist. A named spline that cannot be
    /// found is reported and ends the method at once, so switch targets, fall distance, impact lift
    /// and sand lifetime are then left unset.
    /// </summary>
    public void PostCreate(Map BaseMap)
    {
        if (!string.IsNullOrEmpty(m_Spline) && m_Spline != "null")
        {
            m_SplineObject = BaseMap.GetSpline(m_Spline);
            if (m_SplineObject == null)
            {
                Debug.LogError("Couldn't find spline for dynamic component: " + m_Spline);
                Helpers.AddError("Dynamic component '" + m_Name + "' - couldn't find spline called: " + m_Spline);
                return;
            }
        }

        DeactivateSwitchTriggers(BaseMap);

        //we need to set the internal fall distance for the corner of the platform rather than the bottom
        if (m_Mode == eMode.falling)
        {
            // Walks down the component's left column in 40-unit steps and stops at the first empty
            // foreground tile, counting the solid rows at the top.
            int TripleHeight = 0;
            for (TripleHeight = 0; TripleHeight < m_LevelComponent.m_MapHeight; TripleHeight++)
            {
                int CheckHeight = TripleHeight * 40;
                if (m_LevelComponent.GetTile(0, CheckHeight, eCollisionLayer.Foreground) == 0)
                    break;
            }

            // Example: a component 3 tiles high with only its top row solid counts 1, giving (3 -
            // 1) * 40 = 80 units of empty space below the solid part.
            m_PlatformCollisionOffsetBottom = (float)(m_LevelComponent.m_MapHeight - TripleHeight) * 40;

            // With no configured distance, probes the map below the platform's bottom centre one
            // 40-unit tile at a time, up to 20 tiles, stopping at the first solid tile.
            if (m_PlatformFallDistance <= 0)
            {
                int NumTiles = 0;
                for (NumTiles = 0; NumTiles < 20; NumTiles++)
                {
                    float Y = m_XY.y + (NumTiles * 40);
                    if (BaseMap.GetTile(m_XY.x + m_PlatformSize.x / 2, Y - m_PlatformCollisionOffsetBottom + m_PlatformSize.y + 1, eCollisionLayer.Foreground) != 0)
                        break;
                }//end for NumTiles

                // Example: ground found 5 tiles down gives 5 * 40 + 4 = 204; ground closer than 3
                // tiles is treated as 3 tiles, giving 124.
                if (NumTiles < 3)
                    NumTiles = 3;

                m_PlatformFallDistance = NumTiles * 40;
                m_PlatformFallDistance += 4.0f; //give extra leeway for detecting if character is above the platform
            }
        }

        // A bottom impact emitter was placed at the component's full height; it is lifted by the
        // empty rows below the solid part so it sits on the solid bottom. Adding moves it up
        // because local y is negative downward.
        if (m_ImpactFXStartSide == eFXSide.bottom || m_ImpactFXEndSide == eFXSide.bottom)
        {
            int ShortHeight = 0;
            for (ShortHeight = 0; ShortHeight < m_LevelComponent.m_MapHeight; ShortHeight++)
            {
                int CheckHeight = ShortHeight * 40;
                if (m_LevelComponent.GetTile(0, CheckHeight, eCollisionLayer.Foreground) == 0)
                    break;
            }

            float ImpactOffsetBottom = (float)(m_LevelComponent.m_MapHeight - ShortHeight) * 40;

            if (m_ImpactFXStartSide == eFXSide.bottom)
            {
                Vector3 fxPos = m_ImpactFXObjectStart.transform.localPosition;
                fxPos.y += ImpactOffsetBottom;
                m_ImpactFXObjectStart.transform.localPosition = fxPos;
            }

            if (m_ImpactFXEndSide == eFXSide.bottom)
            {
                Vector3 fxPos = m_ImpactFXObjectEnd.transform.localPosition;
                fxPos.y += ImpactOffsetBottom;
                m_ImpactFXObjectEnd.transform.localPosition = fxPos;
            }
        }

        // Counts 40-unit tiles from the sand emitters' height down to ground, up to 20.
        if (m_bGrindSand)
        {
            int DynHeight = 0;
            for (DynHeight = 0; DynHeight < 20; DynHeight++)
            {
                if (BaseMap.GetTile(m_XY.x, m_XY.y + m_GrindSandOffset + 10 + 1 + DynHeight * 40, eCollisionLayer.Foreground, true) != 0)
                    break;
            }

            float DynYPlus = DynHeight * 40;
            DynYPlus += 20;
            // The particle lifetime grows with the square root of the drop: ground 2 tiles down
            // gives 100 units and sqrt(200 / 343.3), about 0.76.
            float GrindParticleLifetime = Mathf.Sqrt((DynYPlus * 2) / 343.3f);
            m_GrindSandFX_TLCmp.startLifetime = GrindParticleLifetime;
            m_GrindSandFX_TRCmp.startLifetime = GrindParticleLifetime;
        }
    }

    public string GetName()
    {
        return m_Name;
    }

    /// <summary>
    /// Copies m_XY to the mesh's world position, negating y for render space and choosing z by draw
    /// mode; rotation is set separately by Update.
    /// </summary>
    private void UpdateRenderPosition()
    {
        switch (m_DrawMode)
        {
            case eDrawMode.front:
                m_GameObject.transform.position = new Vector3(m_XY.x, -m_XY.y, -50);
                break;
            case eDrawMode.back:
                m_GameObject.transform.position = new Vector3(m_XY.x, -m_XY.y, 50);
                break;
            case eDrawMode.liquid:
                m_GameObject.transform.position = new Vector3(m_XY.x, -m_XY.y, 130);
                break;
            case eDrawMode.normal:
                m_GameObject.transform.position = new Vector3(m_XY.x, -m_XY.y, 0);
                break;
        }
    }

    /// <summary>
    /// Returns start + (end - start) * (1 - cos(val * pi / 2)); for 0 to 1 this rises from 0 at val
    /// 0 to 1 at val 1 and starts with zero slope.
    /// </summary>
    private static float easeInOutSine(float start, float end, float val)
    {
        end -= start;
        return -end * Mathf.Cos(val / 1 * (Mathf.PI / 2)) + end + start;
    }

    /// <summary>
    /// Maps linear progress PosT in 0..1 to eased progress with the same end points. The second and
    /// third parameters are passed by every caller but the curves do not depend on them.
    /// </summary>
    private float EaseT(float PosT, float EaseDuration, float TotalDuration)
    {
        switch (m_EaseMode)
        {
            case eEaseMode.linear:
                {
                    return PosT;
                }

            // 0.5 * (1 - cos(pi * t)): 0 at 0, 0.5 at 0.5, 1 at 1, slow at both ends.
            case eEaseMode.sine:
                {
                    return -0.5f * (Mathf.Cos(Mathf.PI * PosT) - 1);
                }

            // Piecewise cubic: t = 0.25 gives 0.5 * 0.5^3 = 0.0625, and t = 0.75 gives 0.5 *
            // ((-0.5)^3 + 2) = 0.9375.
            case eEaseMode.cubic:
                {
                    PosT *= 2;
                    if (PosT < 1)
                    {
                        return 0.5f * PosT * PosT * PosT;
                    }
                    PosT -= 2;
                    return 0.5f * (PosT * PosT * PosT + 2);
                }

            // Linear except for a 10-unit stretch at each end of the path: Magnitude becomes the
            // fraction of the path that 10 units covers. Example: an offset of 200 gives 0.05, so
            // t = 0.025 becomes (1 - cos(0.5 * pi / 2)) / 20, about 0.015, and the end stretch
            // mirrors this.
            case eEaseMode.linearSmooth:
                {
                    float Magnitude = Mathf.Max(Mathf.Abs(m_OffsetX), Mathf.Abs(m_OffsetY));
                    Magnitude = 10 / Magnitude;

                    float EaseT = 1.0f / Magnitude;
                    if (PosT < Magnitude)
                    {
                        PosT = easeInOutSine(0, 1, PosT * EaseT) / EaseT;
                    }
                    else if (PosT > (1.0f - Magnitude))
                    {
                        PosT = 1.0f - (easeInOutSine(0, 1, (1.0f - PosT) * EaseT) / EaseT);
                    }
                    else
                    {
                        return PosT;
                    }
                    break;
                }

            // The curve computed is piecewise quadratic: t = 0.25 gives 0.125 and t = 0.75 gives
            // 0.875.
            case eEaseMode.quartic:
                {
                    float Result = 0;
                    PosT *= 2;
                    if (PosT < 1)
                    {
                        Result = 0.5f * PosT * PosT;
                    }
                    else
                    {
                        PosT -= 1;
                        Result = -0.5f * (PosT * (PosT - 2) - 1);
                    }
                    return Result;
                }
        }

        return PosT;
    }

    /// <summary>
    /// Drives the velocity-based effects from the change of m_XY since the previous call, then
    /// records m_XY for the next frame. Most effects subtract a small dead zone and clamp, so slow
    /// movement emits nothing.
    /// </summary>
    private void UpdateRenderFX(Map BaseMap)
    {
        if (m_bLavaSplash)
        {
            float DistToPlayerSqr = Helpers.Vector2DistanceSqr(BaseMap.GetCurrentPlayer().GetPosition(), m_XY);
            // The splash runs only while the player is within the squared distance 93025.
            if (DistToPlayerSqr < 93025.0f)
            {
                // Map y grows downward, so rising movement gives a positive value; after the 0.25
                // dead zone and clamp, rising by 1 unit gives 0.75 and a splash of 0.1125 at each
                // 10-unit step across the width.
                float YVelDiff = -(m_XY - m_LastXY).y;
                YVelDiff = Mathf.Clamp(YVelDiff - 0.25f, -1.0f, 2.0f);

                for (float fX = m_XY.x; fX < m_XY.x + m_PlatformSize.x; fX += 10)
                {
                    float DistToX = 1.0f;
                    WaterSurface.instance.Splash(fX + 5, (YVelDiff * 0.15f) * DistToX);
                }
            }
        }

        if (m_bGrindSand)
        {
            //grind sand fx
            float DistToPlayerSqr = Helpers.Vector2DistanceSqr(BaseMap.GetCurrentPlayer().GetPosition(), m_XY);
            // Sand emission follows vertical speed in either direction: 1.7 units per frame leaves
            // 1.0 after the 0.7 dead zone, giving 35 particles per second from each corner; beyond
            // 1025 units from the player it is 0.
            float YVelDiff = Mathf.Abs((m_XY - m_LastXY).y);
            YVelDiff -= 0.7f;
            YVelDiff = Mathf.Clamp(YVelDiff, 0.0f, 2.0f);
            if (DistToPlayerSqr > (1025 * 1025))
            {
                YVelDiff = 0;
            }
            m_GrindSandFX_TLCmp.emissionRate = YVelDiff * 35.0f;
            m_GrindSandFX_TRCmp.emissionRate = YVelDiff * 35.0f;
        }
        if (m_ShakeCameraMoving)
        {
            // Shake uses combined horizontal and vertical speed minus 0.2, clamped to 2, and is
            // centred on the position without bobbing.
            float CamShake = Mathf.Abs((m_XY - m_LastXY).y);
            CamShake += Mathf.Abs((m_XY - m_LastXY).x);
            CamShake -= 0.2f;
            CamShake = Mathf.Clamp(CamShake, 0, 2);
            if (CamShake > 0.01f)
            {
                BaseMap.GetCameraCmp().SetShakeIntensity(CamShake * 2.5f, m_InternalXY);
            }
        }

        if (m_GrindFXSide != eFXSide.none)
        {
            float DistToPlayerSqr = Helpers.Vector2DistanceSqr(BaseMap.GetCurrentPlayer().GetPosition(), m_XY);
            // Left and right edges grind on vertical movement, top and bottom on horizontal
            // movement; both use a 0.4 dead zone, a factor of 17 times the edge multiplier, and
            // stop beyond 725 units.
            switch (m_GrindFXSide)
            {
                case eFXSide.left:
                case eFXSide.right:
                    float YVelDiff = Mathf.Abs((m_XY - m_LastXY).y);
                    YVelDiff -= 0.4f;
                    YVelDiff = Mathf.Clamp(YVelDiff, 0.0f, 2.0f);
                    if (DistToPlayerSqr > (725*725))
                    {
                        YVelDiff = 0;
                    }
                    m_GrindFXSideObjectCmp.emissionRate = YVelDiff * 17.0f * m_GrindFXSideEmissionMultiplier;
                    break;
                case eFXSide.top:
                case eFXSide.bottom:
                    float XVelDiff = Mathf.Abs((m_XY - m_LastXY).x);
                    XVelDiff -= 0.4f;
                    XVelDiff = Mathf.Clamp(XVelDiff, 0.0f, 2.0f);
                    if (DistToPlayerSqr > (725 * 725))
                    {
                        XVelDiff = 0;
                    }
                    m_GrindFXSideObjectCmp.emissionRate = XVelDiff * 17.0f * m_GrindFXSideEmissionMultiplier;
                    break;
            }
        }

        // Must stay last so every effect above sees this frame's movement before the reference
        // moves on.
        m_LastXY = m_XY;
    }

    /// <summary>
    /// Plays the start-impact emitter when the player is within 825 units and, if configured, adds
    /// a fixed shake of 11 at the platform centre.
    /// </summary>
    private void TriggerStartImpactFX(Map BaseMap)
    {
        if (m_ImpactFXStartSide != eFXSide.none)
        {
            float DistToPlayerSqr = Helpers.Vector2DistanceSqr(BaseMap.GetCurrentPlayer().GetPosition(), m_XY);
            if (DistToPlayerSqr < (825 * 825))
            {
                m_ImpactFXObjectStartCmp.Play();
            }
        }

        if (m_ShakeCameraStart)
        {
            Vector2 imactFXPos = new Vector2(m_InternalXY.x + m_PlatformSize.x / 2, m_InternalXY.y + m_PlatformSize.y / 2);
            BaseMap.GetCameraCmp().AddShakeIntensity(11, imactFXPos);
        }
    }

    /// <summary>
    /// Same as the start version for the end emitter, but also plays a crash sound at the volume
    /// the camera returns; the falling modes pass false because they have already played that sound
    /// on landing.
    /// </summary>
    private void TriggerEndImpactFX(Map BaseMap, bool bPlayImpactFX = true)
    {
        if (m_ImpactFXEndSide != eFXSide.none)
        {
            float DistToPlayerSqr = Helpers.Vector2DistanceSqr(BaseMap.GetCurrentPlayer().GetPosition(), m_XY);
            if (DistToPlayerSqr < (825 * 825))
            {
                m_ImpactFXObjectEndCmp.Play();
            }
        }

        if (m_ShakeCameraEnd)
        {
            Vector2 imactFXPos = new Vector2(m_InternalXY.x + m_PlatformSize.x / 2, m_InternalXY.y + m_PlatformSize.y / 2);
            float VolReturned = BaseMap.GetCameraCmp().AddShakeIntensity(11, imactFXPos);
            if (VolReturned > 0.0f && bPlayImpactFX)
            {
                SoundFXManager.instance.PlaySound("ImpactCrash", VolReturned);
            }
        }
    }

    /// <summary>
    /// Advances the current mode by one frame, then publishes the position, adds bobbing, records
    /// movement and refreshes effects and render position. The copies taken first are the pre-move
    /// position for the movement delta and the smoothing base for the timed modes.
    /// </summary>
    public void Update(Map BaseMap, bool bMapActive)
    {
        Vector2 PreMovePos = new Vector2(m_XY.x, m_XY.y);
        Vector2 PreMoveOffset = new Vector2(m_InternalXY.x, m_InternalXY.y);
        switch (m_Mode)
        {
            case eMode.crumbling:
                {
                    // Crumbling counts time only while it is active and the map is running.
                    if (m_bActive && bMapActive)
                    {
                        m_Timer += (1.0f / 60.0f);
                        float CurTimer = m_Timer;

                        if (CurTimer < m_StartPause)
                        {
                            m_InternalXY = GetOffset(0);

                            //shake for last third of start pause
                            if (CurTimer > (m_StartPause - 0.3f))
                            {
                                // The shake ramps from 0 to 1 over the final 0.3 of the start
                                // pause: with a start pause of 1 and the timer at 0.85 it is 0.5,
                                // for a downward jitter of up to 9 units.
                                float ShakeLerp = CurTimer - (m_StartPause - 0.3f);
                                ShakeLerp /= 0.3f;
                                m_InternalXY.y += Mathf.PerlinNoise(CurTimer * 15.0f, 0) * ShakeLerp * 18.0f;
                            }
                        }
                        else if (m_bFalling)
                        {
                            // Accelerates downward and probes 20 units in from the left, one unit
                            // above the solid bottom.
                            m_InternalXY.y += m_YAccel;
                            m_YAccel += 0.3f;

                            DynamicComponent OtherPlatform = null;
                            uint Collide = BaseMap.GetPoint(m_InternalXY.x + 20, m_InternalXY.y - m_PlatformCollisionOffsetBottom + m_PlatformSize.y - 1, ref OtherPlatform, eCollisionLayer.Foreground, this);
                            if ((Collide & 2) != 0)
                            {
                                m_bFalling = false;
                                // On contact (bit 2 of the result) y is truncated to a multiple of
                                // 40, so 173.6 becomes 160, then shake and crash sound are
                                // triggered.
                                m_InternalXY.y = (((int)m_InternalXY.y) / 40) * 40;
                                float VolReturned = BaseMap.GetCameraCmp().AddShakeIntensity(11, m_InternalXY);
                                if (VolReturned > 0.0f)
                                {
                                    SoundFXManager.instance.PlaySound("ImpactCrash", VolReturned);
                                }
                            }
                        }
                    }
                    break;
                }

            case eMode.normalTiltable:
            case eMode.mountedTiltable:
                {
                    // The sentinel 10000 keeps the end-impact test below false on frames when the
                    // timer did not advance.
                    float PreTimer = 10000.0f;
                    if (m_bActive && bMapActive)
                    {
                        PreTimer = m_Timer;
                        m_Timer += (1.0f / 60.0f);
                    }

                    float CurTimer = m_Timer;

                    // The timeline is a start pause at T 0, a forward leg, an end pause at T 1, a
                    // back leg, then a restart; CurTimer is reduced by each finished stage so it
                    // always measures time within the current one.
                    if (CurTimer < m_StartPause)
                    {
                        m_InternalXY = GetOffset(0);
                    }
                    else
                    {
                        CurTimer -= m_StartPause;
                        if (CurTimer <= m_Duration)
                        {
                            float TValue = CurTimer / m_Duration;
                            TValue = EaseT(TValue, 0.4f, m_Duration);
                            m_InternalXY = GetOffset(TValue);
                        }
                        else
                        {
                            // PreTimer is the raw timer from before this step, start pause
                            // included, compared with m_Duration alone; with a zero start pause
                            // the end impact fires once, on the first frame past the forward leg.
                            if (PreTimer <= m_Duration)
                            {
                                TriggerEndImpactFX(BaseMap);
                            }

                            CurTimer -= m_Duration;
                            // In loop mode the timer returns to 0 and the position is taken from
                            // the small overshoot past the leg, for example GetOffset(1/60); the
                            // end-pause test below can still replace it with GetOffset(1).
                            if (m_LoopMode == eLoopMode.loop)
                            {
                                m_Timer = 0;
                                m_InternalXY = GetOffset(CurTimer);
                            }

                            if (CurTimer < m_EndPause)
                            {
                                m_InternalXY = GetOffset(1);
                            }
                            else
                            {
                                CurTimer -= m_EndPause;
                                if (CurTimer <= m_DurationBack)
                                {
                                    float TValue = CurTimer / m_DurationBack;
                                    TValue = EaseT(TValue, 0.4f, m_DurationBack);
                                    TValue = 1.0f - TValue;
                                    m_InternalXY = GetOffset(TValue);
                                }
                                else
                                {
                                    // The cycle is complete: back to the start with a start
                                    // impact. normalTiltable keeps running, while mountedTiltable
                                    // stops until another hit activates it.
                                    m_Timer = 0;
                                    m_InternalXY = GetOffset(0);
                                    TriggerStartImpactFX(BaseMap);

                                    if (m_Mode == eMode.normalTiltable)
                                    {
                                        m_bActive = true;
                                    }
                                    else if (m_Mode == eMode.mountedTiltable)
                                    {
                                        m_bActive = false;
                                    }
                                    else if (m_Mode == eMode.crumbling)
                                    {
                                        m_bActive = false;
                                    }
                                }
                            }
                        }
                    }

                    // Smoothing is measured from last frame's unrotated position; a jump of 80
                    // units or more is applied in full.
                    Vector2 Velocity = m_InternalXY - m_PreRotCorrectionInternalXY;
                    if (Velocity.magnitude < 80)
                    {
                        m_InternalXY = (Velocity * m_SmoothLevel) + m_PreRotCorrectionInternalXY;
                    }

                    //rotation
                    //calc pivot point
                    Player Play = BaseMap.GetCurrentPlayer();
                    // While the player stands on the piece, the tilt target is the player's x + 20
                    // relative to the centre, divided by half the width and clamped: on a 160-wide
                    // platform, 40 units right of centre gives 0.5.
                    if (Play.GetCurrentPlatform() == this)
                    {
                        Vector2 PlayPos = Play.GetPosition();
                        float XDiff = (PlayPos.x + 20.0f) - (m_InternalXY.x + m_PlatformSize.x / 2);
                        XDiff /= (m_PlatformSize.x / 2.0f);
                        XDiff = Mathf.Clamp(XDiff, -1.0f, 1.0f);
                        m_CurSteerableT.SetTarget(XDiff);
                    }
                    else
                    {
                        // With no rider the target decays 15% toward 0 each frame, so the piece
                        // levels out.
                        float VirtualXDiff = Mathf.Lerp(m_CurSteerableT.GetTarget(), 0.0f, 0.15f);
                        m_CurSteerableT.SetTarget(VirtualXDiff);
                    }

                    m_CurSteerableT.Update();
                    m_CurrentRotation = m_CurSteerableT.GetCurrent() * m_SteerableRotation;

                    float DiffX = m_PlatformSize.x / 2;
                    float DiffY = m_PlatformSize.y / 2;
                    float TheAngle = 0;
                    
                    TheAngle = m_CurrentRotation * Mathf.Deg2Rad;
                    float CutA = Mathf.Cos(TheAngle);
                    float CutB = Mathf.Sin(TheAngle);
                    // Rotates the vector from the pivot to the centre. Subtracting the rotated
                    // vector and adding the unrotated one below moves the pivot so the centre
                    // stays in place while the mesh turns about its origin.
                    float AMX = DiffX * CutA - DiffY * CutB;
                    float AMY = DiffX * CutB + DiffY * CutA;

                    float UpdateTheAngle = TheAngle * Mathf.Rad2Deg;
                    // The z angle is negated because render space flips y.
                    m_GameObject.transform.eulerAngles = new Vector3(0, 0, -UpdateTheAngle);
                    m_AngleChangeLastUpdate = UpdateTheAngle - m_AngleLastUpdate;
                    m_AngleLastUpdate = UpdateTheAngle;

                    // The bounding square is rebuilt around the unrotated centre, including the
                    // bobbing that will be added to m_XY below.
                    float Radius = m_PlatformSize.magnitude;
                    float CenterW = m_InternalXY.x;
                    float CenterH = m_InternalXY.y;
                    if (m_bIsBobbing)
                    {
                        float BobbingSin = Mathf.Sin(m_BobbingTimer * Mathf.Deg2Rad) * 6.0f;
                        CenterH += BobbingSin;
                    }
                    
                    CenterW += m_PlatformSize.x / 2;
                    CenterH += m_PlatformSize.y / 2;
                    CenterW -= Radius / 2;
                    CenterH -= Radius / 2;
                    m_RotatingBBox.Set(CenterW, CenterH, Radius, Radius);

                    // Saved before the rotation correction so next frame's smoothing starts from
                    // the unrotated position.
                    m_PreRotCorrectionInternalXY.x = m_InternalXY.x;
                    m_PreRotCorrectionInternalXY.y = m_InternalXY.y;
                    m_InternalXY.x -= AMX;
                    m_InternalXY.y -= AMY;
                    m_InternalXY.x += DiffX;
                    m_InternalXY.y += DiffY;

                    break;
                }

            case eMode.flag:
            case eMode.flagVisible:
                {
                    // The timer is the position parameter here and never advances; Create and
                    // OnFlagModified set it to 0 or 1.
                    m_InternalXY = GetOffset(m_Timer);
                    break;
                }

            case eMode.normal:
            case eMode.mounted:
                {
                    float PreTimer = 10000.0f;
                    if (m_bActive && bMapActive)
                    {
                        PreTimer = m_Timer;
                        m_Timer += (1.0f / 60.0f);
                    }

                    float CurTimer = m_Timer;

                    // Example: start pause 0.5 and duration 2 with the timer at 1.5 leave 1.0 in
                    // the forward leg, so T = 0.5 before easing.
                    if (CurTimer < m_StartPause)
                    {
                        m_InternalXY = GetOffset(0);
                    }
                    else
                    {
                        CurTimer -= m_StartPause;
                        if (CurTimer <= m_Duration)
                        {
                            float TValue = CurTimer / m_Duration;
                            TValue = EaseT(TValue, 0.4f, m_Duration);
                            m_InternalXY = GetOffset(TValue);
                        }
                        else
                        {
                            if (PreTimer <= m_Duration)
                            {
                                // Raw PreTimer, start pause included, is compared with m_Duration
                                // alone; with no start pause the end impact fires once, on the
                                // first frame past the forward leg.
                                TriggerEndImpactFX(BaseMap);
                            }

                            CurTimer -= m_Duration;
                            if (m_LoopMode == eLoopMode.loop)
                            {
                                m_Timer = 0;
                                m_InternalXY = GetOffset(CurTimer);
                            }

                            if (CurTimer < m_EndPause)
                            {
                                m_InternalXY = GetOffset(1);
                            }
                            else
                            {
                                CurTimer -= m_EndPause;
                                if (CurTimer <= m_DurationBack)
                                {
                                    float TValue = CurTimer / m_DurationBack;
                                    TValue = EaseT(TValue, 0.4f, m_DurationBack);
                                    // The back leg eases the same way, then inverts so T runs from
                                    // 1 back to 0.
                                    TValue = 1.0f - TValue;
                                    m_InternalXY = GetOffset(TValue);
                                }
                                else
                                {
                                    m_Timer = 0;
                                    m_InternalXY = GetOffset(0);
                                    TriggerStartImpactFX(BaseMap);
                                    // normal keeps cycling; mounted stops at the start until
                                    // OnHitByObject activates it again.
                                    if (m_Mode == eMode.normal)
                                    {
                                        m_bActive = true;
                                    }
                                    else if (m_Mode == eMode.mounted)
                                    {
                                        m_bActive = false;
                                    }
                                    else if (m_Mode == eMode.crumbling)
                                    {
                                        m_bActive = false;
                                    }
                                }
                            }
                        }
                    }

                    // Moves only m_SmoothLevel of the way toward this frame's target; a jump of 80
                    // units or more is applied in full.
                    Vector2 Velocity = m_InternalXY - PreMoveOffset;
                    if (Velocity.magnitude < 80)
                    {
                        m_InternalXY = (Velocity * m_SmoothLevel) + PreMoveOffset;
                    }
                    break;
                }

            case eMode.decoration:
                {
                    // Spins at m_RotationSpeed degrees per 60 Update calls about its centre, using
                    // the same pivot correction as the rotating mode.
                    m_CurrentRotation += (m_RotationSpeed / 60.0f);
                    m_InternalXY.x = m_StartX;
                    m_InternalXY.y = m_StartY;

                    float DiffX = m_PlatformSize.x / 2;
                    float DiffY = m_PlatformSize.y / 2;
                    float TheAngle = m_CurrentRotation * Mathf.Deg2Rad;
                    float CutA = Mathf.Cos(TheAngle);
                    float CutB = Mathf.Sin(TheAngle);
                    float AMX = DiffX * CutA - DiffY * CutB;
                    float AMY = DiffX * CutB + DiffY * CutA;

                    m_GameObject.transform.eulerAngles = new Vector3(0, 0, -m_CurrentRotation);
                    m_InternalXY.x -= AMX;
                    m_InternalXY.y -= AMY;

                    m_InternalXY.x += DiffX;
                    m_InternalXY.y += DiffY;

                    if (m_AnimationX)
                    {
                        // Scrolls by speed / 30 per Update and wraps at the platform size: a speed
                        // of 80 adds about 2.67 units a frame and wraps every 120 units on a
                        // 120-wide piece.
                        m_CurAnimationX += m_AnimationXSpeed * (1.0f / 30.0f);
                        m_CurAnimationX %= (DiffX * 2);
                        m_InternalXY.x += m_CurAnimationX;
                    }
                    if (m_AnimationY)
                    {
                        m_CurAnimationY += m_AnimationYSpeed * (1.0f / 30.0f);
                        m_CurAnimationY %= (DiffY * 2);
                        m_InternalXY.y += m_CurAnimationY;
                    }
                    break;
                }

            case eMode.steerable:
                {
                    //get platform lerp amount
                    Player Play = BaseMap.GetCurrentPlayer();
                    // While ridden, the player's offset from centre feeds both the spring (tilt)
                    // and an 80/20 smoothed travel value; without a rider only the tilt target
                    // decays.
                    if (Play.GetCurrentPlatform() == this)
                    {
                        Vector2 PlayPos = Play.GetPosition();
                        float XDiff = (PlayPos.x + 20.0f) - (m_InternalXY.x + m_PlatformSize.x / 2);
                        XDiff /= (m_PlatformSize.x / 2.0f);
                        XDiff = Mathf.Clamp(XDiff, -1.0f, 1.0f);
                        m_CurSteerableMovementT = m_CurSteerableMovementT * 0.8f + (XDiff * 0.2f);
                        m_CurSteerableT.SetTarget(XDiff);
                    }
                    else
                    {
                        float VirtualXDiff = Mathf.Lerp(m_CurSteerableT.GetTarget(), 0.0f, 0.15f);
                        m_CurSteerableT.SetTarget(VirtualXDiff);
                    }
                    m_CurSteerableT.Update();

                    // Travel is scaled by a third of the x offset, at least 0.1: an offset of 300
                    // and a smoothed value of 0.5 move T by 0.005 per frame, and T is held to
                    // 0..1.
                    m_Timer += (m_CurSteerableMovementT / (Mathf.Clamp(m_OffsetX, 0.1f, 999999.0f)/3.0f));
                    m_Timer = Mathf.Clamp(m_Timer, 0.0f, 1.0f);
                    // The travel value decays 2% per frame, so the piece drifts to a stop after
                    // the rider leaves.
                    m_CurSteerableMovementT *= 0.98f;

                    m_CurrentRotation = m_CurSteerableT.GetCurrent() * m_SteerableRotation;

                    //update the position of the platform based on the current timer
                    m_InternalXY = GetOffset(m_Timer);

                    //apply rotation
                    float DiffX = m_PlatformSize.x / 2;
                    float DiffY = m_PlatformSize.y / 2;
                    float TheAngle = 0;

                    TheAngle = m_CurrentRotation * Mathf.Deg2Rad;
                    float CutA = Mathf.Cos(TheAngle);
                    float CutB = Mathf.Sin(TheAngle);
                    float AMX = DiffX * CutA - DiffY * CutB;
                    float AMY = DiffX * CutB + DiffY * CutA;

                    float UpdateTheAngle = TheAngle * Mathf.Rad2Deg;
                    m_GameObject.transform.eulerAngles = new Vector3(0, 0, -UpdateTheAngle);
                    m_AngleChangeLastUpdate = UpdateTheAngle - m_AngleLastUpdate;
                    m_AngleLastUpdate = UpdateTheAngle;

                    //setup the bounding box
                    float Radius = m_PlatformSize.magnitude;
                    float CenterW = m_InternalXY.x;
                    float CenterH = m_InternalXY.y;
                    
                    if (m_bIsBobbing)
                    {
                        float BobbingSin = Mathf.Sin(m_BobbingTimer * Mathf.Deg2Rad) * 6.0f;
                        CenterH += BobbingSin;
                    }
                    CenterW += m_PlatformSize.x / 2;
                    CenterH += m_PlatformSize.y / 2;
                    CenterW -= Radius / 2;
                    CenterH -= Radius / 2;
                    m_RotatingBBox.Set(CenterW, CenterH, Radius, Radius);

                    m_InternalXY.x -= AMX;
                    m_InternalXY.y -= AMY;
                    m_InternalXY.x += DiffX;
                    m_InternalXY.y += DiffY;

                    break;
                }

            case eMode.rotating:
                {
                    // Position is reset to the start each frame, and only the pivot correction
                    // moves it, so the piece turns about a fixed centre.
                    m_CurrentRotation += (m_RotationSpeed / 60.0f);
                    m_InternalXY.x = m_StartX;
                    m_InternalXY.y = m_StartY;

                    float DiffX = m_PlatformSize.x / 2;
                    float DiffY = m_PlatformSize.y / 2;
                    float TheAngle = 0;
                    switch (m_RotatingMode)
                    {
                        case eRotatingMode.circle:
                            TheAngle = m_CurrentRotation * Mathf.Deg2Rad;
                            break;
                        case eRotatingMode.pendulum:
                            // Pendulum angle in radians is the sine of the running rotation times
                            // the stored amplitude.
                            TheAngle = Mathf.Sin(m_CurrentRotation * Mathf.Deg2Rad) * m_PendulumAngle;
                            break;
                    }
                    float CutA = Mathf.Cos(TheAngle);
                    float CutB = Mathf.Sin(TheAngle);
                    float AMX = DiffX * CutA - DiffY * CutB;
                    float AMY = DiffX * CutB + DiffY * CutA;

                    float UpdateTheAngle = TheAngle * Mathf.Rad2Deg;
                    m_GameObject.transform.eulerAngles = new Vector3(0, 0, -UpdateTheAngle);
                    m_AngleChangeLastUpdate = UpdateTheAngle - m_AngleLastUpdate;
                    m_AngleLastUpdate = UpdateTheAngle;

                    m_InternalXY.x -= AMX;
                    m_InternalXY.y -= AMY;

                    m_InternalXY.x += DiffX;
                    m_InternalXY.y += DiffY;
                    break;
                }

            case eMode.pushable:
                {
                    // Pushable blocks start from the published position and do nothing while both
                    // speeds are below 0.05.
                    m_InternalXY = m_XY;
                    if (Mathf.Abs(m_PushingAccel) > 0.05f || Mathf.Abs(m_PushingAccelY) > 0.05f)
                    {
                        DynamicComponent OtherPlatform = null;
                        // Gathers components in a 256-unit square around the block; each other
                        // pushable block above this one (smaller y) is told to start its gravity
                        // checks.
                        BaseMap.GetNearbyDynamicComponents(m_XY.x - 128, m_XY.y - 128, 256, ref m_NearbyPlatforms);
                        foreach (DynamicComponent CurOtherPlatform in m_NearbyPlatforms)
                        {
                            if ((CurOtherPlatform != this) && (CurOtherPlatform.IsPushable()))
                            {
                                CurOtherPlatform.ActivateMovement(m_XY.y);
                            }
                        }//end foreach m_NearbyPlatforms

                        bool YBlocked = false;
                        float CheckXSide = 0.0f;
                        if (m_PushingAccel > 0.0f)
                        {
                            CheckXSide = m_InternalXY.x + m_PlatformSize.x;
                        }
                        else
                        {
                            CheckXSide = m_InternalXY.x;
                        }
                        // Probes the leading edge, shifted by this frame's step, at about 0.2,
                        // 0.4, 0.6 and 0.8 of the height; any solid hit blocks horizontal
                        // movement.
                        for (float fCheckYOffset = 0.2f; fCheckYOffset < 1.0f; fCheckYOffset += 0.2f)
                        {
                            uint ePoint = BaseMap.GetPoint(m_NearbyPlatforms, CheckXSide + m_PushingAccel, m_InternalXY.y+(m_PlatformSize.y*fCheckYOffset), ref OtherPlatform, eCollisionLayer.Foreground, this, 0);
                            if ((ePoint & 2) != 0)
                            {
                                YBlocked = true;
                            }
                        }

                        int Falling=0;
                        int SubtractY=0;
                        // Probes the bottom at the left, middle and right. Falling counts probes
                        // with nothing below until the first supported one, so 3 means no support
                        // at all.
                        for (float CheckX = 0.0f; CheckX <= 1.01f; CheckX += 0.5f)
                        {
                            uint ePoint = BaseMap.GetPoint(m_NearbyPlatforms, m_InternalXY.x + (m_PlatformSize.x * CheckX), m_InternalXY.y + m_PlatformSize.y, ref OtherPlatform, eCollisionLayer.Foreground, this, 0);
                            if ((ePoint & 2) != 0)
                            {
                                SubtractY = 1;
                                // Searches upward from a supported probe, up to 14 units, for a
                                // free point and lifts the block by the depth found: solid at 1, 2
                                // and 3 units up and free at 4 gives a lift of 3; free at once
                                // gives 0.
                                for (; SubtractY < 15; SubtractY++)
                                {
                                    ePoint = BaseMap.GetPoint(m_NearbyPlatforms, m_InternalXY.x + (m_PlatformSize.x * CheckX), m_InternalXY.y + (m_PlatformSize.y - SubtractY), ref OtherPlatform, eCollisionLayer.Foreground, this, 0);
                                    if ((ePoint & 2) == 0)
                                    {
                                        SubtractY--;
                                        break;
                                    }
                                }
                                break;
                            }
                            Falling++;
                        }
                        m_InternalXY.y -= SubtractY;

                        if (!YBlocked)
                        {
                            // An unblocked block moves by its speed, carries the player 90% of
                            // that step, and loses 14% of its speed each frame.
                            m_InternalXY.x += m_PushingAccel;
                            Player Play = BaseMap.GetCurrentPlayer();
                            Play.AddPosition(new Vector2(m_PushingAccel * 0.9f, 0));
                            m_PushingAccel *= 0.86f;
                        }
                        else
                        {
                            m_PushingAccel = 0;
                        }

                        // Unsupported blocks fall faster each frame (speed * 0.98 + 0.4); landing
                        // after a speed above 5.5 shakes the camera and plays a sound.
                        if (Falling == 3)
                        {
                            m_PushingAccelY *= 0.98f;
                            m_PushingAccelY += 0.4f;
                            m_InternalXY.y += m_PushingAccelY;
                        }
                        else
                        {
                            if (m_PushingAccelY > 5.5f)
                            {
                                float VolReturned = BaseMap.GetCameraCmp().AddShakeIntensity(7, m_InternalXY);
                                if (VolReturned > 0.0f)
                                {
                                    SoundFXManager.instance.PlaySound("BlockFall", VolReturned);
                                }
                            }
                            m_PushingAccelY = 0;
                        }

                        if (m_PushingAccel > 4.0f)
                        {
                            m_PushingAccel = 4.0f;
                        }
                        if (m_PushingAccel < -4.0f)
                        {
                            m_PushingAccel = -4.0f;
                        }
                    }
                    break;
                }

            case eMode.switchButton:
            case eMode.switchButtonGravity:
            case eMode.switchButtonSequence:
	        case eMode.switchButtonFlag:
	            {
	                // The press animation runs over m_Duration, which a hit sets to 0.15; the
	                // timer only advances while pressed.
	                if (m_bActive && bMapActive)
	                {
	                    m_Timer += (1.0f / 60.0f);
	                }

	                if (m_Timer <= m_Duration)
	                {
	                    float TValue = m_Timer / m_Duration;
	                    TValue = EaseT(TValue, 0.4f, m_Duration);
	                    m_InternalXY = GetOffset(TValue);
	                }
	                else
	                {
	                    // Parking the timer at 9999 makes the completion work below run only once
	                    // per press.
	                    if (m_Timer < 9998)
	                    {
	                        m_Timer = 9999;

	                        if (m_SwitchTriggerObjects != null)
	                        {
	                            foreach (DynamicComponent DynComp in m_SwitchTriggerObjects)
	                            {
	                                if (DynComp != null)
	                                    DynComp.SetActive(true);
	                            }
	                        }

	                        switch (m_Mode)
	                        {
	                            case eMode.switchButtonFlag:
	                                BaseMap.OnFlagModified(m_FlagName, 1);
	                                break;
	                            case eMode.switchButtonGravity:
	                                Player Play = BaseMap.GetCurrentPlayer();
	                                // Flips the player's gravity and shows a ripple at the switch
	                                // centre, with y negated for render space.
	                                Play.SetGravityPositive(!Play.GetGravityPositive(), true);

	                                if (CameraGUI.instance != null)
	                                {
	                                    float BoxCenterW = m_StartX;
	                                    float BoxCenterH = m_StartY;
	                                    BoxCenterW += m_PlatformSize.x / 2;
	                                    BoxCenterH += m_PlatformSize.y / 2;

	                                    CameraGUI.instance.SetRippleFX(true, BoxCenterW, -BoxCenterH, BaseMap.GetCamera());
	                                }
	                                
	                                SoundFXManager.instance.PlaySound("SwitchGravity");


	                                break;
	                            case eMode.switchButtonSequence:
	                                Trigger SequenceParent = BaseMap.GetTrigger(m_SequenceParent);
	                                if (SequenceParent != null)
	                                {
	                                    (SequenceParent as Sequence).AddValue(m_SequenceValue);
	                                }
	                                else
	                                {
	                                    Debug.LogError("Couldn't find sequence parent object for switch button: " + m_SequenceParent);
	                                    Helpers.LogError("Couldn't find sequence parent object for switch button: " + m_SequenceParent);
	                                }
	                                SoundFXManager.instance.PlaySound("SwitchNormal");

	                                // Sequence buttons park at 10000.9 so they can release after
	                                // about 6 frames, versus about 120 for gravity switches parked
	                                // at 9999.
	                                if (m_Timer < 10000.9f)
	                                {
	                                    m_Timer = 10000.9f;
	                                }
	                                break;
	                            default:
	                                SoundFXManager.instance.PlaySound("SwitchNormal");
	                                break;
	                        }


	                    }
	                    else if (m_Timer > 10001.0f )
	                    {
	                        // Gravity switches pop back up on their own after the wait, ready to
	                        // flip gravity again.
	                        if (m_Mode == eMode.switchButtonGravity)
	                        {
	                            m_bActive = false;

	                            float TValue = 0;
	                            m_InternalXY = GetOffset(TValue);
	                            m_Timer = 0;
	                        }

	                        // Sequence switches pop back up only on a frame with no hit since the
	                        // last Update, so they stay down while something rests on them.
	                        if (m_Mode == eMode.switchButtonSequence && !m_bIsBeingTouched)
	                        {
	                            m_bActive = false;

	                            float TValue = 0;
	                            m_InternalXY = GetOffset(TValue);
	                            m_Timer = 0;
	                        }
	                    }
	                }

	                // Smoothed like the timed movers; a jump of 80 units or more is applied in
	                // full.
	                Vector2 Velocity = m_InternalXY - PreMoveOffset;
	                if (Velocity.magnitude < 80)
	                {
	                    m_InternalXY = (Velocity * m_SmoothLevel) + PreMoveOffset;
	                }
	                break;
	            }

	        case eMode.falling:
	            {
	                if (m_bActive)
	                {
	                    if (m_bFalling)
	                    {
	                        // Accelerates downward and probes 20 units in from the left, one unit
	                        // above the solid bottom found in PostCreate.
	                        m_InternalXY.y += m_YAccel;
	                        m_YAccel += 0.3f;

	                        DynamicComponent OtherPlatform = null;
	                        uint Collide = BaseMap.GetPoint(m_InternalXY.x + 20, m_InternalXY.y - m_PlatformCollisionOffsetBottom + m_PlatformSize.y - 1, ref OtherPlatform, eCollisionLayer.Foreground, this);
	                        if ((Collide & 2) != 0)
	                        {
	                            m_bFalling = false;
	                            // Truncates y to a multiple of 40 on landing, then shakes and
	                            // plays the crash sound itself, so the end-impact call below is
	                            // told not to play it again.
	                            m_InternalXY.y = (((int)m_InternalXY.y) / 40) * 40;
	                            float VolReturned = BaseMap.GetCameraCmp().AddShakeIntensity(11, m_InternalXY);
	                            if (VolReturned > 0.0f)
	                            {
	                                SoundFXManager.instance.PlaySound("ImpactCrash", VolReturned);
	                            }

	                            TriggerEndImpactFX(BaseMap, false);
	                        }
	                    }
	                }
	                else
	                {
	                    Player Play = BaseMap.GetCurrentPlayer();
	                    Vector2 PlayPos = Play.GetPosition();
	                    // An idle falling piece waits for the player to be below its bottom by
	                    // more than 2 units.
	                    if (PlayPos.y > m_InternalXY.y + m_PlatformSize.y + 2)
	                    {
	                        // InRange is given the low bound, the tested value and the high bound;
	                        // either the player's x + 24 or x + 6 inside the platform's span,
	                        // together with a y within the fall distance, triggers the drop.
	                        if (Helpers.InRange(m_InternalXY.x, PlayPos.x + 24, m_InternalXY.x + m_PlatformSize.x) &&
		                        Helpers.InRange(m_InternalXY.y + m_PlatformSize.y, PlayPos.y, m_InternalXY.y + m_PlatformSize.y + m_PlatformFallDistance))
	                        {
	                            m_bActive = true;
	                            m_YAccel = 0;
	                            m_bFalling = true;
	                        }
	                        else if (Helpers.InRange(m_InternalXY.x, PlayPos.x + 6, m_InternalXY.x + m_PlatformSize.x) &&
		                            Helpers.InRange(m_InternalXY.y + m_PlatformSize.y, PlayPos.y, m_InternalXY.y + m_PlatformSize.y + m_PlatformFallDistance))
	                        {
	                            m_bActive = true;
	                            m_YAccel = 0;
	                            m_bFalling = true;
	                        }
	                    }
	                }
	                break;
	            }
	        case eMode.fallretract:
	            {
	                if (bMapActive)
	                {
	                    // Holds at the start for the start pause, then falls.
	                    if (m_Timer < m_StartPause)
	                    {
	                        m_InternalXY = GetOffset(0);
	                        m_YAccel = 0;
	                        m_Timer += (1.0f / 60.0f);
	                    }
	                    else if (!m_bActive)
	                    {
	                        m_InternalXY.y += m_YAccel;
	                        m_YAccel += 0.3f;

	                        DynamicComponent OtherPlatform = null;

	                        float CheckX = m_InternalXY.x + 20;
	                        float CheckY = m_InternalXY.y + m_PlatformSize.y - 1;
	                        // Inside the map bounds a solid probe lands the piece; outside them
	                        // the step is undone and the speed zeroed, so the piece waits there.
	                        if (BaseMap.PointWithinBounds(CheckX, CheckY))
	                        {
	                            uint Collide = BaseMap.GetPoint(CheckX, CheckY, ref OtherPlatform, eCollisionLayer.Foreground, this);
	                            if ((Collide & 2) != 0)
	                            {
	                                m_bActive = true;
	                                m_InternalXY.y = (((int)m_InternalXY.y) / 40) * 40;
	                                m_FallYPos = m_InternalXY.y;
	                                float VolReturned = BaseMap.GetCameraCmp().AddShakeIntensity(11, m_InternalXY);
	                                if (VolReturned > 0.0f)
	                                {
	                                    SoundFXManager.instance.PlaySound("ImpactCrash", VolReturned);
	                                }
	                                TriggerEndImpactFX(BaseMap, false);

	                                // Setting the timer to the start pause makes the following end
	                                // pause and retract leg count from the moment of landing.
	                                m_Timer = m_StartPause;
	                            }
	                        }
	                        else
	                        {
	                            m_InternalXY.y -= m_YAccel;
	                            m_YAccel = 0;
	                        }
	                    }
	                    else
	                    {
	                        m_Timer += (1.0f / 60.0f);
	                        if (m_Timer < m_StartPause + m_EndPause)
	                        {
	                            // Holds at the landing height for the end pause.
	                            m_InternalXY.y = m_FallYPos;
	                        }
	                        else if (m_Timer < m_StartPause + m_EndPause + m_DurationBack)
	                        {
	                            float TValue = (m_Timer - m_StartPause - m_EndPause) / m_DurationBack;
	                            TValue = EaseT(TValue, 0.4f, m_DurationBack);
	                            TValue = 1.0f - TValue;
	                            // Retracts straight up in y from the landing height to the start,
	                            // at the start x, ignoring any spline.
	                            m_InternalXY = new Vector2(m_StartX, m_StartY + ((m_FallYPos - m_StartY) * TValue));
	                        }
	                        else
	                        {
	                            // Back at the start: the cycle restarts with another start pause
	                            // and fall.
	                            m_Timer = 0;
	                            m_YAccel = 0;
	                            m_InternalXY = GetOffset(0);
	                            m_bActive = false;
	                            TriggerStartImpactFX(BaseMap);
	                        }
	                    }
	                }
	                break;
	            }
	        case eMode.bouncy:
	            {
	                if (m_bActive)
	                {
	                    // Bouncy advances by 1/53 per Update while bouncing.
	                    m_Timer += (1.0f / 53.0f);
	                }

	                float CurTimer = m_Timer;

	                if (CurTimer <= 0)
	                {
	                    m_InternalXY = GetOffset(0);
	                }
	                else if (CurTimer < 1.5f)
	                {
	                    // Damped oscillation at 450 degrees per timer unit; the amplitude holds at
	                    // 21.85 * bounceSize until 0.35 then shrinks linearly to 0 at 1.5.
	                    // Example: at 0.2 the sine is 1, so the piece is 21.85 units lower.
	                    float SinPart = Mathf.Sin(CurTimer * 450f * Mathf.Deg2Rad);
	                    float PartToMultiply = (1.5f - Mathf.Clamp(CurTimer, 0.35f, 1.5f)) * 19.0f * m_BounceSize;
	                    m_InternalXY = new Vector2(m_StartX, m_StartY + (PartToMultiply * SinPart));
	                }
	                else
	                {
	                    // After a bounce it rests; the first frame past 1.5 clears m_bActive, and
	                    // the next frame, seeing it inactive, resets the timer to 0.
	                    m_InternalXY = GetOffset(0);
	                    if (!m_bActive)
	                    {
	                        m_Timer = 0;
	                    }
	                    m_bActive = false;
	                }
	                break;
	            }
        }

        // Publish the mode's position; bobbing is added to the published copy only, so the modes
        // never see it.
        m_XY = m_InternalXY;

        if (m_bIsBobbing)
        {
            //update bobbing
            if (bMapActive)
            {
                // Each active frame advances the phase by 2.5833335 degrees times (1 + boost), and
                // the boost from a hard landing decays by 2%.
                m_BobbingTimer += 2.5833335f * (m_BobbingSpeed + 1.0f);
                m_BobbingSpeed *= 0.98f;
            }
            float BobbingSin = Mathf.Sin(m_BobbingTimer * Mathf.Deg2Rad) * 6.0f;
            m_XY.y += BobbingSin;
        }
        // Includes bobbing, so riders follow the visible movement.
        m_MovementLastUpdate = m_XY - PreMovePos;
        UpdateRenderFX(BaseMap);
        UpdateRenderPosition();

        // Cleared after the mode logic, so a switch sees only hits that arrived since the previous
        // Update.
        m_bIsBeingTouched = false;
    }

    /// <summary>
    /// Position for progress TValue: on the spline when one is set, otherwise on the straight line.
    /// Example: start (100, 200) with offset (80, 0) at T 0.5 gives (140, 200).
    /// </summary>
    private Vector2 GetOffset(float TValue)
    {
        if (m_SplineObject != null)
        {
            return m_SplineObject.GetSplinePos(TValue);
        }
        else
        {
            return new Vector2(
                m_StartX + (m_OffsetX * TValue),
                m_StartY + (m_OffsetY * TValue));
        }
    }

    /// <summary>
    /// Reports how far the piece moved last frame to something at (X, Y), and through the ref flags
    /// whether it is bouncy and whether a bounce is allowed now, between timer 0.15 and 0.64 of an
    /// active bounce.
    /// </summary>
    public Vector2 GetMovementLastUpdate(float X, float Y, ref bool bValidBounceFromPlatform, ref bool bOnBouncyPlatform)
    {
        bValidBounceFromPlatform = false;
        bOnBouncyPlatform = false;
        switch (m_Mode)
        {
            case eMode.bouncy:
                {
                    bOnBouncyPlatform = true;
                    if (m_bActive && m_Timer > 0.15f && m_Timer < 0.64f)
                    {
                        bValidBounceFromPlatform = true;
                    }
                    break;
                }
            case eMode.steerable:
                {
                    break;
                }
            // Adds the tangential movement of (X, Y) turned about the pivot by twice last frame's
            // angle change. The addition is written back into the stored value, so later calls,
            // including the parameterless overload, see it.
            case eMode.rotating:
                {
                    X -= m_RotatingBBox.GetCentreX();
                    Y -= m_RotatingBBox.GetCentreY();
                    float TheAngle = m_AngleChangeLastUpdate * Mathf.Deg2Rad * 2.0f;
                    float CutA = Mathf.Cos(TheAngle);
                    float CutB = Mathf.Sin(TheAngle);
                    float AMX = X * CutA - Y * CutB;
                    float AMY = X * CutB + Y * CutA;
                    m_MovementLastUpdate.x += (AMX-X);
                    m_MovementLastUpdate.y += (AMY-Y);
                        
                    break;
                }
        }
        return m_MovementLastUpdate;
    }

    public Vector2 GetMovementLastUpdate()
    {
        return m_MovementLastUpdate;
    }

    /// <summary>
    /// Broad-phase overlap test: rotating and tilting modes use the square that covers every angle;
    /// other modes move the box into local space and ask the component.
    /// </summary>
    public bool IsBoxWithinBounds(float X, float Y, float Size)
    {
        switch (m_Mode)
        {
            case eMode.rotating:
            case eMode.normalTiltable:
            case eMode.mountedTiltable:
            case eMode.steerable:
                {
                    return m_RotatingBBox.IsIntersecting(X, Y, Size);
                }
            default:
                {
                    X -= m_XY.x;
                    Y -= m_XY.y;
                    return m_LevelComponent.IsBoxWithinBounds(X, Y, Size);
                }

        }
    }

    /// <summary>
    /// Collision probe at a map-space point; out-of-bounds points and any decoration return 1, and
    /// other values come from the component's own point test.
    /// </summary>
    public uint GetPoint(float X, float Y, eCollisionLayer LayerIdx)
    {
        if (!IsCollidable())
        {
            return 1;
        }
        switch (m_Mode)
        {
		    case eMode.rotating:
            case eMode.normalTiltable:
            case eMode.mountedTiltable:
            case eMode.steerable:
                {
                    // Moves the point to the pivot, rotates it by the negated angle to undo the
                    // piece's rotation, then shifts by half the size to local top-left
                    // coordinates.
                    X -= m_RotatingBBox.GetCentreX();
                    Y -= m_RotatingBBox.GetCentreY();
                    float TheAngle = 0;
                    switch (m_RotatingMode)
                    {
                        case eRotatingMode.circle:
                            TheAngle = -m_CurrentRotation * Mathf.Deg2Rad;
                            break;
                        case eRotatingMode.pendulum:
                            TheAngle = -Mathf.Sin(m_CurrentRotation * Mathf.Deg2Rad) * m_PendulumAngle;
                            break;
                    }
                    float CutA = Mathf.Cos(TheAngle);
                    float CutB = Mathf.Sin(TheAngle);
                    float AMX = X * CutA - Y * CutB;
                    float AMY = X * CutB + Y * CutA;

                    AMX += m_PlatformSize.x/2;
                    AMY += m_PlatformSize.y/2;
                    
                    if(!m_LevelComponent.PointWithinBounds(AMX, AMY))
                    {
                        return 1;
                    }

                    return m_LevelComponent.GetPoint(AMX, AMY, LayerIdx);
                }
            default:
                {
                    X -= m_XY.x;
                    Y -= m_XY.y;
                    if(!m_LevelComponent.PointWithinBounds(X, Y))
                    {
                        return 1;
                    }

                    return m_LevelComponent.GetPoint(X, Y, LayerIdx);
                }
        }
    }

    /// <summary>
    /// Tile lookup by translation only, even for rotated pieces; points outside the component
    /// return 0.
    /// </summary>
    public short GetTile(float X, float Y, eCollisionLayer LayerIdx)
    {
        X -= m_XY.x;
        Y -= m_XY.y;
        if(!m_LevelComponent.PointWithinBounds(X, Y))
        {
            return 0;
        }
        return m_LevelComponent.GetTile(X, Y, LayerIdx);
    }

    /// <summary>
    /// Used by switch buttons to hold their targets inactive and release them; the meaning of
    /// active depends on the target's mode.
    /// </summary>
    public void SetActive(bool bActive)
    {
        m_bActive = bActive;
    }

    /// <summary>
    /// Only side hits lower than 25 units below the top count (y grows downward), so grazing the
    /// top edge does nothing.
    /// </summary>
    public void OnHitByObjectSide(float YPos, int SideDir, bool bOnGround)
    {
        if (YPos > m_XY.y + 25)
        {
            switch (m_Mode)
            {
                case eMode.pushable:
                    {
                        // Each hit while the pusher is on the ground adds 0.435 to the block's
                        // speed, leftward for SideDir -1 and rightward otherwise.
                        if (bOnGround)
                        {
                            if (SideDir == -1)
                            {
                                m_PushingAccel -= 0.435f;
                            }
                            else
                            {
                                m_PushingAccel += 0.435f;
                            }
                        }
                        break;
                    }
                // Only plain switchButton takes side presses; a left button needs SideDir -1 and a
                // right one SideDir 1. A press makes the switch travel 20 units in the hit
                // direction over 0.15.
                case eMode.switchButton:
                    {
                        if (!m_bActive)
                        {
                            if (m_PushDirection == ePushDirection.up)
                            {
                                break;
                            }
                            if (m_PushDirection == ePushDirection.down)
                            {
                                break;
                            }
                            if (m_PushDirection == ePushDirection.left && SideDir != -1)
                            {
                                break;
                            }
                            if (m_PushDirection == ePushDirection.right && SideDir != 1)
                            {
                                break;
                            }

                            m_bActive = true;

                            m_Duration = 0.15f; //speed of 'down' movement

                            if (SideDir == -1)
                            {
                                m_OffsetX = -20;
                                m_OffsetY = 0;
                            }
                            else
                            {
                                m_OffsetX = 20;
                                m_OffsetY = 0;
                            }
                        }
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Decoration is the only mode that never collides.
    /// </summary>
    public bool IsCollidable()
    {
        if (m_Mode == eMode.decoration)
        {
            return false;
        }
        return true;
    }

    public bool IsBouncy()
    {
        if (m_Mode == eMode.bouncy)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Starts gravity checks on a pushable block that is not already moving vertically and sits
    /// above height Y (smaller y).
    /// </summary>
    public void ActivateMovement(float Y)
    {
        if (Mathf.Abs(m_PushingAccelY) < 0.05f)
        {
            if (m_XY.y < Y)
            {
                m_PushingAccelY = 0.06f;
            }
        }
    }

    public bool IsPushable()
    {
        if (m_Mode == eMode.pushable)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Lets a sequence find the buttons that report to it by parent name.
    /// </summary>
    public bool IsSwitchButtonSequence(string SequenceParent)
    {
        if ((m_Mode == eMode.switchButtonSequence) && (m_SequenceParent == SequenceParent))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns a switch to unpressed at T 0 (spline start when a spline is set); with the timer at
    /// 0 the next press runs its completion again.
    /// </summary>
    public void ResetSwitch()
    {
        m_bActive = false;
        float TValue = 0;
        m_InternalXY = GetOffset(TValue);
        m_Timer = 0;
    }

    /// <summary>
    /// Reports a pushable block as moving while it has any downward or horizontal speed.
    /// </summary>
    public bool IsMoving()
    {
        if (m_PushingAccelY > 0 || Mathf.Abs(m_PushingAccel) > 0)
        {
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Reacts to something landing on or hitting the top or bottom; SideDir 1 is treated as
    /// downward, as in the switch case below.
    /// </summary>
    public void OnHitByObject(float YVel, int SideDir)
    {
        switch (m_Mode)
        {
            case eMode.bouncy:
                // A hit faster than 3 starts an idle bouncy platform; an active one restarts only
                // near the end of its bounce, after 1.3.
                if (YVel > 3) //hit it hard enough
                {
                    if (!m_bActive)
                    {
                        m_bActive = true;
                    }
                    else if (m_Timer > 1.3f)
                    {
                        //the platform will be let to bounce
                        m_Timer = 0;
                    }
                }
                break;
	        case eMode.normal:
			case eMode.normalTiltable:
                if (m_bIsBobbing && YVel > 3) //hit it hard enough
                {
                    // Moves the bobbing phase from 90..270, where the sine is falling, to its
                    // mirror past 270: 120 becomes 420, whose sine equals that of 120, so the
                    // platform keeps its height but starts moving down, and the boost of 1 doubles
                    // the phase speed.
                    m_BobbingTimer = m_BobbingTimer % 360;
                    if (m_BobbingTimer > 90 && m_BobbingTimer < 270)
                    {
                        m_BobbingTimer = 270 + (270 - m_BobbingTimer);
                    }
                    m_BobbingSpeed = 1;
                }
                break;

            case eMode.switchButton:
            case eMode.switchButtonGravity:
            case eMode.switchButtonSequence:
    	    case eMode.switchButtonFlag:

                // Marks the touch even when already pressed, which keeps a sequence switch held
                // down.
                m_bIsBeingTouched = true;
				if (!m_bActive)
                {
                    if (m_PushDirection == ePushDirection.left)
                    {
                        break;
                    }
                    if (m_PushDirection == ePushDirection.right)
                    {
                        break;
                    }
                    // Down buttons need SideDir 1 and up buttons SideDir -1; the press moves the
                    // switch 20 units down or up over 0.15.
                    if (m_PushDirection == ePushDirection.down && SideDir != 1)
                    {
                        break;
                    }
                    if (m_PushDirection == ePushDirection.up && SideDir != -1)
                    {
                        break;
                    }

                    m_bActive = true;

                    m_Duration = 0.15f; //speed of 'down' movement

                    if (SideDir == 1) //down
                    {
                        m_OffsetX = 0;
                        m_OffsetY = 20;
                    }
                    else
                    {
                        m_OffsetX = 0;
                        m_OffsetY = -20;
                    }
                }
                break;
            case eMode.fallretract:
                {
                    //ignore
                    break;
                }
            default:
                // Any other mode becomes active on any hit except SideDir -1; this is what starts
                // mounted and crumbling pieces.
                if (SideDir != -1)
                {
                    m_bActive = true;
                }
                break;
        }
    }

    /// <summary>
    /// Published position, bobbing included.
    /// </summary>
    public Vector2 GetPosition()
    {
        return m_XY;
    }

    /// <summary>
    /// Box used for broad tests: tilting modes get a diagonal-sized square at the current position,
    /// rotating uses the fixed square at its start, decoration the start rectangle, and every other
    /// mode its current rectangle.
    /// </summary>
    public BBox GetBBox()
    {
        switch (m_Mode)
        {
            case eMode.normalTiltable:
            case eMode.mountedTiltable:
            case eMode.steerable:
                 {
                    float BoxSize = m_PlatformSize.magnitude;
                    float BoxX = m_XY.x;
                    float BoxY = m_XY.y;
                    BoxX += m_PlatformSize.x / 2;
                    BoxY += m_PlatformSize.y / 2;
                    BoxX -= BoxSize / 2;
                    BoxY -= BoxSize / 2;
                    m_CurrentBBox.Set(BoxX, BoxY, BoxSize, BoxSize);
                }
                break;
            case eMode.rotating:
                {
                    float BoxSize = m_PlatformSize.magnitude;
                    float BoxX = m_StartX;
                    float BoxY = m_StartY;
                    BoxX += m_PlatformSize.x / 2;
                    BoxY += m_PlatformSize.y / 2;
                    BoxX -= BoxSize / 2;
                    BoxY -= BoxSize / 2;
                    m_CurrentBBox.Set(BoxX, BoxY, BoxSize, BoxSize);
                }
                break;
            case eMode.decoration:
                {
                    m_CurrentBBox.Set(m_StartX, m_StartY, m_PlatformSize.x, m_PlatformSize.y);
                    break;
                }
            default:
                m_CurrentBBox.Set(m_XY.x, m_XY.y, m_PlatformSize.x, m_PlatformSize.y);
                break;
        }
        return m_CurrentBBox;
    }
}
