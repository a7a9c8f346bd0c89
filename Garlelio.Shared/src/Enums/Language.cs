/*
 * Languages, each with a Description attribute holding a readable label; AUTO, the zero default,
 * reads "Set automatically".
 */
using System.ComponentModel;

namespace Garlelio.Shared.Enums
{
    public enum Language
    {
        [Description("Set automatically")]
        AUTO,
        [Description("Deutsch")]
        GER,
        [Description("English")]
        ENG,
        [Description("Español")]
        ESP,
        [Description("Français")]
        FRA,
        [Description("Português")]
        POR
    }
}
