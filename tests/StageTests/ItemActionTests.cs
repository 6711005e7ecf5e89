/*
 * Tests the player's belt, bag, use and sell controllers, plus prediction, dropping and
 * containers. Each test drives them with simulated keys, reactive player values and parsed
 * packets, then reads the outgoing packets back from the socket. Rig holds the shared builders: it
 * creates components on inactive objects, fills their private fields by reflection and activates
 * them so awake code sees the wiring. It also builds the interactive HUD whose texts the tests
 * read. The constructor gives every test a fresh world client, socket, player property, HUD,
 * player on active slot 2 and controller. Frames advance 1/60 s each, and Rig.Sent empties the
 * send queue, so each check sees only the packets since the last one.
 */
using System.Linq;
using System.Reflection;
using Items;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Builds the scene pieces the stage scripts expect, the way the scene would hold them.</summary>
static class Rig
{
    /// <summary>
    /// Instance members of any visibility.
    /// </summary>
    const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// Each name is looked up level by level, from the runtime type up through its base types.
    /// DeclaredOnly makes private base fields reachable, and the nearest declaration wins. The name
    /// must exist somewhere in the chain, and the value must fit the field's type.
    /// </summary>
    public static void Set(object o, params (string name, object value)[] fields)
    {
        foreach (var (name, value) in fields)
        {
            var t = o.GetType();
            FieldInfo f = null;
            while (f == null && t != null) { f = t.GetField(name, All | BindingFlags.DeclaredOnly); t = t.BaseType; }
            f.SetValue(o, value);
        }
    }

    /// <summary>
    /// Uses the same upward search for a method, so private handlers such as OnTriggerEnter can be
    /// run by hand. It returns the method's result, which is null for void.
    /// </summary>
    public static object Call(object o, string method, params object[] args)
    {
        var t = o.GetType();
        MethodInfo m = null;
        while (m == null && t != null) { m = t.GetMethod(method, All | BindingFlags.DeclaredOnly); t = t.BaseType; }
        return m.Invoke(o, args);
    }

