using System;

namespace LanleTroAPI.Windows
{
    /// <summary>
    /// Shows exceptions to the user
    /// </summary>
    public static class ExceptionBox
    {
        /// <summary>
        /// Show the exception
        /// </summary>
        /// <param name="exception">Exception</param>
        /// <param name="message">Text shown before it</param>
        public static void Show(Exception exception, string message = null)
        {
            var text = string.IsNullOrEmpty(message) ? exception.ToString() : message + Environment.NewLine + exception;
            MessageBox.Show(text, Language.GetCommonItem("error"), MessageBoxIcon.Close);
        }

        /// <summary>
        /// Show the exception
        /// </summary>
        public static void ShowInExceptionBox(this Exception exception) => Show(exception);
    }
}
