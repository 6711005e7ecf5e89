/*
 * Offers selling the main-hand item while the character is inside a trigger tagged
 * InteractionZone. On entry it stores the zone's TradingTable and asks the server for a sell price
 * for each main-hand item. A price reply enables the T key, which sends the sell request. Leaving
 * the zone removes the subscription, the price listener and the prompt.
 */
using System;
using UniRx;
using UnityEngine;

public class XCharSellControl : GModel {
    [SerializeField] private XCharController _charControl;
    private          UPlayer                 _charModel => _charControl._carry;
    private          HudInteractive          _hud       => HudInteractive.Inst;
    private BattleScenarioClient _netClient => BattleScenarioClient.Inst;
    
    private ReactiveProperty<TradingTable> _tradeTableRx = new ReactiveProperty<TradingTable>();
    private IDisposable _dspMainHand;
     
    private bool _canSell;
    private void OnTriggerEnter(Collider other) {
        if (!other.CompareTag("InteractionZone")) {
            return;
        }
        _canSell = false;
        _tradeTableRx.Value = other.GetComponent<TradingTable>();
        // The previous subscription is disposed so re-entering does not stack handlers.
        // ReactiveProperty emits its current value on subscribe, so the held item is priced
        // immediately.
        _dspMainHand?.Dispose();
        _dspMainHand = _charModel.MainHandRx.Subscribe(item => {
            // The price of an earlier item no longer holds.
            _canSell = false;
            if (item != null) {
                // With the bag active, no request is sent, the prompt reads NotForSell and selling
                // stays disabled.
                if (_charModel.ds.IsBagActive) {
                    _hud.SetInteractionZoneTitle("NotForSell");
                    return;
                }
                else {
                    var sndPkt = new NetPacket(eOpcode.CMSG_ITEM_SELL_PRICE);
                    sndPkt.addGUID(item.Guid);
                    sndPkt.addByte(_tradeTableRx.Value.ZoneId); 
                    _netClient.Send(sndPkt);
                    return;
                }
            }
            _hud.SetInteractionZoneTitle("");
        }).AddTo(this);

        _netClient.SellItemPrice.AddListener(this,
            zoneInfo => {
                // zoneInfo.y is shown as the price.
                _hud.SetInteractionZoneTitle($"Sell ${zoneInfo.y} [<color=lime>T</color>]");
                _canSell = true;
            });
    }

    private void OnTriggerExit(Collider other) {
        if (!other.CompareTag("InteractionZone")) {
            return;
        }
        
        _dspMainHand?.Dispose();
        _netClient.SellItemPrice.RemoveListener(this);
        _hud.SetInteractionZoneTitle("");
        _canSell = false;
    }

    private void Update() {
        if (_canSell) {
            if (Input.GetKeyDown(KeyCode.T)) { //Зона взаимодействия для продажи
                var sndPkt = new NetPacket(eOpcode.CMSG_ITEM_SELL);
                _netClient.Send(sndPkt);
                // One sale is allowed per price reply.
                _canSell = false;
            }
        }
    }

    private void OnDestroy() {
        _dspMainHand?.Dispose();
    }
}
