/*
 * Stores one XML-serialized object per type in UpdateItemsStorage.xml in
 * UpdaterSettings.TemporaryDirectory, under a root element with that name. The constructor loads
 * the file or starts an empty root. Set replaces the element named after the object's type and
 * rewrites the whole file. Get deserializes that element, or returns a new instance when it is
 * missing or unreadable. Elements are keyed by the short type name, so two types with the same
 * Name in different namespaces share one slot.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace rensaRen
{
    /// <summary>
    /// Service for saving and loading Updater update items info
    /// </summary>
    public class UpdateItemsSaveService
    {
        private readonly string _fileFullName;
        private readonly string _mainNodeName;
        /// <summary>
        /// This is the in-memory copy. Get reads only from it, so changes written to the file by
        /// another instance after loading are not seen.
        /// </summary>
        private XElement _xDoc;

        // A serializer made with a root attribute builds a new assembly each time, so one is kept
        // per type.
        private static readonly ConcurrentDictionary<Type, XmlSerializer> RootSerializers = new ConcurrentDictionary<Type, XmlSerializer>();

        /// <inheritdoc />
        public UpdateItemsSaveService()
        {
            _mainNodeName = "UpdateItemsStorage";

            _fileFullName = Path.Combine(UpdaterSettings.TemporaryDirectory, _mainNodeName + ".xml");

            LoadOrCreate();
        }

        /// <summary>
        /// Set update item into save file
        /// </summary>
        /// <param name="data"></param>
        public void Set(object data)
        {
            var type = data.GetType();
            var typeName = type.Name;

            // The element name comes from the serializer's default root for the type. Get looks it
            // up by type.Name, so the two must agree for the value to be found again.
            var serializer = new XmlSerializer(type);

            using (var ms = new MemoryStream())
            {
                serializer.Serialize(ms, data);
                ms.Position = 0;
                using (var reader = XmlReader.Create(ms))
                {
                    var xdoc = XElement.Load(reader);

                    // The xmlns declarations that XmlSerializer adds are removed so that stored
                    // elements carry no namespace attributes.
                    xdoc.Attributes().Where(e => e.IsNamespaceDeclaration).Remove();

                    // Removing the existing element first keeps at most one element per type name.
                    _xDoc.Element(typeName)?.Remove();
                    _xDoc.Add(xdoc);
                }
            }

            // FileMode.Create truncates the file, so every Set writes out the whole document.
            Save();
        }

        /// <summary>
        /// Get update item from save file
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T Get<T>()
        {
            var type = typeof(T);
            var typeName = type.Name;
            try
            {
                var typeElement = _xDoc.Element(typeName);
                if (typeElement != null)
                {
                    // For reference types, IsNullable accepts an element marked xsi:nil as null.
                    var xRoot = new XmlRootAttribute
                    {
                        ElementName = typeName,
                        IsNullable = !type.IsValueType
                    };

                    // The serializer is built once per type. Its root name depends only on the
                    // type, so the xRoot captured on the first call is correct for later calls.
                    var serializer = RootSerializers.GetOrAdd(type, t => new XmlSerializer(t, xRoot));
                    using (var reader = typeElement.CreateReader())
                        return (T)serializer.Deserialize(reader);
                }
            }
            catch (Exception)
            {
                // ignored
            }

            // A missing element or any deserialization error gives a new instance. This call is
            // outside the try, so a T without a public parameterless constructor throws here.
            return Activator.CreateInstance<T>();
        }

        /// <summary>
        /// Delete save file
        /// </summary>
        public void Delete()
        {
            if (File.Exists(_fileFullName))
            {
                // try 3 times
                var tries = 0;
                // Up to three attempts, with a one-second pause after each failure, so the method
                // gives up silently after about three seconds. The in-memory document is kept, and
                // the next Set writes it back to disk.
                while (tries < 3)
                {
                    try
                    {
                        tries++;
                        File.Delete(_fileFullName);
                    }
                    catch
                    {
                        Thread.Sleep(1000);
                        continue;
                    }

                    break;
                }
            }
        }

        private void Save()
        {
            using (var fs = new FileStream(_fileFullName, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                _xDoc.Save(fs);
            }
        }

        private void LoadOrCreate()
        {
            var create = false;
            if (File.Exists(_fileFullName))
            {
                try
                {
                    using (var fs = new FileStream(_fileFullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        _xDoc = XElement.Load(fs);
                    }
                }
                catch (Exception)
                {
                    // An unreadable or malformed file is treated like a missing one. It stays on
                    // disk until the next Set overwrites it.
                    create = true;
                }
            }
            else
            {
                create = true;
            }

            if (create)
            {
                _xDoc = new XElement(_mainNodeName);
            }
        }
    }
}
