// 事件附带的数据（CoinsUpdate、DiamondsUpdate、SlotEventData、BufEventData、FlyerDangerInfo）
public interface ITTEventData
{
}
