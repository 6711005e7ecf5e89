// Stands in for the game server, which cannot be had here. It sits on the other end of FakeSocket.Inst:
// it answers the enter request with the invite, spawns player 70013 and the items in its slots from the
// saved records through the part's Player (003), then a second saved player, 70014, placed by ENTITY_STREAM
// every tick where the host's camera looks, and the containers lying in area_1 through its Map, sends a
// FRAME_COMPLETE tick every 0.05 s, and applies the item requests through that Player and Map: slot selection,
// swap to bag, pick (merged into the player's stacks, the rest into a free belt slot) and store (into the bag
// while it is active), drop and unstore (the client throws the item; where it lands it lies in a new
// container), sell price and sale (the entry's sell price times the stack, paid in coins). It sends the
// changed fields, the pickup log and item info, and ignores every other packet. It never saves.
using System;
using System.Collections.Generic;

public class StandInServer
{
    public const int LocalPlayerId = 70013;
    public const int OtherPlayerId = 70014;
    public static readonly float[] OtherPlayerPosition = { 0, 0, 4 }; // ahead of 70013, facing it
    public const string Area = "area_1";
    public const float TickTime = 0.05f;

    public Player Player { get; private set; }
    public int Frame { get; private set; }

    readonly int _playerId;
    float _nextTick;
    // Server-side net indices: the player gets 1, then each entity the next one as it is created.
    readonly List<(Entity entity, int netIndex)> _spawned = new List<(Entity, int)>();
    int _lastNetIndex = 1;
    int _otherNetIndex;
    readonly Map _map = new Map();
    Item _thrown; // dropped or unstored, in the air until the client reports where it landed

    public StandInServer(int playerId = LocalPlayerId)
    {
        _playerId = playerId;
        // Fresh ids must not collide with the saved ones (all below 1000); keep a higher start if set.
        if (GuidGen.Next < 1000) GuidGen.Init(1000);
    }

    /// <summary>Called by the host once a frame with the current time: answers the client's packets,
    /// then sends the next tick once 0.05 s have passed since the last.</summary>
    public void Pump(float time)
    {
        FakeSocket.Inst.Recieve(Handle);
        if (time < _nextTick) return;
        _nextTick = Math.Max(_nextTick + TickTime, time);
        if (_otherNetIndex != 0) Stream(_otherNetIndex, OtherPlayerPosition, 180);
        var tick = new NetPacket(eOpcode.FRAME_COMPLETE);
        tick.addInt(++Frame);
        Send(tick);
    }

    void Handle(NetPacket p)
    {
        p.ResetReader();
        try
        {
            switch (p.cmd)
            {
                case eOpcode.CL_ROOM_HANDSHAKE: Send(new NetPacket(eOpcode.SV_PLAYER_INVITE)); break;
                case eOpcode.CL_PLAYER_SPAWN: Spawn(); break;
                case eOpcode.CL_SELECT_SLOT:
                    if (Player == null) break;
                    int slot = p.getByte();
                    if (slot == 0 || Player.ds.IndexInBeltRange(slot)) Player.ChangeBeltActiveSlot(slot);
                    SendChanges();
                    break;
                case eOpcode.CMSG_SWAP2BAG:
                    // As XCharBeltController allows it: a belt slot is selected (the part's swap throws
                    // half-way with none, after taking the bag's top item out).
                    if (Player == null || Player.ds.ActiveSlot <= 1) break;
                    Player.BAG_SwapFromHand();
                    SendChanges();
                    break;
                case eOpcode.PLAYER_PICKUP_ITEM: if (Player != null) Pick(p.getGUID()); break;
                case eOpcode.CMSG_ITEM_DROP_BEGIN:
                    if (Player?.MainHand != null && !Player.ds.IsBagActive) Throw(Player.MainHand);
                    break;
                case eOpcode.e2s_requestUnstorePlayerBag:
                    if (Player == null || !Player.ds.IsBagActive || Player.ds.IsBagEmpty) break;
                    var top = Player.GetItem(Player.ds.ItemOnBagTop);
                    Throw(top);
                    Log(eOpcode.SMSG_ITEM_LOG_DROP, top, top.ds.StackAmount);
                    break;
                case eOpcode.CMSG_ITEM_ON_FLOOR:
                    if (_thrown == null || p.getGUID() != _thrown.Guid) break;
                    _map.RegisterItem(_thrown, p.getFloat(), p.getFloat(), p.getFloat(), 0);
                    Create(_thrown.PlaceContainer);
                    _thrown = null;
                    break;
                case eOpcode.CMSG_ITEM_SELL_PRICE:
                    var priced = Player?.GetItem(p.getGUID());
                    if (priced == null) break;
                    var price = new NetPacket(eOpcode.SMSG_ITEM_SELL_PRICE);
                    price.addByte(p.getByte());
                    price.addInt(Price(priced));
                    Send(price);
                    break;
                case eOpcode.CMSG_ITEM_SELL:
                    var sold = Player?.MainHand;
                    if (sold == null || Player.ds.IsBagActive) break;
                    Player.RemoveItem(sold);
                    Player.ds.CoinAmount += Price(sold);
                    SendChanges();
                    Delete(sold);
                    break;
                case eOpcode.CMSG_ITEM_INFO:
                    var item = Player?.GetItem(p.getGUID());
                    if (item == null) break;
                    var info = new NetPacket(eOpcode.SMSG_ITEM_INFO);
                    info.addGUID(Player.Guid); // EntityRpcHandler routes by the player's guid
                    info.addGUID(item.Guid);
                    info.addByte(item.ds.EntryId);
                    info.addShort(item.ds.StackAmount);
                    Send(info);
                    break;
            }
        }
        catch (Exception e)
        {
            // A refused request (the part throws on an impossible move) sends what changed and goes on.
            Console.Error.WriteLine($"StandInServer> {p.cmd}: {e.Message}");
            SendChanges();
        }
    }

