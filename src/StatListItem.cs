/*
 * Shows one row of a statistics list, with Setup writing its description and value text.
 */
using UnityEngine;

public class StatListItem : MonoBehaviour
{
	public SpriteText m_txtDesc;
	public SpriteText m_txtValue;

	// Use this for initialization
	void Start ()
	{
	}
	
	public void Setup(string Desc, string Value)
	{
		m_txtDesc.Text = Desc;
		m_txtValue.Text = Value;
	}
}
