using System;
using UnityEngine;

// Pulses the alpha of a lava overlay sprite
public class PulseLavaSprite : MonoBehaviour
{    
    private float m_AlphaRotation;
    
    public SimpleSprite m_SpriteOverlay;
    private Color	m_OverlayColour= new Color(1.0f,1.0f,1.0f,0.0f);
    public void Start()
    {
        // A random start phase keeps several overlays from pulsing in step.
        m_AlphaRotation = UnityEngine.Random.Range(0.0f, 360.0f);
    }
    
    public void Update()
    {
        // Pulsate the alpha
        m_AlphaRotation+= Time.deltaTime * 300;
        
        // The constant is pi/180, converting degrees to radians; the next two lines remap sin from
        // -1..1 to 0..1.
        float	alpha= Mathf.Sin(m_AlphaRotation * 0.017453293f);
        alpha*= 0.5f;
        alpha+= 0.5f;
        
        // Now override with custom draw code
        m_OverlayColour.a= alpha;

        m_SpriteOverlay.SetColor(m_OverlayColour);
    }
}
