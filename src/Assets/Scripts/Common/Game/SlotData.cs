/// <summary>
/// One slot's state; skinId and dropSkinId default to -1, which CreateDefault uses for empty slots.
/// </summary>
public class SlotData
{
	public int __id;
	public int skinId = -1;
	public string state = "";
	public int dropSkinId = -1;
	public float dropTime;
	public float dropEndTime;
	public DropBoxLevel dropBoxLevel;
}
