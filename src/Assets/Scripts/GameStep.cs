/// <summary>
/// Lists the phases PreStart, TapToStart, Start, Revive and End, numbered from 0 so PreStart is the
/// default value.
/// </summary>
public enum GameStep
{
    PreStart,
    TapToStart,
    Start,
    Revive,
    End,
}
