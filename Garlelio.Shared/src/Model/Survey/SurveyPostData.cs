/*
 * Carries the chosen answers as one localization key string each for primary goal, team size and
 * billing model.
 */
namespace Garlelio.Shared.Model.Survey
{
    public class SurveyPostData
    {
        public string primaryGoalLocalizationKey { get; set; }

        public string teamSizeLocalizationKey { get; set; }

        public string billingModelLocalizationKey { get; set; }
    }
}
