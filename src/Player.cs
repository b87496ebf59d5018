/*
 * Simulates and draws the player character one fixed 1/60-second step at a time. Create builds the
 * sprite, costume addon sprites, lights and particle emitters, then calls Reset, which restores
 * per-attempt state. Each Update reads input, carries the player with platforms and moves by
 * velocity, then probes the map through Map.GetPoint bit flags in gravity-specific collision
 * helpers and resolves ground, walls, roof, fluids, ropes and jumps; after that it runs pickups
 * and triggers and writes the sprite position, sheet cell and bounding box. Y grows downward and
 * the sprite is drawn at -Y, with m_X 20 px left of the body centre. Many flags keep a last-frame
 * copy that the next step compares against.
 */
using UnityEngine;
using System.Collections.Generic;

public class Player
{
    /// <summary>
    /// Tuning values are per-frame amounts, since Update advances every timer by 1/60 per call. A
    /// force of 0.525 against drag 0.9 and the 4 cap makes held ground speed settle at 4.525: a
    /// step multiplies 4.525 by 0.9 to get 4.0725, the cap cuts that to 4, and the held key adds
    /// 0.525 again. Jump forces are upward speeds, applied as negative m_YV; the mud jump of 7.8
    /// replaces the normal 11.4.
    /// </summary>
    static float m_HorizontalForce			= 0.525f;
	static float m_HorizontalMaxSpeed		= 4f;
	static float m_JumpForce					= 11.4f;
	static float m_MudJumpForce				= 7.8f;
	
	/// <summary>
	/// Conveyors shift m_X by 2.4 per frame directly instead of through velocity. Mud drag 0.8
	/// multiplies after the normal 0.9. Vertical drag 0.98 with normal gravity 0.4 makes a free
	/// fall approach 20 per frame, because 20 × 0.98 + 0.4 = 20.
	/// </summary>
	static float m_ConveyorForce				= 2.4f;
	static float m_HorizontalDrag			= 0.9f;
	static float m_HorizontalMudDrag			= 0.8f;
	static float m_VerticalDrag				= 0.98f;
	
	/// <summary>
	/// Each moving frame adds 0.004 × 7.2 = 0.0288 to m_AnimFrame, and UpdatePlayerUV multiplies
	/// that by 10 to pick a cell, so a running cell lasts about 3.5 frames. Fluid jumps scale
	/// m_JumpForce: inside water 11.4 × 0.35 × 2 = 7.98, inside slime 11.4 × 0.26 × 2 = 5.928, in a
	/// web 11.4 × 0.78 = 8.892.
	/// </summary>
	static float m_AnimFrameRate				= 7.2f;
	static float m_WaterJumpForce			= 0.35f;
	static float m_SlimeJumpForce			= 0.26f;
	static float m_WebJumpForce				= 0.78f;
	
	/// <summary>
	/// Surface jumps are used when only the sample nearer the feet is in the fluid. They give 11.4
	/// × 0.87 = 9.918 from water and 11.4 × 0.95 = 10.83 from slime.
	/// </summary>
	static float m_WaterSurfaceJumpForce		= 0.87f;
	static float m_SlimeSurfaceJumpForce		= 0.95f;
	
	/// <summary>
	/// A roof hit multiplies upward m_YV by -0.3, so -8 becomes 2.4 downward. Gravity values are
	/// added to m_YV on each airborne frame. Lava first multiplies m_YV by 0.6, so a fall in lava
	/// settles near 0.12 / (1 - 0.98 × 0.6) ≈ 0.29.
	/// </summary>
	static float m_HitRoofRebound			= 0.3f;
	static float m_NormalGravity				= 0.4f;
	static float m_WaterGravity				= 0.2f;
	static float m_LavaGravity				= 0.12f;
	static float m_SlimeGravity				= 0.1f;
	
	/// <summary>
	/// Swimming drags apply again after the general drag. Under water gravity the vertical speed
	/// therefore settles at 0.2 / (1 - 0.98 × 0.87) ≈ 1.36 per frame.
	/// </summary>
	static float m_SwimmingHorizontalDrag	= 0.87f;
	static float m_SwimmingVerticalDrag		= 0.87f;
	static float m_SwimmingSlimeHorizontalDrag = 0.77f;
	static float m_SwimmingSlimeVerticalDrag	= 0.89f;
		
	/// <summary>
	/// Oxygen falls by 0.0015 on each fully submerged frame, so a full level of 1 lasts about 667
	/// frames, roughly 11 seconds. Refills run eight times faster, at 0.012 per frame.
	/// m_HorizontalAccelSpeed is the held time in seconds that acceleration needs to reach full
	/// strength: after one frame the force is 0.525 × (1/60) / 0.07 ≈ 0.125.
	/// </summary>
	static float m_OxygenReductionSpeed		= 0.0015f;
	static float m_HorizontalAccelSpeed		= 0.07f;
	
	/// <summary>
	/// A bounce block launches at 11.4 × 1.25 = 14.25 upward whenever the player touches one while
	/// not already moving up.
	/// </summary>
	static float m_BounceJumpMultiplier		= 1.25f;

	/// <summary>
	/// Warp states run in declaration order. Entering pulls the player onto the warp. EnteredDelay
	/// holds for 0.8 s, then moves the player to the destination. LeavingDelay lasts one frame
	/// because its timer starts at 0. Leaving releases the player. UpdateRopeAttachment advances
	/// the states.
	/// </summary>
	private enum eWarpState
	{
		Entering,
		EnteredDelay,
		LeavingDelay,
		Leaving,
	}

	private string				m_Name;
	private LevelComponent		m_LevelComponent;
	/// <summary>
	/// Spawn coordinates are the level object's coordinates doubled; MoveToInitialPosition returns
	/// the player here.
	/// </summary>
	private int					m_StartX;
	private int					m_StartY;
	private GameObject			m_GameObject;
	private MosBeam				m_MosBeam;
	private AudioSource			m_WallSlideAudioSource;
	private Light				m_SecretAreaLight;
	private Light				m_SlimeLight;
	private Light				m_WebLight;
	private GameObject			m_SpotLight;
	/// <summary>
	/// Smoothed body tilt in degrees. It is updated only while killed, when the dead sprite follows
	/// the slope under it, clamped to ±45, and is offset by it when positioned.
	/// </summary>
	private float				m_SlideAngle;
	private float				m_SpotLightAngle;
	private GameObject			m_HatCostumeObject;
	/// <summary>
	/// A positive value is the time left in a run-dust burst. A negative value counts a cooldown
	/// down to -1.5, and a new burst needs -1.45 or lower.
	/// </summary>
	private float				m_RunSmokeActiveTimer;
	private ParticleSystem		m_RunSmoke;
	private ParticleSystem		m_WallSlideSmoke;
	private ParticleSystem		m_WaterDripping;
	private SimpleSprite		m_RenderSprite;
	/// <summary>
	/// Dynamic component under the feet from the last ground contact. The next Update reads its
	/// movement to carry the player, then clears it until ground contact sets it again.
	/// </summary>
	private DynamicComponent	m_CurrentPlatform;
	private DynamicComponent	m_CurrentSidePlatform;
	private DynamicComponent	m_KillPlatform;
	/// <summary>
	/// -1 when the side platform was found on the left wall, 1 on the right, 0 when there is none.
	/// </summary>
	private int					m_CurrentSidePlatformSide;
	/// <summary>
	/// The secret-area light scale eases toward m_SecretAreaScale. That target rises while a
	/// showSecretArea trigger is touched, decays every frame, and stays within 1 to 6.
	/// </summary>
	private float				m_CurSecretAreaScale;
	private float				m_SecretAreaScale;
	private float				m_SecretAreaLightRange;
	private float				m_SlimeLightRange;
	private float				m_WebLightRange;
	/// <summary>
	/// m_X is 20 px left of the body's horizontal centre, which is why probes and effects add 20 to
	/// it. m_Y is the foot line. The body extends 35 px toward smaller Y under normal gravity and
	/// toward larger Y when gravity is inverted.
	/// </summary>
	private float				m_X;
	private float				m_Y;
	/// <summary>
	/// Position recorded on each ground-contact frame, before snapping to the ground point; the
	/// jump dust puff is placed here.
	/// </summary>
	private float				m_LastGroundX;
	private float				m_LastGroundY;
	private float				m_GroundY;
	/// <summary>
	/// Horizontal speed kept after leaving a rope or zipwire, 0.7 of the rope point's speed. It is
	/// added to m_X each frame and decays by 0.963, separately from m_XV, so horizontal drag and
	/// the speed cap do not touch it.
	/// </summary>
	private float				m_RopeMomentumXV;
	private float				m_XV;
	private float				m_YV;
	/// <summary>
	/// Seconds of sustained fast movement as seen by the camera. Above 0.75 the camera starts
	/// leading in the movement direction.
	/// </summary>
	private float				m_CurCameraLookAheadTimer;
	private float				m_CurCameraLookAheadXV;
	/// <summary>
	/// Running animation phase, advanced while a direction key accelerates the player and reset to
	/// 0 whenever horizontal speed is under 0.35.
	/// </summary>
	private float				m_AnimFrame;
	private float				m_PushAnimFrame;
	/// <summary>
	/// Set once a frame with no left, right or jump input is seen before the game timer starts.
	/// Until then all input is discarded, so a key held at spawn does nothing until it is released.
	/// No shown code clears it again.
	/// </summary>
	private bool				m_bAllButtonsClear;
	private bool				m_bGameTimerStarted;
	private bool				m_bGameTimerFinished;
	private bool				m_bOnGround;
	public bool					m_bFacingRight;
	/// <summary>
	/// Seconds the jump key has been held since the last jump, paused while on a bounce block.
	/// Releasing under 0.35 s while still rising cuts m_YV to a quarter, giving a short hop.
	/// </summary>
	private float				m_JumpHeldTimer;
	private bool				m_bOnGroundLastFrame;
	/// <summary>
	/// Seconds since the last ground contact. A jump is allowed under 0.073 s (about four frames),
	/// and a jump sets this to 10 so the grace period cannot give a second jump.
	/// </summary>
	private float				m_TimeSinceOnGround;
	private float				m_TimeSinceLastInWater;
	private float				m_TimeSinceInWater;
	private float				m_TimeSinceOnMud;
	/// <summary>
	/// Set by landings faster than 9. After a hard landing m_TimeOnGround advances at 1/180 per
	/// frame instead of 1/120, which stretches the landing pose.
	/// </summary>
	private bool				m_bLastLandingHard;
	private bool				m_bHitWallLastFrame;
	private bool				m_bAttachedToWall;
	/// <summary>
	/// Wall-slide grace time. It is set to 0.1 s on each frame the slide conditions hold, reduced
	/// by 1/60 per frame, and forced to -1 when no wall is touched or a mud wall is gripped.
	/// Positive values enable wall jumps and the slower slide; non-negative values select the wall
	/// sprite.
	/// </summary>
	private float				m_AttachedToWallTimer;
	/// <summary>
	/// Grows while the player stands nearly still and is passed to every foot probe. It is held
	/// within -3 to 27 and reset to -3 in the air.
	/// </summary>
	private float				m_SinkingGroundTimer;
	private bool				m_bCurGrippingMud;
	private bool				m_bInLavaPoison;
	private bool				m_bInWater;
	private bool				m_bInWaterLastFrame;
	private bool				m_bInSlime;
	private bool				m_bInSlimeLastFrame;
	private bool				m_bInWeb;
	private bool				m_bInWebLastFrame;
	/// <summary>
	/// Seconds the jump key has been continuously down. A landing with more than 0.14 s already
	/// held does not jump.
	/// </summary>
	private float				m_TimeSinceJumpButtonHeld;
	private float				m_TimeSinceLastJump;
	private float				m_TimeSinceLastBounce;
	/// <summary>
	/// A 0.1 s window opened when the carrying platform reports disappearing on both axes. A ground
	/// jump inside it gains an extra 4 of upward speed.
	/// </summary>
	private float				m_BounceValidTimer;
	/// <summary>
	/// Breath from 0 to 1. Dropping below 0 kills the player with the water, slime or gas reason.
	/// </summary>
	private float				m_OxygenLevel;
	public bool					m_bKilled;
	private eKilledReason		m_KilledReason;
	private float				m_KilledXV;
	private float				m_KilledPosX;
	private float				m_KilledPosY;
	private bool				m_bKillAnimForce;
	public float				m_KilledTimer;
	private bool				m_bSwimming;
	private float				m_SwimmingBubbleTimer;
	private bool				m_bWallJumpActive;
	/// <summary>
	/// Horizontal push added to m_XV on each frame after a wall jump. It starts at ±3.25 away from
	/// the wall and shrinks by 10% per frame.
	/// </summary>
	private float				m_WallJumpForce;
	private float				m_WallJumpActiveTimer;
	/// <summary>
	/// Blend from 0 to 1 toward the water tint colour. m_LastWaterTintAmount holds the value from
	/// before this step, so the sprite colour and drip rate are rewritten only when the amount
	/// changes.
	/// </summary>
	private float				m_WaterTintAmount;
	private float				m_LastWaterTintAmount;
	private float				m_SlimeTintAmount;
	private float				m_LastSlimeTintAmount;
	/// <summary>
	/// Kept at 1/20 s while pushing a pushable side platform. The push sprite shows while it is
	/// above 0.
	/// </summary>
	private float				m_PushingBlockTimer;
	/// <summary>
	/// Kind of attachment while m_bAttachedToRope is set: rope, zipwire, horizontalRope, or warp
	/// for both warp trigger modes.
	/// </summary>
	private Trigger.eMode		m_RopeAttachmentType;
	private bool				m_bAttachedToRope;
	/// <summary>
	/// Distance of the grip along the current rope, in the same units as RopeObject's rope length.
	/// </summary>
	private float				m_AttachedToRopePoint;
	private float				m_AttachedToRopeSlideSpeed;
	/// <summary>
	/// Stays set after letting go until the player lands or wall jumps, so the same rope cannot be
	/// grabbed again in mid-air.
	/// </summary>
	private RopeObject			m_CurRopeObject;
	/// <summary>
	/// Trigger the player is attached to. For warps it becomes the destination warp on arrival and
	/// stays set until the player lands, which stops that warp from capturing the player again
	/// straight away.
	/// </summary>
	private Trigger				m_CurRopeAttachmentTrigger;
	private Player.eWarpState	m_CurWarpState;
	private float				m_CurWarpStateTimer;
	/// <summary>
	/// Warp spin angle in degrees and its per-frame growth; they drive the sprite rotation and the
	/// m_WarpXOffset and m_WarpYOffset drawing offsets during a warp.
	/// </summary>
	private float				m_WarpSpin;
	private float				m_WarpSpinSpeed;
	private float				m_WarpXOffset;
	private float				m_WarpYOffset;
	/// <summary>
	/// Seconds left or right has been held, capped at 10. Divided by 0.07 and capped at 1, it
	/// scales horizontal acceleration.
	/// </summary>
	private float				m_LRHeldTimer;
	/// <summary>
	/// Whether a direction was held on the previous step. Run dust starts only on the first held
	/// frame. UpdatePlayerUV shows fixed cell 1 when the player moves without any direction held.
	/// </summary>
	private bool				m_bLRKeysPressed;
	/// <summary>
	/// Speed of sliding down a steep ground shape. It grows by 0.1 per frame up to 4 and returns to
	/// 0 on normal ground.
	/// </summary>
	private float				m_SlideSpeed;
	private float				m_TimeSinceLastHeadBonk;
	/// <summary>
	/// Height differences between the middle foot column and each side column from the last
	/// grounded pass. A positive m_LeftClimb means the middle surface is lower on screen (larger Y)
	/// than the left one.
	/// </summary>
	private float				m_LeftClimb;
	private float				m_MidClimb;
	private float				m_RightClimb;
	/// <summary>
	/// Horizontal movement and gap to the ground from the last airborne step, used to decide
	/// whether to keep the player stuck to ground below.
	/// </summary>
	private float				m_DeltaX;
	private float				m_DeltaY;
	/// <summary>
	/// Positions and sprite cells recorded each frame while the game timer runs. A new one is made
	/// only when Reset is asked to.
	/// </summary>
	private GhostData			m_GhostData;
	private bool				m_bLeftKeyDown;
	private bool				m_bRightKeyDown;
	private bool				m_bJumpKeyDown;
	/// <summary>
	/// Cleared whenever a jump is taken and set again only when the jump key is released, so one
	/// press gives one jump.
	/// </summary>
	private bool				m_bJumpValid;
	/// <summary>
	/// Sprites layered on the body; UpdatePlayerUV gives each one the same pixel rectangle as the
	/// body every frame.
	/// </summary>
	private List<SimpleSprite>	m_CostumeAddons			= new List<SimpleSprite>();
	/// <summary>
	/// Springs with identical constants set in Reset. The slime spring smooths the slime light
	/// range; the web springs offset the sprite and feed the web light colour.
	/// </summary>
	private SlimeSpring			m_SlimeSpring			= new SlimeSpring();
	private Spring				m_WebSpringX			= new Spring();
	private Spring				m_WebSpringY			= new Spring();
	private Vector2				m_CurCameraLookAt		= new Vector2( 0, 0 );
	private BBox				m_BBox					= new BBox();
	/// <summary>
	/// Positive gravity pulls toward larger Y; when false, the collision helpers, bounding box and
	/// sprite scale use their inverted versions.
	/// </summary>
	private bool				m_bGravityPositive		= true;
	private string				m_InitialDirection		= "right";
	/// <summary>
	/// Camera regions the player is in, or left recently, each with a weight timer from 0 to 1 that
	/// HitTrigger raises and UpdateCameraRegions lowers.
	/// </summary>
	private List<PlayerCameraRegion> m_CurCameraRegions	= new List<PlayerCameraRegion>( 4 );
	/// <summary>
	/// Seconds spent on the ground since landing; under 1/8 it selects the landing pose. The
	/// starting value of 100 means no landing pose after Reset.
	/// </summary>
	private float				m_TimeOnGround			= 100;
	/// <summary>
	/// Dynamic components within a 256 px square around the player, refilled on every step before
	/// any probe and passed to each GetPoint call.
	/// </summary>
	private List<DynamicComponent> m_NearbyPlatforms	= new List<DynamicComponent>( 16 );

    /// <summary>
    /// Sets up a player from a level object. The spawn position is the object's coordinates
    /// doubled. Reset runs before any Unity objects exist, so its null checks skip them. The sprite
    /// prefab, costume texture and addons, the beam, the looping wall-slide sound, three effect
    /// lights and three particle emitters are then created as children of the sprite. The level's
    /// "direction" attribute, "right" by default, sets the initial facing; any value other than
    /// "left" faces right.
    /// </summary>
    public void					Create( GameObject ObjectRoot, LevelComponentObject ObjectInfo )
	{
		m_Name				= ObjectInfo.m_Name;
		m_StartX			= ObjectInfo.m_X * 2;
		m_StartY			= ObjectInfo.m_Y * 2;
		m_X					= m_StartX;
		m_Y					= m_StartY;
		m_GroundY			= m_Y;
		
		Reset( true );
		
		m_GameObject = GamePrefabStore.instance.CreatePrefab( "pfbPlayerMos", false );
		m_GameObject.transform.parent = ObjectRoot.transform;
		m_GameObject.transform.eulerAngles = new Vector3( 0, 0, 0 );
		
		m_RenderSprite = m_GameObject.GetComponent( typeof( SimpleSprite ) ) as SimpleSprite;
		
		// Ask our save data for what costume to use for this session.
		int currentCostume = SaveManager.instance.CurrentCostume;
		// The saved costume index is clamped to the last available costume, so index 7 with five
		// costumes uses index 4. The list must hold at least one entry.
		List<WearableItemData> costumeList = WearableItemManager.GetAvailableItems( eWearableItemType.Costumes );
		if ( currentCostume >= costumeList.Count )
		{
			currentCostume = costumeList.Count - 1;
		}
		
		// Get the actual data from that index.
		WearableItemData spriteData = costumeList[ currentCostume ];
		
		string textureName = "Shared/Mos/Costumes/" + spriteData.m_Texture;
		m_GameObject.renderer.material.mainTexture = GamePrefabStore.instance.GetTexture( textureName );
		
		// Setup costume addons.
		m_HatCostumeObject = null;
		// Each CreateCostumeAddon call overwrites this flag, so the check right after the hat call
		// reads the hat's own value.
		bool bHatAnimate = false;
		m_CostumeAddons.Clear();
		
		// -1 means no addon of that kind. Each addon is a child sprite at its own local depth and
		// is given the body's cell every frame.
		if ( SaveManager.instance.CurrentAddonAccessories != -1 )
		{
			GameObject addonObject = CreateCostumeAddon( m_GameObject, eWearableItemType.Accessories, SaveManager.instance.CurrentAddonAccessories, -0.75f, ref bHatAnimate );
			m_CostumeAddons.Add( addonObject.GetComponent( typeof( SimpleSprite ) ) as SimpleSprite );
		}
		
		if ( SaveManager.instance.CurrentAddonClothing != -1 )
		{
			GameObject addonObject = CreateCostumeAddon( m_GameObject, eWearableItemType.Clothing, SaveManager.instance.CurrentAddonClothing, -0.5f, ref bHatAnimate );
			m_CostumeAddons.Add( addonObject.GetComponent( typeof( SimpleSprite ) ) as SimpleSprite );
		}
		
		if ( SaveManager.instance.CurrentAddonHats != -1 )
		{
			GameObject addonObject = CreateCostumeAddon( m_GameObject, eWearableItemType.Hats, SaveManager.instance.CurrentAddonHats, -1f, ref bHatAnimate );
			// Only a hat whose data asks for animation is kept for the bobbing done in Update.
			if ( bHatAnimate )
			{
				m_HatCostumeObject = addonObject;
			}
			m_CostumeAddons.Add( addonObject.GetComponent( typeof( SimpleSprite ) ) as SimpleSprite );
		}
		
		if ( SaveManager.instance.CurrentAddonMasks != -1 )
		{
			GameObject addonObject = CreateCostumeAddon( m_GameObject, eWearableItemType.Masks, SaveManager.instance.CurrentAddonMasks, -0.75f, ref bHatAnimate );
			m_CostumeAddons.Add( addonObject.GetComponent( typeof( SimpleSprite ) ) as SimpleSprite );
		}
		
		GameObject mosBeamPrefab	= GamePrefabStore.instance.CreatePrefab( "pfbMosBeam", false );
		m_MosBeam					= mosBeamPrefab.GetComponent( typeof( MosBeam ) ) as MosBeam;
		mosBeamPrefab.transform.parent = m_GameObject.transform;
		mosBeamPrefab.transform.localPosition = new Vector3( 20.0f, 1024.0f, -425.0f );
		// The beam controls visibility: UpdateInput keeps the previous input and UpdatePlayerUV
		// draws nothing while it reports the character hidden.
		m_MosBeam.SetActive();
		
		// The wall-slide sound loops from creation at volume 0; Update fades it in and out.
		m_GameObject.AddComponent( typeof( AudioSource ) );
		m_WallSlideAudioSource = m_GameObject.GetComponent( typeof( AudioSource ) ) as AudioSource;
		m_WallSlideAudioSource.loop = true;
		m_WallSlideAudioSource.clip = SoundFXManager.instance.GetClip( "WallSlide" );
		m_WallSlideAudioSource.volume = 0;
		m_WallSlideAudioSource.Play();
		
		// Each effect light starts disabled with zero range; UpdateSecretAreaVisibilty,
		// UpdateSlimeDistortion and UpdateWebRipple fade them.
		GameObject lightObj = GamePrefabStore.instance.
			CreatePrefab( "pfbSecretAreaLight", false );
		m_SecretAreaLight = lightObj.GetComponent( typeof( Light ) ) as Light;
		lightObj.transform.parent = m_GameObject.transform;
		lightObj.transform.localPosition = new Vector3( 20.0f, 20.0f, -325 );
		m_SecretAreaLightRange = 0;
		m_CurSecretAreaScale = 1;
		m_SecretAreaScale = 1;
		m_SecretAreaLight.enabled = false;
		
		lightObj = GamePrefabStore.instance.
			CreatePrefab( "pfbSlimeLight", false );
		m_SlimeLight = lightObj.GetComponent( typeof( Light ) ) as Light;
		lightObj.transform.parent = m_GameObject.transform;
		lightObj.transform.localPosition = new Vector3( 20.0f, 20.0f, -125 );
		m_SlimeLightRange = 0;
		m_SlimeLight.enabled = false;
		
		lightObj = GamePrefabStore.instance.
			CreatePrefab( "pfbWebLight", false );
		m_WebLight = lightObj.GetComponent( typeof( Light ) ) as Light;
		lightObj.transform.parent = m_GameObject.transform;
		lightObj.transform.localPosition = new Vector3( 20.0f, 20.0f, 55 );
		
		m_WebLightRange = 0;
		m_WebLight.enabled = false;
		
		GameObject prefab = GamePrefabStore.instance.
			CreatePrefab( "ALT_pfbFXWallSlideSmoke", false );
		// Both smoke emitters come from the same prefab rotated 270° about X and start with zero
		// emission. Update moves the wall-slide one to the side of the wall being slid on.
		prefab.transform.eulerAngles = new Vector3( 270, 0, 0 );
		m_WallSlideSmoke = prefab.GetComponent( typeof( ParticleSystem ) ) as ParticleSystem;
		prefab.transform.parent = m_GameObject.transform;
		prefab.transform.localPosition = new Vector3( 15, 6, 0 );
		m_WallSlideSmoke.emissionRate = 0;
		
		prefab = GamePrefabStore.instance.
			CreatePrefab( "ALT_pfbFXWallSlideSmoke", false );
		prefab.transform.eulerAngles = new Vector3( 270, 0, 0 );
		m_RunSmoke = prefab.GetComponent( typeof( ParticleSystem ) ) as ParticleSystem;
		prefab.transform.parent = m_GameObject.transform;
		prefab.transform.localPosition = new Vector3( 22, 0, 0 );
		m_RunSmoke.emissionRate = 0;
		
		// -1.5 is the bottom of the run-dust cooldown, so the first run can start a puff at once.
		m_RunSmokeActiveTimer = -1.5f;
		
		prefab = GamePrefabStore.instance.
			CreatePrefab( "pfbFXMosDrips", false );
		m_WaterDripping = prefab.GetComponent( typeof( ParticleSystem ) ) as ParticleSystem;
		prefab.transform.parent = m_GameObject.transform;
		prefab.transform.localPosition = new Vector3( 19, 25, -2 );
		m_WaterDripping.emissionRate = 0;
		
		m_InitialDirection = ObjectInfo.GetAttributeString( "direction", "right" );
		if ( m_InitialDirection == "left" )
		{
			m_bFacingRight = false;
		}
		else
		{
			m_bFacingRight = true;
		}
	}
	
	public void PostCreate( Map BaseMap )
	{
	}
	
