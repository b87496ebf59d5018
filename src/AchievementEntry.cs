/// <summary>
/// Pairs an integer trophy index with a name for display.
/// </summary>
public class AchievementEntry {
    public int m_TrophyIdx;
    public string m_DisplayName;
}
