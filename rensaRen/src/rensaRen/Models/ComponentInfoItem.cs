/*
 * Describes one installed component for display: its name, its local name, an optional target
 * product, its local version and a server version that is set later. Setting RemoteVersion raises
 * change events for itself and for the derived IsVisibleVersionAlert, so bindings on the alert
 * refresh too. IsVisible raises its own event. A null local version marks the component Missing
 * for the object's whole lifetime.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using rensaRen.Web.Dto.Enums;

namespace rensaRen.Models
{
    public class ComponentInfoItem : INotifyPropertyChanged
    {
        private Version _remoteVersion;
        private bool _isVisible = true;

        /// <summary>
        /// Инициализирует новый экземпляр <see cref="ComponentInfoItem"/>
        /// </summary>
        /// <param name="name">Имя</param>
        /// <param name="localName">Имя для вывода</param>
        /// <param name="version">Версия</param>
        public ComponentInfoItem(string name, string localName, Version version)
        {
            Name = name;
            LocalName = localName;
            Version = version;

            // Missing is fixed here; a null version makes the alert show whatever RemoteVersion
            // holds.
            if (version == null)
                Missing = true;

            ProductVersions = new List<string>();
        }

        /// <summary>
        /// Инициализирует новый экземпляр <see cref="ComponentInfoItem"/>
        /// </summary>
        /// <param name="name">Имя</param>
        /// <param name="localName">Имя для вывода</param>
        /// <param name="version">Версия</param>
        /// <param name="productFor">Продукт</param>
        public ComponentInfoItem(string name, string localName, Version version, ProductFor productFor)
        {
            Name = name;
            LocalName = localName;
            Version = version;
            // Only this constructor sets ProductFor; the other one leaves it null.
            ProductFor = productFor;

            if (version == null)
                Missing = true;
            ProductVersions = new List<string>();
        }

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; }

        public string LocalName { get; }

        /// <summary>
        /// Entries are appended to Title after LocalName: with LocalName "Tool" and versions 2022
        /// and 2023 the title is "Tool 2022, 2023", and an empty list gives just LocalName. Adding
        /// items raises no change event.
        /// </summary>
        public List<string> ProductVersions { get; }

        /// <summary>
        /// Выводимое имя
        /// </summary>
        public string Title => ProductVersions.Any()
            ? $"{LocalName} {string.Join(", ", ProductVersions)}"
            : LocalName;

        /// <summary>
        /// Продукт
        /// </summary>
        public ProductFor? ProductFor { get; }

        /// <summary>
        /// Версия
        /// </summary>
        public Version Version { get; }

        /// <summary>
        /// Версия на сервере
        /// </summary>
        public Version RemoteVersion
        {
            get => _remoteVersion;
            set
            {
                // Version's == compares by value, so assigning an equal but distinct instance
                // raises nothing.
                if (_remoteVersion == value)
                    return;
                _remoteVersion = value;
                OnPropertyChanged();
                // IsVisibleVersionAlert is computed from RemoteVersion, so its change is announced
                // here as well.
                OnPropertyChanged(nameof(IsVisibleVersionAlert));
            }
        }

        /// <summary>
        /// Missing is tested first, so the comparison never sees a null local version. With 1.2.0
        /// local and 1.3.0 remote the alert shows. While RemoteVersion is still null the comparison
        /// is false, because any version compares greater than null.
        /// </summary>
        public bool IsVisibleVersionAlert => Missing || Version < RemoteVersion;

        public bool Missing { get; }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