    /// <summary>Adds T to a new object, fills its fields, then lets it awake.</summary>
    public static T Make<T>(Component parent = null, params (string, object)[] fields) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        // Parented with worldPositionStays false, so the local transform stays as created.
        if (parent) go.transform.SetParent(parent.transform, false);
        var c = go.AddComponent<T>();
        Set(c, fields);
        go.SetActive(true);
        return c;
    }

    /// <summary>
    /// A bare component under parent, or at the root when parent is null.
    /// </summary>
    public static T Child<T>(Component parent) where T : Component => Make<T>(parent);

    /// <summary>
    /// Builds an inactive root with a HudInteractive whose five texts each sit in their own
    /// RectTransform panel, plus an arc filler. The root is activated once every field is set.
    /// </summary>
    public static HudInteractive Hud()
    {
        var root = new GameObject("hud");
        root.SetActive(false);
        var hud = root.AddComponent<HudInteractive>();
        Text Panel() => Child<Text>(Child<RectTransform>(hud));
        Set(hud, ("txtPickupActions", Panel()), ("txtInteractionZone", Panel()), ("txtItemActions", Panel()),
            ("txtItemState", Panel()), ("txtItemUsing", Panel()), ("fillerItemUsing", Child<ThisOtherThing.UI.Shapes.Arc>(hud)));
        root.SetActive(true);
        return hud;
    }

    /// <summary>
    /// Reads the named text of whichever HUD is the current HudInteractive.Inst.
    /// </summary>
    public static string Text(string field) => ((Text)typeof(HudInteractive).GetField(field, All).GetValue(HudInteractive.Inst)).text;

    /// <summary>The local player, awake but kept out of the frame loop (no camera here).</summary>
    public static UPlayer Player(int activeSlot)
    {
        // Guid 70013 is the local player's id throughout; the drop tests compare item owners
        // against it.
        var p = Make<UPlayer>(null, ("_sackAnchor", new GameObject("sack")), ("_gun3DContainer", new GameObject("gun").transform));
        p.ds.Guid = new ObjectGuid(eType.PLAYER, 70013);
        p.ds.ActiveSlot = activeSlot;
        p.gameObject.SetActive(false);
        return p;
    }

    /// <summary>
    /// Left inactive; the controlled unit is set directly.
    /// </summary>
    public static XCharController Control(UPlayer p)
    {
        var go = new GameObject("xchar");
        go.SetActive(false);
        var x = go.AddComponent<XCharController>();
        x.SetControlledUnit(p);
        return x;
    }

    /// <summary>
    /// An inactive item with its guid and entry set, on which EntityAwake is called by hand.
    /// </summary>
    public static T Item<T>(int entry, uint index) where T : UItem
    {
        var go = new GameObject("item");
        go.SetActive(false);
        var item = go.AddComponent<T>();
        item.ds.Guid = new ObjectGuid(eType.ITEM, index);
        item.ds.EntryId = entry;
        item.EntityAwake();
        return item;
    }

    /// <summary>
    /// Each frame is 1/60 s: 60 frames is 1 s, and 310 is about 5.17 s.
    /// </summary>
    public static void Frames(int n = 1) { for (int i = 0; i < n; i++) EngineHost.RunFrame(1 / 60f); }

    /// <summary>
    /// Takes two frames: the key is held for one and released for the next.
    /// </summary>
    public static void Press(KeyCode key) { Input.SetKey(key, true); Frames(); Input.SetKey(key, false); Frames(); }

    /// <summary>
    /// Returns the outgoing queue and clears it.
    /// </summary>
    public static NetPacket[] Sent() { var s = FakeSocket.Inst.incomeCmd.ToArray(); FakeSocket.Inst.incomeCmd.Clear(); return s; }

    /// <summary>
    /// Rewinds the read position, so a packet that was just built or already read is read from its
    /// start.
    /// </summary>
    public static NetPacket Read(NetPacket p) { p.ResetReader(); return p; }
}

public class ItemActionTests : StageSandbox
{
    readonly UPlayer _player;
    readonly XCharController _control;

    public ItemActionTests()
    {
        WorldClient.Inst = new WorldClient();
        FakeSocket.Inst = new FakeSocket();
        global::Player.InstRx = new UniRx.ReactiveProperty<UPlayer>();
        Rig.Hud();
        _player = Rig.Player(activeSlot: 2);
        _control = Rig.Control(_player);
    }

    /// <summary>
    /// A container of entry 4 (the apple) at the given index; the marker fills a field before it
    /// wakes.
    /// </summary>
    UItemContainer Container(uint index)
    {
        var c = Rig.Make<UItemContainer>(null, ("_devMarker", new GameObject("marker").transform));
        c.ds.Guid = new ObjectGuid(eType.ITEM_CONTAINER, index);
        c.ds.EntryId = 4;
        return c;
    }

    // F on a focused container asks for it (the belt's pick and the bag's store are one request).
    void F_asks_for_container_9()
    {
        Rig.Press(KeyCode.F);
        var pick = Rig.Read(Rig.Sent().Single());
        Assert.Equal(eOpcode.PLAYER_PICKUP_ITEM, pick.cmd);
        Assert.Equal(new ObjectGuid(eType.ITEM_CONTAINER, 9), pick.getGUID());
    }

    [Fact]
    public void Belt_picks_the_focused_container_drops_and_moves_to_the_bag()
    {
        // Slot 2 is active and holds item 5, the same apple that is in the main hand.
        Rig.Make<XCharBeltController>(null, ("_charControl", _control));
        _player.ds.SetItemByIndex(2, new ObjectGuid(eType.ITEM, 5));
        _player.MainHandRx.Value = Rig.Item<UItem>(4, 5);
        Rig.Frames();
        // Focusing container 9 lists both belt actions with their keys.
        _control.FocusedItemRx.Value = Container(9);
        Assert.Equal("Pick [<color=lime>F</color>]\nMoveToBag [<color=lime>Tab</color>]", Rig.Text("txtPickupActions"));

        F_asks_for_container_9();

        // With nothing focused, F drops the held item and Tab moves it to the bag, in that order.
        _control.FocusedItemRx.Value = null;
        Rig.Press(KeyCode.F);
        Rig.Press(KeyCode.Tab);
        Assert.Equal(new[] { eOpcode.CMSG_ITEM_DROP_BEGIN, eOpcode.CMSG_SWAP2BAG }, Rig.Sent().Select(p => p.cmd));
    }

