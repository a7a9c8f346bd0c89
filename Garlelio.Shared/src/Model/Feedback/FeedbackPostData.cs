/*
 * Carries one feedback submission: category and platform keys, the text, and a product research
 * flag.
 */
namespace Garlelio.Shared.Model.Feedback;

public class FeedbackPostData
{
    public string categoryLocalizationKey { get; set; }
    public string platformLocalizationKey { get; set; }
    public string feedback { get; set; }
    public bool productResearch { get; set; }
}
