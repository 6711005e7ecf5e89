/*
 * Exercises the server-side item model against the sandbox's saved records: Map placing items in
 * containers and saving them, and Player loading 70013's item records into belt, bag and hand
 * slots. Items come from NewItem, which takes a fresh GuidGen guid, and players come from Load, so
 * assertions see both in-memory state and what round-trips through DBase. Several tests change a
 * record or a player first and then reload to check what was kept.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class ServerModelTests : Sandbox
{
    /// <summary>
    /// Item.ZCreate picks the concrete item type from the entry's class before Create fills in the
    /// guid and entry. The stack amount is assigned last, so it replaces whatever Create set.
    /// </summary>
    static Item NewItem(string id, int stack = 1)
    {
        var item = Item.ZCreate(dbc.GetItem(id).Class);
        item.Create(GuidGen.Next, dbc.GetItem(id));
        item.ds.StackAmount = stack;
        return item;
    }

    /// <summary>
    /// Reads player 70013 from the records the sandbox copied into run/70013, so each call sees the
    /// latest SaveDB or SaveToDB.
    /// </summary>
    static Player Load()
    {
        var player = new Player();
        player.LoadFromDB(70013);
        return player;
    }

    /// <summary>
    /// Lists the entry IDs in belt slots 1 to 4 in order, with "-" wherever the slot's guid finds
    /// no item. For example, "Sack_6S,Shotgun,Apple,-" means slot 4 is empty.
    /// </summary>
    static string Belt(Player p) => string.Join(",", Enumerable.Range(1, 4).Select(i => p.GetItem(p.ds.GetItemByIndex(i))?.itemEntry.ID ?? "-"));

    [Fact]
    public void Map_registers_saves_loads_and_picks_items()
    {
        var map = new Map();
        map.Load("area_1");
        var shell = map.ContainerDict[201];
        Assert.Equal((4f, -2.5f, 45f), (shell.PlaceContainer.ds.PositionX, shell.PlaceContainer.ds.PositionZ, shell.PlaceContainer.ds.Orient));
        Assert.True(shell.PlaceContainer.IsWorldVisible);
        Assert.Equal("placer for ShotgunShell", shell.PlaceContainer.ds.Name);

        var apple = NewItem("Apple");
        map.RegisterItem(apple, 1, 2, 3, 90);
        Assert.Equal(new ObjectGuid(eType.ITEM_CONTAINER, apple.Guid.Index), apple.PlaceContainer.ds.Guid);
        // The apple already has a place container, so registering it a second time throws.
        Assert.Throws<CCExeption>(() => map.RegisterItem(apple, 0, 0, 0, 0));
        var mad = NewItem("Apple");
        map.RegisterItem(mad, 0, 0, 0, 0);
        mad.isMad = true;
        // The reload below finds only 201 and the apple's index, so the item flagged isMad before
        // SaveIt does not come back.
        map.SaveIt();

        var back = new Map();
        back.Load("area_1");
        // Container keys are item guid indexes, the same index the ITEM_CONTAINER guid at the
        // check above carries.
        Assert.Equal(new uint[] { 201, apple.Guid.Index }, back.ContainerDict.Keys.OrderBy(k => k));
        Assert.Equal(3f, back.GetItem(apple.Guid).PlaceContainer.ds.PositionZ);
        var picked = back.PickItem(apple.Guid);
        Assert.Equal("Apple", picked.itemEntry.ID);
        Assert.Null(picked.PlaceContainer);
        Assert.Null(back.PickItem(apple.Guid));
        back.RegisterItem(picked, 5, 5, 5, 0);  // a picked item can be placed again
    }

    [Fact]
    public void Map_gives_a_place_to_items_saved_without_one()
    {
        // An empty container list leaves item 201 with no saved place, and the load then gives it
        // a zeroed place whose guid is ITEM_CONTAINER 201.
        DBase.SaveDB("area_1/item_containers", new List<ItemContainerData>());
        var map = new Map();
        map.Load("area_1");
        var place = map.ContainerDict[201].PlaceContainer.ds;
        Assert.Equal((0f, 0f, 0f), (place.PositionX, place.PositionZ, place.Orient));
        Assert.Equal(new ObjectGuid(eType.ITEM_CONTAINER, 201), place.Guid);
    }

    [Fact]
    public void Player_loads_its_items_into_slots()
    {
        var p = Load();
        Assert.Equal("Sack_6S,Shotgun,Apple,-", Belt(p));
        Assert.IsType<Bag>(p.Bag);
        Assert.Equal(6, p.ds.MaxBagSlot);
        Assert.Equal(1, p.Bag.ds.ChargeAmount);
        Assert.Equal("Shotgun", p.MainHand.itemEntry.ID);
        Assert.Equal(p.MainHand.Guid, p.ds.MainHand);
        Assert.Equal(30, p.MainHand.ds.ConsumeAmount);  // the shells it fires
        Assert.Equal(p.Guid, p.GetItem(new ObjectGuid(eType.ITEM, 103)).ds.Contained);
        Assert.Equal(2, p.GetItemList(eItemClass.NONE, eItemSubclass.NONE).Count(i => i.itemClass != eItemClass.WEAPON && i.itemClass != eItemClass.PROJECTILE));
        Assert.Equal("ShotgunShell", p.GetItemFirst(eItemClass.PROJECTILE).itemEntry.ID);
        Assert.Null(p.GetItem(ObjectGuid.Empty));
    }

    [Fact]
    public void Player_without_a_bag_gets_a_sack_and_clashing_slots_stop_the_load()
    {
        var items = DBase.LoadArrayDB<ItemData>("70013/items");
        // Dropping the records with EntryId 1 leaves 70013 without a bag, yet the load still puts
        // a Sack_6S in slot 1 with 6 bag slots.
        DBase.SaveDB("70013/items", items.Where(i => i.EntryId != 1).ToList());
        var p = Load();
        Assert.Equal("Sack_6S", p.GetItem(p.ds.GetItemByIndex(1)).itemEntry.ID);
        Assert.Equal(6, p.ds.MaxBagSlot);

        // items[3] moved to slot 2 now clashes with the record already saved there.
        items[3].SlotNum = 2;
        DBase.SaveDB("70013/items", items);
        Assert.Throws<CCExeption>(() => Load());
    }

    [Fact]
    public void Selecting_a_slot_puts_its_item_in_hand()
    {
        var p = Load();
        p.ChangeBeltActiveSlot(4);
        Assert.Null(p.MainHand);
        Assert.Equal(ObjectGuid.Empty, p.ds.MainHand);
        p.ChangeBeltActiveSlot(3);
        Assert.Equal("Apple", p.MainHand.itemEntry.ID);
        Assert.True(p.MainHand.IsWorldVisible);
        Assert.Equal(1500, p.MainHand.ds.UseCastTime);
    }

    [Fact]
    public void Swapping_to_the_bag_trades_hand_and_bag()
    {
        var p = Load();
        var gun = p.MainHand;
        p.BAG_SwapFromHand();  // hand and bag full: they trade places
        Assert.Equal("ShotgunShell", p.MainHand.itemEntry.ID);
        Assert.Equal(20, gun.ds.SlotNum);
        Assert.False(gun.IsWorldVisible);
        Assert.Equal(gun.Guid, p.ds.GetItemByIndex(20));

        p.ChangeBeltActiveSlot(4);  // empty hand: the bag's top comes out
        p.BAG_SwapFromHand();
        Assert.Same(gun, p.MainHand);
        Assert.True(p.ds.IsBagEmpty);
        Assert.Equal(0, p.Bag.ds.ChargeAmount);

        p.BAG_SwapFromHand();  // empty bag: the hand item goes in
        Assert.Null(p.MainHand);
        Assert.Equal(gun.Guid, p.ds.GetItemByIndex(20));
        Assert.Equal(1, p.Bag.ds.ChargeAmount);
    }

    [Fact]
    public void Append_and_remove_keep_slots_and_bag_count()
    {
        var p = Load();
        var apple = NewItem("Apple");
        // Slot 0 and the occupied slot 3 are both refused. Slot 21 is accepted and raises the bag
        // count from 1 to 2.
        Assert.Throws<CCExeption>(() => p.AppendItem(0, apple));
        Assert.Throws<CCExeption>(() => p.AppendItem(3, apple));
        p.AppendItem(21, apple);
        Assert.Equal(2, p.Bag.ds.ChargeAmount);
        Assert.Equal(p.Guid, apple.ds.PlayerOwner);

        var shells = NewItem("ShotgunShell", 5);
        p.AppendItem(22, shells);
        // The gun's consumable count takes in shells in the bag too: 30 plus the 5 new ones gives
        // 35.
        Assert.Equal(35, p.MainHand.ds.ConsumeAmount);

        p.RemoveItem(p.MainHand);
        Assert.Null(p.MainHand);
        Assert.Equal(ObjectGuid.Empty, p.ds.GetItemByIndex(2));
        p.RemoveItem(apple);
        // The shells in slot 22 had raised the count to 3, so removing the apple brings it back to
        // 2.
        Assert.Equal(2, p.Bag.ds.ChargeAmount);
        // A fresh item the player never held cannot be removed.
        Assert.Throws<CCExeption>(() => p.RemoveItem(NewItem("Apple")));

        var gun = NewItem("Shotgun");
        p.AppendItem(2, gun);  // into the active slot: it goes to hand
        Assert.Same(gun, p.MainHand);
        // The new gun counts the 35 shells already held as soon as it reaches the hand.
        Assert.Equal(35, gun.ds.ConsumeAmount);
    }

    [Fact]
    public void Stacks_merge_up_to_their_maximum()
    {
        var p = Load();
        var shells = NewItem("ShotgunShell", 30);
        p.TryMergeStackableItemEnySlot(shells);
        Assert.Equal(10, shells.ds.StackAmount);  // 30 + 20 fills the stack of 50
        Assert.Equal(50, p.GetItemFirst(eItemClass.PROJECTILE).ds.StackAmount);
        Assert.Equal(50, p.MainHand.ds.ConsumeAmount);

        p.ChangeBeltActiveSlot(3);
        var apples = NewItem("Apple", 9);
        p.TryMergeStackableItem(apples);
        // The held apple stack ends at 10 with 2 of the 9 left over, so 7 moved.
        Assert.Equal(10, p.MainHand.ds.StackAmount);
        Assert.Equal(2, apples.ds.StackAmount);
        p.TryMergeStackableItem(shells);  // another entry: nothing moves
        Assert.Equal(10, shells.ds.StackAmount);
        // The apple in hand has nothing to consume.
        Assert.Equal(0, p.GetConsumeAvailible(p.MainHand));
    }

    [Fact]
    public void Saved_player_loads_back_the_same()
    {
        var p = Load();
        p.ChangeBeltActiveSlot(3);
        p.AppendItem(4, NewItem("ShotgunShell", 4));
        // SaveToDB writes the appended shells and the active slot, and Load reads them back in a
        // new Player.
        p.SaveToDB();
        var back = Load();
        Assert.Equal("Sack_6S,Shotgun,Apple,ShotgunShell", Belt(back));
        Assert.Equal("Apple", back.MainHand.itemEntry.ID);
        Assert.Equal(new ObjectGuid(eType.PLAYER, 70013), back.Guid);
    }
}
