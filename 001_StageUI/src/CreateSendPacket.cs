/*
 * Builds outgoing client packets; Enter2Room writes a room handshake of token, team preference
 * byte, player name and unit config ID, in that order, and sends it through WorldClient.
 */
using System.Net.Sockets;
using UnityEngine;


public static class CreateSendPacket
{
    public static void UseSpellSlot(int slotNum)
    {
        throw new System.Exception("UseSpellSlot> не готово");
    }

    public static void Enter2Room(uint token, int teamPref, string playerName, string unitConfigID)
    {
        var p = new NetPacket(eOpcode.CL_ROOM_HANDSHAKE);
        p.addLong(token);
        p.addByte(teamPref);
        p.addStr(playerName);
        p.addStr(unitConfigID);
        WorldClient.Inst.Send(p);
    }

    //Client Emulator
    public static void emu_CreateBolt()
    {
    }
}
