/*
 * Checks the data layer under the entities. It covers ItemData and PlayerData fields written to
 * netbuf_s, either whole or as only the changed ones, and DBase's JSON records saved and loaded by
 * path. It also covers PlayerData's belt and bag slot arithmetic, netbuf_s's typed readers and
 * writers, ObjectGuid's packing of type and index, and the two directions of FakeSocket. The DBase
 * test changes the stored 70013 player record and writes new records beside it, then reads them
 * back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Xunit;

public class DataTests : Sandbox
{
    [Fact]
    public void Changed_fields_travel_in_a_packet()
    {
        var src = new ItemData { StackAmount = 12, ChargeAmount = 3, Range = 2.5f };
        // Clearing after the initializer leaves only the two later assignments marked, so only
        // STACK_AMOUNT and RANGE are expected in the buffer; ChargeAmount is not sent.
        src.ClearChangedList();
        src.StackAmount = 11;
        src.Range = 1.25f;
        var nbuf = new netbuf_s();
        src.Serialize(nbuf);

        // dst starts with a clean change list, so after Deserialize its changed set holds exactly
        // the fields that arrived.
        var dst = new ItemData { StackAmount = 1, ChargeAmount = 3 };
        dst.ClearChangedList();
        dst.Deserialize(nbuf);
        Assert.Equal(11, dst.StackAmount);
        Assert.Equal(1.25f, dst.Range);
        Assert.Equal(new HashSet<int> { (int)eItemFields.STACK_AMOUNT, (int)eItemFields.RANGE }, dst.changedFields);
    }

    [Fact]
    public void Full_serialization_writes_only_set_fields()
    {
        var player = new PlayerData { Health = 7, CoinAmount = 54 };
        var nbuf = new netbuf_s();
        player.SerializeFull(nbuf);
        // Each field takes a one-byte id and a four-byte int, and only two fields are set, so 2 ×
        // (1 + 4) = 10 bytes.
        Assert.Equal(10, nbuf.length);
        Assert.Equal((int)eUnitField.HEALTH, nbuf.getByte());
        Assert.Equal(7, nbuf.getInt());
        Assert.Equal((int)ePlayerField.COIN_AMOUNT, nbuf.getByte());
        Assert.Equal(54, nbuf.getInt());
    }

    [Fact]
    public void Unknown_field_ids_throw()
    {
        var nbuf = new netbuf_s();
        // Id 40 is not a field of ItemData, and Deserialize does not skip it.
        nbuf.addByte(40);
        nbuf.addInt(1);
        Assert.Throws<NullReferenceException>(() => new ItemData().Deserialize(nbuf));
    }

    [Fact]
    public void Json_records_load_save_and_keep_their_guids()
    {
        var player = DBase.LoadDB<PlayerData>("70013/player");
        Assert.Equal(new ObjectGuid(eType.PLAYER, 70013), player.Guid);
        Assert.Equal(120, player.CoinAmount);
        player.CoinAmount = 5;
        // A record loaded by path saves back to that path without one being given, unlike the
        // ItemData built in code further down.
        DBase.SaveDB(player);
        Assert.Equal(5, DBase.LoadDB<PlayerData>("70013/player").CoinAmount);

        var fresh = new ItemData { Guid = new ObjectGuid(eType.ITEM, 77), EntryId = 3, PlayerOwner = new ObjectGuid(eType.PLAYER, 70013) };
        var place = new ItemContainerData { PositionX = 1, PositionY = 2, PositionZ = 3, Orient = 90 };
        // This SaveDB overload takes the path explicitly and stores the whole list; the second
        // item has no Guid set.
        DBase.SaveDB("70013/extra", new List<ItemData> { fresh, new ItemData { EntryId = 4 } });
        DBase.SaveDB("70013/place", place);
        var loaded = DBase.LoadArrayDB<ItemData>("70013/extra");
        Assert.Equal(new ObjectGuid(eType.ITEM, 77), loaded[0].Guid);
        Assert.Equal(new ObjectGuid(eType.PLAYER, 70013), loaded[0].PlayerOwner);  // the type is kept
        Assert.Equal(new ObjectGuid(eType.ITEM, 1001), loaded[1].Guid);  // no id saved: a fresh one
        var placeBack = DBase.LoadDB<ItemContainerData>("70013/place");
        Assert.Equal((1f, 2f, 3f, 90f), (placeBack.PositionX, placeBack.PositionY, placeBack.PositionZ, placeBack.Orient));
    }

    [Fact]
    public void Saving_needs_a_path_and_missing_files_load_as_null()
    {
        // An ItemData built in code has no path, so SaveDB throws rather than guessing where to
        // write.
        Assert.Throws<ArgumentNullException>(() => DBase.SaveDB(new ItemData()));
        Assert.Null(DBase.LoadDB<PlayerData>("70013/none"));
        var items = DBase.LoadArrayDB<ItemData>("70013/items");
        Assert.Throws<ArgumentNullException>(() => DBase.SaveDB(items[0]));  // array items get no path
    }

    [Fact]
    public void Player_slots_follow_the_belt_and_bag_ranges()
    {
        // The maxima limit which slots count as free, yet IndexInBeltRange accepts 1 through 10
        // and IndexInBagRange 20 through 40 whatever they are.
        var p = new PlayerData { MaxBeltSlot = 3, MaxBagSlot = 2 };
        Assert.True(p.IndexInBeltRange(1) && p.IndexInBeltRange(10));
        Assert.False(p.IndexInBeltRange(0) || p.IndexInBeltRange(11));
        Assert.True(p.IndexInBagRange(20) && p.IndexInBagRange(40));
        Assert.False(p.IndexInBagRange(19));
        Assert.Equal(20, p.Slot2Index(ePlayerField.SLOT_BAG_START));

        // Belt slot 1 is the first free slot; once 1 through 3 are filled the answer is -1, though
        // slot 4 is still in the belt range.
        Assert.Equal(1, p.FreeBeltSlotIndex());
        for (int i = 1; i <= 3; i++) p.SetItemByIndex(i, new ObjectGuid(eType.ITEM, (uint)i));
        Assert.Equal(-1, p.FreeBeltSlotIndex());  // only MaxBeltSlot slots count
        Assert.Equal(2, p.ItemIndex(new ObjectGuid(eType.ITEM, 2)));
        Assert.Equal(-1, p.ItemIndex(ObjectGuid.Empty));

        // With an empty bag the top index is 19, one below the first bag slot, 20.
        Assert.True(p.IsBagEmpty);
        Assert.Equal(19, p.ItemIndexOnBagTop);
        p.SetItemByIndex(20, new ObjectGuid(eType.ITEM, 20));
        p.SetItemByIndex(22, new ObjectGuid(eType.ITEM, 22));  // behind a gap: not the top
        Assert.Equal(new ObjectGuid(eType.ITEM, 20), p.ItemOnBagTop);
        Assert.Equal(20, p.ItemIndexOnBagTop);
        // Slot 21 is the gap in front of 22, so it is the first free bag slot.
        Assert.Equal(21, p.FreeBagSlotIndex());

        Assert.False(p.HasItemInHand);
        // Slot 2 holds ITEM 2, so the hand is full; ActiveSlot 1 instead means the bag is active.
        p.ActiveSlot = 2;
        Assert.True(p.HasItemInHand);
        Assert.Equal(new ObjectGuid(eType.ITEM, 2), p.ActiveItemGuid);
        p.ActiveSlot = 1;
        Assert.True(p.IsBagActive);
    }

    [Fact]
    public void Netbuf_reads_back_what_it_wrote()
    {
        var b = new netbuf_s(64);
        b.addByte(200);
        b.addShort(-1);
        b.addInt(-5);
        b.addFloat(1.5f);
        b.addStr("héllo");
        b.addLong(1L << 40);
        b.addGUID(new ObjectGuid(eType.ITEM, 7));
        Assert.Equal(200, b.getByte());
        Assert.Equal(65535, b.getShort());  // unsigned despite the name
        Assert.Equal(-5, b.getInt());
        Assert.Equal(1.5f, b.getFloat());
        Assert.Equal("héllo", b.getStr());
        Assert.Equal(1L << 40, b.getLong());
        // The type sits above the index in the packed value, and the index 7 is in the low bits.
        Assert.Equal(0x04000007u, b.getGUID().Value);
        // Every written byte has been read, so one more read runs past the end.
        Assert.Throws<IndexOutOfRangeException>(() => b.getByte());
        // Setting both length and reader to 4096 makes the string start past byte 4095, the case
        // this asserts.
        var big = new netbuf_s(5000) { length = 4096, reader = 4096 };
        big.addStr("far");
        Assert.Equal("far", big.getStr());  // a string that starts past byte 4095
        // A two-byte buffer cannot take a four-byte int.
        Assert.ThrowsAny<ArgumentException>(() => new netbuf_s(2).addInt(1));  // writes never grow the buffer
    }

    [Fact]
    public void Guids_pack_type_and_index()
    {
        var g = new ObjectGuid(eType.ITEM_CONTAINER, 9);
        Assert.Equal(eType.ITEM_CONTAINER, g.TypeId);
        Assert.Equal(9u, g.Index);
        // ObjectGuid converts to bool: true for index 9, false for index 0, which also counts as
        // IsFree.
        Assert.True(g);
        Assert.False(new ObjectGuid(eType.ITEM, 0));
        Assert.True(new ObjectGuid(eType.ITEM, 0).IsFree);
        // The converter writes the guid as its bare numeric Value.
        Assert.Equal(g.Value.ToString(), JsonConvert.SerializeObject(g, new CustomObjectGUIDConverter()));
    }

    [Fact]
    public void Fake_socket_hands_packets_over_in_order()
    {
        // A new FakeSocket replaces Inst, so its queues start empty.
        var socket = FakeSocket.Inst = new FakeSocket();
        // Packets given to Send2Server come out of Recieve in the order sent; the one given to
        // Send lands in outcomeCmd and is not among them.
        socket.Send2Server(new NetPacket(eOpcode.SV_PLAYER_INVITE));
        socket.Send2Server(new NetPacket(eOpcode.FRAME_COMPLETE));
        socket.Send(new NetPacket(eOpcode.CL_PLAYER_SPAWN));
        var got = new List<eOpcode>();
        socket.Recieve(p => got.Add(p.cmd));
        Assert.Equal(new[] { eOpcode.SV_PLAYER_INVITE, eOpcode.FRAME_COMPLETE }, got);
        Assert.Equal(eOpcode.CL_PLAYER_SPAWN, socket.outcomeCmd.Dequeue().cmd);
    }
}
