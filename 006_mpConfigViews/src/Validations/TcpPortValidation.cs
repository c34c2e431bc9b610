using System;
using System.Globalization;
using System.Windows.Controls;
using LanleTroAPI;

namespace mpConfig.Views.Validations
{
    public class TcpPortValidation : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Only the upper bound of 65535 is checked, so zero and negative values pass; a value
            // that cannot be converted throws from Convert.ToInt32 instead of failing validation.
            return Convert.ToInt32(value) > 65535
                ? new ValidationResult(false, Language.GetItem("Configurator", "err24"))
                : ValidationResult.ValidResult;
        }
    }
}
