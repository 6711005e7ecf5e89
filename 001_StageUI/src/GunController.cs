/*
 * Runs an item's fire and reload cycle on the client, calling one state method per frame through
 * _currState after Activate has read charge limits and timings from the carrying item. Fire input
 * only sets _virtFireButton. From that flag, idle starts firing or reloading, fire spends one
 * charge per cooldown, and reload moves one unit per interval from the consume pool into the
 * charge. Each change of state sends ITEM_ATTACK_BEGIN/END or ITEM_CHARGE_BEGIN/END to the server
 * and to loopback, and OnStateChange drives the HUD text.
 */
using System;
using UniRx;
using UnityEngine;

/// <summary>
/// State machine driven by _currState (idle, fire, reloading); a deactivated controller ticks again
/// once activated.
/// </summary>
class GunController : GModel, IItemController
{
    public void Update()
    {
      if (_isDeactivated)
        return;

      _currState?.Invoke();
    }
    /* ItemController API ************************************************/
    public void SignalAltFire(bool signalUseItem) {}
    /// <summary>
    /// Cached counts are refreshed only while idle, so an update cannot overwrite them mid-fire or
    /// mid-reload.
    /// </summary>
    public void OnFieldsUpdate()
    {
      if (_currState == _stateIdle)
      {
        _chargeMax = ds.ChargeMax;
        _chargeAmount = ds.ChargeAmount;
        _consumeAmount = ds.ConsumeAmount;
        OnStateChange.SetValueAndForceNotify(eItemLifeEvent.DEFAULT);
      }
    }
    public void Activate()
    {
      _carry = gameObject.GetComponent<Items.UItem>();

      _carry.AddFieldListener(eItemFields.CHARGE_AMOUNT,       this, ()=>{});
      _carry.AddFieldListener(eItemFields.CONSUME_AMOUNT, this, ()=>{ OnFieldsUpdate(); });
      _carry.AddFieldListener(eItemFields.CONSUME_AMOUNT, this, ()=>{ OnFieldsUpdate(); });

      OnStateChange.Subscribe(cstate => _BuildHUDMsg(cstate) ).AddTo(this);
      _chargeMax   = ds.ChargeMax;
      _chargeAmount = ds.ChargeAmount;
      _consumeAmount = ds.ConsumeAmount;
      _tmFire      = _carry.ItemEntry.UseCD;
      _tmReload    = _carry.ItemEntry.ChargeLoadTime;

      _currState = _stateIdle;
      _isDeactivated = false;
      // Counts are loaded before this forced notification because the subscribed HUD builder reads
      // them.
      OnStateChange.SetValueAndForceNotify(eItemLifeEvent.DEFAULT);
      _BuildHUDMsg(eItemLifeEvent.DEFAULT);
    }
    public void Disactivate()
    {
      // Closes any running action with its end packet, then clears input and returns to idle;
      // Update does nothing until Activate runs again.
      _isDeactivated = true;
      if (_currState == _stateFire)
        _sendStopFire();
      else if (_currState == _stateReloading)
        _sendReloadComplete();

      _virtFireButton = false;
      _currState = _stateIdle;
    }
    /* Fire *************************************************************/
    public void SignalFire(bool isFire)
    {
      _virtFireButton = isFire;
    }
    void _stateFire()
    {
      if (_virtFireButton)
      {
        // Holding fire waits out the cooldown without leaving the state; with UseCD 0.2, shots go
        // out at most every 0.2 s.
        if (Time.time < _nextShotTime) return;
        _nextShotTime = Time.time + _tmFire;

        if (_chargeAmount > 0)
        {
          _chargeAmount--;
          OnStateChange.SetValueAndForceNotify(eItemLifeEvent.FIRE);
          return;
        }
      }

      // Reached when fire is released, or when the cooldown has passed with no charge left; either
      // way the attack ends.
      _sendStopFire();
    }
    void _sendStopFire()
    {
      var p = new NetPacket(eOpcode.ITEM_ATTACK_END);
        p.addGUID(_Guid);
        p.addShort(_chargeAmount);
        WorldClient.Inst.Send(p, true, eSendMode.SERVER_AND_LOOPBACK);

      _currState = _stateIdle;
    }
    void _stateIdle()
    {
      if (!_virtFireButton) return;

      // Firing with an empty charge tries a reload instead of starting an attack.
      if (_chargeAmount > 0)
      {
        var p = new NetPacket(eOpcode.ITEM_ATTACK_BEGIN);
        p.addGUID(_Guid);
        WorldClient.Inst.Send(p, true, eSendMode.SERVER_AND_LOOPBACK);
        _currState = _stateFire;
      }
      else
      {
        _try2Reloading();
      }
    }
    /* Reload ***********************************************************/
    public void SignalReload()
    {
      // A manual reload is accepted only from idle with fire released.
      if (_currState != _stateIdle) return;
      if (_virtFireButton) return;

      _try2Reloading();
    }
    void _try2Reloading()
    {
      // No reload starts when the charge is full or the pool is empty; charge 5 of 5, or a pool of
      // 0, returns without sending anything.
      if (_chargeAmount == _chargeMax) return;
      if (_consumeAmount <= 0) return;

      _nextReloadTime = Time.time + _tmReload;
      _currChargedCount = 0;
      _currState = _stateReloading;
      OnStateChange.SetValueAndForceNotify(eItemLifeEvent.CHARGE_BEGIN);

      var p = new NetPacket(eOpcode.ITEM_CHARGE_BEGIN);
      p.addGUID(_Guid);
      WorldClient.Inst.Send(p, true, eSendMode.SERVER_AND_LOOPBACK);
    }
    void _stateReloading()
    {
      // Pressing fire with at least one charge loaded cuts the reload short and reports only the
      // units loaded so far.
      if (_virtFireButton && _chargeAmount > 0)
        { _sendReloadComplete(); return; }
      if (Time.time < _nextReloadTime) return;

      _nextReloadTime = Time.time + _tmFire;
      // Each interval moves one unit, so charge 2/5 with pool 10 becomes 3/5 with pool 9; the
      // reload ends at full charge or an empty pool.
      _currChargedCount ++;
      _chargeAmount++;
      _consumeAmount--;
     if (_chargeAmount == _chargeMax || _consumeAmount == 0) 
        { _sendReloadComplete(); return; }
      OnStateChange.SetValueAndForceNotify(eItemLifeEvent.CHARGE_NEXTONE);
    }
    void _sendReloadComplete()
    {
      var p = new NetPacket(eOpcode.ITEM_CHARGE_END);
      p.addGUID(_Guid);
      // Reports, as one byte, how many units this reload loaded, counted from zero at its start.
      p.addByte(_currChargedCount);
      WorldClient.Inst.Send(p, true, eSendMode.SERVER_AND_LOOPBACK);

      _currState = _stateIdle;
      OnStateChange.SetValueAndForceNotify(eItemLifeEvent.CHARGE_COMPLETE);
    }
    /* private ***********************************************************/
    Items.UItem _carry;
    ObjectGuid _Guid => _carry.Guid;
    ItemData ds => _carry.ds;
    
