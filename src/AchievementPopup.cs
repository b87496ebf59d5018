/*
 * Shows queued achievement notices one at a time in a panel that slides in, holds, then slides out
 * over three seconds. AddAchievement appends to a list. When Update is idle it takes the front
 * entry and fills either the name-and-trophy view or the plain-text view, and it removes that
 * entry once its three seconds end. Nothing appears during the first four seconds after Awake.
 */
using UnityEngine;
using System.Collections.Generic;

public class AchievementPopup : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last popup to wake is the one other code reaches.
    /// </summary>
    public static AchievementPopup instance;

    List<AchievementEntry> m_Achievements = new List<AchievementEntry>();

    public GameObject m_PopupCamera;
    public GameObject m_PopupPanel;
    public SpriteText m_txtAchievementName;
    public SpriteText m_txtGenericText;
    public PackedSprite m_sprTrophy;
    private bool m_bActive;
    private float m_ActiveTimer;
    private float m_InitialDelayTimer;

    /// <summary>
    /// Delta of the last unpaused frame, kept so the popup can keep moving while timeScale is zero.
    /// </summary>
    private float m_LastDeltaTime;

    void Awake()
    {
        instance = this;
        m_bActive = false;
        m_ActiveTimer = 0f;
        m_InitialDelayTimer = 4f;

        m_Achievements.Clear();
    }
	// Use this for initialization
	void Start () 
    {
        m_PopupCamera.SetActive(false);
        m_PopupPanel.SetActive(false);
	}
    /// <summary>
    /// Entries are shown in call order; a negative TrophyIdx selects the plain-text layout instead
    /// of the trophy layout.
    /// </summary>
    public void AddAchievement(string Name, int TrophyIdx)
    {
        AchievementEntry NewEntry = new AchievementEntry();
        NewEntry.m_TrophyIdx = TrophyIdx;
        NewEntry.m_DisplayName = Name;
        m_Achievements.Add(NewEntry);
    }
	void Update () 
    {
        m_InitialDelayTimer -= Time.deltaTime;
        if (m_InitialDelayTimer > 0)
            return;

        if (m_bActive)
        {
            // While paused, Time.deltaTime is scaled to zero, so the stored delta keeps the timer
            // advancing.
            if (Time.timeScale > 0f)
            {
                m_LastDeltaTime = Time.deltaTime;
                m_ActiveTimer += Time.deltaTime;
            }
            else
                m_ActiveTimer += m_LastDeltaTime;

            // T ramps from 0 to 1 over the first half second, stays at 1 until 2.5 s, then falls
            // back to 0 at 3 s; at 2.75 s, T = (3 - 2.75) * 2 = 0.5.
            float T = 1f;
            if (m_ActiveTimer < 0.5f)
                T = (m_ActiveTimer * 2f);
            else if (m_ActiveTimer > 2.5f)
                T = (3f - m_ActiveTimer) * 2f;

            T = Mathf.Clamp(T, 0f, 1f);
            T = EaseT(T, 0.2f, 1f);

            // The eased T moves the panel from y 200, where it is hidden, to y 120, where it is
            // fully shown.
            m_PopupPanel.transform.localPosition = new Vector3(0f, 200f - (T * 80f), -165f);

            if (m_ActiveTimer > 3f)
            {
                m_bActive = false;
                m_ActiveTimer = 0f;
                if (m_Achievements.Count > 0)
                    m_Achievements.RemoveAt(0);

                m_PopupCamera.SetActive(false);
                m_PopupPanel.SetActive(false);

            }
        }
        else
        {
            if (m_Achievements.Count > 0)
            {
                // A new popup only starts while the game is not paused.
                if (Time.timeScale > 0f)
                {
                    m_bActive = true;
                    m_ActiveTimer = 0f;
                    m_PopupCamera.SetActive(true);
                    m_PopupPanel.SetActive(true);

                    int TrophyIdx = m_Achievements[0].m_TrophyIdx;
                    if (TrophyIdx >= 0)
                    {
                        m_txtGenericText.gameObject.SetActive(false);
                        m_txtAchievementName.gameObject.SetActive(true);
                        m_txtAchievementName.Text = m_Achievements[0].m_DisplayName;
                        m_sprTrophy.gameObject.SetActive(true);
                        m_sprTrophy.PlayAnim(TrophyIdx);
                    }
                    else
                    {
                        m_sprTrophy.gameObject.SetActive(false);
                        m_txtAchievementName.gameObject.SetActive(false);
                        m_txtGenericText.gameObject.SetActive(true);
                        m_txtGenericText.Text = m_Achievements[0].m_DisplayName;
                    }
                }
            }
        }
	}
    /// <summary>
    /// Quadratic ease in and out on a 0..1 input, slow at both ends: 0.25 gives 0.125, 0.5 gives
    /// 0.5 and 0.75 gives 0.875.
    /// </summary>
    private float EaseT(float PosT, float EaseDuration, float TotalDuration)
    {
        float Value = 0f;

        float Time = PosT;
        Time *= 2f;
        if (Time < 1)
            Value = 0.5f * Time * Time;
        else
        {
            Time -= 1;
            Value = -0.5f * ((Time) * (Time - 2) - 1);
        }

        return Value;

    }
}
