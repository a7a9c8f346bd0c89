/*
 * Carries two lists of LocalizationPair options, one for platforms and one for categories.
 */
namespace Garlelio.Shared.Model.Feedback;

public class FeedbackGetData
{
    public List<LocalizationPair> platformOptions { get; set; }
    public List<LocalizationPair> categoryOptions { get; set; }
}
