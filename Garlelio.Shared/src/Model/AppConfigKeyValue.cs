/*
 * A single configuration entry held as a key and its string value.
 */
using Garlelio.Shared.Model.Base;

namespace Garlelio.Shared.Model
{
    public class AppConfigKeyValue : BaseModel
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
