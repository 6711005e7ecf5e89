/// <summary>
/// The placer of an item lying on a map: its guid carries the item's index, its data the place.
/// </summary>
public class ItemContainer : Entity {
    public ItemContainerData ds = new ItemContainerData();
    public override EntityData dto => ds;

    public bool IsWorldVisible { get; private set; }

    public void Create(Item item, Map map) {
        ds.Guid = new ObjectGuid(eType.ITEM_CONTAINER, item.Guid.Index);
        ds.EntryId = item.ds.EntryId;
    }

    public void LoadFromDB(ItemContainerData data, Item item, Map map) {
        ds = data;
    }

    public void SetTransform(float x, float y, float z, float orient) {
        ds.PositionX = x;
        ds.PositionY = y;
        ds.PositionZ = z;
        ds.Orient = orient;
    }

    public void WorldVisible(bool isVisible) {
        IsWorldVisible = isVisible;
    }

    public void Destroy() {
        WorldVisible(false);
    }
}
