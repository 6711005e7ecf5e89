/*
 * Player holds its items in a slot-indexed dictionary mirrored by guid slots in PlayerData, with
 * MainHand being the item in ds.ActiveSlot. LoadFromDB reads the player record and items, counts
 * items in the bag range into the Bag's charge, and creates a default sack in slot 1 and a gold
 * wallet when absent. AppendItem and RemoveItem keep _itemList, the ds slot guids and the bag
 * charge in step, and the swap and belt methods build on them while toggling world visibility. The
 * main hand's ConsumeAmount is the summed stack of items of its charge subclass, refreshed after
 * each change.
 */
using System.Collections.Generic;

public class Player : Unit {
    public Session session;
    public PlayerData ds = new PlayerData(); // server player data = other gameobjs
    public override EntityData dto => ds;
    /// <summary>
    /// Read from ds, so it is meaningful only after ds has been replaced by the loaded record.
    /// </summary>
    private int PlayerId => ds.PlayerId;

    // item stuff
    public Bag Bag;
    public Item MainHand;

    /// <summary>
    /// Keys are the same slot indices used with ds.SetItemByIndex.
    /// </summary>
    private Dictionary<int, Item> _itemList = new Dictionary<int, Item>();
    /// <summary>
    /// Grows with every probe, so successive swaps start their search at the next bag slot.
    /// </summary>
    private int _swapBagIndex = 0;

    public override void SaveToDB()
    {
        DBase.SaveDB(ds); // data game object
        var itemList = new List<ItemData>();
        foreach (var item in _itemList.Values) itemList.Add(item.ds);
        DBase.SaveDB(string.Format("{0}/items", PlayerId), itemList);
    }

    public void LoadFromDB(int playerId) {
        ds = DBase.LoadDB<PlayerData>(string.Format("{0}/player", playerId));

        // items
        var cumBagSlot = 0;
        foreach (var itemData in DBase.LoadArrayDB<ItemData>(string.Format("{0}/items", PlayerId))) {
            var item = Item.ZCreate(dbc.GetItem(itemData.EntryId).Class);
            item.LoadFromDB(itemData);
            _itemList[item.ds.SlotNum] = item;
            item.ds.Contained = Guid;

            // A slot already set in ds while loading means two records claim it, which aborts the
            // load.
            if (ds.GetItemByIndex(item.ds.SlotNum)) throw new CCExeption(string.Format("Slot is not eq. itemSlot:{0}, player:{1}, item:{2}",
                            item.ds.SlotNum, Guid, item.Guid));
            ds.SetItemByIndex(item.ds.SlotNum, item.Guid);
            if (ds.IndexInBagRange(item.ds.SlotNum)) cumBagSlot++;


            // If several container-class items load, the last one becomes Bag.
            if (item.itemClass == eItemClass.CONTAINER) Bag = item as Bag;
        }
        // The default sack goes into slot 1 and is not counted in cumBagSlot.
        if (Bag == null) {
            Bag = new Bag();
            Bag.Create(GuidGen.Next, dbc.GetItem("Sack_6S")); // create default first bag
            Bag.ds.Contained = Guid;
            Bag.ds.SlotNum = 1;
            ds.SetItemByIndex(1, Bag.Guid);
            _itemList[1] = Bag;
        }
        if (ds.Wallet == null) {
            ds.Wallet = new List<WalletSaveData>();
            ds.Wallet.Add(new WalletSaveData("gold", 100));
        }
        Bag.ds.ChargeAmount = cumBagSlot;
        ds.MaxBagSlot = Bag.ds.ChargeMax;

        // main hand
        ds.MainHand = ds.GetItemByIndex(ds.ActiveSlot);
        if (_itemList.ContainsKey(ds.ActiveSlot)) {
            MainHand = _itemList[ds.ActiveSlot];
            MainHand.WorldVisible(true);
        }
        UpdateConsumeInfo();
    }

