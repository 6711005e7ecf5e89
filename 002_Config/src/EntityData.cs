/*
 * Adds a wire format on top of DataObject: a stream of (byte field id, four-byte value) pairs. The
 * pairs are written for every non-zero field or for changed fields only, and are read back until
 * the buffer ends.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;

[Serializable]
public class EntityData : DataObject
{
    [JsonProperty(Order = -97)]
    public string Name;
    [JsonIgnore]
    protected override int LastField { get => (int)eDataField._END; }

    /// <summary>
    /// Сериализует и записывает поля Не 0
    /// </summary>
    public void SerializeFull(netbuf_s nbuf, bool writeDescriptor = true)
    {
        for (int field = 0; field < LastField; field++)
        {
            var val = GetInt(field);
            // Zero slots are skipped, so a receiver never sees them and keeps its own value for
            // those fields.
            if (val != 0)
            {
                nbuf.addByte(field);
                nbuf.addInt(val);
            }
        }
    }
    public void Serialize(netbuf_s nbuf)
    {
        foreach (var field in changedFields)
        {
            nbuf.addByte(field);
            SerializeField(true, field, nbuf);
        }
    }

    public void Deserialize(netbuf_s nbuf)
    {
        while (nbuf.reader != nbuf.length)
        {
            var field = nbuf.getByte();
            changedFields.Add(field);
            SerializeField(false, field, nbuf);
        }
    }
}
