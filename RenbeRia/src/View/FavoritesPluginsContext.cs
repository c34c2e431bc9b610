/*
 * DataContext for the favorites editor. It flattens every ribbon command into one list, then
 * rebuilds the saved favorite panels from user settings. The user can drag ribbon commands into
 * panels, reorder commands and panels, and remove them. The IsFavorite flag on a ribbon command
 * marks that it sits in some panel. Every path that adds or removes a favorite updates this flag,
 * matching commands by id. DragOver refuses commands that are already flagged. The panels are
 * written back to settings only when OnClosedCommand runs.
 */
namespace RenbeRia.View;

using GongSolutions.Wpf.DragDrop;
using RenbeRia.Models;
using RenbeRia.Models.Internal;
using LanleTroAPI;
using LanleTroAPI.Mvvm;
using LanleTroAPI.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

/// <summary>
/// DataContext для FavoritesPluginsWindow
/// </summary>
internal class FavoritesPluginsContext : ObservableObject, IDropTarget
{
    /// <summary>
    /// One settings store holds both HideTextOfSmallButtons and the saved panel list. The panel
    /// list is kept under the "FavoriteCommands" key, which both Load and Save use.
    /// </summary>
    private readonly UserSettingsService _userSettingsService;

    /// <summary>
    /// A flat list of every command across all tabs and panels. Lookups by id against this list
    /// keep the IsFavorite flags in step with the panels.
    /// </summary>
    private readonly List<RibbonCommand> _allCommands;

    public FavoritesPluginsContext()
    {
        _userSettingsService = new UserSettingsService("RevitFavorites");
        // The brush is parsed once from a hex literal. The null-forgiving operator is needed
        // because ConvertFrom returns a nullable object.
        IconsBackground = (SolidColorBrush)new BrushConverter().ConvertFrom("#f4f4f4")!;

        AllCommandsTree = App.RibbonBuilder.GetAllRibbonCommands(false).ToList();
        // Moves the tab with this name to the front of the tree. First throws
        // InvalidOperationException if no tab has that name.
        var modPlusTabIndex = AllCommandsTree.IndexOf(AllCommandsTree.First(t => t.Name == "ModPlus"));
        var modPlusTab = AllCommandsTree[modPlusTabIndex];
        AllCommandsTree.Remove(modPlusTab);
        AllCommandsTree.Insert(0, modPlusTab);
        _allCommands = AllCommandsTree.SelectMany(t => t.Panels.SelectMany(p => p.Commands)).ToList();

        FavoriteCommands = new ObservableCollection<FavoritePanel>();
        // Load must run after _allCommands is filled, because it matches each saved command
        // against that list.
        Load();
    }

    /// <summary>
    /// Все панели команд
    /// </summary>
    public List<RibbonTab> AllCommandsTree { get; }

    /// <summary>
    /// Список избранных команд
    /// </summary>
    public ObservableCollection<FavoritePanel> FavoriteCommands { get; }

    /// <summary>
    /// Не изменяемый фон иконки
    /// </summary>
    public SolidColorBrush IconsBackground { get; }

    /// <summary>
    /// Скрывать текст под кнопками
    /// </summary>
    public bool HideTextOfSmallButtons
    {
        // The value is read from and written to the settings service on every access. No field
        // caches it.
        get => _userSettingsService.Get<bool>();
        set => _userSettingsService.Set(value);
    }

    public ICommand AddNewPanelCommand =>
        new RelayCommand(() => SafeExecute.Execute(() =>
        {
            // The name is a localized word plus the panel count plus one. With two panels already
            // present, the new one ends in " 3". Names can repeat after a panel has been removed.
            FavoriteCommands.Add(new FavoritePanel
            {
                Name = $"{LanleTroAPI.Language.GetItem("CUI", "favorites")} {FavoriteCommands.Count + 1}",
            });
        }));

    public ICommand RemoveFavoriteCommand =>
        new RelayCommand<FavoriteCommand>(
            command => SafeExecute.Execute(() =>
            {
                // Every ribbon command with a matching id is unflagged, so DragOver will accept it
                // again.
                foreach (RibbonCommand ribbonCommand in _allCommands.Where(c => c.SameId(command)))
                {
                    ribbonCommand.IsFavorite = false;
                }

                // Removal goes through Parent, which Load and Drop set on every favorite command
                // they create or restore.
                command.Parent.Commands.Remove(command);
            }));