    [Fact]
    public void Belt_offers_nothing_while_the_bag_slot_is_active()
    {
        Rig.Make<XCharBeltController>(null, ("_charControl", _control));
        _player.ds.SetItemByIndex(1, new ObjectGuid(eType.ITEM, 5));
        // Both the data and the reactive value move to slot 1, the bag slot.
        _player.ds.ActiveSlot = 1;
        _player.ActiveSlotRx.Value = 1;
        Rig.Frames();
        _control.FocusedItemRx.Value = Container(9);
        Assert.Equal("", Rig.Text("txtPickupActions"));   // the bag controller owns F; slot 1 never swaps
        Rig.Press(KeyCode.F);
        Rig.Press(KeyCode.Tab);
        Assert.Empty(Rig.Sent());
    }

    [Fact]
    public void Bag_in_hand_stores_unstores_and_G_toggles_its_slot()
    {
        Rig.Make<XCharBagController>(null, ("_charControl", _control));
        // A bag of entry 1 holding 3 of 6 charges.
        var bag = Rig.Item<PlayerBag>(1, 6);
        bag.ds.ChargeAmount = 3; bag.ds.ChargeMax = 6;
        _player.MainHandRx.Value = bag;
        Rig.Frames();
        _control.FocusedItemRx.Value = Container(9);
        Assert.Equal("Store [F]", Rig.Text("txtItemActions"));
        Assert.Equal("3/6", Rig.Text("txtItemState"));
        F_asks_for_container_9();

        // With no focus, F means unstore.
        _control.FocusedItemRx.Value = null;
        Assert.Equal("Unstore [F]", Rig.Text("txtItemActions"));
        Rig.Press(KeyCode.F);
        Rig.Press(KeyCode.G);
        var sent = Rig.Sent();
        Assert.Equal(new[] { eOpcode.e2s_requestUnstorePlayerBag, eOpcode.CL_SELECT_SLOT }, sent.Select(p => p.cmd));
        Assert.Equal(1, Rig.Read(sent[1]).getByte());                  // slot 2 active: G asks for the bag slot

        bag.ds.ChargeAmount = 0;
        // The value is already null, and a UniRx ReactiveProperty skips equal values, so the
        // notification has to be forced for the controller to re-read the emptied bag.
        _control.FocusedItemRx.SetValueAndForceNotify(null);
        Assert.Equal("", Rig.Text("txtItemActions"));                  // an empty bag offers no unstore
        _player.MainHandRx.Value = null;
        Rig.Press(KeyCode.F);
        Assert.Empty(Rig.Sent());                                      // no bag in hand: F is the belt's
    }

    // The use controller with an apple of a 0.5 s cast in the main hand.
    UItem Apple_in_hand()
    {
        Rig.Make<XCharUseController>(null, ("_charControl", _control));
        var apple = Rig.Item<UItem>(4, 7);
        // UseCastTime is in ms: 500 is 0.5 s, or 30 frames.
        apple.ds.UseCastTime = 500;
        Rig.Frames();
        _player.MainHandRx.Value = apple;
        return apple;
    }