    bool  _virtFireButton = false;
    int   _currChargedCount;
    float _nextShotTime;
    float _nextReloadTime;

    int _chargeMax;
    int _chargeAmount;
    int _consumeAmount;

    float _tmFire;
    float _tmReload;

    bool _isDeactivated = false;
    Action _currState = null;
    #region GF_hud
    public ReactiveProperty<eItemLifeEvent> OnStateChange { get; private set; } = new ReactiveProperty<eItemLifeEvent>(eItemLifeEvent.DEFAULT);

    void BuildHudInteractiveMsg() 
    {
    }

    void _BuildHUDMsg(eItemLifeEvent cstate)
    {
      switch (cstate)
      {
        case eItemLifeEvent.DEFAULT:
        case eItemLifeEvent.FIRE:
        case eItemLifeEvent.CHARGE_COMPLETE:
          // The fire hint shows when any charge remains, and the reload hint when the charge is
          // not full and the pool has units, each on its own line; charge 0 of 5 with pool 3 shows
          // only Reload, and the status reads 0/3.
          string s = "";
          if (_chargeAmount != 0)
            s += "Fire [<color=lime>RMB</color>]";
          if (_chargeAmount != _chargeMax && _consumeAmount > 0)
          {
            if (_chargeAmount != 0) s += "\n";
            s += "Reload [<color=lime>R</color>]";
          }
          HudInteractive.Inst.SetItemAction(s);
          string s2 = string.Format("{0}/{1}", _chargeAmount, _consumeAmount);
          // The status reads Empty only when both the charge and the pool are zero.
          if (_chargeAmount == 0 && _consumeAmount == 0)
            s2 = "Empty";
          HudInteractive.Inst.SetItemStatus(s2);
          break;
        case eItemLifeEvent.CHARGE_BEGIN:
          HudInteractive.Inst.SetItemStatus("Reloading...");
          break;
        case eItemLifeEvent.CHARGE_NEXTONE:
          HudInteractive.Inst.SetItemStatus(string.Format("Reloading... {0}:{1}/{2}", _chargeAmount, _chargeMax, _consumeAmount));
          break;
      }
    }
    #endregion
}
