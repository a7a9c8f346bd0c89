/*
 * A currency record that adds a code to the shared base model.
 */
using Garlelio.Shared.Model.Base;

namespace Garlelio.Shared.Model
{
    public class Currency : BaseModel
    {
        public string code { get; set; }
    }
}
