/// <summary>
/// Carries the data of one dispatch; the dispatcher builds one instance per DispatchEvent and hands
/// it to every listener, so a listener that replaces data changes what later listeners see.
/// </summary>
public class TTEvent
{
    public ITTEventData data;

    public TTEvent(ITTEventData data)
    {
        this.data = data;
    }
}