    public ICommand RemoveFavoritePanel =>
        new RelayCommand<FavoritePanel>(
            panel => SafeExecute.Execute(() =>
            {
                // The flags for all of the panel's commands are cleared before the panel itself is
                // dropped.
                foreach (FavoriteCommand favoriteCommand in panel.Commands)
                {
                    foreach (RibbonCommand ribbonCommand in _allCommands.Where(c => c.SameId(favoriteCommand)))
                    {
                        ribbonCommand.IsFavorite = false;
                    }
                }

                FavoriteCommands.Remove(panel);
            }));

    /// <summary>
    /// This is the only route to Save. FavoritesPluginsWindow runs it from its Closed event.
    /// </summary>
    public ICommand OnClosedCommand =>
        new RelayCommand(() => SafeExecute.Execute(Save));

    public void DragOver(IDropInfo dropInfo)
    {
        var sourceItem = dropInfo.Data;
        if (sourceItem is RibbonCommand command)
        {
            // A flagged command gets no effect, so the drop is refused. This keeps a ribbon
            // command from being dragged into the panels twice.
            if (command.IsFavorite)
                return;

            // Source - RibbonCommand
            switch (dropInfo.TargetItem)
            {
                case FavoritePanel:
                    dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                    dropInfo.Effects = DragDropEffects.Copy;
                    break;
                case FavoriteCommand:
                    dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                    dropInfo.Effects = DragDropEffects.Copy;
                    break;
            }
        }
        else if (sourceItem is FavoriteCommand)
        {
            // Source - FavoriteCommand
            dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            // Move is offered over any target. Drop acts on a dragged favorite only when it lands
            // on another FavoriteCommand.
            dropInfo.Effects = DragDropEffects.Move;
        }
        else if (sourceItem is FavoritePanel && dropInfo.TargetItem is FavoritePanel)
        {
            // Source - FavoritePanel
            dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            dropInfo.Effects = DragDropEffects.Move;
        }
    }

