/*
 * The base of the program's pages and view models. A page initializes its InitializeOnLoad model
 * when it loads and uninitializes its DataContext model when it unloads. PageVM gives every view
 * model the log, the basket and property change notification.
 */
using System.ComponentModel;
using System.Windows;
using Interfaces.ClientService;
using log4net;
using Utilities;

namespace Dispatcher.Controls
{
    public interface IInitializableModel
    {
        void Initialize();
    }

    public interface IUninitializableModel
    {
        void Uninitialize();
    }

    public class Page : System.Windows.Controls.Page
    {
        public Page()
        {
            Loaded += (s, e) => (InitializeOnLoad as IInitializableModel)?.Initialize();
            Unloaded += (s, e) => (DataContext as IUninitializableModel)?.Uninitialize();
        }

        public object InitializeOnLoad { get; set; }
    }

    public class PageVM : INotifyPropertyChanged
    {
        protected static readonly ILog Logger = LogManager.GetLogger("Dispatcher");

        public static IClientServiceManager ClientServiceManager => DependencyManager.Resolve<IClientServiceManager>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
