/*
 * Drives the stage HUD widgets through the sandbox frame loop and checks what each one shows. The
 * constructor resets the shared singletons each test touches: world client, socket, current-player
 * property, and game constants with team and heal colours. It also places a main camera at z =
 * -10, which the projection and behind-camera cases depend on. Widgets are built on inactive
 * objects, their private fields are filled by reflection, and only then are they activated, so
 * their awake code sees the wiring. Tests feed them through the player property, field-change
 * events, broadcasts, parsed packets or simulated input, advance 1/60 s frames and read results
 * back through private fields.
 */
using System.Collections.Generic;
using System.Linq;
using Items;
using Stage;
using Stage.UI;
using StageUI;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HudTests : StageSandbox
{
    /// <summary>
    /// The blue team colour, written into GameConst and also used as the expected colour in
    /// assertions, so both sides compare the same value.
    /// </summary>
    static readonly Color Blue = new Color(0, 0, 1, 1);
    public HudTests()
    {
        WorldClient.Inst = new WorldClient();
        FakeSocket.Inst = new FakeSocket();
        Player.InstRx = new ReactiveProperty<UPlayer>();
        G.gameConst = ScriptableObject.CreateInstance<GameConst>();
        G.gameConst.redTeamColor = Color.red;
        G.gameConst.bluTeamColor = Blue;
        G.gameConst.healInfoColor = Color.green;
        // The new object has no rotation, so the camera faces +z. The origin lands at the centre
        // of the view, and z = -30 is 20 units behind the camera.
        var cam = new GameObject("cam") { tag = "MainCamera" };
        cam.AddComponent<Camera>();
        cam.transform.position = new Vector3(0, 0, -10);
    }

    /// <summary>
    /// Builds a component to serve as a prefab. It is wired while inactive, registered under a
    /// fresh 'test/&lt;guid&gt;' path so repeated calls never share an entry, then activated. It
    /// has no parent, so it never appears among the children of the panel or log under test.
    /// </summary>
    static T Prefab<T>(params (string, object)[] fields) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        var c = go.AddComponent<T>();
        Rig.Set(c, fields);
        Resources.Register("test/" + System.Guid.NewGuid(), go);
        go.SetActive(true);
        return c;
    }

    /// <summary>
    /// Like Rig.Make, but the companion component C (a CanvasGroup, Button or RectTransform) is
    /// added first, so T already finds it when activation wakes it. No parent is set.
    /// </summary>
    static T With<T, C>(params (string, object)[] fields) where T : Component where C : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        go.AddComponent<C>();
        var c = go.AddComponent<T>();
        Rig.Set(c, fields);
        go.SetActive(true);
        return c;
    }

    /// <summary>
    /// Reads a non-public instance field by name. Private fields of base classes are not found,
    /// since base types are not walked as Rig.Set does. The cast must match the stored type or it
    /// throws.
    /// </summary>
    static T Get<T>(object o, string field) => (T)o.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(o);

    /// <summary>
    /// Gives a player with 100 max health and 50 max mana. For example, Unit(40, 10) should read
    /// '40 / 100' and '10 / 50' in the player info. It comes from Rig.Player, so it is inactive
    /// with active slot 2.
    /// </summary>
    static UPlayer Unit(int health, int mana)
    {
        var p = Rig.Player(2);
        p.ds.HealthMax = 100; p.ds.Health = health; p.ds.ManaMax = 50; p.ds.Mana = mana;
        return p;
    }

    /// <summary>
    /// A HealthBar under parent whose fill, previous-value fill, value text and skull icon are each
    /// a separate child of that parent.
    /// </summary>
    static HealthBar Health(Component parent) => Rig.Make<HealthBar>(parent, ("_bar", Rig.Child<RectTransform>(parent)),
        ("_barPrev", Rig.Child<RectTransform>(parent)), ("textHpValue", Rig.Child<TextMeshProUGUI>(parent)), ("imgSkull", Rig.Child<RectTransform>(parent)));
    static ManaBar Mana(Component parent) => Rig.Make<ManaBar>(parent, ("_bar", Rig.Child<RectTransform>(parent)), ("textBarValue", Rig.Child<TextMeshProUGUI>(parent)));
    /// <summary>
    /// These read the value labels the two bars write to.
    /// </summary>
    static string HpText(HealthBar b) => Get<TMP_Text>(b, "textHpValue").text;
    static string MpText(ManaBar b) => Get<TMP_Text>(b, "textBarValue").text;

    [Fact]
    public void Belt_slots_show_plates_highlight_the_active_one_and_log_pickups()
    {
        // The plate prefab is a Button with an Outline for the highlight, two Texts and a
        // RectTransform. The tests read the second child's Text as the slot name.
        var root = Rig.Child<RectTransform>(null);
        var plate = Rig.Make<Button>(root);
        plate.gameObject.AddComponent<Outline>();
        Rig.Child<Text>(plate); Rig.Child<Text>(plate); Rig.Child<RectTransform>(plate);
        // The bag slot is separate from the belt plates and is highlighted through its own
        // Outline.
        var sack = Rig.Make<Button>(root);
        sack.gameObject.AddComponent<Outline>();
        var log = Rig.Child<TextMeshProUGUI>(root);
        var hud = Rig.Make<HudBeltItemSlots>(root, ("_sackSlot", sack.gameObject), ("_slotPrefab", plate.transform), ("_txtItemDropPickLog", log));
        // These are the plates the widget builds. In what follows, plate i stands for belt
        // position i + 2: plate 1 shows slot 3, and clicking plate 2 sends 4.
        var plates = Get<List<Transform>>(hud, "_slots");

        var p = Rig.Player(2);
        // With a maximum of 4, plates 0 to 2 (positions 2 to 4) are expected to be shown and plate
        // 3 hidden.
        p.ds.MaxBeltSlot = 4;
        // Position 3 holds item 5 of entry 4, which plate 1 names 'Apple'.
        p.SlotsRx[3] = new ItemProtoInfo(new ObjectGuid(eType.ITEM, 5), dbc.GetItem(4), 1);
        Player.SetPlayer(p);
        // The reactive values are pushed after SetPlayer, so they reach a widget already bound to
        // this player.
        p.MaxBeltSlotRx.Value = 4;
        p.ActiveSlotRx.Value = 3;
        Assert.Equal(new[] { true, true, true, false }, plates.Take(4).Select(t => t.gameObject.activeSelf));
        Assert.Equal(new[] { "Empty", "Apple" }, plates.Take(2).Select(t => t.GetChild(1).GetComponent<Text>().text));
        // Only the plate of active position 3 (plate 1) is outlined.
        Assert.Equal(new[] { false, true, false }, plates.Take(3).Select(t => t.GetComponent<Outline>().enabled));
        // Position 1 is the bag slot: the sack lights up and plate 1 loses its outline.
        p.ActiveSlotRx.Value = 1;
        Assert.True(sack.GetComponent<Outline>().enabled);
        Assert.False(plates[1].GetComponent<Outline>().enabled);
        p.SlotsRx[3] = null;
        Assert.Equal("Empty", plates[1].GetChild(1).GetComponent<Text>().text);

        // 120 frames at 1/60 s each is 2 s, letting the first pop-in finish before the rebuild.
        Rig.Frames(120);
        p.MaxBeltSlotRx.Value = 5;                                     // a rebuild pops the plates in as fast as the first
        Rig.Frames(90);
        // 90 frames (1.5 s) is enough for every shown plate to be back at full scale.
        Assert.All(plates.Take(4), t => Assert.Equal(Vector3.one, t.localScale));

        plates[2].GetComponent<Button>().onClick.Invoke();             // plate 3 is position 4
        // Exactly one packet is queued, and its first byte is the belt position.
        Assert.Equal(4, Rig.Read(Rig.Sent().Single()).getByte());

        // A pickup log for entry 4 (the apple) with a second int of 0. Rig.Read rewinds it, so the
        // same packet is parsed again under the drop opcode.
        var pkt = new NetPacket(eOpcode.SMSG_ITEM_LOG_PICKUP);
        pkt.addInt(4); pkt.addInt(0);
        BattleScenarioClient.Inst.Parse(Rig.Read(pkt));
        Assert.Equal("Store: <b> Apple x1</b>", log.text);
        pkt.cmd = eOpcode.SMSG_ITEM_LOG_DROP;
        BattleScenarioClient.Inst.Parse(Rig.Read(pkt));
        Assert.Equal("Unstore: <b> Apple x1</b>", log.text);
        // 310 frames is about 5.17 s, just past the log's lifetime.
        Rig.Frames(310);
        Assert.False(log.gameObject.activeSelf);                       // gone after 5 s
    }

    [Fact]
    public void Player_info_shows_health_mana_coins_level_and_crown()
    {
        var root = Rig.Child<RectTransform>(null);
        var hb = Health(root); var mb = Mana(root);
        var crown = Rig.Child<Image>(root); var level = Rig.Child<TextMeshProUGUI>(root); var coins = Rig.Child<TextMeshProUGUI>(root);
        var levelPanel = Rig.Child<RectTransform>(root);
        // The widget is built with a CanvasGroup beside it, and every text and panel it writes to
        // is a child of root.
        var info = With<HudPlayerInfo, CanvasGroup>(("healthBarInfo", hb), ("manaBarInfo", mb), ("crownImage", crown), ("textUnitName", Rig.Child<TextMeshProUGUI>(root)),
            ("textLevelValue", level), ("textCoinAmount", coins), ("levelPanel", levelPanel.transform));
        var p = Unit(40, 10);
        p.ds.CoinAmount = 7;
        Player.SetPlayer(p);
        // Player info writes health and mana as 'current / max' and the coins as a bare number.
        Assert.Equal(("40 / 100", "10 / 50", "7"), (HpText(hb), MpText(mb), coins.text));
        // The bar width is health divided by max: 40 / 100 = 0.4.
        Assert.Equal(0.4f, Get<RectTransform>(hb, "_bar").localScale.x, 3);

        // Each field is written first and then announced with FieldChangedFire, which is what the
        // widget is expected to react to.
        p.ds.Health = 0; p.FieldChangedFire(eUnitField.HEALTH);
        p.ds.CoinAmount = 9; p.FieldChangedFire(ePlayerField.COIN_AMOUNT);
        Assert.Equal(("0 / 100", "9"), (HpText(hb), coins.text));

        info.SetLevel(3);
        info.CrownActive(true);
        // 70 frames (about 1.17 s) pass before the level panel and crown are checked.
        Rig.Frames(70);
        Assert.Equal(("3", true, true), (level.text, levelPanel.gameObject.activeSelf, crown.gameObject.activeSelf));
        // Level 0 hides the level panel, and the crown goes off with it.
        info.SetLevel(0);
        info.CrownActive(false);
        Rig.Frames(70);
        Assert.False(levelPanel.gameObject.activeSelf);
        Assert.False(crown.gameObject.activeSelf);
    }

    [Fact]
    public void Player_info_without_max_health_shows_an_empty_bar()
    {
        var root = Rig.Child<RectTransform>(null);
        var hb = Health(root); var mb = Mana(root);
        // Here the level panel is root itself, the parent of both bars.
        With<HudPlayerInfo, CanvasGroup>(("healthBarInfo", hb), ("manaBarInfo", mb), ("crownImage", Rig.Child<Image>(root)), ("textUnitName", Rig.Child<TextMeshProUGUI>(root)),
            ("textLevelValue", Rig.Child<TextMeshProUGUI>(root)), ("textCoinAmount", Rig.Child<TextMeshProUGUI>(root)), ("levelPanel", root.transform));
        var p = Unit(40, 10);
        // Both maxima are zero. Health is expected to show no text and a zero-width bar, rather
        // than any ratio of 40 to 0.
        p.ds.HealthMax = 0; p.ds.ManaMax = 0;
        Player.SetPlayer(p);
        Assert.Equal("", HpText(hb));
        Assert.True(string.IsNullOrEmpty(MpText(mb)));                 // mana is left as it was
        Assert.Equal(0f, Get<RectTransform>(hb, "_bar").localScale.x);
    }

    /// <summary>
    /// Builds a HudUnitInfo wired like the player info but without a coin text. Its bars and texts
    /// are children of root.
    /// </summary>
    HudUnitInfo UnitInfo(Component root)
    {
        var f = new (string, object)[] { ("healthBarInfo", Health(root)), ("manaBarInfo", Mana(root)), ("crownImage", Rig.Child<Image>(root)),
            ("textUnitName", Rig.Child<TextMeshProUGUI>(root)), ("textLevelValue", Rig.Child<TextMeshProUGUI>(root)), ("levelPanel", Rig.Child<RectTransform>(root).transform) };
        return With<HudUnitInfo, CanvasGroup>(f);
    }

    [Fact]
    public void Unit_info_follows_its_unit_and_fades_when_its_time_ends()
    {
        var info = UnitInfo(Rig.Child<RectTransform>(null));
        var unit = Unit(40, 10);
        // Init binds the widget to this unit. Unlike player info, values are bare numbers: '40',
        // not '40 / 100'.
        info.Init(unit);
        // Only the part before '#' is shown, so 'Bob#12' becomes 'Bob'.
        info.SetUnitName("Bob#12");
        var hb = Get<HealthBar>(info, "healthBarInfo");
        Assert.Equal(("40", "10", "Bob"), (HpText(hb), MpText(Get<ManaBar>(info, "manaBarInfo")), Get<TMP_Text>(info, "textUnitName").text));
        // Field-change events from the bound unit keep updating the widget: 40 becomes 25.
        unit.ds.Health = 25; unit.FieldChangedFire(eUnitField.HEALTH);
        Assert.Equal("25", HpText(hb));

        // Shown for 1 s: after 30 frames (0.5 s) it is still fully opaque, and after 70 frames
        // (about 1.17 s) its object is off.
        info.ShowInfo(1f);
        Rig.Frames(30);
        Assert.True(info.gameObject.activeSelf);
        Assert.Equal(1f, info.GetComponent<CanvasGroup>().alpha, 2);
        Rig.Frames(40);
        Assert.False(info.gameObject.activeSelf);

        var own = UnitInfo(Rig.Child<RectTransform>(null));            // the player's own widget stays
        own.Init(unit);
        // No ShowInfo here. After SetAsPlayer, the widget and its health bar are still active 70
        // frames later.
        own.SetAsPlayer();
        Rig.Frames(70);
        Assert.True(own.gameObject.activeSelf);
        Assert.True(Get<HealthBar>(own, "healthBarInfo").gameObject.activeSelf);
    }

    [Fact]
    public void Factory_panel_creates_damage_heal_and_xp_labels()
    {
        // The label prefabs: a damage label with a text and a skill image, and an experience label
        // with a text.
        var dmg = Prefab<HudDamageInfo>();
        Rig.Set(dmg, ("_text", Rig.Child<TextMeshProUGUI>(dmg)), ("_skillImage", Rig.Child<Image>(dmg).transform));
        var xp = Prefab<ExpInfo>();
        Rig.Set(xp, ("textXp", Rig.Child<TextMeshProUGUI>(xp)));
        // Both prefabs live outside the panel, so the panel's children are only the labels it
        // creates.
        var panel = Rig.Make<FactoryInfoPanel>(Rig.Child<RectTransform>(null), ("expInfoPrefab", xp), ("hudDamageInfoPrefab", dmg));
        Player.SetPlayer(Rig.Player(2));

        // Labels are created in the order hurt, heal, xp, and read back in that order. A hurt of
        // 10 shows plain '10', while heal and experience get a '+'.
        panel.CreateDamageInfo(Vector3.zero, 50, 10, false, eStatChange.HURT);
        panel.CreateDamageInfo(Vector3.zero, 50, 7, true, eStatChange.HEAL);
        panel.CreateExpirienceInfo(5);
        var texts = panel.GetComponentsInChildren<TMP_Text>().Select(t => t.text).ToArray();
        Assert.Equal(new[] { "10", "+7", "+5" }, texts);
        // The heal label (child 1) takes GameConst.healInfoColor.
        Assert.Equal(Color.green, panel.transform.GetChild(1).GetComponentInChildren<TMP_Text>().color);
        Rig.Frames(70);
        Assert.Equal(1, panel.transform.childCount);                  // hurt and xp go after 1 s, heal stays 2 s
        Rig.Frames(70);
        Assert.Equal(0, panel.transform.childCount);

        panel.CreateDamageInfo(new Vector3(0, 0, -30), 50, 10, false, eStatChange.HURT);   // behind the camera
        // The camera sits at z = -10 facing +z, so z = -30 is 20 units behind it. The label is
        // gone after a single frame.
        Rig.Frames();
        Assert.Equal(0, panel.transform.childCount);
    }

    [Fact]
    public void Hud_message_shows_the_localized_text_for_its_time()
    {
        var msg = Rig.Make<HudMessage>(null, ("txtHudMessage", Rig.Child<Text>(null)));
        // With no message yet, the widget is hidden within 10 frames.
        Rig.Frames(10);
        Assert.False(msg.gameObject.activeSelf);
        // The broadcast carries the key with its '@'-separated arguments and a visible time of 1
        // s. The text is expected to match what GetFormattedString gives.
        BroadCastMsg.Eve.HUD.Message.FireEvent(new HudMsgData { msgText = "item_sold@Apple@2", visibleTime = 1 });
        Assert.True(msg.gameObject.activeSelf);
        Assert.Equal("Продано Apple за $2", Get<Text>(msg, "txtHudMessage").text);
        Rig.Frames(70);
        Assert.False(msg.gameObject.activeSelf);
    }

    [Fact]
    public void Battle_log_adds_join_and_kill_rows_for_five_seconds()
    {
        // The row prefab holds a slide container, source and target names, and icons for kill,
        // enter and exit.
        var row = Prefab<BattleLogRow>();
        Rig.Set(row, ("slideContainer", Rig.Child<RectTransform>(row).transform), ("txtSrcName", Rig.Child<Text>(row)), ("txtDstName", Rig.Child<Text>(row)),
            ("iconKill", Rig.Child<RectTransform>(row).transform), ("iconEnter", Rig.Child<RectTransform>(row).transform), ("iconExit", Rig.Child<RectTransform>(row).transform));
        var log = Rig.Make<BattleLog>(null, ("battleLogRowPrefab", row));
        // actionId 0 is a join (Ann, red), and actionId 1 is a kill (Bob, blue, of Ann, red).
        BroadCastMsg.Eve.HUD.BattleLog.FireEvent(new HudBattleLogMsgData { actionId = 0, srcName = "Ann", srcTeam = eTeam.RED });
        BroadCastMsg.Eve.HUD.BattleLog.FireEvent(new HudBattleLogMsgData { actionId = 1, srcName = "Bob", dstName = "Ann", srcTeam = eTeam.BLU, dstTeam = eTeam.RED });
        // The newer row is child 0, so rows go in at the top.
        var kill = log.transform.GetChild(0).GetComponent<BattleLogRow>();
        var join = log.transform.GetChild(1).GetComponent<BattleLogRow>();
        // Name colours come from the team colours set in GameConst by the constructor.
        Assert.Equal(("Bob", Blue, "Ann", Color.red), (Get<Text>(kill, "txtSrcName").text, Get<Text>(kill, "txtSrcName").color, Get<Text>(kill, "txtDstName").text, Get<Text>(kill, "txtDstName").color));
        Assert.True(Get<Transform>(kill, "iconKill").gameObject.activeSelf);
        // A join shows only the source name with the enter icon, and the target name object is
        // off.
        Assert.Equal(("Ann", true, false), (Get<Text>(join, "txtSrcName").text, Get<Transform>(join, "iconEnter").gameObject.activeSelf, Get<Text>(join, "txtDstName").gameObject.activeSelf));
        // 310 frames (about 5.17 s) removes every row.
        Rig.Frames(310);
        Assert.Equal(0, log.transform.childCount);
    }

    [Fact]
    public void Waves_info_counts_enemies_and_hides_at_zero_or_255()
    {
        var text = Rig.Child<TextMeshProUGUI>(null);
        // The WavesInfo field holding the label is named textXp.
        Rig.Make<WavesInfo>(null, ("textXp", text));
        Rig.Frames();
        // A count of 3 appears in the label's text.
        BroadCastMsg.Eve.HUD.WavesInfo.FireEvent(new WavesInfoData { enemyCount = 3 });
        Assert.Equal("Враги: 3", text.text);
        // 255 and 0 both clear the text, and 0 does so even right after a real count.
        BroadCastMsg.Eve.HUD.WavesInfo.FireEvent(new WavesInfoData { enemyCount = 255 });
        Assert.Equal("", text.text);
        BroadCastMsg.Eve.HUD.WavesInfo.FireEvent(new WavesInfoData { enemyCount = 3 });
        BroadCastMsg.Eve.HUD.WavesInfo.FireEvent(new WavesInfoData { enemyCount = 0 });
        Assert.Equal("", text.text);
    }

    [Fact]
    public void Ladder_shows_a_row_per_player_and_updates_it_from_later_pages()
    {
        // The row prefab holds a name text, a name background, crown and death icons, and a team
        // colour image.
        var row = Prefab<LadderPlayerRow>();
        Rig.Set(row, ("txtPlayerName", Rig.Child<Text>(row)), ("playerNameBack", Rig.Child<Image>(row)), ("imgCrown", Rig.Child<RectTransform>(row).transform),
            ("imgDie", Rig.Child<RectTransform>(row).transform), ("teamColor", Rig.Child<Image>(row)));
        var ladder = Rig.Make<LadderCrownPanel>(null, ("playerRowPrefab", row));
        var me = Rig.Player(2);
        Player.SetPlayer(me);
        Assert.False(ladder.gameObject.activeSelf);

        // A page lists each team's players as arrays of guid, name, a number and a last value. Ann
        // carries the local player's guid, and Bob has guid 2.
        ladder.ParsePage($"{{\"red\":[[{me.Guid.Value},\"Ann\",5,1]],\"blu\":[[2,\"Bob\",3,0]]}}");
        Assert.True(ladder.gameObject.activeSelf);
        // Sorting by the blue channel of the team colour puts red (0) before blue (1), whatever
        // the child order is.
        var rows = ladder.GetComponentsInChildren<LadderPlayerRow>().OrderBy(r => Get<Image>(r, "teamColor").color.b).ToArray();
        Assert.Equal(new[] { "Ann", "Bob" }, rows.Select(r => Get<Text>(r, "txtPlayerName").text));
        Assert.Equal(new[] { Color.red, Blue }, rows.Select(r => Get<Image>(r, "teamColor").color));
        // A last value of 1 keeps the death icon off (Ann), and 0 shows it (Bob).
        Assert.Equal(new[] { false, true }, rows.Select(r => Get<Transform>(r, "imgDie").gameObject.activeSelf));
        Assert.Equal(new[] { 0.4f, 0.2f }, rows.Select(r => Get<Image>(r, "playerNameBack").color.r));   // the own row is lighter

        // A later page with an empty red list keeps Ann's row. Bob's entry updates his existing
        // row: there is no new child, and his last value of 1 turns the death icon off again.
        ladder.ParsePage("{\"red\":[],\"blu\":[[2,\"Bob\",4,1]]}");
        Assert.Equal(2, ladder.transform.childCount);
        Assert.Equal("Bob", Get<Text>(rows[1], "txtPlayerName").text);
        Assert.False(Get<Transform>(rows[1], "imgDie").gameObject.activeSelf);
    }

    [Fact]
    public void Spell_slot_shows_the_players_spell_and_a_destroyed_one_follows_no_later_player()
    {
        // A full-health caster whose spell slot 0 has an icon and the given mana cost.
        static UPlayer Caster(int cost)
        {
            var p = Unit(100, 50);
            p.spellSlot[0].spellEntry = new Config.SpellProto { SpellIcon = "icon" };
            p.spellSlot[0].manaCost = cost;
            return p;
        }
        var view = With<SpellSlotView, Button>(("spellIcon", Rig.Child<Image>(null)));
        // The view is hidden while there is no player.
        Assert.False(view.gameObject.activeSelf);
        Player.SetPlayer(Caster(7));
        Assert.True(view.gameObject.activeSelf);
        Assert.Equal(7, Get<int>(view, "_manaCost"));
        // Destroy takes effect at the end of the frame, hence the frame before the next player is
        // set.
        Object.Destroy(view.gameObject);
        Rig.Frames();
        // The destroyed view keeps cost 7, so it no longer reacts to player changes.
        Player.SetPlayer(Caster(9));
        Assert.Equal(7, Get<int>(view, "_manaCost"));
    }

    [Fact]
    public void Aim_panel_fires_only_while_it_holds_a_pointer()
    {
        var aim = Rig.Make<XAimFPSInput>(null, ("towerMovePanel", Rig.Child<RectTransform>(null)), ("towerMovePipka", Rig.Child<RectTransform>(null)));
        var fired = new List<bool>();
        // Each fire event is recorded as its bool; one click is expected to give true, then false.
        XAimFPSInput.fireActivateEvent.AddListener(aim, fired.Add);
        // A left mouse click spread over two frames: the button is down for one frame and up for
        // the next.
        void Click() { Input.SetMouseButton(0, true); Rig.Frames(); Input.SetMouseButton(0, false); Rig.Frames(); }
        aim.OnPointerDown(new UnityEngine.EventSystems.PointerEventData(null) { pointerId = -2 });   // the right button, pressed and released
        aim.OnPointerUp(new UnityEngine.EventSystems.PointerEventData(null) { pointerId = -2 });
        // Nothing is held on the panel after the earlier press and release, so this click fires
        // nothing.
        Click();
        Assert.Empty(fired);
        // Pointer -1 (the left button) goes down and is not released. The panel now holds it, and
        // the click fires true, then false.
        aim.OnPointerDown(new UnityEngine.EventSystems.PointerEventData(null) { pointerId = -1 });
        Click();
        Assert.Equal(new[] { true, false }, fired);
    }

    /// <summary>
    /// Builds a CButton with its Button added first and three distinct sprites, so Assert.Same can
    /// tell which sprite the main image shows.
    /// </summary>
    static CButton Btn()
    {
        var go = new GameObject("btn");
        go.SetActive(false);
        go.AddComponent<Button>();
        var b = go.AddComponent<CButton>();
        Rig.Set(b, ("mainImage", Rig.Child<Image>(b)), ("lockIco", Rig.Child<RectTransform>(b).transform), ("btnTitleTMP", Rig.Child<TextMeshProUGUI>(b)),
            ("mainSprite", new Sprite()), ("greenSprite", new Sprite()), ("redSprite", new Sprite()));
        go.SetActive(true);
        return b;
    }

    [Fact]
    public void Ingame_menu_opens_on_escape_and_leaves_for_the_lobby_on_a_second_press()
    {
        // Loads the saved settings, so SaveBox.inst exists for the sound toggle to write into.
        SaveBox.Load();
        var resume = Btn(); var exit = Btn();
        var panel = Rig.Child<RectTransform>(null);
        var toggle = Rig.Child<Toggle>(null);
        var menu = Rig.Make<IngameMenu>(null, ("btnMenu", Rig.Child<Button>(null)), ("panelInGameMune", panel.transform), ("btnResume", resume),
            ("btnExit2Lobby", exit), ("tgl_Sound", toggle));
        string loaded = null;
        // Scene loads are routed to this hook, which records the requested scene name.
        UnityEngine.SceneManagement.SceneManager.SceneBuilder = n => loaded = n;
        int exits = 0, options = 0;
        BroadCastMsg.Eve.Exit2Lobby.AddListener(menu, () => exits++);
        BroadCastMsg.Eve.ChangeGameOptions.AddListener(menu, () => options++);
        // After one frame the menu panel is closed.
        Rig.Frames();
        Assert.False(panel.gameObject.activeSelf);
        Rig.Press(KeyCode.Escape);
        Assert.True(panel.gameObject.activeSelf);
        resume.GetComponent<Button>().onClick.Invoke();
        Assert.False(panel.gameObject.activeSelf);

        // Two toggle changes raise ChangeGameOptions twice and leave sound off.
        toggle.isOn = true; toggle.isOn = false;
        Assert.Equal((false, 2), (SaveBox.inst.opt_sound, options));

        // Escape reopens the menu for the exit path.
        Rig.Press(KeyCode.Escape);
        var sprites = Get<Image>(exit, "mainImage");
        // The first exit click only arms the button, switching its main image to the red sprite.
        // The second click fires Exit2Lobby once and hides the menu.
        exit.GetComponent<Button>().onClick.Invoke();
        Assert.Same(Get<Sprite>(exit, "redSprite"), sprites.sprite);
        Assert.Equal(0, exits);
        exit.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(1, exits);
        Assert.False(menu.gameObject.activeSelf);
        // 200 frames (about 3.33 s) later, the Lobby scene has been requested.
        Rig.Frames(200);
        Assert.Equal("Lobby", loaded);
    }

    [Fact]
    public void Camera_switches_to_the_player_and_the_stage_fades_in()
    {
        var start = Rig.Child<RectTransform>(null);
        var follow = Rig.Child<Unity.Cinemachine.CinemachineCamera>(null);
        // The switcher starts on the fixed start camera, with the follow camera off.
        Rig.Make<CameraSwitcher>(null, ("startCamera", start.transform), ("followSPS", follow));
        var fader = Rig.Child<UIAnimatorCore.UIAnimator>(null);
        var loader = Rig.Child<Image>(null);
        // The fader is expected to stay paused until a player exists.
        Rig.Make<FadeEnterStage>(null, ("fader", fader), ("loader", loader));
        Assert.Equal((true, false, true), (start.gameObject.activeSelf, follow.gameObject.activeSelf, fader.Paused));

        var p = Rig.Player(2);
        // This head transform is what the follow camera is expected to track.
        p.headCamFollow = new GameObject("head").transform;
        Player.SetPlayer(p);
        // Within 10 frames the switch is done: the start camera is off, and the follow camera is
        // on and following the head.
        Rig.Frames(10);
        Assert.Equal((false, true), (start.gameObject.activeSelf, follow.gameObject.activeSelf));
        Assert.Same(p.headCamFollow, follow.Follow);
        // 60 more frames (70 in all, about 1.17 s) unpause the fader and hide the loader.
        Rig.Frames(60);
        Assert.False(fader.Paused);
        Assert.False(loader.gameObject.activeSelf);
    }

    [Fact]
    public void Linked_hud_names_the_focused_container_and_swaps_the_cursor()
    {
        var canvas = Rig.Child<RectTransform>(null);
        // An 800 by 600 canvas, in which a point at the view centre maps to anchored position
        // zero.
        canvas.sizeDelta = new Vector2(800, 600);
        // The title gets a RectTransform before it wakes and reads the canvas rect it is placed
        // in.
        var title = With<LinkedHudItem, RectTransform>(("_canvasRect", canvas), ("_txtItemTitle", Rig.Child<Text>(canvas)));
        Texture2D ico = new Texture2D(), eye = new Texture2D();
        // Two distinct textures let the cursor be compared by reference; a button fills the bt
        // field.
        Rig.Make<LinkedHudCanvas>(null, ("_linkedItemTitlePrefab", title), ("_cursorIco", ico), ("_cursorEyeIco", eye), ("bt", Rig.Child<Button>(null)));
        Rig.Frames();
        // One frame in, the default cursor icon is set.
        Assert.Same(ico, Cursor.texture);

        var p = Rig.Player(2);
        var control = Rig.Control(p);
        // PredictModel is written through its backing field, so the player returns this
        // controller.
        Rig.Set(p, ("<PredictModel>k__BackingField", control));
        Player.SetPlayer(p);
        var container = Rig.Make<UItemContainer>(null, ("_devMarker", new GameObject("m").transform));
        // The container's entry is 4, which is named 'Apple'.
        Rig.Set(container, ("<ItemEntry>k__BackingField", dbc.GetItem(4)));
        container.transform.position = new Vector3(0, 0, 0);
        // Focusing the container shows its name, swaps in the eye cursor and places the title over
        // it. Clearing focus hides the title and restores the icon.
        control.FocusedItemRx.Value = container;
        Assert.Equal(("Apple", true), (Get<Text>(title, "_txtItemTitle").text, title.gameObject.activeSelf));
        Assert.Same(eye, Cursor.texture);
        Assert.Equal(Vector2.zero, title.GetComponent<RectTransform>().anchoredPosition);   // the centre of the view
        control.FocusedItemRx.Value = null;
        Assert.False(title.gameObject.activeSelf);
        Assert.Same(ico, Cursor.texture);
    }

    [Fact]
    public void Small_widgets_cursor_apple_log_toggle_fps_and_virtual_cursor()
    {
        // The input component stays inactive, so only its reactive state is used. It is made the
        // shared instance whose fixCameraActive the cursor apple follows.
        var inputGo = new GameObject("input");
        inputGo.SetActive(false);
        var input = inputGo.AddComponent<XAimFPSInput>();
        XAimFPSInput.Inst = input;
        var apple = Rig.Make<HudCursorApple>();
        Rig.Frames();
        Assert.False(apple.gameObject.activeSelf);
        input.fixCameraActive.Value = true;
        Assert.True(apple.gameObject.activeSelf);

        // Console toggle button: three clicks close together raise ConsoleActivate(true) once.
        var btn = new GameObject("log");
        btn.AddComponent<Button>(); btn.AddComponent<LogVisible>();
        var shown = new List<bool>();
        BroadCastMsg.Eve.ConsoleActivate.AddListener(btn.GetComponent<LogVisible>(), shown.Add);
        // 90 frames (1.5 s) pass before the burst and again after it, so the fourth click falls
        // outside the burst.
        Rig.Frames(90);
        for (int i = 0; i < 3; i++) btn.GetComponent<Button>().onClick.Invoke();    // three quick clicks
        Rig.Frames(90);
        btn.GetComponent<Button>().onClick.Invoke();                                 // a late one starts over
        Assert.Equal(new[] { true }, shown);

        // Simulated frames are exactly 1/60 s, so about 60 are counted per second; 65 frames give
        // the meter time to finish one count.
        var fps = Rig.Make<FpsMeter>(null, ("txtFPS", Rig.Child<Text>(null)));
        Rig.Frames(65);
        Assert.InRange(int.Parse(Get<Text>(fps, "txtFPS").text), 58, 62);   // frames in about a second

        // A canvas with an 800 by 600 rect for the virtual cursor to map into.
        var vcanvas = Rig.Child<Canvas>(null);
        vcanvas.gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(800, 600);
        var go = new GameObject("vc");
        // Built inactive, so canvas is set before the cursor wakes.
        go.SetActive(false);
        go.AddComponent<RectTransform>();
        var vc = go.AddComponent<VirtCursor>();
        vc.canvas = vcanvas;
        go.SetActive(true);
        // x = 1.5 is clamped to 1 while 0.25 stays. The anchored position then matches (vcpos −
        // 0.5) × canvas size: (0.5 × 800, −0.25 × 600) = (400, −150).
        vc.vcpos = new Vector2(1.5f, 0.25f);
        Rig.Frames();
        Assert.Equal(new Vector2(1f, 0.25f), vc.vcpos);
        Assert.Equal(new Vector2(400, -150), go.GetComponent<RectTransform>().anchoredPosition);
    }
}
