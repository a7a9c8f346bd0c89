/*
 * Holds the metadata for one screenshot, its URL and signature, and optionally its raw image bytes
 * in content, along with the workspace and the entry it belongs to.
 */
using System;
using Garlelio.Shared.Model.Base;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class ScreenshotModel : BaseModel
    {
        public string absoluteUrl { get; set; }
        public byte[] content { get; set; }
        public string dateCreated { get; set; }
        public double groupingByDate { get; set; }
        public string entryId { get; set; }
        public string name { get; set; }
        public string randomString { get; set; }
        public string signature { get; set; }
        public string workspaceId { get; set; }
        public string resolution { get; set; }
    }
}
