public class Unit : UnitySingleton<Unit>
{
    public string[] UNIT_NAME = new string[] { "", "K", "M", "B", "T" };

    public Unit() {
    }
}
