using UnityEngine;

// This is a custom script
public class PoisonBubble : Enemy
{        
    /// <summary>
    /// Colour alpha is rewritten every update, so the starting 0 only holds until the first frame.
    /// </summary>
    protected Color	m_PoisonBubbleColour = new Color(1.0f,1.0f,1.0f,0.0f);
    protected float	m_PoisonBubbleSpawnCountdown;
    protected float	m_StartPoisonBubbleCurrentTimer;
    protected float	m_PoisonBubbleCurrentTimer;
    protected bool	m_HasPopped;
    protected float	m_PoppedTimer;
    protected Vector2	m_PoisonBubbleVel;
    protected float	m_PoisonBubbleTimer;

    public override void Create(GameObject ObjectRoot, LevelComponentObject ObjectInfo, string pfbName)
    {        
        // Default construction
        base.Create (ObjectRoot, ObjectInfo,pfbName);                
        // Seconds between spawns; counted down at a fixed 1/60 per update, so 1.0 is 60 updates.
        m_PoisonBubbleSpawnCountdown= ObjectInfo.GetAttributeFloat("spawnDelay", 1.0f);		// Gets the value "spawnDelay" from the XML and stores it.
		// Initial countdown value; a negative offset makes the first bubble spawn on the first
		// update.
		m_StartPoisonBubbleCurrentTimer= ObjectInfo.GetAttributeFloat("timeOffset", 0f);		// Gets the value "timeOffset" from the XML and stores it.

        switch (m_Type)
        {
            case eType.poisonBubbleInstance:
            // Instances shift 20 right and 20 up from the spawn point, which fits the
            // middle-centre anchor set below.
            m_StartX+=20;
            m_StartY-=20;
            break;		                        
        }    
				
        // Create member variables here
        InitDefaultValues();          
    }

    private void InitDefaultValues()
    {
        m_PoisonBubbleCurrentTimer= m_StartPoisonBubbleCurrentTimer;
        m_HasPopped= false;        
        
        switch (m_Type)
        {
            case eType.poisonBubbleInstance:
            m_NumAnimFrames= 6;      // 6 Animation Frames
            m_FrameU = 0;               // Animation Row
            m_FrameV = 0;               // Animation Row
            m_RenderSprite.anchor = SpriteRoot.ANCHOR_METHOD.MIDDLE_CENTER;
            m_XY = new Vector2(m_StartX, m_StartY);
            break;
            case eType.poisonBubble:       
            // This is the bubble Spawner - don't turn any UI on
            m_NumAnimFrames= 0;      // No Animation Frames
            m_FrameU= -1;               // Animation Row
            m_FrameV= -1;               // Animation Row
            m_RenderSprite.anchor= SpriteRoot.ANCHOR_METHOD.MIDDLE_CENTER;
            break;
        }        

        m_PoisonBubbleTimer= 0;
        m_bFacingRight= false;
    }

    /// <summary>
    /// Returning false keeps the spawner alive and restarts its countdown; instances fall through
    /// and return true so the caller removes them.
    /// </summary>
    public override bool Reset(Map BaseMap)
    {
        base.Reset(BaseMap);

        // Make sure to only reposition the Poison Bubble spawners
        switch (m_Type)
        {
            case eType.poisonBubble:
            InitDefaultValues();
            return false;
        }

        // Remove all the spawned bubbles
        return true;
    }

    public override bool UpdateObject(Map BaseMap, Player CurPlayer, BBox PlayerBBox) 
    {
        bool	remove= false;

        switch (m_Type)
        {
            case eType.poisonBubble:    UpdatePoisonBubble(BaseMap, CurPlayer, PlayerBBox); break;
            case eType.poisonBubbleInstance:
            remove= UpdatePoisonBubbleInstance(BaseMap, CurPlayer, PlayerBBox);
            break;
        }        
        
        return remove;
    }

