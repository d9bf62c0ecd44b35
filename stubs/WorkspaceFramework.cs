// Stand-in for the maker's workspace framework (workspace, application, modules, pages and
// monitors). It is not the real library: it holds what the workspace calls and the joins that its
// overrides rely on, so that every part is started. WPF stays WPF.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using Lantedor.Sentinel.Common.Interfaces.Services;
using Lantedor.Synergis.Common.Interfaces.Services;
using Lantedor.Synergis.Configuration.ApplicationSettings;
using Lantedor.Workspace.Commands;
using Lantedor.Workspace.Components;
using Lantedor.Workspace.Modules;
using Lantedor.Workspace.Monitors;
using Lantedor.Workspace.Options;
using Lantedor.Workspace.Pages;
using Lantedor.Workspace.Tasks;

namespace Lantedor.Workspace
{
    public interface IWorkspace : ICommandThunk
    {
        event EventHandler<InitializedEventArgs> Initialized;

        ICommandManager CommandManager { get; }

        IWorkspaceServices Services { get; }

        MonitorBase ActiveMonitor { get; }

        IEnumerable<MonitorBase> Monitors { get; }

        ModuleCollection Modules { get; }
    }

    public interface IWorkspaceServices
    {
        T Get<T>() where T : class;
    }

    /// <summary>
    /// The services offered to the workspace's parts, one per type.
    /// </summary>
    public class WorkspaceServices : IWorkspaceServices
    {
        private readonly Dictionary<Type, Func<object>> m_services = new Dictionary<Type, Func<object>>();

        /// <summary>
        /// Keeps the service for T; it is asked for its instance each time T is asked for.
        /// </summary>
        public void Add<T>(Func<T> service) where T : class
        {
            m_services[typeof(T)] = service;
        }

        /// <summary>
        /// The service kept for T, else null.
        /// </summary>
        public T Get<T>() where T : class
        {
            return m_services.TryGetValue(typeof(T), out Func<object> service) ? (T)service() : null;
        }
    }

    /// <summary>
    /// The framework's shell.
    /// </summary>
    public class ShellService : IShellService
    {
        /// <summary>
        /// Starts the program's executable again with the command line it was started with, then
        /// shuts the current application down.
        /// </summary>
        public void RestartApplication()
        {
            var arguments = Environment.GetCommandLineArgs().Skip(1).Select(x => "\"" + x + "\"");
            Process.Start(Lantedor.Synergis.Windows.Data.Application.WpfApplication.ExecutablePath, string.Join(" ", arguments));
            Application.Current.Shutdown();
        }
    }

    public class InitializedEventArgs : EventArgs
    {
    }

    public class InitializingEventArgs : EventArgs
    {
        public InitializingEventArgs(int progress)
        {
            Progress = progress;
        }

        public int Progress { get; private set; }
    }

    public class CommandLineArguments
    {
        public bool? ForceFullscreen { get; protected set; }

        public bool? TestMode { get; protected set; }

        public string ApplicationGuid { get; protected set; }
    }

    public class WorkspaceApplication : Application
    {
        public CommandLineArguments Parameters { get; protected set; }
    }

    /// <summary>
    /// The workspace: its command manager, options, monitors and modules.
    /// </summary>
    public abstract class Workspace : DependencyObject, IWorkspace, IDisposable
    {
        private readonly List<MonitorBase> m_monitors = new List<MonitorBase>();
        private MonitorBase m_activeMonitor;
        private Window m_mainWindow;

        public event EventHandler<InitializedEventArgs> Initialized;

        public event EventHandler<InitializingEventArgs> Initializing;

        public event EventHandler ModulesUnloaded;

        public ICommandManager CommandManager { get; private set; }

        /// <summary>
        /// Offers the shell, and the directory's action service once the workspace has a proxy.
        /// </summary>
        protected Workspace()
        {
            var services = new WorkspaceServices();
            var shell = new ShellService();
            services.Add<IShellService>(() => shell);
            services.Add(() => (this as Lantedor.Epsilon.Common.Interfaces.Workspace.IWorkspace)?.Proxy as IActionService);
            Services = services;
        }

        public IWorkspaceServices Services { get; private set; }

        public MonitorBase ActiveMonitor
        {
            get { return m_activeMonitor; }
            set
            {
                var oldValue = m_activeMonitor;
                if (oldValue != value)
                {
                    m_activeMonitor = value;
                    OnActiveMonitorChanged(oldValue, value);
                }
            }
        }

        public IEnumerable<MonitorBase> Monitors => m_monitors;

        public ModuleCollection Modules { get; } = new ModuleCollection();

        public IOptionsCollection Options { get; private set; }

