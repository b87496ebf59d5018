/*
 * Fills and animates the prestige-mode start panel. SetPanelInfo reads the best run and the last
 * saved progress from SaveManager and turns them into two text lines, a completed-stages bar, a
 * locked-stages bar and a star fill. Update slides the render panel in and fades its background,
 * both driven by one shared transition timer. SetPanelActive(true) rewinds that timer and runs
 * Update once, so the first frame already shows the start of the animation. The back and start
 * handlers only record which button was hit; an outside caller polls WasButtonPressed and
 * GetButtonPressed, and Reset clears that state.
 */
using UnityEngine;

public class PrestigeStartMenuManager : MonoBehaviour
{
    public static PrestigeStartMenuManager instance;

    public GameObject m_MainPanelObject;

    public GameObject m_RenderPanel;
    public UIButton m_RenderBG;

    public UIPanelManager m_PanelManager;
    public GameObject m_DefaultButton;

    public SpriteText m_txtBestRun;
    public SpriteText m_txtLastRun;
    public SpriteText m_txtInfo;

    public SimpleSprite m_sprStarsFill;
    public SimpleSprite m_sprStarsGrey;

    public SimpleSprite m_sprStagesComplete;
    public SimpleSprite m_sprStagesAvailable;
    public SimpleSprite m_sprStagesLocked;

    private float m_TransitionTimer;

    private bool m_bButtonPressed;
    /// <summary>
    /// 0 means back and 1 means start; the value only matters while m_bButtonPressed is true.
    /// </summary>
    private int m_ButtonIndex;

    void Awake()
    {
        instance = this;

        m_TransitionTimer = 0.0f;
    }

    public void Reset()
    {
        m_bButtonPressed = false;
        m_ButtonIndex = 0;

        m_TransitionTimer = 0.0f;
    }

    public int GetButtonPressed()
    {
        return m_ButtonIndex;
    }

    public bool WasButtonPressed()
    {
        return m_bButtonPressed;
    }

    public void OnBackButtonPressed()
    {
        SoundFXManager.instance.PlaySound("GuiButton", 1.0f);
        m_bButtonPressed = true;
        m_ButtonIndex = 0;
    }

    public void OnStartButtonPressed()
    {
        SoundFXManager.instance.PlaySound("GuiButton", 1.0f);
        m_bButtonPressed = true;
        m_ButtonIndex = 1;
    }

