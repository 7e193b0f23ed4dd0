/*
 * Commands of the main window.
 */
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;

namespace Dispatcher.Commands
{
    public static class WindowCommands
    {
        /// <summary>
        /// Shows the page on top of UIDispatcher's history, and does nothing when that history is
        /// empty.
        /// </summary>
        public static readonly RelayCommand LoadPreviousPage = new RelayCommand(o => UIDispatcher.LoadPreviousPage());
    }
}