    private bool UpdatePoisonBubbleInstance(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        bool	remove= false;
        // All timing assumes a fixed 60 updates per second rather than the real frame time.
        float	fTime= 1.0f / 60.0f;   // Approximate time        

        // Just move upwards
        m_PoisonBubbleTimer+= fTime;
                
        if (m_HasPopped== true)
        {
            // The pop runs at 1/15 per update, so it finishes after about 8 updates; alpha reaches
            // 0 at 0.5 while the scale grows to about 1.7.
            m_PoppedTimer+= (1.0f / 15.0f);
            if (m_PoppedTimer> 0.5f)
            {
                remove= true;
            }

            float	alpha= 1.0f;
            alpha= 1.0f - (m_PoppedTimer*2);
            if (alpha< 0.0f)
            {
                alpha= 0.0f;
            }

            float	scaleChange= 1.0f + (m_PoppedTimer*1.4f);
            m_RenderSprite.gameObject.transform.localScale= new Vector3(scaleChange, scaleChange, 1.0f);

            m_PoisonBubbleColour.a= alpha;
            m_RenderSprite.SetColor(m_PoisonBubbleColour);
        }
        else
        {
            // X is rebuilt from m_StartX each update, so the sine wobble of plus or minus 10 never
            // drifts.
            float	x= m_StartX;
            float	y= m_XY.y;
            float	speed= 1.2f;

            x+= Mathf.Sin(m_PoisonBubbleTimer * 4) * 10;

            // Rises 1.2 units per update (y grows downward), about 72 per second.
            y+= (1.0f * -speed);        

            // Animate the UV frame
            m_AnimFrame+= (fTime * 10);

            // Find when the bubble has expired
            if (m_PoisonBubbleTimer> 5.0f)
            {
                m_HasPopped= true;
                m_PoppedTimer= 0.0f;
            }

            // Make it invisile at the start
            float	alpha= 1.0f;
            // Start invisible
            if (m_PoisonBubbleTimer< 0.25f)
            {
                // Fades in over the first 0.25 s: alpha goes from 0 to 1 as the timer goes from 0
                // to 0.25.
                alpha= m_PoisonBubbleTimer * 4.0f;
            }

            // Now override with custom draw code
            m_PoisonBubbleColour.a= alpha;
            m_RenderSprite.SetColor(m_PoisonBubbleColour);

            // Make it look like a lava lamp bubble, going up and down
            float	newScale= Mathf.Sin(m_PoisonBubbleTimer*9.2f) * 0.1f;
            // Squash and stretch in opposite directions, up to 10%, so the bubble keeps roughly
            // the same area.
            m_RenderSprite.gameObject.transform.localScale= new Vector3( 1.0f + newScale, 1.0f - newScale , 1.0f );

            // Try and move it up
            if ((BaseMap.GetPoint(null, x, y - 18, eCollisionLayer.Foreground , 0) & (uint)(Map.COLLISION_BITS.COLLIDING)) == 0)
            {
                // It has popped
                m_HasPopped= true;
                m_PoppedTimer= 0.0f;
            }

            m_XY.x= x;
            m_XY.y= y;        

            // Check to see if the player has been killed
            BCircle	newBCircle= new BCircle(m_XY.x, m_XY.y, 16);
            // Touching the 16-radius circle kills the player and pops the bubble in the same
            // update.
            if (PlayerBBox.IsIntersecting(newBCircle) == true)
            {
                CurPlayer.SetPlayerKilled(eKilledReason.Enemy, null);

                // Also remove the bubble
                m_HasPopped= true;
                m_PoppedTimer= 0.0f;
            }

            // Runs once, in the update that sets m_HasPopped; after that the popped branch above
            // handles the bubble.
            if (m_HasPopped== true)
            {
                // Play the popping sound based off distance, see if it is the listener object
                float	fDist= Helpers.Vector2DistanceSqr(CurPlayer.GetPosition(), m_XY);                                
                // Volume falls linearly to zero at 600 units; for example, 300 away gives 0.5.
                float	newVol= 1.0f - Mathf.Clamp(Mathf.Sqrt(fDist), 0, 600) / 600.0f;
                if (newVol> 0.01f)
                {                                
                    SoundFXManager.instance.PlaySound("BubblePop", newVol, true);
                }

                // Also create a particle effect
                GameObject effect= GamePrefabStore.instance.CreatePrefab("pfbFXBubblePuffs", true);
                // Y is negated for world space, and z=400 sets the depth of the effect.
                Vector3 pos= new Vector3(m_XY.x, -m_XY.y, 400.0f);
                effect.transform.position= pos;
            }
        }

        return remove;
    }

    private void UpdatePoisonBubble(Map BaseMap, Player CurPlayer, BBox PlayerBBox)
    {
        float	fTime= 1.0f / 60.0f;   // Approximate time
        // A spawn happens only after the timer goes below zero, so the real interval is spawnDelay
        // plus about one update.
        if (m_PoisonBubbleCurrentTimer< 0.0f)
        {
            m_PoisonBubbleCurrentTimer= m_PoisonBubbleSpawnCountdown;

            float	fDist= Helpers.Vector2DistanceSqr(CurPlayer.GetPosition(), m_XY);            

            // Don't want it spawning anywhere, else we get a slight noticable lag
            if (fDist< 1250.0f * 1250.0f)
            {
                LevelComponentObject	lco= new LevelComponentObject();
                // Start coordinates are halved here, so SpawnEnemy presumably works in half-scale
                // level units; this has to match how Create reads m_X and m_Y.
                lco.m_X= m_StartX / 2;
                lco.m_Y= m_StartY / 2;
                lco.SetAttributeString("type", "poisonBubbleInstance");
                BaseMap.SpawnEnemy(lco);
            }
        }
        else
        {
            m_PoisonBubbleCurrentTimer-= fTime;
        }
    }

}
