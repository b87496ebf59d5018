/*
 * One cell in a wearable item list. Setup chooses which sprites show for a real, locked or
 * placeholder entry and stores the owner's opened and selected callbacks. Update steps the
 * sprite-sheet animation each frame. Once a press has started the present opening, Update also
 * shakes, fades and enlarges the cover, spawns confetti halfway and then reports the item as
 * opened. Pressing an unlocked item without a cover reports it as selected instead.
 */
using UnityEngine;

public class WearableItemListItem : MonoBehaviour
{	
	public SimpleSprite m_sprMos;
	public SimpleSprite m_sprBlackMos;
	public SimpleSprite m_sprPresentCover;
	public SimpleSprite m_sprHighlight;

	public int m_ItemIndex;
	
	private bool m_bLocked;
	private bool m_bPresentCover;
	
	private bool m_bPresentOpeningAnimActive;
	private float m_PresentOpeningAnimTimer;
	
	private float m_AnimFrame;

	public delegate void ItemSelected( int ItemIndex );
	private ItemSelected m_CallbackFuncItemSelected;
	private ItemSelected m_CallbackFuncItemOpened;
	
	void Start()
	{
	}
	
	public void SetHighlight( bool bActive )
	{
		if ( bActive == true )
		{
			m_sprHighlight.gameObject.SetActive(true);
		}
		else
		{
			m_sprHighlight.gameObject.SetActive(false);
		}
	}
	
	public void Setup( int ItemIndex, WearableItemData CurItem, ItemSelected CallbackFuncItemOpened, ItemSelected CallbackFuncItemSelected, bool bHighlighted, bool bLocked, bool bPresentCover )
	{
		m_ItemIndex = ItemIndex;
		m_bLocked = bLocked;
		m_bPresentCover = bPresentCover;
		m_CallbackFuncItemSelected = CallbackFuncItemSelected;
		m_CallbackFuncItemOpened = CallbackFuncItemOpened;
		m_bPresentOpeningAnimActive = false;
		
		
		// A negative index marks a placeholder that uses no item data: only the black background
		// and, if requested, the present cover are shown.
		if( ItemIndex >= 0 )
		{
			if( bLocked == false )
			{
				string ResourceName = "Shared/Mos/"+CurItem.m_Type.ToString()+"/"+CurItem.m_Texture;
				Texture2D t = GamePrefabStore.instance.GetTexture( ResourceName );
				m_sprMos.renderer.material.mainTexture = t;
			}
			
			if ( CurItem.m_bBlackMosBG )
			{
				m_sprBlackMos.gameObject.SetActive(true);
			}
			else
			{
				m_sprBlackMos.gameObject.SetActive(false);
			}
			
			m_sprMos.gameObject.SetActive( bLocked == true ? false : true );
			
			// A locked item shows only a faint black silhouette at 30% alpha and never the present
			// cover.
			if ( bLocked == true )
			{
				m_sprBlackMos.SetColor( new Color( 1f, 1f, 1f, 0.3f ) );
			}
			
			if ( bLocked == false )
			{
				m_sprPresentCover.gameObject.SetActive(bPresentCover);
			}
			else
			{
				m_sprPresentCover.gameObject.SetActive(false);
			}
		}
		else
		{
			m_sprMos.gameObject.SetActive(false);
			m_sprBlackMos.gameObject.SetActive(true);
			m_sprPresentCover.gameObject.SetActive(bPresentCover);
		}
		// A random starting frame keeps neighbouring cells from animating in step.
		m_AnimFrame = Random.Range(0.0f,100f);
		SetHighlight(bHighlighted);
		
		// Call update to make sure the Mos positioning is setup otherwise there's sometimes a flicker when parent is recentred
		Update();
	}

	
	/// <summary>
	/// Ends an opening that is in progress at once, with the same result as the animation reaching
	/// its end but skipping the rest of it.
	/// </summary>
	public void UnlockIfOpening()
	{
		if ( m_bPresentOpeningAnimActive == true )
		{
			m_bPresentOpeningAnimActive = false;
			m_bPresentCover = false;
			m_sprPresentCover.gameObject.SetActive(m_bPresentCover);
			m_CallbackFuncItemOpened( m_ItemIndex );
		}
	}
	
