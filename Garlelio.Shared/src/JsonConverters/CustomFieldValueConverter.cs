/*
 * Maps a loosely typed JSON value to a CustomFieldValue that holds a type tag and a string value,
 * and writes it back according to that tag. Reading stores strings, booleans, numbers and arrays
 * of strings as text. Writing turns the tag back into the matching JSON token. Tags that Write
 * does not handle, including the "none", "other" and "errorr" tags that Read can produce, come out
 * as JSON null.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;

namespace Garlelio.Shared.JsonConverters
{
    public class CustomFieldValueConverter : JsonConverter<CustomFieldValue>
    {
        public override CustomFieldValue Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Starts with both fields set, so every path, including the catch, returns a non-null
            // object.
            CustomFieldValue retVal = new CustomFieldValue()
            {
                type = "",
                value = "",
            };

            try
            {
                if (reader.TokenType == JsonTokenType.String)
                {
                    retVal.type = "string";
                    retVal.value = reader.GetString();
                }
                else if (reader.TokenType == JsonTokenType.True)
                {
                    retVal.type = "bool";
                    retVal.value = "true";
                }
                else if (reader.TokenType == JsonTokenType.False)
                {
                    retVal.type = "bool";
                    retVal.value = "false";
                }
                else if (reader.TokenType == JsonTokenType.Null)
                {
                    retVal.type = "null";
                    retVal.value = null;
                }
                else if (reader.TokenType == JsonTokenType.None)
                {
                    retVal.type = "none";
                    retVal.value = "";
                }
                else if (reader.TokenType == JsonTokenType.StartArray)
                {
                    // Items are read up to EndArray, and only the string items are joined with
                    // '|'; for example ["a", 5, "b"] becomes "a|b" and the number is dropped.
                    retVal.type = "multiselect";
                    retVal.value = "";

                    while (reader.TokenType != JsonTokenType.EndArray)
                    {
                        reader.Read();
                        if (reader.TokenType == JsonTokenType.String)
                        {
                            retVal.value += reader.GetString() + "|";
                        }
                    }

                    // Removes the separator left after the last item; an empty array keeps the
                    // empty string.
                    if (retVal.value.EndsWith("|"))
                    {
                        retVal.value = retVal.value.Substring(0, retVal.value.Length - 1);
                    }
                }
                else if (reader.TokenType == JsonTokenType.Number)
                {
                    // The number is stored with two decimals in the current culture, so 3.14159
                    // becomes "3.14" where the period is the decimal separator; a number outside
                    // the decimal range throws and lands in the catch.
                    decimal valueDecimal = reader.GetDecimal();
                    retVal.value = $"{valueDecimal:f2}";
                    retVal.type = "double";
                }
                else
                {
                    retVal.type = "other";
                    retVal.value = "xxx";
                }
            }
            catch (Exception)
            {
                // Any failure while reading leaves the "errorr" tag, which Write emits as null.
                retVal.type = "errorr";
                retVal.value = "xxx";
            }

            return retVal;
        }

        public override void Write(Utf8JsonWriter writer, CustomFieldValue value, JsonSerializerOptions options)
        {
            // A null value, or the literal text "None", is written as JSON null whatever the tag.
            if (value.value == null)
            {
                writer.WriteNullValue();
                return;
            }

            if (value.value == "None")
            {
                writer.WriteNullValue();
                return;
            }

            if (value.type == "string")
            {
                writer.WriteStringValue(value.value);
                return;
            }

            if (value.type == "bool")
            {
                // Convert.ToBoolean accepts "true" and "false" without regard to case, which
                // matches what Read stores for boolean tokens.
                writer.WriteBooleanValue(Convert.ToBoolean(value.value));
                return;
            }

            if (value.type == "double")
            {
                // When NumberFormatUtil returns null, the field is written as JSON null rather
                // than as a number.
                double? resultAsDouble = NumberFormatUtil.ToDouble(value.value, "PERIOD_COMMA");

                if (resultAsDouble != null)
                {
                    writer.WriteNumberValue(resultAsDouble.Value);
                }
                else
                {
                    writer.WriteNullValue();
                }

                return;
            }

            if (value.type == "multiselect")
            {
                writer.WriteStartArray();

                // Splitting on '|' reverses the join done in Read, so "a|b" gives ["a", "b"]; an
                // empty value writes [] rather than [""].
                if (value.value.Length > 0)
                {
                    foreach (string s in value.value.Split('|'))
                    {
                        writer.WriteStringValue(s);
                    }
                }

                writer.WriteEndArray();
                return;
            }

            writer.WriteNullValue();
        }
    }
}
