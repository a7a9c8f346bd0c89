/*
 * String codes that identify custom field kinds, one constant per kind. TEXT's value is "TXT", not
 * its name, so compare against the constant rather than a literal.
 */
namespace Garlelio.Shared.Helpers;

public static class CustomFieldTypes
{
    public const string TEXT = "TXT";
    public const string LINK = "LINK";
    public const string NUMBER = "NUMBER";
    public const string DROPDOWN_SINGLE = "DROPDOWN_SINGLE";
    public const string DROPDOWN_MULTIPLE = "DROPDOWN_MULTIPLE";
    public const string CHECKBOX = "CHECKBOX";
}
