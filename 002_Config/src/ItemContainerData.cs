/*
 * Holds a container's position and orientation in DataObject slots, with a Position array as the
 * JSON form of the three coordinates. The array is copied into the slots after JSON reading and
 * refreshed from the slots just before writing. Between those points the slots, not the array,
 * hold the live values.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
[Serializable]
public class ItemContainerData : EntityData
{
    public override eType TypeId => eType.ITEM_CONTAINER;
    /// <summary>
    /// Only this array goes to JSON; the X, Y and Z properties are ignored by JSON.
    /// </summary>
    public float[] Position = new float[3];
    [JsonIgnore]
    public float PositionX
    {
        get => GetFloat(eItemContainerFields.POSITION);
        set => SetFloat(eItemContainerFields.POSITION, value);
    }
    [JsonIgnore]
    public float PositionY
    {
        get => GetFloat(eItemContainerFields.POSITION_Y);
        set => SetFloat(eItemContainerFields.POSITION_Y, value);
    }
    [JsonIgnore]
    public float PositionZ
    {
        get => GetFloat(eItemContainerFields.POSITION_Z);
        set => SetFloat(eItemContainerFields.POSITION_Z, value);
    }
    public float Orient
    {
        get => GetFloat(eItemContainerFields.ORIENT);
        set => SetFloat(eItemContainerFields.ORIENT, value);
    }

    protected override int LastField { get => (int)eItemContainerFields._END; }

    public override void OnDeserializedMethod()
    {
        // The base call runs first so the guid is set before the coordinates are copied. Each copy
        // goes through a setter and marks its field as changed.
        base.OnDeserializedMethod();
        PositionX = Position[0];
        PositionY = Position[1];
        PositionZ = Position[2];
    }
    public override void OnSerialized()
    {
        base.OnSerialized();
        // Copies the live slot values into the array before it is written to JSON.
        Position[0] = PositionX;
        Position[1] = PositionY;
        Position[2] = PositionZ;
    }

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
                // Ids that match a listed eItemFields value travel as four raw bytes, floats
                // included. Other ids go to DataObject, which accepts only GUID and ENTRY.
                if (isWrite) nbuf.addInt(GetInt((eItemFields)fieldId));
                else SetInt((eItemFields)fieldId, nbuf.getInt());
                break;
            default:
                base.SerializeField(isWrite, fieldId, nbuf);
                break;
        }

    }

}
