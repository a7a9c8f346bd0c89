/*
 * Attribute that makes System.Text.Json read a bool member through BoolDefaultTrueCustomConverter,
 * so a JSON null becomes true; placing it on any non-bool member throws when the converter is
 * requested.
 */
using System.Text.Json.Serialization;

namespace Garlelio.Shared.JsonConverters
{
    public class ArchiveCustomAttribute : JsonConverterAttribute
    {
        public override JsonConverter? CreateConverter(Type typeToConvert)
        {
            if (typeToConvert == typeof(bool))
            {
                return new BoolDefaultTrueCustomConverter();
            }
            else
            {
                throw new Exception("Invalid data type for json conversion");
            }
        }
    }
}
