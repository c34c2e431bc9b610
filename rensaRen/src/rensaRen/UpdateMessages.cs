/*
 * Shows the outcome of an update run as a balloon built from a message and a list of error codes.
 * Nothing is shown when both are empty. Duplicate errors are dropped, and a localized line is
 * appended when general files were updated. Each known error becomes one localized line from the
 * AutoUpdater resource group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using rensaRen.Xaml;

// ReSharper disable once InconsistentNaming
#pragma warning disable 1591

namespace rensaRen
{
    public static class UpdateMessages
    {
        public static void ShowMessagesWithErrors(List<KeyError> errors, string message, bool needToOpenConfigForUpdateCui, bool extGeneralFilesUpdated)
        {
            // The errors argument must not be null, because Any is called on it before anything
            // else.
            if (!errors.Any() && string.IsNullOrEmpty(message))
                return;
            
            errors = errors.Distinct().ToList();

            if (extGeneralFilesUpdated)
                message += Environment.NewLine + Language.GetItem(_langItem, "h39");
            
            UpdaterHelpers.ShowCustomBalloon(new BalloonMessage(needToOpenConfigForUpdateCui, message, MessageByErrors(errors), true), PopupAnimation.Fade);
        }
        
        private static string MessageByErrors(IEnumerable<KeyError> errors)
        {
            var res = string.Empty;
            foreach (var error in errors)
            {
                // Error codes without a case add nothing. Each listed code adds its text followed
                // by a newline, so ErrorUnpackingFiles alone yields the err13 text plus a trailing
                // newline.
                switch (error)
                {
                    case KeyError.ErrorReadingFileOnSite:
                        res += Language.GetItem(_langItem, "err1") + Environment.NewLine;
                        break;
                    case KeyError.NotAllUpdatesWhereInstalled:
                        res += Language.GetItem(_langItem, "err8") + Environment.NewLine;
                        break;
                    case KeyError.ErrorUpdatePluginDataInRegistry:
                        res += Language.GetItem(_langItem, "err12") + Environment.NewLine;
                        break;
                    case KeyError.ErrorUnpackingFiles:
                        res += Language.GetItem(_langItem, "err13") + Environment.NewLine;
                        break;
                    case KeyError.ErrorAddingRevitApp:
                        res += Language.GetItem(_langItem, "err16") + Environment.NewLine;
                        break;
                }
            }

            return res;
        }

        private static readonly string _langItem = "AutoUpdater";
    }
}