	/// <summary>
	/// Creates one addon sprite under ParentObj at local depth ZOffset and textures it from the
	/// wearable list for Type, clamping Index to the last entry. The texture path is "Shared/Mos/"
	/// plus the type name and the item's texture. bAnimateHat receives the chosen item's
	/// hat-animation flag for every type, so a caller must read it straight after the call it cares
	/// about.
	/// </summary>
	public static GameObject CreateCostumeAddon( GameObject ParentObj, eWearableItemType Type, int Index, float ZOffset, ref bool bAnimateHat )
	{
		GameObject addonObject = GamePrefabStore.instance.CreatePrefab( "pfbCostumeAddon", false );
		addonObject.transform.parent = ParentObj.transform;
		addonObject.transform.localPosition = new Vector3( 0.0f, 0.0f, ZOffset );
		
		List<WearableItemData> addonList = WearableItemManager.GetAvailableItems( Type );
		
		if ( Index >= addonList.Count )
		{
			Index = addonList.Count - 1;
		}
		
		WearableItemData addonData = addonList[ Index ];
		
		bAnimateHat = addonData.m_bAnimateHat;
		
		string addonTexture = "Shared/Mos/" + Type.ToString() + "/" + addonData.m_Texture;
		
		addonObject.renderer.material.mainTexture = GamePrefabStore.instance.GetTexture( addonTexture );
		
		return addonObject;
	}
	
	/// <summary>
	/// True from the first movement or jump input until the map end trigger is reached.
	/// </summary>
	public bool					IsGameTimerRunning()
	{
		return ( m_bGameTimerStarted ) && ( m_bGameTimerFinished == false );
	}

	public bool					IsGameTimerStarted()
	{
		return ( m_bGameTimerStarted );
	}

	/// <summary>
	/// Returns only the current on-ground flag; no grace time is added.
	/// </summary>
	public bool					WasOnGroundRecently()
	{
		if ( m_bOnGround )
		{
			return( true );
		}
		else
		{
			return( false );
		}
	}

	public DynamicComponent		GetCurrentPlatform()
	{
		return( m_CurrentPlatform );
	}

	public bool					IsOnPlatform()
	{
		return ( m_CurrentPlatform != null );
	}
	
	/// <summary>
	/// Needs an attachment: the trigger is null when not attached and after landing.
	/// </summary>
	public float				GetRopeX()
	{
		return m_CurRopeAttachmentTrigger.GetCentre().x;
	}

	/// <summary>
	/// True only for swinging ropes; zipwires, horizontal ropes and warps return false.
	/// </summary>
	public bool					IsOnRope()
	{
		if ( m_bAttachedToRope )
		{
			if ( m_RopeAttachmentType == Trigger.eMode.rope )
			{
				return( true );
			}
			else
			{
				return( false );
			}
		}
		else
		{
			return( false );
		}
	}		

	/// <summary>
	/// Both platform queries need a current platform, so check IsOnPlatform first.
	/// </summary>
	public bool					IsPlatformBouncy()
	{
		return( m_CurrentPlatform.IsBouncy() );
	}
	/// <summary>
	/// A platform counts as moving vertically when it moved more than 0.1 px in Y during its last
	/// update.
	/// </summary>
	public bool					IsPlatformMovingVertically()
	{
		if ( Mathf.Abs( m_CurrentPlatform.GetMovementLastUpdate().y ) > 0.1f )
		{
			return( true );
		}
		else
		{
			return( false );
		}
	}

	/// <summary>
	/// Both return the flag copied at the start of the last step, which is one step behind the
	/// contact found in that step.
	/// </summary>
	public bool					IsInWater()
	{
		return( m_bInWaterLastFrame );
	}

	public bool					IsInSlime()
	{
		return( m_bInSlimeLastFrame );
	}

	public bool					IsGameTimerFinished()
	{
		return( m_bGameTimerFinished );
	}
	
	/// <summary>
	/// Destroys the sprite and its children only. Player state, including m_bKilled, is left as it
	/// is, and methods that use m_GameObject need Create again afterwards.
	/// </summary>
	public void					Kill()
	{
		if ( m_GameObject != null )
		{
			GameObject.Destroy( m_GameObject );
			m_GameObject = null;
		}
	}
	
	/// <summary>
	/// Puts the player back at the spawn and restores the level's facing, leaving velocity alone.
	/// Reset sets facing right, so call this after Reset.
	/// </summary>
	public void					MoveToInitialPosition()
	{
		m_X	= m_StartX;
		m_Y = m_StartY;
		m_GroundY = m_Y;
		
		if ( m_InitialDirection == "left" )
		{
			m_bFacingRight = false;
		}
		else
		{
			m_bFacingRight = true;
		}
	}
	
	/// <summary>
	/// Restores per-attempt state: velocity, contacts, platforms, timers, fluid and wall flags,
	/// rope and warp state, springs, lights, tints and the beam. Position is not touched.
	/// bResetGhostData replaces the recording with a new GhostData. Unity objects are only reset
	/// when they exist, which lets Create call this before building them.
	/// </summary>
	public void				Reset( bool bResetGhostData = false )
	{
		m_XV					= 0;
		m_YV					= 0;
		m_RopeMomentumXV		= 0;
		
		if ( m_GameObject != null )
		{
			m_GameObject.transform.eulerAngles = new Vector3( 0, 0, 0 );
			m_GameObject.transform.localScale = new Vector3( 1, 1, 1 );
		}
		
		m_CurrentPlatform		= null;
		
		m_CurrentSidePlatform = null;
		m_CurrentSidePlatformSide = 0;
		
		// Gravity returns to normal, but the sprite scale is reset above without moving m_Y,
		// unlike SetGravityPositive.
		m_bGravityPositive		= true;
		
		m_bGameTimerStarted		= false;
		m_bGameTimerFinished	= false;
		
		m_AnimFrame				= 0;
		m_PushAnimFrame			= 0;
		
		// The player starts grounded, and m_bOnGroundLastFrame below matches, so the first step
		// neither plays a landing nor opens the jump grace time.
		m_bOnGround				= true;
		
		m_CurCameraRegions.Clear();

		m_bFacingRight = true;

		m_JumpHeldTimer = 0;
		
		m_bOnGroundLastFrame = true;
		m_bHitWallLastFrame = false;

		m_TimeSinceJumpButtonHeld = 0;
		m_TimeSinceLastJump = 0;
		
		m_TimeSinceLastBounce = 0;
		m_BounceValidTimer = 0;
		
		// Oxygen starts full at 1.
		m_OxygenLevel = 1;

		m_bKilled = false;
		m_KilledTimer = 0;
		m_bKillAnimForce = false;

		m_bSwimming = false;
		m_SwimmingBubbleTimer = 0;
		
		m_LRHeldTimer = 0;
		m_bLRKeysPressed = false;
		
		m_bWallJumpActive = false;
		m_WallJumpActiveTimer = 0;
		m_WallJumpForce = 0;
		
		// 100 keeps the landing pose, which needs under 1/8 s on the ground, from showing after a
		// reset.
		m_TimeOnGround = 100;
		m_bLastLandingHard = false;
		
		m_bCurGrippingMud = false;
	
		m_TimeSinceOnMud = 0;
		
		m_TimeSinceInWater = 0;
		m_TimeSinceLastInWater = 0;
		
		// All three springs get the same constants, start at 0 and target 0, so nothing wobbles
		// after a reset.
		m_SlimeSpring.SetConstants( 2, 0.5f, 30 );
		m_SlimeSpring.SetCurrent( 0, true );
		m_SlimeSpring.SetTarget( 0 );
		
		m_WebSpringX.SetConstants( 2, 0.5f, 30 );
		m_WebSpringX.SetCurrent( 0, true );
		m_WebSpringX.SetTarget( 0 );
		
		m_WebSpringY.SetConstants( 2, 0.5f, 30 );
		m_WebSpringY.SetCurrent( 0, true );
		m_WebSpringY.SetTarget( 0 );
		
		m_WebLightRange	= 0;
		m_SlimeLightRange = 0;
		m_CurSecretAreaScale = 1;
		m_SecretAreaScale = 1;
		
		// The tints start at 0.001 while the last values are 0; they differ, so the sprite colour
		// is rewritten on the next frame.
		m_WaterTintAmount = 0.001f;
		m_LastWaterTintAmount = 0;
		
		m_SlimeTintAmount = 0.001f;
		m_LastSlimeTintAmount = 0;
		
		if ( m_SlimeLight != null )
		{
			m_SlimeLight.enabled = false;
		}
		
		if ( m_SecretAreaLight != null )
		{
			m_SecretAreaLight.enabled = false;
		}
		
		if ( m_WebLight != null )
		{
			m_WebLight.enabled = false;
		}
		
		m_SlideSpeed = 0;
		// 10 s since the last head bonk means the first roof hit can play its sound, which needs
		// over 2 s.
		m_TimeSinceLastHeadBonk = 10.0f;
		
		m_bAttachedToWall = false;
		m_AttachedToWallTimer = 0.0f;	
		
		m_SinkingGroundTimer = 0.0f;		
		
		m_bInLavaPoison			= false;
		
		m_bInWater				= false;
		m_bInWaterLastFrame		= false;
		
		m_bInSlime				= false;
		m_bInSlimeLastFrame		= false;
		
		m_bInWeb				= false;
		m_bInWebLastFrame		= false;
		
		m_SlideAngle			= 0.0f;
		
		m_PushingBlockTimer		= 0.0f;
		
		m_bAttachedToRope		= false;
		m_AttachedToRopePoint	= 0.0f;
		m_CurRopeObject			= null;
		m_CurRopeAttachmentTrigger = null;
		m_AttachedToRopeSlideSpeed = 0.0f;
		
		m_CurCameraLookAt.x			= 0;
		m_CurCameraLookAt.y		= 0;
		m_CurCameraLookAheadTimer	= 0;
		m_CurCameraLookAheadXV		= 0;
		
		m_WarpXOffset				= m_WarpYOffset = 0.0f;
		m_WarpSpin					= m_WarpSpinSpeed = 0.0f;
		
		// Jump starts armed, so a jump key held at reset can still fire once input is allowed.
		m_bJumpValid				= true;
		
		if ( bResetGhostData )
		{
			m_GhostData = new GhostData();
		}
		
		// The beam is re-activated whenever Reset runs after Create.
		if ( m_MosBeam != null )
		{
			m_MosBeam.SetActive();
		}
	}

	public Vector2			GetVelocity()
	{
		return( new Vector2( m_XV, m_YV ) );
	}
	
	public float			GetOxygenLevel()
	{
		return m_OxygenLevel;
	}
	
	/// <summary>
	/// Adds to velocity in gravity-relative terms: positive Y speeds up falling under either
	/// gravity, because Update applies m_YV with the gravity sign.
	/// </summary>
	public void				AddVelocity( Vector2 Vel )
	{
		m_XV += Vel.x;
		m_YV += Vel.y;
	}
	
	/// <summary>
	/// Adds directly to the raw m_X and m_Y.
	/// </summary>
	public void				AddPosition( Vector2 Vel )
	{
		m_X += Vel.x;
		m_Y += Vel.y;
	}

	/// <summary>
	/// Measured from m_X and m_Y, not from the body centre at m_X + 20.
	/// </summary>
	public float			GetDistanceSq( float X, float Y )
	{
		return( ( m_X - X ) * ( m_X - X ) + ( m_Y - Y ) * ( m_Y - Y ) );
	}

	public SimpleSprite		GetRenderSprite()
	{
		return( m_RenderSprite );
	}

	public int GetNumCameraRegions()
	{
		return m_CurCameraRegions.Count;
	}

	/// <summary>
	/// Gives the camera target for one region. It starts from the player's look-at point and, for a
	/// region with a trigger, replaces X, Y or both with the trigger centre, or lets an offset
	/// region adjust it. CamRegionTimer returns the region's weight, scaled down when the look-at
	/// point is far from the trigger centre. CamRegionAxis is written only when the region has a
	/// trigger.
	/// </summary>
	public Vector2 GetCameraRegionPosition( int Index, ref float CamRegionTimer, ref Trigger.eAxis CamRegionAxis )
	{
		Vector2 CamPos = GetCameraLookAtPosition();
		Trigger Tgg = m_CurCameraRegions[Index].m_Trigger;
		CamRegionTimer = 0.0f;
		if ( Tgg != null )
		{
			CamRegionTimer = m_CurCameraRegions[Index].m_Timer;
			Vector2 CentrePos = Tgg.GetCentre();
			
			float trueMagnitude = Tgg.GetCentreDist( CamPos );
			// scale back the timer according to the distance from the camera.
			trueMagnitude = 1.0f - Mathf.Clamp( ( trueMagnitude - 0.7f ) * 3.333f, 0.0f, 1.0f );
			
			// The distance term keeps 70% of the weight and scales the other 30%. A centre
			// distance of 0.85 gives 1 - clamp(0.15 × 3.333) = 0.5, so a timer of 1 becomes 0.7 +
			// 0.5 × 0.3 = 0.85. Distances up to 0.7 keep the full timer, and 1.0 or more keep 0.7
			// of it.
			CamRegionTimer = CamRegionTimer * 0.7f + trueMagnitude * CamRegionTimer * 0.3f;
			
			CamRegionAxis = Tgg.GetAxis();
			
			switch ( CamRegionAxis )
			{
				case Trigger.eAxis.x:
					CamPos.x = CentrePos.x;
					break;
				case Trigger.eAxis.y:
					CamPos.y = CentrePos.y;
					break;
				case Trigger.eAxis.xy:
					CamPos.x = CentrePos.x;
					CamPos.y = CentrePos.y;
					break;
				// Offset regions adjust the position through CameraRegion.GetRegionOffset.
				case Trigger.eAxis.offset:
					( Tgg as CameraRegion ).GetRegionOffset( ref CamPos );
					break;
			}
		}

		return( CamPos );
	}

	/// <summary>
	/// Computes where the camera looks: 20 px right of m_X and 20 px toward the body from the feet,
	/// or the death position once killed. A look-ahead is added after sustained fast movement, and
	/// the point is lifted 30 px. Each call also advances the look-ahead smoothing, so it should be
	/// called once per frame.
	/// </summary>
	public Vector2			GetCameraLookAtPosition()
	{

		// Once dead, the camera stays on the recorded death position. The look-ahead timer is
		// frozen, but its last lead is still applied.
		if ( m_bKilled )
		{
			if ( m_bGravityPositive )
			{
				m_CurCameraLookAt.x		= m_KilledPosX + 20.0f;
				m_CurCameraLookAt.y	= m_KilledPosY - 20.0f;
			}
			else
			{
				m_CurCameraLookAt.x		= m_KilledPosX + 20.0f;
				m_CurCameraLookAt.y	= m_KilledPosY + 20.0f;
			}
		}
		else
		{
			if ( m_bGravityPositive )
			{
				m_CurCameraLookAt.x		= m_X + 20.0f;
				m_CurCameraLookAt.y	= m_Y - 20.0f;
			}
			else
			{
				m_CurCameraLookAt.x		= m_X + 20.0f;
				m_CurCameraLookAt.y	= m_Y + 20.0f;
			}
			
			// The look-ahead speed follows m_XV by 10% per call, so a jump from 0 to 4 reaches
			// about 2.6 after 10 calls.
			m_CurCameraLookAheadXV = Mathf.Lerp( m_CurCameraLookAheadXV, m_XV, 0.1f );
			
			if ( Mathf.Abs( m_CurCameraLookAheadXV ) > 1 )
			{	//moving fast, look ahead.
				m_CurCameraLookAheadTimer += 1.0f / 60.0f;
			}
			else
			{	// slowed down, start running count to allow look ahead to be deactivated.
				// Slowing down drains the timer four times faster than speed builds it, floored at
				// 0.
				m_CurCameraLookAheadTimer -= 4.0f / 60.0f;
				if ( m_CurCameraLookAheadTimer < 0 )
				{
					m_CurCameraLookAheadTimer = 0;
				}
			}
		}

		// After 0.75 s of fast movement the lead grows over the next 1.3 s. At 2.05 s the factor
		// is 1.3 × 0.769 ≈ 1, so a steady speed of 4 puts the camera 4 × 25 = 100 px ahead; speeds
		// are capped at ±5 for this.
		if ( m_CurCameraLookAheadTimer > 0.75f )
		{
			float CamLookAheadTim = Mathf.Clamp( m_CurCameraLookAheadTimer - 0.75f, 0, 1.3f ) * 0.769f;
			m_CurCameraLookAt.x += Mathf.Clamp( m_CurCameraLookAheadXV, -5.0f, 5.0f ) * 25.0f * CamLookAheadTim;
		}
		
		// The look-at point is raised a further 30 px in both gravity modes.
		m_CurCameraLookAt.y -= 30;

		return m_CurCameraLookAt;
	}
	
	public Vector2			GetPosition()
	{
		return( new Vector2( m_X, m_Y ) );
	}
	
	public float			GetX()
	{
		return( m_X );
	}
	
	public void				SetPosition( Vector2 XY )
	{
		m_X = XY.x;
		m_Y = XY.y;
	}

	public void				SetFacingRight( bool bFacingRight )
	{
		m_bFacingRight = bFacingRight;
	}
	
	/// <summary>
	/// Chooses the sprite-sheet cell for the current state and applies it to the body and every
	/// costume addon, then applies the fluid tints and records a ghost frame. Cells are 20 px wide
	/// and 25 px tall, with u the column and v the row; when u0 is greater than u1 the width is
	/// negative, which mirrors the cell. Standing while facing right uses u0 6, u1 5, v0 2, v1 3,
	/// which becomes SetLowerLeftPixelAndDimensions(120, 74, -20, 25).
	/// </summary>
	private void				UpdatePlayerUV()
	{
		// The running index is m_AnimFrame times 10, wrapped to 0..7. For example 0.35 gives 3,
		// and 0.85 gives 8, which wraps to 0.
		int AnimFrame = (int)(m_AnimFrame * 10.0f);
		AnimFrame %= 8;

		// calc head offset
		bool bSimpleGround = m_bOnGround;
		// Ground contact lost under 0.034 s ago, about two frames, still counts as ground for
		// choosing the pose.
		if ( bSimpleGround == false && m_TimeSinceOnGround < 0.034f )
		{
			bSimpleGround = true;
		}
		
		if ( bSimpleGround == false )
		{
			// in air!
			if ( m_bSwimming == false )
			{
				// Airborne cells depend on vertical speed. Below -2.7 (rising, since jumps make
				// m_YV negative) gives cell 3, above 2.7 (falling) gives cell 5, and anything
				// between gives cell 4. Swimming keeps the running index for the swim cycle.
				if ( m_YV < -2.7f )
				{
					AnimFrame = 3;
				}
				else if ( m_YV > 2.7f )
				{
					AnimFrame = 5;
				}
				else
				{
					AnimFrame = 4;
				}
			}
		}
		else
		{
			// on ground!
			if ( Mathf.Abs( m_XV ) > 0.35f )
			{
				// Moving faster than 0.35 on the ground with no direction held uses fixed cell 1
				// instead of the running cycle.
				if ( m_bLRKeysPressed == false )
				{
					AnimFrame = 1;
				}
			}
			else
			{
				// 100 marks standing still and is handled by the standing branch, which comes
				// before the running arithmetic.
				AnimFrame = 100;
			}
		}
		
		// decode rect
		int u0 = 0;
		// u0/v0 and u1/v1 are opposite corners in sheet cells; every branch below assigns u1 and
		// v1 before they are used.
		int v0 = 0;
		
		int u1;
		int v1;
		
		// The branches run in priority order: dead, swimming, wall, rope, pushing, landing,
		// standing, then running. A dead body on the ground, outside lava and poison, uses column
		// 2 of row 3; in the air or in lava or poison it uses column 3. Facing right mirrors
		// either cell.
		if ( m_bKilled )
		{
			// dead frames
			if ( bSimpleGround && ( m_bInLavaPoison == false ) )
			{
				if ( m_bFacingRight )
				{
					u0 = 0x03;
					v0 = 0x03;
					
					u1 = u0 - 1;
					v1 = v0 + 1;
				}
				else
				{
					u0 = 0x02;
					v0 = 0x03;
					
					u1 = u0 + 1;
					v1 = v0 + 1;
				}
			}
			else
			{
				// flying through the air!
				if ( m_bFacingRight )
				{
					u0 = 0x04;
					v0 = 0x03;
					
					u1 = u0 - 1;
					v1 = v0 + 1;
				}
				else
				{
					u0 = 0x03;
					v0 = 0x03;
					
					u1 = u0 + 1;
					v1 = v0 + 1;
				}
			}
		}
		else
		if ( m_bSwimming )
		{
			// swimming
			if ( m_bFacingRight )
			{
				// Swimming cycles four cells of row 2 using AnimFrame & 3, so AnimFrame 6 gives
				// column 2, mirrored when facing right.
				u0 = 0x01 + ( AnimFrame & 0x03 );
				u1 = u0 - 1;
				
				v0 = 0x02;
				v1 = v0 + 1;
			}
			else
			{
				u0 = ( AnimFrame & 0x03 );
				u1 = u0 + 1;
				
				v0 = 0x02;
				v1 = v0 + 1;
			}
		}
		else
		if ( m_AttachedToWallTimer >= 0.0f )
		{
			// player's attached to a wall
			if ( m_bFacingRight == false )
			{
				// Wall sliding (timer not yet negative) uses column 0 of row 3, mirrored when
				// facing left. The rope branch below uses the same cell mirrored when facing
				// right.
				u0 = 0x01;
				v0 = 0x03;
				
				u1 = u0 - 1;
				v1 = v0 + 1;
			}
			else
			{
				u0 = 0x00;
				v0 = 0x03;
				
				u1 = u0 + 1;
				v1 = v0 + 1;
			}
		}
		else
		if ( m_bAttachedToRope )
		{	//dangling from the edge of a mega rope...
			if ( m_bFacingRight )
			{
				u0 = 0x01;
				v0 = 0x03;
				
				u1 = u0 - 1;
				v1 = v0 + 1;
			}
			else
			{
				u0 = 0x00;
				v0 = 0x03;
				
				u1 = u0 + 1;
				v1 = v0 + 1;
			}
		}
		else
		if ( m_PushingBlockTimer > 0.0f )
		{	// pushing a block!
			// Pushing alternates between columns 4 and 5 of row 0, switching every 1/8 s as
			// m_PushAnimFrame × 8 changes its lowest bit.
			int PushAnimFrame = (int)(m_PushAnimFrame * 8);
			PushAnimFrame &= 1;
			
			if ( m_bFacingRight )
			{
				u0 = 0x05 + PushAnimFrame;
				v0 = 0x00;
				
				u1 = u0 - 1;
				v1 = v0 + 1;
			}
			else
			{
				u0 = 0x04 + PushAnimFrame;
				v0 = 0x00;
				
				u1 = u0 + 1;
				v1 = v0 + 1;
			}
		}
		else
		if ( bSimpleGround && ( m_TimeOnGround < (1f / 8f) ) )
		{	// landing anim
			// The landing pose uses columns 4 to 5 of row 3 during the first 1/8 s on the ground.
			if ( m_bFacingRight == false )
			{
				u0 = 0x04;
				u1 = 0x05;

				v0 = 0x03;
				v1 = 0x04;
			}
			else
			{
				u0 = 0x05;
				u1 = 0x04;

				v0 = 0x03;
				v1 = 0x04;
			}
			
			// Outside the 0.041 to 0.082 s window the pose shifts one column right. A soft landing
			// gains 1/120 s per frame, so it shows the shifted cell for about 5 frames, the base
			// cell for 5, then the shifted cell again until 0.125 s. A hard landing starts at
			// 0.041 and gains 1/180 per frame, so it shows the base cell for about 7 frames first.
			if ( m_TimeOnGround < 0.041f || m_TimeOnGround > 0.082f )
			{
				u0 ++;
				u1 ++;
			}
		}
		else
		if ( AnimFrame == 100 )
		{	// standing on ground
			if ( m_bFacingRight == false )
			{
				// Standing still uses column 5 of row 2, mirrored when facing right.
				u0 = 0x05;
				u1 = u0 + 1;
				
				v0 = 0x02;
				v1 = v0 + 1;
			}
			else
			{
				u0 = 0x06;
				u1 = u0 - 1;
				
				v0 = 0x02;
				v1 = v0 + 1;
			}
		}
		else
		if ( m_bFacingRight == false )
		{
			// Running uses AnimFrame & 3 as the column and AnimFrame / 4 as the row, so frames 0
			// to 3 fill row 0 and frames 4 to 7 fill row 1. For example, AnimFrame 5 facing left
			// gives u0 1 and v0 1.
			u0 = ( AnimFrame & 0x03 );
			u1 = u0 + 1;
			
			v0 = ( AnimFrame / 4 );
			v1 = v0 + 1;
		}
		else
		{
			u0 = ( AnimFrame & 0x03 ) + 1;
			u1 = u0 - 1;
			
			v0 = ( AnimFrame / 4 );
			v1 = v0 + 1;
		}
		
		// While MosBeam reports the character hidden, the same origin is given with zero size, so
		// nothing is drawn.
		if ( m_MosBeam.IsMosVisible() )
		{
			m_RenderSprite.SetLowerLeftPixelAndDimensions(u0 * 20, v1 * 25-1, (u1 - u0) * 20, (v1 - v0)*25);
			
			foreach ( SimpleSprite addon in m_CostumeAddons )
			{
				addon.SetLowerLeftPixelAndDimensions(u0 * 20, v1 * 25-1, (u1 - u0) * 20, (v1 - v0)*25);
			}
		}
		else
		{
			m_RenderSprite.SetLowerLeftPixelAndDimensions(u0 * 20, v1 * 25-1, 0, 0 );
			
			foreach ( SimpleSprite addon in m_CostumeAddons )
			{
				addon.SetLowerLeftPixelAndDimensions(u0 * 20, v1 * 25-1, 0, 0 );
			}
		}
		
		// The water colour is rewritten only when the amount changed this step. A water tint of
		// 0.5 gives a colour halfway between white and the water colour.
		if ( m_LastWaterTintAmount != m_WaterTintAmount )
		{
			Color col = Color.Lerp( Color.white, new Color( 150.0f / 255.0f,156.0f / 255.0f, 160.0f / 255.0f ), m_WaterTintAmount );
			m_RenderSprite.SetColor( col );
		}	
		
		// The slime check runs second, so when both amounts changed, the slime colour is the one
		// left on the sprite.
		if ( m_LastSlimeTintAmount != m_SlimeTintAmount )
		{
			Color col = Color.Lerp( Color.white, new Color( 77.0f / 255.0f, 175.0f/ 255.0f, 67.0f / 255.0f ), m_SlimeTintAmount );
			m_RenderSprite.SetColor( col );
		}	
		
		// Ghost frames are recorded only while the game timer runs. The mirror flag passed is true
		// when the chosen cell is drawn mirrored, that is, when u1 is not greater than u0.
		if ( m_bGameTimerStarted && m_bGameTimerFinished == false )
		{
			m_GhostData.AddPosition(m_X, m_Y, u0, v0, u1 - u0 > 0 ? false : true, m_bGravityPositive );
		}
	}
	
