/*
 * Holds one material reference for the game screen; defines no behaviour.
 */
using UnityEngine;


class GameCameraGUI : MonoBehaviour {
    public Material m_GameScreenMaterial;
}
