/*
 * Holds a typed custom field value and decides when two such values are equal. The comparison in
 * AreTheSame depends on the declared type: bool values ignore case, double values are normalized
 * by FormatNumber first, and anything else uses the default AreEqual comparison. A missing object
 * counts as equal to one whose value is blank.
 */
using System;
using Garlelio.Shared.Helpers;

namespace Garlelio.Shared.Model
{
    [Serializable]
    public class CustomFieldValue
    {
        public bool isRequired { get; set; }
        public string type { get; set; }
        public string value { get; set; }

        public CustomFieldValue() { }

        /// <summary>
        /// Copies the three properties one by one. A null argument throws NullReferenceException.
        /// </summary>
        public CustomFieldValue(CustomFieldValue customFieldValue)
        {
            isRequired = customFieldValue.isRequired;
            type       = customFieldValue.type;
            value      = customFieldValue.value;
        }

        public override string ToString()
        {
            return $"Value:{value}; Type:{type}; IsRequired:{isRequired}";
        }

        /// <summary>
        /// If one side is null, the other must have a null or whitespace value. For example, null
        /// and a value of " " are the same. Types must match ignoring case before any value is
        /// compared.
        /// </summary>
        public static bool AreTheSame(CustomFieldValue customFieldValue1, CustomFieldValue customFieldValue2)
        {
            if(customFieldValue1 == null && customFieldValue2 == null)
                return true;

            if(customFieldValue1 == null)
                return string.IsNullOrWhiteSpace(customFieldValue2.value);

            if(customFieldValue2 == null)
                return string.IsNullOrWhiteSpace(customFieldValue1.value);

            if(!customFieldValue1.type.AreEqual(customFieldValue2.type, StringComparison.OrdinalIgnoreCase))
                return false;

            var isBool  = !string.IsNullOrWhiteSpace(customFieldValue1.type) && customFieldValue1.type.Equals("bool", StringComparison.OrdinalIgnoreCase);
            var isFloat = !string.IsNullOrWhiteSpace(customFieldValue1.type) && customFieldValue1.type.Equals("double", StringComparison.OrdinalIgnoreCase);

            if(isBool)
                return customFieldValue1.value.AreEqual(customFieldValue2.value, StringComparison.OrdinalIgnoreCase);

            if(isFloat)
                return customFieldValue1.value.FormatNumber("COMMA_PERIOD").AreEqual(customFieldValue2.value.FormatNumber("COMMA_PERIOD"), null);

            return customFieldValue1.value.AreEqual(customFieldValue2.value);
        }
    }
}
