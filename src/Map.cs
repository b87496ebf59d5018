/*
 * Holds one loaded level and drives it. Load builds the level meshes from a cached LevelComponent
 * and turns each typed object into dynamic components, players, enemies, splines, triggers, FX
 * emitters and backgrounds, then runs their PostCreate passes once the whole map exists. Each
 * fixed step, FixedUpdate advances those objects in a set order, merges enemies spawned during the
 * step, and updates the water and reverb. LateUpdate drives the shader timers and draws the
 * visible collectable bins, and PostCameraUpdate stacks ghost name labels. Collision queries check
 * moving dynamic components before the static map. SetCamera must follow Load and precede the
 * update methods, which use the camera without null checks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//================================================================================
// Name: Map
// Desc: Contains a level definition, including all objects
//================================================================================
public class Map
{
	// GetPoint flags: bit 0 empty, bit 1 floor
	public const uint COLLISION_ON = 1u;
	public const uint COLLISION_SLIPPERY = 2u;
	public enum COLLISION_BITS { COLLIDING = 1, BLOCKED = 2 };

	// Map Creation State Vars
	private LevelComponent m_BaseLevelComponent;
	/// <summary>
	/// Root of the level meshes returned by CreateMeshes. Kill destroys it separately from
	/// m_ObjectRoot.
	/// </summary>
	private GameObject m_BaseLevelGameObject;
	/// <summary>
	/// Parent passed to every object Load creates. SpawnEnemy and AddGhostPlayers reuse it after
	/// Load, and Kill destroys it.
	/// </summary>
	private GameObject m_ObjectRoot;

    // Map Render State
	private Camera m_Camera;
	/// <summary>
	/// Follow component pulled from m_Camera by SetCamera or SnapCamera. FixedUpdate skips the
	/// camera-centre capture while it is null, but PostCameraUpdate reads it without a check.
	/// </summary>
	private FollowPlayerCamera m_CameraCmp;
    /// <summary>
    /// Camera centre captured in each FixedUpdate just before the ghosts and enemies update, so
    /// AddEnemyPosition filters against where the camera was during that step.
    /// </summary>
    public float m_LastEnemyPositionCamCentreX;
    public float m_LastEnemyPositionCamCentreY;
    /// <summary>
    /// Advances by 1/60 on every FixedUpdate call whatever GameTime is, and only Kill resets it.
    /// LateUpdate feeds it to the material timers.
    /// </summary>
    private float m_ShaderTimer;

    /// <summary>
    /// Shared materials looked up once at the end of Load. LateUpdate writes their _Timer values
    /// every frame, so LateUpdate before Load would dereference null materials.
    /// </summary>
    private Material m_ConveyorMatLeft;
    private Material m_ConveyorMatRight;
    private Material m_EyeMat;
    private Material m_CoinMat;
    private Material m_MosVideoMat;

    // Backgrounds
    private string m_InitialBGName;

    // Collectable totals
    private int m_NumCoins;
    /// <summary>
    /// Totals and collected counts are rebuilt by CreateCollectables and raised by
    /// ProcessCollectables. The AlreadyCollected flags are the baseline: Kill and
    /// CreateCollectables restore both live rock and day-charm flags from them, while
    /// ResetSkullsDayCharms restores only the day charm.
    /// </summary>
    private int m_NumSkulls;
    private bool m_bRockCollected;
    private bool m_bDayCharmCollected;
    private int m_NumCoinsCollected;
    private int m_NumSkullsCollected;
    private bool m_bRockAlreadyCollected;
    private bool m_bDayCharmAlreadyCollected;
    private bool m_bSkullAlreadyCollected;

    // Object Lists
    private List<DynamicComponent> m_DynamicComponents = new List<DynamicComponent>(32);
    /// <summary>
    /// Only the first entry is treated as the current player, and Load logs an error for zero or
    /// several. Every entry is still updated and killed.
    /// </summary>
    private List<Player> m_Players = new List<Player>(4);
    private List<GhostPlayer> m_GhostPlayers = new List<GhostPlayer>(16);
	private List<Enemy> m_Enemies = new List<Enemy>(32);
    /// <summary>
    /// Enemies created by SpawnEnemy wait here and are appended to m_Enemies after the enemy loop
    /// in FixedUpdate, so the list being iterated never grows mid-loop.
    /// </summary>
    private List<Enemy> m_EnemiesToSpawn = new List<Enemy>(32);
    private List<Spline> m_Splines = new List<Spline>(16);
    private List<Background> m_Backgrounds = new List<Background>(4);
    /// <summary>
    /// Triggers whose mode is CAMERAAVOIDREGION are kept apart from m_Triggers and sorted by left
    /// edge, which lets GetCameraAvoidRegion stop early. GetTrigger, HasHitTrigger and
    /// ProcessTriggers never see them.
    /// </summary>
    private List<Trigger> m_CameraAvoidRegions = new List<Trigger>(16);
    private List<Trigger> m_Triggers = new List<Trigger>(16);
    private List<FXEmitter> m_FXEmitters = new List<FXEmitter>(16);
    /// <summary>
    /// On-camera positions gathered through AddEnemyPosition. The list is cleared at the start of
    /// each enemy update phase and by ResetEnemies.
    /// </summary>
    private List<Vector2> m_LastEnemyPositions = new List<Vector2>(128);

    // Collectables
    private Dictionary<int, CollectableGroup> m_CollectableGroups = new Dictionary<int, CollectableGroup>();

    // Custom Shadow Rendering
    private bool m_bUseCustomOcclusion = false;
    /// <summary>
    /// Filled by CreateMeshes only when m_bUseCustomOcclusion is true, and cleared in both Load and
    /// Kill.
    /// </summary>
    private Dictionary<int, LevelComponentGroup> m_ComponentGroups = new Dictionary<int, LevelComponentGroup>();
    // Ghost Name Slot Array
    private int[] m_GhostNameSlots = new int[32];

	//============================================================================
	/// <summary>Constructor</summary>
	//============================================================================
	public Map()
	{
		// Starts from a torn-down state. With no object root yet, only the counters, the lists and
		// the ResetWarmedInstances call do any work.
		Kill();
	}

	//============================================================================
	/// <summary>Load the level from a LevelComponent</summary>
	//============================================================================
	public void Load(GameObject ObjectRoot, string BaseLevelComponentName, bool bSkullAlreadyCollected, bool bRockAlreadyCollected, bool bDayCharmAlreadyCollected)
	{
		// Clear Error Log
        Helpers.ClearErrorLog();

		// Store ObjectRoot
		m_ObjectRoot = ObjectRoot;

        // The skull flag is only stored here. Unlike the rock and day charm there is no live skull
        // flag; skull progress is counted in m_NumSkullsCollected instead.
        m_bSkullAlreadyCollected = bSkullAlreadyCollected;

        // Store rock already collected
        m_bRockAlreadyCollected = bRockAlreadyCollected;

        // Store day charm already collected
        m_bDayCharmAlreadyCollected = bDayCharmAlreadyCollected;

        // Store rock collected
        m_bRockCollected = bRockAlreadyCollected;

        // Store day charm collected
        m_bDayCharmCollected = bDayCharmAlreadyCollected;

        //Save level component for culling
        m_BaseLevelComponent = LevelComponentCache.Get(BaseLevelComponentName, false, false);

        // Clear all old components
        m_ComponentGroups.Clear();
        
        // Create the level meshes
        if(m_bUseCustomOcclusion)
        {
            // We want the meshes grouped, see if we can get this to work with the manual shadows
            m_BaseLevelGameObject = m_BaseLevelComponent.CreateMeshes(ObjectRoot, true, m_ComponentGroups);
        }
        else
        {
            // No custom occlusion, no need to compile separate meshes
            m_BaseLevelGameObject = m_BaseLevelComponent.CreateMeshes(ObjectRoot, false, null);
        }

		// Init Water Surface
		WaterSurface.instance.Init(m_BaseLevelComponent.m_MapWidth);

		// Reset initial background
		m_InitialBGName = null;

        // Initialise reverb values
        m_bReverbActiveBG = false;
        // Both reverb sources start off. The default-background scan below may turn the background
        // source back on, and FixedUpdate pushes the combined state to the sound manager.
        m_bReverbActiveTrigger = false;
        SoundFXManager.instance.SetReverbActive(false);

		// Each object's m_Type is compared case-insensitively against every kind. The names
		// differ, so at most one branch builds an object, and an unknown m_Type is skipped without
		// any log.
		foreach(var ObjectGroup in m_BaseLevelComponent.m_ObjectGroups)
		{
			// For each object in the object group
			foreach(LevelComponentObject CurObject in ObjectGroup.m_ObjectList)
			{
				if (string.Compare(CurObject.m_Type, "DynamicComponent", StringComparison.OrdinalIgnoreCase) == 0)
				{
					// Create "Dynamic Component" (IE, A moving platform, or collpase block)
					DynamicComponent NewDynComponent = new DynamicComponent();
					NewDynComponent.Create(ObjectRoot, CurObject);
					m_DynamicComponents.Add(NewDynComponent);
				}
                if (string.Compare(CurObject.m_Type, "Player", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Create "Player" 
                    Player NewPlayer = new Player();
                    NewPlayer.Create(ObjectRoot, CurObject);
                    m_Players.Add(NewPlayer);
                }
                if (string.Compare(CurObject.m_Type, "Enemy", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Create "Enemy" 
                    Enemy NewEnemy = null;
                    NewEnemy = CreateEnemy(ObjectRoot, CurObject);

                    if (NewEnemy != null)
                    {
                        m_Enemies.Add(NewEnemy);
                    }
                    else
                    {
                        Helpers.Log("Warning: Enemy type not recognised - " + CurObject.GetAttributeString("type", "zombie"));
                    }
                }
                if (String.Compare(CurObject.m_Type, "Spline", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Create "Spline" 
                    Spline NewSpline = new Spline();
                    NewSpline.Create(ObjectRoot, CurObject);
                    m_Splines.Add(NewSpline);
                }
                if (String.Compare(CurObject.m_Type, "Trigger", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Create "Trigger" 
                    Trigger NewTrigger = null;
                    NewTrigger = CreateTrigger(ObjectRoot, CurObject);

                    if (NewTrigger != null)
                    {
                        // The mode is upper-cased before comparing, so any casing of
                        // CameraAvoidRegion lands in the separate avoid-region list. CreateTrigger
                        // has already built it from the same attribute.
                        if (CurObject.GetAttributeString("mode", "null").ToUpper() == "CAMERAAVOIDREGION")
                        {
                            m_CameraAvoidRegions.Add(NewTrigger);
                        }
                        else
                        {
                            m_Triggers.Add(NewTrigger);
                        }
                    }
                    else
                    {
                        Helpers.Log("Warning: Trigger type not recognised - " + CurObject.GetAttributeString("mode", "null"));
                    }
                }
                if (String.Compare(CurObject.m_Type, "FX", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Create "FX Emitter" 
                    FXEmitter NewFXEmitter = null;
                    NewFXEmitter = CreateFXEmitter(ObjectRoot, CurObject);

                    if (NewFXEmitter != null)
                    {
                        m_FXEmitters.Add(NewFXEmitter);
                    }
                    else
                    {
                        Helpers.Log("Warning: FX Emitter type not recognised - " + CurObject.GetAttributeString("type", "null"));
                    }
                }
                if (String.Compare(CurObject.m_Type, "Background", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Create "Background"
                    Background NewBackground = new Background();
                    NewBackground.Create(ObjectRoot, CurObject);
                    m_Backgrounds.Add(NewBackground);
                }
			}
		}

        // Check for player presence
        if(m_Players.Count == 0)
        {
            // A missing player is only logged as an error; GetCurrentPlayer then returns null.
            Helpers.AddError("No player object found in map.");
        }
        if(m_Players.Count > 1)
        {
            Helpers.AddError("More than 1 player found in map.");
        }

        // Post-create phase, needed by some objects when we know all about the level.
		foreach(DynamicComponent PostCreate_Component in m_DynamicComponents)
		{
			PostCreate_Component.PostCreate(this);
		}
        // Order matters here. Dynamic components, FX emitters and triggers finish PostCreate
        // before players, ghosts and enemies run theirs, so anything those later objects query
        // from this map has completed its own pass.
        foreach (FXEmitter PostCreate_FXEmitter in m_FXEmitters)
        {
            PostCreate_FXEmitter.PostCreate(this);
        }
        foreach (Trigger PostCreate_Trigger in m_Triggers)
        {
            PostCreate_Trigger.PostCreate(this);
        }
        foreach (Trigger PostCreate_Trigger in m_CameraAvoidRegions)
        {
            PostCreate_Trigger.PostCreate(this);
        }

        // Sort out Camera Avoid Regions
        m_CameraAvoidRegions.Sort(CameraAvoidRegionSortDelegate);

        foreach (Player PostCreate_Player in m_Players)
        {
            PostCreate_Player.PostCreate(this);
        }
        foreach (GhostPlayer PostCreate_GhostPlayer in m_GhostPlayers)
        {
            PostCreate_GhostPlayer.PostCreate(this);
        }
        foreach (Enemy PostCreate_Enemy in m_Enemies)
        {
            PostCreate_Enemy.PostCreate(this);
        }

        // Find and activate default background
        int NumActiveBackgrounds = 0;
        // Every active background is counted. If several are active, the last one in list order
        // sets m_InitialBGName, and any active one whose name contains Underground turns the
        // background reverb source on.
        foreach (Background NextBackground in m_Backgrounds)
        {
            if (NextBackground.IsActive())
            {
                NumActiveBackgrounds++;
                m_InitialBGName = NextBackground.GetName();
                if (m_InitialBGName.Contains("Underground"))
                {
                    m_bReverbActiveBG = true;
                }
            }
        }
        if (NumActiveBackgrounds > 1)
        {
            // This is an error - The map designer has not designed their background set-up correctly
            Helpers.AddError("More than 1 active background found in map, make sure one has 'active' set to false!");
        }

        // Create Collectables
        CreateCollectables(false);

        // Material Cache
        m_EyeMat = GamePrefabStore.instance.GetMaterial("Enemies_Eye");
        m_CoinMat = GamePrefabStore.instance.GetMaterial("Coin");
        m_MosVideoMat = GamePrefabStore.instance.GetMaterial("MosVideo");
        m_ConveyorMatLeft = GamePrefabStore.instance.GetMaterial("ConveyorLeft");
        m_ConveyorMatRight = GamePrefabStore.instance.GetMaterial("ConveyorRight");

        // Play level-start sound
        SoundFXManager.instance.PlaySound("LevelStart", 0.6f, true);
    }

    /// <summary>
    /// Reactivates the background that was active at load. If Load found no active background, this
    /// does nothing and leaves whichever background is current.
    /// </summary>
    public void SetBackgroundToDefault()
    {
        if (m_InitialBGName != null)
        {
            SwitchActiveBackground(m_InitialBGName);
        }
    }

	/// <summary>
	/// Kills and forgets every ghost, so a following AddGhostPlayers starts from an empty set.
	/// </summary>
	public void KillGhostPlayers()
	{
		foreach(GhostPlayer CurGhost in m_GhostPlayers)
		{
			CurGhost.Kill();
		}

		m_GhostPlayers.Clear();
	}

    /// <summary>
    /// Reports from the live counter, not the flag passed to Load. It returns true once
    /// ProcessCollectables has counted at least one skull since the last reset.
    /// </summary>
    public bool GetSkullAlreadyCollected()
    {
        if (m_NumSkullsCollected > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Rolls skull and day-charm progress back to the load-time baseline without touching coins or
    /// the rock. It passes the stored flags to every collectable group's own reset.
    /// </summary>
    public void ResetSkullsDayCharms()
    {
        // The skull total is zeroed and not rebuilt here; only CreateCollectables recounts it.
        m_NumSkulls = 0;
        m_NumSkullsCollected = 0;

        m_bDayCharmCollected = m_bDayCharmAlreadyCollected;

        foreach (KeyValuePair<Int32, CollectableGroup> Group in m_CollectableGroups)
        {
            Group.Value.ResetSkullsDayCharms(m_bSkullAlreadyCollected, m_bDayCharmAlreadyCollected);
        }
    }

	//================================================================================
	/// <summary>Create map collectables</summary>
	//================================================================================
	public void CreateCollectables(bool bDestroyExisting = true)
	{
		// Destroy old collectables if necessary...
		if(bDestroyExisting)
		{
			// Load passes false, so its counters are not touched here. The default true kills the
			// old groups and restores the counters and live flags to the load-time baseline before
			// rebuilding.
			foreach( KeyValuePair<Int32, CollectableGroup> Group in m_CollectableGroups )
			{
				Group.Value.Kill();
			}

			m_NumCoins = 0;
			m_NumCoinsCollected = 0;
            m_NumSkulls = 0;
            m_NumSkullsCollected = 0;
            m_bRockCollected = m_bRockAlreadyCollected;
            m_bDayCharmCollected = m_bDayCharmAlreadyCollected;
		}

        // Cleared in both cases, so the Add calls below never collide with keys from a previous
        // set.
        m_CollectableGroups.Clear();

        // Grab our coins out of the level component
        foreach(LevelComponentObjectGroup CurObjectGroup in m_BaseLevelComponent.m_ObjectGroups)
        {
            // Only the object group named exactly Collectables supplies items. This comparison is
            // case-sensitive, unlike the type checks in Load.
            if(CurObjectGroup.m_Name == "Collectables")
            {
                for(int CurIdx = 0; CurIdx < CurObjectGroup.m_ObjectList.Count; CurIdx++)
                {
                    LevelComponentObject CurObject = CurObjectGroup.m_ObjectList[CurIdx];

                    // Objects with equal bin indices are expected to sit next to each other. Each
                    // run of equal m_BinIndex becomes one group keyed by that index. Indices 3,3,5
                    // give group 3 with two items and group 5 with one, while a later separate run
                    // reusing 3 would make Dictionary.Add throw.
                    int BinIndex = CurObject.m_BinIndex;
                    CollectableGroup NewGroup = new CollectableGroup();

                    // Find a range of collectables with the same bin idx
                    int NumCollectables = 1;
                    for(int NextIdx = CurIdx + 1; NextIdx < CurObjectGroup.m_ObjectList.Count; NextIdx++)
                    {
                        if(CurObjectGroup.m_ObjectList[NextIdx].m_BinIndex != BinIndex)
                        {
                            break;
                        }

                        NumCollectables++;
                    }

                    int NewCoins = 0;
                    int NewSkulls = 0;
                    NewGroup.Create(this, CurObjectGroup.m_ObjectList, CurIdx, NumCollectables, m_bSkullAlreadyCollected, m_bDayCharmAlreadyCollected, out NewCoins, out NewSkulls);
                    // Skips the rest of the run. With the loop's own increment, CurIdx lands on
                    // the first object of the next bin: starting at 0 with 2 items, it becomes 1
                    // and then 2.
                    CurIdx += (NumCollectables - 1);
                    m_CollectableGroups.Add(BinIndex, NewGroup);

                    // Increment total coins
                    m_NumCoins += NewCoins;
                    // Create reports through its out parameters how many coins and skulls the run
                    // holds. Those feed the level totals, such as the one GetNumCoins returns.
                    m_NumSkulls += NewSkulls;
                }
            }
        }
	}

	//================================================================================
	/// <summary>Get Map end point</summary>
	//================================================================================
	public Vector2 GetMapEndPoint()
	{
		// Returns the centre of the first mapEnd trigger in load order. With none, the origin
		// comes back, which looks the same as a trigger centred at 0,0.
		int NumTriggers = m_Triggers.Count;
		for(int CurIdx = 0; CurIdx < NumTriggers; ++CurIdx)
		{
			Trigger CurTrigger = m_Triggers[CurIdx];
			if(CurTrigger.GetMode() == Trigger.eMode.mapEnd)
			{
				return CurTrigger.GetCentre();
			}
		}

		// Shouldn't get here
		return new Vector2(0.0f, 0.0f);
	}

    //================================================================================
    /// <summary>Reset dynamic components in the level</summary>
    //================================================================================
    public void ResetDynamicComponents(bool bFromCheckpoint)
    {
        // Reset all dynamic components
        foreach(DynamicComponent CurComponent in m_DynamicComponents)
        {
            CurComponent.Reset(this, bFromCheckpoint);
        }

        // NOTE - Reset of switch-based triggers can cause components to turn themselves off (after they've been reset on).
        // This is by design, as it makes them work as expected when they are linked to trigger gates or sequences.
        // So, after everything has been reset, run a pass to turn off any switch-based triggers.
        foreach (DynamicComponent CurComponent in m_DynamicComponents)
        {
            CurComponent.DeactivateSwitchTriggers(this);
        }
    }

	//================================================================================
	/// <summary>Reset triggers in the level</summary>
	//================================================================================
    public void ResetTriggers()
    {
        // Reset all triggers
        foreach (Trigger CurTrigger in m_Triggers)
        {
            // Avoid regions live in their own list, so they are reset in a second pass alongside
            // m_Triggers.
            CurTrigger.Reset(this);
        }
        foreach (Trigger CurTrigger in m_CameraAvoidRegions)
        {
            CurTrigger.Reset(this);
        }
    }

    //================================================================================
    /// <summary>Reset FX emitters in the level</summary>
    //================================================================================
    public void ResetFXEmitters()
    {
        // Reset all FX Emitters;
        foreach (FXEmitter CurFXEmitter in m_FXEmitters)
        {
            CurFXEmitter.Reset(this);
        }
    }

    //================================================================================
    /// <summary>Reset enemies in the level</summary>
    //================================================================================
    public void ResetEnemies()
    {
        // Reset all enemies
        int NumEnemies = m_Enemies.Count;
        for (int CurIdx = 0; CurIdx < NumEnemies; ++CurIdx)
        {
            Enemy CurEnemy = m_Enemies[CurIdx];
            // Reset returns true when the enemy should go away. Such an enemy is killed and
            // removed; the others have UpdateRenderPosition called so their visuals match the
            // reset.
            bool bKillEnemy = CurEnemy.Reset(this);

            // If the enemy is to be removed, do it here..
            if (bKillEnemy)
            {
                CurEnemy.Kill();

                // Erase enemy from list
                m_Enemies.RemoveAt(CurIdx);
                --NumEnemies;
                // Stepping the index back makes up for RemoveAt shifting later enemies down.
                // Removing index 2 of 5 leaves 4 enemies, and the next pass reads the enemy that
                // moved into index 2.
                --CurIdx;
            }
            else
            {
                CurEnemy.UpdateRenderPosition();
            }
        }

        // Clear previous enemy position info
        m_LastEnemyPositions.Clear();
    }

	//================================================================================
	/// <summary>Gets a point to a background layer</summary>
	//================================================================================
	public GameObject GetBackground(string Name, int Layer = 0)
	{
		// The first background with an exact name match wins. A miss both logs and adds an error
		// and returns null, which callers must handle.
		foreach(Background CheckBG in m_Backgrounds)
		{
			if(CheckBG.GetName() == Name)
			{
				return CheckBG.GetLayer(Layer);
			}
		}

		// If we're here, we didn't find the layer! Somebody typed it wrong!
        Helpers.Log("Couldn't find background: " + Name);
        Helpers.AddError("Couldn't find background: " + Name);
		return null;
	}

    //================================================================================
    /// <summary>Gets name of currently active background</summary>
    //================================================================================
    public string GetActiveBackground()
    {
        // Returns the first active background's m_Name. When none is active it returns the literal
        // text null, not a null reference.
        foreach (Background CheckBG in m_Backgrounds)
        {
            if (CheckBG.IsActive())
            {
                return CheckBG.m_Name;
            }
        }

        return "null";
    }

    //================================================================================
    /// <summary>Sets whether a trigger has switched on reverb</summary>
    //================================================================================
    public void ActivateReverbTrigger(bool bActive)
    {
        // Only records the trigger-side reverb source. The sound manager sees the change at the
        // end of the next FixedUpdate, combined with the background source.
        m_bReverbActiveTrigger = bActive;
    }

    //================================================================================
    /// <summary>Switch Background</summary>
    //================================================================================
    public void SwitchActiveBackground(string BackgroundName)
    {
        // Backgrounds with the matching name are activated and every other one is deactivated, so
        // an unknown name turns them all off. The background reverb source turns on only when a
        // match exists and the name contains Underground; otherwise it turns off.
        bool NewReverbState = false;

        foreach (Background CheckBG in m_Backgrounds)
        {
            if (CheckBG.m_Name == BackgroundName)
            {
                if (BackgroundName.Contains("Underground"))
                {
                    NewReverbState = true;
                }

                CheckBG.SetActive(true);
            }
            else
            {
                CheckBG.SetActive(false);
            }
        }

        m_bReverbActiveBG = NewReverbState;
    }

    //================================================================================
    /// <summary>Activate/Dectivate FX Emitter</summary>
    //================================================================================
    public void ActivateFX(string FXName, bool bFXActive)
    {
        // Every emitter with that name is switched, not just the first.
        foreach (FXEmitter CheckFXEmitter in m_FXEmitters)
        {
            if (CheckFXEmitter.m_Name == FXName)
            {
                CheckFXEmitter.SetActive(bFXActive);
            }
        }
    }

    //================================================================================
    /// <summary>Spawns Enemy from Overlord script</summary>
    //================================================================================
    public void SpawnEnemy(LevelComponentObject CurObject)
    {
        // Create core type 
        Enemy NewEnemy = null;
        // Uses the same type table as Load, so the kinds that can be spawned are exactly those
        // CreateEnemy recognises.
        NewEnemy = CreateEnemy(m_ObjectRoot, CurObject);

        // A null enemy from an unknown type is logged and not queued; the queue is added to
        // m_Enemies after the update loop.
        if (NewEnemy != null)
        {
            m_EnemiesToSpawn.Add(NewEnemy);
        }
        else
        {
            Helpers.Log("Warning: Enemy type not recognised - " + CurObject.GetAttributeString("type", "null"));
        }
    }

    //================================================================================
    /// <summary>Return spline by name</summary>
    //================================================================================
    public Spline GetSpline(string Name)
    {
        // Linear scan by exact name. The first match wins, later duplicates cannot be reached by
        // name, and null means no such spline.
        foreach (Spline CurSpline in m_Splines)
        {
            if (CurSpline.GetName() == Name)
            {
                return CurSpline;
            }
        }
        return null;
    }

    //================================================================================
    /// <summary>Return Dynamic components</summary>
    //================================================================================
    public DynamicComponent GetDynamicComponent(string Name)
    {
        // Same first-match rule as GetSpline. A component with a duplicate name further down the
        // list is never returned.
        foreach (DynamicComponent CurDynamicComponent in m_DynamicComponents)
        {
            if (CurDynamicComponent.GetName() == Name)
            {
                return CurDynamicComponent;
            }
        }
        return null;
    }

    //================================================================================
    /// <summary>Return Triggers</summary>
    //================================================================================
    public Trigger GetTrigger(string Name)
    {
        // Find Trigger
        foreach (Trigger CurTrigger in m_Triggers)
        {
            // Searches m_Triggers only, so camera avoid regions cannot be found by name here. Null
            // is returned when nothing matches.
            if (CurTrigger.GetName() == Name)
            {
                return CurTrigger;
            }
        }
        return null;
    }

    //================================================================================
    /// <summary>Resets any dynamic components that belong to the specified group</summary>
    //================================================================================
    public void ResetSwitchSequenceButtons(string Name)
    {
        // Each dynamic component decides through IsSwitchButtonSequence whether it belongs to the
        // named sequence, and every match gets ResetSwitch.
        foreach (DynamicComponent CurDynamicComponent in m_DynamicComponents)
        {
            if (CurDynamicComponent.IsSwitchButtonSequence(Name))
            {
                CurDynamicComponent.ResetSwitch();
            }
        }
    }

	//================================================================================
	/// <summary>Gets a pointer to the current player object</summary>
	//================================================================================
	public Player GetCurrentPlayer()
	{
		// Any extra players from a map with several are ignored here, but FixedUpdate still
		// updates all of them and Kill kills all of them.
		if(m_Players.Count > 0)
		{
			return m_Players[0];
		}

		return null;
	}

    //>=========================================
    /// <summary>Checks Point is Within Map Bounds</summary>
    //>=========================================
    public bool PointWithinBounds(float X, float Y)
    {
        return m_BaseLevelComponent.PointWithinBounds(X, Y);
    }

    //>=========================================
    /// <summary>Get Point with interaction callback options</summary>
    //>=========================================
    public uint GetPoint(List<DynamicComponent> NearbyPlatforms, float X, float Y, eCollisionLayer LayerIdx = eCollisionLayer.Foreground, float IgnorePixelOffset = 0)
    {
        // Convenience form that discards which platform was hit and never ignores one. It still
        // uses only the supplied nearby list and passes the pixel tolerance to the static map.
        DynamicComponent TempHitPlatform = null;
        return GetPoint(NearbyPlatforms, X, Y, ref TempHitPlatform, LayerIdx, null, IgnorePixelOffset);
    }

    //>=========================================
    /// <summary>Get Point for Layer</summary>
    //>=========================================
    public uint GetPoint(float X, float Y, eCollisionLayer LayerIdx = eCollisionLayer.Foreground)
    {
        // Convenience form that scans every dynamic component rather than a nearby list, and reads
        // the static map with no tolerance.
        DynamicComponent TempHitPlatform = null;
        return GetPoint(X, Y, ref TempHitPlatform, LayerIdx, null);
    }

	//================================================================================
	/// <summary>Get tile, trigger based on map geometry, not related to movement</summary>
	//================================================================================
    public short GetTile(float X, float Y, eCollisionLayer LayerIdx, bool bIgnoreDynamicComponents = false)
    {
        // The static map answers first. Only a zero tile there, with bIgnoreDynamicComponents
        // false, falls through to the dynamic components, where the first non-zero tile in list
        // order wins. A zero result means no source had a tile.
        short Tile = m_BaseLevelComponent.GetTile(X, Y, LayerIdx);

        if (Tile == 0 && !bIgnoreDynamicComponents)
        {
            // See if a dynamic component is holding it?
            foreach(DynamicComponent CheckComponent in m_DynamicComponents)
            {
                Tile = CheckComponent.GetTile(X, Y, LayerIdx);
                if (Tile != 0)
                {
                    break;
                }
            }
        }

        return Tile;
    }

    //================================================================================
    /// <summary>Get multiple tiles, for use with neighbour illumination calculations</summary>
    //================================================================================
    public void GetTiles(int TileX, int TileY, eCollisionLayer LayerIdx, ref short[] DestTiles, int NumTiles)
    {
        // Reads the static map only. Unlike GetTile, dynamic components are never consulted.
        m_BaseLevelComponent.GetTiles(TileX, TileY, LayerIdx, ref DestTiles, NumTiles);
    }

    //================================================================================
    /// <summary>Get Dynamic Components within specified range and add them to the supplied list</summary>
    //================================================================================
    public void GetNearbyDynamicComponents(float X, float Y, float Size, ref List<DynamicComponent> NearbyPlatforms)
    {
        // The caller's list is emptied first, so it holds only this query's results and the same
        // list can be passed on every call.
        NearbyPlatforms.Clear();

        foreach (DynamicComponent CurDynamicComponent in m_DynamicComponents)
        {
            // Non-collidable components are left out, so GetPoint calls given this list never hit
            // them.
            if (CurDynamicComponent.IsCollidable() == false)
            {
                continue;
            }
            // IsBoxWithinBounds decides the overlap with a box of Size around X,Y. The result
            // feeds the NearbyPlatforms overloads of GetPoint.
            if (CurDynamicComponent.IsBoxWithinBounds(X, Y, Size))
            {
                NearbyPlatforms.Add(CurDynamicComponent);
            }
        }
    }

	//================================================================================
	/// <summary>Get Point checking all dynamic components, then the base map</summary>
	//================================================================================
    public uint GetPoint(float X, float Y, ref DynamicComponent HitPlatform, eCollisionLayer LayerIdx = eCollisionLayer.Foreground, DynamicComponent IgnorePlatform = null)
    {
        // Default to null
        HitPlatform = null;
        // Components are checked in list order and the first decisive answer wins. A result with
        // bit 16 set returns at once without naming a platform, and one with bit 0 clear counts as
        // a hit on that platform. Only when no component answers does the static map decide, with
        // zero tolerance.
        uint HitResult = 0;

        // Get from dynamic components first
        for(int CurIdx = 0, RealNumDynamicComponents = m_DynamicComponents.Count; CurIdx < RealNumDynamicComponents; CurIdx++)
        {
            DynamicComponent CurDynamicComponent = m_DynamicComponents[CurIdx];
			// Skips exactly that instance by reference, so a caller can test a point while
			// ignoring one platform.
			if (IgnorePlatform != null && CurDynamicComponent == IgnorePlatform)
			{
				continue;
			}

            HitResult = CurDynamicComponent.GetPoint(X, Y, LayerIdx);   
            if ((HitResult & 16u) != 0) // No-collision result, return straight away
            {
                return HitResult;
            }
            if ((HitResult & 1) == 0)
            {
                HitPlatform = CurDynamicComponent;
                return HitResult;
            }
        }

        // Get from the base map if we miss - No tolerance
        HitResult = m_BaseLevelComponent.GetPoint(X, Y, LayerIdx, 0f);
        return HitResult;
    }

    //================================================================================
    /// <summary>Get Point with interaction callback options</summary>
    //================================================================================
    public uint GetPoint(List<DynamicComponent> NearbyPlatforms, float X, float Y, ref DynamicComponent HitPlatform, eCollisionLayer LayerIdx = eCollisionLayer.Foreground, DynamicComponent IgnorePlatform = null, float IgnorePixelOffset = 0)
    {
        // Default to null
        HitPlatform = null;
        uint HitResult = 0;

        // Get from dynamic components first
        if (NearbyPlatforms != null)
        {
            // Same rules as the all-components overload, but only over the caller's list. A null
            // list goes straight to the static map, which receives the caller's IgnorePixelOffset
            // as its tolerance.
            for (int CurIdx = 0, RealNumDynamicComponents = NearbyPlatforms.Count; CurIdx < RealNumDynamicComponents; CurIdx++)
            {
                DynamicComponent CurDynamicComponent = NearbyPlatforms[CurIdx];
                if (IgnorePlatform != null && CurDynamicComponent == IgnorePlatform)
                {
                    continue;
                }

                HitResult = CurDynamicComponent.GetPoint(X, Y, LayerIdx);
                if ((HitResult & 16u) != 0) // No-collision result, return straight away
                {
                    return HitResult;
                }
                if ((HitResult & 1) == 0)
                {
                    HitPlatform = CurDynamicComponent;
                    return HitResult;
                }
            }
        }

        // Get from the base map if we miss - With pixel tolerance
        HitResult = m_BaseLevelComponent.GetPoint(X, Y, LayerIdx, IgnorePixelOffset);        

        return HitResult;
    }

	//================================================================================
	/// <summary>Update the level</summary>
	//================================================================================
	public void FixedUpdate(float GameTime)
	{
		// Grab the player for convenience..
		var Player = GetCurrentPlayer();
		// Objects receive false until the player's game timer has started, and also when the map
		// has no player.
		bool bGameTimerStarted = false;
		if(Player != null)
		{
			bGameTimerStarted = Player.IsGameTimerStarted();
		}

        // Ghost data frames
        int NumGhostFrames = 0;

		// Update Dynamic Components
		foreach(DynamicComponent CurComponent in m_DynamicComponents)
		{
			CurComponent.Update(this, bGameTimerStarted);
		}

        // Update Players
        foreach (Player CurPlayer in m_Players)
        {
            // Read before the player's own Update, so it is the frame count at the start of this
            // step. With several players, only the last one's count reaches the ghosts.
            NumGhostFrames = CurPlayer.GetGhostData().GetNumFrames();
            CurPlayer.Update(this, GameTime);
        }

        // Update Triggers
        foreach (Trigger CurTrigger in m_Triggers)
        {
            CurTrigger.Update(this, bGameTimerStarted);
        }

        // Update FX Emitters
        Vector2 Temp = (Player != null) ? Player.GetPosition() : new Vector2(0, 0);

        // Emitters receive the player position, or the origin when there is no player.
        foreach (FXEmitter CurFXEmitter in m_FXEmitters)
        {
            CurFXEmitter.Update(this, Temp, bGameTimerStarted);
        }

        // Remember where this was
        if (m_CameraCmp != null)
        {
            m_LastEnemyPositionCamCentreX = m_CameraCmp.GetCameraXCentre();
            m_LastEnemyPositionCamCentreY = m_CameraCmp.GetCameraYCentre();
        }

        // Update Ghost Players
        foreach (GhostPlayer CurGhost in m_GhostPlayers)
        {
            // Ghosts receive the player object, which may be null, and the frame count taken
            // above.
            CurGhost.Update(this, Player, bGameTimerStarted, NumGhostFrames);
        }

        // Update Enemies
        int NumEnemies = m_Enemies.Count;
        // Clearing the spawn queue here means only spawns queued from this point until the merge
        // below reach m_Enemies. The position list then holds only what is added during this
        // step's enemy phase.
        m_EnemiesToSpawn.Clear();
        m_LastEnemyPositions.Clear();
        for (int CurIdx = 0; CurIdx < NumEnemies; ++CurIdx)
        {
            Enemy CurEnemy = m_Enemies[CurIdx];
            bool bKillEnemy = CurEnemy.Update(this, bGameTimerStarted);

            // If the enemy is to be removed, do it here..
            if (bKillEnemy)
            {
                CurEnemy.Kill();

                // Erase enemy from list
                m_Enemies.RemoveAt(CurIdx);
                --NumEnemies;
                // As in ResetEnemies, stepping back keeps the enemy that shifted into this index
                // from being skipped.
                --CurIdx;
            }
        }

        // Now this is done, add any new enemies that have been spawned
        if(m_EnemiesToSpawn.Count > 0)
        {
            // Appended after the loop, so newly spawned enemies first update on the next
            // FixedUpdate, not in the step that created them.
            m_Enemies.InsertRange(m_Enemies.Count, m_EnemiesToSpawn);
        }

        // Update Backgrounds
        foreach (Background CurBG in m_Backgrounds)
        {
            CurBG.Update(this);
        }

        // Update Shader Timer
        m_ShaderTimer += 0.0166666675f;

        // Viewport corners (0,1) and (1,0) give the world-space top-left and bottom-right of the
        // view.
        Vector3 ScreenTL = m_Camera.ViewportToWorldPoint(new Vector3(0, 1, 0));
        Vector3 ScreenBR = m_Camera.ViewportToWorldPoint(new Vector3(1, 0, 0));
        // Converts the view edges to water columns 20 world units wide, padded by one column on
        // each side. A view from x=100 to x=740 yields columns 4 to 38. The cast truncates toward
        // zero.
        int LeftX = (int)(ScreenTL.x / 20f) - 1;
        int RightX = (int)(ScreenBR.x / 20f) + 1;
        WaterSurface.instance.ManualFixedUpdate(LeftX, RightX);

        // Reverb can be triggered by switching on a background or by certain triggers
        if (m_bReverbActiveBG || m_bReverbActiveTrigger)
        {
            // Either source alone is enough. The state is pushed to the sound manager on every
            // step, not only when it changes.
            SoundFXManager.instance.SetReverbActive(true);
        }
        else
        {
            SoundFXManager.instance.SetReverbActive(false);
        }
}

	//================================================================================
	/// <summary>get last enemy positions</summary>
	//================================================================================
    public List<Vector2> GetLastEnemyPositions()
    {
        // Returns the live list itself. It is cleared and refilled on every FixedUpdate, so its
        // contents only describe the latest step.
        return m_LastEnemyPositions;
    }

    //================================================================================
    /// <summary>Adds to Last Enemy Positions</summary>
    //================================================================================
    public void AddEnemyPosition(Vector2 Pos)
    {
        // Only add if on-camera
        if (Pos.x < m_LastEnemyPositionCamCentreX - 460f)
        {
            return;
        }
        if (Pos.x > m_LastEnemyPositionCamCentreX + 460f)
        {
            return;
        }
        if (Pos.y < m_LastEnemyPositionCamCentreY + 280f)
        {
            return;
        }
        if (Pos.y > m_LastEnemyPositionCamCentreY + 480f)
        {
            return;
        }

        // Reached only when all four tests pass. X must lie within 460 of the captured centre X,
        // and Y from 280 to 480 above the captured centre Y, bounds included. A centre of (1000,
        // -600) keeps x from 540 to 1460 and y from -320 to -120.
        m_LastEnemyPositions.Add(Pos);
    }

    //================================================================================
    /// <summary>Post camera update stuff</summary>
    //================================================================================
    public void PostCameraUpdate(bool bIgnoreInvisibleText = true)
    {
        // Clear name tracker
        for (int i = 0; i < 22; i ++)
        {
            // Only slots 0 to 21 are used. Slot indices are limited to 1 through 20, and each
            // ghost claims its slot and both neighbours.
            m_GhostNameSlots[i] = -1;
        }

        // Grab camera centre
        float CamX = m_CameraCmp.GetCameraXCentre();

        // Now work out where they should be on the sceen...
        foreach(GhostPlayer CurGhost in m_GhostPlayers)
        {
            // With bIgnoreInvisibleText true, the default, ghosts whose text is hidden take no
            // slot and get no PostCameraUpdate call at all.
            if(bIgnoreInvisibleText && CurGhost.m_bTextVisible == false)
            {
                continue;
            }

            // Find what name-idx it is...
            float GhostX = CurGhost.m_X + 20.0f; // Sprite centre...    
            GhostX -= CamX;
            GhostX /= 50f;
            // Gives the screen-relative sprite centre in 50-unit columns, offset so the camera
            // centre sits at slot 11. A ghost at m_X 80 with the camera centre at 0 gives 100/50 =
            // 2, so slot 13. The cast truncates toward zero.
            int SlotIdx = (int)GhostX + 11;
            int NameIdx = -1;
            if(SlotIdx >= 1 && SlotIdx <= 20)
            {
                // Find out where its occupied...
                for(int CurIdx = SlotIdx - 1; CurIdx < SlotIdx + 2; CurIdx ++)
                {
                    // NameIdx becomes the highest label row already claimed across the three
                    // neighbouring slots, or -1 if none is claimed.
                    if(m_GhostNameSlots[CurIdx] > NameIdx)
                    {
                        NameIdx = m_GhostNameSlots[CurIdx];
                    }
                }

                // One row above that is taken and written into all three slots. The first ghost at
                // slot 13 gets row 0, and a second ghost whose three slots overlap 12 to 14 gets
                // row 1.
                NameIdx ++;
                for(int CurIdx = SlotIdx - 1; CurIdx < SlotIdx + 2; CurIdx ++)
                {
                    m_GhostNameSlots[CurIdx] = NameIdx;
                }
            }
            else
            {
                // Not visible, no need to worry about overlaps if its never visible!
                NameIdx = 0;
            }

            // Update
            CurGhost.PostCameraUpdate(this, m_Camera, NameIdx);
        }
    }

    //================================================================================
    /// <summary>Late Update</summary>
    //================================================================================
    public void LateUpdate()
    {
        // Set timer on shader inside (before we update the camera!)
        Vector3 ScreenTL = m_Camera.ViewportToWorldPoint(new Vector3(0, 1, 0));
        Vector3 ScreenBR = m_Camera.ViewportToWorldPoint(new Vector3(1, 0, 0));

        // Convert from world-space to map space
        ScreenTL /= (m_BaseLevelComponent.m_BinSize * 2f) * m_BaseLevelComponent.m_TileWidth;
        ScreenBR /= (m_BaseLevelComponent.m_BinSize * 2f) * m_BaseLevelComponent.m_TileHeight;

        // Update shader timers
        m_EyeMat.SetFloat("_Timer", m_ShaderTimer % 1.0f);
        // The coin and video timers use the raw, ever-growing value, unlike the eye timer above,
        // which wraps to the range 0 to 1.
        m_CoinMat.SetFloat("_Timer", m_ShaderTimer);
        m_MosVideoMat.SetFloat("_Timer", m_ShaderTimer);
        // After 60 steps the timer is 1.0. Dividing by 7 gives about 0.1429, and wrapping by
        // 0.0390625 leaves about 0.0257.
        float fTimer = (m_ShaderTimer / 7.0f) % 0.0390625f; // For 15 uv steps at 256 pixels = 0.0390625f
        m_ConveyorMatLeft.SetFloat("_Timer", fTimer);
        // The right conveyor gets the same offset negated, so the two scroll in opposite
        // directions.
        m_ConveyorMatRight.SetFloat("_Timer", -fTimer);

        // Render collectables in the visible bins
        for (Int32 CurX = (int)ScreenTL.x; CurX <= (int)ScreenBR.x; ++CurX )
        {
            // World y is negative below the map's top, so y is negated to get a row index. The
            // loops run inclusively over the bins spanned by the converted view corners.
            for (Int32 CurY = (int)-ScreenTL.y; CurY <= (int)-ScreenBR.y; ++CurY)
            {
                // Row-major bin index with m_BinsWidth bins per row, the same scheme
                // ProcessCollectables uses to find groups keyed by m_BinIndex.
                int CurBinIdx = CurX + CurY * m_BaseLevelComponent.m_BinsWidth;

                // Try and find in collectable groups
                CollectableGroup Group = null;
                if (m_CollectableGroups.TryGetValue(CurBinIdx, out Group) == true)
                {
                    // Ta dah, it exists!
                    Mesh BinMesh = Group.m_RenderMesh;
                    // Each visible group's whole mesh is drawn with the coin material, at the
                    // origin, on layer 0 and for this camera only. Bins without a group are
                    // skipped.
                    Graphics.DrawMesh(BinMesh, Vector3.zero, Quaternion.identity, m_CoinMat, 0, m_Camera);
                }
            }
        }
    }

    //================================================================================
    /// <summary>Process collectables</summary>
    //================================================================================
    public delegate bool HitCollectable(CollectableGroup Group, int Index);
	/// <summary>
	/// Tests every collectable in the bin under X,Y, plus neighbouring bins when the point is near
	/// a bin edge, against a circle of Radius. Func decides whether a collectable inside the circle
	/// is taken, and each true return updates this map's counters.
	/// </summary>
	public void ProcessCollectables(float X, float Y, float Radius, HitCollectable Func)
	{
		// Work out which tiles we need to check based on our radius vs. the bin size

        Vector2 ScreenPos = new Vector2(X, Y);
		// ScreenPos keeps the original coordinates for the distance test, while WorldPos is
		// converted into bin units.
		Vector2 WorldPos = new Vector2(X, Y);

        // Comparing squared lengths avoids a square root. Because the test is strict, a
        // collectable exactly Radius away counts as outside.
        float RadSqr = Radius * Radius;

        // Convert to bin space
		WorldPos.x /= (m_BaseLevelComponent.m_BinSize * 1f) * m_BaseLevelComponent.m_TileWidth;
		WorldPos.y /= (m_BaseLevelComponent.m_BinSize * 1f) * m_BaseLevelComponent.m_TileHeight;

        // The cast truncates toward zero, giving the bin column and row that contain the point.
        int MinX = (int)WorldPos.x;
        int MaxX = MinX;

        int MinY = (int)WorldPos.y;
        int MaxY = MinY;

        float DiffX = WorldPos.x % 1;
        float DiffY = WorldPos.y % 1;

        // Neighbours are added only within a tenth of a bin of an edge, whatever Radius is. If a
        // bin spanned 320 units, X = 650 is 2.03 bins, so bins 1 and 2 are checked; X = 800 is 2.5
        // bins and checks bin 2 alone.
        if (DiffX < 0.1f)
        {
            MinX--;
        }

        if (DiffX > 0.9f)
        {
            MaxX++;
        }

        if (DiffY < 0.1f)
        {
            MinY--;
        }

        if (DiffY > 0.9f)
        {
            MaxY++;
        }

        // Find collectable groups and check collectables in each!
        for(int CurX = MinX; CurX <= MaxX; ++CurX)
        {
            for(int CurY = MinY; CurY <= MaxY; ++CurY)
            {
				int CurBinIdx = CurX + CurY * m_BaseLevelComponent.m_BinsWidth;
				CollectableGroup Group = null;
				if(m_CollectableGroups.TryGetValue(CurBinIdx, out Group) == true)
				{
					var CurCollectableList = Group.m_CollectableList;
					int Count = CurCollectableList.Length;
					for (int CurIdx = 0; CurIdx < Count; ++CurIdx)
					{
						// Check
						Collectable CurCollectable = CurCollectableList[CurIdx];
						if ((CurCollectable.m_Pos - ScreenPos).sqrMagnitude < RadSqr)
						{
							// Func receives the group and index so it can act on the item. Each
							// true return raises the counters again, so an item is not counted
							// twice only if Func returns false for items already taken.
							if (Func.Invoke(Group, CurIdx) == true)
							{
								// Update our internal count of coins collected etc so we don't need to store it on player :)
								switch (CurCollectable.m_Type)
								{
									// Coins and skulls are counted and a day charm sets its flag.
									// Any other type is still passed to Func but changes nothing
									// here.
									case eCollectableType.coin:   m_NumCoinsCollected++; break;
									case eCollectableType.skull: m_NumSkullsCollected++;break;
									case eCollectableType.daycharm: m_bDayCharmCollected = true; break;
								}
							}
						}
					}
				}
            }
        }
    }

    //================================================================================
    /// <summary>Process triggers</summary>
    //================================================================================
    public delegate bool HitTrigger(Map BaseMap, Trigger HitTrigger, float GameTime);

    //================================================================================
    /// <summary>Process triggers</summary>
    //================================================================================
    public bool HasHitTrigger(float X, float Y, Trigger.eMode Type)
    {
        // Unlike ProcessTriggers, the position is not floored. The first trigger of the requested
        // mode that contains it answers true, and camera avoid regions are never checked.
        Vector2 Pos = new Vector2(X, Y);

        int NumTriggers = m_Triggers.Count;
        for (int CurIdx = 0; CurIdx < NumTriggers; ++CurIdx)
        {
            Trigger CurTrigger = m_Triggers[CurIdx];
            if (CurTrigger.GetMode() != Type)
            {
                continue;
            }

            if (CurTrigger.IsIntersecting(Pos, false) == true)
            {
                return true;
            }
        }

        return false;
    }

    //================================================================================
    /// <summary>Eye Socket Trigger Check</summary>
    //================================================================================
    public Trigger NearEyeSocketTrigger(float X, float Y, float Radius)
    {
        // Returns the first eye socket in load order whose GetDistanceFrom is under Radius, which
        // is not necessarily the closest. Null is returned if none qualifies.
        Vector2 Pos = new Vector2(X, Y);

        int NumTriggers = m_Triggers.Count;
        for (int CurIdx = 0; CurIdx < NumTriggers; ++CurIdx)
        {
            Trigger CurTrigger = m_Triggers[CurIdx];
            if (CurTrigger.GetMode() != Trigger.eMode.eyeSocket)
            {
                continue;
            }

            if(CurTrigger.GetDistanceFrom(Pos) < Radius)
            {
                return CurTrigger;
            }
        }

        return null;
    }

    //================================================================================
    /// <summary>Get eye socket trigger by its flag name</summary>
    //================================================================================
    public Trigger GetEyeSocketTrigger(string Flag)
    {
        // Exact, case-sensitive match on the flag name, among eye-socket triggers only.
        int NumTriggers = m_Triggers.Count;
        for (int CurIdx = 0; CurIdx < NumTriggers; ++CurIdx)
        {
            Trigger CurTrigger = m_Triggers[CurIdx];
            if (CurTrigger.GetMode() != Trigger.eMode.eyeSocket)
            {
                continue;
            }

            if (CurTrigger.GetFlagName() == Flag)
            {
                return CurTrigger;
            }
        }

        return null;
    }

    //================================================================================
    /// <summary>Camera Region Trigger Check</summary>
    //================================================================================
    public Trigger GetCameraAvoidRegion(bool bSnap, float X, float Y, Trigger.eAxis SearchAxis, ref float fTend)
    {
        // Relies on the left-edge sort done in Load. Scanning stops at the first region starting
        // to the right of X, since no region after it can contain X.
        int NumTriggers = m_CameraAvoidRegions.Count;
        fTend = 1;
        for (int CurIdx = 0; CurIdx < NumTriggers; ++CurIdx)
        {
            Trigger CurTrigger = m_CameraAvoidRegions[CurIdx];

            // Objects are left edge sorted, so once we have left edge further along than the point, we can early out.
            if(CurTrigger.GetLeftX() > X)
            {
                return null;
            }

            // Check axis
            if(CurTrigger.GetAxis() != SearchAxis)
            {
                continue;
            }

            // Only regions of the requested axis reach this containment test, and the first one
            // containing X,Y is returned.
            if (CurTrigger.IsIntersecting(X, Y) == true)
            {
                // Apply a stronger mix factor?
                switch (SearchAxis)
                {
                    case Trigger.eAxis.x:
                        float Diff = Mathf.Abs(X - CurTrigger.GetCentreX());
                        float Extent = CurTrigger.GetWidth() / 2;
                        if (Diff >= Extent)
                        {
                            // We're over the edge
                            fTend = (40f - (Diff - Extent)) / 40f;

                            // Upwards snap if specified
                            if (bSnap == true)
                            {
                                fTend = 0.25f;
                            }
                        }
                        break;

                    case Trigger.eAxis.y:
                        float DiffY = Mathf.Abs(Y - CurTrigger.GetCentreY());
                        float ExtentY = CurTrigger.GetHeight() / 2;
                        if (DiffY >= ExtentY)
                        {
                            // We're over the edge
                            fTend = (40f - (DiffY - ExtentY)) / 40f;

                            // Upwards snap if specified
                            if (bSnap == true)
                            {
                                fTend = 0.25f;
                            }
                        }
                        break;
                }

                // Early out, triggers are sorted by left edge
                fTend = 1;
                return CurTrigger;
            }
        }

        return null;
    }

	//================================================================================
	/// <summary>Update the triggers. X and Y are floored before the intersection tests.</summary>
	//================================================================================
    public void ProcessTriggers(float X, float Y, HitTrigger Func, bool bOnIntersect, float GameTime)
    {
        Vector2 Pos = new Vector2(Mathf.Floor(X), Mathf.Floor(Y));

        int NumTriggers = m_Triggers.Count;
        for(int CurIdx = 0; CurIdx < NumTriggers; ++CurIdx)
        {
            Trigger CurTrigger = m_Triggers[CurIdx];

            // With bOnIntersect false, every trigger is passed to Func whatever the position,
            // which is how ResetCheckpoints uses it. Func's return value is ignored either way.
            if (bOnIntersect == true)
            {
                // Must be intersecting
                if (CurTrigger.IsIntersecting(Pos, false) == true)
                {
                    Func.Invoke(this, CurTrigger, GameTime);
                }
            }
            else
            {
                Func.Invoke(this, CurTrigger, GameTime);
            }
        }
    }

    //================================================================================
    /// <summary>Deactivate checkpoints when we change level</summary>
    //================================================================================
    public void ResetCheckpoints()
    {
        // The zero coordinates play no part because intersection is not required.
        ProcessTriggers(0.0f, 0.0f, DeactivateCheckpoint, false, 0.0f);
    }
    private bool DeactivateCheckpoint(Map BaseMap, Trigger HitTrigger, float GameTime)
    {
        if (HitTrigger.GetActivated() == true && HitTrigger.GetMode() == Trigger.eMode.mapCheckpoint)
        {
            // Checkpoint was activated, deactivate it
            HitTrigger.SetActivated(false);

            // The explicit cast throws if a trigger reporting mapCheckpoint is not actually a
            // MapCheckpoint.
            MapCheckpoint CheckPoint = (MapCheckpoint)HitTrigger;

            // Num times used to 0
            CheckPoint.SetNumTimesUsed(0);

            // Checkpoint has no skull held
            CheckPoint.SetSkullHeldWhenActivated(false);

            // Checkpoint has no day charm held
            CheckPoint.SetDayCharmHeldWhenActivated(false);
        }

        // ProcessTriggers ignores this return value.
        return false;
    }

    public MapCheckpoint GetCheckpointAvailable()
    {
        // Available checkpoints

        int TriggerCount = m_Triggers.Count;
        // Returns the first activated checkpoint however often it has been used, unlike
        // IsCheckpointAvailable.
        for (int CurIdx = 0; CurIdx < TriggerCount; ++CurIdx)
        {
            // Cast...
            Trigger TempTrigger = m_Triggers[CurIdx];
            if (TempTrigger.GetMode() == Trigger.eMode.mapCheckpoint && TempTrigger.GetActivated() == true)
            {
                return (MapCheckpoint)TempTrigger;
            }
        }

        return null;
    }

    //================================================================================
    /// <summary>Is a checkpoint available</summary>
    //================================================================================
    public bool IsCheckpointAvailable(ref Vector2 CheckpointPos, ref bool bCheckpointFacingRight, ref bool bCheckpointGravityPositive, ref string BGName, ref float CheckpointGameTime, int MaxTimesUsed)
    {
        // Available checkpoints

        int TriggerCount = m_Triggers.Count;
        // Only the first activated checkpoint not over MaxTimesUsed is reported. The ref outputs
        // change only when true is returned.
        for (int CurIdx = 0; CurIdx < TriggerCount; ++CurIdx)
        {
            // Cast...
            Trigger TempTrigger = m_Triggers[CurIdx];
            if (TempTrigger.GetMode() == Trigger.eMode.mapCheckpoint && TempTrigger.GetActivated() == true)
            {
                // Cast to checkpoint
                MapCheckpoint CheckPoint = (MapCheckpoint)TempTrigger;

                // Is checkpoint available?
                if (CheckPoint.GetNumTimesUsed() > MaxTimesUsed)
                {
                    // The test is strictly greater. With MaxTimesUsed 2, a checkpoint used twice
                    // is still returned, while one used three times is skipped in favour of a
                    // later activated one.
                    continue;
                }

                // Return data for checkpoint
                CheckpointPos = CheckPoint.GetCheckpointPos();
                bCheckpointFacingRight = CheckPoint.GetCheckpointFacingRight();
                bCheckpointGravityPositive = CheckPoint.GetCheckpointGravityPositive();
                CheckpointGameTime = CheckPoint.GetCheckpointGameTime() - 0.17f;  // Take off few frames for 'spark up' animation
                BGName = TempTrigger.GetBGName();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// CheckpointNumTimesUsed is zeroed first, so it reads 0 when false is returned; otherwise it
    /// holds the first activated checkpoint's use count.
    /// </summary>
    public bool IsCheckpointAvailable(ref int CheckpointNumTimesUsed)
    {
        int TriggerCount = m_Triggers.Count;
        CheckpointNumTimesUsed = 0;
        for (int CurIdx = 0; CurIdx < TriggerCount; ++CurIdx)
        {
            // Cast...
            Trigger TempTrigger = m_Triggers[CurIdx];
            if (TempTrigger.GetMode() == Trigger.eMode.mapCheckpoint && TempTrigger.GetActivated() == true)
            {
                CheckpointNumTimesUsed = (TempTrigger as MapCheckpoint).GetNumTimesUsed();
                return true;
            }
        }

        return false;
    }

    //================================================================================
    /// <summary>On Stage Completed</summary>
    //================================================================================
    public void OnStageComplete()
    {
        // Enemy
        foreach (Enemy CurEnemy in m_Enemies)
        {
            // Notifies enemies, triggers, dynamic components and FX emitters only. Players,
            // ghosts, camera avoid regions and backgrounds get no call.
            CurEnemy.OnStageCompleted();
        }

        // Triggers
        foreach (Trigger CurTrigger in m_Triggers)
        {
            CurTrigger.OnStageCompleted();
        }

        // Dynamic Components
        foreach (DynamicComponent CurComponent in m_DynamicComponents)
        {
            CurComponent.OnStageCompleted();
        }

        // FX Emitters
        foreach (FXEmitter CurFXEmitter in m_FXEmitters)
        {
            CurFXEmitter.OnStageCompleted();
        }
    }

    //================================================================================
    /// <summary>FLag Changes</summary>
    //================================================================================
    public void OnFlagModified(string FlagName, int Value)
    {
        // Dynamic Components
        foreach (DynamicComponent CurComponent in m_DynamicComponents)
        {
            // Flag changes reach dynamic components only.
            CurComponent.OnFlagModified(FlagName, Value);
        }
    }

    //================================================================================
    /// <summary>Kill</summary>
    //================================================================================
    public void Kill()
    {
        // Runs on an empty map too, as the constructor does. The root and base object are checked
        // before use, and every loop may see an empty list.
        m_ComponentGroups.Clear();
        // ReferenceEquals bypasses Unity's overloaded equality, so a root the engine has already
        // destroyed but that is still referenced counts as present. GetComponentsInChildren with
        // true also collects renderers on inactive children.
        if(!object.ReferenceEquals(m_ObjectRoot, null))
        {
            // Get mesh renderers per level-thing
            UnityEngine.Component[] Components = m_ObjectRoot.GetComponentsInChildren(typeof(MeshRenderer), true);
            if(!object.ReferenceEquals(Components, null))
            {
                foreach (UnityEngine.Component CurComponent in Components)
                {
                    // Destroy materials created
                    Material[] Materials = (CurComponent as MeshRenderer).materials;
                    foreach (Material CurMaterial in Materials)
                    {
                        GameObject.Destroy(CurMaterial);
                    }
                }
            }
        }

        // Reset Timer
        m_ShaderTimer = 0;

		// Reset Collectables
		m_NumCoins = 0;
		m_NumCoinsCollected = 0;
        m_NumSkulls = 0;
        m_NumSkullsCollected = 0;
        // The live rock and day-charm flags return to the already-collected baseline rather than
        // to false.
        m_bRockCollected = m_bRockAlreadyCollected;
        m_bDayCharmCollected = m_bDayCharmAlreadyCollected;

		// Destroy all the objects
		foreach(var CurComponent in m_DynamicComponents)
		{
			CurComponent.Kill();
		}

        foreach (var CurPlayer in m_Players)
        {
            CurPlayer.Kill();
        }

        // Kill ghost players
        foreach (var CurGhost in m_GhostPlayers)
        {
            CurGhost.Kill();
        }

        // Enemies
        foreach (var CurEnemy in m_Enemies)
        {
            CurEnemy.Kill();
        }

        // Splines
        foreach (Spline CurSpline in m_Splines)
        {
            CurSpline.Kill();
        }

        // Triggers
        foreach (Trigger CurTrigger in m_Triggers)
        {
            CurTrigger.Kill();
        }
        foreach (Trigger CurTrigger in m_CameraAvoidRegions)
        {
            CurTrigger.Kill();
        }

        // FXEmitters
        foreach (FXEmitter CurFXEmitter in m_FXEmitters)
        {
            CurFXEmitter.Kill();
        }

        // Background
        foreach(Background CurBG in m_Backgrounds)
        {
            CurBG.Kill();
        }

		// Kill collectable groups
		foreach( KeyValuePair<Int32, CollectableGroup> Group in m_CollectableGroups )
		{
			Group.Value.Kill();
		}

        // Every object was killed above before its list is cleared here, so nothing is dropped
        // without its Kill call.
        m_BaseLevelComponent = null;
        m_DynamicComponents.Clear();
		m_Players.Clear();
		m_GhostPlayers.Clear();
		m_Enemies.Clear();
		m_Splines.Clear();
        m_Triggers.Clear();
        m_CameraAvoidRegions.Clear();
        m_FXEmitters.Clear();
        m_Backgrounds.Clear();
		m_CollectableGroups.Clear();

        // Destroy base level if it still exists
        if (!object.ReferenceEquals(m_BaseLevelGameObject, null))
        {
            // Unity carries out Destroy at the end of the frame, so these objects may still exist
            // for the rest of the current frame.
            GameObject.Destroy(m_BaseLevelGameObject);
            m_BaseLevelGameObject = null;
        }

        if (!object.ReferenceEquals(m_ObjectRoot, null))
        {
            GameObject.Destroy(m_ObjectRoot);
            m_ObjectRoot = null;
        }

        // Reset all the warmed instances around
        GamePrefabStore.instance.ResetWarmedInstances();
    }

	//================================================================================
	/// <summary>Get map size</summary>
	//================================================================================
	public Vector2 GetMapSize()
	{
		return m_BaseLevelComponent.GetSize();
	}

	//================================================================================
	/// <summary>Gets the game tile-map camera</summary>
	//================================================================================
	public Camera GetCamera()
	{
		return m_Camera;
	}

    //================================================================================
    /// <summary>Gets the game tile-map camera component that has the follow player attribute set</summary>
    //================================================================================
    public FollowPlayerCamera GetCameraCmp()
    {
        return m_CameraCmp;
    }

	//================================================================================
	/// <summary>Add ghost player</summary>
	//================================================================================
	public void AddGhostPlayers(List<GhostData> CurrentGhostList)
	{
		// Enumerate ghost data, create ghosts.
		foreach(var CurData in CurrentGhostList)
		{
			// Adds to any existing ghosts rather than replacing them; call KillGhostPlayers first
			// for a fresh set. Ghosts added after Load get no PostCreate call.
			GhostPlayer NewGhost = new GhostPlayer();
			NewGhost.Create(m_ObjectRoot, CurData);
			m_GhostPlayers.Add(NewGhost);
		}
	}

	//================================================================================
	/// <summary>Set the game tile-map camera</summary>
	//================================================================================
	public void SetCamera(Camera GameCamera)
	{
		m_Camera = GameCamera;
        m_Camera.enabled = true;

        // Pull out follow component
        FollowPlayerCamera Follow = m_Camera.GetComponent(typeof(FollowPlayerCamera)) as FollowPlayerCamera;
        // GetComponent with as yields null if the camera has no FollowPlayerCamera, and the
        // SetPlayer call below would then dereference it when a player exists.
        m_CameraCmp = Follow;

        // Set level
        var CurrentPlayer = GetCurrentPlayer();
        if (CurrentPlayer != null)
        {
            // Call this after Load so a player exists. With no player, the camera is enabled but
            // follows no one.
            Follow.SetPlayer(this, CurrentPlayer, true);
        }
	}

    public void ForceGPUUpload()
    {
        // This is an effort to deal with texture upload to GPU latency issues that still remain, trying to do this the nicer way didn't work, so here is a fudge ++
        Vector3 CamPos = m_Camera.transform.position;
        // Position and size are saved so the view can be restored exactly after the warm-up
        // renders.
        float OrthoSize = m_Camera.orthographicSize;

        // Disable our current camera
        m_Camera.enabled = false;

        // Shift the camera to a random location
        Vector3 TempPos = new Vector3(0,0,0);
        // A large orthographic size widens each render, so the 16 random views cover more of the
        // level.
        m_Camera.orthographicSize = 512f;
        for (Int32 Idx = 0; Idx < 16; ++Idx)
        {
            // x ranges from 0 to m_MapWidth*40, and y from 0 down to -m_MapHeight*40, since the
            // map lies below the world origin.
            TempPos.x = UnityEngine.Random.Range(0f, m_BaseLevelComponent.m_MapWidth * 40f);
            TempPos.y = UnityEngine.Random.Range(0f, -m_BaseLevelComponent.m_MapHeight * 40f);
            TempPos.z = CamPos.z;
            m_Camera.transform.position = TempPos;

            // Render away!
            m_Camera.Render();
        }

        // Set camera back!
        m_Camera.transform.position = CamPos;
        m_Camera.orthographicSize = OrthoSize;
        // One final render at the restored view before the camera is re-enabled for normal
        // rendering.
        m_Camera.Render();

        // Re-enable
        m_Camera.enabled = true;
    }

    //================================================================================
    /// <summary>Snaps the camera to the grid</summary>
    //================================================================================
    public void SnapCamera()
    {
        // Pull out follow component
        FollowPlayerCamera Follow = m_Camera.GetComponent(typeof(FollowPlayerCamera)) as FollowPlayerCamera;
        // Same attachment as SetCamera, but the camera's enabled state is left alone.
        m_CameraCmp = Follow;

        // Set level
        var CurrentPlayer = GetCurrentPlayer();
        if (CurrentPlayer != null)
        {
            Follow.SetPlayer(this, CurrentPlayer, true);
        }
    }
	public int GetNumCoins() {
        return m_NumCoins;
    }
    public int GetNumCoinsCollected() {
        return m_NumCoinsCollected;
    }
    /// <summary>
    /// Counted by ProcessCollectables since the last reset.
    /// </summary>
    public int GetNumSkullsCollected()
    {
        return m_NumSkullsCollected;
    }

    public bool GetRockCollected()
    {
        return m_bRockCollected;
    }

    public bool GetDayCharmCollected()
    {
        return m_bDayCharmCollected;
    }

    public bool GetDayCharmAlreadyCollected()
    {
        return m_bDayCharmAlreadyCollected;
    }

    /// <summary>
    /// Sets only the live flag. ProcessCollectables never touches the rock, so this setter and the
    /// resets are its only writers.
    /// </summary>
    public void SetRockCollected(bool bValue)
    {
        m_bRockCollected = bValue; 
    }

    /// <summary>
    /// Changes the baseline that later Kill or CreateCollectables calls restore the live rock flag
    /// to; the live flag itself is untouched.
    /// </summary>
    public void SetRockAlreadyCollected(bool bValue)
    {
        m_bRockAlreadyCollected = bValue;
    }
    public void SetDayCharmCollected(bool bValue)
    {
        m_bDayCharmCollected = bValue;
    }

    /// <summary>
    /// Changes the baseline that Kill, CreateCollectables and ResetSkullsDayCharms restore the live
    /// day-charm flag to; the live flag itself is untouched.
    /// </summary>
    public void SetDayCharmAlreadyCollected(bool bValue)
    {
        m_bDayCharmAlreadyCollected = bValue;
    }

    //================================================================================
    /// <summary>Reverb state</summary>
    //================================================================================
    private bool m_bReverbActiveBG;
    /// <summary>
    /// Two independent reverb sources, one from backgrounds and one from triggers. FixedUpdate
    /// turns reverb on when either is set.
    /// </summary>
    private bool m_bReverbActiveTrigger;
    private bool bSlowMo;

    //================================================================================
    /// <summary>Get target senconds</summary>
    //================================================================================
    public float GetTargetTime()
    {
        return m_BaseLevelComponent.m_TargetTime;
    }

	//================================================================================
	/// <summary>Creates based on type string</summary>
	//================================================================================
	private Enemy CreateEnemy(GameObject ObjectRoot, LevelComponentObject CurObject)
	{
		Enemy NewEnemy = null;
		// Matched on the upper-cased type attribute, so casing in the map data does not matter. A
		// missing attribute becomes the text null and, like any unlisted type, yields a null enemy
		// that callers log.
		switch(CurObject.GetAttributeString("type", "null").ToUpper())
		{
            case "EYE":
                NewEnemy = new Eye();
                NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_Eye");
                break;
			// The SPLINE-prefixed names select the same class and prefab as the plain ones.
			case "SPLINEBEE":
			case "BEE":
				NewEnemy = new BeeFish();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_Bee");
				break;
			case "SPLINEGHOST":
			case "GHOST":
				NewEnemy = new Ghost();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_Ghost");
				break;
			case "SPLINEFIREGHOST":
			case "FIREGHOST":
				NewEnemy = new FireGhost();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_FireGhost");
				break;
			case "HOVERFLY":
				NewEnemy = new Hoverfly();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_Hoverfly");
				break;
			case "SPLINEBIGSAW":
			case "BIGSAW":
				NewEnemy = new BigSaw();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_BigSaw");
				break;
			case "SPLINEFISH":
			case "FISH":
				// Bee, fish, chase bee and chase fish all build a BeeFish and differ only by the
				// prefab name passed to Create.
				NewEnemy = new BeeFish();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_Fish");
				break;
            case "CHASEBEE":
                NewEnemy = new BeeFish();
                NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_ChaseBee");
                break;
            case "CHASEFISH":
                NewEnemy = new BeeFish();
                NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_ChaseFish");
                break;
            case "JELLYFISH":
				NewEnemy = new Jellyfish();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_Jellyfish");
				break;
			case "ZOMBIE":
				NewEnemy = new Zombie();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_Zombie");
				break;
			case "FLAMER":
				NewEnemy = new Flamer();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_Flamer");
				break;
			case "SNAKE":
				NewEnemy = new Snake();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_Snake");
				break;
			case "RAT":
				NewEnemy = new Rat();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_Rat");
				break;
			case "POGOZOMBIE":
				NewEnemy = new PogoZombie();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_PogoZombie");
				break;
			case "KNIGHT":
				NewEnemy = new Knight();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_Knight");
				break;
			case "KNIGHTAXE":
			case "KNIGHTAXEINSTANCE":
				NewEnemy = new KnightAxe();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_KnightAxe");
				break;
			case "SKELETON":
				NewEnemy = new Skeleton();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_Skeleton");
				break;
			case "ROLLINGSKELETON":
				NewEnemy = new RollingSkeleton();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_SkeletonRolling");
				break;
			case "BAT":
				NewEnemy = new Bat();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_Bat");
				break;
			case "FLAME":
			case "FLAMEINSTANCE":
				NewEnemy = new Flame();
				// The FLAME and FIRE variants both pass the generic pfbEnemy prefab name.
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy");
				break;
			case "FIRE":
			case "FIREINSTANCE":
				NewEnemy = new Fire();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy");
				break;
			case "JUMPINGFISH":
				NewEnemy = new JumpingFish();
				// JUMPINGFISH reuses the fish prefab with its own class, and CLINGERSAW reuses the
				// Clinger class with its own prefab.
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_Fish");
				break;
			case "CLINGER":
				NewEnemy = new Clinger();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_Clinger");
				break;
			case "WORM":
				NewEnemy = new Worm();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_Worm");
				break;
			case "CLINGERSAW":
				NewEnemy = new Clinger();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_ClingerSaw");
				break;
            case "SPIDER":
                NewEnemy = new Spider();
                NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_Spider");
                break;
            case "CEILING":
                NewEnemy = new Ceiling();
                NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_Ceiling");
                break;
            case "SCORPION":
                NewEnemy = new Scorpion();
                NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_Scorpion");
                break;
            case "ORBIT":
                NewEnemy = new Orbit();
                NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_Orbit");
                break;
            case "ORBITEIGHT":
                NewEnemy = new OrbitEight();
                // ORBITEIGHT shares the orbit prefab but uses a different class.
                NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_Orbit");
                break;
			case "BOULDER":
			case "BOULDERINSTANCE":
				NewEnemy = new Boulder();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_Boulder");
				break;
			case "GIANTBOULDER":
			case "GIANTBOULDERINSTANCE":
				NewEnemy = new GiantBoulder();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_GiantBoulder");
				break;
			case "CANNON":
			case "CANNONINSTANCE":
				NewEnemy = new Cannon();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_Cannon");
				break;
			case "ARROW":
				NewEnemy = new Arrow();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_Arrows");
				break;
			case "ARROWINSTANCE":
				// The instance variants of arrows, flaming bullets and poison bubbles use their
				// own prefabs but the same class.
				NewEnemy = new Arrow();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_ArrowsInstance");
				break;
			case "FLAMINGBULLET":
				NewEnemy = new FlamingBullet();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_FlamingBullet");
				break;
			case "FLAMINGBULLETINSTANCE":
				NewEnemy = new FlamingBullet();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_FlamingBulletInstanceWithTrail");
				break;
			case "POISONBUBBLE":
				NewEnemy = new PoisonBubble();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_PoisonBubble");
				break;
			case "POISONBUBBLEINSTANCE":
				NewEnemy = new PoisonBubble();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_PoisonBubbleInstance");
				break;
			case "LAVABLOB":
				NewEnemy = new LavaBlob();
				// LAVABLOB uses the flaming bullet instance prefab with its own class.
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_FlamingBulletInstance");
				break;
			case "SPRING":
				NewEnemy = new SpringEnemy();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_Spring");
				break;
			case "STATUE":
				NewEnemy = new Statue();
				NewEnemy.Create(ObjectRoot, CurObject, "pfbEnemy_Statue");
				break;
		}

		return NewEnemy;
	}

	//================================================================================
	/// <summary>Creates based on type string</summary>
	//================================================================================
	private Trigger CreateTrigger(GameObject ObjectRoot, LevelComponentObject CurObject)
	{
		Trigger NewTrigger = null;
		// Same upper-cased matching, this time on the mode attribute, and an unlisted mode returns
		// null. CAMERAAVOIDREGION is built here too, and Load then files it in the avoid-region
		// list.
		switch(CurObject.GetAttributeString("mode", "null").ToUpper())
		{
			case "MAPEND":
				NewTrigger = new MapEnd();
				NewTrigger.Create(ObjectRoot, CurObject);
				break;
			case "EYESOCKET":
				NewTrigger = new EyeSocket();
				NewTrigger.Create(ObjectRoot, CurObject);
				break;
            case "SEQUENCE":
                NewTrigger = new Sequence();
                NewTrigger.Create(ObjectRoot, CurObject);
                break;
            case "MAPCHECKPOINT":
                NewTrigger = new MapCheckpoint();
                NewTrigger.Create(ObjectRoot, CurObject);
                break;
            case "WIND":
                NewTrigger = new Wind();
                NewTrigger.Create(ObjectRoot, CurObject);
                break;
			// Mode GAS builds a GasTrigger, while an FX object of type GAS builds a Gas emitter in
			// CreateFXEmitter; the two tables are separate.
			case "GAS":
				NewTrigger = new GasTrigger();
				NewTrigger.Create(ObjectRoot, CurObject);
				break;
			case "BOULDERSTOP":
				NewTrigger = new BoulderStop();
				NewTrigger.Create(ObjectRoot, CurObject);
				break;
			case "MIRROR":
				NewTrigger = new Mirror();
				NewTrigger.Create(ObjectRoot, CurObject);
				break;
			case "WARP":
				NewTrigger = new Warp();
				NewTrigger.Create(ObjectRoot, CurObject);
				break;
			// WARPTARGET builds the same Warp class as WARP, with no distinction made here.
			case "WARPTARGET":
				NewTrigger = new Warp();
				NewTrigger.Create(ObjectRoot, CurObject);
				break;
            case "CAMERAREGION":
                NewTrigger = new CameraRegion();
                NewTrigger.Create(ObjectRoot, CurObject);
                break;
            case "CAMERAAVOIDREGION":
                NewTrigger = new CameraAvoidRegion();
                NewTrigger.Create(ObjectRoot, CurObject);
                break;
			case "OXYGEN":
				NewTrigger = new Oxygen();
				NewTrigger.Create(ObjectRoot, CurObject);
				break;
            case "CHANGEBG":
                NewTrigger = new ChangeBG();
                NewTrigger.Create(ObjectRoot, CurObject);
                break;
            case "ACTIVATEREVERB":
                NewTrigger = new ActivateReverb();
                NewTrigger.Create(ObjectRoot, CurObject);
                break;
            case "ROPE":
                NewTrigger = new Rope();
                NewTrigger.Create(ObjectRoot, CurObject);
                break;
            case "HORIZONTALROPE":
                NewTrigger = new HorizontalRope();
                NewTrigger.Create(ObjectRoot, CurObject);
                break;
            case "ZIPWIRE":
                NewTrigger = new ZipWire();
                NewTrigger.Create(ObjectRoot, CurObject);
                break;
            case "ACTIVATEFX":
                NewTrigger = new ActivateFX();
                NewTrigger.Create(ObjectRoot, CurObject);
                break;
            case "SHOWSECRETAREA":
                NewTrigger = new ShowSecretArea();
                NewTrigger.Create(ObjectRoot, CurObject);
                break;
            case "DANDELIONS":
                NewTrigger = new Dandelions();
                NewTrigger.Create(ObjectRoot, CurObject);
                break;
            case "LIGHTNING":
                NewTrigger = new Lightning();
                NewTrigger.Create(ObjectRoot, CurObject);
                break;
            case "CAIRN":
                NewTrigger = new Cairn();
                NewTrigger.Create(ObjectRoot, CurObject);
                break;
            case "CAIRNROCK":
                NewTrigger = new CairnRock();
                NewTrigger.Create(ObjectRoot, CurObject);
                break;
        }

		return NewTrigger;
	}

    //================================================================================
    /// <summary>Creates based on type string</summary>
    //================================================================================
    private FXEmitter CreateFXEmitter(GameObject ObjectRoot, LevelComponentObject CurObject)
    {
        FXEmitter NewFXEmitter = null;
        // Keyed on the upper-cased type attribute. Unlisted types return null, and Load logs them.
        switch (CurObject.GetAttributeString("type", "null").ToUpper())
        {
            case "FOG":
                NewFXEmitter = new Fog();
                NewFXEmitter.Create(ObjectRoot, CurObject);
                break;
            case "DUST":
                NewFXEmitter = new Dust();
                NewFXEmitter.Create(ObjectRoot, CurObject);
                break;
            case "TUTORIALGHOST":
                NewFXEmitter = new TutorialGhost();
                NewFXEmitter.Create(ObjectRoot, CurObject);
                break;
            case "RISINGMIST":
                NewFXEmitter = new RisingMist();
                NewFXEmitter.Create(ObjectRoot, CurObject);
                break;
            case "RISINGGHOSTS":
                NewFXEmitter = new RisingGhosts();
                NewFXEmitter.Create(ObjectRoot, CurObject);
                break;
            case "SUNBEAM":
                NewFXEmitter = new Sunbeam();
                NewFXEmitter.Create(ObjectRoot, CurObject);
                break;
            case "AURORA":
                NewFXEmitter = new Aurora();
                NewFXEmitter.Create(ObjectRoot, CurObject);
                break;
            case "RAIN":
                NewFXEmitter = new Rain();
                NewFXEmitter.Create(ObjectRoot, CurObject);
                break;
            case "DRIPS":
                NewFXEmitter = new Drips();
                NewFXEmitter.Create(ObjectRoot, CurObject);
                break;
            case "VENT":
                NewFXEmitter = new Vent();
                NewFXEmitter.Create(ObjectRoot, CurObject);
                break;
            case "EMBERS":
                NewFXEmitter = new Embers();
                NewFXEmitter.Create(ObjectRoot, CurObject);
                break;
            case "FIREWORKS":
                NewFXEmitter = new Fireworks();
                NewFXEmitter.Create(ObjectRoot, CurObject);
                break;
            case "GAS":
                NewFXEmitter = new Gas();
                NewFXEmitter.Create(ObjectRoot, CurObject);
                break;
            case "CANDLE":
                NewFXEmitter = new Candle();
                NewFXEmitter.Create(ObjectRoot, CurObject);
                break;
            case "SAND":
                NewFXEmitter = new Sand();
                NewFXEmitter.Create(ObjectRoot, CurObject);
                break;
            case "WATER":
                NewFXEmitter = new Water();
                NewFXEmitter.Create(ObjectRoot, CurObject);
                break;
            case "SANDDUST":
                NewFXEmitter = new SandDust();
                NewFXEmitter.Create(ObjectRoot, CurObject);
                break;
            case "STARS":
                NewFXEmitter = new Stars();
                NewFXEmitter.Create(ObjectRoot, CurObject);
                break;
            case "CLOUDS":
                NewFXEmitter = new Clouds();
                NewFXEmitter.Create(ObjectRoot, CurObject);
                break;
            case "LEAVES":
                NewFXEmitter = new Leaves();
                NewFXEmitter.Create(ObjectRoot, CurObject);
                break;
            case "SKULL":
                NewFXEmitter = new Skull();
                NewFXEmitter.Create(ObjectRoot, CurObject);
                break;
            case "CODESPEAKER":
                NewFXEmitter = new CodeSpeaker();
                NewFXEmitter.Create(ObjectRoot, CurObject);
                break;
            case "CONVEYOR":
                NewFXEmitter = new Conveyor();
                NewFXEmitter.Create(ObjectRoot, CurObject);
                break;

        }

        return NewFXEmitter;
    }

    //================================================================================
    /// <summary>Sorts camera avoid regions by their left edge</summary>
    //================================================================================
    private static int CameraAvoidRegionSortDelegate(Trigger x, Trigger y)
    {
        // Orders by ascending left edge. Equal edges return 1 in both directions, so regions
        // sharing a left edge end up in no fixed order after the sort.
        return x.GetLeftX() < y.GetLeftX() ? -1 : 1;
    }
}
