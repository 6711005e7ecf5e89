/*
 * Unit tests for Stage-side helpers, driven one engine frame at a time through EngineHost. Covers
 * Rc's packing of vectors, angles and times into a netbuf_s, the log and gizmo parsers reading
 * such buffers, and EntityManager's lookups and packet handling. Also covers MEvent firing,
 * PathBuilder's one-at-a-time rebuild, CrossTest's contact time, spell visuals and a few scene
 * components. Reflection helpers reach the components' private fields, Frames advances time at 60
 * frames a second, and Console2 captures what parsers print.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Animations;
using Xunit;

public class HelperTests : StageSandbox
{
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
    /// <summary>
    /// The field is looked up on the runtime type, including non-public instance fields. A wrong
    /// name gives null from GetField and fails on GetValue or SetValue.
    /// </summary>
    static T Get<T>(object o, string f) => (T)o.GetType().GetField(f, Any).GetValue(o);
    static void Set(object o, string f, object v) => o.GetType().GetField(f, Any).SetValue(o, v);
    /// <summary>
    /// Steps while the float total stays below seconds, so Frames(1f) runs about 60 frames, and
    /// rounding can add one more.
    /// </summary>
    static void Frames(float seconds) { for (float t = 0; t < seconds; t += 1 / 60f) EngineHost.RunFrame(1 / 60f); }

    /// <summary>
    /// Both Out and Error go to one writer, and the finally block restores them even if the action
    /// throws. In that case the captured text is lost with the exception.
    /// </summary>
    static string Console2(Action a)
    {
        var (o, e, w) = (Console.Out, Console.Error, new StringWriter());
        Console.SetOut(w); Console.SetError(w);
        try { a(); } finally { Console.SetOut(o); Console.SetError(e); }
        return w.ToString();
    }

    static netbuf_s Buf(Action<netbuf_s> write) { var b = new netbuf_s(); write(b); return b; }

    [Fact]
    public void Rc_packs_vectors_angles_and_times()
    {
        var b = Buf(n => { Rc.WRITE_VEC3(n, new Vector3(1.5f, -2f, 10.25f)); Rc.WRITE_VEC_XZ(n, new Vector3(3f, 9f, -4f));
                           Rc.WRITE_ROT16(n, 90); Rc.WRITE_ROT8(n, 90); Rc.WRITE_TIME_FRAME_TICK_16(n, 0.12f); });
        Assert.Equal(new Vector3(1.5f, -2f, 10.25f), Rc.READ_VEC3(b));
        // WRITE_VEC_XZ keeps only x and z, so y reads back as 0.
        Assert.Equal(new Vector3(3f, 0f, -4f), Rc.READ_VEC_XZ(b));
        Assert.Equal(90f, Rc.READ_ROT16(b));
        Assert.Equal(90f, Rc.READ_ROT8(b));
        // A time written as 0.12 reads back as 0.15, so the 16-bit tick is coarser than the input.
        // The reader takes the raw ushort from getUShort, not from the buffer.
        Assert.Equal(0.15f, Rc.READ_TIME_FRAME_TICK_16(b.getUShort()), 4);
        // The reader position matches the length, so every written byte was consumed.
        Assert.Equal(b.length, b.reader);
    }

    [Fact]
    public void Rc_range_edges_and_wrap()
    {
        // The whole ushort range packs: -32 up to just under 96, angles past 180, up to 65535 ticks.
        var b = Buf(n => { Rc.WRITE_VEC3(n, new Vector3(-32f, 95.99f, 96f)); Rc.WRITE_ROT16(n, 270); Rc.WRITE_ROT16(n, -720.5f);
                           Rc.WRITE_ROT8(n, -90); Rc.WRITE_TIME_FRAME_TICK_16(n, 3000f); });
        var v = Rc.READ_VEC3(b);
        Assert.Equal(-32f, v.x);
        Assert.Equal(95.99f, v.y, 2);
        Assert.Equal(-32f, v.z);                         // 96 wraps to the bottom of the range
        Assert.Equal(270f, Rc.READ_ROT16(b));
        // -720.5 plus three full turns is 359.5, which reads back within one 16-bit step.
        Assert.InRange(Rc.READ_ROT16(b), 359.49f, 359.51f);   // 360/65536 steps
        // The 8-bit angle also wraps: -90 reads back as 270.
        Assert.Equal(270f, Rc.READ_ROT8(b));
        Assert.Equal(3000f, Rc.READ_TIME_FRAME_TICK_16(b.getUShort()), 2);
        Assert.Equal(8, Rc.ToFlag(3));
        // A C# int shift uses only the low 5 bits of the count, so 35 acts as 3 and 1 << 3 is 8.
        Assert.Equal(8, Rc.ToFlag(35));                  // shift count wraps at 32
        // A zero byte is appended after the characters.
        Assert.Equal(new byte[] { 97, 98, 0 }, Rc.String2Bytes("ab"));
    }

    [Fact]
    public void LogParser_routes_records_and_throws_on_unknown()
    {
        // Each record is a type byte followed by a string, and warnings are printed with a
        // "Warning: " prefix.
        var b = Buf(n => { n.addByte(HSTC.DEBUG_LOG); n.addStr("hello"); n.addByte(HSTC.WARNING_LOG); n.addStr("careful"); });
        var log = Console2(() => LogParser.Parse(b));
        Assert.Contains("hello", log);
        Assert.Contains("Warning: careful", log);
        Assert.Equal(b.length, b.reader);
        // Type byte 9 has no handler, and the lookup raises KeyNotFoundException rather than
        // skipping the record.
        Assert.Throws<KeyNotFoundException>(() => LogParser.Parse(Buf(n => { n.addByte(9); n.addStr("x"); })));
    }

    [Fact]
    public void GizmosParser_reads_points_and_stops_on_unknown_command()
    {
        // Two point records, each command byte 0 followed by four floats.
        var b = Buf(n => { for (int i = 0; i < 2; i++) { n.addByte(0); for (int f = 0; f < 4; f++) n.addFloat(f); } });
        GizmosParser.Parse(b);
        Assert.Equal(b.length, b.reader);
        var bad = Buf(n => { n.addByte(0); for (int f = 0; f < 4; f++) n.addFloat(f); n.addByte(7); n.addInt(1); n.addByte(0); });
        Assert.Contains("unknown command: 7", Console2(() => GizmosParser.Parse(bad)));
        // One point takes 1 + 4×4 = 17 bytes, and the unknown command byte makes 18. Parsing stops
        // right after that byte and leaves the int and the last byte unread.
        Assert.Equal(18, bad.reader);
    }

    /// <summary>
    /// Counts Create calls and returns a UPlayer for PLAYER and a UItem for every other type.
    /// </summary>
    class Factory : IEntityFactory
    {
        public int made;
        public CEntity Create(eType t, int entry) { made++; return t == eType.PLAYER ? new GameObject("p").AddComponent<UPlayer>() : new GameObject("i").AddComponent<Items.UItem>(); }
    }

    [Fact]
    public void EntityManager_keeps_lists_by_guid_index_and_type()
    {
        var f = new Factory();
        var em = EntityManager.Inst = new EntityManager(f);
        var pg = new ObjectGuid(eType.PLAYER, 5);
        var p = em.EntityCreate(eType.PLAYER, 1, pg, em.getNetIndexFromPool());
        em.EntityCreate(eType.ITEM, 2, new ObjectGuid(eType.ITEM, 6), em.getNetIndexFromPool());
        Assert.Same(p, EntityManager.Get<UPlayer>(pg));
        Assert.Null(EntityManager.Get<Items.UItem>(pg));
        Assert.Single(EntityManager.GetListByType<UPlayer>());
        Assert.Equal(2, EntityManager.GetListByType<CEntity>().Count);

        // The delete names index 1023 and removes p, so 1023 is the first index the pool handed
        // out.
        var del = new NetPacket(eOpcode.ENTITY_DELETE); del.addNetIndex(1023);
        em.PacketHandler(del);
        // One frame has to run before the destroy completes. Assert.False(p) then relies on
        // Unity's bool conversion reporting a destroyed object as false.
        EngineHost.RunFrame(1 / 60f);
        Assert.Null(EntityManager.Get<UPlayer>(pg));
        Assert.False(p);

        var create = new NetPacket(eOpcode.ENTITY_CREATE);
        // The create packet holds the net index, a byte, the guid, another byte and the entry 2.
        create.addNetIndex(7); create.addByte(0); create.addGUID(new ObjectGuid(eType.ITEM, 8)); create.addByte(0); create.addInt(2);
        var update = new NetPacket(eOpcode.ENTITY_FIELDS_UPDATE);
        update.addNetIndex(7);
        var starts = 0;
        em.OnEntityStart.AddListener(new GameObject("listener"), e => starts++);
        // A FRAME_COMPLETE follows each packet, and Rig.Read turns each written packet into one
        // that can be read.
        foreach (var pkt in new[] { create, new NetPacket(eOpcode.FRAME_COMPLETE), update, new NetPacket(eOpcode.FRAME_COMPLETE) })
            em.PacketHandler(Rig.Read(pkt));
        Assert.Equal(1, starts);                    // the start is told once, not again on the update
    }

    [Fact]
    public void EntityManager_rejects_duplicates_before_creating()
    {
        var f = new Factory();
        var em = new EntityManager(f);
        em.EntityCreate(eType.ITEM, 2, new ObjectGuid(eType.ITEM, 6), 10);
        // A second guid 6 is refused with a message mentioning the guid, and a reused index 10
        // with one ending in "newIndex: 10".
        Assert.Contains("guid", Assert.Throws<CCExeption>(() => em.EntityCreate(eType.ITEM, 2, new ObjectGuid(eType.ITEM, 6), 11)).Message);
        Assert.EndsWith("newIndex: 10", Assert.Throws<CCExeption>(() => em.EntityCreate(eType.ITEM, 2, new ObjectGuid(eType.ITEM, 7), 10)).Message);
        Assert.Throws<CCExeption>(() => em.EntityCreate(eType.ITEM, 2, new ObjectGuid(eType.ITEM, 8), -1));
        // The factory ran once, so the refused calls before this point were rejected before
        // anything was created.
        Assert.Equal(1, f.made);
        Assert.Contains("type missmach", Assert.Throws<CCExeption>(() => em.EntityCreate(eType.UNIT, 2, new ObjectGuid(eType.UNIT, 9), 12)).Message);
    }

    [Fact]
    public void MEvent_handler_may_remove_all_listeners_while_it_fires()
    {
        var ev = new MEvent<int>();
        var (a, b) = (new GameObject("a"), new GameObject("b"));
        var got = new List<string>();
        ev.AddListener(a, x => { got.Add("a" + x); ev.RemoveAllListeners(); });
        ev.AddListener(b, x => got.Add("b" + x));
        // Listener a clears the list during the first fire, so b never runs and the second fire
        // calls no one.
        ev.FireEvent(1);                            // b is removed before its turn
        ev.FireEvent(2);
        Assert.Equal(new[] { "a1" }, got);
    }

    [Fact]
    public void PathBuilder_rebuilds_one_at_a_time_and_a_cut_short_rebuild_frees_the_others()
    {
        // The first frame starts the new components. needRebuild is then set, so the second frame
        // is the one that acts on it.
        static PathBuilder Builder()
        {
            var go = new GameObject("nav");
            go.AddComponent<Unity.AI.Navigation.NavMeshSurface>();
            var b = go.AddComponent<PathBuilder>();
            EngineHost.RunFrame(1 / 60f);
            b.needRebuild = true;
            EngineHost.RunFrame(1 / 60f);
            return b;
        }
        var a = Builder();
        Assert.False(a.needRebuild);                // a rebuilds
        a.gameObject.SetActive(false);              // a scene change, say, cuts it short
        var b = Builder();
        Assert.False(b.needRebuild);                // so b may rebuild
        a.gameObject.SetActive(true);
        Assert.True(a.needRebuild);                 // and a asks again
    }

    /// <summary>
    /// A starts at the origin, and B is placed and turned by yaw so that it moves along its facing.
    /// Both radii are 0.5, so contact happens at a centre distance of 1. One frame lets CrossTest
    /// compute isCollide and tq.
    /// </summary>
    static CrossTest Cross(Vector3 bPos, float bYaw, float bspeed, float aspeed = 1)
    {
        var b = new GameObject("B").transform;
        b.position = bPos; b.rotation = Quaternion.Euler(0, bYaw, 0);
        var a = new GameObject("A").AddComponent<CrossTest>();
        a.B = b; a.aspeed = aspeed; a.bspeed = bspeed; a.ar = a.br = 0.5f;
        EngineHost.RunFrame(1 / 60f);
        return a;
    }

    [Fact]
    public void CrossTest_finds_first_contact_time()
    {
        var c = Cross(new Vector3(0, 0, 10), 180, 1);          // head-on, gap 9 closing at 2
        Assert.True(Get<bool>(c, "isCollide"));
        // The gap is the distance of 10 less the radii sum of 1.
        Assert.Equal(4.5f, Get<float>(c, "tq"), 3);
    }

    [Theory]
    [InlineData(0, 0, 10, 0, 2, false, 0)]                     // b runs away faster: contact lies in the past
    [InlineData(5, 0, 10, 180, 1, false, 0)]                   // passes by: no root
    [InlineData(0, 0, 0.5f, 180, 1, true, 0)]                  // overlapping now and closing: clamps to 0
    [InlineData(0, 0, 0.5f, 0, 1, true, 0)]                    // same velocity, overlapping
    [InlineData(0, 0, 3, 0, 1, false, 0)]                      // same velocity, apart
    public void CrossTest_cases(float x, float y, float z, float yaw, float bspeed, bool hit, float tq)
    {
        // Yaw 0 sends B the same way as A, and yaw 180 sends it toward A.
        var c = Cross(new Vector3(x, y, z), yaw, bspeed);
        Assert.Equal(hit, Get<bool>(c, "isCollide"));
        Assert.Equal(tq, Get<float>(c, "tq"), 3);
    }

    static UPlayer Unit() => new GameObject("unit").AddComponent<UPlayer>();

    [Fact]
    public void BlueShield_attaches_to_unit_and_grows_back()
    {
        var u = Unit();
        var s = new GameObject("shield").AddComponent<BlueShield>();
        s.transform.localScale = new Vector3(2, 2, 2);
        s.Init(new Config.SpellProto(), u, 5);
        Frames(1f);
        Assert.Same(u.transform, s.transform.parent);
        // After a second the shield is under the unit and back at its starting scale of 2.
        Assert.Equal(new Vector3(2, 2, 2), s.transform.localScale);
        // Assert.Throws needs exactly Exception, and missing proto and unit make Init throw it.
        Assert.Throws<Exception>(() => new GameObject("x").AddComponent<BlueShield>().Init(null, null, 1));
    }

    [Fact]
    public void Wrest_fades_trails_over_its_duration()
    {
        var u = Unit();
        var w = new GameObject("wrest").AddComponent<Wrest>();
        var ta = w.gameObject.AddComponent<TrailRenderer>();
        var tb = new GameObject("tb").AddComponent<TrailRenderer>();
        Set(w, "trailA", ta); Set(w, "trailB", tb);
        w.Init(new Config.SpellProto(), u, 0.5f);
        Frames(0.25f);
        // A quarter of a second into the 0.5 duration the trail time is still near 0.5, and it
        // falls to about 0 by the end.
        Assert.InRange(ta.time, 0.4f, 0.6f);
        Frames(0.4f);
        Assert.InRange(ta.time, 0f, 0.05f);
        Assert.Equal(ta.time, tb.time);
        Assert.Same(u.transform, w.transform.parent);
    }

    [Fact]
    public void OptDisableShadows_turns_shadows_off_only_when_opted_out()
    {
        // A fresh SaveBox state. While opt_shadows keeps its loaded value, the light keeps Soft
        // shadows.
        SaveBox.Load("", true);
        var l = new GameObject("l").AddComponent<Light>();
        l.shadows = LightShadows.Soft;
        SFn.OptDisableShadows();
        Assert.Equal(LightShadows.Soft, l.shadows);
        SaveBox.inst.opt_shadows = false;
        SFn.OptDisableShadows();
        Assert.Equal(LightShadows.None, l.shadows);
    }

    [Fact]
    public void WeaponPlaceSelector_aims_tagged_hand_bones_and_skips_missing_ones()
    {
        var root = new GameObject("root") { tag = "Player" };
        var bone = new GameObject("lbone") { tag = "LeftHandBone" };
        bone.transform.SetParent(root.transform, false);
        var aim = bone.AddComponent<AimConstraint>();
        var sel = new GameObject("sel").AddComponent<WeaponPlaceSelector>();
        sel.transform.SetParent(root.transform, false);
        var lh = new GameObject("lh").transform;
        Set(sel, "leftHandHandler", lh);
        // The selector finds the tagged LeftHandBone under the Player-tagged root and binds the
        // aim constraint's first source to leftHandHandler with weight 1.
        sel.FindAndAttachHands(Unit());                      // no RightHandBone: skipped
        Assert.Same(lh, aim.GetSource(0).sourceTransform);
        Assert.Equal(1f, aim.GetSource(0).weight);
    }

    [Fact]
    public void WeaponContainerFps_moves_weapon_layer_and_drives_animator()
    {
        var c = new GameObject("fps") { layer = 9 }.AddComponent<Stage.WeaponContainerFps>();
        var anim = c.gameObject.AddComponent<Animator>();
        Set(c, "_anima", anim);
        var weapon = new GameObject("gun").AddComponent<Items.UItem>();
        new GameObject("barrel").transform.SetParent(weapon.transform, false);
        var u = Unit();
        c.AttachWeapon(u, weapon);
        // The container's layer 9 is copied to the weapon and to its child barrel.
        Assert.Equal(9, weapon.gameObject.layer);
        Assert.Equal(9, weapon.transform.GetChild(0).gameObject.layer);
        u.idleWalkRunValue.Value = 0.7f;
        // Setting the unit's idleWalkRunValue reaches the Animator's IdleWalkRun float without
        // another frame.
        Assert.Equal(0.7f, anim.GetFloat("IdleWalkRun"));
    }

    [Fact]
    public void BattleScenarioClient_fires_sell_price_and_skips_unknown()
    {
        var client = new BattleScenarioClient();
        Vector2Int got = default;
        client.SellItemPrice.AddListener(new GameObject("hud"), v => got = v);
        // The price packet is a byte followed by an int, and they arrive as x and y of the
        // Vector2Int.
        var p = new NetPacket(eOpcode.SMSG_ITEM_SELL_PRICE); p.addByte(3); p.addInt(250);
        client.Parse(p);
        Assert.Equal(new Vector2Int(3, 250), got);
        // An opcode the client has no case for is printed as "skip cmd" instead of throwing.
        Assert.Contains("skip cmd", Console2(() => client.Parse(new NetPacket(eOpcode.CMSG_ITEM_SELL))));
    }
}
