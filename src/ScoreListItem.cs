/*
 * Fills one leaderboard row with the rank, the name, the time truncated to one decimal, and the
 * difference from CurrentTime; the player's own row is white and shows no difference.
 */
using UnityEngine;

public class ScoreListItem : MonoBehaviour
{
    public SpriteText m_txtRanking;
    public SpriteText m_txtName;
    public SpriteText m_txtTime;
    public SpriteText m_txtDelta;

    // Use this for initialization
    void Start()
    {

    }

    public void Setup(LeaderboardItem CurItem, float CurrentTime)
    {
        m_txtRanking.Text = CurItem.m_Rank.ToString();

        m_txtName.Text = CurItem.m_Name;
        if (CurItem.m_bIsPlayer)
        {
            m_txtName.SetColor(Color.white);
        }
        else
        {
            // Other names get a hue from their checksum modulo 360, so the same name always gets
            // the same colour.
            float ChecksumValue = Helpers.GetStringChecksum(CurItem.m_Name);
            m_txtName.SetColor(Helpers.HSV2RGB(ChecksumValue % 360, 0.5f, 0.95f));
        }

        m_txtTime.Text = ((int)CurItem.m_Time) + "." + ((int)(CurItem.m_Time * 10) % 10);
        // A positive value means this entry's time is above CurrentTime; for example, 12.37
        // against 10.0 shows "+2.3". A zero difference falls through to the else branch and shows
        // "-0.0".
        float Delta = (CurItem.m_Time - CurrentTime);
        if (CurItem.m_bIsPlayer)
        {
            m_txtDelta.Text = string.Empty;
        }
        else if (Delta > 0)
        {
            m_txtDelta.Text = "+" + ((int)(Delta)) + "." + ((int)(Delta * 10) % 10);
            m_txtDelta.SetColor(new Color(0.4078431f, 0.9568627f, 0.4705882f, 1.0f));
        }
        else
        {
            Delta = -Delta;
            m_txtDelta.Text = "-" + ((int)(Delta)) + "." + ((int)(Delta * 10) % 10);
            m_txtDelta.SetColor(new Color(1.0f, 0.3921569f, 0.0f, 1.0f));
        }
    }
}