    [Fact]
    public void Use_casts_a_consumable_and_sends_its_use_with_the_item_guid()
    {
        var apple = Apple_in_hand();
        Assert.Equal("UseIt [E]", Rig.Text("txtItemActions"));

        // E is held for 20 frames (about 0.33 s), which is still inside the cast.
        Input.SetKey(KeyCode.E, true);
        Rig.Frames(20);
        Assert.Empty(Rig.Sent());
        Assert.Equal("Eating", Rig.Text("txtItemUsing"));
        Rig.Frames(20);                                                // 0.5 s cast done, sent once
        Input.SetKey(KeyCode.E, false);
        Rig.Frames();
        // The use goes out with the melee attack opcode and the apple's guid, and after release
        // the using label is empty.
        var use = Rig.Read(Rig.Sent().Single());
        Assert.Equal(eOpcode.ITEM_MELEE_ATTACK, use.cmd);
        Assert.Equal(apple.Guid, use.getGUID());
        Assert.Equal("", Rig.Text("txtItemUsing"));
    }

    [Fact]
    public void Use_released_early_sends_nothing_and_slot_keys_select_belt_slots()
    {
        Apple_in_hand();
        // Released after 10 frames (about 0.17 s), well short of 30; the next 40 frames still send
        // nothing.
        Input.SetKey(KeyCode.E, true);
        Rig.Frames(10);
        Input.SetKey(KeyCode.E, false);
        Rig.Frames(40);
        Assert.Empty(Rig.Sent());

        XAimFPSInput.changeActiveSlot.FireEvent(2);                    // key 2: belt position 3
        XAimFPSInput.changeActiveSlot.FireEvent(1);                    // key 1: the active position 2, deselect
        XAimFPSInput.changeActiveSlot.FireEvent(10);                   // beyond the belt
        // Assert.All passes on any count, so the {3, 0} check also pins that key 10 sent nothing.
        var sent = Rig.Sent();
        Assert.All(sent, p => Assert.Equal(eOpcode.CL_SELECT_SLOT, p.cmd));
        Assert.Equal(new[] { 3, 0 }, sent.Select(p => (int)Rig.Read(p).getByte()));
    }

    [Fact]
    public void Sell_zone_asks_the_price_shows_it_and_T_sells_once()
    {
        var sell = Rig.Make<XCharSellControl>(null, ("_charControl", _control));
        // Zone 3 is a collider tagged InteractionZone with a TradingTable.
        var zone = Rig.Make<Collider>();
        zone.gameObject.tag = "InteractionZone";
        zone.gameObject.AddComponent<TradingTable>().ZoneId = 3;
        var apple = Rig.Item<UItem>(4, 7);
        _player.MainHandRx.Value = apple;
        Rig.Frames();

        Rig.Call(sell, "OnTriggerEnter", zone);                        // the host, as the physics would
        var ask = Rig.Read(Rig.Sent().Single());
        Assert.Equal(eOpcode.CMSG_ITEM_SELL_PRICE, ask.cmd);
        Assert.Equal(apple.Guid, ask.getGUID());
        Assert.Equal(3, ask.getByte());
        // T before the price answer sends nothing.
        Rig.Press(KeyCode.T);
        Assert.Empty(Rig.Sent());                                      // no price yet

        // The price answer is zone byte 3, then a price of 2. It is parsed again below, so each
        // parse goes through Rig.Read to rewind it.
        var price = new NetPacket(eOpcode.SMSG_ITEM_SELL_PRICE);
        price.addByte(3); price.addInt(2);
        BattleScenarioClient.Inst.Parse(Rig.Read(price));
        Assert.Equal("Sell $2 [<color=lime>T</color>]", Rig.Text("txtInteractionZone"));
        _player.MainHandRx.Value = Rig.Item<UItem>(4, 9);              // another item in hand: its price first
        Assert.Equal(eOpcode.CMSG_ITEM_SELL_PRICE, Rig.Sent().Single().cmd);
        Rig.Press(KeyCode.T);
        Assert.Empty(Rig.Sent());
        // The same answer now applies to the new item, and two T presses send exactly one sell.
        BattleScenarioClient.Inst.Parse(Rig.Read(price));
        Rig.Press(KeyCode.T);
        Rig.Press(KeyCode.T);
        Assert.Equal(eOpcode.CMSG_ITEM_SELL, Rig.Sent().Single().cmd);

        // Leaving the zone clears its text.
        Rig.Call(sell, "OnTriggerExit", zone);
        Assert.Equal("", Rig.Text("txtInteractionZone"));
        BattleScenarioClient.Inst.Parse(Rig.Read(price));              // a late answer re-arms nothing
        _player.MainHandRx.Value = Rig.Item<UItem>(4, 8);
        Rig.Press(KeyCode.T);
        Assert.Empty(Rig.Sent());
    }

