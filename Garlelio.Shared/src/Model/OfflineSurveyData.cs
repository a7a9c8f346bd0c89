/*
 * Holds survey answers for one workspace as three string dictionaries: goals, sizes and models.
 */
using System.Collections.Generic;
using Garlelio.Shared.Model.Base;

namespace Garlelio.Shared.Model
{
    public class OfflineSurveyData : BaseModel
    {
        public string WorkspaceId { get; set; }

        /// <summary>
        /// All three dictionaries stay null until they are assigned.
        /// </summary>
        public Dictionary<string, string> PrimaryGoals { get; set; }
        public Dictionary<string, string> Sizes        { get; set; }
        public Dictionary<string, string> Models       { get; set; }
    }
}