	void Update()
	{
		m_AnimFrame += Time.deltaTime * 1.35f;
		
		int x1 = 0;
		int y1 = 0;
		
		// At 13.5 frames per second, the frame number cycles through 0 to 7 over a 4x2 grid of
		// 20x25 cells. For frame 5, x1 = 2, x2 = 1, y1 = 1 and y2 = 2, giving lower-left pixel
		// (40, 49) and dimensions (-20, 25).
		int framenum = (int)(m_AnimFrame*10);
		framenum %= 8;
		x1 = (framenum&3)+1;
		int x2 = x1-1;
		y1 = framenum/4;
		int y2 = y1+1;
		
		m_sprMos.SetLowerLeftPixelAndDimensions( x1*20, y2*25-1, (x2-x1)*20, (y2-y1)*25 );
		m_sprBlackMos.SetLowerLeftPixelAndDimensions( x1*20, y2*25-1, (x2-x1)*20, (y2-y1)*25);
		
		if ( m_bPresentOpeningAnimActive == true )
		{
			float fSave = m_PresentOpeningAnimTimer;
			m_PresentOpeningAnimTimer += Time.deltaTime * 0.55f;
		
			// Comparing with the previous value spawns the confetti only once, on the frame the
			// timer crosses 0.5.
			if ( fSave < 0.5f && m_PresentOpeningAnimTimer >= 0.5f )
			{
				GameObject objConfetti = null;
				objConfetti = GamePrefabStore.instance.CreatePrefab( "pfbFXConfetti", true );
				Vector3 pos = new Vector3( 0, 0, -25 );
				objConfetti.transform.parent = m_sprMos.gameObject.transform;
				objConfetti.transform.localPosition = pos;
				ParticleSystem ps  = objConfetti.GetComponent( typeof(ParticleSystem) ) as ParticleSystem;
				if ( ps != null )
				{
					ps.Play();
				}
			}
			
			
			// The timer rises by 0.55 per second, so the opening lasts about 1.8 seconds before
			// the cover is hidden and the owner is told.
			if ( m_PresentOpeningAnimTimer > 1.0f )
			{
				m_bPresentOpeningAnimActive = false;
				
				m_bPresentCover = false;
				m_sprPresentCover.gameObject.SetActive(m_bPresentCover);
				
				m_CallbackFuncItemOpened( m_ItemIndex );
			}
			else
			{
				float fAlpha = 1.0f;
				float fScale = 1.0f;
				
				
				// After 0.5 the cover fades and grows over the next 0.25: at 0.6, fTemp is 0.4,
				// alpha 0.6 and scale 1.3.
				if ( m_PresentOpeningAnimTimer > 0.5f )
				{
					float fTemp = ( m_PresentOpeningAnimTimer - 0.5f );
					fTemp = fTemp * 4.0f;
					if ( fTemp > 1.0f )
						fTemp = 1.0f;
					
					fAlpha = 1.0f - fTemp;
					fScale = 1.0f + ( fTemp * 0.75f );
				}
				
				// The shake strength rises with the timer from 0.15 to 0.5, then falls back to 0
				// at 0.75; at 0.6 it is 0.3.
				float fPosMod = Mathf.Clamp(m_PresentOpeningAnimTimer, 0.15f, 0.75f);
				if ( fPosMod > 0.5f )
				{	// ramp position modifier down after the mod of 0.5
					fPosMod = ( 0.75f - fPosMod ) * 2;
				}
				
				float fPosX = (Mathf.PerlinNoise( m_PresentOpeningAnimTimer * 30.0f, 0 ) - 0.5f) * fPosMod * 40;
				float fPosY = (Mathf.PerlinNoise( m_PresentOpeningAnimTimer * 50.0f, 0 ) - 0.5f) * fPosMod * 40;
				float fPosZ = (Mathf.PerlinNoise( m_PresentOpeningAnimTimer * 50.0f, 0 ) - 0.5f) * fPosMod * 60;
				
				m_sprPresentCover.gameObject.transform.localPosition = new Vector3( fPosX, fPosY, -1.5f );
				m_sprPresentCover.gameObject.transform.eulerAngles = new Vector3( 0, 0, fPosZ);
				
				m_sprPresentCover.SetColor( new Color( 1f, 1f, 1f, fAlpha ) );
				m_sprPresentCover.gameObject.transform.localScale = new Vector3( fScale, fScale, 1 );
			}
		
		}
		
	}
	
	/// <summary>
	/// Locked items never respond, and further presses during an opening are ignored.
	/// </summary>
	public void OnItemButtonPressed()
	{
		if ( m_bLocked == false )
		{
			if ( m_bPresentCover == true )
			{
				if ( m_bPresentOpeningAnimActive == false )
				{
					m_bPresentOpeningAnimActive = true;
					m_PresentOpeningAnimTimer = 0f;
				}
			}
			else
			{
				m_CallbackFuncItemSelected( m_ItemIndex );
			}
		}
	}
}
