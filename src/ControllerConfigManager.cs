/*
 * Drives the controller-settings panel. It slides two button groups in and out, lists each
 * rebindable action with its keyboard key and pad control read from SaveManager, and runs a
 * step-by-step rebinding mode. Pressing Change starts that mode. From then on, each frame Update
 * waits for one input for the current action, stores it in SaveManager's key or pad array, moves
 * to the next action and rewrites the list text in place. The first input decides whether the rest
 * of the session listens to keyboard or pad. After the last action it asks SaveManager to apply
 * the new config and gives pad focus back to the default button.
 */
using System;
using UnityEngine;

public class ControllerConfigManager : MonoBehaviour {
    /// <summary>
    /// Set in Awake, so other scripts reach the most recently awoken instance through it.
    /// </summary>
    public static ControllerConfigManager instance;

    public GameObject m_MainPanelObject;

    public UIPanelManager m_PanelManager;

    public UIScrollList m_ScrollListActions;

    public GameObject m_pfbActionListItem;

    public GameObject m_pfbActionListItemAndroid;

    public GameObject m_DefaultButton;

    /// <summary>
    /// Runs from 0 to 1 during a slide. UpdateTransitions advances it at 1.7 per second, so a slide
    /// takes about 0.59 seconds.
    /// </summary>
    private float m_TransitionTimer;

    private bool m_bInTransition;

    /// <summary>
    /// 1 while sliding in and -1 while sliding out; UpdateTransitions branches on its sign.
    /// </summary>
    private int m_TransitionDir;

    /// <summary>
    /// Called once when a slide-out finishes; only SetPanelActive(false) sets it.
    /// </summary>
    private ControllerConfigManager.OnTransitionComplete m_TransitionCallbackFunc;

    public GameObject m_grpButtonsTop;

    public GameObject m_grpButtonsBottom;

    /// <summary>
    /// Phase of the sine pulse on the highlighted row; it grows by 8 per second while rebinding.
    /// </summary>
    private float m_TextFlash;

    /// <summary>
    /// True from Change until the last action is bound. While it is set, the Defaults, Change and
    /// Back handlers do nothing.
    /// </summary>
    private bool m_bIsChangingConfig;

    /// <summary>
    /// Position in m_ConfigurableActions, not an enum value. Its list row is this plus one, because
    /// row 0 is the header.
    /// </summary>
    private int m_ConfigChangeIndex;

    /// <summary>
    /// Chosen by the first input of a rebinding session and kept for the rest of it.
    /// </summary>
    private ControllerConfigManager.eConfigType m_CurConfigType;

    /// <summary>
    /// The order here is both the rebinding order and the row order in the list. Entries are cast
    /// to int to index SaveManager's key and pad arrays.
    /// </summary>
    private ControllerConfigButtons[] m_ConfigurableActions = new ControllerConfigButtons[] {
        ControllerConfigButtons.Horizontal,
        ControllerConfigButtons.Vertical,
        ControllerConfigButtons.ActionLeft,
        ControllerConfigButtons.ActionRight,
        ControllerConfigButtons.Pause,
        ControllerConfigButtons.Back
    };

    private enum eConfigType {
        Keyboard,
        Joypad
    }

    public delegate void OnTransitionComplete();

    private void Awake() {
        ControllerConfigManager.instance = this;
    }

    private void OnEnable() {
    }

    private void OnDisable() {
    }

    public void Reset() {
    }

