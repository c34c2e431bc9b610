using System;
using System.Collections.Generic;
using System.Linq;
using LanleTroAPI.Enums;
using LanleTroAPI.Windows;

namespace LanleTroAPI.Services
{
    /// <summary>
    /// Collects the results of a job (messages, each with the item it is about) and shows them to the user
    /// </summary>
    public class ResultService
    {
        private readonly List<(string Message, string Item, ResultItemType Type)> _results =
            new List<(string Message, string Item, ResultItemType Type)>();

        /// <summary>
        /// Add a message
        /// </summary>
        public void Add(string message, ResultItemType type) => Add(message, null, type);

        /// <summary>
        /// Add a message about an item (e.g. a document or an element)
        /// </summary>
        public void Add(string message, string item, ResultItemType type)
        {
            lock (_results)
                _results.Add((message, item, type));
        }

        /// <summary>
        /// Show the messages grouped by kind, the messages of one kind joined by the separator
        /// </summary>
        /// <param name="title">Title; the localized "result" when null</param>
        /// <param name="separator">Text between the messages of one kind</param>
        public void Show(string title, string separator)
        {
            var results = Take(true);
            var text = string.Join(
                Environment.NewLine,
                results.GroupBy(r => r.Type).Select(g => string.Join(separator, g.Select(r => WithItem(r.Message, r.Item)))));
            ShowText(title, text, results);
        }

        /// <summary>
        /// Show every message on its own line, in the order they were added
        /// </summary>
        /// <param name="title">Title; the localized "result" when null</param>
        /// <param name="clear">Remove the messages once shown</param>
        public void ShowWithoutGrouping(string title, bool clear)
        {
            var results = Take(clear);
            var text = string.Join(Environment.NewLine, results.Select(r => $"{r.Type}: {WithItem(r.Message, r.Item)}"));
            ShowText(title, text, results);
        }

        private static string WithItem(string message, string item) => string.IsNullOrEmpty(item) ? message : $"{message} ({item})";

        private static void ShowText(string title, string text, List<(string Message, string Item, ResultItemType Type)> results)
        {
            var icon = results.Any(r => r.Type == ResultItemType.Error) ? MessageBoxIcon.Close
                : results.Any(r => r.Type == ResultItemType.Warning) ? MessageBoxIcon.Warning : MessageBoxIcon.Info;
            MessageBox.Show(text, title ?? Language.GetCommonItem("result"), icon);
        }

        private List<(string Message, string Item, ResultItemType Type)> Take(bool clear)
        {
            lock (_results)
            {
                var results = _results.ToList();
                if (clear)
                    _results.Clear();
                return results;
            }
        }
    }
}
