using System;
using System.Collections.Generic;
using System.Net.Sockets;
using UnityEngine;

/// <summary>server packet -> gameEvent</summary>

public class WorldClient
{      
    public static WorldClient Inst;

    
    float _emuPermanentLag = 0;
    float _emuPacketLag;
    /// <summary>
    /// SYS_LOG_MSG is never sent. ANY sends to the server and also runs the packet locally at once.
    /// </summary>
    public void Send(NetPacket data, bool isReliable = true, eSendMode sendMode = eSendMode.SERVER)
    {
      if (data.cmd == eOpcode.SYS_LOG_MSG)
        return;

      if (sendMode == eSendMode.SERVER)
        FakeSocket.Inst.Send2Server(data);
      else if (sendMode == eSendMode.LOOPBACK)
        BattleScenarioClient.Inst.Parse(data);

      if (sendMode == eSendMode.SERVER_AND_LOOPBACK)
      {
        FakeSocket.Inst.Send2Server(data);
        BattleScenarioClient.Inst.Parse(data);
      }
    }
    //для эмуляции лагов через размазывание кушателя
    // Off: the 100 to 200 ms wait after each tick, at 20 ticks a second, left the client ever further behind.
    bool _doEmuLag = false;
    List<NetPacket> _IncomeCommandList = new List<NetPacket>();

    /// <summary>
    /// Handles queued server packets; with _doEmuLag, with simulated lag: up to 25 ms between
    /// packets, and 100 to 200 ms after each tick.
    /// </summary>
    public void ParseIncome()
    {
      if (FakeSocket.Inst.outcomeCmd.Count == 0)
        return;

      if (_doEmuLag && _emuPermanentLag > Time.time)
        return;

      while (FakeSocket.Inst.outcomeCmd.Count > 0)
      {
        //имитация лагов сети
        if (_doEmuLag && _emuPacketLag > Time.time)
          return;
        _emuPacketLag = Time.time + UnityEngine.Random.value * 25 * 0.001f;
        
        var p = FakeSocket.Inst.outcomeCmd.Dequeue();
        p.ResetReader();

        // Opcodes below FRAME_COMPLETE go straight to the entity manager; higher ones wait for the next
        // tick.
        if (p.cmd < eOpcode.FRAME_COMPLETE)
          EntityManager.Inst.PacketHandler(p);
        else if (p.cmd == eOpcode.FRAME_COMPLETE)
        {
          // The tick packet carries the server frame first, so it is read before anything else is
          // handled.
          G.svFrame = p.getInt();
          D.cl(string.Format("[{0}]: {1}", G.svFrame, p.cmd));
          EntityManager.Inst.PacketHandler(p);

          // Buffered commands run only after the tick that follows them, in arrival order.
          foreach (var t in _IncomeCommandList)
          {
            D.cl(string.Format("[{0}]: {1}", G.svFrame, t.cmd));
            BattleScenarioClient.Inst.Parse(t); 
          }
          _IncomeCommandList.Clear();

          _emuPermanentLag = Time.time + 0.100f + UnityEngine.Random.value * 100 * 0.001f;
        }
        else if (p.cmd < eOpcode._END)
        {
          _IncomeCommandList.Add(p);
        }
        else
          throw new CCExeption($"ParseIncome> unknown cmd {p.cmd}");
      }
    }
}
