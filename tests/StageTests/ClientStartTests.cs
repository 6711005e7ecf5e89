using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Items;
using UnityEngine;
using Xunit;

/// <summary>
/// The client's start as the host plays it: Stage's scene, the native connect, the stand-in server's invite and
/// spawn of 70013 and 70014, the HUD, slot keys and plates, the gun's hit and miss, the item actions, the view's turn, the menu's
/// sound toggle and exit and the 10 s disconnect path.
/// </summary>
public class ClientStartTests : StageSandbox, IDisposable
{
    readonly Host _host;
    readonly List<string> _out = new List<string>();

    public ClientStartTests()
    {
        Thread.Sleep(50); // an earlier test's embedded server thread has ended
        _host = new Host { Trace = true };
        _host.Print = _out.Add;
    }

    public new void Dispose()
    {
        EngineHost.Reset(); // ServerDLL's OnDestroy stops the embedded server's thread
        Thread.Sleep(50);
        base.Dispose();
    }

    UPlayer Me => Player.InstRx.Value;

    // Stage, run near real time until the local player is spawned and its slot items are known.
    UPlayer Enter()
    {
        _host.Start("Stage");
        for (var t = 0f; t < 8 && !(Me != null && Me.SlotsRx[3] != null); t += 0.1f) _host.Run(0.1f, true);
        Assert.NotNull(Me);
        return Me;
    }

    bool Printed(string line) => _out.Contains(line);

    [Fact]
    public void Enter_gets_the_invite_70013_spawns_with_its_items_and_70014_stands_where_it_is_streamed()
    {
        var me = Enter();
        Assert.True(ClientCore.Inst.isConnected);
        Assert.Contains("NET> CL_ROOM_HANDSHAKE", _out);
        Assert.Contains("NET> CL_PLAYER_SPAWN", _out);
        Assert.Equal(70013, (int)me.ds.PlayerId);
        Assert.Equal(1, me.predictedMode);
        Assert.NotNull(me.PredictModel);
        Assert.IsType<Shotgun>(me.MainHandRx.Value);
        Assert.Equal(new[] { "Apple", "Sack", "Shotgun", "Shell", "Sack" }.OrderBy(x => x),   // 70014 has its default sack
            EntityManager.GetListByType<UItem>().Select(i => i.ItemEntry.Title).OrderBy(x => x));
        var other = Assert.Single(EntityManager.GetListByType<UPlayer>(), p => p != me);
        Assert.Equal(70014, (int)other.ds.PlayerId);
        Assert.Equal(0, other.predictedMode);
        _host.Run(0.5f);
        Assert.True((other.transform.position - new Vector3(0, 0, 4)).magnitude < 0.01f);   // interpolated from the streams
        Assert.Equal(180f, other.smoothOrient, 1);
    }

    [Fact]
    public void The_HUD_shows_the_belt_health_mana_and_coins()
    {
        Enter();
        _host.Run(0.3f);
        Assert.True(Printed("HUD Health: 80 / 100"));
        Assert.True(Printed("HUD Mana: 40 / 50"));
        Assert.True(Printed("HUD Coins: 120"));
        Assert.True(Printed("HUD Plate(Clone)[1]/Item: Shotgun"));
        Assert.True(Printed("HUD Plate(Clone)[2]/Item: Apple"));
        Assert.True(Printed("HUD Plate(Clone)[3]/Item: Empty"));
    }

    [Fact]
    public void Slot_keys_select_and_tab_swaps_with_the_bag()
    {
        var me = Enter();
        _host.Apply("click Plate(Clone)[2]");                      // a click on the apple's plate selects slot 3
        Assert.Equal(3, me.ActiveSlotRx.Value);
        _host.Apply("click Plate(Clone)[2]");                      // on the active one: none
        Assert.Equal(0, me.ActiveSlotRx.Value);
        _host.Apply("2");                                          // key 2: the second belt plate, slot 3
        Assert.Equal(3, me.ActiveSlotRx.Value);
        Assert.Equal("Apple", me.MainHandRx.Value.ItemEntry.Title);
        _host.Apply("3");                                          // slot 4, empty: the bag's item can come out
        Assert.Null(me.MainHandRx.Value);
        Assert.True(Printed("HUD PickupActions: PickFromBag[<color=lime>Tab</color>]"));
        _host.Apply("tab");
        Assert.Contains("NET> CMSG_SWAP2BAG", _out);
        Assert.Equal("Shell", me.MainHandRx.Value.ItemEntry.Title);
        Assert.True(Printed("HUD Plate(Clone)[3]/Item: ShotgunShell"));
        _host.Apply("tab");                                        // and back into the bag
        Assert.Null(me.MainHandRx.Value);
        Assert.True(Printed("HUD Plate(Clone)[3]/Item: Empty"));
    }

