/*
 * Keeps every numbered field of a game object in one byte buffer of four-byte slots, so ints,
 * uints, floats and guids share typed get and set accessors keyed by a field enum. Each setter
 * records its field id in changedFields, which network serialization reads to send only what
 * changed. For JSON the guid is kept out and carried by the private Id. Id is filled from the guid
 * before writing and turned back into a guid after reading, with a fresh index from GuidGen when
 * Id is 0.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

[Serializable]
public class DataObject
{
    /// <summary>
    /// Four bytes per field id: field n occupies bytes 4n to 4n+3, so field 3 is bytes 12 to 15.
    /// </summary>
    [JsonIgnore] protected byte[] dbuf;
    [JsonProperty(Order= -100)] private uint Id;
    [JsonIgnore]
    public ObjectGuid Guid
    {
        get => GetGuid(eDataField.GUID);
        set => SetGuid(eDataField.GUID, value);
    }
    [JsonProperty(Order = -99)]
    public int EntryId
    {
        get => GetInt(eDataField.ENTRY);
        set => SetInt(eDataField.ENTRY, value);
    }
    [JsonIgnore]
    public virtual eType TypeId { get; }
    [JsonIgnore]
    protected virtual int LastField { get => (int)eDataField._END; }
    [JsonIgnore]
    public HashSet<int> changedFields { get; private set; } = new HashSet<int>();

    [JsonIgnore]
    public string savePath = string.Empty;

    public DataObject()
    {
        // LastField is virtual, so the most derived override sizes the buffer even though this
        // runs in the base constructor.
        dbuf = new byte[4 * LastField];
    }
    public void SetGuid<R>(R index, uint rawValue)
    {
        // The index must box to an int-based enum or an int, because the unboxing cast to int
        // fails for any other type.
        int i = 4 * (int)(object)index;
        Buffer.BlockCopy(BitConverter.GetBytes(rawValue), 0, dbuf, i, sizeof(uint));
        MarkField(index);
    }
    public void SetGuid<R>(R index, ObjectGuid val)
    {
        int i = 4 * (int)(object)index;
        Buffer.BlockCopy(BitConverter.GetBytes(val.Value), 0, dbuf, i, sizeof(uint));
        MarkField(index);
    }
    public void SetGuid<R>(R index, eType typeId, uint entityIndex)
    {
        int i = 4 * (int)(object)index;
        Buffer.BlockCopy(BitConverter.GetBytes(new ObjectGuid(typeId, entityIndex).Value), 0, dbuf, i, sizeof(uint));
        MarkField(index);
    }
    public void SetGuidType<R>(R index, eType typeId)
    {
        int i = 4 * (int)(object)index;
        // Changes only the fourth byte of the slot and leaves the other three bytes of the stored
        // value as they were.
        dbuf[i + 3] = (byte)typeId;
        MarkField(index);
    }
    public ObjectGuid GetGuid<R>(R index)
    {
        uint v = GetUInt(index);
        // A zero slot reads as ObjectGuid.Empty rather than as a guid built from 0.
        if (v == 0) return ObjectGuid.Empty;
        return new ObjectGuid(v);
    }
    public void SetInt<R>(R index, int val)
    {
        int i = 4 * (int)(object)index;
        Buffer.BlockCopy(BitConverter.GetBytes(val), 0, dbuf, i, sizeof(int));
        MarkField(index);
    }
    public void SetUInt<R>(R index, uint val)
    {
        int i = 4 * (int)(object)index;
        Buffer.BlockCopy(BitConverter.GetBytes(val), 0, dbuf, i, sizeof(uint));
        MarkField(index);
    }
    public int GetInt<R>(R index)
    {
        int i = 4 * (int)(object)index;
        return BitConverter.ToInt32(dbuf, i);

    }
    public uint GetUInt<R>(R index)
    {
        int i = 4 * (int)(object)index;
        return BitConverter.ToUInt32(dbuf, i);
    }
    public void SetFloat<R>(R index, float val)
    {
        int i = 4 * (int)(object)index;
        Buffer.BlockCopy(BitConverter.GetBytes(val), 0, dbuf, i, sizeof(float));
        MarkField(index);
    }
    public float GetFloat<R>(R index)
    {
        int i = 4 * (int)(object)index;
        return BitConverter.ToSingle(dbuf, i);

    }
    public void ClearChangedList()
    {
        changedFields.Clear();
    }
    public bool HasChanged()
    {
        return changedFields.Count > 0;
    }
    protected void MarkField<T>(T fieldId)
    {
        // This is a set, so writing the same field twice still lists it only once.
        changedFields.Add((int)(object)fieldId);
    }
    [OnDeserialized]
    internal void OnDeserializedMethod(StreamingContext context)
    {
        OnDeserializedMethod();
    }
    public virtual void OnDeserializedMethod()
    {
        // This setter marks GUID as changed. Together with the EntryId setter that runs during
        // reading, a freshly loaded object already has changed fields recorded.
        if (Id == 0) this.SetGuid(eDataField.GUID, new ObjectGuid(TypeId, GuidGen.Next));
        else this.SetGuid(eDataField.GUID, new ObjectGuid(TypeId, Id));
    }
    [OnSerializing]
    internal void OnSerializedMethod(StreamingContext context)
    {
        OnSerialized();
    }

    public virtual void OnSerialized()
    {
        // Runs before writing, so the saved Id is the guid's index.
        Id = Guid.Index;
    }
    public virtual void SerializeField(bool isWrite, int fieldId, netbuf_s nbuf)
    {
        switch ((eDataField)fieldId)
        {
            case eDataField.GUID:
            case eDataField.ENTRY:
                if (isWrite) nbuf.addInt(GetInt(fieldId));
                else SetInt(fieldId, nbuf.getInt());
                break;
            default:
                // Only GUID and ENTRY are handled at this level. Derived classes pass here every
                // id they do not recognise, and it throws.
                throw new NullReferenceException($"Server. Entity._SerializeField>isWrite: {isWrite}, fieldId: {fieldId}, data: {JsonUtility.ToJson(this)}");
        }
    }
}
