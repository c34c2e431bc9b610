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
            // A value that is not a whole number from 0 to 65535 fails.
            return !int.TryParse(Convert.ToString(value), out var port) || port < 0 || port > 65535
                ? new ValidationResult(false, Language.GetItem("Configurator", "err24"))
                : ValidationResult.ValidResult;
        }
    }
}
