/*
 * Serializable abstract base that gives every model a string id property.
 */
using System;

namespace Garlelio.Shared.Model.Base
{
    [Serializable]
    public abstract class BaseModel : IBaseModel
    {
        [NonSerialized]
        public const string EMPTY_ELEMENT_ID = "";

        public string id { get; set; }
    }
}
