/*
 * Reads a JSON number as an int, treating a JSON null as 0 instead of failing; a number with a
 * fraction or outside the Int32 range makes GetInt32 throw.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Garlelio.Shared.JsonConverters
{
    public class IntCustomConverter : JsonConverter<int>
    {
        public override int Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
                return 0;

            return reader.GetInt32();
        }

        public override void Write(Utf8JsonWriter writer, int number, JsonSerializerOptions options)
        {
            writer.WriteNumberValue(number);
        }
    }
}
