/*
 * Fills one row of the action list with a description and two further text values, and tints all
 * three sprite texts with a single opaque colour.
 */
using UnityEngine;

public class ActionListItem : MonoBehaviour {

    public SpriteText m_txtDesc;
    public SpriteText m_txtKeyValue;
    public SpriteText m_txtPadValue;

    void Start () {
	
	}

    public void Setup(string Desc, string Key, string Pad)
    {
        m_txtDesc.Text = Desc;
        m_txtKeyValue.Text = Key;
        m_txtPadValue.Text = Pad;
    }

    public void SetColour(float R, float G, float B)
    {
        Color Col = new Color(R,G,B, 1.0f);
        m_txtDesc.SetColor(Col);
        m_txtKeyValue.SetColor(Col);
        m_txtPadValue.SetColor(Col);
    }
}
