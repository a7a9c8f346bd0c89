/*
 * Carries the text and button options for a modal dialog; every member except ContainsHyperlinks
 * is fixed by the constructor.
 */
namespace Garlelio.Shared.Model
{
    public class BaseModalData
    {
        /// <summary>
        /// Subtitle comes first, while title is optional and defaults to "Garlelio"; the cancel
        /// button stays hidden unless requested.
        /// </summary>
        public BaseModalData(string subtitle, string message, string okButtonText, string title = "Garlelio", bool showCancelButton = false)
        {
            Title = title;
            Message = message;
            OkButtonText = okButtonText;
            Subtitle = subtitle;
            ShowCancelButton = showCancelButton;
        }

        public string Title { get; private set; }
        public string Message { get; private set; }
        public string OkButtonText { get; private set; }
        public string Subtitle { get; private set; }
        public bool ShowCancelButton { get; private set; }
        public bool ContainsHyperlinks { get; set; }
    }
}
