/*
 * Pairs an opcode with its packet callback, the session status it requires and a processing mode.
 */
using System;

public enum eSessionStatus
{
    AUTHED,
    SPAWNED,
    SERVER_SIDE,
    /// <summary>
    /// NEVER has the same value as SERVER_SIDE, so the two can't be told apart and UNHANDLED
    /// becomes 3.
    /// </summary>
    NEVER = SERVER_SIDE,
    UNHANDLED
}

public class OpcodeHandler
{
    private eOpcode opcode;

    public Action<NetPacket> handler;

    public eSessionStatus status;
    
    public ProcessedMod processed;

    public OpcodeHandler(eOpcode opcode, Action<NetPacket> handler, eSessionStatus status, ProcessedMod processed)
    {
        this.opcode = opcode;
        this.handler = handler;
        this.status = status;
        this.processed = processed;
    }
}
