/// <summary>
/// An item held by a player or lying on a map; its rules come from its config proto.
/// </summary>
public class Item : Entity {
    public ItemData ds = new ItemData();
    public ItemProto itemEntry;
    public override EntityData dto => ds;

    public ItemContainer PlaceContainer;
    // A mad item is left out of the map's save.
    public bool isMad;
    public bool IsWorldVisible { get; private set; }

    public eItemClass itemClass => itemEntry.Class;
    public eItemSubclass itemSubclass => itemEntry.SubClass;
    public bool UseConsume => itemEntry.UseConsume;

    public static Item ZCreate(eItemClass itemClass) {
        return itemClass == eItemClass.CONTAINER ? new Bag() : new Item();
    }

    public void Create(uint index, ItemProto proto) {
        itemEntry = proto;
        ds.Guid = new ObjectGuid(eType.ITEM, index);
        ds.EntryId = proto.IDX;
        ds.ChargeMax = proto.ChargeMax;
        ds.DurabilityMax = proto.DurabilityMax;
        ds.StackAmount = 1;
    }

    public void LoadFromDB(ItemData data) {
        ds = data;
        itemEntry = dbc.GetItem(data.EntryId);
    }

    public void WorldVisible(bool isVisible) {
        IsWorldVisible = isVisible;
    }

    /// <summary>
    /// Moves into this stack as much of another stack of the same entry as StackMax leaves room for.
    /// </summary>
    public void TryMergeStackableItem(Item item) {
        if (item == this || item.itemEntry.IDX != itemEntry.IDX) return;
        var amount = System.Math.Min(itemEntry.StackMax - ds.StackAmount, item.ds.StackAmount);
        if (amount <= 0) return;
        ds.StackAmount += amount;
        item.ds.StackAmount -= amount;
    }
}