    /// <summary>
    /// Showing builds the list fresh, colours the header row, focuses the default button and starts
    /// the slide-in; CallbackFunc is ignored when showing. Hiding only starts the slide-out and
    /// stores CallbackFunc for UpdateTransitions to call when it ends.
    /// </summary>
    public void SetPanelActive(bool bActive, ControllerConfigManager.OnTransitionComplete CallbackFunc = null) {
        if (bActive) {
            this.m_MainPanelObject.SetActive(true);
            this.m_PanelManager.BringIn("ControllerConfig");
            this.UpdateScrollList(true);
            // Row 0 is the header that UpdateScrollList adds first, so it exists once the list is
            // built.
            UIListItemContainer itemContainer = (UIListItemContainer)this.m_ScrollListActions.GetItem(0);
            ActionListItem actionListItem = itemContainer.GetComponent(typeof(ActionListItem)) as ActionListItem;
            actionListItem.SetColour(1f, 0.7647059f, 0.29411766f);
            UIManager.instance.SetPadFocus(this.m_DefaultButton.GetComponent(typeof(IUIObject)) as IUIObject, -1);
            this.m_bInTransition = true;
            this.m_TransitionTimer = 0f;
            this.m_TransitionDir = 1;
            // A zero step puts both button groups at their start positions at once, before the
            // first Update.
            this.UpdateTransitions(0f);
            // Clearing this means reopening the panel never resumes a half-finished rebinding.
            this.m_bIsChangingConfig = false;
        }
        else {
            this.m_bInTransition = true;
            this.m_TransitionTimer = 0f;
            this.m_TransitionDir = -1;
            this.m_TransitionCallbackFunc = CallbackFunc;
        }
    }

    /// <summary>
    /// With bResetList true every row is recreated. With false the existing rows are reused in
    /// order and only their text changes, so the list must already hold the header plus one row per
    /// configurable action.
    /// </summary>
    private void UpdateScrollList(bool bResetList = true) {
        if (bResetList) {
            this.m_ScrollListActions.ClearList(true);
        }
        // Header row at list index 0: an empty description with the localized column titles.
        this.AddAction(string.Empty, TextManager.GetText("FE_CONTROLLER_CONFIG_KEY"), TextManager.GetText("FE_CONTROLLER_CONFIG_PAD"), 0, bResetList);
        for (int i = 0; i < this.m_ConfigurableActions.Length; i++) {
            int actionIdx = (int)this.m_ConfigurableActions[i];
            string keyText = SaveManager.instance.m_ControllerConfigKey[actionIdx].ToString();
            string padText = SaveManager.instance.m_ControllerConfigPad[actionIdx].ToString();
            // Enum names are split into words for display. If a split pad name reads "D Pad Up",
            // the replace below turns it into "D-Pad Up".
            keyText = Helpers.SplitCamelCase(keyText);
            padText = Helpers.SplitCamelCase(padText);
            padText = padText.Replace("D Pad", "D-Pad");
            padText = padText.Replace("Action", "Button");
            // The text key is built from the action's numeric enum value.
            string desc = TextManager.GetText("FE_CONTROLLER_CONFIG_" + actionIdx);
            this.AddAction(desc, keyText, padText, i + 1, bResetList);
        }
    }

    /// <summary>
    /// HighlightIdx is an action position, and its row is HighlightIdx + 1. The loop starts at 1 to
    /// skip the header, so passing -1 matches no row and paints every action row white. The chosen
    /// row's green value pulses between 0.79 and 0.99.
    /// </summary>
    private void SetScrollListHighlight(int HighlightIdx) {
        for (int i = 1; i < this.m_ScrollListActions.Count; i++) {
            UIListItemContainer itemContainer = null;
            itemContainer = (UIListItemContainer)this.m_ScrollListActions.GetItem(i);
            ActionListItem actionListItem = itemContainer.GetComponent(typeof(ActionListItem)) as ActionListItem;
            if (i == HighlightIdx + 1) {
                actionListItem.SetColour(0f, 0.89f + Mathf.Sin(this.m_TextFlash) * 0.1f, 0f);
            }
            else {
                actionListItem.SetColour(1f, 1f, 1f);
            }
        }
    }

