/*
 * Replaces the browser engine's native context menu with a WPF ContextMenu built from the engine's
 * menu model. RunContextMenu copies the model entries into tuples, then builds the WPF menu on the
 * browser's dispatcher and wires each item's command id back to a browser action. It appends a
 * Logout item when Global.isLoggedIn is set. When the WPF menu closes, the engine's callback is
 * cancelled, and OnContextMenuDismissed clears the control's ContextMenu so a stale menu is not
 * reused.
 */
using CefSharp;
using CefSharp.Wpf;
using GalaSoft.MvvmLight.Command;
using PCCommands = Prism.Commands;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PRIDALIN.WD
{
    //Custom class to extend basic WPF context menu functionality
    public class ContextMenuHandler : IContextMenuHandler
    {
        private const CefMenuCommand ShowDevToolsCommand = (CefMenuCommand)26501;
        private const CefMenuCommand CloseDevToolsCommand = (CefMenuCommand)26502;

        /// <summary>
        /// The model is left unchanged, so the entries shown are the engine's defaults for the spot
        /// that was right-clicked.
        /// </summary>
        void IContextMenuHandler.OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
        }

        /// <summary>
        /// Returning false leaves any command the engine dispatches to its own handling; the WPF
        /// items run their actions directly instead.
        /// </summary>
        bool IContextMenuHandler.OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
        {
            return false;
        }

        void IContextMenuHandler.OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame)
        {
            // Clear the browser's context menu once the menu is dismissed.
            ChromiumWebBrowser c = (ChromiumWebBrowser)browserControl;
            // Handler callbacks can arrive off the WPF thread, and ContextMenu is a WPF property,
            // so the change must go through the control's dispatcher.
            c.Dispatcher.Invoke(new Action(() => { c.ContextMenu = null; }));
        }

        bool IContextMenuHandler.RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
        {
            // The model and the parameters are valid only during this call, so they are read here,
            // on the calling thread, and the menu's commands work only with the copies.
            var menuItems = GetMenuItems(model);
            var selectionText = parameters.SelectionText;
            var misspelledWord = parameters.MisspelledWord;
            ChromiumWebBrowser c = (ChromiumWebBrowser)browserControl;
            c.Dispatcher.Invoke(new Action(() =>
            {
                // IsOpen = true opens the menu at once; it is attached to the control only at the
                // end of this lambda.
                var menu = new ContextMenu() { IsOpen = true };
                RoutedEventHandler handler = null;
                // The handler unsubscribes itself, so it runs once per menu; cancelling the
                // callback tells the engine the menu is finished, and the IsDisposed check avoids
                // calling a callback that has already been released.
                handler = (s, e) =>
                {
                    menu.Closed -= handler;
                    if (!callback.IsDisposed)
                    {
                        callback.Cancel();
                    }
                };
                menu.Closed += handler;

                foreach (Tuple<string, CefMenuCommand, bool> item in menuItems)
                {
                    // Separators arrive as entries with CefMenuCommand.NotFound and a blank label;
                    // for example ("", NotFound, true) becomes a WPF Separator, while a labelled
                    // NotFound entry still becomes a menu item that does nothing.
                    if (item.Item2 == CefMenuCommand.NotFound && String.IsNullOrWhiteSpace(item.Item1))
                    {
                        menu.Items.Add(new Separator());
                    }
                    else
                    {
                        // Labels mark access keys with "&" but WPF uses "_", so "&Back" becomes
                        // "_Back" and underlines B.
                        menu.Items.Add(new MenuItem
                        {
                            Header = item.Item1.Replace("&", "_"),
                            IsEnabled = item.Item3,
                            Command = new PCCommands.DelegateCommand(() =>
                            {
                                // Each lambda captures its own loop item, so the switch sees the
                                // command id of the clicked entry; ids without a case do nothing.
                                switch (item.Item2)
                                {
                                    // Default Actions
                                    case CefMenuCommand.Back:
                                        {
                                            browser.GoBack();
                                            break;
                                        }
                                    case CefMenuCommand.Forward:
                                        {
                                            browser.GoForward();
                                            break;
                                        }
                                    case CefMenuCommand.Cut:
                                        {
                                            browser.FocusedFrame.Cut();
                                            break;
                                        }
                                    case CefMenuCommand.Copy:
                                        {
                                            browser.FocusedFrame.Copy();
                                            break;
                                        }
                                    case CefMenuCommand.Paste:
                                        {
                                            browser.FocusedFrame.Paste();
                                            break;
                                        }
                                    case CefMenuCommand.Print:
                                        {
                                            browser.GetHost().Print();
                                            break;
                                        }
                                    case CefMenuCommand.ViewSource:
                                        {
                                            browser.FocusedFrame.ViewSource();
                                            break;
                                        }
                                    case CefMenuCommand.Undo:
                                        {
                                            browser.FocusedFrame.Undo();
                                            break;
                                        }
                                    case CefMenuCommand.Stop:
                                        {
                                            browser.StopLoad();
                                            break;
                                        }
                                    case CefMenuCommand.SelectAll:
                                        {
                                            browser.FocusedFrame.SelectAll();
                                            break;
                                        }

                                    case CefMenuCommand.Redo:
                                        {
                                            browser.FocusedFrame.Redo();
                                            break;
                                        }
                                    case CefMenuCommand.Find:
                                        {
                                            // Searches forward for the selected text, ignoring
                                            // case, as a new search rather than a find-next.
                                            browser.GetHost().Find(0, selectionText, true, false, false);
                                            break;
                                        }
                                    case CefMenuCommand.Reload:
                                        {
                                            // Reload(false) may use cached content, while
                                            // ReloadNoCache below passes true to bypass the cache.
                                            browser.Reload(false);
                                            break;
                                        }
                                    case CefMenuCommand.ReloadNoCache:
                                        {
                                            browser.Reload(true);
                                            break;
                                        }
                                    // Spell Check Actions
                                    case CefMenuCommand.SpellCheckSuggestion0:
                                    case CefMenuCommand.SpellCheckSuggestion1:
                                    case CefMenuCommand.SpellCheckSuggestion2:
                                    case CefMenuCommand.SpellCheckSuggestion3:
                                    case CefMenuCommand.SpellCheckSuggestion4:
                                        {
                                            // The suggestion's label is the replacement word; the
                                            // "&" swap was applied only to the Header, so Item1 is
                                            // passed as the model gave it.
                                            browser.ReplaceMisspelling(item.Item1);
                                            break;
                                        }

                                    case CefMenuCommand.SpellCheckAddToDictionary:
                                        {
                                            // Add the misspelled word to the dictionary
                                            browser.GetHost().AddWordToDictionary(misspelledWord);
                                            break;
                                        }
                                    // DevTools Actions
                                    case ShowDevToolsCommand:
                                        {
                                            browser.GetHost().ShowDevTools();
                                            break;
                                        }
                                    case CloseDevToolsCommand:
                                        {
                                            browser.GetHost().CloseDevTools();
                                            break;
                                        }
                                }
                            }, () => { CommandManager.InvalidateRequerySuggested(); return true; })
                        });
                    }
                }

                /// logout menu to override the context menu on the web page.
                if (Global.isLoggedIn)
                {
                    // Logout is added after a separator and only while Global.isLoggedIn is true,
                    // so a logged-out user sees just the engine's entries.
                    menu.Items.Add(new Separator());
                    menu.Items.Add(logoutMenuItem(browserControl));
                }

                // The menu is already open at this point; keeping it on the control lets
                // OnContextMenuDismissed find and clear it.
                c.ContextMenu = menu;
            }));

            // Returning true tells the engine that this handler shows the menu, so the native menu
            // is not displayed.
            return true;
        }

        /// <summary>
        /// Builds a Logout entry that calls window.tcSignOut() in the page; the script runs
        /// asynchronously and its result is not observed, so the item only asks the page to sign
        /// out.
        /// </summary>
        private MenuItem logoutMenuItem(IWebBrowser browserControl)
        {
            MenuItem menuItem = new MenuItem
            {
                Header = "Logout",
                IsEnabled = true,
                Command = new RelayCommand(() =>
                {
                    browserControl.ExecuteScriptAsync("window.tcSignOut()");
                })
            };
            return menuItem;
        }

        /// <summary>
        /// Walks the model by index from 0 to Count - 1 and records label, command id and enabled
        /// state for each entry; an empty model gives an empty list, leaving only any Logout entry.
        /// </summary>
        List<Tuple<string, CefMenuCommand, bool>> GetMenuItems(IMenuModel model)
        {
            var menus = new List<Tuple<string, CefMenuCommand, bool>>();
            for (var i = 0; i < model.Count; i++)
            {
                var label = model.GetLabelAt(i);
                var commandId = model.GetCommandIdAt(i);
                var enabled = model.IsEnabledAt(i);
                menus.Add(new Tuple<string, CefMenuCommand, bool>(label, commandId, enabled));
            }
            return menus;
        }
    }
}
