/*
 * Flickers a candle by cycling three 20-pixel sprite frames six times a second and pulsing its
 * halo scale with Perlin noise, only when the object is about to be rendered.
 */
using UnityEngine;

class AnimateCandle : MonoBehaviour
{
    private float m_Timer;
    public SimpleSprite m_SpriteCandle;
    public SimpleSprite m_SpriteHalo;
    private int m_LastFrame = -1;

    void Start()
    {
        // A random start offset keeps candles out of step with each other.
        m_Timer = UnityEngine.Random.Range(0f, 100f);
    }
    void OnWillRenderObject()
    {
        m_Timer += Time.deltaTime;

        // Change Frame.
        int iTestFrame = ((int)(m_Timer * 6f)) % 3;
        if (iTestFrame != m_LastFrame)
        {
            m_LastFrame = iTestFrame;
            m_SpriteCandle.SetLowerLeftPixelAndDimensions(m_LastFrame * 20, 19, 20, 20);
        }

        // For noise in 0..1 the scale stays between 0.85 and 1.15.
        float Scale = 0.85f + Mathf.PerlinNoise(m_Timer * 3f, 0f) * 0.3f;
        m_SpriteHalo.gameObject.transform.localScale = new Vector3(Scale, Scale, 1f);
    }
}
