/*
 * Lets a component react to the newly selected Language.
 */
using Garlelio.Shared.Enums;

namespace RenraNix.ViewModels.Interfaces
{
    public interface ILanguageAware
    {
        void LanguageChanged (Language language);

    }
}
