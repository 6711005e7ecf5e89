/*
 * Adds health, mana, hunger, speed and main-hand item fields for any unit. They are stored in
 * DataObject slots and sent over the network through SerializeField.
 */
using UnityEngine;

public class UnitData : EntityData
{
    public override eType TypeId => eType.UNIT;

    public int HealthMax
    {
        get => GetInt(eUnitField.HEALTH_MAX);
        set => SetInt(eUnitField.HEALTH_MAX, value);
    }
    public int Health
    {
        get => GetInt(eUnitField.HEALTH);
        set => SetInt(eUnitField.HEALTH, value);
    }
    public int ManaMax
    {
        get => GetInt(eUnitField.MANA_MAX);
        set => SetInt(eUnitField.MANA_MAX, value);
    }
    public int Mana
    {
        get => GetInt(eUnitField.MANA);
        set => SetInt(eUnitField.MANA, value);
    }
    public int Hunger
    {
        get => GetInt(eUnitField.HUNGER);
        set => SetInt(eUnitField.HUNGER, value);
    }
    public float Speed
    {
        get => GetFloat(eUnitField.SPEED);
        set => SetFloat(eUnitField.SPEED, value);
    }
    public ObjectGuid MainHand
    {
        get => GetGuid(eUnitField.MAIN_HAND);
        set => SetGuid(eUnitField.MAIN_HAND, value);
    }
    protected override int LastField { get => (int)eUnitField._END; }

    public override void SerializeField(bool isWrite, int fieldId, netbuf_s nbuf)
    {
        switch ((eUnitField)fieldId)
        {
            case eUnitField.HEALTH_MAX:
            case eUnitField.HEALTH:
            case eUnitField.MANA_MAX:
            case eUnitField.MANA:
            case eUnitField.HUNGER:
            case eUnitField.SPEED:
            case eUnitField.MAIN_HAND:
                // Speed is a float and MainHand a guid, yet both go through GetInt and SetInt.
                // Those copy the slot's four bytes unchanged, so the value survives the trip.
                if (isWrite) nbuf.addInt(GetInt((eUnitField)fieldId));
                else SetInt((eUnitField)fieldId, nbuf.getInt());
                break;
            default:
                // Ids not listed here fall to DataObject, which handles only GUID and ENTRY and
                // throws for the rest.
                base.SerializeField(isWrite, fieldId, nbuf);
                break;
        }

    }

}
