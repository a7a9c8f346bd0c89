/*
 * Reads and writes a single object as JSON text in a file using System.Text.Json default options.
 * A null object leaves the file untouched.
 */
using System.IO;
using System.Text.Json;

namespace Garlelio.Shared.Helpers
{
    public static class SerializeDeserialize
    {
        public static T Deserialize<T>(string filename)
        {
            return JsonSerializer.Deserialize<T>(File.ReadAllText(filename));
        }

        public static void Serialize<T>(T objectType, string filename)
        {
            if (objectType == null)
                return;

            string jsonString = JsonSerializer.Serialize(objectType);
            File.WriteAllText(filename, jsonString);
        }
    }
}
