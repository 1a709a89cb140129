/*
 * Validation attribute that applies Required only when another property of the validated object
 * equals a given value, compared by ToString text; otherwise any value passes.
 */
using System.ComponentModel.DataAnnotations;

namespace RennoVik.SSO.Utils.CustomValidationAttributes
{
    public class RequiredIfAttribute : RequiredAttribute
    {
        private string PropertyName { get; set; }

        private object DesiredValue { get; set; }

        public RequiredIfAttribute(string propertyName, object desiredvalue)
        {
            PropertyName = propertyName;
            DesiredValue = desiredvalue;
        }

        protected override ValidationResult IsValid(object value, ValidationContext context)
        {
            object instance = context.ObjectInstance;
            object propertyValue = instance.GetType().GetProperty(PropertyName)?.GetValue(instance, null);

            // A missing or null property yields null and never matches, so validation succeeds.
            if (propertyValue?.ToString() == DesiredValue.ToString())
            {
                return base.IsValid(value, context);
            }
            return ValidationResult.Success;
        }
    }
}
