namespace Garlelio.Shared.JsonConverters;

using System;
using System.Text.Json.Serialization;

public class JsonCustomAttribute: JsonConverterAttribute
{
  // Specifies that properties or fields that are annotated
  // with the JsonConverterAttribute attribute use a specified custom converter when serializing and deserializing.
  public override JsonConverter CreateConverter(Type typeToConvert)
  {
    // Only int and bool get a custom converter; any other property type annotated with this
    // attribute throws during serializer setup.
    if (typeToConvert == typeof(int))
    {
      return new IntCustomConverter();
    }
    else if (typeToConvert == typeof(bool))
    {
      return new BoolCustomConverter();
    }

    throw new Exception("Invalid data type for json conversion");
  }
}
