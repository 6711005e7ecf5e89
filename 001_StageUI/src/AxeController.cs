/*
 * Satisfies the item-controller interface with members that do nothing: Activate, Disactivate and
 * the fire, alt-fire and reload signals all return at once.
 */
using System;
using UniRx;
using UnityEngine;

public class AxeController : GModel, IItemController
{
    public ReactiveProperty<eItemLifeEvent> OnStateChange
    {
        get
        {
            throw new NotImplementedException();
        }
    }

    public void Activate()
    {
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
