/*
 * Pairs a localization key with its label text.
 */
namespace Garlelio.Shared.Model
{
    public class LocalizationPair
    {
        public string localizationKey { get; set; }
        public string label { get; set; }
    }
}