    /// <summary>
    /// NONE is a wildcard for either filter; for example subclassFilter alone returns items of that
    /// subclass from any class.
    /// </summary>
    public List<Item> GetItemList(eItemClass classFilter = eItemClass.NONE,
                                  eItemSubclass subclassFilter = eItemSubclass.NONE) {
        var list = new List<Item>();
        foreach (var item in _itemList.Values) {
            if (classFilter == eItemClass.NONE || classFilter == item.itemClass) {
                if (subclassFilter == eItemSubclass.NONE || subclassFilter == item.itemSubclass) {
                    list.Add(item);
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Returns the first match in dictionary enumeration order, which need not be slot order.
    /// </summary>
    public Item GetItemFirst(eItemClass classFilter =eItemClass.NONE, 
                             eItemSubclass subclassFilter= eItemSubclass.NONE) {
        foreach (var item in _itemList.Values) { 
            if (classFilter == eItemClass.NONE || classFilter == item.itemClass) {
                if (subclassFilter == eItemSubclass.NONE || subclassFilter == item.itemSubclass) {
                    return item;
                }
            }
        }
        return null;
    }

    #region Char Item methods('bag' methods must be moved to the class Bag)

    // swap from hand to bags. Precondition- have item in hand 
    public void BAG_SwapFromHand() {
        // Hand and bag both filled: swap with the next occupied bag slot; only the hand filled:
        // move it to a free bag slot; only the bag filled: bring the bag's top item into the
        // active slot.
        if (MainHand != null && !ds.IsBagEmpty) {
            var handItem = MainHand;
            Item bagItem = null;
            var newSlot = 0;
            for (var i = 0; i < ds.MaxBagSlot && bagItem == null; i++) {
                // % binds before +, so with a start index of 10, MaxBagSlot 6 and _swapBagIndex 7
                // the probe is 10 + 1 = 11.
                newSlot = ds.Slot2Index(ePlayerField.SLOT_BAG_START) + _swapBagIndex % ds.MaxBagSlot;
                _swapBagIndex++;
                if (_itemList.ContainsKey(newSlot)) {
                    bagItem = _itemList[newSlot];
                    break;
                }
            }

            // place ObjectGuid
            ds.SetItemByIndex(newSlot, handItem.Guid);
            ds.SetItemByIndex(ds.ActiveSlot, bagItem.Guid);

            // place Item
            _itemList[ds.ActiveSlot] = bagItem;
            _itemList[newSlot] = handItem;

            // change slot num
            bagItem.ds.SlotNum = ds.ActiveSlot;
            handItem.ds.SlotNum = newSlot;

            // update hand item
            MainHand.WorldVisible(false);
            MainHand = bagItem;
            MainHand.WorldVisible(true);

            ds.MainHand = MainHand.Guid;
            _UpdateMainHandItem();
            return;
        }
        if (MainHand != null && ds.IsBagEmpty) {
            var item = MainHand;
            // RemoveItem clears MainHand because the item sits in the active slot; AppendItem then
            // counts it into the bag charge.
            RemoveItem(item);
            item.WorldVisible(false);
            var index = ds.FreeBagSlotIndex();
            AppendItem(index, item);
            return;
        }
        if (MainHand == null && !ds.IsBagEmpty) { 
            var index = ds.ItemIndexOnBagTop;
            var item = _itemList[index];
            RemoveItem(item);
            // Appending to the active slot runs ChangeBeltActiveSlot, which makes the item
            // MainHand and visible.
            AppendItem(ds.ActiveSlot, item);
        }
    }

    // find Item on charPlayer. Search ALL items
    public Item GetItem(ObjectGuid guid) {
        // Otherwise a linear scan over all slots.
        if (guid.IsFree) return null; // careless programmer!
        foreach (var item in _itemList.Values)
            if (item.Guid == guid) return item;
        return null;
    }

    public void ChangeBeltActiveSlot(int slotIndex) {
        if (MainHand != null) { // клиент может рассинхронизировать МэйнХэнд
            MainHand.WorldVisible(false);
            MainHand = null;
            ds.MainHand = ObjectGuid.Empty;
        }
        // An empty target slot leaves MainHand null after the old hand item was hidden.
        ds.ActiveSlot = slotIndex;
        if (_itemList.ContainsKey(slotIndex)) {
            var item = _itemList[slotIndex];
            ds.MainHand = item.Guid;
            MainHand = item;
            item.WorldVisible(true);
            _UpdateMainHandItem();
        }
    }

    private void _UpdateMainHandItem() {
        if (MainHand == null) return;
        UpdateConsumeInfo();
        // Cast time is refreshed from the item entry whenever the hand changes.
        MainHand.ds.UseCastTime = MainHand.itemEntry.GetCastTime();
    }

    /// For normal staic instances mainHand only
    public void TryMergeStackableItem(Item item) {
        if (MainHand == null) return;
        // Only an item with the same entry IDX as the main hand is merged.
        if (item.itemEntry.IDX != MainHand.itemEntry.IDX) return;
        var oldStackAmount = item.ds.StackAmount; // if it changed than successfull merge
        MainHand.TryMergeStackableItem(item);

        // A changed StackAmount signals a merge; for example a stack going from 5 to 2 adds 3 to
        // ConsumeAmount when the hand consumes that subclass.
        if (oldStackAmount != item.ds.StackAmount) {
            if (MainHand != null) {
                if (MainHand.UseConsume && MainHand.itemEntry.ChargeSubclass == item.itemSubclass) {
                    MainHand.ds.ConsumeAmount += oldStackAmount - item.ds.StackAmount;
                }
            }
        }
    }

    public void TryMergeStackableItemEnySlot(Item item) {
        var stack = item.ds.StackAmount;
        // Candidates share class and subclass with the item; the loop stops once its stack is
        // fully absorbed.
        foreach (var iter in GetItemList(item.itemClass, item.itemSubclass)) {
            iter.TryMergeStackableItem(item);
            if (item.ds.StackAmount == 0) break; // быстрое прерывание
        }
        if (stack != item.ds.StackAmount) {
            if (MainHand != null) {
                if (MainHand.UseConsume && MainHand.itemEntry.ChargeSubclass == item.itemSubclass) {
                    MainHand.ds.ConsumeAmount += stack - item.ds.StackAmount;
                }
            }
        }
    }

    public int GetConsumeAvailible(Item item) {
        if (item == null || !item.UseConsume) return 0;
        var amount = 0;
        // перебор по умолчанию ищет в инвентере, бэге. Сделано ради костей в инвентере
        var list = GetItemList(subclassFilter: item.itemEntry.ChargeSubclass);
        // For example stacks of 3 and 4 give 7.
        foreach (var iter in list) amount += iter.ds.StackAmount;
        return amount;
    }

    public void UpdateConsumeInfo() {
        if (MainHand == null || !MainHand.UseConsume) return;
        MainHand.ds.ConsumeAmount = GetConsumeAvailible(MainHand);
    }

    public void AppendItem(int slotIndex, Item item) {
        // Slot 0 is the value map items carry, so it is never a player slot.
        if (slotIndex == 0) throw new CCExeption("can't use 0-slot");
        if (ds.GetItemByIndex(slotIndex)) throw new CCExeption(string.Format("slot {0} is busy", slotIndex));
        _itemList[slotIndex] = item;
        item.ds.PlayerOwner = Guid;
        item.ds.Contained = Guid;
        item.ds.SlotNum = slotIndex;
        ds.SetItemByIndex(slotIndex, item.Guid);

        // The bag charge is counted before the active-slot handling below.
        if (ds.IndexInBagRange(slotIndex)) Bag.ds.ChargeAmount++; // count all first

        // ChangeBeltActiveSlot refreshes consume info itself through _UpdateMainHandItem.
        if (ds.ActiveSlot == slotIndex) ChangeBeltActiveSlot(slotIndex); // first ChangeBeltActiveSlot
        else UpdateConsumeInfo(); // except ChangeBeltActiveSlot
    }
    public void RemoveItem(Item cItem) {
        if (cItem == null) return;
        // The slot comes from the item's own SlotNum, which is left unchanged after removal.
        var index = cItem.ds.SlotNum;

        if (index == 0) throw new CCExeption("can't remove to 0-slot");
        if (index == ds.ActiveSlot) {
            MainHand = null;
            ds.MainHand = ObjectGuid.Empty;
        }
        // Mirrors the increment in AppendItem so the bag charge matches the occupied bag slots.
        if (ds.IndexInBagRange(index)) Bag.ds.ChargeAmount--; // count all first

        _itemList.Remove(index);
        ds.SetItemByIndex(index, ObjectGuid.Empty);
    }
    #endregion

}