    [Fact]
    public void Sell_zone_refuses_while_the_bag_is_active_and_ignores_other_triggers()
    {
        var sell = Rig.Make<XCharSellControl>(null, ("_charControl", _control));
        // An untagged collider without a table triggers no request.
        var other = Rig.Make<Collider>();
        _player.MainHandRx.Value = Rig.Item<UItem>(4, 7);
        Rig.Call(sell, "OnTriggerEnter", other);
        Assert.Empty(Rig.Sent());

        var zone = Rig.Make<Collider>();
        zone.gameObject.tag = "InteractionZone";
        zone.gameObject.AddComponent<TradingTable>();
        // Only the data slot changes to 1. The zone refuses with 'NotForSell' and asks no price.
        _player.ds.ActiveSlot = 1;
        Rig.Call(sell, "OnTriggerEnter", zone);
        Assert.Equal("NotForSell", Rig.Text("txtInteractionZone"));
        Assert.Empty(Rig.Sent());
    }

    [Fact]
    public void Predicting_makes_the_local_player_and_mode_0_gives_it_up()
    {
        // The prediction model template sits on an inactive object.
        G.gameConst = ScriptableObject.CreateInstance<Stage.GameConst>();
        var model = new GameObject("model");
        model.SetActive(false);
        G.gameConst.predict_XCharModel = model.AddComponent<XCharController>();
        // Mode 1 creates a model tagged 'Player' and makes this player the current one.
        _player.PredictIt(1);
        var first = _player.PredictModel;
        Assert.Same(_player, global::Player.InstRx.Value);
        Assert.Equal("Player", first.gameObject.tag);
        // Mode 0 gives the model up. The destroy takes effect after the frame, so the old
        // reference then tests false.
        _player.PredictIt(0);
        Rig.Frames();
        Assert.False(first);
        _player.PredictIt(1);
        Assert.True(_player.PredictModel);
    }

    [Fact]
    public void Dropped_item_reports_its_landing_and_the_container_takes_over()
    {
        // A fresh entity manager for the start events fired below.
        EntityManager.Inst = new EntityManager(null);
        global::Player.SetPlayer(_player);
        var helper = Rig.Make<ItemDropHelper>(null, ("_solidCollider", new GameObject("solid").AddComponent<Collider>()));
        var item = helper.gameObject.AddComponent<UItem>();
        item.ds.Guid = new ObjectGuid(eType.ITEM, 11);
        // Owned by the local player, so the landing is reported.
        item.ds.PlayerOwner = _player.Guid;
        helper.transform.position = new Vector3(1, 2, 3);
        // The helper's rotation, kept to compare with the container's facing.
        var landed = helper.transform.rotation = Quaternion.Euler(0, 90, 0);
        helper.ThrowIt(item, Vector3.up, Vector3.right, ForceMode.VelocityChange);
        // Two frames later, one floor packet carries the item guid and the position 1, 2, 3 as
        // three floats.
        Rig.Frames(2);

        var floor = Rig.Read(Rig.Sent().Single());
        Assert.Equal(eOpcode.CMSG_ITEM_ON_FLOOR, floor.cmd);
        Assert.Equal(item.Guid, floor.getGUID());
        Assert.Equal((1f, 2f, 3f), (floor.getFloat(), floor.getFloat(), floor.getFloat()));
        Assert.True(helper);

        var container = Container(11);
        container.ds.PositionX = 1; container.ds.PositionY = 2; container.ds.PositionZ = 3;
        // Container 12's index differs from item 11, so the helper stays.
        EntityManager.Inst.OnEntityStart.FireEvent(Container(12));    // another container: not ours
        Rig.Frames();
        Assert.True(helper);
        // Container 11 matches the item. After a frame the helper is destroyed and the container
        // sits at its position fields, facing the helper's yaw-90 direction within 1e-3.
        EntityManager.Inst.OnEntityStart.FireEvent(container);
        Rig.Frames();
        Assert.False(helper);
        Assert.Equal(new Vector3(1, 2, 3), container.transform.position);
        Assert.True((landed * Vector3.forward - container.transform.forward).magnitude < 1e-3f);
    }