    /// <summary>
    /// Either creates a new row from the prefab or reuses the row at ListIndex, then fills in its
    /// three texts.
    /// </summary>
    private void AddAction(string Desc, string Key, string Pad, int ListIndex, bool bResetList = true) {
        UIListItemContainer itemContainer = null;
        if (bResetList) {
            itemContainer = (UIListItemContainer)this.m_ScrollListActions.CreateItem(this.m_pfbActionListItemAndroid);
        }
        else {
            itemContainer = (UIListItemContainer)this.m_ScrollListActions.GetItem(ListIndex);
        }
        // The row is made active just for the Setup call and then returned to its earlier state,
        // so a row that was inactive stays inactive.
        bool activeInHierarchy = itemContainer.transform.gameObject.activeInHierarchy;
        itemContainer.transform.gameObject.SetActive(true);
        ActionListItem actionListItem = itemContainer.GetComponent(typeof(ActionListItem)) as ActionListItem;
        actionListItem.Setup(Desc, Key, Pad);
        itemContainer.transform.gameObject.SetActive(activeInHierarchy);
    }

    private void Start() {
    }

    /// <summary>
    /// Transitions run every frame. The rest runs only in rebinding mode and accepts at most one
    /// input per frame.
    /// </summary>
    private void Update() {
        this.UpdateTransitions(Time.deltaTime);
        if (this.m_bIsChangingConfig) {
            this.m_TextFlash += Time.deltaTime * 8f;
            // bPollPad is cleared on every frame of the session and set again when it ends, so the
            // UI manager's pad polling stays off while bindings are read.
            UIManager.instance.bPollPad = false;
            KeyCode keyCode = KeyCode.None;
            InControl.InputControlType inputControlType = InControl.InputControlType.Action1;
            int actionIdx = (int)this.m_ConfigurableActions[this.m_ConfigChangeIndex];
            this.SetScrollListHighlight(this.m_ConfigChangeIndex);
            // For the first action either device is accepted. The keyboard is checked first, so if
            // a key and a pad button arrive in the same frame, the key wins and the session
            // becomes keyboard-only.
            if (this.m_ConfigChangeIndex == 0) {
                if (this.GetKeyPressed(ref keyCode)) {
                    // An invalid key is ignored, and the same action waits for another press.
                    if (this.IsKeyValid(keyCode, this.m_ConfigChangeIndex)) {
                        SaveManager.instance.m_ControllerConfigKey[actionIdx] = keyCode;
                        this.m_ConfigChangeIndex++;
                        this.UpdateScrollList(false);
                        this.m_CurConfigType = ControllerConfigManager.eConfigType.Keyboard;
                    }
                }
                else if (this.GetPadPressed(ref inputControlType)) {
                    // No duplicate check is needed here, because at position 0 there are no
                    // earlier bindings to clash with.
                    SaveManager.instance.m_ControllerConfigPad[actionIdx] = inputControlType;
                    this.m_ConfigChangeIndex++;
                    this.UpdateScrollList(false);
                    this.m_CurConfigType = ControllerConfigManager.eConfigType.Joypad;
                }
            }
            else {
                // After the first action only the chosen device is read; input from the other one
                // is ignored.
                switch (this.m_CurConfigType) {
                    case ControllerConfigManager.eConfigType.Keyboard:
                        if (this.GetKeyPressed(ref keyCode) && this.IsKeyValid(keyCode, this.m_ConfigChangeIndex)) {
                            SaveManager.instance.m_ControllerConfigKey[actionIdx] = keyCode;
                            this.m_ConfigChangeIndex++;
                            this.UpdateScrollList(false);
                            this.m_CurConfigType = ControllerConfigManager.eConfigType.Keyboard;
                        }
                        break;
                    case ControllerConfigManager.eConfigType.Joypad:
                        if (this.GetPadPressed(ref inputControlType) && this.IsPadValid(inputControlType, this.m_ConfigChangeIndex)) {
                            SaveManager.instance.m_ControllerConfigPad[actionIdx] = inputControlType;
                            this.m_ConfigChangeIndex++;
                            this.UpdateScrollList(false);
                            this.m_CurConfigType = ControllerConfigManager.eConfigType.Joypad;
                        }
                        break;
                }
            }
            // With six configurable actions, the session ends when the index reaches 6. Ending
            // restores pad polling, resets the index, has SaveManager apply the bindings, clears
            // the highlight and refreshes the row texts.
            if (this.m_ConfigChangeIndex >= this.m_ConfigurableActions.Length) {
                this.m_bIsChangingConfig = false;
                UIManager.instance.bPollPad = true;
                this.m_ConfigChangeIndex = 0;
                SaveManager.instance.UpdateControllerConfig();
                this.SetScrollListHighlight(-1);
                this.UpdateScrollList(false);
                playarea.instance.RemoveDebouncePauseBack();
                UIManager.instance.SetPadFocus(this.m_DefaultButton.GetComponent(typeof(IUIObject)) as IUIObject, -1);
            }
        }
    }

