/*
 * Keeps the list of viewport color schemes and which one is current. The constructor fills the
 * list in a fixed order: the built-in light scheme, then the user's saved schemes, then a match
 * against the host's current color options. If nothing matches, a scheme captured from the live
 * options is inserted and selected. The commands add, rename or remove schemes in place.
 * ApplyTheme writes the current scheme back to the host, and Save stores only the non-system
 * schemes.
 */
namespace RenbeRia.ViewModels.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Autodesk.Revit.DB;
    using Enums;
    using Models.Internal;
    using LanleTroAPI;
    using LanleTroAPI.Mvvm;
    using LanleTroAPI.Services;
    using LanleTroStyle.Controls;
    using LanleTroStyle.Controls.Dialogs;
    using Utils;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public class RevitColorShemesContext : ObservableObject
    {
        private readonly UserSettingsService _userSettingsService;

        private RevitColorSheme _currentColorSheme;

        public RevitColorShemesContext()
        {
            // The settings section name is shared by Load and Save, so both read and write the
            // same stored list.
            _userSettingsService = new UserSettingsService("RevitColorShemes");
            ColorShemes = new ObservableCollection<RevitColorSheme>();
            // The order matters. The system scheme must sit at index 0 before the saved ones are
            // appended, and detection runs last so it can search the full list.
            AddSystemShemes();
            Load();
            DetectCurrentColorSheme();
        }

        public ObservableCollection<RevitColorSheme> ColorShemes { get; }

        public RevitColorSheme CurrentColorSheme
        {
            get => _currentColorSheme;
            // The rename flag is raised here too, since it depends on which scheme is current.
            set
            {
                if (_currentColorSheme == value)
                    return;

                _currentColorSheme = value;
                OnPropertyChanged(nameof(CurrentColorSheme));
                OnPropertyChanged(nameof(IsEnabledRenameSheme));
            }
        }

        /// <summary>
        /// Always false, so anything bound to it stays hidden.
        /// </summary>
        public bool IsVisibleThemeSelection => false;

        public ICommand NewShemeCommand
        {
            get
            {
                // A new command object is built on every read of the property.
                return new AsyncCommand<LanleTroWindow>(
                    win => SafeExecute.ExecuteAsync(async () =>
                    {
                        string name = await DialogManager.ShowInputAsync(
                            win,
                            Language.GetItem("RevitDlls", "cs4"),
                            null,
                            new MetroDialogSettings
                            {
                                AffirmativeButtonText = Language.GetCommonItem("accept"),
                                NegativeButtonText = Language.GetCommonItem("cancel")
                            });
                        // An empty result or a cancelled dialog adds nothing.
                        if (!string.IsNullOrEmpty(name))
                        {
                            // The new scheme copies every color and the theme from the current
                            // one. It is marked non-system so Save keeps it and RemoveSheme
                            // accepts it.
                            var newSheme = new RevitColorSheme
                            {
                                IsSystem = false,
                                Name = name,
                                Theme = CurrentColorSheme.Theme,
                                BackgroundColor = CurrentColorSheme.BackgroundColor,
                                SelectionColor = CurrentColorSheme.SelectionColor,
                                SelectionSemitransparent = CurrentColorSheme.SelectionSemitransparent,
                                PreselectionColor = CurrentColorSheme.PreselectionColor,
                                AlertColor = CurrentColorSheme.AlertColor,
                                CalculatingColor = CurrentColorSheme.CalculatingColor,
                                EditingColor = CurrentColorSheme.EditingColor
                            };
                            ColorShemes.Add(newSheme);
                            CurrentColorSheme = newSheme;
                        }
                    }));
            }
        }

        public ICommand RenameShameCommand
        {
            get
            {
                return new AsyncCommand<LanleTroWindow>(
                    win => SafeExecute.ExecuteAsync(async () =>
                {
                    string name = await DialogManager.ShowInputAsync(
                        win,
                        Language.GetItem("RevitDlls", "cs4"),
                        null,
                        new MetroDialogSettings
                        {
                            DefaultText = CurrentColorSheme.Name,
                            AffirmativeButtonText = Language.GetCommonItem("accept"),
                            NegativeButtonText = Language.GetCommonItem("cancel")
                        });
                    // Only the name changes; the colors are untouched and no uniqueness check is
                    // made.
                    if (!string.IsNullOrEmpty(name))
                        CurrentColorSheme.Name = name;
                }));
            }
        }

        /// <summary>
        /// System schemes (the light one and the detected one) keep their names.
        /// </summary>
        public bool IsEnabledRenameSheme => !CurrentColorSheme.IsSystem;

        public ICommand RemoveSheme
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        SafeExecute.Execute(() =>
                        {
                            // The can-execute test below allows only non-system schemes here. The
                            // light system scheme at index 0 can never be removed, so First()
                            // after removal lands on it.
                            ColorShemes.Remove(CurrentColorSheme);
                            CurrentColorSheme = ColorShemes.First();
                        });
                    },
                    _ => !CurrentColorSheme.IsSystem);
            }
        }

        public void ApplyTheme()
        {
            var colorOptions = ColorOptions.GetColorOptions();
            // Each stored media color is converted to the host's color type; the Theme value is
            // not written.
            colorOptions.BackgroundColor = CurrentColorSheme.BackgroundColor.ToRevitColor();
            colorOptions.SelectionColor = CurrentColorSheme.SelectionColor.ToRevitColor();
            colorOptions.SelectionSemitransparent = CurrentColorSheme.SelectionSemitransparent;
            colorOptions.PreselectionColor = CurrentColorSheme.PreselectionColor.ToRevitColor();
            colorOptions.AlertColor = CurrentColorSheme.AlertColor.ToRevitColor();
            colorOptions.CalculatingColor = CurrentColorSheme.CalculatingColor.ToRevitColor();
            colorOptions.EditingColor = CurrentColorSheme.EditingColor.ToRevitColor();
        }

        public void Save()
        {
            // Only user schemes are stored. System schemes are rebuilt by the constructor, so
            // saving them would duplicate them on the next load.
            _userSettingsService.Set(ColorShemes.Where(s => !s.IsSystem).ToList(), "ColorShemes");
        }

        private void AddSystemShemes()
        {
            var sheme = new RevitColorSheme()
            {
                IsSystem = true,
                Name = Language.GetItem("RevitDlls", "cs6"),
                Theme = RevitTheme.Light,
                BackgroundColor = System.Windows.Media.Color.FromRgb(255, 255, 255),
                SelectionColor = System.Windows.Media.Color.FromRgb(0, 59, 189),
                SelectionSemitransparent = true,
                PreselectionColor = System.Windows.Media.Color.FromRgb(0, 59, 189),
                AlertColor = System.Windows.Media.Color.FromRgb(255, 128, 0),
                CalculatingColor = System.Windows.Media.Color.FromRgb(0, 255, 255),
                EditingColor = System.Windows.Media.Color.FromRgb(128, 255, 64)
            };
            ColorShemes.Add(sheme);
        }

        /// <summary>
        /// Schemes are tested in list order and the first match wins. For example, a saved scheme
        /// with exactly the light scheme's colors is never picked, because index 0 matches first.
        /// </summary>
        private void DetectCurrentColorSheme()
        {
            var colorOptions = ColorOptions.GetColorOptions();
            var currentTheme = RevitTheme.Light;
            foreach (var colorSheme in ColorShemes)
            {
                if (colorSheme.Match(colorOptions))
                {
                    // The field is set directly so no change events fire in the middle of the
                    // search; a single notification follows at the end.
                    _currentColorSheme = colorSheme;
                    break;
                }
            }

            if (CurrentColorSheme == null)
            {
                // The scheme is captured from the live color options, and its theme stays Light
                // because currentTheme is never changed.
                var sheme = new RevitColorSheme
                {
                    IsSystem = true,
                    Name = Language.GetItem("RevitDlls", "cs9"),
                    Theme = currentTheme,
                    BackgroundColor = colorOptions.BackgroundColor.ToMediaColor(),
                    SelectionColor = colorOptions.SelectionColor.ToMediaColor(),
                    SelectionSemitransparent = colorOptions.SelectionSemitransparent,
                    PreselectionColor = colorOptions.PreselectionColor.ToMediaColor(),
                    AlertColor = colorOptions.AlertColor.ToMediaColor(),
                    CalculatingColor = colorOptions.CalculatingColor.ToMediaColor(),
                    EditingColor = colorOptions.EditingColor.ToMediaColor()
                };
                // Index 1 places it after the built-in light scheme and ahead of the loaded user
                // schemes.
                ColorShemes.Insert(1, sheme);
                _currentColorSheme = sheme;
            }

            OnPropertyChanged(nameof(CurrentColorSheme));
        }

        private void Load()
        {
            // The key nameof(ColorShemes) gives "ColorShemes", the same literal Save writes under.
            var colorShemes = _userSettingsService.Get<List<RevitColorSheme>>(nameof(ColorShemes));
            foreach (var revitColorSheme in colorShemes)
            {
                ColorShemes.Add(revitColorSheme);
            }
        }
    }
}
