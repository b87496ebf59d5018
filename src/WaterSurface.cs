using UnityEngine;

internal class WaterSurface : MonoBehaviour
{
	public float m_Tension = 0.055f;
	public float m_Dampening = 0.02f;
	public float m_Spread = 0.02f;
    public int m_CurrentFrame = 0;
    public int m_FrameSkip = 0;
    public float m_RandomWave = 0.5f;

	/// <summary>
	/// Last instance to Awake wins; instance stays null until some WaterSurface has woken.
	/// </summary>
	private static WaterSurface m_Instance;
	private float[]	m_lDeltas;
	private float[] m_rDeltas;
 
 	private float[] m_Heights;
 	private float[] m_Speeds;

    public int m_LastUpdateMinX = 0;
    public int m_LastUpdateMaxX = 0;

	public static WaterSurface instance
	{
		get
		{
			return m_Instance;
		}
	}
	
	void Awake()
	{
		m_Instance = this;
	}
	
	/// <summary>
	/// Must run before any other call; until then every query returns early or gives 0.
	/// </summary>
	public void Init(int MapWidth)
	{
		// change to doubled edge since the water platform stype can have some fairly big
		// distances between platforms - max seen is about 24
		MapWidth *= 2;

		// allocate batch of entries to prevent running over the array 
		// and shoud stop crashes on slower devices 
		// extra 16 padding - issue arises (potential range overflow) when fvcp_maphstart begins skewing
		// when hero repositions left
		m_Heights = new float[MapWidth + 16];
		m_Speeds = new float[MapWidth + 16];
		m_lDeltas = new float[MapWidth + 16];
		m_rDeltas = new float[MapWidth + 16];

		for(int i = 0; i < m_Heights.Length; i++)
		{
			m_Heights[i] = 0.0f;
			m_Speeds[i] = 0.0f;
			m_lDeltas[i] = 0.0f;
			m_rDeltas[i] = 0.0f;
		}

        m_CurrentFrame = 0;
	}
	
	public void GetHeightMatrix(int WaveOffset, ref Matrix4x4 OutMat, ref Matrix4x4 OutMat2)
	{
		if(m_Heights == null)
			return;
		
        // The shader takes 32 heights: 16 per matrix, filled four per column.
        int End = WaveOffset + 32;
		// Near the end of the array fewer than 32 heights are copied, and the remaining cells keep
		// their old values.
		if(End > m_Heights.Length) 
		{
			End = m_Heights.Length;
		}

		int x = 0;
		int y = 0;
        int ArrayLoop = 0;

		for(int i = WaveOffset; i < End; i++)
		{
            // Setup Offset Matrix
            if(ArrayLoop <= 15)
    			OutMat[x,y] = m_Heights[i];
            else
                OutMat2[x,y] = m_Heights[i];

			y++;
			if(y > 3)
			{
				y = 0;
				x++;	
			}

            ArrayLoop++;
            // The second 16 heights start again at cell 0,0 of OutMat2.
            if(ArrayLoop == 16)
            {
                x = 0;
                y = 0;
            }
		}
	}
	
	public float GetHeight(int xOffset)
	{
		if(m_Heights == null)
			return 0.0f;
		
		// There is no bounds check here, so xOffset must lie inside the allocated width.
		return m_Heights[xOffset];
	}

	public float GetWorldHeight(float xOffset)
	{
		if(m_Heights == null)
			return 0.0f;

		// Each column is 20 world units wide. For example, x=50 reads columns 2 and 3 blended as
		// 0.5 each.
		float subPixelOffset = (xOffset%20.0f)/20.0f;
		int xPixelOffset = (int)(xOffset/20.0f);

		float height = m_Heights[xPixelOffset] * (1.0f - subPixelOffset);
		height += m_Heights[xPixelOffset+1] * subPixelOffset;

		return height;
	}
	
	public void Splash(float xOffset, float speed)
	{
		if(m_Heights == null)
			return;
		
		float subPixelOffset = (xOffset%20.0f)/20.0f;
		int xPixelOffset = (int) (xOffset/20.0f);
        // Splashes only land strictly inside the range simulated last frame, so a splash cannot
        // touch xPixelOffset+1 beyond it.
        if(xPixelOffset <= m_LastUpdateMinX)
            return;
        if( xPixelOffset >= m_LastUpdateMaxX )
            return;

		m_Speeds[xPixelOffset] += speed * (1.0f - subPixelOffset);
		m_Speeds[xPixelOffset+1] += speed * subPixelOffset;
		// The clamp stops repeated splashes from building up runaway speed.
		m_Speeds[xPixelOffset] = Mathf.Clamp(m_Speeds[xPixelOffset], -20.0f, 20.0f);
		m_Speeds[xPixelOffset+1] = Mathf.Clamp(m_Speeds[xPixelOffset+1], -20.0f, 20.0f);

	}

	public void ManualFixedUpdate(int Left, int Right)
	{
		if(m_Heights == null)
			return;

        // These bounds are recorded before the frame skip, so Splash keeps using the current range
        // even on skipped frames.
        m_LastUpdateMinX = Left - 1;
        m_LastUpdateMaxX = Right + 1;


        m_CurrentFrame++;

        // potential optimisation 
        // skip every other frame if needed - gives about 20-25% performance improvement
        if(m_FrameSkip > 0)
        {
            if((m_CurrentFrame & 1) == 0)
            {
                return;
            }
        }

        // tweak the range so that water valid range goes slightly outside drawn water tiles
        // this is to make the corners of the water surface wobble correctly
		Left-=1;
		Right+=1;
		
		// Left stays at 1 or more because the spread loop reads i-1; the range is shifted right
		// rather than shrunk.
		if(Left < 1)
		{
			Right += (1 - Left);
			Left = 1;	
		}
		
		// Expanded from 2 to 3 to prevent crash at maphstart +2 for some reason fvcp_maphstart can exeed array upper accessor limit
		if(Left >= (m_Heights.Length - 1))
		{
			Left = (m_Heights.Length - 3);		
		}
		
		// Right is kept below Length-1 so that i+1 stays in bounds.
		if(Right >= (m_Heights.Length - 1))
		{
			Right = (m_Heights.Length - 2);		
		}

       
        // add a bit of randomness to the middle pillar
		int XOffset = Random.Range(Left, Right);
		m_Speeds[XOffset] += Random.Range(-m_RandomWave, m_RandomWave);

        // nasty array based spring code
		for(int i = Left; i < Right; i++)
		{
			// Each column is its own spring pulling toward height 0.
			float x = 0.0f - m_Heights[i];
			m_Speeds[i] += (m_Tension * x) - (m_Speeds[i] * m_Dampening);
			m_Heights[i] += m_Speeds[i];
		}

		// Neighbour deltas are gathered in full before heights change, so spreading does not
		// depend on loop order.
		for (int i = Left; i < Right; i++)
		{
			m_lDeltas[i] = m_Spread * (m_Heights[i] - m_Heights[i - 1]);
			m_Speeds[i - 1] += m_lDeltas[i];
			
			m_rDeltas[i] = m_Spread * (m_Heights[i] - m_Heights[i + 1]);
			m_Speeds[i + 1] += m_rDeltas[i];
		}

		for(int i = Left; i < Right; i++)
		{
			m_Heights[i - 1] += m_lDeltas[i];
			m_Heights[i + 1] += m_rDeltas[i];
		}
	}
}
