/*
 * Holds the three display labels used for grouped projects, projects and tasks.
 */
using System;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class CustomLabels
    {
        public string projectGroupingLabel { get;set; }
        public string projectLabel { get;set; }
        public string taskLabel { get;set; }
    }
}
