/// <summary>
/// Fixed sizes of the game: five areas of six stages, five badges per stage.
/// </summary>
public class PersistentGameData
{
	public const int NUM_AREAS = 5;
	public const int NUM_STAGES_PER_AREA = 6;
	public const int NUM_PER_LEVEL_BADGES = 5;
}
