/*
 * Client plumbing for a networked stage. An entity registry turns create, update, delete, stream
 * and frame-complete packets into entity lifecycle calls. Static packers quantize vectors, angles
 * and tick times into a network buffer. A wrapper runs a native server on a worker thread and
 * drains its log buffer each frame, and scene components connect to a server, then leave for the
 * lobby or a reward scene. Entity callbacks are split: awake runs on create, while start and
 * field-change callbacks wait for the frame-complete packet. Shared state sits in static
 * singletons such as EntityManager.Inst, G and BroadCastMsg.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DG.Tweening;
using SimpleJSON;
using UniRx;
using UnityEngine;

public static class GSV {
  public static string WEB_HOST {
    get {
      return "game-host.example";
    }
  }
  public static string META_HOST = "";
  public static int CCONFIG_VER = 0;
}
/// <summary>
/// Keeps three maps in step: net index to entity, guid to entity, and guid to net index.
/// EntityCreate fills all three, and OnEntityDelete removes all three. The static Get and
/// GetListByType read through Inst, so Inst must be assigned before they are called.
/// </summary>
public class EntityManager {
  public static EntityManager Inst;

  /// <summary>
  /// Filled lazily on the first getNetIndexFromPool call. No method of this class pushes an index
  /// back.
  /// </summary>
  Stack<int> _entityIdxPool;

  // entityId -> obj
  Dictionary<int, CEntity> entityListByIndex = new Dictionary<int, CEntity>();

  // guid -> obj
  Dictionary<uint, CEntity> entityListByGUID = new Dictionary<uint, CEntity>();
  /// <summary>
  /// Guid to net index, written in EntityCreate and removed in OnEntityDelete together with the
  /// other two maps.
  /// </summary>
  Dictionary<uint, int> entityNetIndex = new Dictionary<uint, int>();

  // NOTE: если все получше продумать, OnUpdate должен вызываться после OnAwake/Start() из-за связанности компонентов внутри Entity. Поэтому введена задержка на кадр для вызова OnUpdate()
  HashSet<CEntity> updatedInFrameList = new HashSet<CEntity>();
  /// <summary>
  /// Entities created since the last frame complete; they get EntityStart and the OnEntityStart
  /// event in OnFrameComplete.
  /// </summary>
  HashSet<CEntity> addedInFrameList = new HashSet<CEntity>();

  /// <summary>
  /// Fires inside OnEntityCreate right after EntityAwake, so listeners see the first deserialized
  /// fields but not yet Start.
  /// </summary>
  public MEvent<CEntity> OnEntityAwake = new MEvent<CEntity>();
  public MEvent<CEntity> OnEntityStart = new MEvent<CEntity>();

  IEntityFactory _entityFactory;
  
  public EntityManager(IEntityFactory entityFactory) {
    _entityFactory = entityFactory;
  }

  /// <summary>
  /// Pushes 1 through 1023 in ascending order, so pops hand out 1023 first, then 1022, and so on; 0
  /// is never handed out. Once all 1023 are popped, Pop throws InvalidOperationException.
  /// </summary>
  public int getNetIndexFromPool() {
    if (_entityIdxPool == null) {
      _entityIdxPool = new Stack<int>();
      for (int i = 1; i < 0x400; i++) {
        _entityIdxPool.Push(i);
      }
    }
    int netIndex = _entityIdxPool.Pop();
    Debug.Log(string.Format("getNetIndexFromPool> {0}", netIndex));
    return netIndex;
  }

  /// <summary>
  /// Checks run in this order: duplicate guid, duplicate net index, net index -1, null from the
  /// factory, then type mismatch. Each check throws CCExeption before any map is written. A type
  /// mismatch is found only after the factory has already built the entity.
  /// </summary>
  public CEntity EntityCreate(eType gameTypeId, int entryId, ObjectGuid guid, int netIndex) {
    if (entityListByGUID.ContainsKey(guid.Value)) {
      throw new CCExeption(string.Format("OnEntityCreate> already has guid: {0}", guid));
    }

    if (entityListByIndex.ContainsKey(netIndex)) {
      throw new CCExeption(string.Format("OnEntityCreate> already has newIndex: {0}", netIndex));
    }

    if (netIndex == -1) {
      throw new CCExeption(string.Format("EntityManager> netIndex == -1"));
    }

    var entity = _entityFactory.Create(gameTypeId, entryId);

    if (entity == null) {
      throw new CCExeption(string.Format("OnEntityCreate> gameTypeId:{0}, entryId:{1}, guid:{2}", gameTypeId, entryId, guid));
    }

    if (entity.TypeId != gameTypeId) {
      throw new CCExeption(string.Format("OnEntityCreate> instanced prefab type missmach. prefab_typeid:{0}, income_typeid: {1}", entity.TypeId, gameTypeId));
    }

    // Сообщение о создании Entity - первое и единственное, в данных которого есть:
    // - EntityGUID
    // - EntityNetIndex
    // - EntityTypeId
    // - EntityEntryId
    entity.dto.Guid = guid;
    entity.dto.EntryId = entryId;

    entityListByGUID[guid.Value] = entity;
    entityListByIndex[netIndex] = entity;
    entityNetIndex[guid.Value] = netIndex;

    return entity;
  }

  /// <summary>
  /// Reads a fixed header: the net index, one skipped byte, the guid, another skipped byte, then
  /// the entry id as an int. The type id comes from the guid, not from its own field. Deserialize
  /// then reads the rest of the packet into the dto.
  /// </summary>
  public void OnEntityCreate(NetPacket data) {
    // это общие данные для всех сущностей
    ushort s_netIndex = data.getNetIndex();
    data.getByte(); // type word LO
    var guid = data.getGUID();
    eType gameTypeId = guid.TypeId;
    data.getByte();
    int s_entryID = data.getInt();

    // The ushort net index widens to int and so can never be -1 on this path.
    var e = EntityCreate(gameTypeId, s_entryID, guid, s_netIndex);

    e.dto.Deserialize(data);

    // OnEntityUpdate() должен вызываться после OnEntityAwake(). 
    updatedInFrameList.Add(e);

    e.EntityAwake();

    // OnEntityStart() должен вызываться после entityManager.addEntity(). 
    // Не придумал варианта как это с переносить в список обновлённых и вызывать в конце кадра. 
    // Т.к. на сервер нам не нужно посылать немедленное обновление (start может сработать на следующий кадр, а за этот уже прийдёт OnFrameComplete и tryUpdate)
    addedInFrameList.Add(e);

    D.cl(string.Format("ENTITY_CREATE> {0} {1} {2} {3}", guid.Value, gameTypeId, s_entryID, e.gameObject.name));

    OnEntityAwake.FireEvent(e);
  }

  /// <summary>
  /// The dictionary indexer throws KeyNotFoundException for an unknown net index.
  /// </summary>
  public void OnEntityUpdate(NetPacket data) {
    // это общие данные для всех сущностей
    ushort s_netIndex = data.getNetIndex();

    var e = entityListByIndex[s_netIndex];
    if (e == null)
      new CCExeption(string.Format("eEnginePacket.ENTITY_UPDATE> ent {0} not found", s_netIndex));

    D.cl("ENTITY_FIELDS_UPDATE> " + e.name);
    // Only the dto changes here. OnUpdate and the field-change callbacks run later, once per
    // frame, in OnFrameComplete.
    e.dto.Deserialize(data);

    updatedInFrameList.Add(e);
  }

  public void OnEntityDelete(NetPacket data) {
    // это общие данные для всех сущностей
    ushort s_netIndex = data.getNetIndex();

    var e = entityListByIndex[s_netIndex];

    // The guid comes from the stored entity, not from the packet. The packet carries only the net
    // index.
    entityNetIndex.Remove(e.Guid.Value);
    entityListByGUID.Remove(e.Guid.Value);
    entityListByIndex.Remove(s_netIndex);
    D.cl(string.Format("ENTITY_DELETE> netIndex:{0}, type:{1}, guid:{2}, name:{3}", s_netIndex, e.TypeId, e.Guid, e.name));

    e.EntityDestroy();
  }

  // вызывается после ВСЕХ Entity
  public void OnFrameComplete() {
    foreach (var e in addedInFrameList) {
      e.EntityStart();
    }

    foreach (var e in updatedInFrameList) {
      e.EntityOnUpdate();

      foreach (var field in e.dto.changedFields) {
        e.FieldChangedFire(field);
      }

      e.dto.changedFields.Clear();

      // Only the entities started this frame report their start, after their first fields.
      if (addedInFrameList.Contains(e)) OnEntityStart.FireEvent(e);
    }
    // If a callback reaches OnEntityCreate or OnEntityUpdate during the loops above, it modifies a
    // set under enumeration and gets InvalidOperationException.
    updatedInFrameList.Clear();
    addedInFrameList.Clear();
  }

  // дальние сущности на сервре обновляются в порядке возрастания их расстояния (для более оптимального отката)
  public void OnEntityStream(NetPacket data) {
    // это общие данные для всех сущностей
    ushort s_netIndex = data.getNetIndex();
    // The catch covers every exception, including any thrown inside EntityStream itself. All of
    // them are logged with the same "not found" warning and none is rethrown.
    try {
      entityListByIndex[s_netIndex].EntityStream(data);
    } catch (Exception) {
      Debug.LogWarning(string.Format("eEnginePacket.ENTITY_STREAM> ent {0} not found", s_netIndex));
    }
  }

  /// <summary>
  /// Opcodes not listed are ignored without a log.
  /// </summary>
  public void PacketHandler(NetPacket data) {
    switch (data.cmd) {
      // thats all life
      case eOpcode.ENTITY_CREATE: OnEntityCreate(data); return;
      case eOpcode.ENTITY_DELETE: OnEntityDelete(data); return;
      case eOpcode.ENTITY_FIELDS_UPDATE: OnEntityUpdate(data); return;
      case eOpcode.FRAME_COMPLETE: OnFrameComplete(); return; // тут же ещё и все аллокации oo
      case eOpcode.ENTITY_STREAM:
        OnEntityStream(data);
        return;
    }
  }

  /// <summary>
  /// Returns null when the guid converts to false, when the guid is unknown, or when the entity is
  /// not a T, since the cast uses as.
  /// </summary>
  public static T Get<T>(ObjectGuid guid) where T : CEntity {
    if (!guid)
      return default(T);

    if (!Inst.entityListByGUID.ContainsKey(guid.Value))
      return default(T);

    return Inst.entityListByGUID[guid.Value] as T;
  }

  /// <summary>
  /// Scans every registered entity and allocates a new list on each call. The order follows
  /// dictionary enumeration.
  /// </summary>
  public static List<T> GetListByType<T>() where T : class {
    List<T> result = new List<T>();

    foreach (var i in Inst.entityListByGUID) {
      if (i.Value is T) {
        result.Add(i.Value as T);
      }
    }

    return result;
  }
}

/// <summary>
/// Each log record is one type byte followed by a string that the matching handler reads.
/// </summary>
public class LogParser {
  public static Dictionary<HSTC, Action<netbuf_s>> logParser;
  static LogParser() {
    logParser = new Dictionary<HSTC, Action<netbuf_s>>() {
      { HSTC.DEBUG_LOG, (buf)=> { Debug.Log(buf.getStr()); } },
      { HSTC.ERROR_LOG, (buf)=> { Debug.LogError(buf.getStr()); } },
      { HSTC.WARNING_LOG, (buf)=> { Debug.LogWarning(buf.getStr()); } },
    };
  }

  public static void Parse(netbuf_s buf) {
    // Reads records until the read position reaches the length. A type byte with no entry in the
    // dictionary throws KeyNotFoundException.
    while (buf.length != buf.reader) {
      logParser[(HSTC)buf.getByte()](buf);
    }
  }
}
/// <summary>
/// Command 0 consumes three floats of position and one float of time, 16 bytes in all, then moves
/// to the next command. Any other byte logs an error and returns, leaving the rest of the buffer
/// unread.
/// </summary>
public class GizmosParser {
  public static void Parse(netbuf_s nbuf) {
    while (nbuf.reader < nbuf.length) {
      byte cmd = nbuf.getByte();
      if (cmd == 0x00) {
        Vector3 pos = Vector3.zero;
        pos.x = nbuf.getFloat();
        pos.y = nbuf.getFloat();
        pos.z = nbuf.getFloat();
        float time = nbuf.getFloat();
        continue;
      }
      Debug.LogError(string.Format("GizmosParser> unknown command: {0}", cmd));
      return;
    }
  }
}

public static class Rc {
  /// <summary>
  /// An enum value n becomes bit 1 &lt;&lt; n; value 3 gives 8. C# masks the shift count to 5 bits,
  /// so value 32 gives 1 again.
  /// </summary>
  public static int ToFlag<T>(T _enum) {
    return 1 << Convert.ToInt32(_enum);
  }
  /// <summary>
  /// True if val and flag share at least one set bit, not only when all bits of flag are set.
  /// </summary>
  public static Boolean HasFlag(int val, int flag) {
    return (flag & val) != 0;
  }

  public static byte[] String2Bytes(string str) {
    var bytes = System.Text.Encoding.UTF8.GetBytes(str);
    Array.Resize(ref bytes, bytes.Length + 1);
    return bytes;
  }

  /// <summary>
  /// True when the point lies more than 90 degrees from the camera's forward, i.e. behind the main
  /// camera.
  /// </summary>
  public static Boolean PointOppositeCam(Vector3 pos) {
    var dirPointCam = (pos - Camera.main.transform.position).normalized;
    var dotPointCam = Vector3.Dot(dirPointCam, Camera.main.transform.forward);
    return dotPointCam < 0;
  }

  // WRITE_VEC3
  public static void WRITE_VEC3(netbuf_s nbuf, Vector3 v) {
    // Encodes (32 + v) * 512 and floors it. The ushort range 0 to 65535 covers -32 up to about
    // 95.998 in steps of 1/512. Example: 0.3 gives 32.3 * 512 = 16537.6, floored to 16537, which
    // reads back as 0.29883. Out-of-range ints wrap through the casts: -33 gives -512, stored as
    // 65024, which reads back as 95.
    nbuf.addShort((short)(ushort)Mathf.FloorToInt((32f + v.x) * 65536f / 128f));
    nbuf.addShort((short)(ushort)Mathf.FloorToInt((32f + v.y) * 65536f / 128f));
    nbuf.addShort((short)(ushort)Mathf.FloorToInt((32f + v.z) * 65536f / 128f));
  }

  // READ_VEC3
  public static Vector3 READ_VEC3(netbuf_s nbuf) {
    Vector3 v = Vector3.zero;
    // getUShort keeps codes above 32767 positive, matching the unsigned cast on write.
    v.x = nbuf.getUShort() / 512.0f - 32f;
    v.y = nbuf.getUShort() / 512.0f - 32f;
    v.z = nbuf.getUShort() / 512.0f - 32f;
    return v;
  }

  // WRITE_VEC_XZ
  public static void WRITE_VEC_XZ(netbuf_s nbuf, Vector3 v) {
    // Same encoding as WRITE_VEC3 for x and z only; y is not sent.
    nbuf.addShort((short)(ushort)Mathf.FloorToInt((32f + v.x) * 65536f / 128f));
    nbuf.addShort((short)(ushort)Mathf.FloorToInt((32f + v.z) * 65536f / 128f));
  }

  // READ_VEC_XZ
  public static Vector3 READ_VEC_XZ(netbuf_s nbuf) {
    // y stays 0 because the XZ format carries no height.
    Vector3 v = Vector3.zero;
    v.x = nbuf.getUShort() / 512.0f - 32f;
    v.z = nbuf.getUShort() / 512.0f - 32f;
    return v;
  }

  // WRITE_ROT16
  public static void WRITE_ROT16(netbuf_s nbuf, float r) {
    // Folds large angles into range: 725 becomes 725 - 2 * 360 = 5, and -400 becomes -400 + 720 =
    // 320. Angles with magnitude 360 or less skip this step.
    if (Mathf.Abs(r) > 360) {
      r -= Mathf.Floor(r / 360) * 360;
    }
    // need for eot
    if (r < 0) {
      r += 360;
    }

    // One unit is 360/65536, about 0.0055 degrees. Example: 90 gives 16384, which reads back as
    // 90. The float-to-integer cast truncates toward zero.
    nbuf.addShort((short)(ushort)(r * 65536 / 360));
  }

  // READ_ROT16
  public static float READ_ROT16(netbuf_s nbuf) {
    return nbuf.getUShort() * 360f / 65536.0f;
  }

  // WRITE_ROT8
  public static void WRITE_ROT8(netbuf_s nbuf, float r) {
    // Same normalization as WRITE_ROT16.
    if (Mathf.Abs(r) > 360) {
      r -= Mathf.Floor(r / 360) * 360;
    }

    if (r < 0) {
      r += 360;
    }

    // 256 steps of 1.40625 degrees. Example: 100 gives 71.1, truncated to 71, which reads back as
    // 99.84.
    nbuf.addByte((byte)(r * 256 / 360));
  }

  // READ_ROT8
  public static float READ_ROT8(netbuf_s nbuf) {
    return nbuf.getByte() * 360 / 256.0f;
  }
  // WRITE_TIME_FRAME_TICK_16
  public static void WRITE_TIME_FRAME_TICK_16(netbuf_s nbuf, float time) {
    // Converts seconds to ticks of kFixedDeltaTime, rounding up: 0.12 s gives 2.4, rounded to 3
    // ticks.
    nbuf.addShort((short)(ushort)Mathf.Ceil(time / G.kFixedDeltaTime));
  }

  // READ_TIME_FRAME_TICK_16
  public static float READ_TIME_FRAME_TICK_16(ushort est_packed) {
    // Takes an already-read ushort rather than the buffer. Example: 3 ticks times 0.05 gives 0.15
    // s.
    return est_packed * G.kFixedDeltaTime;
  }
}

/// <summary>
/// Класс оболочки для управления сервером
/// </summary>
public class ServerDLL : MonoBehaviour {
  /// <summary>
  /// Static, so these flags are shared by every ServerDLL and read by the worker thread. StopGame
  /// and OnDestroy clear _isGameStarted, which ends the worker loop at its next check.
  /// </summary>
  private static bool _isGameStarted = false;
  private static bool _isPause = false;

  Thread _serverThread;
  /// <summary>
  /// Shared by the worker thread, which fills it, and Update on the main thread, which drains it.
  /// Both sides touch it only inside lock(nbuf).
  /// </summary>
  netbuf_s nbuf = new netbuf_s();
  /// <summary>
  /// Used only by ReadGizmos.
  /// </summary>
  netbuf_s gzbuf = new netbuf_s(0xFFFF0);

  /// <summary>
  /// A second call while running returns at once. The IP goes to the native side as a
  /// zero-terminated byte array from String2Bytes.
  /// </summary>
  public void StartGame(string IP, ushort port, int missionID) {
    if (_isGameStarted) {
      return;
    }

    _isGameStarted = true;
    _isPause = false;
    ServerRebaseDLL.dll_start(Rc.String2Bytes(IP), port, 20, missionID);

    _serverThread = new Thread(new ThreadStart(() => {
      while (_isGameStarted) {
        if (!_isPause) {
          // 0. pluse
          ServerRebaseDLL.dll_pulse();
          // 1. Net-Parse
          lock (nbuf) {
            // The buffer is refilled only once the main thread has read it to the end, so unread
            // log records are never overwritten.
            if (nbuf.reader == nbuf.length) {
              nbuf.Reset();
              nbuf.length = ServerRebaseDLL.dll_get_log_msg(nbuf.data);
            }
          }
        }
        // Wait for the next frame
        Thread.Sleep(10);
      }
      // The native server stops on the worker thread after the loop exits, so StopGame returns
      // before the server has actually stopped.
      ServerRebaseDLL.dll_stop();
    }));
    _serverThread.Start();
  }

  // Останавливаем сервер
  public void StopGame() {
    _isGameStarted = false;
  }

  //receive the messages from the server
  void Update() {
    // LogParser.Parse reads until the read position equals the length, which lets the worker
    // refill on its next pass.
    lock (nbuf) {
      LogParser.Parse(nbuf);
    }
  }

  void OnDestroy() {
    _isGameStarted = false;
  }

  void OnApplicationFocus(bool focus) {
  }

  void OnApplicationPause(bool pause) {
  }

  /// <summary>
  /// ln counts command records, not bytes. Each command byte is followed by fixed fields: 1 has
  /// three color bytes, 2 and 4 have four floats, 3 has two packed vectors of 6 bytes each, and 5
  /// has six floats. Any other byte reads nothing more.
  /// </summary>
  void ReadGizmos() {
    gzbuf.Reset();
    int ln = ServerRebaseDLL.dll_get_gizmos(gzbuf.data);
    for (int i = 0; i < ln; i++) {
      byte p = gzbuf.getByte();
      switch (p) {
        case 0x1:
          byte r = gzbuf.getByte();
          byte g = gzbuf.getByte();
          byte b = gzbuf.getByte();
          break;
        case 0x2:
          float x0 = gzbuf.getFloat();
          float y0 = gzbuf.getFloat();
          float z0 = gzbuf.getFloat();
          float s0 = gzbuf.getFloat();
          break;
        case 0x3:
          var start = Rc.READ_VEC3(gzbuf);
          var end = Rc.READ_VEC3(gzbuf);
          break;
        case 0x4:
          float x1 = gzbuf.getFloat();
          float y1 = gzbuf.getFloat();
          float z1 = gzbuf.getFloat();
          float s1 = gzbuf.getFloat();
          break;
        case 0x5:
          float x2 = gzbuf.getFloat();
          float y2 = gzbuf.getFloat();
          float z2 = gzbuf.getFloat();
          float s2 = gzbuf.getFloat();
          float time = gzbuf.getFloat();
          float h = gzbuf.getFloat();
          break;
      }
    }
  }
}

/// <summary>
/// Awake creates the EntityManager, WorldClient and FakeSocket singletons. LateUpdate then parses
/// incoming data once per frame, after every Update of that frame.
/// </summary>
public class StageLcSystem : MonoBehaviour {
  [SerializeField] EntityFactory _entityFactory;

  void Awake() {
    EntityManager.Inst = new EntityManager(_entityFactory);
    WorldClient.Inst = new WorldClient();
    FakeSocket.Inst = new FakeSocket();

    PreloadTKit.OnceRun();

    DG.Tweening.DOTween.useSafeMode = true;
    G.runInPlayMode = true;

    // Unity honours targetFrameRate only while vSync is off, so vSyncCount is set to 0 first.
    QualitySettings.vSyncCount = 0;
    Application.targetFrameRate = G.TARGET_FPS;
  }

  void LateUpdate() {
    WorldClient.Inst.ParseIncome();
  }
}

/// <summary>
/// Утилитарная хрень, которая попросту тупо в композит пихает по смыслу, напрямую не завязывается с игрой
/// </summary>
public static class SFn {
  /// <summary>
  /// Выключить сервер и клиент. Держать любые изменения в системах загрузки сцен внутри моих подобных методов
  /// </summary>
  public static void ShutdownSystems() {
    // Stops the local server, then closes the client connection, then clears the static prefabs.
    Debug.Log("ShutdownSystems ");
    var s_ServerDLL = UnityEngine.Object.FindObjectOfType<ServerDLL>();
    s_ServerDLL.StopGame();
    ClientCore.Inst.CloseConnect();
    StaticPrefabManager.inst.ClearAll();
  }

  /// Включить сервер и клиент. Держать любые изменения в системах загрузки сцен внутри моих подобных методов
  public static void StartSystems(string IP, ushort port) {
    Debug.Log("StartSystems ");

    if (IP == "127.0.0.1") {
      var s_ServerDLL = UnityEngine.Object.FindObjectOfType<ServerDLL>();
      var s_MissionID = 0;
      s_ServerDLL.StartGame(IP, port, s_MissionID);
    }
    ClientCore.Inst.OpenConnect(IP, port, false);
  }

  /// <summary>
  /// Sets shadows to none on every Light in the scene when the option is off; when it is on,
  /// nothing changes.
  /// </summary>
  public static void OptDisableShadows() {
    var s_Lights = GameObject.FindObjectsOfType<Light>();
    foreach (var lit in s_Lights) {
      if (!SaveBox.inst.opt_shadows) {
        lit.shadows = LightShadows.None;
      }
    }
  }
}

/// <summary>
/// Start asks the meta server for the player. Both success and failure lead to _StartSystems; on
/// failure the mission address is first set to the local port. _StartSystems wires the connect and
/// disconnect handlers, connects after a short delay, and starts a 10 second watchdog.
/// </summary>
public class StageSystem : GModel {
  public int missionID = 0;
  bool flag_CompleteEnterGame;

  void Awake() {
    PreloadTKit.OnceRun();

    DG.Tweening.DOTween.useSafeMode = true;
    G.runInPlayMode = true;

    QualitySettings.vSyncCount = 0;
    Application.targetFrameRate = G.TARGET_FPS;
  }

  void OnApplicationFocus(bool focus) {
  }

  void Update() {
  }

  void OnDestroy() {
    Cursor.lockState = CursorLockMode.None;
    Cursor.visible = true;
  }

  void _StartSystems() {
    ClientCore.Inst.OnConnect += _OnConnect;
    ClientCore.Inst.OnDisconnect += _OnDisconnect;

    MTask.Run(this, 0.01f, () => {
      Debug.Log("<color=green> Connect to: " + G.missionAddressURL + " </color>");
      var s_ipport = G.missionAddressURL.Split(':');
      SFn.StartSystems(s_ipport[0], Convert.ToUInt16(s_ipport[1]));
    });

    Eve.Exit2Lobby.AddListener(this, () => {
    });

    // При завершении миссии восстанталиваемся с сервера и переходим в доменг с результом
    Eve.MissionComplete.AddListener(this, () => {
      // Waits 0.1 s, then shuts the systems down and loads the reward scene.
      MTask.Run(this, 0.1f, () => {
        SFn.ShutdownSystems();
        UnityEngine.SceneManagement.SceneManager.LoadScene("RewardArena");
      });
    });

    // сервер ответил что мы вошли, делаем сцену игровой
    Player.InstRx.Where(x => x != null).Subscribe(x => {
      flag_CompleteEnterGame = true;
    }).AddTo(this);

    // If no non-null Player has arrived within 10 s, this is handled like a disconnect: back to
    // the lobby unless the dev flag keeps the stage.
    MTask.Run(this, 10, () => {
      if (!flag_CompleteEnterGame) {
        _OnDisconnect();
      }
    });

    Debug.Log("StageSystem> Start");
  }

  void Start() {
    var login_meta = SimpleJSON.JSON.Parse("{}");
    // The token is cast to long before it goes into the JSON request.
    login_meta["token_mob"] = (long)SaveBox.GetToken();
    var n = new XNetClient(SaveBox.inst.net_meta_host);
    n.Request("cl_player_create", login_meta, _Meta_OnGetPlayer, () => {
      Debug.Log("DEV: Meta not runned. full local server. ");
      G.missionAddressURL = "127.0.0.1:" + G.LOCAL_MISSION_PORT;
      _StartSystems();
    });
  }

  void _Meta_OnGetPlayer(string msg) {
    _StartSystems();
  }

  void _OnConnect() {
    // Sent on every connect: the token, team preference, player name and selected unit go into the
    // room-enter packet.
    CreateSendPacket.Enter2Room(SaveBox.GetToken(), SaveBox.inst.cl_arena_team_pref, SaveBox.inst.player_name, SaveBox.inst.unit_selected);
  }

  void _OnDisconnect() {
    if (SaveBox.inst.dev_keep_stage_on_disconnect) {
      return;
    }
    SFn.ShutdownSystems();
    UnityEngine.SceneManagement.SceneManager.LoadScene("Lobby");
  }

  //-------------------------------------------------
  netbuf_s nbuf = new netbuf_s();
}
/// <summary>
/// Attaches to the target unit, resets its local pose, then grows from zero to its prefab scale
/// over 0.75 s with an elastic ease. Init must have set unit before Start runs.
/// </summary>
public class BlueShield : Spell {
  private void Start() {
    transform.parent = unit.transform;
    transform.localPosition = Vector3.zero;
    transform.localRotation = Quaternion.identity;
    Vector3 scale = transform.localScale;
    transform.localScale = Vector3.zero;
    transform.DOScale(scale, 0.75f).SetEase(Ease.OutElastic);
  }
}
public class Spell : GModel {
  public Config.SpellProto spellEntry;

  protected UUnit unit;
  protected float durationTime;

  /// <summary>
  /// The target check uses Unity's object truthiness, so a destroyed unit also throws.
  /// </summary>
  public virtual void Init(Config.SpellProto spellInfo, UUnit target, float durationTime) {
    if (!target)
      throw new Exception("Spell.Init> unit nullRef");

    unit = target;
    this.durationTime = durationTime;

    this.spellEntry = spellInfo;
  }
}
public class Wrest : Spell {
  [SerializeField] AnimationCurve cv;
  [SerializeField] TrailRenderer trailA;
  [SerializeField] TrailRenderer trailB;

  void Start() {
    transform.parent = unit.gameObject.transform;
    transform.localPosition = Vector3.zero;
    transform.localRotation = Quaternion.identity;

    // Both trails get the same time, 1 - t, on each step, so they shorten together over
    // durationTime.
    MTask.Run(this, 0, durationTime, t => {
      trailA.time = trailB.time = 1 - t;
    }, () => {
    });
  }
}
public class AmpTKit : GModel {
}
/// <summary>
/// One shared pair of event hubs; every GModel reaches the game hub through its Eve property.
/// </summary>
public static class BroadCastMsg {
  static GameEventSystem _eve = new GameEventSystem();
  static MetaEventSystem _meta = new MetaEventSystem();

  public static GameEventSystem Eve { get { return _eve; } }
  public static MetaEventSystem EMeta { get { return _meta; } }
}

public class MetaEventSystem {
  public MEvent PlayerInfo = new MEvent();
  public MEvent<int> RewardMissionGetStar = new MEvent<int>();
  public MEvent<int> RewardPlayerGetLevel = new MEvent<int>();
}

public class EntityEventData {
  public uint unitGUID;
  public netbuf_s nbuf;
}

public class StartGameEventData {
  public string dstIP;
  public ushort dstPort;
}

public class AimCrossActiveData {
  public Vector3 aimPoint;
  public CEntity entity;
}

public class WavesInfoData {
  public int waveNum;
  // текущее количество живых врагов (может быть меньше или равно enemyMaxCount). 
  public int enemyCount;
}

public class MissionCompleteData {
  public Boolean isVictory;
}

public class HudMsgData {
  public string msgText = string.Empty;
  public int visibleTime;
  // 0 - ничего, 1 - сообщения солдаты, 2 - сообщения сервера
  public int channel;
}
public class HudBattleLogMsgData {
  public int actionId;
  public string srcName;
  public string dstName;
  public eTeam srcTeam;
  public eTeam dstTeam;
}

public class SyncItemData {
  public byte typeId;
  public string jsonData;
}

public class HudChangeItemInSlot {
  public int slotNum;
  public Items.UItem item;
}

[Serializable]
public class HUDConfigData {
  public Boolean ledderEnable;
  public Boolean coinEnable;
}

/// <summary>
/// Holds named events only. Game-wide events sit at the top, with HUD and UI events grouped in the
/// nested buses.
/// </summary>
public class GameEventSystem {
  public HUDBus HUD = new HUDBus();

  public MEvent<bool> ConsoleActivate = new MEvent<bool>();

  public MEvent<WavesInfoData> EnterLobbyScene = new MEvent<WavesInfoData>();
  public MEvent<int> MissionStart = new MEvent<int>();
  public MEvent MissionComplete = new MEvent();
  public MEvent MissionVictory = new MEvent();
  public MEvent Exit2Lobby = new MEvent();
  public MEvent ChangeGameOptions = new MEvent();
  public MEvent<string> PlayerChangeName = new MEvent<string>();

  public UIBus UI = new UIBus();

  public class HUDBus {
    public MEvent<HudMsgData> Message = new MEvent<HudMsgData>();
    public MEvent<HudBattleLogMsgData> BattleLog = new MEvent<HudBattleLogMsgData>();
    public MEvent<WavesInfoData> WavesInfo = new MEvent<WavesInfoData>();
    public MEvent<HUDConfigData> ChangeConfig = new MEvent<HUDConfigData>();
    public MEvent<Boolean> ChangeTargetInAim = new MEvent<bool>();
  }

  public class UIBus {
    public MEvent EmptyClick = new MEvent();
    public MEvent PreOpenWindow = new MEvent();
    public MEvent ButtonClick = new MEvent();
    public MEvent GetReward = new MEvent();
  }
}

/// <summary>
/// Base for scene components, giving them the shared event hub and the constants loaded by G.
/// </summary>
public class GModel : MonoBehaviour {
  protected GameEventSystem Eve { get { return BroadCastMsg.Eve; } }
  protected Stage.GameConst gameConst { get { return G.gameConst; } }
}

static class CommonExt {
  /// <summary>
  /// Writes three floats, 12 bytes, in x, y, z order; ReadVector reads them back in the same order.
  /// </summary>
  public static void WriteVector(this NetPacket p, Vector3 vec) {
    p.addFloat(vec.x);
    p.addFloat(vec.y);
    p.addFloat(vec.z);
  }
  public static Vector3 ReadVector(this NetPacket p, Vector3 vec) {
    float x = p.getFloat();
    float y = p.getFloat();
    float z = p.getFloat();
    return new Vector3(x, y, z);
  }

  public static void Reset(this Transform transform) {
    transform.localPosition = Vector3.zero;
    transform.localRotation = Quaternion.identity;
    transform.localScale = Vector3.one;
  }

  /// <summary>
  /// At each level, Find is tried on the direct children before descending, depth first. A direct
  /// match under the parent therefore wins over a deeper one.
  /// </summary>
  public static Transform FindChildByRecursion(this Transform aParent, string aName) {
    if (aParent == null) return null;
    var result = aParent.Find(aName);
    if (result != null)
      return result;
    foreach (Transform child in aParent) {
      result = FindChildByRecursion(child, aName);
      if (result != null)
        return result;
    }
    return null;
  }

  /// <summary>
  /// Returns null when the root itself is untagged. Otherwise it returns the matching descendants;
  /// the root is never included.
  /// </summary>
  public static GameObject[] FindChildByTagRecursion(this GameObject gameObject, string aTag) {
    if (gameObject.tag == "Untagged") return null;
    var matches = new List<GameObject>();
    AddAscendants(gameObject, matches, aTag);
    return matches.ToArray();
  }

  private static void AddAscendants(GameObject gameObject, List<GameObject> matches, string originalTag) {
    foreach (Transform child in gameObject.transform) {
      // A matching child is added and its own subtree is not searched, so matches nested under a
      // match are not collected.
      if (child.tag == originalTag) {
        matches.Add(child.gameObject);
      } else {
        AddAscendants(child.gameObject, matches, originalTag);
      }
    }
  }

  public static void SetGameLayerRecursive(this GameObject _go, int _layer) {
    _go.layer = _layer;
    foreach (Transform child in _go.transform) {
      child.gameObject.layer = _layer;
      // GetComponentInChildren<Transform> includes the child's own Transform, so this is true for
      // every child and the whole tree gets the layer.
      if (child.GetComponentInChildren<Transform>() != null) {
        SetGameLayerRecursive(child.gameObject, _layer);
      }
    }
  }
}
[Serializable]
public static class G {

  public static Stage.GameConst gameConst;

  public static float svPing = 200; // это пинг до сервера. на клиенте не применимо
  public const float kFixedDeltaTime = 0.05f; // это время ожидания для тика
  public const float kTickRate = 20f; // серверные тики в секунду, c каким интервалом сервер просыпается и считает
  public static int svFrame = 0; // текущий тик (начиная с сервера)
  /// <summary>
  /// Server time in seconds from the tick count: frame 200 gives 200 * 0.05 = 10 s.
  /// </summary>
  public static float svFixedTime { get { return svFrame * kFixedDeltaTime; } }
  public static MEvent svFixedUpdate = new MEvent();
  public static int dg_MaxPacketSize;
  public static int dg_AvgPacketSize;
  public static Boolean dg_VisCursorLine = false;

  public static MissionCompleteMsg missionResult = new MissionCompleteMsg();

  public static int localeNum = 0;
  public static string missionAddressURL = "127.0.0.1:" + LOCAL_MISSION_PORT;

  public const int LOCAL_LOBBY_PORT = 25080;
  public const int LOCAL_MISSION_PORT = 25050;

  public static bool lobbyOpened = false;
  public static bool lobbyOnceStarted = false;

  /// <summary>
  /// Restores the same values the fields start with.
  /// </summary>
  public static void ResetServerTime() {
    svFrame = 0;
    svPing = 200;
  }

  /// <summary>
  /// Scale from the current screen to a 1600 by 1000 reference: an 800-wide screen gives 2.
  /// </summary>
  public static float screenXMul { get { return 1600f / Screen.width; } }
  public static float screenYMul { get { return 1000f / Screen.height; } }

  public static bool mapShowIPLGizmos = true;
  public static bool needAppUpdate = false;
  public static bool runInPlayMode = false;

  public const int TARGET_FPS = 60;

  /// <summary>
  /// Runs on first use of G, so gameConst is loaded from Resources before any member of G is read.
  /// </summary>
  static G() {
    gameConst = Resources.Load<Stage.GameConst>("GameConst");
  }
}
/// <summary>
/// RenderCam draws into a half-resolution texture with point filtering. OnRenderImage on the camera
/// this component sits on then blits that texture to the screen, giving a pixelated upscale.
/// </summary>
public class CameraRT2Screen : MonoBehaviour {
  public Camera RenderCam = null;
  public RenderTexture srcRT = null;

  void Start() {
    // Просим, чтоб нас рендерили в текстуру
    srcRT = new RenderTexture(Screen.width / 2, Screen.height / 2, 24, RenderTextureFormat.ARGB32);
    srcRT.filterMode = FilterMode.Point;
    RenderCam.targetTexture = srcRT;
  }

  void OnDestroy() {
    Destroy(srcRT);
  }

  void OnRenderImage(RenderTexture src, RenderTexture dst) {
    Graphics.Blit(srcRT, dst);
  }
}
