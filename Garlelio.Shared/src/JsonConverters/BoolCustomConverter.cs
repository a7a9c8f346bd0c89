/*
 * Converts between JSON booleans and bool, reading a JSON null as false instead of failing; any
 * other non-boolean token still makes GetBoolean throw, and writing emits the value unchanged.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Garlelio.Shared.JsonConverters
{
    public class BoolCustomConverter : JsonConverter<bool>
    {
        public override bool Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
                return false;

            return reader.GetBoolean();
        }

        public override void Write(Utf8JsonWriter writer, bool value, JsonSerializerOptions options)
        {
            writer.WriteBooleanValue(value);
        }
    }
}