        public IComponentCollection Components { get; private set; }

        public ITaskExtension RootTaskExtension { get; private set; }

        public string ApplicationName => System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? GetType().Name;

        public Guid ApplicationGuid { get; set; }

        public bool IsSilentMode { get; set; }

        public bool TestMode { get; set; }

        public bool ForceFullscreen { get; set; }

        public bool SafeMode { get; set; }

        public bool IsAdministrator { get; set; }

        public bool IsConnected { get; set; }

        public abstract string LocalApplicationDataFolder { get; }

        public abstract string MachineApplicationDataFolder { get; }

        public virtual bool SupportsMultipleScreen => true;

        protected virtual bool IsDebug => false;

        /// <summary>
        /// Starts the command manager, the options, the components, the root task and the modules,
        /// then tells that the workspace is initialized.
        /// </summary>
        public virtual void Initialize()
        {
            CommandManager = CreateCommandManager();
            InitializeCommandManager();
            Options = CreateOptions();
            Options.Initialize(this);
            Components = CreateComponents();
            RootTaskExtension = CreateRootTaskExtension();
            InitializeModules(0, 100);
            LoadOptions();
            SubscribeApplication();

            m_mainWindow = Application.Current?.MainWindow;
            if (m_mainWindow != null)
            {
                m_mainWindow.Closing += OnMainWindowClosing;
            }

            OnInitialized(new InitializedEventArgs());
        }

        /// <summary>
        /// Adds a monitor: its page changes go through the workspace.
        /// </summary>
        public void AddMonitor(MonitorBase monitor)
        {
            m_monitors.Add(monitor);
            monitor.PageAdding += OnMonitorPageAdding;
            monitor.PageRemoved += OnMonitorPageRemoved;
            monitor.Initialize(this);
        }

        public virtual void EvaluateCommand(IWorkspaceCommand command, EvaluateCommandEventArgs args)
        {
        }

        public virtual void ExecuteCommand(IWorkspaceCommand command, ExecuteCommandEventArgs args)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_mainWindow != null)
                {
                    m_mainWindow.Closing -= OnMainWindowClosing;
                }

                foreach (var monitor in m_monitors)
                {
                    monitor.Dispose();
                }

                CleanupModules();
                CleanupCommandManager();
                (Options as IDisposable)?.Dispose();
                UnsubscribeApplication();
            }
        }

        protected abstract ICommandManager CreateCommandManager();

        protected abstract IComponentCollection CreateComponents();

        protected abstract IOptionsCollection CreateOptions();

        protected abstract ITaskExtension CreateRootTaskExtension();

        protected abstract void InitializeModules(int minProgress, int maxProgress);

        protected virtual void InitializeCommandManager()
        {
            CommandManager.Initialize();
        }

        protected virtual void CleanupCommandManager()
        {
            (CommandManager as IDisposable)?.Dispose();
        }

        protected virtual void CleanupModules()
        {
            Modules.Clear();
        }

        protected virtual void LoadOptions()
        {
            Options.LoadOptions();
        }

        protected virtual void SubscribeApplication()
        {
        }

        protected virtual void UnsubscribeApplication()
        {
        }

        protected virtual void OnActiveMonitorChanged(MonitorBase oldValue, MonitorBase newValue)
        {
        }

        protected virtual void OnInitialized(InitializedEventArgs e)
        {
            Initialized?.Invoke(this, e);
        }

        protected virtual void OnMainWindowClosing(object sender, CancelEventArgs e)
        {
        }

        protected virtual void OnMonitorPageAdding(object sender, CancelEventArgs e)
        {
        }

        protected virtual void OnMonitorPageRemoved(object sender, PageRemovedEventArgs e)
        {
        }

        /// <summary>
        /// A machine (and user) identifier, stable across runs; a new one when neither is asked.
        /// </summary>
        protected Guid GenerateNewApplicationIdentifier(bool machine, bool user)
        {
            if (!machine && !user)
                return Guid.NewGuid();

            string seed = (machine ? Environment.MachineName : string.Empty) + "|" + (user ? Environment.UserName : string.Empty);
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(seed)));
            }
        }

        protected virtual Guid GenerateApplicationIdentifier()
        {
            return GenerateNewApplicationIdentifier(true, true);
        }

        /// <summary>
        /// The application identifier, generated once when none was given.
        /// </summary>
        protected Guid RetrieveApplicationIdentifier()
        {
            if (ApplicationGuid == Guid.Empty)
            {
                ApplicationGuid = GenerateApplicationIdentifier();
            }

            return ApplicationGuid;
        }

        /// <summary>
        /// Reads the application's configuration before anything depends on it.
        /// </summary>
        protected void LoadSettings()
        {
            ApplicationConfigurationBase.GetCurrentConfiguration();
        }

        protected void RaiseInitializing(InitializingEventArgs e)
        {
            Initializing?.Invoke(this, e);
        }

        protected void RaiseModulesLoaded()
        {
            Modules.RaiseLoaded();
        }

        protected void RaiseModulesUnloaded()
        {
            ModulesUnloaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The root task extension is the only one here: there is nothing else to refresh.
        /// </summary>
        protected void RefreshTaskExtensions()
        {
        }

        protected void Trace(string message, Exception exception)
        {
            System.Diagnostics.Trace.TraceError("{0}: {1}", message, exception);
        }

        protected void Log(string message)
        {
            System.Diagnostics.Trace.TraceInformation(message);
        }
    }
}

