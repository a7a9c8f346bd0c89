/*
 * Holds the project and task ids that break entries use by default.
 */
using System;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class DefaultBreakEntities
    {
        public string projectId { get; set; }
        public string taskId { get; set; }
    }
}