    public void SetPanelInfo(int Area, int Stage, bool bCurrentStageCompleted)
    {
        int BestArea = SaveManager.instance.GetPrestigeModeBestArea();
        int BestStage = SaveManager.instance.GetPrestigeModeBestStage();

        int LastSavedArea = -1;
        int LastSavedStage = -1;
        SaveManager.instance.GetAreaAndStageOfLastCompletedStage(ref LastSavedArea, ref LastSavedStage);

        if (BestArea >= 0)
        {
            string sString = TextManager.GetText("FE_PRESTIGE_BESTRUN");
            // The first colon splits the label into a prefix that keeps the colon and the rest of
            // the text; a missing colon (-1) or one at index 0 leaves the label uncoloured.
            int SplitPos = sString.IndexOf(':');
            if (SplitPos > 0)
            {
                SplitPos++;
                // Adding a Color to a string inserts the colour's text form, so each part of the
                // label is preceded by its own colour marker.
                string sSplitString = Color.red + sString.Substring(0, SplitPos) + Color.white + sString.Substring(SplitPos, sString.Length - SplitPos);
                sString = sSplitString;
            }
            sString = sString.Replace("(Level)", (BestArea + 1).ToString());
            sString = sString.Replace("(Stage)", (BestStage + 1).ToString());
            m_txtBestRun.Text = sString;
        }
        else
        {
            m_txtBestRun.Text = string.Empty;
        }

        int LastCompletedArea = Area;
        int LastCompletedStage = Stage;
        // An unfinished current stage means the last completed stage is the one before it,
        // wrapping to stage index 5 of the previous area. For example, Area 2, Stage 0 becomes
        // Area 1, Stage 5, which is displayed as 2 and 6; from Area 0 this gives -1 and the text
        // is blanked.
        if (!bCurrentStageCompleted)
        {
            LastCompletedStage--;
            if (LastCompletedStage < 0)
            {
                LastCompletedStage = 5;
                LastCompletedArea--;
            }
        }

        if (LastCompletedArea >= 0)
        {
            string sString = TextManager.GetText("FE_PRESTIGE_LASTRUN");
            int SplitPos = sString.IndexOf(':');
            if (SplitPos > 0)
            {
                SplitPos++;
                string sSplitString = new Color(1.0f, 0.854902f, 0.2901961f, 1.0f) + sString.Substring(0, SplitPos) + Color.white + sString.Substring(SplitPos, sString.Length - SplitPos);
                sString = sSplitString;
            }
            sString = sString.Replace("(Level)", (LastCompletedArea + 1).ToString());
            sString = sString.Replace("(Stage)", (LastCompletedStage + 1).ToString());
            m_txtLastRun.Text = sString;
        }
        else
        {
            m_txtLastRun.Text = string.Empty;
        }

        float StagesFillRatio = 0.0f;

        if (BestArea == -1)
        {
            StagesFillRatio = 0.0f;
        }
        else
        {
            // The best area and stage become a one-based count of cleared stages out of 30. For
            // example, BestArea 0 with BestStage 2 gives 3 stages, which is 0.1 of the bar.
            int Stagenum = BestArea * PersistentGameData.NUM_STAGES_PER_AREA + BestStage;
            Stagenum++;
            StagesFillRatio = Stagenum / 30.0f;
        }

        // The width and the texture region scale by the same ratio, so the bar is cropped rather
        // than stretched: a ratio of 0.5 gives 175 units of width drawn from 320 pixels.
        m_sprStagesComplete.Setup(350.0f * StagesFillRatio, 17, new Vector2(0.0f, 32.0f), new Vector2(640.0f * StagesFillRatio, 32.0f));

        float StagesLockedRatio = 0.0f;

        if (LastSavedArea == -1)
        {
            StagesLockedRatio = 1.0f;
        }
        else
        {
            int Stagenum = LastSavedArea * PersistentGameData.NUM_STAGES_PER_AREA + LastSavedStage;
            Stagenum++;
            // The locked count is 30 minus the one-based last saved stage. For example, area 0,
            // stage 5 gives 6 saved and 24 locked, so the ratio is 0.8.
            Stagenum = (30 - Stagenum);
            StagesLockedRatio = Stagenum / 30.0f;
        }

        // The locked bar takes the right-hand slice of the texture, and its x position runs from
        // -175 at ratio 1 to +175 at ratio 0, which keeps it at the right end of the bar.
        m_sprStagesLocked.Setup(350.0f * StagesLockedRatio, 17, new Vector2(640.0f - 640.0f * StagesLockedRatio, 32.0f), new Vector2(640.0f * StagesLockedRatio, 32.0f));
        m_sprStagesLocked.transform.localPosition = new Vector3(-175.0f + (350.0f * (1.0f - StagesLockedRatio)), 22.0f, -4.0f);

        // Each fully cleared area is worth one star out of 5, and the count drops by one unless
        // BestStage has reached index 5. BestArea 2 with BestStage 3 gives 2 stars, a fill of 0.4;
        // with BestStage 5 it gives 3 stars, a fill of 0.6.
        int StarNum = BestArea + 1;
        float StarFillRatio = 0.0f;

        if (BestArea == -1)
        {
            StarFillRatio = 0.0f;
        }
        else
        {
            if (BestStage < 5)
            {
                StarNum--;
            }

            StarFillRatio = StarNum / 5.0f;
        }

        m_sprStarsFill.Setup(350.0f * StarFillRatio, 75, new Vector2(0.0f, 128.0f), new Vector2(640.0f * StarFillRatio, 128.0f));
    }

    public void SetPanelActive(bool bActive)
    {
        if (bActive)
        {
            m_bButtonPressed = false;
            m_MainPanelObject.SetActive(true);

            // Starting below zero holds the clamped background alpha at 0 for about 0.12 seconds
            // (0.2 / 1.7) before the fade begins.
            m_TransitionTimer = -0.2f;
            // Calling Update here applies the starting position and alpha before the panel is
            // first drawn, and it also adds one frame's delta to the timer.
            Update();
            UIManager.instance.SetPadFocus((IUIObject)m_DefaultButton.GetComponent(typeof(IUIObject)));
        }
        else
        {
            m_MainPanelObject.SetActive(false);
        }
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        m_TransitionTimer += Time.deltaTime * 1.7f;
        float fMenuTxtTimer = Mathf.Clamp(m_TransitionTimer, 0.0f, 1.0f);

        float fMoveDist = Helpers.SpringFloat(m_TransitionTimer, 0.0f, 600.0f, 1.0f);
        m_RenderPanel.transform.localPosition = new Vector3(600.0f - fMoveDist, 0.0f, 0.0f);

        float fBGTime = Mathf.Clamp(m_TransitionTimer, 0.0f, 1.0f);
        // The alpha follows the timer clamped to 0..1 and tops out at 0.45.
        m_RenderBG.SetColor(new Color(1.0f, 1.0f, 1.0f, fBGTime * 0.45f));
    }
}
