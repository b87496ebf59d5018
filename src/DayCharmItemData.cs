/// <summary>
/// Holds a day, area and stage number and converts it to and from a JSON object with the keys Day,
/// Area and Stage.
/// </summary>
public class DayCharmItemData {
    public DayCharmItemData() {
        this.m_Day = 0;
        this.m_Area = 0;
        this.m_Stage = 0;
    }

    public static implicit operator JSON(DayCharmItemData Value) {
        JSON json = new JSON();
        json["Day"] = Value.m_Day;
        json["Area"] = Value.m_Area;
        json["Stage"] = Value.m_Stage;
        return json;
    }

    /// <summary>
    /// A missing key keeps the constructor's 0, so partial or empty JSON still yields an object.
    /// </summary>
    public static explicit operator DayCharmItemData(JSON Value) {
        DayCharmItemData dayCharmItemData = new DayCharmItemData();
        if (Value["Day"] != null) {
            dayCharmItemData.m_Day = Value.ToInt("Day");
        }
        if (Value["Area"] != null) {
            dayCharmItemData.m_Area = Value.ToInt("Area");
        }
        if (Value["Stage"] != null) {
            dayCharmItemData.m_Stage = Value.ToInt("Stage");
        }
        return dayCharmItemData;
    }

    public int m_Day;

    public int m_Area;

    public int m_Stage;
}
