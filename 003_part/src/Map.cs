/*
 * Holds the items lying in one area, keyed by guid index, each wrapped in an ItemContainer that
 * carries its position and orientation. Load reads item records first, then attaches stored
 * container records, then gives any item still without a container a new one at the origin, and
 * finally makes every container visible. RegisterItem and PickItem attach and detach containers at
 * runtime. SaveIt writes items and their containers back to the area's two paths.
 */
using System.Collections.Generic;

public class Map {

    public string AreaName { get; private set; }
    /// <summary>
    /// Keyed by Guid.Index, so a second item with the same index replaces the first.
    /// </summary>
    public Dictionary<uint, Item> ContainerDict = new Dictionary<uint, Item>();

    public void RegisterItem(Item item, float x, float y, float z, float orient) {
        // An item already placed elsewhere is refused; the container is created and positioned
        // before it is attached.
        if (item.PlaceContainer != null) throw new CCExeption("Map.PutItem> item.PlaceContainer must be null");
        var cont = new ItemContainer();
        cont.Create(item, this);
        cont.SetTransform(x, y, z, orient);
        item.PlaceContainer = cont;

        // register Item
        ContainerDict[item.Guid.Index] = item;
    }

    public Item PickItem(ObjectGuid guid) {
        if (!ContainerDict.ContainsKey(guid.Index)) return null;
        var item = ContainerDict[guid.Index];
        // The container is destroyed and the reference cleared before removal; an unknown index
        // yields null with nothing changed.
        item.PlaceContainer.Destroy();
        item.PlaceContainer = null;
        ContainerDict.Remove(item.Guid.Index);
        return item;
    }

    public Item GetItem(ObjectGuid guid) {
        if (!ContainerDict.ContainsKey(guid.Index)) return null;
        return ContainerDict[guid.Index];
    }

    public void Load(string areaName) {
        AreaName = areaName;
        // first initial pass
        foreach (var itemData in DBase.LoadArrayDB<ItemData>(AreaName + "/items")) {
            var item = Item.ZCreate(dbc.GetItem(itemData.EntryId).Class);
            item.LoadFromDB(itemData);
            // Slot 0 and an empty Contained mark the item as lying on the map rather than held by
            // a player.
            item.ds.SlotNum = 0;
            item.ds.Contained = ObjectGuid.Empty;
            ContainerDict[itemData.Guid.Index] = item;
        }

        // second pass
        foreach (var containerData in DBase.LoadArrayDB<ItemContainerData>(AreaName + "/item_containers")) {
            // Container records matching no loaded item are skipped, and the null check keeps only
            // the first record per item.
            if (ContainerDict.ContainsKey(containerData.Guid.Index)) {
                var item = ContainerDict[containerData.Guid.Index];
                if (item.PlaceContainer == null) {
                    var cont = new ItemContainer();
                    cont.LoadFromDB(containerData, item, this);
                    item.PlaceContainer = cont;
                }
            }
        }

        // third pass
        foreach(var item in ContainerDict.Values) {
            // After this pass every item has a container, which the fourth pass and SaveIt
            // dereference.
            if (item.PlaceContainer == null) {
                var cont = new ItemContainer();
                cont.Create(item, this);
                cont.SetTransform(0,0,0,0);
                item.PlaceContainer = cont;
            }
        }

        // fourth pass
        foreach (var item in ContainerDict.Values) {
            item.PlaceContainer.WorldVisible(true);
            item.PlaceContainer.ds.Name = "placer for " + item.itemEntry.ID;
        }
    }

    public void SaveIt() {
        var itemDataList = new List<ItemData>();
        var containDataList = new List<ItemContainerData>();

        foreach (var item in ContainerDict.Values) {
            // Skipping both records together keeps the two saved lists the same length and order.
            if (item.isMad) continue;
            itemDataList.Add(item.ds);
            containDataList.Add(item.PlaceContainer.ds);
        }

        DBase.SaveDB(AreaName + "/items", itemDataList);
        DBase.SaveDB(AreaName + "/item_containers", containDataList);
    }
}