    [Fact]
    public void Fire_and_reload_send_the_guns_packets_and_loop_back_to_the_shotgun()
    {
        var me = Enter();
        var gun = (Shotgun)me.MainHandRx.Value;
        const string hit = "NET> UNIT_DAMAGE PLAYER 70014 Hurt";
        _host.Run(0.5f);                                                  // until 70014 stands where it is streamed
        _host.Apply("fire");
        Assert.Equal(new[] { "NET> ITEM_ATTACK_BEGIN", "NET> ITEM_ATTACK_END" }, _out.Where(l => l.StartsWith("NET> ITEM_")));
        Assert.Single(_out, hit);                                         // the shot hit 70014
        Assert.True(Printed("HUD ItemState: 5/30"));
        Assert.True(Printed("HUD ItemActions: Fire [<color=lime>RMB</color>] | Reload [<color=lime>R</color>]"));
        Assert.True((float)typeof(Shotgun).GetField("_nextShotTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(gun) > 0); // it shot
        _host.Apply("r");
        _host.Run(0.5f);                                                  // one round loads after ChargeLoadTime 0.5 s
        Assert.Contains("NET> ITEM_CHARGE_BEGIN", _out);
        Assert.Contains("NET> ITEM_CHARGE_END", _out);
        Assert.True(Printed("HUD ItemState: Reloading..."));
        Assert.True(Printed("HUD ItemState: 6/29"));
        _host.Apply("look 96 0");                                        // a half turn: the view and the shot leave 70014 behind
        _host.Apply("fire");
        Assert.True(Printed("HUD ItemState: 5/29"));
        Assert.Single(_out, hit);                                         // the shot missed
    }

    [Fact]
    public void The_gun_fires_again_after_another_slot_was_held()
    {
        Enter();
        _host.Apply("2");
        _host.Apply("1");
        _host.Apply("fire");
        Assert.Contains("NET> ITEM_ATTACK_BEGIN", _out);                // a deactivated gun is live again
    }

    string Last(string prefix) => _out.Last(l => l.StartsWith(prefix));

    [Fact]
    public void Aim_focuses_the_lying_shells_and_F_stacks_them_into_the_players_shells()
    {
        Enter();
        _host.Apply("look 65 0");                                        // the shells lie behind and to the right
        _host.Apply("aim");
        Assert.True(Printed("HUD PickupActions: Pick [<color=lime>F</color>] | SwapToBag [<color=lime>Tab</color>]"));
        Assert.True(Printed("HUD ItemTitle: ShotgunShell"));                // the linked HUD names the focused item
        _host.Apply("f");
        Assert.Contains("NET> PLAYER_PICKUP_ITEM", _out);
        Assert.True(Printed("HUD PickupLog: Stack: <b> ShotgunShell x12</b>"));
        Assert.Equal("HUD ItemState: 6/42", Last("HUD ItemState"));     // the gun counts the merged shells
        Assert.Empty(EntityManager.GetListByType<UItemContainer>());
        Assert.Equal("HUD PickupActions: Drop [<color=lime>F</color>] | SwapToBag [<color=lime>Tab</color>]", Last("HUD PickupActions"));
    }

    [Fact]
    public void F_drops_the_held_item_into_a_container_that_the_bag_stores_and_unstores()
    {
        var me = Enter();
        _host.Apply("2");
        var apple = me.MainHandRx.Value.Guid;
        _host.Apply("f");                                                 // the apple is thrown and lands
        Assert.Contains("NET> CMSG_ITEM_DROP_BEGIN", _out);
        Assert.Contains("NET> CMSG_ITEM_ON_FLOOR", _out);
        var lying = Assert.Single(EntityManager.GetListByType<UItemContainer>(), c => c.ItemEntry.ID == "Apple");
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<UItem>(), i => i.Guid == apple); // the container took over
        _host.Apply("look 0 -40");                                       // down to the apple at the player's feet
        _host.Apply("aim");
        _host.Apply("g");
        Assert.Equal("HUD ItemActions: Store [F]", Last("HUD ItemActions"));
        _host.Apply("f");
        Assert.True(Printed("HUD PickupLog: Store: <b> Apple x3</b>"));
        Assert.Equal("HUD ItemState: 2/6", Last("HUD ItemState"));
        Assert.False(lying);
        _host.Apply("f");                                                 // nothing in focus: the bag's top comes out
        Assert.Contains("NET> e2s_requestUnstorePlayerBag", _out);
        Assert.True(Printed("HUD PickupLog: Unstore: <b> Apple x3</b>"));
        Assert.Equal("HUD ItemState: 1/6", Last("HUD ItemState"));
        Assert.Single(EntityManager.GetListByType<UItemContainer>(), c => c.ItemEntry.ID == "Apple");
    }

    [Fact]
    public void Walking_into_the_trading_zone_prices_the_held_gun_and_T_sells_it()
    {
        Enter();
        _host.Apply("w");
        Assert.Contains("NET> CMSG_ITEM_SELL_PRICE", _out);
        Assert.Equal("HUD InteractionZone: Sell $40 [<color=lime>T</color>]", Last("HUD InteractionZone"));
        _host.Apply("s");                                                 // out of the zone: nothing to sell
        Assert.Equal("HUD InteractionZone: ", Last("HUD InteractionZone"));
        _host.Apply("t");
        Assert.DoesNotContain("NET> CMSG_ITEM_SELL", _out);
        _host.Apply("w");
        _host.Apply("t");
        Assert.Single(_out, "NET> CMSG_ITEM_SELL");
        Assert.True(Printed("HUD Coins: 160"));
        Assert.Null(Me.MainHandRx.Value);
    }

    [Fact]
    public void Turning_the_view_by_half_a_turn_walks_away_from_the_trading_zone()
    {
        var me = Enter();
        _host.Apply("look 96 0");                                        // right button held: 96 mouse units at sensitivity 10
        Assert.Equal(180f, XAimFPSInput.cursorOrient, 1);
        _host.Apply("w");
        Assert.True(me.transform.position.z < -1);
        Assert.DoesNotContain("NET> CMSG_ITEM_SELL_PRICE", _out);
    }

    [Fact]
    public void Esc_opens_the_menu_where_the_sound_toggle_saves_and_exit_twice_leaves_for_Lobby()
    {
        SaveBox.Load("player_progress.json", true);                      // as the Preloader loads it
        Enter();
        _host.Apply("esc");
        _host.Apply("click Sound");
        Assert.Contains("\"opt_sound\": false", RunFile("player_progress.json"));
        _host.Apply("click Exit2Lobby");
        Assert.Null(_host.Ended);                                         // the first press only turns it red
        _host.Apply("click Exit2Lobby");
        _host.Run(3.5f);
        Assert.Equal("Lobby", _host.Ended);
        Assert.Contains("Host> scene Lobby is not built here: the run ends", _out);
    }

    [Fact]
    public void Mission_complete_shuts_down_and_loads_RewardArena()
    {
        Enter();
        BroadCastMsg.Eve.MissionComplete.FireEvent();
        _host.Run(0.5f);
        Assert.Equal("RewardArena", _host.Ended);
        Assert.False(ClientCore.Inst);                                   // the systems were shut down with the scene
    }

    [Fact]
    public void A_server_that_never_answers_takes_the_10s_disconnect_path_to_Lobby()
    {
        _host.ServerAnswers = false;
        _host.Start("Stage");
        _host.Run(0.5f, true);
        _host.Run(9f);
        Assert.Equal("Stage", _host.Scene);
        _host.Run(1.5f);
        Assert.Equal("Lobby", _host.Ended);
        Assert.False(ClientCore.Inst);                                   // the systems were shut down with the scene
    }

    // ---------------------------------------------------------------- rules and error paths

    [Fact]
    public void Preloader_goes_to_Stage_until_the_tutorial_is_done_then_to_Lobby()
    {
        PreloadTKit.OnceRun();
        SaveBox.inst.tutor_complete = false;
        _host.Start();
        _host.Run(1.2f);
        Assert.Equal("Stage", _host.Scene);
        Assert.True(SaveBox.inst.tutor_complete);
        EngineHost.Reset();
        var again = new Host { Print = _out.Add };
        again.Start();
        again.Run(0.3f);
        Assert.Equal("Lobby", again.Ended);
    }
}
