/*
 * Builds one area-select row and reports the row's area back through a callback when its button is
 * pressed.
 */
using UnityEngine;

public class AreaListItem : MonoBehaviour {

    public SpriteText m_txtName;
    public SpriteText m_txtInfo;

    public delegate void AreaSelected(bool bIsMicroLevelArea, int Area);

    private int m_Area;
    private bool m_bIsMicroLevelArea = false;
    private AreaSelected m_CallbackFunc;

	void Start () {
	}

    /// <summary>
    /// The callback and area are only stored here, so OnSelectButtonPressed must not run before
    /// Setup. Completed is a fraction that is truncated to a whole percent, so 0.999 shows as 99%.
    /// </summary>
    public void Setup(bool bIsMicroLevelArea, int Area, float Completed, AreaSelected CallbackFunc)
    {
        m_bIsMicroLevelArea = bIsMicroLevelArea;
        m_Area = Area;
        m_CallbackFunc = CallbackFunc;
        // Micro-level rows use a fixed label and leave the completion text empty, whatever Area
        // and Completed are.
        if (bIsMicroLevelArea)
        {
            m_txtName.Text = "Micro Levels";
            m_txtInfo.Text = string.Empty;
        }
        else
        {
            m_txtName.Text = string.Format("Area {0}", Area);
            m_txtInfo.Text = string.Format("{0}% Complete", (int)(Completed * 100));
        }
    }

    public void OnSelectButtonPressed()
    {
        m_CallbackFunc(m_bIsMicroLevelArea, m_Area);
    }
}