    [Fact]
    public void Drop_rules_only_the_owner_reports_and_a_parented_item_cannot_fly()
    {
        EntityManager.Inst = new EntityManager(null);
        global::Player.SetPlayer(_player);
        var helper = Rig.Make<ItemDropHelper>(null, ("_solidCollider", new GameObject("solid").AddComponent<Collider>()));
        var item = helper.gameObject.AddComponent<UItem>();
        // Owner guid 1 is not the local player's 70013, so nothing is reported.
        item.ds.PlayerOwner = new ObjectGuid(eType.PLAYER, 1);
        helper.ThrowIt(item, Vector3.up, Vector3.right, ForceMode.VelocityChange);
        Rig.Frames(2);
        Assert.Empty(Rig.Sent());

        // A helper parented under the player refuses to throw, raising CCExeption.
        var parented = Rig.Make<ItemDropHelper>(_player, ("_solidCollider", new GameObject("solid").AddComponent<Collider>()));
        Assert.Throws<CCExeption>(() => parented.ThrowIt(item, Vector3.up, Vector3.right, ForceMode.VelocityChange));
    }

    [Fact]
    public void Container_is_placed_from_its_fields_and_shows_its_item()
    {
        var prefab = new GameObject("apple");
        prefab.SetActive(false);
        // The item model is registered under Items/Apple.
        Resources.Register("Items/Apple", prefab.transform);
        var c = Container(9);
        Assert.False(c.gameObject.activeSelf);                         // hidden until it starts
        c.ds.PositionX = 4; c.ds.PositionY = 5; c.ds.PositionZ = 6;
        // EntityStart activates the container at its position fields, with the item model as its
        // one child.
        c.EntityStart();
        Assert.True(c.gameObject.activeSelf);
        Assert.Equal(new Vector3(4, 5, 6), c.transform.position);
        Assert.Equal("Apple", c.ItemEntry.ID);
        Assert.Equal(1, c.transform.childCount);                       // the item's model

        // A position field change moves it: Y goes from 5 to 7.
        c.ds.PositionY = 7;
        c.FieldChangedFire(eItemContainerFields.POSITION_Y);
        Assert.Equal(new Vector3(4, 7, 6), c.transform.position);
    }

    [Fact]
    public void Held_item_controllers_show_stack_and_gun_ammo()
    {
        // No controller is built here. The apple shows 3 of a 10 stack, and 'Full (10)' once the
        // stack reaches 10.
        var apple = Rig.Item<UItem>(4, 7);
        apple.ds.StackAmount = 3;
        _player.MainHandRx.Value = apple;                              // the controller activates its predictor
        Assert.Equal("3/10", Rig.Text("txtItemState"));
        apple.ds.StackAmount = 10;
        apple.FieldChangedFire(eItemFields.STACK_AMOUNT);
        Assert.Equal("Full (10)", Rig.Text("txtItemState"));

        // Shotgun state reads charge over ConsumeAmount: 2/5, not 2/6 from ChargeMax.
        var gun = Rig.Item<Shotgun>(2, 8);
        gun.ds.ChargeAmount = 2; gun.ds.ChargeMax = 6; gun.ds.ConsumeAmount = 5;
        _player.MainHandRx.Value = gun;
        Assert.Equal("Fire [<color=lime>RMB</color>]\nReload [<color=lime>R</color>]", Rig.Text("txtItemActions"));
        Assert.Equal("2/5", Rig.Text("txtItemState"));
    }
}
