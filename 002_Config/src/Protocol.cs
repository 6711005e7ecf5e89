/*
 * Declares the packet transport interfaces, the opcode list, small game enums and ObjectGuid.
 * ObjectGuid packs a type into the top 8 bits of a uint and an index into the low 24 bits. The
 * extension methods write and read a guid on a netbuf_s as a 4-byte integer.
 */
using System;

public interface IGameSocket
{
    void Send(NetPacket data);

    void Recieve(Action<NetPacket> handler);
}

public interface IRPCParser
{
    void Parse(NetPacket data);
}

public enum eOpcode
{
    ENTITY_CREATE,
    ENTITY_FIELDS_UPDATE,
    ENTITY_STREAM,
    ENTITY_DELETE,
    FRAME_COMPLETE,

    SV_PLAYER_INVITE,
    CL_PLAYER_SPAWN,

    CL_SELECT_SLOT,

    PLAYER_PICKUP_ITEM,

    CMSG_ITEM_DROP_BEGIN,
    SMSG_ITEM_DROP_BEGIN,
    CMSG_ITEM_ON_FLOOR,
    CMSG_ITEM_ON_INTERACTZONE,

    PATH_FIND,
    UNIT_DAMAGE,

    CMSG_ITEM_INFO,
    SMSG_ITEM_INFO,

    CMSG_SWAP2BAG,
    
    CMSG_ITEM_SELL_PRICE,
    SMSG_ITEM_SELL_PRICE,

    CMSG_ITEM_SELL,
    SMSG_ITEM_SELL,

    ITEM_ATTACK_BEGIN,
    ITEM_ATTACK_END,

    ITEM_ALTER_START,
    ITEM_ALTER_END,
    ITEM_MELEE_ATTACK,

    ITEM_CHARGE_BEGIN,
    ITEM_CHARGE_END,

    SMSG_ITEM_LOG_PICKUP,
    SMSG_ITEM_LOG_STACKED,
    SMSG_ITEM_LOG_DROP,

    CL_ROOM_HANDSHAKE,
    ENT_UPDATE_FIELDS,
    ENT_UPDATE_MOVE,
    ENT_UPDATE_TRANSFORM,
    FIRST_CONNECT,
    NEW_ITEM_SLOT,
    SIM_CONTROLLED,
    e2s_requestUnstorePlayerBag,
    SYS_LOG_MSG,

    /// <summary>
    /// Equals 41, the number of opcodes above it, so it can size per-opcode tables.
    /// </summary>
    _END
}

public enum eSendMode
{
    SERVER = (1 << 0),
    LOOPBACK = (1 << 1),
    /// <summary>
    /// Equals 3; test a mode for a flag with a bitwise AND.
    /// </summary>
    SERVER_AND_LOOPBACK = SERVER | LOOPBACK
}

public enum eRace
{
    VOID = 0,
    HUMAN,
    DWARF
}

public enum eType : byte
{
    ENTITY,
    PLAYER,
    UNIT,
    PET,
    ITEM,
    ITEM_CONTAINER,
    WOBJECT
}

public enum eTeam : byte
{
    ANY = 0,
    RED,
    BLU,
    GRN,
    YEL,
    MAG,
    CYN,
    ORG,
    SPECTATOR,
    ALLY,
    LOCAL_PLAYER,
    ENEMY,
    FIGHTER,
    TEAMMATE,
    SAPEG
};

public struct ObjectGuid
{
    uint _rawData;

    static ObjectGuid _empty = new ObjectGuid(0);

    public static ObjectGuid Empty => _empty;

    public ObjectGuid(eType typeId, uint entityId)
    {
        // Example: ITEM (4) with entityId 7 gives 0x04000007. entityId must stay below 2^24,
        // because any higher bits are ORed into the type byte.
        _rawData = (uint)(byte)typeId << 24 | (entityId);
    }

    public ObjectGuid(int typeId, uint entityId)
    {
        _rawData = (uint)(typeId << 24) | (entityId);
    }

    public ObjectGuid(uint rawData)
    {
        _rawData = rawData;
    }

    public uint  Value => _rawData;

    public uint  Index => (0x00FFFFFFU & _rawData);

    /// <summary>
    /// True whenever the index is 0, whatever the type byte holds.
    /// </summary>
    public bool  IsFree => (Index == 0U);

    public static bool operator ==(ObjectGuid left, ObjectGuid right)
    {
        return left._rawData == right._rawData;
    }

    public static bool operator !=(ObjectGuid left, ObjectGuid right)
    {
        return left._rawData != right._rawData;
    }

    public eType TypeId => (eType)(byte)(_rawData >> 24);

    public override bool Equals(object obj)
    {
        // Boxed values of any other type fail the GetType comparison.
        if (obj is null || this.GetType() != obj.GetType())
            return false;

        var val = (ObjectGuid)obj;
        return _rawData == val._rawData;
    }

    public override int GetHashCode()
    {
        return System.HashCode.Combine(_rawData);
    }

    /// <summary>
    /// A guid whose type byte is set but whose index is 0 converts to false, even though it is not
    /// equal to Empty.
    /// </summary>
    public static implicit operator bool(ObjectGuid exists)
    {
        return exists.Index != 0U;
    }

    public override string ToString()
    {
        // Example: raw 0x04000007 prints "67108871[Type:ITEM, Index: 7".
        return string.Format("{0}[Type:{1}, Index: {2}", _rawData, TypeId, Index);
    }
}

public static class ExtendsNetBuffer
{
    public static ObjectGuid getGUID(this netbuf_s nbuf)
    {
        return new ObjectGuid(nbuf.getUInt());
    }
    public static void addGUID(this netbuf_s nbuf, ObjectGuid guid)
    {
        // Convert.ToInt32 throws OverflowException on raw values above Int32.MaxValue, so only
        // guids with a type byte below 128 can be written.
        nbuf.addInt(guid.Value);
    }
}
