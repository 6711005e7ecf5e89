/*
 * At Start, sets a use prompt and the carried item's stack count on the interactive HUD, and every
 * frame turns E key presses and releases into SignalUse calls, which only log. Activate caches the
 * item component that the HUD text reads from.
 */
using UniRx;
using UnityEngine;

public class FoodController : GModel, IItemController
{
    Items.UItem _carry;

    public ReactiveProperty<eItemLifeEvent> OnStateChange
    {
        get
        {
			return new ReactiveProperty<eItemLifeEvent>();
        }
    }

    void Start()
    {
        _BuildHudMsg();
    }

    public void Activate()
    {
        _carry = GetComponent<Items.UItem>();
    }


    void Update()
    {
        if (Input.GetKeyDown(KeyCode.E))
        {
            SignalUse(true);
        }

        if (Input.GetKeyUp(KeyCode.E))
        {
            SignalUse(false);
        }
    }

    void SignalUse(bool isSignal)
    {
        Debug.Log(isSignal ? "dwon" : "up");
    }

    void _BuildHudMsg()
    {
        HudInteractive.Inst.SetItemAction("UseIt [E]");
        HudInteractive.Inst.SetItemStatus($"{_carry.ds.StackAmount}");
    }
}
