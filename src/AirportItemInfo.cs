/*
 * Holds an airport's code, display name and the sprite text showing it.
 */
using UnityEngine;

public class AirportItemInfo : MonoBehaviour {
    public SpriteText m_sprAirportText;
    public string     m_AirportCode;
    public string     m_AirportName;
}
