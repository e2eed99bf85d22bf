// Stand-in for DataAnnotationsExtensions (not served here): [Integer] accepts a value only when it is
// a whole number (empty values are left to [Required]).
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace DataAnnotationsExtensions
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public class IntegerAttribute : ValidationAttribute
    {
        public IntegerAttribute() : base("The field {0} should be a positive or negative whole number.")
        {
        }

        public override bool IsValid(object value)
        {
            if (value == null) return true;
            long number;
            return long.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out number);
        }
    }
}
