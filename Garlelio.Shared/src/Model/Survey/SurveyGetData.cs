/*
 * Carries whether a survey should be shown and the three LocalizationPair option lists offered for
 * its goal, team-size and billing-model questions.
 */
namespace Garlelio.Shared.Model.Survey
{
    using System.Collections.Generic;

    public class SurveyGetData
    {
        public bool showSurvey { get; set; }

        public List<LocalizationPair> primaryGoalOptions { get; set; }

        public List<LocalizationPair> teamSizeOptions { get; set; }

        public List<LocalizationPair> billingModelOptions { get; set; }
    }
}
