/*
 * Runs the opponent picker shown before a game. ServerSelectMenuManager opens for an area and
 * stage, waits until ServerManager accepts requests, downloads the fastest-time list and creates
 * one ServerListItem row per entry. Each row holds an ID and a radio-toggle selection, and rows
 * with world ranking 0 cannot be selected. Selections are remembered across visits in the
 * PlayerPrefs array "PrevSelectedFriends". On start, the chosen IDs are written to
 * "SelectedServerIDs" before switching to the game. Opening and closing slide the top and bottom
 * button groups on a shared timer, and closing can run a callback once the panel is dismissed.
 */
using System.Collections.Generic;
using UnityEngine;

public class ServerListItem : MonoBehaviour
{
    public PackedSprite m_sprRelationshipType;

    public UIStateToggleBtn m_radioToggle;

    public SpriteText m_txtWorldRanking;
    public SpriteText m_txtName;
    public SpriteText m_txtTimeDate;

    int m_ID;

    bool m_bSelected;
    bool m_bSelectable;

    // Use this for initialization
    void Start()
    {


    }

    public bool IsSelected()
    {
        return m_bSelected;
    }

    public int GetID()
    {
        return m_ID;
    }

    /// <summary>
    /// Date is passed straight to Helpers.GetDateString; the manager supplies seconds elapsed since
    /// the entry was recorded, not an absolute time.
    /// </summary>
    public void Setup(eRelationshipType Type, int ID, int WorldRanking, float Time, uint Date, string Name, bool bSelected)
    {
        // A world ranking of 0 makes the row inert: it is forced unselected, and its toggle, time
        // and ranking are hidden below.
        if (WorldRanking == 0)
        {
            m_bSelectable = false;
            bSelected = false;
        }
        else
        {
            m_bSelectable = true;
        }

        m_ID = ID;
        // Animation indices 0 to 3 follow the order Me, Friend, Peer, World.
        switch (Type)
        {
            case eRelationshipType.Me:
                m_sprRelationshipType.PlayAnim(0);
                break;
            case eRelationshipType.Friend:
                m_sprRelationshipType.PlayAnim(1);
                break;
            case eRelationshipType.Peer:
                m_sprRelationshipType.PlayAnim(2);
                break;
            case eRelationshipType.World:
                m_sprRelationshipType.PlayAnim(3);
                break;

        }

        m_txtWorldRanking.Text = WorldRanking.ToString();
        m_txtName.Text = Name;

        // The time is shown as minutes'seconds.hundredths, with every part truncated: 83.456 gives
        // 1'23.45, followed by the date text.
        string DateTimeString = string.Format("{0}'{1:00}.{2:00}{3}", (int)(Time / 60), (int)Time % 60, (int)(Time * 100) % 100, Helpers.GetDateString(Date));

        m_txtTimeDate.Text = DateTimeString;

        m_bSelected = bSelected;

        if (!m_bSelectable)
        {
            m_radioToggle.gameObject.SetActive(false);
            m_txtTimeDate.gameObject.SetActive(false);
            m_txtWorldRanking.gameObject.SetActive(false);
        }
        else
        {
            m_radioToggle.gameObject.SetActive(true);
        }

        // Brings the toggle's visual state in line with m_bSelected, including the forced false
        // for unselectable rows.
        m_radioToggle.SetToggleState(m_bSelected ? 1 : 0);
    }

    public void OnRadioTogglePressed()
    {
        // The toggle has already changed when this runs, so its new state is read back: 0 means
        // unselected and any other value means selected.
        if (m_radioToggle.StateNum == 0)
        {
            m_bSelected = false;
        }
        else
        {
            m_bSelected = true;
        }
    }
}
public class ServerSelectMenuManager : MonoBehaviour
{
    public static ServerSelectMenuManager instance;

    public GameObject m_MainPanelObject;

    public UIPanelManager m_PanelManager;

    public UIScrollList m_ScrollListServerPlayers;
    public GameObject m_pfbServerListItem;

    public GameObject m_txtPleaseWait;

    public GameObject m_DefaultButton;

    int m_CurrentArea;
    int m_CurrentStage;

    /// <summary>
    /// Marks a pending download. Update sends the request only once ServerManager reports it is
    /// ready, so a request made while the server is busy is deferred rather than dropped.
    /// </summary>
    bool m_bUpdateBestTimeData;

