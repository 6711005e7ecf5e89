/*
 * Mirrors the carried item's charge or stack count on the interactive HUD. Activate caches the
 * item component on the same object, registers BuildMsg for charge amount, charge max and stack
 * amount changes, and builds the text once, so BuildMsg relies on Activate having run first.
 */
using System;
using Items;
using UniRx;
using UnityEngine;

public class DummyController : MonoBehaviour, IItemController
{
    UItem _carry;

    public ReactiveProperty<eItemLifeEvent> OnStateChange
    {
        get
        {
            throw new NotImplementedException();
        }
    }

    HudInteractive _hud
    {
        get
        {
            return HudInteractive.Inst;
        }
    }

    public void Activate()
    {
        _carry = GetComponent<UItem>();

        _carry.AddFieldListener(eItemFields.CHARGE_AMOUNT, this, BuildMsg);
        _carry.AddFieldListener(eItemFields.CHARGE_MAX, this, BuildMsg);
        _carry.AddFieldListener(eItemFields.STACK_AMOUNT, this, BuildMsg);
        // Fills the status straight away instead of waiting for a field change.
        BuildMsg();
    }

    void BuildMsg()
    {
        // A stack maximum of zero selects the charge display, e.g. charge 3 of 5 gives "3/5" and 5
        // of 5 gives "Full (5)".
        if (_carry.ItemEntry.StackMax == 0)
        {
            if (_carry.ds.ChargeAmount == _carry.ds.ChargeMax)
            {
                _hud.SetItemStatus($"Full ({_carry.ds.ChargeMax})");
            }
            else
            {
                _hud.SetItemStatus($"{_carry.ds.ChargeAmount}/{_carry.ds.ChargeMax}");
            }
        }
        else
        {
            // Stacking items compare against the entry's maximum, e.g. 4 of 10 gives "4/10".
            if (_carry.ds.StackAmount == _carry.ItemEntry.StackMax)
            {
                _hud.SetItemStatus($"Full ({_carry.ItemEntry.StackMax})");
            }
            else
            {
                _hud.SetItemStatus($"{_carry.ds.StackAmount}/{_carry.ItemEntry.StackMax}");
            }
        }
    }

    public void Disactivate()
    {

    }

    public void SignalAltFire(bool signalUseItem)
    {

    }

    public void SignalFire(bool signalUseItem)
    {

    }

    public void SignalReload()
    {

    }
}
