/// <summary>
/// Lists NORMAL, MERGE, BOX and DAILY_BONUS, numbered from 0 so NORMAL is the default value.
/// </summary>
public enum WheelType
{
    NORMAL,
    MERGE,
    BOX,
    DAILY_BONUS,
}
