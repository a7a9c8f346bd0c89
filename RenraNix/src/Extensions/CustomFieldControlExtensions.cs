/*
 * Decides whether a custom field control's content differs from the value stored in a time entry
 * for the same field id. It returns false when the entry is null, has no field values, or has no
 * value for that id. Only the first value whose id matches is compared.
 */
using RenraNix.Controls.Base;
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Model;

namespace RenraNix.Extensions;

public static class CustomFieldControlExtensions
{
    public static bool IsFieldChanged(this ICustomFieldControl customFieldControl, TimeEntry entry)
    {
        if (entry?.customFieldValues is null || entry.customFieldValues.Count <= 0)
        {
            return false;
        }

        var customField = entry.customFieldValues.FirstOrDefault(x => x.customFieldId == customFieldControl.Id);

        if (customField is null)
        {
            return false;
        }

        // With NUMBER, both sides are formatted with COMMA_PERIOD_FORMAT before comparing, so
        // differently written numbers can match. MULTI_SELECT turns a null stored value into an
        // empty string. CHECKBOX compares with OrdinalIgnoreCase, and other types compare the raw
        // strings.
        return customFieldControl.Type switch
        {
            "NUMBER" => !StringUtil.AreEqual(
                NumberFormatUtil.FormatNumber(customFieldControl.Content, NumberFormatUtil.COMMA_PERIOD_FORMAT),
                NumberFormatUtil.FormatNumber(customField.value?.value, NumberFormatUtil.COMMA_PERIOD_FORMAT)),

            "MULTI_SELECT" => !StringUtil.AreEqual(
                customFieldControl.Content,
                string.IsNullOrEmpty(customField.value?.value)
                    ? string.Empty
                    : customField.value?.value),

            "CHECKBOX" => !StringUtil.AreEqual(
                customFieldControl.Content,
                customField.value?.value,
                StringComparison.OrdinalIgnoreCase),

            _ => !StringUtil.AreEqual(
                customFieldControl.Content,
                customField.value?.value)
        };
    }
}
