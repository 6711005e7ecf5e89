// Stands in for the game server, which cannot be had here. It sits on the other end of FakeSocket.Inst:
// it answers the enter request with the invite, spawns player 70013 and the items in its slots from the
// saved records through the part's Player (003), sends a FRAME_COMPLETE tick every 0.05 s, applies slot
// selection and swap-to-bag through that Player and sends the changed fields, answers item info, and
// ignores every other packet. It never saves the player.
using System;
using System.Collections.Generic;
using System.Linq;

public class StandInServer
{
    public const int LocalPlayerId = 70013;
    public const float TickTime = 0.05f;

    public Player Player { get; private set; }
    public int Frame { get; private set; }

    readonly int _playerId;
    float _nextTick;
    // Server-side net indices: the player gets 1, its items 2, 3, ... in load order.
    readonly List<(Entity entity, int netIndex)> _spawned = new List<(Entity, int)>();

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
                case eOpcode.CMSG_ITEM_INFO:
                    var item = Player?.GetItem(p.getGUID());
                    if (item == null) break;
                    var info = new NetPacket(eOpcode.SMSG_ITEM_INFO);
                    info.addGUID(Player.Guid); // TECHandler routes by the player's guid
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
        _spawned.Add((Player, 1));
        foreach (var item in Player.GetItemList()) _spawned.Add((item, _spawned.Count + 1));
        // Items first, so the hand item exists before the player that holds it.
        foreach (var (entity, netIndex) in _spawned.Skip(1).Append(_spawned[0]))
        {
            var p = new NetPacket(eOpcode.ENTITY_CREATE, 512);
            p.addNetIndex(netIndex);
            p.addByte((byte)entity.Guid.TypeId);
            p.addGUID(entity.Guid);
            p.addByte(0);
            p.addInt(entity.dto.EntryId);
            entity.dto.SerializeFull(p);
            entity.dto.ClearChangedList();
            Send(p);
        }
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