    void Spawn()
    {
        if (Player != null) return; // one local player; a second create would clash on the client
        Player = new Player();
        Player.LoadFromDB(_playerId);
        _map.Load(Area);
        // Items first, so the hand item exists before the player that holds it.
        foreach (var item in Player.GetItemList()) Create(item);
        Create(Player, 1);
        var other = new Player();
        other.LoadFromDB(OtherPlayerId);
        foreach (var item in other.GetItemList()) Create(item);
        _otherNetIndex = Create(other);
        foreach (var item in _map.ContainerDict.Values) Create(item.PlaceContainer);
    }

    int Create(Entity entity, int netIndex = 0)
    {
        if (netIndex == 0) netIndex = ++_lastNetIndex;
        _spawned.Add((entity, netIndex));
        var p = new NetPacket(eOpcode.ENTITY_CREATE, 512);
        p.addNetIndex(netIndex);
        p.addByte((byte)entity.Guid.TypeId);
        p.addGUID(entity.Guid);
        p.addByte(0);
        p.addInt(entity.dto.EntryId);
        entity.dto.SerializeFull(p);
        entity.dto.ClearChangedList();
        Send(p);
        return netIndex;
    }

    // A move as UPlayer.EntityStream reads it (Rc's packing): each axis as (32 + v) * 512 in a ushort, then the
    // orient and the altitude in 1/256 turns.
    static void Stream(int netIndex, float[] position, float orient)
    {
        var p = new NetPacket(eOpcode.ENTITY_STREAM);
        p.addNetIndex(netIndex);
        foreach (var v in position) p.addShort((short)(ushort)((32 + v) * 512));
        p.addByte((byte)(orient * 256 / 360));
        p.addByte(0);
        Send(p);
    }

    void Delete(Entity entity)
    {
        var i = _spawned.FindIndex(s => s.entity == entity);
        var p = new NetPacket(eOpcode.ENTITY_DELETE);
        p.addNetIndex(_spawned[i].netIndex);
        _spawned.RemoveAt(i);
        Send(p);
    }

    // Stacks merge into the player's first; what is left goes into the bag while it is active, else into a free belt slot.
    void Pick(ObjectGuid containerGuid)
    {
        var item = _map.GetItem(containerGuid);
        if (item == null) return;
        if (!Player.ds.IsBagActive)
        {
            var before = item.ds.StackAmount;
            Player.TryMergeStackableItemEnySlot(item);
            if (item.ds.StackAmount != before) Log(eOpcode.SMSG_ITEM_LOG_STACKED, item, before - item.ds.StackAmount);
        }
        var usedUp = item.ds.StackAmount == 0;
        var slot = Player.ds.IsBagActive ? Player.ds.FreeBagSlotIndex() : Player.ds.FreeBeltSlotIndex();
        if (usedUp || slot > 0)
        {
            Delete(item.PlaceContainer);
            _map.PickItem(containerGuid);
        }
        if (!usedUp && slot > 0)
        {
            Player.AppendItem(slot, item);
            Create(item);
            Log(eOpcode.SMSG_ITEM_LOG_PICKUP, item, item.ds.StackAmount);
        }
        SendChanges();
    }

    // The item leaves the player; the client throws it and reports where it lands.
    void Throw(Item item)
    {
        Player.RemoveItem(item);
        SendChanges();
        Delete(item);
        _thrown = item;
        var p = new NetPacket(eOpcode.SMSG_ITEM_DROP_BEGIN);
        p.addGUID(Player.Guid); // EntityRpcHandler routes by the player's guid
        p.addGUID(item.Guid);
        p.addByte(item.ds.EntryId);
        Send(p);
    }

    static int Price(Item item) => item.itemEntry.SellPrice * item.ds.StackAmount;

    static void Log(eOpcode cmd, Item item, int amount)
    {
        var p = new NetPacket(cmd);
        p.addInt(item.ds.EntryId);
        p.addInt(amount);
        Send(p);
    }

    void SendChanges()
    {
        foreach (var (entity, netIndex) in _spawned)
        {
            if (!entity.dto.HasChanged()) continue;
            var p = new NetPacket(eOpcode.ENTITY_FIELDS_UPDATE, 512);
            p.addNetIndex(netIndex);
            entity.dto.Serialize(p);
            entity.dto.ClearChangedList();
            Send(p);
        }
    }

    static void Send(NetPacket p) => FakeSocket.Inst.Send(p);
}