namespace Lantedor.Workspace.Modules
{
    public class ModuleInformation
    {
        public string FilePath { get; set; }
    }

    public interface IModule
    {
        string Name { get; }

        ModuleInformation Information { get; }

        void Initialize(IWorkspace workspace);
    }

    /// <summary>
    /// The workspace's loaded modules.
    /// </summary>
    public class ModuleCollection : Collection<IModule>
    {
        public event EventHandler Loaded;

        public void RaiseLoaded()
        {
            Loaded?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Lantedor.Workspace.Components
{
    public interface IComponentCollection
    {
    }
}

namespace Lantedor.Workspace.Tasks
{
    public interface ITaskExtension
    {
    }
}

namespace Lantedor.Workspace.Pages
{
    /// <summary>
    /// A page of a monitor; pages sort by their own order.
    /// </summary>
    public interface IPage : ICommandThunk, IComparable<IPage>
    {
    }

    public static class PageExtensions
    {
        public static string GetDebugSummary(this IPage page)
        {
            return page.GetType().FullName;
        }
    }

    public class PageAddingEventArgs : CancelEventArgs
    {
        public PageAddingEventArgs(IPage page)
        {
            Page = page;
        }

        public IPage Page { get; private set; }
    }

    public class PageRemovedEventArgs : EventArgs
    {
        public PageRemovedEventArgs(IEnumerable<IPage> pages)
        {
            Pages = pages;
        }

        public IEnumerable<IPage> Pages { get; private set; }
    }
}

namespace Lantedor.Workspace.Monitors
{
    /// <summary>
    /// A monitor of the workspace and its pages.
    /// </summary>
    public abstract class MonitorBase : IDisposable
    {
        protected bool m_cleaningPages;

        private IPage m_activePage;

        /// <summary>
        /// Kept as object: a field of a WPF type would keep the monitor from loading without WPF.
        /// </summary>
        private object m_window;

        public event CancelEventHandler PageAdding;

        public event EventHandler<PageRemovedEventArgs> PageRemoved;

        public IWorkspace Workspace { get; private set; }

        public List<IPage> Pages { get; } = new List<IPage>();

        public IPage ActivePage
        {
            get { return m_activePage; }
            set
            {
                var oldPage = m_activePage;
                if (oldPage != value)
                {
                    m_activePage = value;
                    OnActivePageChanged(oldPage, value);
                }
            }
        }

        public bool IsLoadingPages { get; set; }

        public Window Window
        {
            get { return m_window as Window; }
            set { m_window = value; }
        }

        public virtual void Initialize(IWorkspace workspace)
        {
            Workspace = workspace;
        }

        /// <summary>
        /// Adds a page and shows it, unless the workspace refuses it.
        /// </summary>
        public bool AddPage(IPage page)
        {
            var e = new PageAddingEventArgs(page);
            PageAdding?.Invoke(this, e);
            if (e.Cancel)
                return false;

            Pages.Add(page);
            ActivePage = page;
            return true;
        }

        /// <summary>
        /// Removes a closed page; while pages are cleaned up, the active page is left to the cleanup.
        /// </summary>
        public void RemovePage(IPage page)
        {
            if (!Pages.Remove(page))
                return;

            if (ActivePage == page && !m_cleaningPages)
            {
                ActivePage = Pages.FirstOrDefault();
            }

            PageRemoved?.Invoke(this, new PageRemovedEventArgs(new[] { page }));
        }

        public virtual void CleanupPages()
        {
            foreach (var page in Pages.ToList())
            {
                RemovePage(page);
            }
        }

        public virtual void EvaluateCommand(IWorkspaceCommand command, EvaluateCommandEventArgs args)
        {
        }

        public virtual void ExecuteCommand(IWorkspaceCommand command, ExecuteCommandEventArgs args)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void OnActivePageChanged(IPage oldPage, IPage newPage)
        {
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                CleanupPages();
            }
        }
    }
}
