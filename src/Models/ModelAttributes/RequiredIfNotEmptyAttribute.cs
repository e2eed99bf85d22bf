/*
 * Validation attribute that fails a property left empty while another named property on the same
 * object holds a value.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace TabletDirector.Models.ModelAttributes
{
    /// <summary>The property is required when the named other property holds a non-empty value.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RequiredIfNotEmptyAttribute : ValidationAttribute
    {
        public RequiredIfNotEmptyAttribute(string dependentProperty)
        {
            DependentProperty = dependentProperty;
        }

        public string DependentProperty { get; private set; }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // Looks the dependent property up by reflection; a name that matches no public
            // property makes GetProperty return null, and this line then throws.
            var other = validationContext.ObjectType.GetProperty(DependentProperty).GetValue(validationContext.ObjectInstance, null);
            // Convert.ToString turns null into an empty string, so null counts as empty, while an
            // int 0 becomes "0" and counts as set.
            if (!string.IsNullOrEmpty(Convert.ToString(other)) && string.IsNullOrEmpty(Convert.ToString(value)))
            {
                return new ValidationResult(string.Format("{0} is required when {1} is set.", validationContext.DisplayName, DependentProperty));
            }
            return ValidationResult.Success;
        }
    }
}
