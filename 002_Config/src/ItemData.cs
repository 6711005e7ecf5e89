/*
 * Describes one item instance: which player owns it, which container holds it, its slot number,
 * and counters for durability, stack size, charges, consumption, range and use cast time, each in
 * its own DataObject slot. Every listed field crosses the network as four raw bytes through
 * SerializeField. Other ids fall back to the shared GUID and ENTRY handling.
 */
using Newtonsoft.Json;
using System;
[Serializable]
public class ItemData : EntityData
{
    public override eType TypeId => eType.ITEM;
    protected override int LastField { get => (int)eItemFields._END; }

    /// <summary>
    /// The owner and container guids read as ObjectGuid.Empty while their slots are zero.
    /// </summary>
    public ObjectGuid PlayerOwner
    {
        get => GetGuid(eItemFields.PLAYER_OWNER_GUID);
        set => SetGuid(eItemFields.PLAYER_OWNER_GUID, value);
    }
    public ObjectGuid Contained
    {
        get => GetGuid(eItemFields.CONTAINER_GUID);
        set => SetGuid(eItemFields.CONTAINER_GUID, value);
    }

    //  ~ Общие характеристики
    public int SlotNum
    {
        get => GetInt(eItemFields.SLOT_INDEX);
        set => SetInt(eItemFields.SLOT_INDEX, value);
    }

    public int Durability
    {
        get => GetInt(eItemFields.DURABILITY);
        set => SetInt(eItemFields.DURABILITY, value);
    }
    public int DurabilityMax
    {
        get => GetInt(eItemFields.DURABILITY_MAX);
        set => SetInt(eItemFields.DURABILITY_MAX, value);
    }
    public int StackAmount
    {
        get => GetInt(eItemFields.STACK_AMOUNT);
        set => SetInt(eItemFields.STACK_AMOUNT, value);
    }
    public int ChargeEntry
    {
        get => GetInt(eItemFields.CHARGE_ENTRY);
        set => SetInt(eItemFields.CHARGE_ENTRY, value);
    }
    public int ChargeAmount
    {
        get => GetInt(eItemFields.CHARGE_AMOUNT);
        set => SetInt(eItemFields.CHARGE_AMOUNT, value);
    }

    public int ChargeMax
    {
        get => GetInt(eItemFields.CHARGE_MAX);
        set => SetInt(eItemFields.CHARGE_MAX, value);
    }
    public int ConsumeAmount
    {
        get => GetInt(eItemFields.CONSUME_AMOUNT);
        set => SetInt(eItemFields.CONSUME_AMOUNT, value);
    }
    public float Range
    {
        // Range is a float, but SerializeField sends it through GetInt and SetInt. Both copy the
        // same four bytes, so the float value arrives unchanged.
        get => GetFloat(eItemFields.RANGE);
        set => SetFloat(eItemFields.RANGE, value);
    }
    public int UseCastTime
    {
        get => GetInt(eItemFields.USE_CAST_TIME);
        set => SetInt(eItemFields.USE_CAST_TIME, value);
    }
    // ~ Общие характеристики

    public override void SerializeField(bool isWrite, int fieldId, netbuf_s nbuf)
    {
        switch ((eItemFields)fieldId)
        {
            case eItemFields.PLAYER_OWNER_GUID:
            case eItemFields.CONTAINER_GUID:
            case eItemFields.SLOT_INDEX:
            case eItemFields.DURABILITY:
            case eItemFields.DURABILITY_MAX:
            case eItemFields.STACK_AMOUNT:
            case eItemFields.CHARGE_ENTRY:
            case eItemFields.CHARGE_AMOUNT:
            case eItemFields.CHARGE_MAX:
            case eItemFields.CONSUME_AMOUNT:
            case eItemFields.RANGE:
            case eItemFields.USE_CAST_TIME:
                // Guid slots also go through GetInt, and the bit pattern is kept whether the value
                // is later read as int, uint or guid.
                if (isWrite) nbuf.addInt(GetInt((eItemFields)fieldId));
                else SetInt((eItemFields)fieldId, nbuf.getInt());
                break;
            default:
                // Any id not listed above reaches DataObject, which throws for everything except
                // GUID and ENTRY.
                base.SerializeField(isWrite, fieldId, nbuf);
                break;
        }

    }
}
