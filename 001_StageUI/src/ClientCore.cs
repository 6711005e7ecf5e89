/*
 * Drives a native client session from Unity's LateUpdate. OpenConnect creates the session and
 * queues a poll in _waitConnection that runs each frame until the DLL reports a connection or ten
 * seconds pass. Each frame then pulses the DLL, detects a dropped link, advances the server frame
 * counter and drains received packets into PacketHandler. It then flushes output and parses the
 * DLL log. Session calls are preceded by dll_bind_session(_sessionID), since they take no session
 * argument, and sends made through the static SendPacket are dropped while not connected.
 */
using System;
using UnityEngine;

public class ClientCore : MonoBehaviour
{
  public static ClientCore Inst;

   public bool isConnected { get; private set; }
   /// <summary>
   /// True while a connection poll is queued, from a successful session creation until connect or
   /// timeout.
   /// </summary>
   public bool isConnectPending => _waitConnection != null;

   public event Action<int, netbuf_s> PacketHandler;
   public event Action OnConnect;
   public event Action OnDisconnect;

   int     _sessionID;
   float   _localServerTick;
   float   _connectTimeout;
   bool    _isAssertionBlocked;

   /// <summary>
   /// Holds at most one poll closure, because OpenConnect returns early while it is set; setting it
   /// to null stops the polling.
   /// </summary>
   event Action _waitConnection;

	void Awake()
	{
      Inst = this;
      Debug.Log("ClientCore.Inst created");
    }
    public void OpenConnect(string dstIP4, ushort dstPort, bool useMetaCore)
    {
      if (isConnected) return;
      //если на полпути отменил коннект, не отправляем на сервер missing ack dynamic_sync, а заново стучимся
      if (_waitConnection != null) return;

      G.ResetServerTime();
      // The deadline is ten seconds of game time from now; it is set to float.MaxValue on timeout
      // so it cannot fire again.
      _connectTimeout = Time.time + 10;
      _sessionID = GameClientDll.dll_create_session(Rc.String2Bytes(dstIP4), dstPort, 0);

      // A zero session ID means creation failed, so nothing is queued and isConnectPending stays
      // false.
      if (_sessionID != 0)
      { 
        _waitConnection += () =>
        { 
          GameClientDll.dll_bind_session(_sessionID);
          if (GameClientDll.dll_is_connected())
          {
            isConnected = true;
            OnConnect?.Invoke();
            _waitConnection = null;
            Debug.Log("ClientDLL> Connected OK. SessionID: " + _sessionID);
          }
          else if (Time.time > _connectTimeout)
          {
            _connectTimeout = float.MaxValue;
            Debug.LogWarning("ClientDLL> Connect fail by timeout");
            _waitConnection = null;
            OnDisconnect?.Invoke();
            // Subscribers are cleared after firing, so each is told of a disconnect once and must
            // subscribe again for a new connection.
            OnDisconnect = null;
          }
	      };
        Debug.Log("ClientDLL> Client start connect");
      }
    }
    public void CloseConnect()
    {
      // Zero means there is no session, so a second call or a call before OpenConnect does
      // nothing.
      if (_sessionID == 0) return;

      GameClientDll.dll_bind_session(_sessionID);
      GameClientDll.dll_close();
      _sessionID = 0;

      isConnected = false;
      _isAssertionBlocked = false;

      _waitConnection = null;
    }

    netbuf_s nbuf = new netbuf_s();

    void RoomCore()
    {
      // Frame time accumulates and whole fixed steps are removed; with a step of 0.05 and 0.12
      // accumulated, two steps go and 0.02 remains.
      _localServerTick += Time.deltaTime;
      if (_localServerTick < G.kFixedDeltaTime)
        return;
      while(_localServerTick >= G.kFixedDeltaTime)
      {
        _localServerTick -= G.kFixedDeltaTime;
      }

      //игровой тик сервера
      int t = (int)GameClientDll.dll_get_server_frame();
      // When the DLL returns 0, the local counter advances one tick on its own and no packets are
      // drained this time.
      if (t == 0) 
      {
        G.svFrame++; 
        G.svFixedUpdate.FireEvent();
        return; 
      }

      // Smooths half the RTT into svPing; for example, svPing 40 and RTT 100 give 0.5*(40+50) =
      // 45.
      G.svPing = 0.5f * (G.svPing + GameClientDll.dll_get_rtt() * 0.5f);

      // If the server frame is behind, the counter snaps back without firing; if ahead,
      // svFixedUpdate fires once per missed frame, in order.
      if (t < G.svFrame)
      {
        Debug.Log($"000000000000000 local_emu:{G.svFrame}, income:{t}");
        G.svFrame = t;
      }

      while (t > G.svFrame) 
      {
        G.svFrame++;
        G.svFixedUpdate.FireEvent();   
      }

      int[] hdr = new int[4]; 

      while (GameClientDll.dll_next_packet(hdr, nbuf.data))
      {
        // hdr[0] carries the opcode and hdr[1] the payload length; the one nbuf is reused for
        // every packet, so handlers must not keep it after the call.
        nbuf.length = hdr[1];
        nbuf.ResetReader();
        PacketHandler?.Invoke(hdr[0], nbuf);
      }
    }

    void LateUpdate()
    {
        if (_isAssertionBlocked) 
            return;

        if (_sessionID == 0) 
            return;

        GameClientDll.dll_bind_session(_sessionID);
        GameClientDll.dll_do_pulse(Time.deltaTime);

        _waitConnection?.Invoke();

        // A drop is reported only after a successful connect; a failure while connecting takes the
        // timeout path instead.
        if (isConnected && !GameClientDll.dll_is_connected())
	      {
            Debug.Log("ClientDll> Server is disconnected");
            OnDisconnect?.Invoke();
            OnDisconnect = null;
            isConnected = false;
	      }

        GameClientDll.dll_bind_session(_sessionID);
        RoomCore();

        GameClientDll.dll_out_process();

        //лог
        nbuf.Reset(true);
        nbuf.length = GameClientDll.dll_get_log_msg(nbuf.data);
        LogParser.Parse(nbuf);
    }
   

    public static void SendPacket(eOpcode cmd, netbuf_s nbufPacket, bool isReliable, bool sendLoop)
    {
      // sendLoop rewinds the buffer's reader before sending, while the send itself passes data and
      // length.
      if (sendLoop)
        nbufPacket.ResetReader();

      // Without a live ClientCore the packet is dropped silently, the same as when not connected.
      if (Inst)
        Inst._SendPacket((int)cmd, nbufPacket, isReliable);
    }
    void _SendPacket(int cmd, netbuf_s nbufPacket, bool isReliable)
    {
      if (isConnected)
      {
        GameClientDll.dll_bind_session(_sessionID);
        GameClientDll.dll_send_cmd(cmd, nbufPacket.data, nbufPacket.length, isReliable ? 1 : 0);
      }
    }
    void OnDestroy()
    {
      CloseConnect();
      Inst = null;
    }
}
