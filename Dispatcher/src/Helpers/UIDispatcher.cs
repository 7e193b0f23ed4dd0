/*
 * The main window's pages and dialog, from any thread: each call is carried out on the UI thread.
 * Loaded pages are kept in a history for LoadPreviousPage, and the start page clears it. The
 * dialog shows a message (closed after its seconds), a wait or a validation text; loading a page
 * closes it. The idle timer, restarted on each page and by StartTimer, goes back to the start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Dispatcher.Context;
using Dispatcher.Xaml.NCP;
using Interfaces.ClientService;
using SettingsConfig;
using Utilities;

namespace Dispatcher.Helpers
{
    public static class UIDispatcher
    {
        private static readonly Stack<Page> History = new Stack<Page>();
        private static DispatcherTimer _idleTimer;
        private static int _dialogNumber;

        private static MainWindow Window => (MainWindow)Application.Current.MainWindow;

        public static Page CurrentPage { get; private set; }

        public static void LoadPage(Func<Page> createPage) => OnUi(() =>
        {
            if (CurrentPage != null)
                History.Push(CurrentPage);
            Show(createPage());
        });

        public static void LoadPreviousPage() => OnUi(() =>
        {
            if (History.Count > 0)
                Show(History.Pop());
        });

        /// <summary>Empties the basket and opens the entry page of the kiosk's service.</summary>
        public static void LoadStartPage() => OnUi(() =>
        {
            History.Clear();
            CurrentPage = null;
            ModuleContext.ClientServiceContext.ClearContext();
            ClientServiceContext.LoadService(DependencyManager.Resolve<SettingsManager>().Settings.KioskService, false);
        });

        public static void LoadFinalPage(IEnumerable<IClientService> paidServices)
        {
            var services = paidServices.ToList();
            LoadPage(() => new FinalPage(services));
        }

        public static void LoadMultipleServicesPage() => LoadPage(() => new MultipleServices());

        public static void ShowTextMessageBox(string text, int seconds) => ShowDialog(() => text, seconds);

        public static void ShowTextMessageBox(int textId, int seconds) => ShowDialog(() => Text(textId), seconds);

        public static void ShowWaitWindow(int textId) => ShowDialog(() => Text(textId), 0);

        public static void ShowValidationWindow() => ShowDialog(() => "Проверка данных...", 0);

        public static void ShowValidationErrorMessage() => ShowDialog(() => "Ошибка проверки данных. Попробуйте позже", 20);

        public static void CloseDialogWindow() => OnUi(() => Window.Dialog.Visibility = Visibility.Collapsed);

        public static void StartTimer() => OnUi(() =>
        {
            _idleTimer ??= new DispatcherTimer(TimeSpan.FromSeconds(90), DispatcherPriority.Normal, OnIdle, Window.Dispatcher);
            _idleTimer.Stop();
            _idleTimer.Start();
        });

        public static void StopTimer() => OnUi(() => _idleTimer?.Stop());

        private static void OnIdle(object sender, EventArgs e)
        {
            _idleTimer.Stop();
            if (History.Count > 0)
                LoadStartPage();
        }

        private static void Show(Page page)
        {
            CurrentPage = page;
            Window.MainFrame.Navigate(page);
            Window.Dialog.Visibility = Visibility.Collapsed;
            StartTimer();
        }

        /// <summary>A message closes after its seconds unless another dialog came meanwhile; 0 keeps it.</summary>
        private static void ShowDialog(Func<string> text, int seconds) => OnUi(() =>
        {
            var number = ++_dialogNumber;
            Window.DialogText.Text = text();
            Window.DialogOk.Visibility = seconds > 0 ? Visibility.Visible : Visibility.Collapsed;
            Window.Dialog.Visibility = Visibility.Visible;
            if (seconds > 0)
                Task.Delay(TimeSpan.FromSeconds(seconds)).ContinueWith(t => OnUi(() =>
                {
                    if (number == _dialogNumber)
                        Window.Dialog.Visibility = Visibility.Collapsed;
                }));
        });

        /// <summary>A text of the text table by its number.</summary>
        private static string Text(int textId) => Application.Current.TryFindResource(textId.ToString()) as string ?? $"Ошибка {textId}";

        private static void OnUi(Action action) => Run.OnUiThread(typeof(UIDispatcher), action);
    }
}
