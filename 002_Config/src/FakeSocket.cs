/*
 * Stands in for a network socket with two in-memory queues. Send2Server feeds incomeCmd, which
 * Recieve drains, while Send only fills outcomeCmd.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FakeSocket : IGameSocket
{
    public Queue<NetPacket> incomeCmd = new Queue<NetPacket>();
    public Queue<NetPacket> outcomeCmd = new Queue<NetPacket>();

    public static FakeSocket Inst { get; set; }

    public void Send2Server(NetPacket data)
    {
        incomeCmd.Enqueue(data);
    }
    public void Send(NetPacket data)
    {
        outcomeCmd.Enqueue(data);
    }

    public void Recieve(Action<NetPacket> handler) 
    {
        // Handlers run in the order the packets were queued.
        while (Inst.incomeCmd.Count != 0)
        {
            NetPacket packet = incomeCmd.Dequeue();
            handler(packet);
        }
    }
}
