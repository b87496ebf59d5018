/*
 * Drives one stage tile on the stage-select screen. Setup stores the tile's area, stage and three
 * callbacks, sets the four badge toggles, swaps in a gold variant when every badge is earned,
 * shows or hides a day charm, and dims the tile when it is disabled. The press, focus and
 * server-select handlers pass the area, stage and disabled flag to the matching callback, so Setup
 * must run before any of them fire.
 */
using UnityEngine;

public class StageButton : MonoBehaviour
{
    public UIStateToggleBtn m_ToggleBadgeFastestTime;
    public UIStateToggleBtn m_ToggleBadgeAllCoins;
    public UIStateToggleBtn m_ToggleBadgeSkull;
    public UIStateToggleBtn m_ToggleBadgeComplete;

    public PackedSprite m_SpriteDayCharm;

    public SpriteText m_StageText;

    public UIButton m_ServerSelectButton;

    public UIButton m_StageButton;
    public UIButton m_StageButtonGold;
    /// <summary>
    /// Starts as true, so a tile that was never set up reports itself as disabled.
    /// </summary>
    bool m_bDisabled = true;

    public delegate void StageSelected(int Area, int Stage, bool bDisabled);

    int m_Area;
    int m_Stage;

    StageSelected m_CallbackFunc;
    StageSelected m_CallbackFuncServerSelect;
    StageSelected m_FocusCallbackFunc;

    public void Setup(int Area, int Stage, float FastestTime, bool bBadgeFastestTime, bool bBadgeAllCoins, bool bBadgeSkull, bool bBadgeComplete, StageSelected CallbackFunc, StageSelected FocusCallbackFunc, StageSelected CallbackFuncServerSelect, bool bFocus, bool bDisable, bool bActiveDayCharm)
    {
        m_bDisabled = bDisable;

        // Both branches build the same label from the one-based area and stage joined by a dash:
        // Area 0, Stage 2 becomes "1-3".
        if (FastestTime < 999.0f)
        {
            m_StageText.Text = string.Empty + (Area + 1) + "-" + (Stage + 1);
        }
        else
        {
            m_StageText.Text = string.Empty + (Area + 1) + "-" + (Stage + 1);
        }

        m_Area = Area;
        m_Stage = Stage;
        m_FocusCallbackFunc = FocusCallbackFunc;
        m_CallbackFunc = CallbackFunc;
        m_CallbackFuncServerSelect = CallbackFuncServerSelect;

        // Toggle states are inverted relative to the flags: an earned badge uses state 0 and an
        // unearned one uses state 1.
        m_ToggleBadgeFastestTime.SetToggleState(bBadgeFastestTime ? 0 : 1);
        m_ToggleBadgeAllCoins.SetToggleState(bBadgeAllCoins ? 0 : 1);
        m_ToggleBadgeSkull.SetToggleState(bBadgeSkull ? 0 : 1);
        m_ToggleBadgeComplete.SetToggleState(bBadgeComplete ? 0 : 1);

        // With all four badges earned, this object's own mesh is hidden and the gold button object
        // is shown in its place.
        if (bBadgeAllCoins && bBadgeComplete && bBadgeFastestTime && bBadgeSkull)
        {
            GetComponent<MeshRenderer>().enabled = false;
            m_StageButtonGold.gameObject.SetActive(true);
        }
        else
        {
            GetComponent<MeshRenderer>().enabled = true;
            m_StageButtonGold.gameObject.SetActive(false);
        }

        if (bActiveDayCharm)
        {
            m_SpriteDayCharm.gameObject.SetActive(true);
        }
        else
        {
            m_SpriteDayCharm.gameObject.SetActive(false);
        }

        // Setup always hides the server-select button.
        m_ServerSelectButton.gameObject.SetActive(false);

        Color NewColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);

        if (bDisable)
        {
            // A disabled tile keeps its button, label and charm faint at alpha 0.17 and makes the
            // badges fully transparent.
            NewColor.a = 0.17f;
            m_StageButton.SetColor(NewColor);
            m_StageText.SetColor(NewColor);
            m_SpriteDayCharm.SetColor(NewColor);

            NewColor.a = 0.0f;
            m_ToggleBadgeAllCoins.SetColor(NewColor);
            m_ToggleBadgeComplete.SetColor(NewColor);
            m_ToggleBadgeFastestTime.SetColor(NewColor);
            m_ToggleBadgeSkull.SetColor(NewColor);
        }
        else
        {
            m_StageButton.SetColor(NewColor);
            m_StageText.SetColor(NewColor);
            m_SpriteDayCharm.SetColor(NewColor);

            m_ToggleBadgeAllCoins.SetColor(NewColor);
            m_ToggleBadgeComplete.SetColor(NewColor);
            m_ToggleBadgeFastestTime.SetColor(NewColor);
            m_ToggleBadgeSkull.SetColor(NewColor);

        }

        // Only the tile given bFocus true becomes the default gamepad focus.
        m_StageButton.SetPadDefaultFocus(bFocus);
    }

    public void ButtonPressed()
    {
        // The delegate is called with no null check, so Setup must have been given a non-null
        // callback before this fires.
        m_CallbackFunc(m_Area, m_Stage, m_bDisabled);
    }

    public void ButtonInFocus()
    {
        m_FocusCallbackFunc(m_Area, m_Stage, m_bDisabled);
    }

    public void ServerSelectPressed()
    {
        m_CallbackFuncServerSelect(m_Area, m_Stage, m_bDisabled);
    }

    public UIButton GetUIButton()
    {
        return m_StageButton;
    }

    public bool IsDisabled()
    {
        return m_bDisabled;
    }
}