    /// <summary>
    /// Rejects a key already given to an earlier action in this session; only positions below Index
    /// are checked. Return is allowed only for Pause and Escape only for Back, so Return for
    /// ActionRight fails the first clause.
    /// </summary>
    private bool IsKeyValid(KeyCode KeyPressed, int Index) {
        for (int i = 0; i < Index; i++) {
            int actionIdx = (int)this.m_ConfigurableActions[i];
            if (SaveManager.instance.m_ControllerConfigKey[actionIdx] == KeyPressed) {
                return false;
            }
        }
        return (this.m_ConfigurableActions[Index] == ControllerConfigButtons.Pause || KeyPressed != KeyCode.Return) && (this.m_ConfigurableActions[Index] == ControllerConfigButtons.Back || KeyPressed != KeyCode.Escape);
    }

    /// <summary>
    /// Only duplicates among earlier actions are rejected; no pad control is reserved for any
    /// action.
    /// </summary>
    private bool IsPadValid(InControl.InputControlType PadPressed, int Index) {
        for (int i = 0; i < Index; i++) {
            int actionIdx = (int)this.m_ConfigurableActions[i];
            if (SaveManager.instance.m_ControllerConfigPad[actionIdx] == PadPressed) {
                return false;
            }
        }
        return true;
    }

    private bool GetKeyPressed(ref KeyCode KeyPressed) {
        // Any keyboard key, from Backspace to Menu; mouse and joystick buttons come after it.
        return this.GetKeyPressedRange(KeyCode.Backspace, KeyCode.Menu, ref KeyPressed);
    }

