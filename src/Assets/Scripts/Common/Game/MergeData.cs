/*
 * Serializable merge-game state covering skins, slots, buffs and queued drop boxes. The field
 * initializers leave openSlotCount at 0 and create no slots. CreateDefault is what builds the
 * starting layout of sixteen slots keyed 1 to 16.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class MergeData
{
	public int unlockedMaxSkinId = 1;
	public Dictionary<int, SkinData> skinData = new Dictionary<int, SkinData>();
	public int incomeBufferMulti = 1;
	public int incomeBufferEndTime = 0;
	public int autoMergeBufferEndTime = 0;
	public int dropBufferMulti = 1;
	public int dropBufferEndTime = 0;
	public Dictionary<int, SlotData> slotData = new Dictionary<int, SlotData>();
	public int openSlotCount = 0;
	public Dictionary<BufType, BufData> bufData = new Dictionary<BufType, BufData>();
	public int purchasedSlotCount = 0;
	public List<DropBoxData> dropBoxList = new List<DropBoxData>();
	public static MergeData CreateDefault()
	{
		MergeData data = new MergeData();
		data.unlockedMaxSkinId = 1;
		data.incomeBufferMulti = 1;
		data.incomeBufferEndTime = 0;
		data.autoMergeBufferEndTime = 0;
		data.dropBufferMulti = 1;
		data.dropBufferEndTime = 0;
		data.skinData = new Dictionary<int, SkinData>();
		data.slotData = new Dictionary<int, SlotData>();
		data.openSlotCount = 4;
		// Open slots start empty with skinId -1; only slot 1 then gets skin 1.
		for (int i = 1; i <= data.openSlotCount; ++i)
		{
			SlotData slotData = new SlotData();
			slotData.state = "open";
			slotData.skinId = -1;
			data.slotData[i] = slotData;
		}
		// Relies on the first loop having created key 1; with openSlotCount 0 this lookup throws
		// KeyNotFoundException.
		data.slotData[1].skinId = 1;

		// Fills the remaining keys so that slots 5 to 16 exist as closed, empty entries.
		for (int i = data.openSlotCount + 1; i <= 16; ++i)
		{
			SlotData slotData = new SlotData();
			slotData.state = "closed";
			slotData.skinId = -1;
			data.slotData[i] = slotData;
		}

		data.bufData = new Dictionary<BufType, BufData>();
		data.purchasedSlotCount = 0;
		data.dropBoxList = new List<DropBoxData>();
		return data;
	}
}
