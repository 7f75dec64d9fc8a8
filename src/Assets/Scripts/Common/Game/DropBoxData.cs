/// <summary>
/// Pairs a skin id with a DropBoxLevel; MergeData keeps these in dropBoxList.
/// </summary>
public class DropBoxData
{
	public int skinId;
	public DropBoxLevel dropBoxLevel;
}
