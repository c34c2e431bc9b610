/*
 * Collects exceptions and variable values in memory and turns them into log text or an emailed
 * report. AddExceptionToLog filters out network, cancellation and parse failures and keeps the
 * latest HTML error text aside for ShowHtmlException. Other entries go into two lists: one for the
 * mailed report and one for notifications. GetLog drains the list it reads, and SendLog builds the
 * report with GetLog(false) and sends it over SMTP using settings fetched from the API.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using LanleTroAPI.Web;
using rensaRen.Web.Dto;
using rensaRen.Xaml;
using Newtonsoft.Json;

namespace rensaRen;

/// <summary>
/// Логгирование ошибок
/// </summary>
public static class ErrorsLogger
{
    /// <summary>
    /// Entries for the mailed report; UnauthorizedAccessException entries are left out of it.
    /// </summary>
    private static readonly List<ExceptionInfo> Exceptions = new List<ExceptionInfo>();

    /// <summary>
    /// Gets the same ExceptionInfo instances as Exceptions, plus UnauthorizedAccessException
    /// entries.
    /// </summary>
    private static readonly List<ExceptionInfo> ExceptionsForNotification = new List<ExceptionInfo>();

    /// <summary>
    /// The set drops identical name/value lines, and it is never cleared, so each line appears in
    /// every later log.
    /// </summary>
    private static readonly HashSet<string> Variables = new HashSet<string>();

    private static readonly string NewLine = Environment.NewLine;

    /// <summary>
    /// Only the latest HTML message is kept; a newer one overwrites it.
    /// </summary>
    private static string _htmlExceptionMessage;

    /// <summary>
    /// Добавление исключения
    /// </summary>
    /// <param name="exception"><see cref="Exception"/></param>
    /// <param name="additionalMessage">Дополнительное сообщение - например, по обрабатываемому объекту</param>
    public static void AddExceptionToLog(Exception exception, string additionalMessage = null)
    {
        // Filtering comes first, so excluded exception types never reach either list or the HTML
        // message.
        if (!IsValidForLog(exception))
        {
            return;
        }

        if (exception == null || string.IsNullOrEmpty(exception.Message))
            return;
        // ToLower makes the tag match case-insensitive. Such a message is kept for
        // ShowHtmlException instead of being logged.
        if (exception.Message.ToLower().Contains("<html"))
        {
            _htmlExceptionMessage = exception.Message;
            return;
        }

        var ei = new ExceptionInfo(exception, additionalMessage);
        if (!(exception is UnauthorizedAccessException))
            Exceptions.Add(ei);
        ExceptionsForNotification.Add(ei);
    }

    /// <summary>
    /// Добавление имени и значения переменной в лог
    /// </summary>
    /// <param name="variableName">Имя переменной</param>
    /// <param name="variableValue">Значение переменной</param>
    public static void AddVariableToLog(string variableName, object variableValue)
    {
        Variables.Add($"VariableName: {variableName},\tVariableValue: {variableValue}");
    }

    /// <summary>
    /// Доступны исключения для уведомления
    /// </summary>
    /// <returns></returns>
    public static bool HasExeptionsForNotification()
    {
        return ExceptionsForNotification.Count > 0;
    }

    /// <summary>
    /// Получить текст лога
    /// </summary>
    /// <param name="forNotification">Лог для уведомления</param>
    /// <returns></returns>
    public static string GetLog(bool forNotification)
    {
        string log;
        // Only the list that was read is cleared. For example, after GetLog(true) the same
        // exceptions are still in Exceptions for SendLog. Only the non-notification log adds the
        // user email.
        if (forNotification)
        {
            log = string.Join(NewLine, ExceptionsForNotification.Select(i => i.GetForLog())) +
                  NewLine +
                  "==== Variables ====" + NewLine +
                  string.Join(NewLine, Variables);
            ExceptionsForNotification.Clear();
        }
        else
        {
            log = string.Join(NewLine, Exceptions.Select(i => i.GetForLog())) +
                  NewLine +
                  "==== Variables ====" + NewLine +
                  "User email: " + GetUserEmail() + NewLine +
                  string.Join(NewLine, Variables);
            Exceptions.Clear();
        }

        return log;
    }

    /// <summary>
    /// Показать сообщение с текст html-сообщения об исключении
    /// </summary>
    public static void ShowHtmlException()
    {
        // Server error 500 pages are never shown. The message is cleared after the dialog closes,
        // so each stored message is shown at most once.
        if (!string.IsNullOrEmpty(_htmlExceptionMessage) &&
            UpdaterSettings.ShowHtmlExceptionMessage &&
            !UpdaterHelpers.IsShowedHtmlExceptionMessage &&
            !_htmlExceptionMessage.Contains("500 Internal Server Error"))
        {
            var window = new HtmlException(_htmlExceptionMessage);
            window.ShowDialog();
            _htmlExceptionMessage = string.Empty;
        }
    }

    /// <summary>
    /// Отправить лог об ошибке
    /// </summary>
    public static async void SendLog()
    {
        // Only the mailed-report list is checked; notification-only entries never trigger sending.
        if (Exceptions.Count == 0)
            return;

        try
        {
            using var client = await ApiClient.CreateClientAsync();
            var emailSettings = await client.GetFeedbackEmailSettings();
            // When settings are missing or unavailable the method returns before GetLog, so the
            // collected exceptions stay for a later call.
            if (emailSettings == null ||
                !emailSettings.IsAvailable())
                return;

            // The same configured address is used as sender and recipient.
            var fromAddress = new MailAddress(emailSettings.Address, "AutoUpdater error report");
            var toAddress = new MailAddress(emailSettings.Address);

            using var message = new MailMessage(fromAddress, toAddress);
            message.Subject = "AutoUpdater error report";

            // GetLog(false) clears Exceptions while the body is built, so those entries are gone
            // even if sending then fails.
            message.Body =
                $"Version: {typeof(ErrorsLogger).Assembly.GetName().Version}{NewLine}" +
                $"OS Version: {Environment.OSVersion}{NewLine}{NewLine}" +
                "==== Exceptions ====" + NewLine +
                GetLog(false);

            message.IsBodyHtml = false;

            using var smtp = new SmtpClient(emailSettings.Host, emailSettings.Port);
            smtp.Credentials = new NetworkCredential(emailSettings.UserName, emailSettings.Password);
            smtp.EnableSsl = true;
            await smtp.SendMailAsync(message).ConfigureAwait(true);
        }
        catch
        {
            // ignore
        }
    }

    private static bool IsValidForLog(Exception exception)
    {
        if (exception is TaskCanceledException)
        {
            return false;
        }

        if (exception is HttpRequestException)
        {
            return false;
        }

        if (exception is WebException)
        {
            return false;
        }

        if (exception is JsonReaderException)
        {
            return false;
        }

        if (exception.Message.Contains("Failed to communicate with the given AppBar"))
        {
            return false;
        }

        if (exception.Message.Contains("Failed to find an AppBar that matched the given criteria"))
        {
            return false;
        }

        if (exception.Message.Contains("502 Bad Gateway"))
        {
            return false;
        }

        // Only a direct SocketException or one as the immediate inner exception is caught here;
        // deeper nesting is not searched.
        if (exception is SocketException || exception.InnerException is SocketException)
        {
            return false;
        }

        if (exception is UriFormatException)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Holds one logged exception with its optional context text and the local time it was logged.
    /// </summary>
    private sealed class ExceptionInfo
    {
        private readonly DateTime _dateTime;
        private readonly string _additionalMessage;
        private readonly Exception _exception;

        public ExceptionInfo(Exception exception, string additionalMessage)
        {
            _dateTime = DateTime.Now;
            _exception = exception;
            _additionalMessage = additionalMessage;
        }

        public string GetForLog()
        {
            var result = new StringBuilder();
            // The local time is converted to UTC in the text. Exception.ToString already includes
            // inner exceptions, and the loop below also appends each one under its own heading.
            result.AppendLine($"UTC: {_dateTime.ToUniversalTime()}: {_exception}");
            if (!string.IsNullOrEmpty(_additionalMessage))
                result.AppendLine("Additional message: " + _additionalMessage);
            var exception = _exception;
            while (exception.InnerException != null)
            {
                exception = exception.InnerException;
                result.AppendLine("== Inner Exception ==");
                result.AppendLine(exception.ToString());
            }

            return result.ToString();
        }
    }

    /// <summary>
    /// Returns the email value stored under the current user's registry key, or an empty string
    /// when the key or value is missing.
    /// </summary>
    private static string GetUserEmail()
    {
        // Current user
        string userEmail;
        var productKey = Registry.CurrentUser.OpenSubKey(@"Software\ModPlus");
        if (productKey != null)
        {
            using (productKey)
            {
                userEmail = productKey.GetValue("email")?.ToString() ?? string.Empty;
            }
        }
        else
            return string.Empty;

        return userEmail;
    }
}