	public bool IsKilled()
	{
		return m_bKilled;
	}
	
	public GhostData			GetGhostData()
	{
		return( m_GhostData );
	}
	
	public BBox GetBBox()
	{
		return m_BBox;
	}
		
	/// <summary>
	/// Starts the death sequence once; later calls do nothing while m_bKilled stays set, until
	/// Reset clears it. It records the death position and the smoothed camera speed, drops any rope
	/// and push, spawns crush or lava smoke, increments the matching death statistic and plays a
	/// sound. Lava and poison deaths also splash the water surface at the body centre.
	/// </summary>
	public void				SetPlayerKilled( eKilledReason Reason, DynamicComponent KillPlatform = null )
	{
		// When GetCTM returns 8192 the call does nothing, so no death, sound or statistic is
		// recorded.
		if ( SaveManager.instance.GetCTM() == 8192 )
			return;
		
		if ( m_bKilled == false )
		{
			m_bKilled = true;
			m_KilledTimer = 0;
			m_KilledReason = Reason;
			
			m_KilledPosX = m_X;
			m_KilledPosY = m_Y;
			m_KilledXV = m_CurCameraLookAheadXV;

            m_bAttachedToRope = false;
			m_PushingBlockTimer = 0;
			
			// Effects are placed relative to the sprite's world position, 18 px up for crushes or
			// 6 px up for lava, since world Y is -m_Y.
			Vector3 smokeOffset = new Vector3( 20,18,5 );
			GameObject fx = null;
			
			if ( m_KilledReason == eKilledReason.VerticalCrushAbove || 
				 m_KilledReason == eKilledReason.VerticalCrushBelow ||
				 m_KilledReason == eKilledReason.HorizontalCrushLeft ||
				 m_KilledReason == eKilledReason.HorizontalCrushRight )
			{
				fx = GamePrefabStore.instance.CreatePrefab( "pfbCrushFX", false );
			}
			
			if ( m_KilledReason == eKilledReason.Lava )
			{
				smokeOffset = new Vector3( 20,6,5 );
				fx = GamePrefabStore.instance.CreatePrefab( "pfbFXLavaSmokeFall", false );
			}

			float CollisionX = m_X + 20.0f;
			
			// Reasons without a case of their own, including both damage-block kinds, count as
			// enemy deaths with the plain death sound.
			switch ( Reason )
			{
				default:
				{
					SaveManager.instance.m_Stat_NumDeathsEnemy++;
					SoundFXManager.instance.PlaySound( "Death", 1.0f, true );
					break;
				}
				case eKilledReason.Lava:
				{
					SaveManager.instance.m_Stat_NumDeathsLava++;
					WaterSurface.instance.Splash( CollisionX, -10.0f );
					SoundFXManager.instance.PlaySound( "DeathLava", 1.0f, true );
					break;
				}
				case eKilledReason.Poison:
				{
					SaveManager.instance.m_Stat_NumDeathsPoison++;
					WaterSurface.instance.Splash( CollisionX, -10.0f );
					SoundFXManager.instance.PlaySound( "DeathPoison", 1.0f, true );
					break;
				}
				case eKilledReason.Water:
				{
					SaveManager.instance.m_Stat_NumDeathsWater++;
					SoundFXManager.instance.PlaySound( "DeathWater", 1.0f, true );
					break;
				}
				case eKilledReason.Slime:
				{
					SaveManager.instance.m_Stat_NumDeathsSlime++;
					SoundFXManager.instance.PlaySound( "DeathWater", 1.0f, true );
					break;
				}
				case eKilledReason.Gas:
				{
					SaveManager.instance.m_Stat_NumDeathsGas++;
					SoundFXManager.instance.PlaySound( "Death", 1.0f, true );
					break;
				}
				case eKilledReason.HorizontalCrushLeft:
				case eKilledReason.HorizontalCrushRight:
				case eKilledReason.VerticalCrushAbove:
				case eKilledReason.VerticalCrushBelow:
				{
					SaveManager.instance.m_Stat_NumDeathsCrushed++;
					SoundFXManager.instance.PlaySound( "DeathCrush", 1.0f, true );
					break;
				}
			}
			
			if ( fx != null )
			{
				fx.transform.position = m_GameObject.transform.position + smokeOffset;
			}
		}
	}

    /// <summary>
    /// Builds this frame's left, right and jump flags from the pad and CameraGUI.
    /// </summary>
    private void				UpdateInput()
	{
		// While MosBeam reports the character hidden, the flags keep their previous values instead
		// of being re-read.
		if ( m_MosBeam.IsMosVisible() == false )
			return;
		
		m_bLeftKeyDown = false;
		m_bRightKeyDown = false;
		m_bJumpKeyDown = false;
	
		// Left takes precedence: right is only read when left is not pressed.
		if ( playarea.instance.GetPadLeftPressed( false ) )
		{
			m_bLeftKeyDown = true;
		}
		else if ( playarea.instance.GetPadRightPressed( false ) )
		{
			m_bRightKeyDown = true;
		}

		if ( playarea.instance.GetPadJumpSelectPressed( false ) )
		{
			m_bJumpKeyDown = true;
		}
		
		// Pressing up also counts as jump.
		if ( playarea.instance.GetPadUpPressed( false ) )
		{
			m_bJumpKeyDown = true;
		}
		
		// CameraGUI receives the flags by reference and may change them after the pad has been
		// read.
		CameraGUI.instance.UpdateButtonPresses( ref m_bLeftKeyDown, ref m_bRightKeyDown, ref m_bJumpKeyDown );

		// Before the game timer starts, all input is dropped until one frame with nothing pressed
		// has been seen.
		if ( m_bGameTimerStarted == false )
		{
			if ( m_bJumpKeyDown == false && m_bLeftKeyDown == false && m_bRightKeyDown == false )
			{
				m_bAllButtonsClear = true;
			}
			
			if ( m_bAllButtonsClear == false )
			{
				m_bLeftKeyDown = m_bRightKeyDown = m_bJumpKeyDown = false;
			}
		}
	}

	/// <summary>
	/// Samples two points on the body's centre line to classify water, slime and web contact under
	/// normal gravity. The point 12.5 px above the feet is called High and the one about 26 px
	/// above is called Low. In water means either point is in water. Half water, which Update
	/// treats as being at the surface, means only the point nearer the feet is. Slime uses the same
	/// rule from foreground bit 12.
	/// </summary>
	private void				UpdateCollisionContacts_WaterSlime( Map BaseMap, float X, float Y, float SinkingGroundTimer, ref bool bInWater, ref bool bHalfWater, ref bool bInSlime, ref bool bHalfSlime, ref bool bInWeb )
	{
		bHalfWater		= false;
		bInWater		= false;
		
		bHalfSlime = false;
		bInSlime = false;
		bInWeb = false;
	
		bool High = false;
		bool Low = false;
		
		// Water is bit 2 (value 4) of the Water layer sample.
		if ( ( BaseMap.GetPoint( m_NearbyPlatforms, X + 19.0f, Y - 12.5f, eCollisionLayer.Water, 0 ) & 4 ) != 0 )
		{
			High = true;
		}
		else
		{
			High = false;
		}
		
		if ( ( BaseMap.GetPoint( m_NearbyPlatforms, X + 19.0f, Y - 26.0f, eCollisionLayer.Water, 0 ) & 4 ) != 0 )
		{
			Low = true;
		}
		else
		{
			Low = false;
		}
		
		if ( High || Low )
		{
			bInWater = true;
		}
		else
		{
			bInWater = false;
		}

		if ( High && !Low )
		{
			bHalfWater = true;
		}
		else
		{
			bHalfWater = false;
		}
		
		bool SlimeHigh = false;
		bool SlimeLow = false;
		
		bool WebHigh = false;
		bool WebLow = false;
		
		// One foreground sample at each height gives both slime (bit 12) and web (bit 13).
		uint P = BaseMap.GetPoint( m_NearbyPlatforms, X + 19.0f, Y - 12.5f, eCollisionLayer.Foreground, 0 );
		if ( ( P & ( 1<<12 ) ) != 0 )
		{
			SlimeHigh = true;
		}
		else
		{
			SlimeHigh = false;
		}
		
		if ( ( P & ( 1<<13 ) ) != 0 )
		{
			WebHigh = true;
		}
		else
		{
			WebHigh = false;
		}
		
		P = BaseMap.GetPoint( m_NearbyPlatforms, X + 19.0f, Y - 25.0f, eCollisionLayer.Foreground, 0 );
		if ( ( P & ( 1<<12 ) ) != 0 )
		{
			SlimeLow = true;
		}
		else
		{
			SlimeLow = false;
		}
		
		if ( ( P & ( 1<<13 ) ) != 0 )
		{
			WebLow = true;
		}
		else
		{
			WebLow = false;
		}
		
		if ( SlimeHigh || SlimeLow )
		{
			bInSlime = true;
		}
		else
		{
			bInSlime = false;
		}
		
		if ( SlimeHigh && !SlimeLow )
		{
			bHalfSlime = true;
		}
		else
		{
			bHalfSlime = false;
		}
		
		// Web contact needs both points, so brushing a web with only the feet or only the chest
		// does not count.
		if ( WebHigh && WebLow )
		{
			bInWeb = true;
		}
		else
		{
			bInWeb = false;
		}
	}
	
	/// <summary>
	/// Checks lava, poison and damage blocks under normal gravity. It reports a kill through the
	/// ref flags instead of killing directly, and Update applies it after fluid handling. Later
	/// checks overwrite KillReason, so poison wins over lava and a damage block wins over both.
	/// bInLavaPoison is only ever set true here, and the caller starts it false on each step.
	/// </summary>
	private void				UpdateCollisionContacts_Damage_LavaPoisonGeneral( Map BaseMap, ref bool bInLavaPoison, float X, float Y, ref bool bKilled, ref eKilledReason KillReason )
	{
		bKilled	= false;
	
		// Lava is bit 11 of the Lava layer at the body point 13 px above the feet; poison is bit
		// 10 of the Poison layer at the same point.
		uint P = BaseMap.GetPoint( m_NearbyPlatforms, X + 19.0f, Y - 13.0f, eCollisionLayer.Lava, 0 );
		if ( ( P & (1<<11) ) != 0 )
		{
			bKilled = true;
			KillReason = eKilledReason.Lava;
			bInLavaPoison = true;
		}
		
		P = BaseMap.GetPoint( m_NearbyPlatforms, X + 19.0f, Y - 13.0f, eCollisionLayer.Poison, 0 );
		if ( ( P & (1<<10) ) != 0 )
		{
			bKilled = true;
			KillReason = eKilledReason.Poison;
			bInLavaPoison = true;
		}
		
		// Damage stuff.
		P = BaseMap.GetPoint( m_NearbyPlatforms, X + 20.0f, Y - 2.5f, eCollisionLayer.Foreground, 0 );
		// A damage block at the feet (bit 4) kills. With bit 14 also set, the reason becomes an
		// impale: horizontal motion stops and, if the player was airborne last step, m_YV is eased
		// toward a small upward speed. For example, m_YV 5 eased toward -0.23 by 0.57 becomes
		// 2.02.
		if ( ( P & ( 1<<4 ) ) != 0 )
		{
			if ( ( P & ( 1<<14 ) ) != 0 )
			{
				m_XV = 0;
				
				if ( m_bOnGroundLastFrame == false )
				{
					// The second sample sits 5.5 px below the foot line, 2.5 above plus 8. If it
					// also has bit 14, m_YV eases toward -0.23; otherwise it eases toward -0.6.
					P = BaseMap.GetPoint( m_NearbyPlatforms, X + 20.0f, Y - 2.5f + 8, eCollisionLayer.Foreground, 0 );
					if ( ( P & ( 1<<14 ) ) != 0 )
					{
						m_YV = Mathf.Lerp( m_YV, -0.23f, 0.57f );
					}
					else
					{
						m_YV = Mathf.Lerp( m_YV, -0.6f, 0.585f );
					}
				}
				
				{
					bKilled = true;
					KillReason = eKilledReason.DamageBlockImpale;
				}
			}
			else
			{
				bKilled = true;
				KillReason = eKilledReason.DamageBlock;
			}
		}
		
		// A damage block at head height, 37.5 px above the feet, also kills.
		P = BaseMap.GetPoint( m_NearbyPlatforms, X + 20.0f, Y - 37.5f, eCollisionLayer.Foreground, 0 );
		if ( ( P & ( 1<<4 ) ) != 0 )
		{
			bKilled = true;
			KillReason = eKilledReason.DamageBlock;
			
		}
	}
	
	/// <summary>
	/// Probes the map around the player under normal gravity and fills the contact outputs. Three
	/// foot columns give ground, surface height, slope angle and slide direction. Three head probes
	/// give the roof, and three heights on each side give walls. The outputs also cover the
	/// platforms involved and the bounce, mud and conveyor flags. GroundSlideDir, SlideGroundPoint,
	/// LeftPoint, RightPoint and HeadPoint keep the caller's values unless set here. The pass can
	/// also kill the player through a crush.
	/// </summary>
	private void				UpdateCollisionContacts_GroundWallCeiling( Map BaseMap, float X, float Y, float SinkingGroundTimer, ref bool bTouchingBounceBlock, ref bool bTouchingMudBlock, ref bool bGrippingMudBlock, ref int CurTouchingConveyor, 
			ref bool bEndPoint, ref bool bTouchingGround, 
			ref bool bTouchingLeftWall, ref bool bTouchingRightWall, ref bool bTouchingRoof,
			ref float GroundPoint, ref bool bGroundRaycastSuccessful, ref float LeftPoint, ref float RightPoint, ref uint ContactType,
			ref float HeadPoint,
			ref uint GroundSlideDir, ref bool bSliding, ref float SlideGroundPoint, ref float SlideAngle, ref DynamicComponent CurrentPlatform, ref DynamicComponent CurrentSidePlatform, ref DynamicComponent CurrentRoofPlatform )
	{
		bTouchingBounceBlock = false;
		bTouchingMudBlock = false;
		bGrippingMudBlock = false;
		CurTouchingConveyor = 0;

		bTouchingGround = false;

		bTouchingLeftWall = false;
		bTouchingRightWall = false;
		bTouchingRoof = false;
		bEndPoint = false;
		bSliding = false;
		SlideAngle = 0;
		
		CurrentPlatform = null;
		CurrentSidePlatform = null;
		CurrentRoofPlatform = null;
		
		bGroundRaycastSuccessful = false;
		
		DynamicComponent CurHitPlatformLeft = null;
		DynamicComponent CurHitPlatformRight = null;
	
		
		// this performs a bunch of ray tests to detect if the player touches the ground, roof, or walls.
		uint P;
		DynamicComponent Comp = null;

		// Bit 1 marks solid contact. Each foot probe that hits updates the platform, so the last
		// probe that hits decides CurrentPlatform. Bit 6 flags bounce, bit 7 mud, bit 8 a conveyor
		// of -1 and bit 9 a conveyor of 1.
		P = BaseMap.GetPoint( m_NearbyPlatforms, X + 14.0f, Y, ref Comp , eCollisionLayer.Foreground, null, SinkingGroundTimer );
		if ( ( P & ( 1<<1 ) ) != 0 )
		{
			bTouchingGround = true;
			
			CurrentPlatform = Comp;
			
			if ( ( P & (1<<6) ) != 0 )	// bounce block?
			{
				bTouchingBounceBlock = true;
			}
			if ( ( P & (1<<7) ) != 0 )	// mud block?
			{
				bTouchingMudBlock = true;
			}
			if ( ( P & (1<<8) ) != 0 )	// conveyor block?
			{
				CurTouchingConveyor = -1;
			}
			if ( ( P & (1<<9) ) != 0 )	// conveyor block?
			{
				CurTouchingConveyor = 1;
			}
		}
		
		P = BaseMap.GetPoint( m_NearbyPlatforms, X + 20.0f, Y, ref Comp, eCollisionLayer.Foreground, null, SinkingGroundTimer );
		if ( ( P & ( 1<<1 ) ) != 0 )
		{
			bTouchingGround = true;
			
			CurrentPlatform = Comp;
			
			if ( ( P & (1<<6) ) != 0 )	// bounce block?
			{
				bTouchingBounceBlock = true;
			}
			if ( ( P & (1<<7) ) != 0 )	// mud block?
			{
				bTouchingMudBlock = true;
			}
			if ( ( P & (1<<8) ) != 0 )	// conveyor block?
			{
				CurTouchingConveyor = -1;
			}
			if ( ( P & (1<<9) ) != 0 )	// conveyor block?
			{
				CurTouchingConveyor = 1;
			}
		}
		
		P = BaseMap.GetPoint( m_NearbyPlatforms, X + 26.0f, Y, ref Comp, eCollisionLayer.Foreground, null, SinkingGroundTimer );
		if ( ( P & ( 1<<1 ) ) != 0 )
		{
			bTouchingGround = true;
			
			CurrentPlatform = Comp;
			
			if ( ( P & (1<<6) ) != 0 )	// bounce block?
			{
				bTouchingBounceBlock = true;
			}
			if ( ( P & (1<<7) ) != 0 )	// mud block?
			{
				bTouchingMudBlock = true;
			}
			if ( ( P & (1<<8) ) != 0 )	// conveyor block?
			{
				CurTouchingConveyor = -1;
			}
			if ( ( P & (1<<9) ) != 0 )	// conveyor block?
			{
				CurTouchingConveyor = 1;
			}
		}
		
		// hide touching-ground if falling.
		if ( m_YV < 0 )
		{
			// Jumps set m_YV negative, so this drops ground contact while moving up; a fresh jump
			// is not pulled back onto the surface it just left.
			bTouchingGround = false;
		}
		
		// ContactType holds the raw flags of the X+26 foot probe, the last one taken.
		ContactType = P;
		
		GroundPoint = Y;
		if ( bTouchingGround )
		{
			float GroundLeft = Y;
			float GroundPointHit = Y;
			float GroundRight = Y;
			
			int groundTriangleCheckCount = 0;

			bool CheckDone = false;
			// Each foot column is scanned one pixel at a time from 10 px above the feet to 25 px
			// below, stopping at the first bit-1 sample. A column with no hit reports Y+25. For
			// example, ground 4 px above the feet at X+14 gives GroundLeft = Y-4.
			int Test = -10;
			do
			{
				float ControlPoint = Y + Test;
				
				P = BaseMap.GetPoint( m_NearbyPlatforms, X + 14.0f, ControlPoint, ref Comp, eCollisionLayer.Foreground, null, SinkingGroundTimer );
				if ( ( P & ( 1<<1 ) ) != 0 )
				{
					GroundLeft = ControlPoint;
					CheckDone = true;
					groundTriangleCheckCount++;
				}
				
				Test++;
				if ( Test > 25 )
				{
					GroundLeft = ControlPoint;
					CheckDone = true;
				}
			}
			while ( CheckDone == false );
			
			CheckDone = false;
			Test = -10;
			do
			{
				float ControlPoint = Y + Test;
				
				P = BaseMap.GetPoint( m_NearbyPlatforms, X + 20.0f, ControlPoint, ref Comp, eCollisionLayer.Foreground, null, SinkingGroundTimer );
				if ( ( P & ( 1<<1 ) ) != 0 )
				{
					GroundPointHit = ControlPoint;
					CheckDone = true;
					groundTriangleCheckCount++;
				}

				Test++;
				if ( Test > 25 )
				{
					GroundPointHit = ControlPoint;
					CheckDone = true;
				}
			}
			while ( CheckDone == false );

			CheckDone = false;
			Test = -10;
			do
			{
				float ControlPoint = Y + Test;

				P = BaseMap.GetPoint( m_NearbyPlatforms, X + 26.0f, ControlPoint, ref Comp, eCollisionLayer.Foreground, null, SinkingGroundTimer );
				if ( ( P & ( 1<<1 ) ) != 0 )
				{
					GroundRight = ControlPoint;
					CheckDone = true;
					groundTriangleCheckCount++;
				}

				Test++;
				if ( Test > 25 )
				{
					GroundRight = ControlPoint;
					CheckDone = true;
				}
			}
			while ( CheckDone == false );

			// The highest of the three surfaces (smallest Y) becomes the ground point, so the
			// player stands on the tallest column.
			float GroundPoint1 = Mathf.Min( GroundLeft, GroundPointHit );
			GroundPoint1 = Mathf.Min( GroundRight, GroundPoint1 );

			// The climb values compare the middle column with each side. A positive value means
			// the middle surface is lower on screen than that side.
			m_LeftClimb = GroundPointHit - GroundLeft;
			m_RightClimb = GroundPointHit - GroundRight;

			// The slope angle comes from the 12 px span between the outer columns. Flat ground
			// gives atan2(0, -1) = 180°, which becomes 0. A right side 12 px lower gives
			// atan2(0.707, -0.707) = 135°, which becomes 45.
			Vector2 Dir = new Vector2( 12, GroundRight - GroundLeft );
			Dir.Normalize();
			SlideAngle = Mathf.Atan2( Dir.y, -Dir.x );
			SlideAngle = -( SlideAngle * Mathf.Rad2Deg ) + 180;
			
			// The angle is kept only when all three columns hit ground, so a ledge edge reads as
			// flat.
			if ( groundTriangleCheckCount < 3 )
			{
				SlideAngle = 0;
			}
			
			// Sliding needs a steep descent: the middle surface at least 9 px below the left, and
			// the right at least 9 px below the middle. For example, surfaces at Y-5, Y+5 and Y+15
			// give climbs of 10 and -10, so the player slides right toward Y+15.
			if ( ( m_LeftClimb > 0 ) && ( m_LeftClimb > 9 ) && ( m_RightClimb < -9 ) )
			{
				bSliding = true;
				GroundSlideDir = 1;
				SlideGroundPoint = GroundRight;
			}

			if ( ( m_RightClimb > 0 ) && ( m_RightClimb > 9 ) && ( m_LeftClimb < -9 ) )
			{
				bSliding = true;
				GroundSlideDir = 0;
				SlideGroundPoint = GroundLeft;
			}
			
			GroundPoint = GroundPoint1;

		}
		else
		{
			float GroundLeft = Y;
			float GroundPointHit = Y;
			float GroundRight = Y;

			int groundTriangleCheckCount = 0;

			// Not touching ground: each column is scanned from 1 to 24 px below the feet, and
			// bGroundRaycastSuccessful is set if any column hits. Columns that miss stay at Y and
			// the minimum is taken, so GroundPoint moves below the feet only when all three
			// columns found ground.
			for ( int Test = 1; Test < 25; Test++ )
			{
				float ControlPoint = Y + Test;

				P = BaseMap.GetPoint( m_NearbyPlatforms, X + 14.0f, ControlPoint, ref Comp, eCollisionLayer.Foreground, null, SinkingGroundTimer );
				if ( ( P & ( 1<<1 ) ) != 0 )
				{
					GroundLeft = ControlPoint;
					bGroundRaycastSuccessful = true;
					groundTriangleCheckCount++;
					break;
				}
			}

			for ( int Test = 1; Test < 25; Test++ )
			{
				float ControlPoint = Y + Test;

				P = BaseMap.GetPoint( m_NearbyPlatforms, X + 20.0f, ControlPoint, ref Comp, eCollisionLayer.Foreground, null, SinkingGroundTimer );
				if ( ( P & ( 1<<1 ) ) != 0 )
				{
					GroundPointHit = ControlPoint;
					bGroundRaycastSuccessful = true;
					groundTriangleCheckCount++;
					break;
				}
			}
			
			for ( int Test = 1; Test < 25; Test++ )
			{
				float ControlPoint = Y + Test;

				P = BaseMap.GetPoint( m_NearbyPlatforms, X + 26.0f, ControlPoint, ref Comp, eCollisionLayer.Foreground, null, SinkingGroundTimer );
				if ( ( P & ( 1<<1 ) ) != 0 )
				{
					GroundRight = ControlPoint;
					bGroundRaycastSuccessful = true;
					groundTriangleCheckCount++;
					break;
				}
			}

			float GroundPoint1 = Mathf.Min( GroundLeft, GroundPointHit );
			GroundPoint1 = Mathf.Min( GroundRight, GroundPoint1 );

			GroundPoint = GroundPoint1;
			
			Vector2 Dir = new Vector2( 12, GroundRight - GroundLeft );
			Dir.Normalize();
			SlideAngle = Mathf.Atan2( Dir.y, -Dir.x );
			SlideAngle = -( SlideAngle * Mathf.Rad2Deg ) + 180;
			
			if ( groundTriangleCheckCount < 3 )
			{
				SlideAngle = 0;
			}
		}

		// Roof probes at head height, 37 px above the feet, try X+19, then X+15, then X+23,
		// stopping at the first hit. A hit with bit 3 set does not count as a roof.
		P = BaseMap.GetPoint( m_NearbyPlatforms, X + 19.0f, Y - 37.0f, ref CurrentRoofPlatform, eCollisionLayer.Foreground, null, 0 );
		if ( ( P & ( 1<<1 ) ) != 0 )
		{
			if ( ( P & ( 1<<3 ) ) == 0 )
			{
				bTouchingRoof = true;
				
				// HeadPoint is found by stepping the foot line from Y+1 to Y+24 until the sample
				// 37 px above has bit 0 set. If no sample qualifies, HeadPoint keeps the caller's
				// value.
				for ( int Test = 1; Test < 25; Test++ )
				{
					float ControlPoint = Y + Test;
					
					P = BaseMap.GetPoint( m_NearbyPlatforms, X + 19.0f, ControlPoint - 37, eCollisionLayer.Foreground, 0 );
					if ( ( P & ( 1<<0 ) ) != 0 )
					{
						HeadPoint = ControlPoint;
						break;
					}
				}
			}
		}
		
		if ( bTouchingRoof == false )
		{
			P = BaseMap.GetPoint( m_NearbyPlatforms, X + 15.0f, Y - 37.0f, ref CurrentRoofPlatform, eCollisionLayer.Foreground, null, 0 );
			if ( ( P & ( 1<<1 ) ) != 0 )
			{
				if ( ( P & ( 1<<3 ) ) == 0 )
				{
					bTouchingRoof = true;
					
					for ( int Test = 1; Test < 25; Test++ )
					{
						float ControlPoint = Y + Test;
						
						P = BaseMap.GetPoint( m_NearbyPlatforms, X + 15.0f, ControlPoint - 37, eCollisionLayer.Foreground, 0 );
						if ( ( P & ( 1<<0 ) ) != 0 )
						{
							HeadPoint = ControlPoint;
							break;
						}
					}
				}
			}
		}
		
		if ( bTouchingRoof == false )
		{
			P = BaseMap.GetPoint( m_NearbyPlatforms, X + 23.0f, Y - 37.0f, ref CurrentRoofPlatform, eCollisionLayer.Foreground, null, 0 );
			if ( ( P & ( 1<<1 ) ) != 0 )
			{
				if ( ( P & ( 1<<3 ) ) == 0 )
				{
					bTouchingRoof = true;

					for ( int Test = 1; Test < 25; Test++ )
					{
						float ControlPoint = Y + Test;

						P = BaseMap.GetPoint( m_NearbyPlatforms, X + 23.0f, ControlPoint - 37, eCollisionLayer.Foreground, 0 );
						if ( ( P & ( 1<<0 ) ) != 0 )
						{
							HeadPoint = ControlPoint;
							break;
						}
					}
				}
			}
		}
		
		// we adjust the hit test wall positions depending on whether we're sitting down, swimming, or something else.
		
		float WallY = GroundPoint;
		// Walls are probed relative to the ground point, or to the head point when under a roof,
		// so the wall samples follow the position the body will be snapped to.
		if ( bTouchingRoof )
		{
			WallY = HeadPoint;
		}
		
		// Wall probes sit 10 and 30 px right of m_X, which is 10 px either side of the body
		// centre. Swimming or being dead widens this to 0 and 40.
		float HitTestOffset_Left = 10;
		float HitTestOffset_Right = 30;
		
		// swimming?
		if ( m_bSwimming )
		{
			HitTestOffset_Left = 0;
			HitTestOffset_Right = 40;
		}

		// does player have an extended death animation?
		if ( m_bKilled )
		{
			HitTestOffset_Left = 0;
			HitTestOffset_Right = 40;
		}

		// check for walls.
		P = BaseMap.GetPoint( m_NearbyPlatforms, X + HitTestOffset_Left, WallY - 32.0f, ref CurHitPlatformLeft, eCollisionLayer.Foreground, null, 0 );
		// Each side tries heights of 32, 19 and 15 px above WallY and stops at the first solid hit
		// without bit 3. A mud flag on any wall hit sets bGrippingMudBlock.
		if ( ( P & ( 1<<1 ) ) != 0 )
		{
			if ( ( P & ( 1<<3 ) ) == 0 )
			{
				if ( ( P & (1<<7) ) != 0 )	// mud block?
				{
					bGrippingMudBlock = true;
				}
				
				bTouchingLeftWall = true;
			}
		}
		
		// try a series of different heights for player contact with walls.
		if ( bTouchingLeftWall == false )
		{
			P = BaseMap.GetPoint( m_NearbyPlatforms, X + HitTestOffset_Left, WallY - 19.0f, ref CurHitPlatformLeft, eCollisionLayer.Foreground, null, 0 );
			if ( ( P & ( 1<<1 ) ) != 0 )
			{
				if ( ( P & ( 1<<3 ) ) == 0 )
				{
					if ( ( P & (1<<7) ) != 0 )	// mud block?
					{
						bGrippingMudBlock = true;
					}
					
					bTouchingLeftWall = true;
				}
			}
		}
		
		if ( bTouchingLeftWall == false )
		{
			P = BaseMap.GetPoint( m_NearbyPlatforms, X + HitTestOffset_Left, WallY - 15.0f, ref CurHitPlatformLeft, eCollisionLayer.Foreground, null, 0 );
			if ( ( P & ( 1<<1 ) ) != 0 )
			{
				if ( ( P & ( 1<<3 ) ) == 0 )
				{
					if ( ( P & (1<<7) ) != 0 )	// mud block?
					{
						bGrippingMudBlock = true;
					}
					
					bTouchingLeftWall = true;
				}
			}
		}
		
		P = BaseMap.GetPoint( m_NearbyPlatforms, X + HitTestOffset_Right, WallY - 32.0f, ref CurHitPlatformRight, eCollisionLayer.Foreground, null, 0 );
		if ( ( P & ( 1<<1 ) ) != 0 )
		{
			if ( ( P & ( 1<<3 ) ) == 0 )
			{
				if ( ( P & (1<<7) ) != 0 )	// mud block?
				{
					bGrippingMudBlock = true;
				}
				
				bTouchingRightWall = true;
			}
		}
		
		if ( bTouchingRightWall == false )
		{
			P = BaseMap.GetPoint( m_NearbyPlatforms, X + HitTestOffset_Right, WallY - 19.0f, ref CurHitPlatformRight, eCollisionLayer.Foreground, null, 0 );
			if ( ( P & ( 1<<1 ) ) != 0 )
			{
				if ( ( P & ( 1<<3 ) ) == 0 )
				{
					if ( ( P & (1<<7) ) != 0 )	// mud block?
					{
						bGrippingMudBlock = true;
					}
					
					bTouchingRightWall = true;
				}
			}
		}
		
		if ( bTouchingRightWall == false )
		{
			P = BaseMap.GetPoint( m_NearbyPlatforms, X + HitTestOffset_Right, WallY - 15.0f, ref CurHitPlatformRight, eCollisionLayer.Foreground, null, 0 );
			if ( ( P & ( 1<<1 ) ) != 0 )
			{
				if ( ( P & ( 1<<3 ) ) == 0 )
				{
					if ( ( P & (1<<7) ) != 0 )	// mud block?
					{
						bGrippingMudBlock = true;
					}
					
					bTouchingRightWall = true;
				}
			}
		}
		
		// The left wall's platform is preferred as the side platform when both sides report one.
		if ( CurHitPlatformLeft != null )
		{
			CurrentSidePlatform = CurHitPlatformLeft;
		}
		else
		{
			CurrentSidePlatform = CurHitPlatformRight;
		}
		
		// use a new raycast here to go a bit further so we can get the wall hit point.
		if ( bTouchingLeftWall )
		{
			// LeftPoint is found by stepping the probe right from X+1 to X+24 at the 15 px height
			// until bit 0 is set, then backing off one pixel; if nothing is found it stays X.
			// RightPoint mirrors this toward the left.
			LeftPoint = X;
			for ( int Test = 1; Test < 25; Test++ )
			{
				float ControlPoint = X + Test;
				
				P = BaseMap.GetPoint( m_NearbyPlatforms, ControlPoint + HitTestOffset_Left, WallY - 15.0f, eCollisionLayer.Foreground, 0 );
				if ( ( P & ( 1<<0 ) ) != 0 )
				{
					LeftPoint = ControlPoint - 1;
					break;
				}
			}
		}
		
		if ( bTouchingRightWall )
		{
			RightPoint = X;
			for ( int Test = 1; Test < 25; Test++ )
			{
				float ControlPoint = X - Test;

				P = BaseMap.GetPoint( m_NearbyPlatforms, ControlPoint + HitTestOffset_Right, WallY - 15.0f, eCollisionLayer.Foreground, 0 );
				if ( ( P & ( 1<<0 ) ) != 0 )
				{
					RightPoint = ControlPoint + 1;
					break;
				}
			}
		}
		
		// this is for dying...

		// if the collection didn't detect any legit platform objects, that means that the detection was hitting a map contact polygon, it doesnt
		// even know about the dynamic bits.	
		if ( bTouchingLeftWall )
		{
			// A crush needs both walls touched, contact positions that differ and are under 15
			// apart, and a dynamic component on at least one side. Under normal gravity those
			// components must also be non-pushable. For example, LeftPoint 110 and RightPoint 100
			// are 10 apart, so a non-pushable platform on either side crushes.
			if ( bTouchingRightWall )
			{
				if ( m_bKilled == false )
				{
					if ( LeftPoint != RightPoint )
					{
						float Dist = Mathf.Abs( LeftPoint - RightPoint );
						if ( Dist < 15 )
						{
							{
								// Only a lone right-side platform reports HorizontalCrushRight; a
								// left-side or two-sided crush reports HorizontalCrushLeft.
								if ( CurHitPlatformLeft == null && CurHitPlatformRight != null )
								{
									if ( CurHitPlatformRight.IsPushable() == false )
									{
										SetPlayerKilled( eKilledReason.HorizontalCrushRight );
									}
								}
								
								if ( CurHitPlatformLeft != null && CurHitPlatformRight == null )
								{
									if ( CurHitPlatformLeft.IsPushable() == false )
									{
										SetPlayerKilled( eKilledReason.HorizontalCrushLeft );
									}
								}
								
								if ( CurHitPlatformLeft != null && CurHitPlatformRight != null )
								{
									if ( ( CurHitPlatformLeft.IsPushable() == false ) && ( CurHitPlatformRight.IsPushable() == false ) )
									{
										SetPlayerKilled( eKilledReason.HorizontalCrushLeft );
									}
								}
								
							}
						}
					}
				}
			}
		}
		
		if ( bTouchingGround )
		{
			if ( bTouchingRoof )
			{
				if ( m_bKilled == false )
				{
					// A vertical crush needs |37 - gap| under 28, where the gap is between the
					// ground and head foot-lines, so the gap must lie strictly between 9 and 65. A
					// gap of 20 gives 17. A roof platform alone or both platforms report
					// VerticalCrushAbove; a floor platform alone reports VerticalCrushBelow.
					float HeadHeightDelta = Mathf.Abs( 37 - Mathf.Abs( HeadPoint - GroundPoint ) );
					if ( HeadHeightDelta < 28 )
					{
						{
							if ( CurrentPlatform == null && CurrentRoofPlatform != null )
							{
								SetPlayerKilled( eKilledReason.VerticalCrushAbove, CurrentPlatform );
							}
						
							if ( CurrentPlatform != null && CurrentRoofPlatform == null )
							{
								SetPlayerKilled( eKilledReason.VerticalCrushBelow, CurrentPlatform );
							}
							
							if ( CurrentPlatform != null && CurrentRoofPlatform != null )
							{
								SetPlayerKilled( eKilledReason.VerticalCrushAbove, CurrentPlatform );
							}
						}						
					}
				}
			}
		}
	}

