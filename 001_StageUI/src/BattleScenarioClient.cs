/*
 * Routes incoming packets by opcode to the handlers that the constructor places in handleList,
 * through a singleton created on first use. Parse looks up data.cmd and either calls the handler
 * or logs a warning with the frame count. Entity and item opcodes mostly go to EntityRpcHandler,
 * which reads a GUID and forwards the packet to that entity's RpcHandler. A sell-price reply is
 * raised as a Vector2Int event, and an invite is answered with a spawn request. A path-find
 * request is solved locally and sent back as a list of XZ corners, and outgoing packets go through
 * WorldClient.Inst.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>server packet -> gameEvent</summary>

public class BattleScenarioClient : IRPCParser
{
    static BattleScenarioClient _inst;

    /// <summary>
    /// The instance is created on first read, so the handler table is built the first time any
    /// caller touches Inst.
    /// </summary>
    public static BattleScenarioClient Inst
    {
      get
      {
        if (_inst == null)
            _inst = new BattleScenarioClient();
        return _inst;
      }
    }
    public void Send(NetPacket p)
    {
      WorldClient.Inst.Send(p);
    }

    /// <summary>
    /// Assigning an opcode again replaces its earlier handler, and Parse only logs opcodes that
    /// have no entry.
    /// </summary>
    public Dictionary<eOpcode, Action<NetPacket>> handleList = new Dictionary<eOpcode, Action<NetPacket>>();
    public MEvent<Vector2Int> SellItemPrice = new MEvent<Vector2Int>();

    public BattleScenarioClient()
    {
      handleList[eOpcode.SV_PLAYER_INVITE]         = PlayerInviteHandler;

      handleList[eOpcode.ENT_UPDATE_FIELDS]         = EntityRpcHandler;
      handleList[eOpcode.ENT_UPDATE_MOVE]           = EntityRpcHandler;
      handleList[eOpcode.ENT_UPDATE_TRANSFORM]      = EntityRpcHandler;
																	
      handleList[eOpcode.ITEM_ATTACK_BEGIN]        = EntityRpcHandler;
      handleList[eOpcode.ITEM_ATTACK_END]          = EntityRpcHandler;
      handleList[eOpcode.ITEM_MELEE_ATTACK]           = EntityRpcHandler;
      handleList[eOpcode.ITEM_ALTER_START]    = EntityRpcHandler;
      handleList[eOpcode.ITEM_ALTER_END]      = EntityRpcHandler;
      handleList[eOpcode.ITEM_CHARGE_BEGIN]     = EntityRpcHandler;
      handleList[eOpcode.ITEM_CHARGE_END]       = EntityRpcHandler;

      handleList[eOpcode.SMSG_ITEM_SELL_PRICE]      = SellItemPriceHandler;

      handleList[eOpcode.SMSG_ITEM_DROP_BEGIN]      = EntityRpcHandler;
      handleList[eOpcode.NEW_ITEM_SLOT]             = EntityRpcHandler;
      handleList[eOpcode.SMSG_ITEM_INFO]            = EntityRpcHandler;
      handleList[eOpcode.PATH_FIND]                 = PathFind;

      // FIRST_CONNECT goes to the local player's RpcHandler without reading a GUID from the
      // packet.
      handleList[eOpcode.FIRST_CONNECT]       = x => { Player.InstRx.Value.RpcHandler(x); };
    }
    private void SellItemPriceHandler(NetPacket data)
    {
      // The read order must match the sender: one byte, then an int. For example, byte 3 and int
      // 150 fire (3, 150) as x and y.
      int old = data.getByte();
      int price = data.getInt();

      SellItemPrice.FireEvent(new Vector2Int(old, price));
    }

    public void Parse(NetPacket data)
    {
      if (handleList.ContainsKey(data.cmd))
        handleList[data.cmd](data);
      else
        Debug.LogWarning($"Packet_Rpc> skip cmd: {data.cmd}, cl_frame: {Time.frameCount}");
    }

    void EntityRpcHandler(NetPacket data)
    {
      // The GUID is read first, so the entity's RpcHandler sees the packet positioned after it; if
      // no live entity matches, the packet is dropped.
      var g = data.getGUID();
      var e = EntityManager.Get<CEntity>(g);
      if (e)
        e.RpcHandler(data);
    }
   
    public void PlayerItemList(NetPacket data)
    {
      var g = data.getGUID();
      var e = EntityManager.Get<UPlayer>(g);
    }
    void Put2Slot()
    {

    }
    void PlayerInviteHandler(NetPacket data)
    {
      var p = new NetPacket(eOpcode.CL_PLAYER_SPAWN);
      WorldClient.Inst.Send(p);
    }
    GameEventSystem Eve => BroadCastMsg.Eve;
    void CameraTarget()
    {
    }
    void _pathFind(Vector3 src, Vector3 dst, ObjectGuid reqEntGUID)
    {
      var path = PathFinder.inst.FindPath(src, dst);
      // A null path or one with a single corner sends nothing, so the requester gets no reply.
      if (path != null && path.corners.Length > 1)
      {
        // The corner count is written as one byte, so more than 255 corners cannot be encoded.
        if (path.corners.Length > 255)
          throw new Exception("_pathFind> too long path");

        var p = new NetPacket(eOpcode.PATH_FIND);
        p.addGUID(reqEntGUID);
        // Reply layout: the requester's GUID, a one-byte corner count, then each corner as XZ.
        p.addByte(path.corners.Length);
        foreach (var t in path.corners)
          Rc.WRITE_VEC_XZ(p, t);

        WorldClient.Inst.Send(p);
      }
    }
    void PathFind(NetPacket data)
    {
      // Request layout: the GUID of the asking entity, then source and destination as XZ vectors;
      // the reply carries the same GUID.
      var guid = data.getGUID();
      var src = Rc.READ_VEC_XZ(data);
      var dst = Rc.READ_VEC_XZ(data);
      _pathFind(src, dst, guid);
    }
}
