/*
 * Defines the static item templates loaded into dbc.item and the spells an item can trigger, with
 * helpers derived from the template's numbers.
 */
using System;
using System.Linq;

[Serializable]
public class ItemSpell
{
    public string SpellId;
    public eItemSpellTrigger SpellTrigger;
    /// <summary>
    /// Looks the spell up in dbc.spell on every access, and an unknown SpellId throws
    /// KeyNotFoundException.
    /// </summary>
    public Config.SpellProto spell => dbc.spell[SpellId];
}

[Serializable]
public class ItemProto : Config.EntryBase
{
    public eItemClass Class;
    public eItemSubclass SubClass;

    public string Prefab;
    public string Title;
    public string Desc;
    public int SellPrice;
    public int BuyPrice;

    public int StackMax;
    public int DurabilityMax;

    public float UseCD;

    public int ChargeMax;
    public float ChargeLoadTime;
    public int ChargeLoadAtOnce;
    public eItemSubclass ChargeSubclass;

    public ItemSpell[] Spells;

    /// <summary>
    /// A StackMax of 0 or 1 means the item is not stackable.
    /// </summary>
    public bool IsStackable => StackMax > 1;
    public bool UseConsume => ChargeSubclass != 0;
    public bool CanBeIntake => SubClass == eItemSubclass.CONSUME_FOOD
                            || SubClass == eItemSubclass.CONSUME_WATER
                            || SubClass == eItemSubclass.CONSUME_POTION
                            || SubClass == eItemSubclass.CONSUME_BANDAGE;

    public int GetCastTime()
    {
        // Without spells, UseCD is scaled by 1000, so 1.5 gives 1500.
        if (Spells == null) return (int)(UseCD * 1000f);
        var castTime = 0;
        foreach (var spell in Spells)
        {
            // The longest spell cast time wins, and an empty array gives 0.
            castTime = Math.Max(castTime, spell.spell.CastTime);
        }
        return castTime;
    }
}
