using System;
using Newtonsoft.Json;

/// <summary>
/// Writes only the 24-bit index, so the type byte is lost on a save and read back as zero.
/// </summary>
public class CustomObjectGUIDConverter : JsonConverter<ObjectGuid>
{
    public override void WriteJson(JsonWriter writer, ObjectGuid value, JsonSerializer serializer)
    {
        writer.WriteValue(value.Index);
    }

    public override ObjectGuid ReadJson(JsonReader reader, Type objectType, ObjectGuid existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        // reader.Value is a boxed long for JSON integers; Convert.ToUInt32 throws if it is out of
        // range.
        return new ObjectGuid(Convert.ToUInt32(reader.Value));
    }
}