    bool m_bPanelActive;

    public GameObject m_grpButtonsTop;
    public GameObject m_grpButtonsBottom;

    float m_TransitionTimer;
    bool m_bInTransition;
    /// <summary>
    /// 1 slides the button groups in and -1 slides them out.
    /// </summary>
    int m_TransitionDir;
    public delegate void OnTransitionComplete();
    OnTransitionComplete m_TransitionCallbackFunc;

    void Awake()
    {
        instance = this;
    }

    void OnEnable()
    {
        // The events are static, so OnDisable removes these handlers to stop a disabled panel from
        // receiving results.
        ServerManager.DownloadFastestTimeDataSuccessEvent += OnDownloadFastestTimeDataSuccessEvent;
        ServerManager.DownloadFastestTimeDataFailEvent += OnDownloadFastestTimeDataFailEvent;

        // If the object is re-enabled while the panel is open, the list is fetched again.
        if (m_bPanelActive)
        {
            m_bUpdateBestTimeData = true;
        }
    }

    void OnDisable()
    {
        ServerManager.DownloadFastestTimeDataSuccessEvent -= OnDownloadFastestTimeDataSuccessEvent;
        ServerManager.DownloadFastestTimeDataFailEvent -= OnDownloadFastestTimeDataFailEvent;
    }

    public void Reset()
    {

    }

    public void SetPanelActive(bool bActive, int CurrentArea, int CurrentStage, OnTransitionComplete CallbackFunc = null)
    {
        if (bActive)
        {
            m_CurrentArea = CurrentArea;
            m_CurrentStage = CurrentStage;

            m_MainPanelObject.SetActive(true);
            m_PanelManager.BringIn("ServerSelect");

            // Removes the previous visit's rows before the new download fills the list.
            m_ScrollListServerPlayers.ClearList(true);
            UIManager.instance.SetPadFocus((IUIObject)m_DefaultButton.GetComponent(typeof(IUIObject)));

            m_bInTransition = true;
            m_TransitionTimer = 0.0f;
            m_TransitionDir = 1;
            // A zero step places both button groups at their off-screen starting positions before
            // the first Update.
            UpdateTransitions(0.0f);

            m_bPanelActive = true;
            m_bUpdateBestTimeData = true;

        }
        else
        {
            m_bInTransition = true;
            m_TransitionTimer = 0.0f;
            m_TransitionDir = -1;
            // The panel is dismissed only when the outward slide finishes in UpdateTransitions,
            // which then invokes this callback.
            m_TransitionCallbackFunc = CallbackFunc;

            m_bPanelActive = false;
        }
    }
	
    void OnDownloadFastestTimeDataSuccessEvent(List<FastestTimePackEntry> ReplayList)
    {
        m_txtPleaseWait.gameObject.SetActive(false);

        System.DateTime UnixTimeEpoch = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
        // Seconds since the Unix epoch in UTC, used to turn each entry's stored time into an age.
        uint timestamp = (uint)(System.DateTime.UtcNow - UnixTimeEpoch).TotalSeconds;

        int PlayerScrollListIndex = -1;
        int Counter = 0;
        // IDs the player picked on earlier visits, used to preselect matching rows.
        int[] PrevSelectedFriendsArray = PlayerPrefsX.GetIntArray("PrevSelectedFriends", 0, 0);

        foreach (FastestTimePackEntry Item in ReplayList)
        {
            UIListItemContainer ItemContainer = (UIListItemContainer)m_ScrollListServerPlayers.CreateItem(m_pfbServerListItem);
            // The row is active while Setup configures it, and afterwards it goes back to whatever
            // active state the scroll list gave it.
            bool bWasActive = ItemContainer.transform.gameObject.activeInHierarchy;
            ItemContainer.transform.gameObject.SetActive(true);
            ServerListItem Script = (ServerListItem)ItemContainer.GetComponent(typeof(ServerListItem));
            eRelationshipType Type = eRelationshipType.Me;

            bool bSelected = false;
            foreach (int PrevID in PrevSelectedFriendsArray)
            {
                if (PrevID == Item.m_ID)
                {
                    bSelected = true;
                }
            }

            // 0 maps to world, 1 to friend, 2 to the player, and 3 or any other value to peer. The
            // player's row is always selected and its index is kept for scrolling.
            switch (Item.m_FriendType)
            {
                case 0:
                    Type = eRelationshipType.World;
                    break;
                case 1:
                    Type = eRelationshipType.Friend;
                    break;
                case 2:
                    {
                        Type = eRelationshipType.Me;
                        PlayerScrollListIndex = Counter;
                        bSelected = true;
                    }
                    break;
                case 3:
                default:
                    Type = eRelationshipType.Peer;
                    break;
            }

            // Subtracting a future timestamp wraps the unsigned value to a huge number, so any
            // entry dated after now gets an age of 0. For example, now 1000 with an entry at 1005
            // gives 0 instead of about 4.29 billion.
            uint ElapsedSeconds = timestamp - Item.m_DateTime;
            if (Item.m_DateTime > timestamp)
            {
                ElapsedSeconds = 0;
            }

            Script.Setup(Type, Item.m_ID, Item.m_WorldRanking, Item.m_FastestTime, ElapsedSeconds, Item.m_DisplayName, bSelected);

            ItemContainer.transform.gameObject.SetActive(bWasActive);
            Counter++;
        }

        if (PlayerScrollListIndex != -1)
        {
            // Jumps immediately (duration 0) so the player's own row is in view.
            m_ScrollListServerPlayers.ScrollToItem(PlayerScrollListIndex, 0.0f);
        }
    }

