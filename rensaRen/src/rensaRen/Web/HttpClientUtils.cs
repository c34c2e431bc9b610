using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using rensaRen.Web.Models.Exceptions;
using Newtonsoft.Json;

namespace rensaRen.Web
{
    /// <summary>
    /// Методы расширения для HttpClient
    /// </summary>
    public static class HttpClientUtils
    {
        /// <summary>
        /// Получить данные
        /// </summary>
        /// <param name="response">Response</param>
        /// <typeparam name="T">Тип ответа</typeparam>
        /// <returns>Результат указанного типа</returns>
        public static async Task<T> GetDataAsync<T>(this HttpResponseMessage response) where T : new()
        {
            // A "null" body deserializes to null, which the cast turns into default(T), so callers
            // may receive null despite the new() constraint.
            var result = JsonConvert.DeserializeObject(
                await response.Content.ReadAsStringAsync().ConfigureAwait(false), typeof(T));
            return (T)result;
        }

        /// <summary>
        /// Сериализовать объект в StringContent
        /// </summary>
        /// <param name="dto">Объект для сериализации</param>
        /// <returns>StringContent</returns>
        public static StringContent ToStringContent(this object dto)
        {
            return new StringContent(JsonConvert.SerializeObject(dto), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// Обработка ошибки
        /// </summary>
        /// <param name="response">Response</param>
        /// <exception cref="ClientException">Если произошла ошибка сервера</exception>
        public static async Task HandleErrorAsync(this HttpResponseMessage response)
        {
            // Only status 400 and above is handled. 1xx to 3xx responses pass silently.
            if ((int)response.StatusCode >= 400)
            {
                var contentType = response.Content.Headers.ContentType;
                // HTML error pages, as from a proxy or web server, are passed on as raw text
                // because they cannot be parsed as ErrorModel.
                if (contentType != null && contentType.MediaType == "text/html")
                {
                    throw new ClientException(
                        await response.Content.ReadAsStringAsync().ConfigureAwait(false),
                        response.StatusCode.ToString());
                }

                // A non-JSON body makes JsonConvert throw here, so the caller sees a
                // JsonReaderException instead of a ClientException.
                var errorModel = await response.GetDataAsync<ErrorModel>().ConfigureAwait(false);
                if (errorModel != null)
                {
                    throw new ClientException(errorModel.Error, errorModel.StatusCode.ToString());
                }

                // Reached only when the body deserializes to null, such as an empty body or the
                // literal "null".
                throw new WebException($"Error with code: {response.StatusCode}");
            }
        }

        /// <summary>
        /// Обработка ошибки с указанием деталей запроса
        /// </summary>
        /// <param name="response">Response</param>
        /// <param name="details">Details of the request, kept in the exception's Data["Details"]</param>
        public static async Task HandleErrorAsync(this HttpResponseMessage response, List<string> details)
        {
            try
            {
                await response.HandleErrorAsync().ConfigureAwait(false);
            }
            catch (Exception exception) when (details != null)
            {
                exception.Data["Details"] = string.Join(Environment.NewLine, details);
                throw;
            }
        }

        /// <summary>
        /// Преобразовать объект запроса в <see cref="NameValueCollection"/>
        /// </summary>
        /// <param name="queryObject">Объект запроса</param>
        /// <returns><see cref="NameValueCollection"/></returns>
        public static NameValueCollection ToNameValueCollection(this object queryObject)
        {
            var collection = new NameValueCollection();
            foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(queryObject))
            {
                // A null property becomes an empty string, so ToQueryString emits it as "key="
                // rather than dropping it.
                var value = descriptor.GetValue(queryObject)?.ToString() ?? string.Empty;
                collection.Add(descriptor.Name, value);
            }

            return collection;
        }

        /// <summary>
        /// Преобразовать объект запроса в строку с параметрами запроса
        /// </summary>
        /// <param name="queryObject">Объект запроса</param>
        /// <returns>Строка с параметраим запроса</returns>
        /// <remarks>Без знака "?" в начале строки</remarks>
        public static string ToQueryString(this object queryObject) => ToQueryString(ToNameValueCollection(queryObject));

        /// <summary>
        /// Преобразовать <see cref="NameValueCollection"/> в строку с параметрами запроса
        /// </summary>
        /// <param name="nvc"><see cref="NameValueCollection"/></param>
        /// <returns>Строка с параметраим запроса</returns>
        /// <remarks>Без знака "?" в начале строки</remarks>
        public static string ToQueryString(this NameValueCollection nvc)
        {
            if (nvc == null)
                return string.Empty;

            var stringBuilder = new StringBuilder();

            foreach (string key in nvc.Keys)
            {
                if (string.IsNullOrWhiteSpace(key))
                    continue;

                string[] values = nvc.GetValues(key);

                if (values == null)
                    continue;

                foreach (string value in values)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        // Despite the remark that the result has no "?", the first pair is
                        // prefixed with "?". Example: {a=1, b=""} gives "?a=1&b=".
                        stringBuilder.Append(stringBuilder.Length == 0 ? "?" : "&");
                        stringBuilder.AppendFormat("{0}={1}", Uri.EscapeDataString(key), Uri.EscapeDataString(value));
                    }
                    else
                    {
                        stringBuilder.Append(stringBuilder.Length == 0 ? "?" : "&");
                        stringBuilder.AppendFormat("{0}=", Uri.EscapeDataString(key));
                    }
                }
            }

            return stringBuilder.ToString();
        }
    }
}