    public void Drop(IDropInfo dropInfo)
    {
        var sourceItem = dropInfo.Data;
        var targetItem = dropInfo.TargetItem;
        if (sourceItem is RibbonCommand ribbonCommand)
        {
            // Source - RibbonCommand
            if (targetItem is FavoritePanel panel)
            {
                // New favorites start large. Parent is set so that later moves and removals can
                // reach the panel.
                panel.Commands.Add(new FavoriteCommand(ribbonCommand) { IsLarge = true, Parent = panel });
                ribbonCommand.IsFavorite = true;
            }
            else if (targetItem is FavoriteCommand command)
            {
                var panelForInsert = command.Parent;
                var favoriteCommand = new FavoriteCommand(ribbonCommand) { IsLarge = true, Parent = panelForInsert };
                // A drop on the centre of a command appends to the end of that command's panel,
                // not next to the command.
                if (dropInfo.InsertPosition == RelativeInsertPosition.TargetItemCenter)
                {
                    panelForInsert.Commands.Add(favoriteCommand);
                }
                else if (dropInfo.InsertPosition == RelativeInsertPosition.AfterTargetItem)
                {
                    var index = panelForInsert.Commands.IndexOf(command);
                    // Example: with the target at index 2 of 5 commands, the new one is inserted
                    // at index 3. If the target is last, the new one is appended.
                    if (index < panelForInsert.Commands.Count - 1)
                        panelForInsert.Commands.Insert(index + 1, favoriteCommand);
                    else
                        panelForInsert.Commands.Add(favoriteCommand);
                }
                else if (dropInfo.InsertPosition == RelativeInsertPosition.BeforeTargetItem)
                {
                    panelForInsert.Commands.Insert(panelForInsert.Commands.IndexOf(command), favoriteCommand);
                }
                else
                {
                    // Any other insert position puts the command at the front of the panel.
                    panelForInsert.Commands.Insert(0, favoriteCommand);
                }

                ribbonCommand.IsFavorite = true;
            }
        }
        else if (sourceItem is FavoriteCommand sourceCommand)
        {
            // Source - FavoriteCommand
            var sourceIndex = sourceCommand.Parent.Commands.IndexOf(sourceCommand);

            if (targetItem is FavoriteCommand targetCommand)
            {
                var panelTo = targetCommand.Parent;
                // The source is in another panel in the branch that removes it, so removing it
                // does not shift this index.
                var targetIndex = panelTo.Commands.IndexOf(targetCommand);

                if (dropInfo.InsertPosition == RelativeInsertPosition.TargetItemCenter ||
                    dropInfo.InsertPosition == RelativeInsertPosition.AfterTargetItem)
                {
                    // Within one panel the item is moved in place.
                    if (sourceCommand.Parent == panelTo)
                    {
                        // Example: source 0 and target 2 give position 3, which becomes
                        // items.Move(0, 2). The source lands just after the former target.
                        Move(panelTo.Commands, sourceIndex, targetIndex + 1);
                    }
                    else
                    {
                        sourceCommand.Parent.Commands.Remove(sourceCommand);
                        // Parent must follow the command so that later moves and removals act on
                        // the new panel.
                        sourceCommand.Parent = panelTo;
                        if (targetIndex < panelTo.Commands.Count - 1)
                            panelTo.Commands.Insert(targetIndex + 1, sourceCommand);
                        else
                            panelTo.Commands.Add(sourceCommand);
                    }
                }
                else if (dropInfo.InsertPosition == RelativeInsertPosition.BeforeTargetItem)
                {
                    if (sourceCommand.Parent == panelTo)
                    {
                        // Example: source 3 and target 1 give items.Move(3, 1), placing the source
                        // just before the target.
                        Move(panelTo.Commands, sourceIndex, targetIndex);
                    }
                    else
                    {
                        sourceCommand.Parent.Commands.Remove(sourceCommand);
                        sourceCommand.Parent = panelTo;
                        panelTo.Commands.Insert(targetIndex, sourceCommand);
                    }
                }
            }
        }
        else if (sourceItem is FavoritePanel panel && targetItem is FavoritePanel panelTarget)
        {
            var sourceIndex = FavoriteCommands.IndexOf(panel);
            var targetIndex = FavoriteCommands.IndexOf(panelTarget);

            if (dropInfo.InsertPosition == RelativeInsertPosition.TargetItemCenter ||
                dropInfo.InsertPosition == RelativeInsertPosition.AfterTargetItem)
            {
                // Dropping on a panel's centre counts as dropping after it.
                Move(FavoriteCommands, sourceIndex, targetIndex + 1);
            }
            else if (dropInfo.InsertPosition == RelativeInsertPosition.BeforeTargetItem)
            {
                Move(FavoriteCommands, sourceIndex, targetIndex);
            }
        }
    }

    /// <summary>
    /// Moves the item at sourceIndex to stand just before the item at position (position Count: to the end),
    /// positions counted before the move
    /// </summary>
    private static void Move<T>(ObservableCollection<T> items, int sourceIndex, int position)
    {
        // If the source sits before the position, taking it out shifts the position left by one.
        // Example: for [A,B,C,D], moving 0 to position 3 calls Move(0, 2) and gives [B,C,A,D].
        // Position 4 calls Move(0, 3), which puts A at the end.
        items.Move(sourceIndex, sourceIndex < position ? position - 1 : position);
    }

    private void Load()
    {
        var commands = _userSettingsService.Get<List<FavoritePanel>>("FavoriteCommands");
        foreach (var panel in commands)
        {
            foreach (var favoriteCommand in panel.Commands)
            {
                // Parent is restored for every loaded command, because Drop and the remove
                // commands reach the panel through it.
                favoriteCommand.Parent = panel;
                var ribbonCommand = _allCommands.FirstOrDefault(c => c.SameId(favoriteCommand.Id));
                // A saved command with no matching ribbon command stays in its panel. It is
                // neither flagged nor passed to SetFrom.
                if (ribbonCommand is null)
                    continue;
                ribbonCommand.IsFavorite = true;
                favoriteCommand.SetFrom(ribbonCommand);
            }

            FavoriteCommands.Add(panel);
        }
    }

    private void Save()
    {
        // The whole panel list is written under the same key that Load reads.
        _userSettingsService.Set(FavoriteCommands.ToList(), "FavoriteCommands");
    }
}