    void OnDownloadFastestTimeDataFailEvent(string Error)
    {

    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        UpdateTransitions(Time.deltaTime);

        // The wait text stays visible from the moment a download is pending until the success
        // handler hides it.
        if (m_bUpdateBestTimeData)
        {
            if (ServerManager.instance.ReadyForRequests())
            {

                m_ScrollListServerPlayers.ClearList(true);
                // Clearing the flag as the request goes out means only one download is sent per
                // activation.
                m_bUpdateBestTimeData = false;
                ServerManager.instance.DownloadFastestTimeData(m_CurrentArea, m_CurrentStage, false, true, true, true);
            }

            m_txtPleaseWait.gameObject.SetActive(true);
        }

    }

    void OnBackButtonPressed()
    {
        // Back presses are ignored during a slide, so a second press cannot restart the transition
        // or replace the callback.
        if (m_bInTransition)
        {
            return;
        }

        SoundFXManager.instance.PlaySound("GuiBackButton", 1.0f);

        SetPanelActive(false, 0, 0, OnBackButtonPressed_TransitionComplete);
    }

    /// <summary>
    /// Runs after the outward slide. Selections are saved first, then a second
    /// SetPanelActive(false) with no callback restarts the slide-out state, and finally the
    /// stage-select panel opens.
    /// </summary>
    void OnBackButtonPressed_TransitionComplete()
    {
        UpdatePrevSelectedFriends();

        SetPanelActive(false, 0, 0);
        StageSelectMenuManager.instance.SetPanelActive(true);
    }

    void OnStartButtonPressed()
    {
        UpdatePrevSelectedFriends();

        StoreSelectedServerIDs();

        PlayerPrefs.SetInt("PrestigeMode", 0);
        ModeSwitcher.instance.SwitchToGame();

    }

    void UpdatePrevSelectedFriends()
    {
        // This visit's choices are merged into the saved list rather than replacing it, so IDs not
        // shown in the current list keep their saved state.
        List<int> PrevSelectedFriendsList = new List<int>(PlayerPrefsX.GetIntArray("PrevSelectedFriends", 0, 0));

        for (int ScrollListIndex = 0; ScrollListIndex < m_ScrollListServerPlayers.Count; ScrollListIndex++)
        {
            UIListItemContainer ItemContainer = (UIListItemContainer)m_ScrollListServerPlayers.GetItem(ScrollListIndex);
            ServerListItem Script = (ServerListItem)ItemContainer.GetComponent(typeof(ServerListItem));

            bool bInPrevSelectedList = false;
            int PrevSelectFriendListIndex = -1;
            // If an ID appears more than once, the last match is recorded and only that copy is
            // removed.
            for (int PrevSelectFriendIndex = 0; PrevSelectFriendIndex < PrevSelectedFriendsList.Count; PrevSelectFriendIndex++)
            {
                if (PrevSelectedFriendsList[PrevSelectFriendIndex] == Script.GetID())
                {
                    PrevSelectFriendListIndex = PrevSelectFriendIndex;
                    bInPrevSelectedList = true;
                }
            }

            // Newly selected IDs are added and deselected saved IDs are removed; rows whose state
            // did not change leave the list as it is.
            if (!bInPrevSelectedList)
            {
                if (Script.IsSelected())
                {
                    PrevSelectedFriendsList.Add(Script.GetID());
                }
            }
            else
            {
                if (!Script.IsSelected())
                {
                    PrevSelectedFriendsList.RemoveAt(PrevSelectFriendListIndex);
                }
            }
        }

        PlayerPrefsX.SetIntArray("PrevSelectedFriends", PrevSelectedFriendsList.ToArray());
    }

