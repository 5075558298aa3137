/*
 * Abstract validation attribute. It reads other properties of the validated object by reflection,
 * sums the decorated value with its complement properties and sums the other properties or fixed
 * values, each as a decimal. It then checks the subclass's Comparison between the two sums. If
 * there is one DateTime with one other value and no complement, the two are compared as dates
 * instead. IsValid fills propertyValue, otherPropertyValue and propertyDisplayNames, and they stay
 * set on the instance after it returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace DataModels.Validations
{
    /// <summary>
    /// Each member states how the decorated side must relate to the other side.
    /// </summary>
    public enum Comparison
    {
        EQUALS,
        GREATER_THAN,
        GREATER_THAN_OR_EQUALS,
        LESS_THAN,
        /// <summary>
        /// This member is handled by the default branch of IsValid, so any value not listed there
        /// also acts as less-or-equal.
        /// </summary>
        LESS_THAN_OR_EQUAL
    }

    /// <summary>
    /// Compares the decorated property with the sum of other properties (or of fixed values). A
    /// single other property may also be a date. The decorated value may itself be added to the
    /// complement properties. Nothing is compared while a value is missing.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public abstract class LogicOperatorAttribute : ValidationAttribute
    {
        private readonly Comparison comparison;
        private readonly List<string> complementProperties = new List<string>();
        private readonly List<long> values = new List<long>();

        /// <summary>
        /// Names of the properties the decorated value is compared against. This list stays empty
        /// when the fixed-values constructor is used.
        /// </summary>
        protected readonly List<string> properties = new List<string>();
        protected readonly Dictionary<string, string> propertyDisplayNames = new Dictionary<string, string>();
        /// <summary>
        /// Each IsValid call overwrites these two fields with the compared values: the two dates,
        /// or the two decimal sums.
        /// </summary>
        protected object propertyValue;
        protected object otherPropertyValue;

        protected LogicOperatorAttribute(Comparison comparison, params string[] properties)
        {
            this.comparison = comparison;
            this.properties.AddRange(properties);
        }

        /// <summary>
        /// The properties list stays empty here, so the other side holds only these numbers.
        /// </summary>
        protected LogicOperatorAttribute(Comparison comparison, params long[] values)
        {
            this.comparison = comparison;
            this.values.AddRange(values);
        }

        /// <summary>
        /// complementProperties is a comma separated list of properties added to the decorated one.
        /// </summary>
        protected LogicOperatorAttribute(string complementProperties, Comparison comparison, params string[] properties)
            : this(comparison, properties)
        {
            // Splits on commas, drops empty entries and trims the rest: "A, B," gives A and B.
            this.complementProperties.AddRange(complementProperties.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()));
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            object instance = validationContext.ObjectInstance;
            var others = new List<object>();
            foreach (string property in properties)
            {
                PropertyInfo propertyInfo = instance.GetType().GetProperty(property);
                // An unknown name gives a failing result that names it, rather than an exception.
                if (propertyInfo == null)
                    return new ValidationResult(string.Format("Unknown property {0}", property));
                DisplayAttribute display = propertyInfo.GetCustomAttribute<DisplayAttribute>();
                // Uses the [Display] name if there is one, and otherwise the property name itself.
                propertyDisplayNames[property] = display?.GetName() ?? property;
                others.Add(propertyInfo.GetValue(instance));
            }
            foreach (long otherValue in values)
            {
                // Each fixed value is keyed by its own text, so its display name is the number.
                propertyDisplayNames[otherValue.ToString()] = otherValue.ToString();
                others.Add(otherValue);
            }

            var own = new List<object> { value };
            foreach (string property in complementProperties)
                own.Add(instance.GetType().GetProperty(property)?.GetValue(instance));

            // Any missing value, or nothing to compare against, passes. This leaves presence
            // checks to other attributes.
            if (own.Any(v => v == null) || others.Count == 0 || others.Any(v => v == null))
                return ValidationResult.Success;

            int result;
            // Dates are compared only in this exact shape. The other value goes through
            // Convert.ToDateTime.
            if (own.Count == 1 && others.Count == 1 && value is DateTime)
            {
                propertyValue = value;
                otherPropertyValue = others[0];
                result = ((DateTime)value).CompareTo(Convert.ToDateTime(others[0]));
            }
            else
            {
                // Example: value 3 with complement 2 against others 4 and 1 gives 5 against 5.
                // EQUALS passes and GREATER_THAN fails. A value that is not numeric makes
                // Convert.ToDecimal throw.
                decimal ownSum = own.Sum(v => Convert.ToDecimal(v));
                decimal otherSum = others.Sum(v => Convert.ToDecimal(v));
                propertyValue = ownSum;
                otherPropertyValue = otherSum;
                result = ownSum.CompareTo(otherSum);
            }

            bool valid;
            switch (comparison)
            {
                case Comparison.EQUALS: valid = result == 0; break;
                case Comparison.GREATER_THAN: valid = result > 0; break;
                case Comparison.GREATER_THAN_OR_EQUALS: valid = result >= 0; break;
                case Comparison.LESS_THAN: valid = result < 0; break;
                default: valid = result <= 0; break;
            }

            // On failure the message is built from the member's display name by
            // FormatErrorMessage.
            return valid ? ValidationResult.Success : new ValidationResult(FormatErrorMessage(validationContext.DisplayName));
        }
    }
}
