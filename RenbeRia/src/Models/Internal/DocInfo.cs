/*
 * Holds the state kept for one document: its name and path, flags for modification, saving,
 * creation, prompting and restoring, and a duplicate-free set of linked file path names.
 */
using System;
using System.Collections.Generic;

namespace RenbeRia.Models.Internal
{
    internal class DocInfo
    {
        public DocInfo(string name, string pathName)
        {
            Name = name;
            PathName = pathName;
            LinkFilePathNames = new HashSet<string>();
        }

        public string Name { get; set; }

        public string PathName { get; set; }

        public bool Modified { get; set; }

        public bool NeedSave { get; set; }

        /// <summary>
        /// Set to local time when the object is created.
        /// </summary>
        public DateTime JobTime { get; set; } = DateTime.Now;

        public bool Created { get; set; }

        public bool Prompt { get; set; }

        public bool NeedRestoreFromOpenState { get; set; }

        public bool IsSavedByService { get; set; }

        public HashSet<string> LinkFilePathNames { get; }
    }
}