    /// <summary>
    /// Scans key codes from Start to End inclusive and reports the lowest-valued key pressed down
    /// this frame.
    /// </summary>
    private bool GetKeyPressedRange(KeyCode Start, KeyCode End, ref KeyCode KeyPressed) {
        for (int i = (int)Start; i <= (int)End; i++) {
            if (Input.GetKeyDown((KeyCode)i)) {
                KeyPressed = (KeyCode)i;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Does the same scan as GetKeyPressedRange, but over control types on one device. It uses
    /// WasPressed, so a held button reports only once.
    /// </summary>
    private bool GetPadPressedRange(InControl.InputDevice CurDevice, InControl.InputControlType Start, InControl.InputControlType End, ref InControl.InputControlType PadPressed) {
        for (int i = (int)Start; i <= (int)End; i++) {
            if (CurDevice.GetControl((InControl.InputControlType)i).WasPressed) {
                PadPressed = (InControl.InputControlType)i;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Stick clicks are tested first, then the range from DPadUp up to control value 26. With no
    /// active device nothing is reported.
    /// </summary>
    private bool GetPadPressed(ref InControl.InputControlType PadPressed) {
        InControl.InputDevice activeDevice = InControl.InputManager.ActiveDevice;
        if (activeDevice != null) {
            if (activeDevice.GetControl(InControl.InputControlType.LeftStickButton).WasPressed) {
                PadPressed = InControl.InputControlType.LeftStickButton;
                return true;
            }
            if (activeDevice.GetControl(InControl.InputControlType.RightStickButton).WasPressed) {
                PadPressed = InControl.InputControlType.RightStickButton;
                return true;
            }
            if (this.GetPadPressedRange(activeDevice, InControl.InputControlType.DPadUp, (InControl.InputControlType)26, ref PadPressed)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Ignored while rebinding. Otherwise it restores the default bindings, applies them and
    /// rewrites the rows in place.
    /// </summary>
    private void OnDefaultsButtonPressed() {
        if (this.m_bIsChangingConfig) {
            return;
        }
        SaveManager.instance.SetControllerConfigDefaults();
        SaveManager.instance.UpdateControllerConfig();
        this.UpdateScrollList(false);
    }

    /// <summary>
    /// Needs at least one InControl device, even though the first binding may come from the
    /// keyboard.
    /// </summary>
    private void OnChangeButtonPressed() {
        if (this.m_bIsChangingConfig) {
            return;
        }
        if (InControl.InputManager.GetNumDevices() <= 0) {
            return;
        }
        this.m_bIsChangingConfig = true;
        this.m_ConfigChangeIndex = 0;
    }

    /// <summary>
    /// Ignored while rebinding or mid-slide, so a second press cannot restart the slide-out. The
    /// options panel opens only after this panel has finished sliding away.
    /// </summary>
    private void OnBackButtonPressed() {
        if (this.m_bIsChangingConfig) {
            return;
        }
        if (this.m_bInTransition) {
            return;
        }
        SoundFXManager.instance.PlaySound("GuiBackButton", 1f, true);
        this.SetPanelActive(false, new ControllerConfigManager.OnTransitionComplete(this.OnBackButtonPressed_TransitionComplete));
    }

    private void OnBackButtonPressed_TransitionComplete() {
        OptionsManager.instance.SetPanelActive(true, null);
    }

    /// <summary>
    /// Both directions advance the same timer at 1.7 per second and stop at 1. When sliding in, the
    /// top group sits on y at 265 minus the spring offset and the bottom group at -80 plus it. When
    /// sliding out, the groups move away from 0 by the spring offset. At the end of the slide-out,
    /// the list is cleared and the panel dismissed before the callback runs.
    /// </summary>
    private void UpdateTransitions(float fDeltaTime) {
        if (this.m_bInTransition) {
            if (this.m_TransitionDir > 0) {
                this.m_TransitionTimer += fDeltaTime * 1.7f;
                // The timer is clamped to 1 and the flag cleared in the same frame, so the final
                // positions are still written below and later frames skip this method.
                if (this.m_TransitionTimer > 1f) {
                    this.m_bInTransition = false;
                    this.m_TransitionTimer = 1f;
                }
                float topT = Mathf.Clamp(this.m_TransitionTimer, 0f, 1f);
                float topOffset = Helpers.SpringFloat(topT, 0f, 265f, 1f);
                this.m_grpButtonsTop.transform.localPosition = new Vector3(0f, 265f - topOffset, 0f);
                float bottomT = Mathf.Clamp(this.m_TransitionTimer * 1f, 0f, 1f);
                float bottomOffset = Helpers.SpringFloat(bottomT, 0f, 80f, 1f);
                this.m_grpButtonsBottom.transform.localPosition = new Vector3(0f, -80f + bottomOffset, 0f);
            }
            else {
                this.m_TransitionTimer += fDeltaTime * 1.7f;
                if (this.m_TransitionTimer > 1f) {
                    this.m_bInTransition = false;
                    this.m_TransitionTimer = 1f;
                    this.m_ScrollListActions.ClearList(true);
                    this.m_PanelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
                    if (this.m_TransitionCallbackFunc != null) {
                        this.m_TransitionCallbackFunc();
                    }
                }
                float t = Mathf.Clamp(this.m_TransitionTimer * 1f, 0f, 1f);
                float topOffset = Helpers.SpringFloat(t, 0f, 265f, 1f);
                this.m_grpButtonsTop.transform.localPosition = new Vector3(0f, topOffset, 0f);
                float bottomOffset = Helpers.SpringFloat(t, 0f, 80f, 1f);
                this.m_grpButtonsBottom.transform.localPosition = new Vector3(0f, -bottomOffset, 0f);
            }
        }
    }
}
