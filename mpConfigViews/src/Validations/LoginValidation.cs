/*
 * Rejects any login whose text contains a dollar sign and returns a localized error. A null value
 * passes as no text.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using LanleTroAPI;

namespace mpConfig.Views.Validations
{
    public class LoginValidation : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return Convert.ToString(value).Contains("$")
                ? new ValidationResult(false, Language.GetItem("Configurator", "err14"))
                : ValidationResult.ValidResult;
        }
    }
}
