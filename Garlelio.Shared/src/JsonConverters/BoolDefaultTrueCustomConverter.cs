/*
 * Bool converter that differs from BoolCustomConverter only in reading a JSON null as true; other
 * non-boolean tokens make GetBoolean throw, and writing always emits true or false, never null.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Garlelio.Shared.JsonConverters
{
    public class BoolDefaultTrueCustomConverter : JsonConverter<bool>
    {
        public override bool Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
                return true;

            return reader.GetBoolean();
        }

        public override void Write(Utf8JsonWriter writer, bool value, JsonSerializerOptions options)
        {
            writer.WriteBooleanValue(value);
        }
    }
}