	/// <summary>
	/// Inverted-gravity form of UpdateCollisionContacts_WaterSlime with the same water, slime and
	/// web rules. It samples 12.5 and 25 px on the larger-Y side of the foot line, where the body
	/// extends when inverted.
	/// </summary>
	private void				UpdateCollisionContacts_WaterSlime_NegativeGravity( Map BaseMap, float X, float Y, float SinkingGroundTimer,
			ref bool bInWater, ref bool bHalfWater, 
			ref bool bInSlime, ref bool bHalfSlime, ref bool bInWeb )
	{
		bHalfWater		= false;
		bInWater		= false;
		
		bHalfSlime = false;
		bInSlime = false;
		bInWeb = false;
	
		bool High = false;
		bool Low = false;
		
		if ( ( BaseMap.GetPoint( m_NearbyPlatforms, X + 19.0f, Y + 12.5f, eCollisionLayer.Water, 0 ) & 4 ) != 0 )
		{
			High = true;
		}
		else
		{
			High = false;
		}
		
		if ( ( BaseMap.GetPoint( m_NearbyPlatforms, X + 19.0f, Y + 25.0f, eCollisionLayer.Water, 0 ) & 4 ) != 0 )
		{
			Low = true;
		}
		else
		{
			Low = false;
		}
		
		if ( High || Low )
		{
			bInWater = true;
		}
		else
		{
			bInWater = false;
		}

		if ( High && !Low )
		{
			bHalfWater = true;
		}
		else
		{
			bHalfWater = false;
		}
		
		bool SlimeHigh = false;
		bool SlimeLow = false;
		
		bool WebHigh = false;
		bool WebLow = false;
		
		uint P = BaseMap.GetPoint( m_NearbyPlatforms, X + 19.0f, Y + 12.5f, eCollisionLayer.Foreground, 0 );
		if ( ( P & ( 1<<12 ) ) != 0 )
		{
			SlimeHigh = true;
		}
		else
		{
			SlimeHigh = false;
		}
		
		if ( ( P & ( 1<<13 ) ) != 0 )
		{
			WebHigh = true;
		}
		else
		{
			WebHigh = false;
		}
		
		P = BaseMap.GetPoint( m_NearbyPlatforms, X + 19.0f, Y + 25.0f, eCollisionLayer.Foreground, 0 );
		if ( ( P & ( 1<<12 ) ) != 0 )
		{
			SlimeLow = true;
		}
		else
		{
			SlimeLow = false;
		}
		
		if ( ( P & ( 1<<13 ) ) != 0 )
		{
			WebLow = true;
		}
		else
		{
			WebLow = false;
		}
		
		if ( SlimeHigh || SlimeLow )
		{
			bInSlime = true;
		}
		else
		{
			bInSlime = false;
		}
		
		if ( SlimeHigh && !SlimeLow )
		{
			bHalfSlime = true;
		}
		else
		{
			bHalfSlime = false;
		}
		
		if ( WebHigh && WebLow )
		{
			bInWeb = true;
		}
		else
		{
			bInWeb = false;
		}
	}
	
	/// <summary>
	/// Inverted-gravity form of the damage check: the lava, poison and damage samples sit on the
	/// larger-Y side of the feet, and later checks again overwrite KillReason.
	/// </summary>
	private void				UpdateCollisionContacts_Damage_LavaPoisonGeneral_NegativeGravity( Map BaseMap, ref bool bInLavaPoison, float X, float Y, ref bool bKilled, ref eKilledReason KillReason )
	{
		bKilled	= false;
	
		uint P = BaseMap.GetPoint( m_NearbyPlatforms, X + 19.0f, Y + 13.0f, eCollisionLayer.Lava, 0 );
		if ( ( P & (1<<11) ) != 0 )
		{
			bKilled = true;
			KillReason = eKilledReason.Lava;
			bInLavaPoison = true;
		}
		
		P = BaseMap.GetPoint( m_NearbyPlatforms, X + 19.0f, Y + 13.0f, eCollisionLayer.Poison, 0 );
		if ( ( P & (1<<10) ) != 0 )
		{
			bKilled = true;
			KillReason = eKilledReason.Poison;
			bInLavaPoison = true;
		}
		
		// Damage stuff.
		P = BaseMap.GetPoint( m_NearbyPlatforms, X + 20.0f, Y + 2.5f, eCollisionLayer.Foreground, 0 );
		if ( ( P & ( 1<<4 ) ) != 0 )
		{
			if ( ( P & ( 1<<14 ) ) != 0 )
			{
				m_XV = 0;
				
				if ( m_bOnGroundLastFrame == false )
				{
					P = BaseMap.GetPoint( m_NearbyPlatforms, X + 20.0f, Y - 2.5f + 8, eCollisionLayer.Foreground, 0 );
					if ( ( P & ( 1<<14 ) ) != 0 )
					{
						m_YV = Mathf.Lerp( m_YV, -0.23f, 0.57f );
					}
					else
					{
						m_YV = Mathf.Lerp( m_YV, -0.6f, 0.585f );
					}
				}
				
				{
					bKilled = true;
					KillReason = eKilledReason.DamageBlockImpale;
				}
			}
			else
			{
				bKilled = true;
				KillReason = eKilledReason.DamageBlock;
			}
		}
		
		P = BaseMap.GetPoint( m_NearbyPlatforms, X + 20.0f, Y + 37.5f, eCollisionLayer.Foreground, 0 );
		if ( ( P & ( 1<<4 ) ) != 0 )
		{
			bKilled = true;
			KillReason = eKilledReason.DamageBlock;
			
		}
	}
	
