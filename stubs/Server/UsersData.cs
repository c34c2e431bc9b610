// Stand-in for the vendor's web services, not the real service: the users' files, kept under DATA/HOST/usersdata.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Server
{
    /// <summary>
    /// The users' files calls
    /// </summary>
    public sealed partial class WebStandIn
    {
        private void Upload(HttpListenerContext context, string host)
        {
            var parts = ParseMultipart(ReadBody(context), context.Request.ContentType);
            var file = parts.FirstOrDefault(p => p.Name == "file" && !string.IsNullOrEmpty(p.FileName));
            if (file.Data == null)
                throw new StandInError(400, "BadRequest", "No file part");

            bool Flag(string name) =>
                bool.TryParse(parts.Where(p => p.Name == name).Select(p => Encoding.UTF8.GetString(p.Data)).FirstOrDefault(), out var value) && value;

            var tree = parts.Where(p => p.Name == "PathTree").Select(p => Encoding.UTF8.GetString(p.Data)).ToArray();
            var directory = UserFolder(host, tree);
            var target = Local(directory, Path.GetFileName(file.FileName));
            var written = false;
            lock (_sync)
            {
                if (File.Exists(target) && Flag("CreateWithNewName"))
                {
                    var name = Path.GetFileNameWithoutExtension(target);
                    var extension = Path.GetExtension(target);
                    for (var i = 1; File.Exists(target); i++)
                        target = Path.Combine(directory, $"{name} ({i}){extension}");
                }

                if (!File.Exists(target) || Flag("Overwrite"))
                {
                    Directory.CreateDirectory(directory);
                    File.WriteAllBytes(target, file.Data);
                    written = true;
                }
            }

            SendJson(context, written);
        }

        private void FileInfos(HttpListenerContext context, string host)
        {
            var directory = UserFolder(host, PathTree(context));
            var files = Directory.Exists(directory) ? Directory.GetFiles(directory).OrderBy(f => f) : Enumerable.Empty<string>();
            SendJson(context, files.Select(f => new
            {
                FileName = Path.GetFileName(f),
                Created = File.GetCreationTime(f),
                Extension = Path.GetExtension(f),
                NameWithoutExtension = Path.GetFileNameWithoutExtension(f)
            }));
        }

        private void Download(HttpListenerContext context, string host)
        {
            var path = Local(UserFolder(host, PathTree(context)), context.Request.QueryString["fileName"] ?? string.Empty);
            if (!File.Exists(path))
                throw new StandInError(404, "NotFound", "No such user file");
            Send(context, 200, "application/octet-stream", File.ReadAllBytes(path));
        }

        private void Clear(HttpListenerContext context, string host)
        {
            var directory = UserFolder(host, PathTree(context));
            lock (_sync)
            {
                if (Directory.Exists(directory))
                {
                    foreach (var file in Directory.GetFiles(directory))
                        File.Delete(file);
                }
            }

            Send(context, 200, "application/json", new byte[0]);
        }

        private string UserFolder(string host, string[] tree) => Local(new[] { host, "usersdata" }.Concat(tree).ToArray());

        private static string[] PathTree(HttpListenerContext context) =>
            context.Request.QueryString.GetValues("pathTree") ?? new string[0];

        /// <summary>
        /// Splits a multipart/form-data body into its parts (name, file name or null, bytes)
        /// </summary>
        private static List<(string Name, string FileName, byte[] Data)> ParseMultipart(byte[] body, string contentType)
        {
            var boundary = Regex.Match(contentType ?? string.Empty, "boundary=\"?([^\";]+)\"?", RegexOptions.IgnoreCase);
            if (!boundary.Success)
                throw new StandInError(400, "BadRequest", "Not multipart/form-data");

            var delimiter = Encoding.ASCII.GetBytes("\r\n--" + boundary.Groups[1].Value);
            var parts = new List<(string, string, byte[])>();
            // the first delimiter may open the body without a line break before it
            var position = IndexOf(body, delimiter.Skip(2).ToArray(), 0);
            if (position < 0)
                return parts;
            position += delimiter.Length - 2;
            while (position + 2 <= body.Length && !(body[position] == '-' && body[position + 1] == '-'))
            {
                var headersEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), position);
                var next = headersEnd < 0 ? -1 : IndexOf(body, delimiter, headersEnd + 4);
                if (next < 0)
                    break;

                var headers = Encoding.UTF8.GetString(body, position, headersEnd - position);
                var data = new byte[next - headersEnd - 4];
                Array.Copy(body, headersEnd + 4, data, 0, data.Length);
                parts.Add((HeaderParameter(headers, "name"), HeaderParameter(headers, "filename"), data));
                position = next + delimiter.Length;
            }

            return parts;
        }

        private static string HeaderParameter(string headers, string name)
        {
            var extended = Regex.Match(headers, $@"\b{name}\*=(?:utf-8'[^']*')?([^;\r\n]+)", RegexOptions.IgnoreCase);
            if (extended.Success)
                return Uri.UnescapeDataString(extended.Groups[1].Value.Trim());

            var match = Regex.Match(headers, $@"\b{name}=(?:""([^""]*)""|([^;\r\n]*))", RegexOptions.IgnoreCase);
            if (!match.Success)
                return null;

            var value = match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value.Trim();
            var encoded = Regex.Match(value, @"^=\?utf-8\?B\?(.*)\?=$", RegexOptions.IgnoreCase);
            return encoded.Success ? Encoding.UTF8.GetString(Convert.FromBase64String(encoded.Groups[1].Value)) : value;
        }

        private static int IndexOf(byte[] haystack, byte[] needle, int start)
        {
            for (var i = start; i <= haystack.Length - needle.Length; i++)
            {
                var j = 0;
                while (j < needle.Length && haystack[i + j] == needle[j])
                    j++;
                if (j == needle.Length)
                    return i;
            }

            return -1;
        }
    }
}
