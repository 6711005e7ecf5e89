using System;
using Newtonsoft.Json;

/// <summary>
/// Writes the raw value, type byte and index, so a guid reads back as it was saved.
/// </summary>
public class CustomObjectGUIDConverter : JsonConverter<ObjectGuid>
{
    public override void WriteJson(JsonWriter writer, ObjectGuid value, JsonSerializer serializer)
    {
        writer.WriteValue(value.Value);
    }

    public override ObjectGuid ReadJson(JsonReader reader, Type objectType, ObjectGuid existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        // reader.Value is a boxed long for JSON integers; Convert.ToUInt32 throws if it is out of
        // range.
        return new ObjectGuid(Convert.ToUInt32(reader.Value));
    }
}