    void StoreSelectedServerIDs()
    {
        List<int> SelectedServerIDList = new List<int>();

        for (int ScrollListIndex = 0; ScrollListIndex < m_ScrollListServerPlayers.Count; ScrollListIndex++)
        {
            UIListItemContainer ItemContainer = (UIListItemContainer)m_ScrollListServerPlayers.GetItem(ScrollListIndex);
            ServerListItem Script = (ServerListItem)ItemContainer.GetComponent(typeof(ServerListItem));

            if (Script.IsSelected())
            {
                SelectedServerIDList.Add(Script.GetID());
            }
        }

        // When nothing is selected, the key is deleted rather than stored as an empty array.
        if (SelectedServerIDList.Count > 0)
        {
            PlayerPrefsX.SetIntArray("SelectedServerIDs", SelectedServerIDList.ToArray());
        }
        else
        {
            PlayerPrefs.DeleteKey("SelectedServerIDs");
        }
    }

    void UpdateTransitions(float fDeltaTime)
    {
        if (m_bInTransition)
        {


            if (m_TransitionDir > 0)
            {
                // At 1.7 per second a slide lasts about 0.59 seconds, and the timer is pinned at 1
                // when it ends.
                m_TransitionTimer += fDeltaTime * 1.7f;

                if (m_TransitionTimer > 1.0f)
                {
                    m_bInTransition = false;
                    m_TransitionTimer = 1.0f;
                }

                float fButtonTopTime = Mathf.Clamp(m_TransitionTimer, 0.0f, 1.0f);
                float fButtonTopMoveDist = Helpers.SpringFloat(fButtonTopTime, 0.0f, 265.0f, 1.0f);
                // The top group starts 265 units up and drops by SpringFloat's output; the bottom
                // group starts 80 units down and rises the same way.
                m_grpButtonsTop.transform.localPosition = new Vector3(0.0f, 265.0f - fButtonTopMoveDist, 0.0f);

                float fButtonBottomTime = Mathf.Clamp(m_TransitionTimer * 1.0f, 0.0f, 1.0f);
                float fButtonBottomMoveDist = Helpers.SpringFloat(fButtonBottomTime, 0.0f, 80.0f, 1.0f);
                m_grpButtonsBottom.transform.localPosition = new Vector3(0.0f, -80.0f + fButtonBottomMoveDist, 0.0f);
            }
            else
            {
                m_TransitionTimer += fDeltaTime * 1.7f;

                if (m_TransitionTimer > 1.0f)
                {
                    m_bInTransition = false;
                    m_TransitionTimer = 1.0f;
                    // Dismissal and the callback happen after the transition flag is cleared, so
                    // the callback can start a new transition or open another panel.
                    m_PanelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);

                    if (m_TransitionCallbackFunc != null)
                    {
                        m_TransitionCallbackFunc();
                    }
                }

                float fButtonTopTime = Mathf.Clamp(m_TransitionTimer * 1.0f, 0.0f, 1.0f);
                float fButtonTopMoveDist = Helpers.SpringFloat(fButtonTopTime, 0.0f, 265.0f, 1.0f);
                // The outward slide mirrors the inward one: the top group moves up and the bottom
                // group moves down by SpringFloat's output.
                m_grpButtonsTop.transform.localPosition = new Vector3(0.0f, fButtonTopMoveDist, 0.0f);

                {
                    float fButtonBottomMoveDist = Helpers.SpringFloat(fButtonTopTime, 0.0f, 80.0f, 1.0f);
                    m_grpButtonsBottom.transform.localPosition = new Vector3(0.0f, -fButtonBottomMoveDist, 0.0f);
                }
            }
        }
    }
}
