using System;
using System.Threading.Tasks;
using LanleTroAPI.Windows;

namespace LanleTroAPI
{
    /// <summary>
    /// Runs user actions and shows their exceptions instead of letting them end the program
    /// </summary>
    public static class SafeExecute
    {
        /// <summary>
        /// Run the action; an exception is shown in the exception box
        /// </summary>
        /// <param name="action">Action</param>
        /// <param name="message">Text shown with the exception</param>
        public static void Execute(Action action, string message = null)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception, message);
            }
        }

        /// <summary>
        /// Run the task; an exception is shown in the exception box
        /// </summary>
        public static async Task ExecuteAsync(Func<Task> action)
        {
            try
            {
                await action();
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }
    }
}
