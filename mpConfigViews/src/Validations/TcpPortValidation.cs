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
            // that is not a whole number fails like one over the bound.
            return !int.TryParse(Convert.ToString(value), out var port) || port > 65535
                ? new ValidationResult(false, Language.GetItem("Configurator", "err24"))
                : ValidationResult.ValidResult;
        }
    }
}