	/// <summary>
	/// Inverted-gravity form of UpdateCollisionContacts_GroundWallCeiling. Foot scans run toward
	/// smaller Y, the ground point is the largest Y found, and roof and wall probes sit on the
	/// larger-Y side. No slope angle is computed, so SlideAngle stays 0. Its horizontal crush kills
	/// whenever a dynamic component is on either side, without the pushable test used under normal
	/// gravity.
	/// </summary>
	private void				UpdateCollisionContacts_GroundWallCeiling_NegativeGravity( Map BaseMap, float X, float Y, float SinkingGroundTimer, ref bool bTouchingBounceBlock, ref bool bTouchingMudBlock, ref bool bGrippingMudBlock, ref int CurTouchingConveyor, 
			ref bool bEndPoint, ref bool bTouchingGround, 
			ref bool bTouchingLeftWall, ref bool bTouchingRightWall, 
			ref bool bTouchingRoof,
			ref float GroundPoint, ref bool bGroundRaycastSuccessful, ref float LeftPoint, ref float RightPoint, ref uint ContactType,
			ref float HeadPoint,
			ref uint GroundSlideDir, ref bool bSliding, ref float SlideGroundPoint, ref float SlideAngle, ref DynamicComponent CurrentPlatform, ref DynamicComponent CurrentSidePlatform, ref DynamicComponent CurrentRoofPlatform )
	{
		bTouchingBounceBlock = false;
		bTouchingMudBlock = false;
		bGrippingMudBlock = false;
		CurTouchingConveyor = 0;

		bTouchingGround = false;

		bTouchingLeftWall = false;
		bTouchingRightWall = false;
		bTouchingRoof = false;
		bEndPoint = false;
		bSliding = false;
		SlideAngle = 0;
		
		CurrentPlatform = null;
		CurrentSidePlatform = null;
		CurrentRoofPlatform = null;
		
		bGroundRaycastSuccessful = false;
		
		DynamicComponent CurHitPlatformLeft = null;
		DynamicComponent CurHitPlatformRight = null;
	
		
		// this performs a bunch of ray tests to detect if the player touches the ground, roof, or walls.
		uint P;
		DynamicComponent Comp = null;

		P = BaseMap.GetPoint( m_NearbyPlatforms, X + 14.0f, Y, ref Comp , eCollisionLayer.Foreground, null, SinkingGroundTimer );
		if ( ( P & ( 1<<1 ) ) != 0 )
		{
			bTouchingGround = true;
			
			CurrentPlatform = Comp;
			
			if ( ( P & (1<<6) ) != 0 )	// bounce block?
			{
				bTouchingBounceBlock = true;
			}
			if ( ( P & (1<<7) ) != 0 )	// mud block?
			{
				bTouchingMudBlock = true;
			}
			if ( ( P & (1<<8) ) != 0 )	// conveyor block?
			{
				CurTouchingConveyor = -1;
			}
			if ( ( P & (1<<9) ) != 0 )	// conveyor block?
			{
				CurTouchingConveyor = 1;
			}
		}
		
		P = BaseMap.GetPoint( m_NearbyPlatforms, X + 20.0f, Y, ref Comp, eCollisionLayer.Foreground, null, SinkingGroundTimer );
		if ( ( P & ( 1<<1 ) ) != 0 )
		{
			bTouchingGround = true;
			
			CurrentPlatform = Comp;
			
			if ( ( P & (1<<6) ) != 0 )	// bounce block?
			{
				bTouchingBounceBlock = true;
			}
			if ( ( P & (1<<7) ) != 0 )	// mud block?
			{
				bTouchingMudBlock = true;
			}
			if ( ( P & (1<<8) ) != 0 )	// conveyor block?
			{
				CurTouchingConveyor = -1;
			}
			if ( ( P & (1<<9) ) != 0 )	// conveyor block?
			{
				CurTouchingConveyor = 1;
			}
		}
		
		P = BaseMap.GetPoint( m_NearbyPlatforms, X + 26.0f, Y, ref Comp, eCollisionLayer.Foreground, null, SinkingGroundTimer );
		if ( ( P & ( 1<<1 ) ) != 0 )
		{
			bTouchingGround = true;
			
			CurrentPlatform = Comp;
			
			if ( ( P & (1<<6) ) != 0 )	// bounce block?
			{
				bTouchingBounceBlock = true;
			}
			if ( ( P & (1<<7) ) != 0 )	// mud block?
			{
				bTouchingMudBlock = true;
			}
			if ( ( P & (1<<8) ) != 0 )	// conveyor block?
			{
				CurTouchingConveyor = -1;
			}
			if ( ( P & (1<<9) ) != 0 )	// conveyor block?
			{
				CurTouchingConveyor = 1;
			}
		}
		
		// hide touching-ground if falling.
		if ( m_YV < 0 )
		{
			bTouchingGround = false;
		}
		
		ContactType = P;
		
		GroundPoint = Y;
		if ( bTouchingGround )
		{
			float GroundLeft = Y;
			float GroundPointHit = Y;
			float GroundRight = Y;
			
			bool CheckDone = false;
			int Test = -10;
			do
			{
				// ControlPoint = Y - Test, so the first sample (Test -10) is at Y+10 and the last
				// is at Y-25.
				float ControlPoint = Y - Test;
				
				P = BaseMap.GetPoint( m_NearbyPlatforms, X + 14.0f, ControlPoint, ref Comp, eCollisionLayer.Foreground, null, SinkingGroundTimer );
				if ( ( P & ( 1<<1 ) ) != 0 )
				{
					GroundLeft = ControlPoint;
					CheckDone = true;
				}
				
				Test++;
				if ( Test > 25 )
				{
					GroundLeft = ControlPoint;
					CheckDone = true;
				}
			}
			while ( CheckDone == false );
			
			CheckDone = false;
			Test = -10;
			do
			{
				float ControlPoint = Y - Test;
				
				P = BaseMap.GetPoint( m_NearbyPlatforms, X + 20.0f, ControlPoint, ref Comp, eCollisionLayer.Foreground, null, SinkingGroundTimer );
				if ( ( P & ( 1<<1 ) ) != 0 )
				{
					GroundPointHit = ControlPoint;
					CheckDone = true;
				}

				Test++;
				if ( Test > 25 )
				{
					GroundPointHit = ControlPoint;
					CheckDone = true;
				}
			}
			while ( CheckDone == false );

			CheckDone = false;
			Test = -10;
			do
			{
				float ControlPoint = Y - Test;

				P = BaseMap.GetPoint( m_NearbyPlatforms, X + 26.0f, ControlPoint, ref Comp, eCollisionLayer.Foreground, null, SinkingGroundTimer );
				if ( ( P & ( 1<<1 ) ) != 0 )
				{
					GroundRight = ControlPoint;
					CheckDone = true;
				}

				Test++;
				if ( Test > 25 )
				{
					GroundRight = ControlPoint;
					CheckDone = true;
				}
			}
			while ( CheckDone == false );

			// Max picks the surface nearest the body on this side, the counterpart of Min under
			// normal gravity.
			float GroundPoint1 = Mathf.Max( GroundLeft, GroundPointHit );
			GroundPoint1 = Mathf.Max( GroundRight, GroundPoint1 );

			m_LeftClimb = GroundPointHit - GroundLeft;
			m_RightClimb = GroundPointHit - GroundRight;

			// The slide tests mirror the normal-gravity ones with the climb signs reversed.
			if ( ( m_LeftClimb < 0 ) && ( m_LeftClimb < -9 ) && ( m_RightClimb > 9 ) )
			{
				bSliding = true;
				GroundSlideDir = 1;
				SlideGroundPoint = GroundRight;
			}

			if ( ( m_RightClimb < 0 ) && ( m_RightClimb < -9 ) && ( m_LeftClimb > 9 ) )
			{
				bSliding = true;
				GroundSlideDir = 0;
				SlideGroundPoint = GroundLeft;
			}

			GroundPoint = GroundPoint1;

		}
		else
		{
			float GroundLeft = Y;
			float GroundPointHit = Y;
			float GroundRight = Y;

			for ( int Test = 1; Test < 25; Test++ )
			{
				float ControlPoint = Y - Test;

				P = BaseMap.GetPoint( m_NearbyPlatforms, X + 14.0f, ControlPoint, ref Comp, eCollisionLayer.Foreground, null, SinkingGroundTimer );
				if ( ( P & ( 1<<1 ) ) != 0 )
				{
					GroundLeft = ControlPoint;
					bGroundRaycastSuccessful = true;
					break;
				}
			}

			for ( int Test = 1; Test < 25; Test++ )
			{
				float ControlPoint = Y - Test;

				P = BaseMap.GetPoint( m_NearbyPlatforms, X + 20.0f, ControlPoint, ref Comp, eCollisionLayer.Foreground, null, SinkingGroundTimer );
				if ( ( P & ( 1<<1 ) ) != 0 )
				{
					GroundPointHit = ControlPoint;
					bGroundRaycastSuccessful = true;
					break;
				}
			}
			
			for ( int Test = 1; Test < 25; Test++ )
			{
				float ControlPoint = Y - Test;

				P = BaseMap.GetPoint( m_NearbyPlatforms, X + 26.0f, ControlPoint, ref Comp, eCollisionLayer.Foreground, null, SinkingGroundTimer );
				if ( ( P & ( 1<<1 ) ) != 0 )
				{
					GroundRight = ControlPoint;
					bGroundRaycastSuccessful = true;
					break;
				}
			}

			float GroundPoint1 = Mathf.Max( GroundLeft, GroundPointHit );
			GroundPoint1 = Mathf.Max( GroundRight, GroundPoint1 );

			GroundPoint = GroundPoint1;
		}

		// Roof probes sit 37 px toward larger Y, where the head is when gravity is inverted.
		P = BaseMap.GetPoint( m_NearbyPlatforms, X + 19.0f, Y + 37.0f, ref CurrentRoofPlatform, eCollisionLayer.Foreground, null, 0 );
		if ( ( P & ( 1<<1 ) ) != 0 )
		{
			if ( ( P & ( 1<<3 ) ) == 0 )
			{
				bTouchingRoof = true;
				
				for ( int Test = 1; Test < 25; Test++ )
				{
					float ControlPoint = Y - Test;
					
					P = BaseMap.GetPoint( m_NearbyPlatforms, X + 19.0f, ControlPoint + 37, eCollisionLayer.Foreground, 0 );
					if ( ( P & ( 1<<0 ) ) != 0 )
					{
						HeadPoint = ControlPoint;
						break;
					}
				}
			}
		}
		
		if ( bTouchingRoof == false )
		{
			P = BaseMap.GetPoint( m_NearbyPlatforms, X + 15.0f, Y + 37.0f, ref CurrentRoofPlatform, eCollisionLayer.Foreground, null, 0 );
			if ( ( P & ( 1<<1 ) ) != 0 )
			{
				if ( ( P & ( 1<<3 ) ) == 0 )
				{
					bTouchingRoof = true;
					
					for ( int Test = 1; Test < 25; Test++ )
					{
						float ControlPoint = Y - Test;
						
						P = BaseMap.GetPoint( m_NearbyPlatforms, X + 15.0f, ControlPoint + 37, eCollisionLayer.Foreground, 0 );
						if ( ( P & ( 1<<0 ) ) != 0 )
						{
							HeadPoint = ControlPoint;
							break;
						}
					}
				}
			}
		}
		
		if ( bTouchingRoof == false )
		{
			P = BaseMap.GetPoint( m_NearbyPlatforms, X + 23.0f, Y + 37.0f, ref CurrentRoofPlatform, eCollisionLayer.Foreground, null, 0 );
			if ( ( P & ( 1<<1 ) ) != 0 )
			{
				if ( ( P & ( 1<<3 ) ) == 0 )
				{
					bTouchingRoof = true;

					for ( int Test = 1; Test < 25; Test++ )
					{
						float ControlPoint = Y - Test;

						P = BaseMap.GetPoint( m_NearbyPlatforms, X + 23.0f, ControlPoint + 37, eCollisionLayer.Foreground, 0 );
						if ( ( P & ( 1<<0 ) ) != 0 )
						{
							HeadPoint = ControlPoint;
							break;
						}
					}
				}
			}
		}
		
		// we adjust the hit test wall positions depending on whether we're sitting down, swimming, or something else.
		
		float WallY = GroundPoint;
		if ( bTouchingRoof )
		{
			WallY = HeadPoint;
		}
		
		float HitTestOffset_Left = 10;
		float HitTestOffset_Right = 30;
		
		// swimming?
		if ( m_bSwimming )
		{
			HitTestOffset_Left = 0;
			HitTestOffset_Right = 40;
		}

		// does player have an extended death animation?
		if ( m_bKilled )
		{
			HitTestOffset_Left = 0;
			HitTestOffset_Right = 40;
		}

		// check for walls.
		P = BaseMap.GetPoint( m_NearbyPlatforms, X + HitTestOffset_Left, WallY + 32.0f, ref CurHitPlatformLeft, eCollisionLayer.Foreground, null, 0 );
		if ( ( P & ( 1<<1 ) ) != 0 )
		{
			if ( ( P & ( 1<<3 ) ) == 0 )
			{
				if ( ( P & (1<<7) ) != 0 )	// mud block?
				{
					bGrippingMudBlock = true;
				}
				
				bTouchingLeftWall = true;
			}
		}
		
		// try a series of different heights for player contact with walls.
		if ( bTouchingLeftWall == false )
		{
			P = BaseMap.GetPoint( m_NearbyPlatforms, X + HitTestOffset_Left, WallY + 19.0f, ref CurHitPlatformLeft, eCollisionLayer.Foreground, null, 0 );
			if ( ( P & ( 1<<1 ) ) != 0 )
			{
				if ( ( P & ( 1<<3 ) ) == 0 )
				{
					if ( ( P & (1<<7) ) != 0 )	// mud block?
					{
						bGrippingMudBlock = true;
					}
					
					bTouchingLeftWall = true;
				}
			}
		}
		
		if ( bTouchingLeftWall == false )
		{
			P = BaseMap.GetPoint( m_NearbyPlatforms, X + HitTestOffset_Left, WallY + 15.0f, ref CurHitPlatformLeft, eCollisionLayer.Foreground, null, 0 );
			if ( ( P & ( 1<<1 ) ) != 0 )
			{
				if ( ( P & ( 1<<3 ) ) == 0 )
				{
					if ( ( P & (1<<7) ) != 0 )	// mud block?
					{
						bGrippingMudBlock = true;
					}
					
					bTouchingLeftWall = true;
				}
			}
		}
		
		P = BaseMap.GetPoint( m_NearbyPlatforms, X + HitTestOffset_Right, WallY + 32.0f, ref CurHitPlatformRight, eCollisionLayer.Foreground, null, 0 );
		if ( ( P & ( 1<<1 ) ) != 0 )
		{
			if ( ( P & ( 1<<3 ) ) == 0 )
			{
				if ( ( P & (1<<7) ) != 0 )	// mud block?
				{
					bGrippingMudBlock = true;
				}
				
				bTouchingRightWall = true;
			}
		}
		
		if ( bTouchingRightWall == false )
		{
			P = BaseMap.GetPoint( m_NearbyPlatforms, X + HitTestOffset_Right, WallY + 19.0f, ref CurHitPlatformRight, eCollisionLayer.Foreground, null, 0 );
			if ( ( P & ( 1<<1 ) ) != 0 )
			{
				if ( ( P & ( 1<<3 ) ) == 0 )
				{
					if ( ( P & (1<<7) ) != 0 )	// mud block?
					{
						bGrippingMudBlock = true;
					}
					
					bTouchingRightWall = true;
				}
			}
		}
		
		if ( bTouchingRightWall == false )
		{
			P = BaseMap.GetPoint( m_NearbyPlatforms, X + HitTestOffset_Right, WallY + 15.0f, ref CurHitPlatformRight, eCollisionLayer.Foreground, null, 0 );
			if ( ( P & ( 1<<1 ) ) != 0 )
			{
				if ( ( P & ( 1<<3 ) ) == 0 )
				{
					if ( ( P & (1<<7) ) != 0 )	// mud block?
					{
						bGrippingMudBlock = true;
					}
					
					bTouchingRightWall = true;
				}
			}
		}
		
		if ( CurHitPlatformLeft != null )
		{
			CurrentSidePlatform = CurHitPlatformLeft;
		}
		else
		{
			CurrentSidePlatform = CurHitPlatformRight;
		}
		
		// use a new raycast here to go a bit further so we can get the wall hit point.
		if ( bTouchingLeftWall )
		{
			LeftPoint = X;
			for ( int Test = 1; Test < 25; Test++ )
			{
				float ControlPoint = X + Test;
				
				P = BaseMap.GetPoint( m_NearbyPlatforms, ControlPoint + HitTestOffset_Left, WallY + 15.0f, eCollisionLayer.Foreground, 0 );
				if ( ( P & ( 1<<0 ) ) != 0 )
				{
					LeftPoint = ControlPoint - 1;
					break;
				}
			}
		}
		
		if ( bTouchingRightWall )
		{
			RightPoint = X;
			for ( int Test = 1; Test < 25; Test++ )
			{
				float ControlPoint = X - Test;

				P = BaseMap.GetPoint( m_NearbyPlatforms, ControlPoint + HitTestOffset_Right, WallY + 15.0f, eCollisionLayer.Foreground, 0 );
				if ( ( P & ( 1<<0 ) ) != 0 )
				{
					RightPoint = ControlPoint + 1;
					break;
				}
			}
		}
		
		// this is for dying...

		// if the collection didn't detect any legit platform objects, that means that the detection was hitting a map contact polygon, it doesnt
		// even know about the dynamic bits.	
		if ( bTouchingLeftWall )
		{
			if ( bTouchingRightWall )
			{
				if ( m_bKilled == false )
				{
					if ( LeftPoint != RightPoint )
					{
						float Dist = Mathf.Abs( LeftPoint - RightPoint );
						if ( Dist < 15 )
						{
							{
								if ( CurHitPlatformLeft == null && CurHitPlatformRight != null )
								{
									SetPlayerKilled( eKilledReason.HorizontalCrushRight );
								}
								
								if ( CurHitPlatformLeft != null && CurHitPlatformRight == null )
								{
									SetPlayerKilled( eKilledReason.HorizontalCrushLeft );
								}
								
								if ( CurHitPlatformLeft != null && CurHitPlatformRight != null )
								{
									SetPlayerKilled( eKilledReason.HorizontalCrushLeft );
								}
								
							}
						}
					}
				}
			}
		}
		
		if ( bTouchingGround )
		{
			if ( bTouchingRoof )
			{
				if ( m_bKilled == false )
				{
					float HeadHeightDelta = Mathf.Abs( 37 - Mathf.Abs( HeadPoint - GroundPoint ) );
					if ( HeadHeightDelta < 28 )
					{
						{
							if ( CurrentPlatform == null && CurrentRoofPlatform != null )
							{
								SetPlayerKilled( eKilledReason.VerticalCrushAbove, CurrentPlatform );
							}
						
							if ( CurrentPlatform != null && CurrentRoofPlatform == null )
							{
								SetPlayerKilled( eKilledReason.VerticalCrushBelow, CurrentPlatform );
							}
							
							if ( CurrentPlatform != null && CurrentRoofPlatform != null )
							{
								SetPlayerKilled( eKilledReason.VerticalCrushAbove, CurrentPlatform );
							}
						}						
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Drives the player while m_bAttachedToRope is set, by attachment kind. For ropes, zipwires
	/// and horizontal ropes, RopeObject.GetRopePoint overwrites m_X and m_Y with the grip position,
	/// replacing the movement applied at the start of the step. Warps zero velocity and run the
	/// eWarpState sequence instead. Every kind clears m_bJumpValid when the attachment ends, so the
	/// release cannot be followed by an immediate jump.
	/// </summary>
	private void				UpdateRopeAttachment( Map BaseMap )
	{
		switch ( m_RopeAttachmentType )
		{
			case Trigger.eMode.rope:
			
				{
					float VX = 0;
					float RopeLength = 0;
					float RopeAngle = 0;
					m_CurRopeObject.GetRopePoint( ref m_X, ref m_Y, m_AttachedToRopePoint, ref RopeAngle, ref RopeLength, ref VX );
	
					// The grip point is moved 20 px along the rope's perpendicular. At RopeAngle
					// 0, sin 90° = 1 and cos 90° = 0, so m_X shifts by -20 and the body centre at
					// m_X + 20 lands on the rope.
					m_X += Mathf.Sin( ( RopeAngle + 90 ) * Mathf.Deg2Rad ) * -20;
					m_Y += Mathf.Cos( ( RopeAngle + 90 ) * Mathf.Deg2Rad ) * -20;
					
					// The grip slides down the rope toward 65% of RopeLength, moving 1/8 of the remaining
					// distance clamped to 0.1..1 each frame. For example, a gap of 4 moves 0.125.
					if ( m_AttachedToRopePoint < ( 0.65f * RopeLength ) )
					{
						float Speed = 1.0f / 8.0f;
						float Diff = ( 0.65f * RopeLength ) - m_AttachedToRopePoint;
						Diff = Mathf.Clamp( Diff, 0.1f, 1.0f );
						
						m_AttachedToRopePoint += Speed * Diff;
						
						m_GameObject.transform.rotation = Quaternion.Lerp( m_GameObject.transform.rotation, Quaternion.Euler( 0, 0, RopeAngle ), 0.1f );
					}
					
					// The body rotation is then set straight to the rope angle, after the eased
					// rotation above.
					m_GameObject.transform.eulerAngles = new Vector3( 0, 0, RopeAngle );
					
					// Left and right push the rope at the grip with a force of ±80 instead of
					// moving the player.
					if ( m_bLeftKeyDown || m_bRightKeyDown )
					{
						if ( m_bLeftKeyDown )
						{
							m_CurRopeObject.ApplyForce( m_AttachedToRopePoint, -80, 30 );
						}
						
						if ( m_bRightKeyDown )
						{
							m_CurRopeObject.ApplyForce( m_AttachedToRopePoint, 80, 30 );
						}
					}
					
					// Jumping off keeps 0.7 of the rope point's speed as m_RopeMomentumXV and
					// launches upward at 11.4 × 0.75 = 8.55.
					if ( m_bJumpKeyDown && m_bJumpValid )
					{
						m_TimeSinceLastJump = 0;
						SoundFXManager.instance.PlaySound( "Jump", 1, true );
						
						m_bJumpValid = false;
						m_bAttachedToRope = false;
						m_GameObject.transform.eulerAngles = new Vector3( 0, 0, 0 );

						m_RopeMomentumXV = VX * 0.7f;
						m_YV = -m_JumpForce * 0.75f;
						SaveManager.instance.m_Stat_NumJumps++;
					}
				}
				break;
				
			case Trigger.eMode.warp:
			case Trigger.eMode.warpTarget:
				{
					// Velocity is held at zero for the whole warp.
					m_XV = m_YV = 0;

					Warp W = m_CurRopeAttachmentTrigger as Warp;
					
					switch ( m_CurWarpState )
					{
						case Player.eWarpState.Entering:
							m_CurWarpStateTimer = 0;
							// Entering pulls the player toward the warp centre offset by -20 in X
							// and +25 in Y, at 3.4 px per frame, until within 3 px.
							Vector2 Dir = W.GetCentre() - new Vector2( m_X, m_Y );
							Dir.x -= 20;
							Dir.y += 25;
							
							if ( m_RopeAttachmentType == Trigger.eMode.warp )
							{
								// The spin speed grows by 40/60 degrees per frame, so after 30
								// frames the sprite turns 20 degrees per frame.
								m_WarpSpinSpeed += (1.0f/60.0f) * 40.0f;
								m_WarpSpin += m_WarpSpinSpeed;
								m_GameObject.transform.eulerAngles = new Vector3( 0, 0, m_WarpSpin );
								
								// The offsets move the drawn position in a circle as the sprite
								// turns. At spin 0 they come to (0, about 0.08); at spin 180 they
								// are about (28.3, 35.4).
								m_WarpXOffset = Mathf.Sin( ( -m_WarpSpin - 135 ) * Mathf.Deg2Rad ) * 20.0f;
								m_WarpYOffset = Mathf.Cos( ( -m_WarpSpin - 135 ) * Mathf.Deg2Rad ) * 25.0f;
								m_WarpXOffset += 14.142f;
								m_WarpYOffset += 17.76f;
							}
							else
							{
								m_GameObject.transform.eulerAngles = new Vector3( 0, 0, 0 );
							}
							
							// Arrival starts a 0.8 s hold and the ripple effect at the player
							// position, with Y flipped for the camera.
							if ( Dir.magnitude < 3 )
							{
								m_CurWarpState = Player.eWarpState.EnteredDelay;
								m_CurWarpStateTimer = 0.8f;
								
								CameraGUI.instance.SetRippleFX( true, m_X, -m_Y, BaseMap.GetCamera() );
							}
							else
							{
								Dir.Normalize();
								
								m_X += Dir.x * 3.4f;
								m_Y += Dir.y * 3.4f;
							}
							break;
						case Player.eWarpState.EnteredDelay:
							// During the hold the player is pinned to the warp and keeps spinning.
							m_CurWarpStateTimer -= (1.0f/60.0f);
							
							m_X = W.GetCentre().x - 20;
							m_Y = W.GetCentre().y + 25;
							
							if ( m_RopeAttachmentType == Trigger.eMode.warp )
							{
								m_WarpSpinSpeed += (1.0f/60.0f) * 40.0f;
								m_WarpSpin += m_WarpSpinSpeed;
								m_GameObject.transform.eulerAngles = new Vector3( 0, 0, m_WarpSpin );
								
								m_WarpXOffset = Mathf.Sin( ( -m_WarpSpin - 135 ) * Mathf.Deg2Rad ) * 20.0f;
								m_WarpYOffset = Mathf.Cos( ( -m_WarpSpin - 135 ) * Mathf.Deg2Rad ) * 25.0f;
								m_WarpXOffset += 14.142f;
								m_WarpYOffset += 17.76f;
							}
							else
							{
								m_GameObject.transform.eulerAngles = new Vector3( 0, 0, 0 );
							}
							
							// After the hold the player moves to the destination warp, or stays at
							// this one when it has none. The warp is marked used and the camera
							// snaps. m_CurRopeAttachmentTrigger becomes the destination, so
							// HitTrigger does not capture the player again on arrival.
							if ( m_CurWarpStateTimer < 0 )
							{
								m_CurWarpState = Player.eWarpState.LeavingDelay;
								m_CurWarpStateTimer = 0;
								
								m_GameObject.transform.eulerAngles = new Vector3( 0, 0, 0 );
								m_WarpXOffset = m_WarpYOffset = 0;
								m_WarpSpin = 0;
							
								Warp Dest = W.GetDestination();
								W.SetWarpUsed();
								if ( Dest == null )
								{
									Dest = W;
								}
								
								m_CurRopeAttachmentTrigger = Dest;
								
								m_X = Dest.GetCentre().x - 20;
								m_Y = Dest.GetCentre().y + 25;
				
								BaseMap.SnapCamera();
							}
							break;
						// The leaving delay starts at 0, so it lasts one frame before Leaving.
						case Player.eWarpState.LeavingDelay:
							m_GameObject.transform.eulerAngles = new Vector3( 0, 0, 0 );
							
							m_CurWarpStateTimer -= (1.0f/60.0f);
							
							m_X = W.GetCentre().x - 20;
							m_Y = W.GetCentre().y + 25;
							
							if ( m_CurWarpStateTimer < 0 )
							{
								m_CurWarpState = Player.eWarpState.Leaving;
							}
							break;
						// Leaving detaches the player; m_CurRopeAttachmentTrigger still names the
						// destination until the player lands.
						case Player.eWarpState.Leaving:
							m_bAttachedToRope = false;
							m_TimeSinceLastJump = 0;
							
							m_bJumpValid = false;
							break;
					}
				}
				break;

            case Trigger.eMode.zipwire:

                {
                    float VX = 0;
                    float RopeLength = 0;
                    float RopeAngle = 0;
                    bool bRopeEnded = m_CurRopeObject.GetRopePoint( ref m_X, ref m_Y, m_AttachedToRopePoint, ref RopeAngle, ref RopeLength, ref VX );

                    m_X += Mathf.Sin( ( RopeAngle + 90 ) * Mathf.Deg2Rad ) * -20;
                    m_Y += Mathf.Cos( ( RopeAngle + 90 ) * Mathf.Deg2Rad ) * -20;

					float Speed = 1.0f / 8.0f;
					float Diff = ( 0.65f * RopeLength ) - m_AttachedToRopePoint;
					// Zipwires ignore the 65% target: Diff is replaced by 1.1, so the grip
					// advances 0.125 × 1.1 = 0.1375 per frame along the wire.
					Diff = 1.1f;
					m_AttachedToRopePoint += Speed * Diff;
					
					m_CurRopeObject.ApplyForce(m_AttachedToRopePoint, 0, 80);
					
					m_GameObject.transform.rotation = Quaternion.Lerp( m_GameObject.transform.rotation, Quaternion.Euler( 0, 0, RopeAngle ), 0.1f );
					m_GameObject.transform.eulerAngles = new Vector3( 0, 0, RopeAngle );
					
                    if ( m_bJumpKeyDown && m_bJumpValid )
                    {
                        m_TimeSinceLastJump = 0;
                        SoundFXManager.instance.PlaySound( "Jump", 1, true );

                        m_bJumpValid = false;
                        m_bAttachedToRope = false;
                        // Jumping off a zipwire moves the body 25 px down before the upward launch
                        // of 8.55.
                        m_Y += 25;
                        m_GameObject.transform.eulerAngles = new Vector3( 0, 0, 0 );

                        m_RopeMomentumXV = VX * 0.7f;
                        m_YV = -m_JumpForce * 0.75f;
						SaveManager.instance.m_Stat_NumJumps++;
                    }
					
					// Past 96% of the wire length the player is released with the wire point's
					// speed as m_XV and no vertical speed, shifted 20 px right and 25 px down.
					if ( m_AttachedToRopePoint > ( 0.96f * RopeLength ) )
					{
						m_XV = VX * 1.0f;
						m_YV = 0;
                        m_X += 20;
                        m_Y += 25;
						m_bAttachedToRope = false;
						m_TimeSinceLastJump = 0;
						m_bJumpValid = false;
						
						m_GameObject.transform.eulerAngles = new Vector3( 0, 0, 0 );
                    }
                }
                break;

            case Trigger.eMode.horizontalRope:

                {
                    float VX = 0;
                    float RopeLength = 0;
                    float RopeAngle = 0;
					bool bRopeEnded = m_CurRopeObject.GetRopePoint( ref m_X, ref m_Y, m_AttachedToRopePoint, ref RopeAngle, ref RopeLength, ref VX );

                    m_X += Mathf.Sin( ( RopeAngle + 90 ) * Mathf.Deg2Rad ) * -20;
                    m_Y += Mathf.Cos( ( RopeAngle + 90 ) * Mathf.Deg2Rad ) * -20;
					// Horizontal ropes hang the body 5 px higher than the other rope kinds.
					m_Y += -5f;

					float Speed = 1.0f / 8.0f;
					float Diff = ( 0.65f * RopeLength ) - m_AttachedToRopePoint;
					Diff = 1.1f;
					
					m_CurRopeObject.ApplyForce(m_AttachedToRopePoint, 0, 80);
					
					if ( m_bLeftKeyDown || m_bRightKeyDown )
					{
						// Movement along a horizontal rope is confined to 15%..75% of RopeLength, matching
						// the grab range used when attaching.
						if ( m_bLeftKeyDown && m_AttachedToRopePoint > ( 0.15f * RopeLength ) )
						{
							// Each held frame moves the grip 0.125 × 0.6 = 0.075 along the rope.
							m_AttachedToRopePoint -= Speed * 0.6f;
						}
						
						if ( m_bRightKeyDown && m_AttachedToRopePoint < ( 0.75f * RopeLength ) )
						{
							m_AttachedToRopePoint += Speed * 0.6f;
						}
					}
					
                    if ( m_bJumpKeyDown && m_bJumpValid )
                    {
                        m_TimeSinceLastJump = 0;
                        SoundFXManager.instance.PlaySound( "Jump", 1, true );

                        m_bJumpValid = false;
                        m_bAttachedToRope = false;
                        m_Y += 25;
                        m_GameObject.transform.eulerAngles = new Vector3( 0, 0, 0 );

                        // Jumping from a horizontal rope drops the player with no speed at all.
                        m_RopeMomentumXV = 0;
                        m_YV = 0;
						SaveManager.instance.m_Stat_NumJumps++;
                    }
                }
                break;
		}
	}

	/// <summary>
	/// Advances the player one fixed step, in a set order. The beam and input come first, then
	/// death handling and the crush freeze. Visual effects, platform carry and camera-region ageing
	/// run before the physics step. The single collision-and-response pass reads and rewrites most
	/// fields. Pickups and triggers are then processed at the new position, and the sprite
	/// position, sheet cell and bounding box are written last.
	/// </summary>
	public void					Update( Map BaseMap, float GameTime )
	{
		if ( m_MosBeam != null )
		{
			m_MosBeam.BeamUpdate();
		}
		
		UpdateInput();
		
		// don't continue to process mos if killed.
		if ( m_bKilled )
		{
			// Non-impale deaths get a hop: m_YV is forced to -7.7 for about the first 0.05 s, then
			// to -4.7 until 0.15 s.
			m_KilledTimer += (1.0f / 60.0f);
			
			if ( m_KilledReason != eKilledReason.DamageBlockImpale )
			{
				if ( m_KilledTimer < 0.05f )
				{
					m_YV = -7.7f;
				}
				else
				if ( m_KilledTimer < 0.15f )
				{
					m_YV = -4.7f;
				}
			}
		}
		
		// Dead players and finished levels get no input, although physics keeps running.
		if ( m_bKilled || m_bGameTimerFinished )
		{
			m_bLeftKeyDown = false;
			m_bRightKeyDown = false;
			m_bJumpKeyDown = false;
		}
		
		if ( m_bKilled )
		{
			if ( m_KilledReason == eKilledReason.VerticalCrushAbove || 
				 m_KilledReason == eKilledReason.VerticalCrushBelow ||
				 m_KilledReason == eKilledReason.HorizontalCrushLeft ||
				 m_KilledReason == eKilledReason.HorizontalCrushRight )
			{
				// Crush deaths freeze the sprite where it is and return before effects and
				// physics.
				m_GameObject.transform.position = new Vector3( Mathf.Floor(m_X), Mathf.Floor(-m_Y + 30000) + 1, 425 );
				return;
			}
		}
				
		// FX stuff
		UpdateSpotlight();
		// Light effects read last step's fluid flags, since this step's contacts are not known
		// yet.
		UpdateSecretAreaVisibilty( BaseMap );
		UpdateSlimeDistortion( BaseMap );
		UpdateWebRipple( BaseMap );
		
		// clear out flags and update prev frame position.
		Vector2 PlatTravel = new Vector2( 0, 0 );
		Vector2 PlatTravelSide = new Vector2( 0, 0 );
		bool DisappearX = false;
		bool DisappearY = false;
		
		// Carry the player with the platform stood on last step. Horizontal carry is skipped when
		// a wall stopped the player last step. The platform reference is then cleared and only set
		// again if this step's ground contact finds it.
		if ( m_CurrentPlatform != null )
		{
			PlatTravel = m_CurrentPlatform.GetMovementLastUpdate( m_X, m_Y, ref DisappearX, ref DisappearY );
			if ( m_bHitWallLastFrame == false )
			{
				m_X += PlatTravel.x;
			}
			m_Y += PlatTravel.y;
			m_CurrentPlatform = null;
		}
		
		// A side platform moves the player only when it moves toward them relative to the floor
		// carry: a rightward difference when it is on the left (-1), a leftward one when it is on
		// the right (1). A left block moving +2 while the floor carries 0 moves m_X by 2.
		if ( m_CurrentSidePlatform != null )
		{
			if ( m_CurrentPlatform != m_CurrentSidePlatform )
			{
				PlatTravelSide = m_CurrentSidePlatform.GetMovementLastUpdate();
				bool Moved = false;
				float Difference = PlatTravelSide.x - PlatTravel.x;
				if ( m_CurrentSidePlatformSide < 0 )
				{
					if ( Difference > 0 )
					{
						Moved = true;
					}
				}
				else if ( m_CurrentSidePlatformSide > 0 )
				{
					if ( Difference < 0 )
					{
						Moved = true;
					}
				}
				if ( Moved )
				{
					m_X += Difference;
				}
				m_CurrentSidePlatform = null;
				m_CurrentSidePlatformSide = 0;
			}
		}
		
		// update any region triggers we are in the control of, this is converted to a camera shift request.
		UpdateCameraRegions();
		
		// Releasing jump re-arms m_bJumpValid; holding it adds to m_TimeSinceJumpButtonHeld.
		if ( m_bJumpKeyDown == false )
		{
			m_TimeSinceJumpButtonHeld = 0;
			m_bJumpValid = true;
		}
		else
		{
			m_TimeSinceJumpButtonHeld += 1.0f / 60.0f;
		}
		
		// The loop body runs once per call, because LeaveUpDateLoop is set true at the top and
		// nothing sets it false.
		bool LeaveUpDateLoop = false;
		do
		{
			LeaveUpDateLoop = true;
			
			float OldX = m_X;
			float OldY = m_Y;

			// move!
			m_X += m_XV;
			// Under inverted gravity m_YV is applied with the opposite sign, so every rule that
			// treats negative m_YV as upward holds in both modes.
			if ( m_bGravityPositive )
			{
				m_Y += m_YV;
			}
			else
			{
				m_Y -= m_YV;
			}

            // Rope momentum moves the player outside m_XV and decays by 3.7% per frame; a speed of
            // 3 falls below 0.1 after about 91 frames. The nearby-component list gathered next, a
            // 256 px square centred on the player, is what every GetPoint probe in this step tests
            // against.
            m_X += m_RopeMomentumXV;
            m_RopeMomentumXV *= 0.963f;

			// prepare the collision engine for the frame.
			BaseMap.GetNearbyDynamicComponents( m_X - 128, m_Y - 128, 256, ref m_NearbyPlatforms );

			if ( m_bKilled ) // player dead?
			{
				// A dead body loses 3% of its horizontal speed per frame. On the ground it keeps
				// sliding while the sample 14 px ahead of the centre and 1 px below the feet has
				// bit 0 set: speed grows by 0.2, up to 0.85.
				m_XV *= 0.97f;
				m_YV *= m_VerticalDrag;
				
				m_WallSlideSmoke.emissionRate = 0;
				m_RunSmokeActiveTimer = -1.5f;
				
				if ( m_XV > 0 && m_bOnGround && m_bOnGroundLastFrame && !m_bInWaterLastFrame && !m_bInSlimeLastFrame && !m_bInWebLastFrame )
				{
					uint P = BaseMap.GetPoint( m_NearbyPlatforms, m_X + 20 + 14, m_Y + 1, eCollisionLayer.Foreground, 0 );
					if ( ( P & ( 1<<0 ) ) != 0 )
					{
						if ( m_XV < 0.85f )
						{
							m_XV += 0.2f;
						}
					}
				}
				
				if ( m_XV < 0 && m_bOnGround && m_bOnGroundLastFrame && !m_bInWaterLastFrame && !m_bInSlimeLastFrame && !m_bInWebLastFrame )
				{
					uint P = BaseMap.GetPoint( m_NearbyPlatforms, m_X + 20 - 14, m_Y + 1, eCollisionLayer.Foreground, 0 );
					if ( ( P & ( 1<<0 ) ) != 0 )
					{
						if ( m_XV > -0.85f )
						{
							m_XV -= 0.2f;
						}
					}
				}
			}
			else
			{
				// While alive, horizontal drag of 0.9 applies on every step before any other
				// horizontal change.
				m_XV *= m_HorizontalDrag;
				
				float WallSlideAudioVolume = 0;
				
				// While wall sliding, vertical drag is stronger: 0.98 × 0.8 = 0.784, or 0.98 ×
				// 0.35 = 0.343 when last step's pass found a mud wall. Slide smoke and the slide
				// sound only run outside water, slime and web.
				if ( m_AttachedToWallTimer > 0 )	// hacks to allow near situation.
				{
					if ( m_bCurGrippingMud )
					{
						m_YV *= m_VerticalDrag * 0.35f;
					}
					else
					{
						m_YV *= m_VerticalDrag * 0.8f;
					}
	
					// no dripping if we're in contact with water/slime, also hide wall slide fx if so.
					if ( !m_bInWaterLastFrame && !m_bInSlimeLastFrame && !m_bInWebLastFrame )
					{
						m_WallSlideSmoke.emissionRate = 22.0f;
						if ( m_bFacingRight )
						{
							m_WallSlideSmoke.gameObject.transform.localPosition = new Vector3( 29, 6, 0 );
						}
						else
						{
							m_WallSlideSmoke.gameObject.transform.localPosition = new Vector3( 11, 6, 0 );
						}
						WallSlideAudioVolume = 1.0f * SaveManager.instance.GetVolumeFX();
					}
					else
					{
						WallSlideAudioVolume = 0;
						m_WallSlideSmoke.emissionRate = 0;
					}			
				}
				else
				{
					m_YV *= m_VerticalDrag;
					
					m_WallSlideSmoke.emissionRate = 0.0f;
					WallSlideAudioVolume = 0;
				}			
				
				// The slide sound moves 20% per frame toward 0.4 of the effects volume, or toward
				// silence.
				m_WallSlideAudioSource.volume = Mathf.Lerp( m_WallSlideAudioSource.volume, WallSlideAudioVolume * 0.4f, 0.2f );
			}
			
			// rebuild collision information.
			bool bTouchingGround = false;
			bool bTouchingLeftWall = false;
			bool bTouchingRightWall = false;
			bool bTouchingRoof = false;
			bool bEndPoint = false;
			float GroundPoint = m_Y;
			bool bGroundRaycastSuccessful = false;
			float LeftPoint = m_X;
			float RightPoint = m_X;
			uint ContactType = 0;
			
			bool bInLavaPoison = false;
			bool bInWater = false;
			bool bHalfWaterTouch = false;
			bool bInSlime = false;
			bool bHalfSlime = false;
			bool bInWeb = false;
			bool bDamageKilled = false;
			eKilledReason KillReason = eKilledReason.None;
			
			float RoofPoint = m_Y;
			bool bOnSlope = false;
			uint GroundSlideDir = 0;
			float SlideGroundPoint = 0;
			float SlideAngle = 0;
			float FootSlideModifier = 1;
			
			bool bTouchingBounceBlock = false;
			bool bTouchingMudBlock = false;
			bool bGrippingMudBlock = false;
			int CurTouchingConveyor = 0;

			DynamicComponent CurrentPlatform = null;
			DynamicComponent RoofPlatform = null;
			DynamicComponent CurrentSidePlatform = null;
			
			// The last-frame copies are taken here, before the probes, so they hold the previous
			// step's result for the rest of this step.
			m_bHitWallLastFrame = false;

			m_bOnGroundLastFrame = m_bOnGround;
			m_bInWaterLastFrame =  m_bInWater;
			m_bInSlimeLastFrame =  m_bInSlime;
			m_bInWebLastFrame = m_bInWeb;

			m_bAttachedToWall = false;
	
			// Timers advance by a fixed 1/60 per step, so every duration in this class is counted
			// in steps, not real time.
			m_AttachedToWallTimer		-= (1.0f / 60.0f);
			m_TimeSinceOnGround			+= (1.0f / 60.0f);
			m_TimeSinceLastJump			+= (1.0f / 60.0f);
			
			m_TimeSinceLastBounce		+= (1.0f / 60.0f);
			
			m_TimeSinceLastHeadBonk		+= (1.0f / 60.0f);
			
			// Rope and warp motion runs after the velocity step and overwrites the position.
			if ( m_bAttachedToRope )
			{	// dangling from rope?
				UpdateRopeAttachment( BaseMap );
			}
			
			// Being on the ground after the last step ends any attachment and forgets the last
			// rope and trigger, so they can be grabbed again.
			if ( m_bOnGround )
			{
				if ( m_bAttachedToRope )
				{
					m_XV = 0;
					m_YV = 0;
					m_RopeMomentumXV = 0;
					m_GameObject.transform.eulerAngles = new Vector3( 0, 0, 0 );
				}
				
				m_bAttachedToRope = false;
				m_CurRopeObject = null;
				m_CurRopeAttachmentTrigger = null;
				
				// Time on the ground feeds the landing pose: 1/180 per frame after a hard landing,
				// 1/120 otherwise.
				if ( m_bLastLandingHard )
				{
					m_TimeOnGround += ( 1.0f / 180.0f );
				}
				else
				{
					m_TimeOnGround += ( ( 1.0f / 60.0f ) * 0.5f );
				}
				
				// Standing nearly still makes the sinking timer grow. From -3 the weight clamps to
				// 7, adding 7/60 × 4 ≈ 0.47 per frame; from 15 upward it adds 1 per frame, within
				// -3 to 27. Moving lowers it by 0.4 per frame, and being airborne resets it to -3.
				if ( Mathf.Abs( m_XV ) < 0.35f )
				{
					float WeightMod = Mathf.Clamp( m_SinkingGroundTimer, 7, 15 );
					m_SinkingGroundTimer += ( ( 1.0f / 60.0f ) * WeightMod ) * 4;
				}
				else
				{
					m_SinkingGroundTimer -= ( ( 1.0f / 60.0f ) * 24 );
				}
				m_SinkingGroundTimer = Mathf.Clamp( m_SinkingGroundTimer, -3, 27 );
			}
			else
			{
				m_TimeOnGround = 0;
				m_SinkingGroundTimer = -3;
			}
			
			// The three helpers must all run before any response below, because the responses read
			// every contact they produce. The damage helper may also change m_XV and m_YV for
			// impales.
			if ( m_bGravityPositive == true )
			{
				UpdateCollisionContacts_WaterSlime( BaseMap, m_X, m_Y, m_SinkingGroundTimer, ref bInWater, ref bHalfWaterTouch, ref bInSlime, ref bHalfSlime, ref bInWeb );
				UpdateCollisionContacts_Damage_LavaPoisonGeneral( BaseMap, ref bInLavaPoison, m_X, m_Y, ref bDamageKilled, ref KillReason );

				UpdateCollisionContacts_GroundWallCeiling( BaseMap, m_X, m_Y, m_SinkingGroundTimer, ref bTouchingBounceBlock, ref bTouchingMudBlock, ref bGrippingMudBlock, ref CurTouchingConveyor,
														   ref bEndPoint, ref bTouchingGround, ref bTouchingLeftWall, ref bTouchingRightWall, ref bTouchingRoof, ref GroundPoint, ref bGroundRaycastSuccessful, 
														   ref LeftPoint, ref RightPoint, ref ContactType, ref RoofPoint, 
														   ref GroundSlideDir, ref bOnSlope, ref SlideGroundPoint, ref SlideAngle, ref CurrentPlatform, ref CurrentSidePlatform, ref RoofPlatform );
			}
			else
			{
				UpdateCollisionContacts_WaterSlime_NegativeGravity( BaseMap, m_X, m_Y, m_SinkingGroundTimer, ref bInWater, ref bHalfWaterTouch, ref bInSlime, ref bHalfSlime, ref bInWeb );
				UpdateCollisionContacts_Damage_LavaPoisonGeneral_NegativeGravity( BaseMap, ref bInLavaPoison, m_X, m_Y, ref bDamageKilled, ref KillReason );

				UpdateCollisionContacts_GroundWallCeiling_NegativeGravity( BaseMap, m_X, m_Y, m_SinkingGroundTimer, ref bTouchingBounceBlock, ref bTouchingMudBlock, ref bGrippingMudBlock, ref CurTouchingConveyor,
														   ref bEndPoint, ref bTouchingGround, ref bTouchingLeftWall, ref bTouchingRightWall, ref bTouchingRoof, ref GroundPoint, ref bGroundRaycastSuccessful, 
														   ref LeftPoint, ref RightPoint, ref ContactType, ref RoofPoint, 
														   ref GroundSlideDir, ref bOnSlope, ref SlideGroundPoint, ref SlideAngle, ref CurrentPlatform, ref CurrentSidePlatform, ref RoofPlatform );
			}
			
			// Dead bodies tilt toward the slope. Angles above 180 wrap negative, so 350 becomes
			// -10; the result is clamped to ±45 and eased by 35% per frame.
			if ( m_bKilled )
			{
				if ( SlideAngle > 180 )
				{
					SlideAngle -= 360;
				}
				
				SlideAngle = Mathf.Clamp(SlideAngle, -45, 45 );
				m_SlideAngle = Mathf.Lerp( m_SlideAngle, SlideAngle, 0.35f );
				m_GameObject.transform.eulerAngles = new Vector3( 0, 0, -m_SlideAngle );
			}
			
			m_bInLavaPoison = bInLavaPoison;
			
			m_bCurGrippingMud = bGrippingMudBlock;
			
			// Touching a fluid, wall or roof drops any attachment and zeroes all speed.
			if ( m_bAttachedToRope )
			{
				if ( m_bInSlimeLastFrame || m_bInWaterLastFrame || m_bInWebLastFrame || bTouchingLeftWall || bTouchingRightWall || bTouchingRoof )
				{
					m_bAttachedToRope = false;
					
					m_GameObject.transform.eulerAngles = new Vector3( 0, 0, 0 );
					
					m_XV = 0;
					m_YV = 0;
					m_RopeMomentumXV = 0;
				}
			}
			
			// Mud multiplies horizontal speed by a further 0.8 and slows the running animation to
			// 70%.
			if ( bTouchingMudBlock )
			{
				m_XV *= m_HorizontalMudDrag;
				
				FootSlideModifier = 0.7f;
			
				// m_TimeSinceOnMud adds a whole 1 per frame and is capped at 0.8, so a single mud
				// frame fills it.
				m_TimeSinceOnMud ++;
				if ( m_TimeSinceOnMud > 0.8f )
				{
					m_TimeSinceOnMud = 0.8f;
				}
			}
			else
			{
				// Off mud it drains by 1/60 per frame, plus 4/60 when grounded for two steps
				// running. While it stays positive in the air, m_XV is cut to 60% per frame, so
				// jumping off mud damps horizontal speed for up to 48 frames.
				if ( m_bOnGround && m_bOnGroundLastFrame )
				{
					m_TimeSinceOnMud -= ( ( 1.0f / 60.0f ) * 4 );
				}
				
				m_TimeSinceOnMud -= ( ( 1.0f / 60.0f ) * 1 );
				if ( m_TimeSinceOnMud <= 0 )
				{
					m_TimeSinceOnMud = 0.0f;
				}
				else
				if ( !m_bOnGround )
				{
					m_XV *= 0.6f;
				}
			}

			// Conveyors shift m_X by 2.4 per frame in their direction unless a wall blocks that
			// side.
			if ( CurTouchingConveyor != 0 )
			{
				bool ConveyorValid = true;
				if ( CurTouchingConveyor > 0 )
				{
					if ( bTouchingRightWall )
					{
						ConveyorValid = false;
					}
				}
				
				if ( CurTouchingConveyor < 0 )
				{
					if ( bTouchingLeftWall ) 
					{
						ConveyorValid = false;
					}
				}
				
				if ( ConveyorValid )
				{
					m_X += ( m_ConveyorForce * CurTouchingConveyor );
				}
			}
			
			// Music runs through the low-pass filter while in water or slime.
			MusicManager.instance.SetLowPassActive((bInWater || bInSlime));
			
			m_bInWater = bInWater;
			m_bInSlime = bInSlime;
			
			m_bInWeb = bInWeb;
			
			m_LastWaterTintAmount = m_WaterTintAmount;
			
			float WDR = 0;
			
			// The water tint rises 0.05 per frame in water, full after 20 frames, and falls
			// 0.00533 per frame outside, about 188 frames to clear. While out of water, drips emit
			// at the tint times 30, starting at 30.
			if ( m_bInWater )
			{
				m_WaterTintAmount += 0.05f;
			}
			else
			{
				m_WaterTintAmount -= 0.0053333333f;	// this emulates the code in 30fps
				WDR = m_WaterTintAmount * 30;
			}
			
			// The drip rate is written only when the tint changed, so it stops being updated once
			// the tint settles at 0 or 1.
			m_WaterTintAmount = Mathf.Clamp( m_WaterTintAmount, 0, 1 );
			
			if ( m_LastWaterTintAmount != m_WaterTintAmount )
			{
				m_WaterDripping.emissionRate = WDR;
			}
			
			// The slime tint fills in 20 frames and clears at 0.0025 per frame, taking 400 frames.
			if ( m_bInSlime )
			{
				m_SlimeTintAmount += 0.05f;
			}
			else
			{
				m_SlimeTintAmount -= 0.0025000002f;
			}
			
			m_SlimeTintAmount = Mathf.Clamp( m_SlimeTintAmount, 0, 1 ); 
			
			// Damage kills found by the helper are applied here. SetPlayerKilled ignores repeats.
			if ( bDamageKilled )
			{
				SetPlayerKilled( KillReason );
			}
			
			// A bobbing hat rises while falling: m_YV 5 gives a yOffset of -6.5, so the hat sits
			// 6.5 px higher. Upward speed, fluids, ropes and wall slides keep it at rest.
			if ( m_HatCostumeObject != null )
			{
				float yOffset = -m_YV * 1.3f;
				
				if ( yOffset > 0 )
				{
					yOffset = 0;
				}

				if ( m_bInWater || m_bInSlime || m_bInWeb || bHalfWaterTouch || bHalfSlime || m_bAttachedToRope )
				{
					yOffset = 0;
				}
				
				if ( m_AttachedToWallTimer > 0 )
				{
					yOffset = 0;
				}
				
				m_HatCostumeObject.transform.localPosition = new Vector3( 0, -yOffset, -1 );
			}
			
			// in the water?
			if ( m_bInWater )
			{
				// m_TimeSinceInWater only counts frames fully below the surface and is reset once
				// the player is out of both water and slime.
				if ( bHalfWaterTouch == false )
				{
					m_TimeSinceInWater += 1.0f / 60.0f;
				}
				
				m_bSwimming = true;
				
				m_SwimmingBubbleTimer += 1.0f / 60.0f;
				// Bubbles spawn every 2.2 s while swimming, and only when the point 60 px above
				// the feet is still in water.
				if ( m_SwimmingBubbleTimer > 2.2f )
				{
					if ( m_bKilled == false )
					{
						m_SwimmingBubbleTimer = 0;
						
						Vector3 offset;
						
						if ( m_bFacingRight )
						{
							offset = new Vector3( 36, 18, 3 );
						}
						else
						{
							offset = new Vector3( 4, 18, 3 );
						}
						
						uint P = BaseMap.GetPoint( null, m_X + 20.0f, m_Y - 60.0f, eCollisionLayer.Water, 0 );
						if ( ( P & (1<<2) ) != 0 )
						{
							GameObject prefab = GamePrefabStore.instance.CreatePrefab( "pfbFXWaterBubblesSwimming" , false );
							prefab.transform.parent = m_GameObject.transform;
							prefab.transform.localPosition = offset;
						}
					}
				}

				// Swimming drag applies on top of the general drag. A dead body floats upward,
				// 0.25 per frame.
				m_XV *= m_SwimmingHorizontalDrag;
				m_YV *= m_SwimmingVerticalDrag;
				if ( m_bKilled )
				{
					m_YV -= 0.25f;
				}
				
				// oxygen level.
				if ( bHalfWaterTouch )
				{
					// At the surface oxygen refills at 8 × 0.0015 = 0.012 per frame; fully under,
					// it falls 0.0015 per frame.
					m_OxygenLevel += m_OxygenReductionSpeed * 8.0f;
					if ( m_OxygenLevel > 1 )
					{
						m_OxygenLevel = 1;
					}
				}
				else
				{
					m_OxygenLevel -= m_OxygenReductionSpeed;
				}
				
				if ( m_OxygenLevel < 0 )
				{
					m_OxygenLevel = 0;
					SetPlayerKilled( eKilledReason.Water );
				}
			}
			else
			if ( bInSlime )
			{
				// Slime follows the same oxygen rules as water, with heavier horizontal drag
				// (0.77) and its own death reason.
				m_bSwimming = true;
				
				m_XV *= m_SwimmingSlimeHorizontalDrag;
				m_YV *= m_SwimmingSlimeVerticalDrag;
				
				// oxygen level.
				if ( bHalfSlime )
				{
					m_OxygenLevel += m_OxygenReductionSpeed * 8.0f;
					if ( m_OxygenLevel > 1 )
					{
						m_OxygenLevel = 1;
					}
				}
				else
				{
					m_OxygenLevel -= m_OxygenReductionSpeed;
				}
				
				if ( m_OxygenLevel < 0 )
				{
					m_OxygenLevel = 0;
					SetPlayerKilled( eKilledReason.Slime );
				}
			}
			else
			{
				// Out of all fluids oxygen refills at 0.012 per frame, so an empty level is full
				// again after about 84 frames.
				m_TimeSinceInWater = 0;
				
				m_bSwimming = false;
				
				// oxygen level.
				m_OxygenLevel += m_OxygenReductionSpeed * 8.0f;
				if ( m_OxygenLevel > 1 )
				{
					m_OxygenLevel = 1;
				}
			}
			
			// touching ground?
			if ( bTouchingGround )
			{
				// On ground the feet snap to the highest surface found and the ground timers
				// reset.
				m_LastGroundX = m_X;
				m_LastGroundY = m_Y;		
				
				m_Y = GroundPoint;
				m_bOnGround = true;
				m_TimeSinceOnGround = 0;
				
				// The platform landed on is told the impact speed and the gravity side, 1 for
				// normal and -1 for inverted.
				if ( CurrentPlatform != null )
				{
					m_CurrentPlatform = CurrentPlatform;
					
					if ( m_bGravityPositive )
					{
						CurrentPlatform.OnHitByObject( m_YV, 1 );
					}
					else
					{
						CurrentPlatform.OnHitByObject( m_YV, -1 );
					}
				}
				
				// On a slide shape the slide speed grows by 0.1 per frame, up to 4 after 40
				// frames.
				if ( bOnSlope )
				{
					m_SlideSpeed += 0.1f;
					if ( m_SlideSpeed > 4 )
					{
						m_SlideSpeed = 4;
					}
				}
				else
				{
					m_SlideSpeed = 0;
				}
				
				if ( bOnSlope )
				{
					if ( GroundSlideDir == 0 )
					{
						m_X -= m_SlideSpeed;
						// Y moves toward the slide surface by the fraction speed / 5, so at speed
						// 1 it closes 20% of the gap each frame.
						m_Y = ( ( SlideGroundPoint - m_Y ) / ( 5.0f / m_SlideSpeed ) ) + m_Y;
					}
					else
					{
						m_X += m_SlideSpeed;
						m_Y = ( ( SlideGroundPoint - m_Y ) / ( 5.0f / m_SlideSpeed ) ) + m_Y;
					}
				}
			}
			else
			{
				// Airborne: the ground found below may still hold the player if they were grounded
				// last step.
				m_DeltaX = Mathf.Abs( m_X - OldX );
				m_DeltaY = Mathf.Abs( m_Y - GroundPoint );
				
				m_bOnGround = false;
				if ( bGroundRaycastSuccessful )
				{
					// Walking off a gentle slope stays grounded when the drop times 0.95 is at
					// most the horizontal move. For example, moving 4 px with ground 3.5 px below
					// gives 3.325 ≤ 4, so the player snaps down.
					if ( ( m_DeltaY * 0.95f ) <= m_DeltaX && m_bOnGroundLastFrame == true )
					{
						m_Y = GroundPoint;
						m_bOnGround = true;
					}
					else if ( m_DeltaY < 1.3f && m_DeltaX < 0.25f && m_bOnGroundLastFrame == true )
					{	// this is quite important, this transitions to the ground and prevents the pause between ground to falling.
						m_Y = GroundPoint;
						m_bOnGround = true;
					}
					else if ( m_bGravityPositive )
					{
						if ( GroundPoint < m_Y )
						{
							m_X = OldX;
							m_Y = OldY;
							m_XV = 0;
						}
						else
						{
							m_bOnGround = false;
						}
					}
					else if ( GroundPoint > m_Y )
					{
						m_X = OldX;
						m_Y = OldY;
						m_XV = 0;					
					}
					else
					{
						m_bOnGround = false;
					}
				}
			}
			
			// A landing is the first grounded step after being airborne, judged by m_YV before it
			// is zeroed below.
			if ( m_bOnGround && !m_bOnGroundLastFrame )
			{
				if ( m_YV > 0 )
				{
					// Landing volume maps speed 5 to 15 onto 0.5 to 1.0, so a speed of 9 gives
					// 0.7. Above 9 a smoke puff plays and the landing counts as hard, starting
					// m_TimeOnGround at 0.041.
					float LandVol = Mathf.Clamp( m_YV, 5, 15 );
					LandVol -= 5;
					LandVol /= 20;
					LandVol += 0.5f;
					
					SoundFXManager.instance.PlaySound( "Land", LandVol, true );

					if ( m_YV > 9 )
					{
						Vector3 Offset;
						
						Offset = new Vector3( m_X + 22, m_Y, 0 );
						Offset.y = -Offset.y;
						Offset.z = 1125.0f / 2.5f;
						
						GameObject P = GamePrefabStore.instance.CreatePrefab( "ALT_pfbFXSmokePuffs", false );
						P.transform.eulerAngles = new Vector3( 270, 0, 0 );
						
						ParticleSystem SD = P.GetComponent( typeof( ParticleSystem ) ) as ParticleSystem;
						if ( SD != null )
						{
							SD.Play();
						}
						P.transform.position = Offset;
						
						m_bLastLandingHard = true;
						m_TimeOnGround = 0.041f;
					}
					else
					{
						m_bLastLandingHard = false;
					}
				}
			}
			
			// just because it was touching the ground, doesnt mean it is, this little fix teleports down if something is hinting that it should rest on a platform.
			if ( m_bOnGround == false && m_bInWater == false && m_bInSlime == false && m_bInWeb == false )
			{	
				// When the player was grounded last step, has not pressed jump for 0.8 s and is
				// not in a fluid, ground found within 8 px is snapped to.
				if ( m_bOnGroundLastFrame == true && m_TimeSinceLastJump > 0.8f )
				{
					if ( m_bGravityPositive )
					{
						if ( ( GroundPoint - m_Y ) < 8 )
						{
							m_Y = GroundPoint;
							m_bOnGround = true;
						}
					}
					else if ( ( GroundPoint - m_Y ) > 8 )
					{
						m_Y = GroundPoint;
						m_bOnGround = true;
					}
				}
			}
			
			// The gel sounds play on the step where slime contact starts or ends.
			if ( !m_bInSlimeLastFrame && m_bInSlime )
			{
				SoundFXManager.instance.PlaySound( "GelEnter", 1, true );
			}
			
			if ( m_bInSlimeLastFrame && !m_bInSlime )
			{
				SoundFXManager.instance.PlaySound( "GelLeave", 1, true );
			}

			// Entering water only splashes when falling faster than 3. Entry bubbles also need
			// more than 0.8 s out of water, read before this step resets that timer.
			if ( !m_bInWaterLastFrame && m_bInWater && m_YV > 3.0f )
			{
				SoundFXManager.instance.PlaySound( "WaterEntry", 0.6f, true );	

				float CollisionX = m_X + 20.0f;
				WaterSurface.instance.Splash( CollisionX, 12.0f );
				
				Vector3 offset = new Vector3( m_X + 20, -( m_Y - 25 ), 400.0f );
				offset.z = 400.0f;
				
				GameObject prefab = GamePrefabStore.instance.CreatePrefab( "pfbSplashFX", false );
				prefab.transform.position = offset;
				
				if ( m_TimeSinceLastInWater > 0.8f )
				{
					Vector3 offsetLocal = new Vector3( 20, 15, 3 );
					
					GameObject prefab2 = GamePrefabStore.instance.CreatePrefab( "pfbFXWaterBubblesEntry", false );
					
					ParticleSystem SD = prefab2.GetComponent( typeof( ParticleSystem ) ) as ParticleSystem;
					if ( SD != null )
					{
						SD.Play();
					}
					prefab2.transform.parent = m_GameObject.transform;
					prefab2.transform.localPosition = offsetLocal;
				}
			}
			
			if ( m_bInWater == false )
			{
				m_TimeSinceLastInWater += 1.0f / 60.0f;
			}
			else
			{
				m_TimeSinceLastInWater = 0;
			}
			
			// Leaving water stops every child emitter tagged WaterFX.
			if ( m_bInWaterLastFrame && !m_bInWater )
			{
				foreach ( Transform TR in m_GameObject.transform )
				{
					if ( TR.gameObject.tag == "WaterFX" )
					{
						ParticleSystem SD = TR.gameObject.GetComponent( typeof( ParticleSystem ) ) as ParticleSystem;
						if ( SD != null )
						{
							SD.emissionRate = 0;
						}
					}
				}
			}

			if ( m_bInWaterLastFrame && !m_bInWater )
			{
				float CollisionX = m_X + 20.0f;
				WaterSurface.instance.Splash( CollisionX, 7.0f );
				SoundFXManager.instance.PlaySound( "WaterLeave", 0.6f, true );	
			}

			// Airborne gravity is chosen by medium in order: water, web, slime, lava or poison,
			// then normal. Holding jump at a water or slime surface removes gravity, and a web
			// only pulls while jump is held. Grounded steps zero m_YV.
			if ( bTouchingGround == false )
			{
				if ( bInWater )
				{
					if ( bHalfWaterTouch )
					{
						if ( m_bJumpKeyDown == false )
						{
							m_YV += m_WaterGravity;
						}
					}
					else
					{
						m_YV += m_WaterGravity;
					}
				}
				else
				if ( bInWeb )
				{
					if ( m_bJumpKeyDown == true )
					{
						m_YV += m_NormalGravity;
					}
				}
				else
				if ( bInSlime )
				{
					if ( bHalfSlime )
					{
						if ( m_bJumpKeyDown == false )
						{
							m_YV += m_SlimeGravity;
						}
					}
					else
					{
						m_YV += m_SlimeGravity;
					}
				}
				else
				if ( bInLavaPoison )
				{
					// Lava and poison multiply vertical speed by 0.6 each frame, then add 0.12, so
					// the fall settles near 0.29 per frame.
					m_YV *= 0.6f;				
					m_YV += m_LavaGravity;
				}
				else
				{
					m_YV += m_NormalGravity;
				}				
			}
			else
			{
				m_YV = 0;
			}
			
			// activating bounce block?
			if ( bTouchingBounceBlock )
			{
				// is the player moving downwards? force jump!
				if ( m_YV >= 0 )
				{
					// A bounce block launches the player at 14.25 whenever they are not already
					// moving up, and starts the bounce timer that protects the launch from the
					// short-hop cut.
					m_YV = -m_JumpForce * m_BounceJumpMultiplier;
					
					m_TimeSinceLastBounce = 0;
				}
			}
			
			// act. roof hit.
			if ( bTouchingRoof )
			{
				// A roof hit while moving up plays the bonk sound at most once per 2 s, outside
				// fluids and only while alive, and tells the roof platform.
				if ( m_YV < 0 )
				{
					if ( !bInWater && !bHalfWaterTouch && !bInSlime && !bHalfSlime && !bInWeb && !m_bKilled && m_TimeSinceLastHeadBonk > 2 )
					{
						SoundFXManager.instance.PlaySound( "HitRoof", 0.6f, true );	
						m_TimeSinceLastHeadBonk = 0;
					}
					
					if ( RoofPlatform != null )
					{
						RoofPlatform.OnHitByObject( m_YV, -1 );
					}
					
					// Upward speed reflects at 30%, so -8 becomes 2.4 downward.
					m_YV *= -m_HitRoofRebound;
					
					SaveManager.instance.m_Stat_NumHeadBonks++;
				}
				
				// The body is snapped to the head point whenever a roof is touched, even when not
				// moving up.
				m_Y = RoofPoint;
			}
			
			// Movement toward a touched wall, including this step's platform carry, stops at the
			// wall point. Standing still counts as toward both walls, so a touching player is
			// always snapped.
			if ( m_XV + PlatTravel.x <= 0 && bTouchingLeftWall )
			{
				m_XV = 0;
				m_X = LeftPoint;
				
				m_bHitWallLastFrame = true;
			}
			
			if ( m_XV + PlatTravel.x >= 0 && bTouchingRightWall )
			{
				m_XV = 0;
				m_X = RightPoint;
				
				m_bHitWallLastFrame = true;
			}
			
			// The push pose lasts while this timer, refreshed each pushing frame to 1/20 s, stays
			// above 0.
			m_PushingBlockTimer -= 1.0f / 60.0f;
			
			if ( CurrentSidePlatform != null )
			{
				m_CurrentSidePlatform = CurrentSidePlatform;
				
				if ( bTouchingLeftWall )
				{
					m_CurrentSidePlatformSide = -1;
				}
				else if ( bTouchingRightWall )
				{
					m_CurrentSidePlatformSide = 1;
				}
				
				// The side platform is told the player's foot line, the side it was hit from and
				// whether the player is grounded.
				CurrentSidePlatform.OnHitByObjectSide( m_Y, m_CurrentSidePlatformSide, m_bOnGround );
				
				// A push needs a pushable platform on the side the player faces, a held direction
				// key, and no wall slide.
				if ( CurrentSidePlatform.IsPushable() )
				{
					if ( m_AttachedToWallTimer <= 0 )
					{
						int PushDir = m_bFacingRight ? 1 : -1;
						if ( m_CurrentSidePlatformSide == PushDir )
						{
							if ( m_bLeftKeyDown || m_bRightKeyDown )
							{
	                            m_PushingBlockTimer = (1.0f/20.0f);
							}
						}
					}
				}
			}
			
			// clip velocity
			if ( m_XV < -m_HorizontalMaxSpeed )
			{
				// The ±4 cap applies before this step's acceleration, so held speed can reach
				// 4.525.
				m_XV = -m_HorizontalMaxSpeed;
			}
			
			if ( m_XV > m_HorizontalMaxSpeed )
			{
				m_XV = m_HorizontalMaxSpeed;
			}
			
			// Held direction time is capped at 10 s and resets as soon as no direction is held.
			if ( m_bLeftKeyDown || m_bRightKeyDown )
			{
				m_LRHeldTimer += ( 1.0f / 60.0f );
				
				if ( m_LRHeldTimer > 10 )
				{
					m_LRHeldTimer = 10;
				}
			}
			else
			{
				m_LRHeldTimer = 0;
			}
			
			// Acceleration ramps over 0.07 s: a force scale of 0.24 after one frame, 0.48 after
			// two, and full from the fifth.
			float AccelScale = m_LRHeldTimer / m_HorizontalAccelSpeed;
			if ( AccelScale > 1 )
			{
				AccelScale = 1;
			}
			
			// A run-dust burst starts on the first frame a direction is pressed, when grounded
			// outside fluids, not blocked by a wall, not on a platform, and past the cooldown.
			if ( !m_bLRKeysPressed )
			{
				if ( m_bLeftKeyDown || m_bRightKeyDown )
				{
					if ( m_bOnGround && !m_bInWater && !m_bInSlime && !m_bInLavaPoison )
					{
						bool ShowRunDust = true;
						
						if ( m_bLeftKeyDown && bTouchingLeftWall )
						{
							ShowRunDust = false;
						}
						if ( m_bRightKeyDown && bTouchingRightWall )
						{
							ShowRunDust = false;
						}
						
						if ( m_CurrentPlatform != null )
						{
							ShowRunDust = false;
						}
						
						if ( ShowRunDust && m_RunSmokeActiveTimer <= -1.45f )
						{
							m_RunSmokeActiveTimer = 0.4f;
						}
					}
				}
			}
			
			// During a burst emission falls from 66 × 0.9 = 59.4 to 33 over 0.4 s. Leaving the
			// ground with vertical speed over 1.75 ends it early.
			if ( m_RunSmokeActiveTimer > 0 )
			{
				m_RunSmokeActiveTimer -= 1.0f / 60.0f;
			
				m_RunSmoke.emissionRate = 66.0f * ( m_RunSmokeActiveTimer + 0.5f );
						
				if ( !bTouchingGround && Mathf.Abs( m_YV ) > 1.75f )
				{
					m_RunSmoke.emissionRate = 0;
					m_RunSmokeActiveTimer = 0;						
				}
			}
			else
			{
				// After a burst the timer keeps falling to -1.5. Reaching -1.45 from 0 takes 87
				// frames, which is the cooldown between bursts.
				m_RunSmokeActiveTimer -= 1.0f / 60.0f;
				m_RunSmoke.emissionRate = 0;

				if ( m_RunSmokeActiveTimer < -1.5f )
				{
					m_RunSmokeActiveTimer = -1.5f;
				}
			}
			
			// The push animation phase runs continuously; it only shows while pushing.
			m_PushAnimFrame += (1.0f / 60.0f);			
			
			m_bLRKeysPressed = false;
			
			// left/right?
			if ( m_bLeftKeyDown )
			{
				m_bLRKeysPressed = true;
				
				m_bFacingRight = false;
				
				// increment velocity.
				if ( bTouchingLeftWall == false )
				{
					// In a web, horizontal input only accelerates while jump is also held.
					if ( m_bInWeb )
					{
						if ( m_bJumpKeyDown )
						{
							m_XV -= m_HorizontalForce * AccelScale;
							m_bGameTimerStarted = true;
							
							m_AnimFrame += 0.004f * m_AnimFrameRate * FootSlideModifier;
						}
					}
					else
					{
						m_XV -= m_HorizontalForce * AccelScale;
						m_bGameTimerStarted = true;
						
						m_AnimFrame += 0.004f * m_AnimFrameRate * FootSlideModifier;
					}
				}				
			}
			
			if ( m_bRightKeyDown )
			{
				m_bLRKeysPressed = true;
				
				m_bFacingRight = true;
				
				// increment velocity.
				if ( bTouchingRightWall == false )
				{
					if ( m_bInWeb )
					{
						if ( m_bJumpKeyDown )
						{
							m_XV +=  m_HorizontalForce * AccelScale;
							m_bGameTimerStarted = true;
							
							m_AnimFrame += 0.004f * m_AnimFrameRate * FootSlideModifier;
						}
					}
					else
					{
						m_XV += m_HorizontalForce * AccelScale;
						m_bGameTimerStarted = true;
						
						m_AnimFrame += 0.004f * m_AnimFrameRate * FootSlideModifier;
					}
				}
			}
			
			// testing wallslide, only available if pushing agains tthe wall.
			if ( m_bLeftKeyDown )
			{
				// A wall slide needs the player pushing into a wall, airborne, falling, under no
				// roof and outside fluids. The samples 37.5 px below the feet in the foreground
				// and 47.5 px below in the water layer must both have bit 0 set. A moving pushable
				// side platform cannot be slid on.
				if ( bTouchingLeftWall && !bTouchingGround && m_YV > 0 && !bTouchingRoof && !bInWater && !bInSlime && !bInWeb )
				{
					uint P0 = BaseMap.GetPoint( m_NearbyPlatforms, m_X + 20, m_Y + 20 + 17.5f, eCollisionLayer.Foreground, 0 );
					uint P1 = BaseMap.GetPoint( null, m_X + 20, m_Y + 20 + 27.5f, eCollisionLayer.Water, 0 );
					
					if ( ( P0 & ( 1<<0 ) ) != 0 )
					{
						if ( ( P1 &( 1<<0 ) ) != 0 )
						{
							bool Valid = true;
							
							if ( m_CurrentSidePlatform != null )
							{
								if ( m_CurrentSidePlatform.IsPushable() )
								{
									if ( m_CurrentSidePlatform.IsMoving() )
									{
										Valid = false;
									}
								}
							}
							
							if ( Valid == true )
							{
								m_bAttachedToWall = true;
								// Each qualifying frame refreshes the slide for 0.1 s, six frames.
								m_AttachedToWallTimer = 6.0f / 60.0f;
							}
						}
					}
				}
			}
			
			if ( m_bRightKeyDown )
			{
				if ( bTouchingRightWall && !bTouchingGround && m_YV > 0 && !bTouchingRoof && !bInWater && !bInSlime && !bInWeb )
				{
					uint P0 = BaseMap.GetPoint( m_NearbyPlatforms, m_X + 20, m_Y + 20 + 17.5f, eCollisionLayer.Foreground, 0 );
					uint P1 = BaseMap.GetPoint( null, m_X + 20, m_Y + 20 + 27.5f, eCollisionLayer.Water, 0 );
					
					if ( ( P0 & ( 1<<0 ) ) != 0 )
					{
						if ( ( P1 &( 1<<0 ) ) != 0 )
						{
							bool Valid = true;
							
							if ( m_CurrentSidePlatform != null )
							{
								if ( m_CurrentSidePlatform.IsPushable() )
								{
									if ( m_CurrentSidePlatform.IsMoving() )
									{
										Valid = false;
									}
								}
							}
							
							if ( Valid == true )
							{
								m_bAttachedToWall = true;
								m_AttachedToWallTimer = 6.0f / 60.0f;
							}
						}
					}
				}
			}
			
			// No wall means no slide at all: the timer drops to -1 at once.
			if ( !bTouchingLeftWall && !bTouchingRightWall )
			{
				m_AttachedToWallTimer = -1;
			}
			
			// Gripping mud cancels wall sliding the same way.
			if ( m_bCurGrippingMud )
			{
				m_AttachedToWallTimer = -1;
			}
			
	
			// spring applying velocity if not holding jump.
			if ( m_bInWeb && !m_bJumpKeyDown )
			{
				// In a web without jump held, speed loads the springs, which offset the sprite,
				// and a constant 6 pulls the Y spring. Speed then drops to 83% per frame.
				m_WebSpringX.AddCurrent( -m_XV * 3 );
				m_WebSpringY.AddCurrent( m_YV * 3 );
				
				m_WebSpringY.AddCurrent( 6.0f );	// force down
				
				m_XV *= 0.83f;
				m_YV *= 0.83f;
			}
			
			// wall jump?
			if ( m_bWallJumpActive )
			{
				// The wall jump push adds to m_XV each frame and shrinks by 10%. From 3.25 it
				// falls under 0.02 after about 49 frames, or ends on landing. For the first 0.5 s
				// the facing follows the speed direction.
				m_WallJumpActiveTimer += 1.0f / 60.0f;
				
				m_XV += m_WallJumpForce;
				m_WallJumpForce *= 0.9f;
				
				if ( Mathf.Abs( m_WallJumpForce ) < 0.02f || m_bOnGround )
				{
					m_bWallJumpActive = false;
					m_WallJumpForce = 0;
					m_WallJumpActiveTimer = 0;
				}
				
				if ( m_WallJumpActiveTimer < 0.5f )
				{
					if ( m_XV < 0 )
					{
						m_bFacingRight = false;
					}
					else
					{
						m_bFacingRight = true;
					}
				}
			}
			
			// The bounce window shrinks by 1/60 per frame. It reopens at 0.1 s while the platform
			// stood on reports disappearing on both axes.
			m_BounceValidTimer -= 1.0f / 60.0f;
			if ( m_BounceValidTimer < 0 )
			{
				m_BounceValidTimer = 0;
			}
			
			if ( m_CurrentPlatform != null )
			{
				if ( DisappearY )
				{
					if ( DisappearX )
					{
						m_BounceValidTimer = 1.0f / 10.0f;
					}
				}
			}
			
			// Below 0.35 horizontal speed the running phase resets, so moving off again starts
			// from the first running cell.
			if ( Mathf.Abs( m_XV ) < 0.35f )
			{
				m_AnimFrame = 0;
			}
			
			// jump
			if ( m_bJumpKeyDown )
			{
				// Holding jump resets m_TimeSinceLastJump on every frame, which also keeps the
				// snap-down above disabled until 0.8 s after release.
				m_TimeSinceLastJump = 0;
				
				// A wall jump needs a touched wall, an active slide, an armed jump, no ground,
				// fluid, bounce block or roof, and no water or slime under the feet.
				bool WallJump = false;
				if ( bTouchingLeftWall || bTouchingRightWall )
				{	// wall jump conditions
					if ( !bTouchingGround && !bInWater && !bHalfWaterTouch && !bInSlime && !bHalfSlime && !bTouchingBounceBlock && !bTouchingRoof )
					{	// wall ready for jumping?
						if ( m_AttachedToWallTimer > 0 )
						{	// is wall sliding active?
							if ( m_bJumpValid )
							{	// is the jump button valid?
								WallJump = true;
							}
						}
					}
				}
				
				if ( WallJump )
				{
					{
						// The water (bit 2) and slime (bit 12) samples are taken 35.5 px below the
						// foot line.
						uint P0 = BaseMap.GetPoint( m_NearbyPlatforms, m_X + 20, m_Y + 35.5f, eCollisionLayer.Water, 0 );
						
						if ( ( P0 &( 1<<2 ) ) != 0 )
						{
							WallJump = false;
						}
					}
					
					{
						uint P2 = BaseMap.GetPoint( m_NearbyPlatforms, m_X + 20, m_Y + 35.5f, eCollisionLayer.Foreground, 0 );
						
						if ( ( P2 &( 1<<12 ) ) != 0 )
						{
							WallJump = false;
						}
					}
				}
				
				if ( WallJump )
				{
					SoundFXManager.instance.PlaySound( "Jump", 1, true );
					SaveManager.instance.m_Stat_NumWallJumps++;
					
					// A wall jump launches at the full 11.4 upward and pushes 3.25 away from the
					// wall. It ends the slide and forgets the last rope, so it can be grabbed
					// again.
					m_YV = -m_JumpForce;
					
					// activate wall jump.
					m_bWallJumpActive = true;
					m_WallJumpActiveTimer = 0;
					
					Vector3 Offset = new Vector3( m_X + 22, m_Y - 12, 0 );
					
					if ( bTouchingLeftWall )
					{
						Offset.x -= 15;
					}
					else
					{
						Offset.x += 12;
					}
					
					Offset.y = -Offset.y;
					Offset.z = 1125.0f / 2.5f;
					
					GameObject P = GamePrefabStore.instance.CreatePrefab( "ALT_pfbFXSmokePuffs", false );
					P.transform.eulerAngles = new Vector3( 270, 0, 0 );
					
					ParticleSystem SD = P.GetComponent( typeof( ParticleSystem ) ) as ParticleSystem;
					if ( SD != null )
					{
						SD.Play();
					}
					P.transform.position = Offset;
					
					if ( bTouchingLeftWall )
					{
						m_WallJumpForce = 3.25f;
					}
					else if ( bTouchingRightWall )
					{
						m_WallJumpForce = -3.25f;
					}
					
					m_AttachedToWallTimer = 0.0f;
					
					m_bJumpValid = false;
					
					m_CurRopeObject = null;
					m_CurRopeAttachmentTrigger = null;
				}
				else
				{
					// standing on something?
					if ( m_TimeSinceOnGround < 0.073f || bInWater || bInSlime || bInWeb )
					{	// not touching head on something.
						// A ground jump needs ground contact under 0.073 s ago, or any water,
						// slime or web contact, and no roof or bounce block. Setting
						// m_TimeSinceOnGround to 10 uses up the grace time.
						if ( bTouchingRoof == false && bTouchingBounceBlock == false )
						{
							m_JumpHeldTimer = 0;
						
							m_TimeSinceOnGround = 10;
						
							// If the player landed on this step and jump has been held more than
							// 0.14 s, the jump is refused. A press within 0.14 s before landing
							// still jumps.
							if ( bTouchingGround )	// disables jump some of the time.
							{
								if ( m_bOnGroundLastFrame == false )
								{
									if ( m_TimeSinceJumpButtonHeld > 0.14f )
									{
										m_bJumpValid = false;
									}
								}
							}
							
							if ( bInWater )
							{
								m_bAttachedToWall = false;
								m_AttachedToWallTimer = 0;
							
								if ( bHalfWaterTouch )	// surfacing jump from water.
								{
									// guard against early jump...
									bool bAllowPressJump = true;
									// A surface jump needs at least 0.43 s spent fully submerged
									// since the player last left water and slime.
									if ( m_TimeSinceInWater < 0.43f )
									{
										m_bJumpValid = false;
									}
									
									// bTouchingWall is set when a sample about 40 px to the facing
									// side, 93 px above the feet, has bit 0. It is cleared again
									// if the sample there 18 px above the feet has bit 0. With
									// bAllowPressJump always true, the jump fires when
									// m_bJumpValid or bTouchingWall is set.
									bool bTouchingWall = false;
									
									if ( m_bFacingRight )
									{
										uint P = BaseMap.GetPoint( m_X+16 + 40, m_Y - 93, eCollisionLayer.Foreground );
										if ( ( P & ( 1 ) ) != 0 )
										{
											bTouchingWall = true;
										}

										P = BaseMap.GetPoint( m_X + 16 + 40, m_Y - 18, eCollisionLayer.Foreground );
										if ( ( P & ( 1 ) ) != 0 )
										{
											bTouchingWall = false;
										}
									}
									else
									{
										uint P = BaseMap.GetPoint( m_X + 16 - 40, m_Y - 93, eCollisionLayer.Foreground );
										if ( ( P & ( 1 ) ) != 0 )
										{
											bTouchingWall = true;
										}

										P = BaseMap.GetPoint( m_X + 16 - 40, m_Y - 18, eCollisionLayer.Foreground );
										if ( ( P & ( 1 ) ) != 0 )
										{
											bTouchingWall = false;
										}
									}
									
									if ( ( bAllowPressJump == true && m_bJumpValid == true ) || ( bTouchingWall == true ) )
									{
										SaveManager.instance.m_Stat_NumJumps++;
										m_YV = -m_JumpForce * m_WaterSurfaceJumpForce;
										m_bJumpValid = false;
									}
								}
								else
								if ( m_bJumpValid == true )	// underwater jump?
								{
									SaveManager.instance.m_Stat_NumJumps++;
									// The underwater jump is 11.4 × 0.35 × 2 = 7.98; like the
									// surface jump, it plays no sound.
									m_YV = -m_JumpForce * m_WaterJumpForce * 2;
									m_bJumpValid = false;
								}
							}
							else
							if ( bInSlime )
							{
								m_bAttachedToWall = false;
								m_AttachedToWallTimer = 0;
							
								if ( bHalfSlime )	// surfacing jump from slime.
								{
									bool bAllowPressJump = true;
									if ( bAllowPressJump == true && m_bJumpValid == true )
									{
										SaveManager.instance.m_Stat_NumJumps++;
										
										m_YV = -m_JumpForce * m_SlimeSurfaceJumpForce;
										m_bJumpValid = false;
									}
								}
								else
								if ( m_bJumpValid == true )	// jump inside slime?
								{
									SaveManager.instance.m_Stat_NumJumps++;
									
									m_YV = -m_JumpForce * m_SlimeJumpForce * 2;
									m_bJumpValid = false;
								}
							}
							else
							if ( bInWeb )
							{
								if ( m_bJumpValid == true )	// jump inside web?
								{
									SaveManager.instance.m_Stat_NumJumps++;
									
									m_YV = -m_JumpForce * m_WebJumpForce;
									m_bJumpValid = false;
									
									SoundFXManager.instance.PlaySound( "Jump", 1, true );
								}
							}
							else
							{
								// No ground jump while on a slide shape. Mud gives 7.8 instead of
								// 11.4, and the dust puff appears at the last ground position.
								if ( bOnSlope == false )
								{
									if ( m_bJumpValid == true )
									{
										if ( bTouchingMudBlock == true )
										{
											m_YV = -m_MudJumpForce;
										}
										else
										{
											m_YV = -m_JumpForce;
										}
										
										Vector3 Offset = new Vector3( m_LastGroundX + 22, m_LastGroundY, 0 );
										Offset.y = -Offset.y;
										Offset.z = 1125.0f / 2.5f;
										
										GameObject P = GamePrefabStore.instance.CreatePrefab( "ALT_pfbFXSmokePuffs", false );
										P.transform.eulerAngles = new Vector3( 270, 0, 0 );
										
										ParticleSystem SD = P.GetComponent( typeof( ParticleSystem ) ) as ParticleSystem;
										if ( SD != null )
										{
											SD.Play();
										}
										P.transform.position = Offset;

										SoundFXManager.instance.PlaySound( "Jump", 1, true );
										m_bJumpValid = false;
										SaveManager.instance.m_Stat_NumJumps++;
										
										// Jumping from a moving platform adds its last movement to
										// the velocity unless the bounce window is open. A
										// platform rising 2 per frame turns -11.4 into -13.4.
										if ( m_CurrentPlatform != null && PlatTravel.magnitude > 0 && m_BounceValidTimer <= 0 )
										{
											float MovementScale = 1.0f;
											
											m_XV += PlatTravel.x * MovementScale;
											m_YV += PlatTravel.y * MovementScale;
										}
										
										// Inside the bounce window the jump gains 4 more upward
										// speed, from 11.4 to 15.4, and the window closes.
										if ( m_BounceValidTimer > 0 )
										{
											m_YV -= 4.0f;
											m_BounceValidTimer = 0;
											
											SoundFXManager.instance.PlaySound( "Trampoline", 1, true );
										}
									}
								}
							}
							
							m_bGameTimerStarted = true;
						}
					}
				}
				
				if ( !bTouchingBounceBlock )
				{
					// jump held timer for jump-fix codes.
					m_JumpHeldTimer += 1.0f / 60.0f;
				}
			}
			else
			{
				// Releasing jump within 0.35 s while still rising, and more than 0.4 s after a
				// bounce, keeps a quarter of the speed: -6 becomes -1.5.
				if ( m_JumpHeldTimer > 0 && m_TimeSinceLastBounce > 0.4f && m_JumpHeldTimer < 0.35f && m_YV < 0)
				{
					m_YV *= 0.25f;
				}
				
				m_JumpHeldTimer = 0;
			}

			// Statistics count distance in units of 20 px. Moving 4 right and 3 down adds 5 / 20 =
			// 0.25 travelled and 3 / 20 = 0.15 fallen.
			float DeltaX = Mathf.Abs( m_X - OldX );
			float DeltaY = m_Y - OldY;
			if ( DeltaY > 0 )
			{
				SaveManager.instance.m_Stat_DistanceFallen += DeltaY / 20;
			}
			float Dist = new Vector2( DeltaX, DeltaY ).magnitude / 20;
			
			SaveManager.instance.m_Stat_DistanceTravelled += Dist;		
			SaveManager.instance.m_Stat_PlayingTime += (1.0f/60.0f);
			
			if ( m_bInWater )
			{
				SaveManager.instance.m_Stat_DistanceSwam += Dist;		
				SaveManager.instance.m_Stat_PlayingTimeUnderwater += (1.0f/60.0f);
			}
		}
		while ( LeaveUpDateLoop == false );
		
		// Pickups and triggers run after the physics pass, at the final position of this step.
		UpdatePickups( BaseMap );
		
		// Reverb is switched off on every step and turned back on by any activateReverb trigger
		// touched in UpdateTriggers.
		BaseMap.ActivateReverbTrigger( false );
		
		UpdateTriggers( BaseMap, GameTime );
		
		// update gameobject
		if ( m_WebLightRange > 0 )
		{
			// The world position floors X, flips Y to -m_Y (floored, plus 1) and uses depth 425.
			// In a web the springs shift the sprite by -8 times their values.
			m_GameObject.transform.position = new Vector3( Mathf.Floor( m_X + m_WebSpringX.GetCurrent() * -8.0f ), Mathf.Floor( -m_Y + m_WebSpringY.GetCurrent() * -8.0f ) + 1, 425.0f );
		}
		else
		if ( m_bAttachedToRope && m_RopeAttachmentType == Trigger.eMode.warp )
		{
			// Warp offsets are added after flooring so the spin circles smoothly.
			m_GameObject.transform.position = new Vector3( Mathf.Floor(m_X) + m_WarpXOffset, Mathf.Floor(-(m_Y + 0.01f)) + 1 + m_WarpYOffset, 425.0f );
		}
		else
		if ( m_bKilled )
		{
			// A dead body is shifted to rotate around its centre. At tilt 0 both offsets are 0. At
			// 30°, OffsetX is -20 + 17.32 = -2.68 and OffsetY is -10 + 2 = -8.
			float OffsetX = -20;
			OffsetX += Mathf.Sin( ( m_SlideAngle + 90 ) * Mathf.Deg2Rad ) * 20;
			float OffsetY = Mathf.Cos( ( m_SlideAngle + 90 ) * Mathf.Deg2Rad ) * 20;
			
			if ( Mathf.Abs( m_SlideAngle ) > 10 )
			{
				OffsetY += 2;
			}
			
			m_GameObject.transform.position = new Vector3( Mathf.Floor(m_X - OffsetX),  Mathf.Floor(-(m_Y + 0.01f + OffsetY)) + 1, 425.0f );
		}
		else
		{
			m_GameObject.transform.position = new Vector3( Mathf.Floor(m_X),  Mathf.Floor(-(m_Y + 0.01f)) + 1, 425.0f );
		}

		UpdatePlayerUV();
		
		// The bounding box follows the body side of the feet. Standing uses (m_X+10, m_Y-35, 16,
		// 35), which spans the 35 px up to the feet. Swimming uses (m_X+4, m_Y-33, 32, 17).
		// Inverted gravity mirrors these to the larger-Y side.
		if ( m_bGravityPositive )
		{
			if ( m_bSwimming )
			{
				m_BBox.Set( m_X + 4, m_Y - 33, 32, 17 );
			}
			else
			{
				m_BBox.Set( m_X + 10, m_Y - 35, 16, 35 );
			}
		}
		else
		{
			if ( m_bSwimming )
			{
				m_BBox.Set( m_X + 4, m_Y + 16, 32, 17 );
			}
			else
			{
				m_BBox.Set( m_X + 10, m_Y, 16, 35 );
			}
		}
	}
	
	public bool					GetGravityPositive()
	{
		return m_bGravityPositive;
	}
	
	/// <summary>
	/// Switches gravity. The sprite is mirrored vertically by a Y scale of -1, and unless bAdjustY
	/// is false m_Y moves by 25 px, the height of one sheet cell. The run dust emitter moves to
	/// match, and vertical speed is cleared. It uses m_GameObject, so it needs Create and must not
	/// follow Kill.
	/// </summary>
	public void					SetGravityPositive( bool bPositive, bool bAdjustY = true )
	{
		m_bGravityPositive = bPositive;
		
		if ( m_bGravityPositive )
		{
			m_GameObject.transform.localScale = new Vector3( 1, 1, 1 );
			
			if ( bAdjustY )
			{
				m_Y += 25.0f;
			}
			
			m_RunSmoke.gameObject.transform.localPosition = new Vector3( 22, 0, 0 );
		}
		else
		{
			m_GameObject.transform.localScale = new Vector3( 1, -1, 1 );
			if ( bAdjustY )
			{
				m_Y -= 25.0f;
			}
			
			m_RunSmoke.gameObject.transform.localPosition = new Vector3( 22, 7, 0 );
		}

		m_YV = 0;
	}
	
	private void				UpdateSpotlight()
	{
	}
	
	/// <summary>
	/// Fades the secret-area light in while the body centre, 20 px from the feet on the body side,
	/// is over a SecretArea tile. The range rises 15 per frame inside and falls 10 outside, within
	/// 0 to 150: 10 frames to full, 15 to off.
	/// </summary>
	private void				UpdateSecretAreaVisibilty( Map BaseMap )
	{
		float LastRange = m_SecretAreaLightRange;
		
		float PlayerTestY = -20;
		if ( m_bGravityPositive == false )
		{
			PlayerTestY = 20;
		}
		
		if ( BaseMap.GetTile( m_X + 20, m_Y + PlayerTestY, eCollisionLayer.SecretArea, false ) != 0 )
		{
			m_SecretAreaLightRange += 15;
		}
		else
		{
			m_SecretAreaLightRange -= 10;
		}

		m_SecretAreaLightRange = Mathf.Clamp( m_SecretAreaLightRange, 0, 150 );
		
		// The light is rewritten only when the range changed or the scale is above 1. Red is range
		// / 150 and green is 1 / (2 × scale): 0.5 at scale 1, about 0.083 at scale 6.
		if ( m_SecretAreaLightRange != LastRange || m_CurSecretAreaScale > 1 )
		{
			m_SecretAreaLight.range = m_SecretAreaLightRange * m_CurSecretAreaScale;
			m_SecretAreaLight.color = new Color( m_SecretAreaLightRange / 150.0f, 1.0f / ( m_CurSecretAreaScale * 2 ), 1.0f, 1 );
			
			if ( m_SecretAreaLightRange <= 0 )
			{
				m_SecretAreaLight.enabled = false;
			}
			else
			{
				m_SecretAreaLight.enabled = true;
			}
		}

		// The scale target decays by 0.075 per frame. A showSecretArea trigger adds 0.15 per
		// frame, so standing inside one raises it by a net 0.075 per frame, up to 6.
		m_SecretAreaScale -= 0.075f;
		m_SecretAreaScale = Mathf.Clamp( m_SecretAreaScale, 1, 6 );
		
		m_CurSecretAreaScale = Mathf.Lerp( m_CurSecretAreaScale, m_SecretAreaScale, 0.07f );
	}
	
	/// <summary>
	/// Fades the web light by 10 per frame, toward 130 after a step in a web and toward 0
	/// otherwise. While it is on, the springs are stepped and their values go into its colour; when
	/// it goes off, both springs snap back to 0.
	/// </summary>
	private void				UpdateWebRipple( Map BaseMap )
	{
		if ( m_bInWebLastFrame )
		{
			m_WebLightRange += 10;
		}
		else
		{
			m_WebLightRange -= 10;
		}
		
		m_WebLightRange = Mathf.Clamp( m_WebLightRange, 0, 130 );
		
		if ( m_WebLightRange > 0 )
		{
			m_WebLight.range = 220;
			// The light colour carries the range times 0.00665 (0.86 at 130) and the two spring
			// values.
			m_WebLight.color = new Color( m_WebLightRange * 0.00665f, m_WebSpringX.GetCurrent(), m_WebSpringY.GetCurrent(), 1 );
			m_WebLight.enabled = true;
			
			m_WebSpringX.Update();
			m_WebSpringY.Update();
		}
		else
		{
			m_WebLight.enabled = false;
			
			m_WebSpringX.SetCurrent( 0, true );
			m_WebSpringY.SetCurrent( 0, true );
		}		
	}
	
	/// <summary>
	/// Drives the slime light through a spring. The range moves 10 per frame toward 150 after a
	/// step in slime and toward 0 otherwise. While in slime, speed adds to the spring target: range
	/// 150 with m_XV 2 and m_YV 1 gives 150 + 50 + 5 = 205.
	/// </summary>
	private void				UpdateSlimeDistortion( Map BaseMap )
	{
		float LastRange = m_SlimeLightRange;
		
		if ( m_bInSlimeLastFrame )
		{
			m_SlimeLightRange += 10;
		}
		else
		{
			m_SlimeLightRange -= 10;
		}
		
		m_SlimeLightRange = Mathf.Clamp( m_SlimeLightRange, 0, 150 );
		
		float tempTarget = m_SlimeLightRange;
		
		if ( m_bInSlimeLastFrame )
		{
			tempTarget += m_XV * 25 + m_YV * 5;
		}
		
		m_SlimeSpring.SetTarget( tempTarget );
		m_SlimeSpring.Update();
		
		float val = m_SlimeSpring.GetCurrent();
		
		m_SlimeLight.range = 150;
		m_SlimeLight.color = new Color( ( val * 0.00665f ) * 0.5f, 1, 1, 1 );

		// The light is lit only while the spring's value is above 1 in size, so it goes out once
		// the spring settles.
		if ( Mathf.Abs( val ) <= 1 )
		{
			m_SlimeLight.enabled = false;
		}
		else
		{
			m_SlimeLight.enabled = true;
		}
	}
	
	/// <summary>
	/// Ages each camera region by 1/70 per frame and drops expired ones. HitTrigger adds 2/60 per
	/// frame while the player is inside, capped at 1, so an occupied region gains about 0.019 per
	/// frame and reaches 1 in about 52 frames. A full region lasts 70 frames after the player
	/// leaves.
	/// </summary>
	private void				UpdateCameraRegions()
	{
		int NumSlots = m_CurCameraRegions.Count;
		
		for ( int i = 0; i < NumSlots; i++ )
		{
			PlayerCameraRegion Reg = m_CurCameraRegions[i];
			
			Reg.m_Timer -= ( 1.0f / 70.0f );
			if ( Reg.m_Timer < 0 )
			{
				m_CurCameraRegions.RemoveAt( i );
				NumSlots--;
			}
		}
	}

	/// <summary>
	/// Gives every current region full weight at once, so the camera uses them without easing in.
	/// </summary>
	public void SnapCameraRegions()
	{
		int NumSlots = m_CurCameraRegions.Count;
		
		for ( int i = 0; i < NumSlots; i++ )
		{
			PlayerCameraRegion Reg = m_CurCameraRegions[i];
			
			Reg.m_Timer = 1;
		}
	}
	
	/// <summary>
	/// Collectables live at half the scale of player coordinates: Create doubles level positions
	/// and CollectCoin doubles m_Pos. The body centre is halved, so m_X 100, m_Y 200 tests (60, 90)
	/// with radius 14 under normal gravity.
	/// </summary>
	private void				UpdatePickups( Map BaseMap )
	{
		if ( m_bGravityPositive )
		{
			BaseMap.ProcessCollectables( ( m_X + 20 ) / 2, ( m_Y - 20 ) / 2, 14, new Map.HitCollectable( CollectCoin ) );
		}
		else
		{
			BaseMap.ProcessCollectables( ( m_X + 20 ) / 2, ( m_Y + 20 ) / 2, 14, new Map.HitCollectable( CollectCoin ) );
		}
	}
	
	/// <summary>
	/// Tests triggers at the body centre, 20 px from the feet on the body side. HitTrigger runs for
	/// each trigger touched.
	/// </summary>
	public	void				UpdateTriggers( Map BaseMap, float GameTime )
	{
		if ( m_bGravityPositive )
		{
			BaseMap.ProcessTriggers( m_X + 20, m_Y - 20, new Map.HitTrigger( HitTrigger ), true, GameTime );
		}
		else
		{
			BaseMap.ProcessTriggers( m_X + 20, m_Y + 20, new Map.HitTrigger( HitTrigger ), true, GameTime );
		}
	}
	
	/// <summary>
	/// Called for each collectable the player overlaps. The first time, it marks the item collected
	/// and removes it from the group's mesh. It spawns the type's pickup effect, plays its sound,
	/// and counts coins and skulls. It returns true only then. The item must be one of the four
	/// types handled here, since the effect is positioned in every case.
	/// </summary>
	private bool				CollectCoin( CollectableGroup Group, int Index )
	{
		if ( Group.m_CollectableList[Index].m_bCollected == false )
		{
			Group.m_CollectableList[Index].m_bCollected = true;
			Group.RemoveCollectableFromMesh( Index );
			
			GameObject fx = null;
			
			switch ( Group.m_CollectableList[Index].m_Type )
			{
				case eCollectableType.coin:
					fx = GamePrefabStore.instance.CreatePrefab( "ALT_CoinPickupFX", true );
					fx.transform.eulerAngles = new Vector3( 270, 0, 0 );
					if ( m_bInWater )
					{
						SoundFXManager.instance.PlaySound( "CoinUnderwater", 0.6f, true );
					}
					else
					{
						SoundFXManager.instance.PlaySound( "Coin", 0.6f, true );
					}

					SaveManager.instance.m_Stat_CoinsCollected ++;
					break;
				
				case eCollectableType.skull:
					fx = GamePrefabStore.instance.CreatePrefab( "ALT_SkullPickupRingFX", true );
					fx.transform.eulerAngles = new Vector3( 270, 0, 0 );
					SoundFXManager.instance.PlaySound( "Skull", 1.0f, true );

					SaveManager.instance.m_Stat_SkullsCollected ++;
					break;

				case eCollectableType.finalpuzzlepickup:
					fx = GamePrefabStore.instance.CreatePrefab( "ALT_SkullPickupRingFX", true );
					fx.transform.eulerAngles = new Vector3( 270, 0, 0 );
					SoundFXManager.instance.PlaySound( "Skull", 1, true );
					break;
					
				case eCollectableType.daycharm:
					fx = GamePrefabStore.instance.CreatePrefab( "ALT_DayCharmPickupFX", true );
					fx.transform.eulerAngles = new Vector3( 270, 0, 0 );
					SoundFXManager.instance.PlaySound( "DayCharm", 1, true );
					break;
			}
			
			// The effect position doubles the item position back to player scale and flips Y for
			// world space, at depth 450.
			Vector3 offset = ( Vector3 )( ( Group.m_CollectableList[Index].m_Pos ) * 2.0f );
			
			offset.y = -offset.y;
			offset.z = 450.0f;
			
			fx.transform.position = offset;
			
			ParticleSystem SD = fx.GetComponent( typeof( ParticleSystem ) ) as ParticleSystem;
			if ( SD != null )
			{
				SD.Play();
			}
			
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Handles one trigger the player's centre is inside. It runs on every frame the player stays
	/// inside, so most cases are per-frame effects. It always returns false.
	/// </summary>
	private bool				HitTrigger( Map BaseMap, Trigger HitTrigger, float GameTime )
	{
		switch ( HitTrigger.GetMode() )
		{
			case Trigger.eMode.warp:
			case Trigger.eMode.warpTarget:
				{
					// A warp captures the player only when they are free and alive, and only if it
					// has a destination and is not the warp the player just arrived at.
					if ( m_bAttachedToRope || m_bKilled )
					{
						break;		
					}
					
					Warp W = HitTrigger as Warp;
					if ( W.GetDestination() != null && W != m_CurRopeAttachmentTrigger )
					{
						m_bAttachedToRope = true;
						m_RopeAttachmentType = Trigger.eMode.warp;
						m_CurRopeObject = null;
						m_CurRopeAttachmentTrigger = W;

						m_CurWarpState = eWarpState.Entering;
						m_CurWarpStateTimer = 0;
						m_WarpSpinSpeed = 0;
						m_WarpSpin = 0;
						m_WarpXOffset = m_WarpYOffset = 0;
					}
				}
				break;
				
			case Trigger.eMode.cairn:
					{
						// A cairn takes the collected rock: when IncrementCairnCount reports true,
						// both rock flags on the map are cleared.
						if ( BaseMap.GetRockCollected() )
						{
							if ( (HitTrigger as Cairn).IncrementCairnCount() )
							{
								BaseMap.SetRockCollected( false );
								BaseMap.SetRockAlreadyCollected( false );
							}
						}
					}
					break;
					
			case Trigger.eMode.cairnRock:
					BaseMap.SetRockCollected( true );
					break;
					
			case Trigger.eMode.mapEnd:
					{
						if ( m_bKilled == false && m_bGameTimerFinished == false )
						{
							// Map end fires once, while alive: five completion effects 48 px above
							// the trigger's bottom, then m_bGameTimerFinished, which stops input
							// and ghost recording.
							for ( int i = 0; i < 5; i++ )
							{
				                GameObject fx = GamePrefabStore.instance.CreatePrefab("LevelCompleteFX", true);

								Vector3 Offset = new Vector3(HitTrigger.GetCentreX(), HitTrigger.GetBottomY(), 465.0f);
								Offset.y -= 48;
								
								Offset.y = -Offset.y;
								Offset.z = 485.0f;
								fx.transform.position = Offset;												
							}
							
							
							SoundFXManager.instance.PlaySound( "LevelComplete", 0.6f, true );
							
							HitTrigger.SetActivated( true );
							
							m_bGameTimerFinished = true;
						}
					}
					break;
					
			case Trigger.eMode.mapCheckpoint:
					{
						bool bPrestigeMode = PlayerPrefs.GetInt( "PrestigeMode", 0 ) != 0;
						
						// A checkpoint only counts when SaveManager reports difficulty 0, the
						// PrestigeMode preference is 0, its gravity side matches the player's, and
						// the player is alive. The effect and sound play only when it was not
						// already activated.
						if ( SaveManager.instance.GetDifficultyLevel() == 0 && !bPrestigeMode && (((HitTrigger as MapCheckpoint).GetCheckpointGravityPositive() == m_bGravityPositive) && !m_bKilled))
						{
							if ( HitTrigger.GetActivated() == false )
							{
								SoundFXManager.instance.PlaySound( "HitCheckpoint", 0.6f, true );
								
								Vector2 Pos = HitTrigger.GetCentre();
								
								if ( (HitTrigger as MapCheckpoint).GetCheckpointGravityPositive() )
								{
									GameObject fx = GamePrefabStore.instance.CreatePrefab( "ALT_CheckpointFX", true );
									fx.transform.eulerAngles = new Vector3( 270, 0, 0 );
									
									Vector3 OffPos = new Vector3( Pos.x, -( Pos.y + 6 ), 400.0f );
									
									fx.transform.position = OffPos;
								}
								else
								{
									GameObject fx = GamePrefabStore.instance.CreatePrefab( "ALT_CheckpointFX180", true );
									fx.transform.eulerAngles = new Vector3( 270, 0, 0 );
									
									Vector3 offset = new Vector3( Pos.x, -( Pos.y + 6 + 70 ), 400.0f );
									fx.transform.localScale = new Vector3( 1, -1, 1 );
									
									fx.transform.position = offset;
								}
							}
							
							// Every activated checkpoint passed to DeactivateTrigger is cleared
							// before this one is set, so re-entering it does not replay its
							// effect.
							BaseMap.ProcessTriggers( 0, 0, new Map.HitTrigger( DeactivateTrigger ), false, 0 );
							
							MapCheckpoint MC = HitTrigger as MapCheckpoint;
							// The checkpoint stores the game time, whether the skull was held, the
							// active background and the facing.
							MC.SetGameTime( GameTime );
							MC.SetSkullHeldWhenActivated(BaseMap.GetSkullAlreadyCollected());
							HitTrigger.SetActivated ( true );
							HitTrigger.StoreCurrentBackground ( BaseMap.GetActiveBackground() );
							HitTrigger.StoreCurrentDirection ( m_bFacingRight );
						}
					}
					break;
					
			case Trigger.eMode.changeBG:
				BaseMap.SwitchActiveBackground( HitTrigger.GetBGName() );
				break;
			
			case Trigger.eMode.activateReverb:
				BaseMap.ActivateReverbTrigger( true );
				break;
			
			case Trigger.eMode.activateFX:
				BaseMap.ActivateFX( HitTrigger.GetFXName(), HitTrigger.GetFXActive() );
				break;

			case Trigger.eMode.wind:
				{
					// Wind adds its direction to velocity on each frame the player stays inside.
					Vector2 WindDir = ( HitTrigger as Wind ).GetWindDirection();
					 
					m_XV += WindDir.x;
					m_YV += WindDir.y;
				}
				break;

			// Lightning is kept active for 30 frames (0.5 s) from the player's X.
			case Trigger.eMode.lightning:
				( HitTrigger as Lightning ).SetActiveTimer( (1.0f / 60.0f) * 30, m_X );
				break;

			case Trigger.eMode.mirror:
				{
					// A mirror tests collectables and damage blocks at the mirrored position,
					// using normal-gravity offsets; damage at the reflection kills the real
					// player.
					Vector2 P = ( HitTrigger as Mirror ).GetMirrorPosition( m_X, m_Y );
					
					
					BaseMap.ProcessCollectables( ( P.x + 20 ) / 2, ( P.y - 20 ) / 2, 14, new Map.HitCollectable( CollectCoin ) );
					
					
					uint LPrime = BaseMap.GetPoint( m_NearbyPlatforms, P.x + 20.0f, P.y - 2.5f, eCollisionLayer.Foreground, 0 );
					if ( ( LPrime & ( 1<<4 ) ) != 0 )	// damage block?
					{
						SetPlayerKilled( eKilledReason.DamageBlock );
					}
					LPrime = BaseMap.GetPoint( m_NearbyPlatforms, P.x + 20.0f, P.y - 37.5f, eCollisionLayer.Foreground, 0 );
					if ( ( LPrime & ( 1<<4 ) ) != 0 )	// damage block?
					{
						SetPlayerKilled( eKilledReason.DamageBlock );
					}
				}
				break;
				
			case Trigger.eMode.dandelions:
				( HitTrigger as Dandelions ).UpdateDandelionFX( m_X + 20, m_Y - 10, m_XV);
				break;

			case Trigger.eMode.rope:
				{
					if ( m_bAttachedToRope || m_bKilled )
					{
						break;		
					}
				
					Rope R = HitTrigger as Rope;
					RopeObject ROB = R.GetRope();
					
					
					// A rope is grabbed at the point nearest the body centre, unless it is the
					// rope just left.
					if ( ROB != null )
					{
						float FinalRopePos = 0;
						bool bHit = ROB.GetClosestPoint( m_X + 20, m_Y - 20, R.GetRopeTransform(), ref FinalRopePos );
						if ( bHit && ROB != m_CurRopeObject )
						{
							m_bAttachedToRope = true;
							m_RopeAttachmentType = Trigger.eMode.rope;
							m_CurRopeAttachmentTrigger = HitTrigger;
							m_CurRopeObject = ROB;
							
							// The grip starts 1 unit past the nearest point, and the rope gets the
							// player's speed times 400, so m_XV 3 pushes it with 1200.
							m_AttachedToRopePoint = FinalRopePos + 1;
							m_AttachedToRopeSlideSpeed = 3;
							
							ROB.ApplyForce(FinalRopePos, m_XV * 400, 30);
						}
					}
				}
				break;
                
            case Trigger.eMode.zipwire:
                {
                    if ( m_bAttachedToRope || m_bKilled )
                    {
                        break;
                    }

                    ZipWire R = HitTrigger as ZipWire;
                    RopeObject ROB = R.GetRope();


                    if ( ROB != null )
                    {
                        float FinalRopePos = 0;
                        bool bHit = ROB.GetClosestPoint( m_X + 20, m_Y - 20, R.GetRopeTransform(), ref FinalRopePos );
                        // A zipwire can only be grabbed before 65% of its length.
                        if ( bHit && ROB != m_CurRopeObject && FinalRopePos < ( ROB.GetRopeLength() * 0.65f ) )
                        {
                            m_bAttachedToRope = true;
                            m_RopeAttachmentType = Trigger.eMode.zipwire;
                            m_CurRopeObject = ROB;

                            m_AttachedToRopePoint = FinalRopePos + 1;
                            m_AttachedToRopeSlideSpeed = 3;
                            
                            ROB.ApplyForce(FinalRopePos, m_XV * 400, 30);
                        }
                    }
                }
                break;

            case Trigger.eMode.horizontalRope:
                {
                    if ( m_bAttachedToRope || m_bKilled )
                    {
                        break;
                    }

                    HorizontalRope R = HitTrigger as HorizontalRope;
                    RopeObject ROB = R.GetRope();


                    if ( ROB != null )
                    {
                        float FinalRopePos = 0;
                        bool bHit = ROB.GetClosestPoint( m_X + 20, m_Y - 20, R.GetRopeTransform(), ref FinalRopePos );
                        if ( bHit && ROB != m_CurRopeObject )
						{
							float RopeLen = ROB.GetRopeLength();
							
							// A horizontal rope can only be grabbed between 15% and 75% of its
							// length, the same range the grip is kept in while moving.
							if ( FinalRopePos > (RopeLen * 0.15f) )
							{
								if ( FinalRopePos < (RopeLen * 0.75f ) )
								{
									m_bAttachedToRope = true;
	                            	m_RopeAttachmentType = Trigger.eMode.horizontalRope;
	                            	m_CurRopeObject = ROB;
	
	                            	m_AttachedToRopePoint = FinalRopePos - 0.4f;
	                            	m_AttachedToRopeSlideSpeed = 3;
	                            
	                            	ROB.ApplyForce(FinalRopePos, 0, 100);
								}
							}
                        }
                    }
                }
                break;

			case Trigger.eMode.gas:
					// Gas drains 9 × 0.0015 = 0.0135 per frame, emptying full oxygen in about 74
					// frames.
					m_OxygenLevel -= m_OxygenReductionSpeed * 8.0f;
					m_OxygenLevel -= m_OxygenReductionSpeed;
					if ( m_OxygenLevel < 0 )
					{
						m_OxygenLevel = 0;
						SetPlayerKilled( eKilledReason.Gas );
					}
					break;

			case Trigger.eMode.showSecretArea:
					// Counters the 0.075 per-frame decay in UpdateSecretAreaVisibilty, leaving a
					// net rise of 0.075.
					m_SecretAreaScale += 0.15f;
					m_SecretAreaScale = Mathf.Clamp( m_SecretAreaScale, 1, 6 );
					break;

			case Trigger.eMode.oxygen:
					// Oxygen triggers add 3.4 × 0.0015 = 0.0051 per frame, capped at 1.
					m_OxygenLevel += m_OxygenReductionSpeed * 3.4f ;
					if ( m_OxygenLevel > 1 )
					{
						m_OxygenLevel = 1;
					}
					break;
			
			case Trigger.eMode.cameraRegion:
					{
						// Re-entering a known region extends its timer instead of adding a
						// duplicate entry.
						bool bDup = false;
						
						foreach ( PlayerCameraRegion PCR in m_CurCameraRegions )
						{
							if ( PCR.m_Trigger == HitTrigger )
							{
								bDup = true;
								PCR.m_Timer += 2.0f / 60.0f;
								if ( PCR.m_Timer > 1 )
								{
								PCR.m_Timer = 1;
								}
							}
						}
						
						if ( bDup == false )
						{
							PlayerCameraRegion PCR = new PlayerCameraRegion();
							PCR.m_Timer = 2.0f / 60.0f;
							PCR.m_Trigger = HitTrigger;

							m_CurCameraRegions.Add( PCR );
						}
					}
					break;
		}
		
		return false;
	}
	
	/// <summary>
	/// Callback for the checkpoint sweep: sets activated checkpoints back to inactive and leaves
	/// every other trigger alone. It returns false.
	/// </summary>
	private bool				DeactivateTrigger( Map BaseMap, Trigger HitTrigger, float GameTime )
	{
		if ( HitTrigger.GetActivated() == true )
		{
			if ( HitTrigger.GetMode() == Trigger.eMode.mapCheckpoint )
			{
				HitTrigger.SetActivated( false );
			}
		}
		
		return false;
	}
}
