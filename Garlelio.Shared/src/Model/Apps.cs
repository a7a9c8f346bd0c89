/*
 * Wraps the Windows-specific settings under a single windows property.
 */
using System;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class Apps
    {
        public Windows windows { get; set; }
    }
}
