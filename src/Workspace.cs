using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using Lantedor.Diagnostics.Performance;
using Lantedor.Directory.Proxy.Helpers;
using Lantedor.Epsilon.Common.Interfaces.Commands;
using Lantedor.Epsilon.Common.Interfaces.Privileges;
using Lantedor.Epsilon.Common.Interfaces.Workspace;
using Lantedor.HealthMonitoring;
using Lantedor.HealthMonitoring.Providers;
using Lantedor.IO;
using Lantedor.Platform.Common.Core.PluginInstaller;
using Lantedor.Platform.Common.Core.Diagnostics;
using Lantedor.Platform.Interfaces.Workspace;
using Lantedor.Platform.Security.Privileges;
using Lantedor.Platform.Windows.Controls;
using Lantedor.Platform.Windows.Data;
using Lantedor.Platform.Workspace.Modules;
using Lantedor.Platform.Workspace.Tasks;
using Lantedor.Sdk.Diagnostics.Logging;
using Lantedor.Sentinel.Common.DataSet.EntityQuery;
using Lantedor.Sentinel.Common.Interfaces.License;
using Lantedor.Sentinel.Common.Interfaces.Pages;
using Lantedor.Sentinel.Common.Interfaces.ReportQuery;
using Lantedor.Sentinel.DSProxy;
using Lantedor.Sentinel.Resources;
using Lantedor.ServiceModel.Publishing;
using Lantedor.ServiceModel.Publishing.Core;
using Lantedor.Synergis.Common;
using Lantedor.Synergis.Common.Config;
using Lantedor.Synergis.Common.Enumerations;
using Lantedor.Synergis.Common.Interfaces;
using Lantedor.Synergis.Common.Interfaces.DatastoreProxy;
using Lantedor.Synergis.Common.Interfaces.DatastoreProxy.Entities;
using Lantedor.Synergis.Common.Interfaces.DatastoreProxy.EventArgs;
using Lantedor.Synergis.Common.Interfaces.DatastoreProxy.Workflows;
using Lantedor.Synergis.Common.Interfaces.Services;
using Lantedor.Synergis.Configuration.ApplicationSettings;
using Lantedor.Synergis.Configuration.Sections;
using Lantedor.Synergis.Configuration.Settings.Sections;
using Lantedor.Synergis.Windows.Data.Application;
using Lantedor.Synergis.Windows.Data.CommandLine;
using Lantedor.Synergis.Windows.Data.FeatureManager;
using Lantedor.Synergis.Windows.Data.Fields;
using Lantedor.Synergis.Windows.Data.Interfaces;
using Lantedor.Windows.Controls;
using Lantedor.Windows.Controls.Options;
using Lantedor.Windows.Data.Diagnostics;
using Lantedor.Workspace.Interfaces.Options;

namespace Lantedor.Platform.Workspace
{
    /// <summary>
    ///     This class is the main object of the Workspace. IT contains properties and methods used for all function related to the Workspace.
    /// </summary>
    public abstract class Workspace : Lantedor.Workspace.Workspace, Lantedor.Epsilon.Common.Interfaces.Workspace.IWorkspace, IWorkspaceSdkSupport, IApplicationAware
    {
        #region Fields
        public static readonly DependencyProperty IsIdleModeProperty = DependencyProperty.Register("IsIdleMode", typeof(bool), typeof(Workspace), new PropertyMetadata(false, OnPropertyIsIdleModeChanged));

        public static readonly DependencyProperty IsIdleWarningModeProperty = DependencyProperty.Register("IsIdleWarningMode", typeof(bool), typeof(Workspace), new PropertyMetadata(false, OnPropertyIsIdleWarningModeChanged));

        public static readonly DependencyProperty IsIdleDisconnectWarningModeProperty = DependencyProperty.Register("IsIdleDisconnectWarningMode", typeof(bool), typeof(Workspace), new PropertyMetadata(false, OnPropertyIsIdleDisconnectWarningModeChanged));

        public static readonly DependencyProperty IsOfflineModeProperty = DependencyProperty.Register("IsOfflineMode", typeof(bool), typeof(Workspace), new PropertyMetadata(false, OnPropertyIsOfflineModeChanged));

        private static readonly List<Type> s_cannotLoadTaskMessageDisplayedTypes = new List<Type>();

        private static readonly SecurityAction s_tilePluginsSecurity;

        private readonly Application m_application;

        private readonly ModuleLoader m_moduleLoader = new ModuleLoader();

        private readonly List<Lantedor.Workspace.Modules.IModule> m_modulesToInitialize = new List<Lantedor.Workspace.Modules.IModule>();

        private IWorkspaceAdapter m_adapter;

        private object m_gNetServer;

        private IKeyboardInputManagerService m_keyboardInputManagerService;

        private OptionsDlg m_optionsDlg;

        private ProxyConnectionStatusProvider m_proxyStatusProvider;

        private Guid m_workspaceIdentifier;

        private HealthMonitoringSession m_healthMonitoringSession;

        private IList<Lantedor.Workspace.Modules.IModule> m_additionalModules;

        private int m_maxPageCount = 50;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes the static members of the <see cref="Workspace"/> class.
        /// </summary>
        static Workspace()
        {
            // Read the tile plugins security policy from the configuration.
            if (ApplicationConfigurationBase.GetCurrentConfiguration() is UiApplicationConfigurationBase config)
            {
                // Read once per process. If the current configuration is not a UI configuration,
                // the field keeps its enum default, and the tile plugin callback then treats that
                // value as its policy.
                s_tilePluginsSecurity = config.Security.TilePluginsSecurity;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Workspace"/> class.
        /// </summary>
        protected Workspace()
        {
            // Retrieve the current application running in this process.
            m_application = Application.Current;

            IsSilentMode = false;

            IsFirstLogon = true;

            // Start pre-loading content in order to accelerate later display of task pages
            WorkspaceOptimizer.Start();

            // Initialize the GNet server.
            InitializeGNetServer();
        }
        #endregion

        #region Events
        /// <summary>
        /// Occurs when the workspace is connected.
        /// </summary>
        public event EventHandler<LoggedOnEventArgs> Connected;

        /// <summary>
        /// Occurs when the workspace is disconnected.
        /// </summary>
        public event EventHandler<LoggedOffEventArgs> Disconnected;

        /// <summary>
        /// Occurs after the workspace has been initialized.
        /// </summary>
        public event EventHandler<Lantedor.Workspace.InitializedEventArgs> PostInitialized;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the type of the application.
        /// </summary>
        public abstract ApplicationType ApplicationType { get; }

        /// <summary>
        /// Gets the command manager.
        /// </summary>
        public new ICommandManager CommandManager
        {
            get { return (ICommandManager)base.CommandManager; }
        }

        protected override bool IsDebug
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether this is the first logon.
        /// </summary>
        public bool IsFirstLogon { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the workspace is in idle mode.
        /// </summary>
        public bool IsIdleMode
        {
            get { return (bool)GetValue(IsIdleModeProperty); }
        }

        /// <summary>
        /// Gets a value indicating whether the workspace is in idle warning mode.
        /// </summary>
        public bool IsIdleWarningMode
        {
            get { return (bool)GetValue(IsIdleWarningModeProperty); }
        }

        /// <summary>
        /// Gets a value indicating whether the workspace is in idle disconnect warning mode.
        /// </summary>
        public bool IsIdleDisconnectWarningMode
        {
            get { return (bool)GetValue(IsIdleDisconnectWarningModeProperty); }
        }

        /// <summary>
        /// Gets a value indicating whether the workspace is in offline mode.
        /// </summary>
        public bool IsOfflineMode
        {
            get { return (bool)GetValue(IsOfflineModeProperty); }
        }

        public override string LocalApplicationDataFolder
        {
            get { return Define.Product.LocalApplicationData; }
        }

        public override string MachineApplicationDataFolder
        {
            get { return Define.Product.MachineApplicationData; }
        }

        /// <summary>
        /// Gets the privileges manager.
        /// </summary>
        public Lantedor.Platform.Workspace.Privileges.PrivilegesManager Privileges { get; private set; }

        /// <summary>
        /// Gets the datastore proxy.
        /// </summary>
        public IDatastoreProxy Proxy { get; private set; }

        /// <summary>
        /// Gets the SDK engine.
        /// </summary>
        public object Sdk { get; private set; }

        public override bool SupportsMultipleScreen
        {
            get
            {
                var config = ApplicationConfigurationBase.GetCurrentConfiguration() as UiApplicationConfigurationBase;
                if (config == null)
                {
                    return true;
                }

                return config.Workspace.SupportsMultipleScreen;
            }
        }

        public object Wrapper { get; protected set; }

        IPrivilegesManager Lantedor.Epsilon.Common.Interfaces.Workspace.IWorkspace.Privileges
        {
            get { return Privileges; }
        }
        #endregion

        #region Protected Methods
        #region Disposal
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> release both managed and unmanaged resources; <c>false</c> releases only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeOptionsDialog();
            }

            // The base class is disposed before the status provider, privileges and proxy are
            // released here.
            base.Dispose(disposing);

            if (m_proxyStatusProvider != null)
            {
                // This mirrors the branch in OnInitialized, so the provider is unregistered from
                // the same session it was registered with.
                if (ApplicationType == ApplicationType.Client || ApplicationType == ApplicationType.Config)
                {
                    HealthMonitoringSession.SingleInstance.Unregister(m_proxyStatusProvider);
                }
                else if (m_healthMonitoringSession != null)
                {
                    m_healthMonitoringSession.Unregister(m_proxyStatusProvider);
                }

                // The provider is disposed before the proxy is cleaned up, so it detaches from the
                // proxy's events while the proxy still exists.
                m_proxyStatusProvider.Dispose();
                m_proxyStatusProvider = null;
            }

            // Privileges are released before the proxy because the manager was initialized with
            // that proxy.
            CleanupPrivilegesManager();
            CleanupProxy();
        }
        #endregion

        #region Event handlers message
        /// <summary>
        /// Called when an Idle mode change was detected.
        /// </summary>
        /// <param name="d">The DependencyObject</param>
        /// <param name="e">The event data</param>
        private static void OnPropertyIsIdleModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var workspace = d as Workspace;
            // The static callback forwards only when the object is a Workspace.
            workspace?.OnIsIdleModeChanged();
        }

        private static void OnPropertyIsIdleWarningModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var workspace = d as Workspace;
            workspace?.OnIsIdleWarningModeChanged();
        }

        /// <summary>
        /// Called when an Idle disconnect mode change was detected.
        /// </summary>
        /// <param name="d">The DependencyObject</param>
        /// <param name="e">The event data</param>
        private static void OnPropertyIsIdleDisconnectWarningModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var workspace = d as Workspace;
            workspace?.OnIsIdleDisconnectWarningModeChanged();
        }

        /// <summary>
        /// Called when the proxy is no longer connected.
        /// </summary>
        /// <param name="d">The DependencyObject</param>
        /// <param name="e">The event data</param>
        private static void OnPropertyIsOfflineModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var workspace = d as Workspace;
            workspace?.OnIsOfflineModeChanged();
        }
        #endregion

        /// <summary>
        /// Raises the ActiveMonitorChanged event.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected override void OnActiveMonitorChanged(Lantedor.Workspace.Monitors.MonitorBase oldValue, Lantedor.Workspace.Monitors.MonitorBase newValue)
        {
            base.OnActiveMonitorChanged(oldValue, newValue);
            // The command context is refreshed after a monitor change, so commands are reevaluated
            // against the new active monitor.
            CommandManager.Context.UpdateContext();
        }

        /// <summary>
        /// Called when [application exit].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.ExitEventArgs"/> instance containing the event data.</param>
        protected virtual void OnApplicationExit(object sender, ExitEventArgs e)
        {
            // Defaults to 5000 ms when the configuration is not a UI configuration. Otherwise the
            // configured value is used as is.
            var timeout = 5000;

            // Get the shutdown timeout from the configuration file
            if (ApplicationConfigurationBase.GetCurrentConfiguration() is UiApplicationConfigurationBase uiConfig)
            {
                timeout = uiConfig.Workspace.ShutdownTimeout;
            }

            // Shutdown the proxy
            Proxy?.Shutdown(timeout);
        }

        /// <summary>
        /// Raises the <see cref="Lantedor.Workspace.Workspace.Initialized"/> event.
        /// </summary>
        /// <param name="e">The <see cref="Lantedor.Workspace.InitializedEventArgs"/> instance containing the event data.</param>
        protected override void OnInitialized(Lantedor.Workspace.InitializedEventArgs e)
        {
            base.OnInitialized(e);

            // Retrieve and register the keyboard input manager service
            m_keyboardInputManagerService = Services.Get<IKeyboardInputManagerService>();
            if (m_keyboardInputManagerService != null)
            {
                m_keyboardInputManagerService.Initialize(this);
                CommandManager.RegisterInputManager(m_keyboardInputManagerService);
            }

            // IsOfflineMode.
            var directoryProxyService = Services.Get<IDirectoryService>();
            if (directoryProxyService != null)
            {
                var bindingIsOfflineMode = new Binding()
                {
                    Source = directoryProxyService,
                    Path = new PropertyPath("IsOfflineMode"),
                    Mode = BindingMode.OneWay
                };
                // Each of these properties follows the directory service one way. Without that
                // service, they stay false.
                BindingOperations.SetBinding(this, IsOfflineModeProperty, bindingIsOfflineMode);
            }

            // IsIdleMode.
            if (directoryProxyService != null)
            {
                var bindingIsIdleMode = new Binding()
                {
                    Source = directoryProxyService,
                    Path = new PropertyPath("IsIdleMode"),
                    Mode = BindingMode.OneWay
                };
                BindingOperations.SetBinding(this, IsIdleModeProperty, bindingIsIdleMode);
            }

            if (directoryProxyService != null)
            {
                var bindingIsIdleWarningMode = new Binding()
                {
                    Source = directoryProxyService,
                    Path = new PropertyPath("IsIdleWarningMode"),
                    Mode = BindingMode.OneWay
                };
                BindingOperations.SetBinding(this, IsIdleWarningModeProperty, bindingIsIdleWarningMode);
            }

            if (directoryProxyService != null)
            {
                var bindingIsIdleDisconnectWarningMode = new Binding()
                {
                    Source = directoryProxyService,
                    Path = new PropertyPath("IsIdleDisconnectWarningMode"),
                    Mode = BindingMode.OneWay
                };
                BindingOperations.SetBinding(this, IsIdleDisconnectWarningModeProperty, bindingIsIdleDisconnectWarningMode);
            }

            // The provider subscribes to the current Proxy. It is created here, after Initialize
            // has set Proxy. A null Proxy yields a provider that never reports anything.
            m_proxyStatusProvider = new ProxyConnectionStatusProvider(Proxy);
            // Client and Config applications share the process-wide health monitoring session.
            // Other application types open their own session keyed by the workspace identifier.
            // Dispose must unregister the provider from the same session it was registered with.
            if (ApplicationType == ApplicationType.Client || ApplicationType == ApplicationType.Config)
            {
                HealthMonitoringSession.SingleInstance.ApplyPolicy(Proxy);
                HealthMonitoringSession.SingleInstance.Register(m_proxyStatusProvider, 1);
            }
            else
            {
                // An empty identifier is replaced so that the session key is never Guid.Empty.
                if (m_workspaceIdentifier == Guid.Empty)
                {
                    m_workspaceIdentifier = Guid.NewGuid();
                }

                m_healthMonitoringSession = HealthMonitoringSession.Open(m_workspaceIdentifier);
                m_healthMonitoringSession.Register(m_proxyStatusProvider, 1);
            }

            PostInitialized?.Invoke(this, e);
        }

        /// <summary>
        /// Initial entity query has completed.
        /// </summary>
        /// <param name="ar">The asynchronous result.</param>
        private void OnInitialEntityQueryCompleted(IAsyncResult ar)
        {
            // EndEntityQuery must be called to complete the asynchronous query before the system
            // configuration is read from the entity manager.
            Proxy.EntityManager.EndEntityQuery(ar);

            // Check if we need to setup the branding.
            var config = Proxy.EntityManager.SystemConfiguration;
            var license = config?.License;

            OnLicenseAcquired(license);
        }

        /// <summary>
        /// On license acquired.
        /// </summary>
        /// <param name="license">The license.</param>
        private void OnLicenseAcquired(ITLicenseInfo license)
        {
            // With no license, the branding ignore flag is left as it was.
            if (license != null)
            {
                // Set the BrandingManager "ignore" flag with the opposite value of "can use custom branding".
                Branding.SetIgnoreFlag(!license.UseCustomBranding);
            }
        }

        /// <summary>
        /// Called when the idle mode changes.
        /// </summary>
        protected virtual void OnIsIdleModeChanged()
        {
        }

        /// <summary>
        /// Called when the idle warning mode changes.
        /// </summary>
        protected virtual void OnIsIdleWarningModeChanged()
        {
        }

        /// <summary>
        /// Called when the idle disconnect warning mode changes.
        /// </summary>
        protected virtual void OnIsIdleDisconnectWarningModeChanged()
        {
        }

        /// <summary>
        /// Called when the offline mode changes.
        /// </summary>
        protected virtual void OnIsOfflineModeChanged()
        {
        }

        /// <summary>
        /// Raises the MainWindowClosing event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        protected override void OnMainWindowClosing(object sender, CancelEventArgs e)
        {
            // IMPORTANT: We must contact the proxy to close itself before the main window
            // is gone. Otherwise we won't be able to log off. Let's do that now...
            base.OnMainWindowClosing(sender, e);

            // Log-off runs only if the base handler has not already cancelled the close. A failed
            // log-off cancels the close, so the window stays open while still logged on.
            if (!e.Cancel && Proxy != null && Proxy.Login.IsLoggedOn)
            {
                // If an error occurs, Cancel will be set to true by LogOff method
                e.Cancel = !Proxy.LogOff();
            }
        }

        /// <summary>
        /// Raises the <see cref="Lantedor.Workspace.Workspace.MonitorPageAdding"/> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        protected override void OnMonitorPageAdding(object sender, CancelEventArgs e)
        {
            // Only page additions that carry PageAddingEventArgs are counted against the limit.
            // Other additions are never refused here.
            if (!(e is Lantedor.Workspace.Pages.PageAddingEventArgs))
            {
                return;
            }

            // Count all pages in all monitors
            int count = Monitors.Sum(monitor => monitor.Pages.Count);

            // Has the max amount of pages reached?
            if (count >= m_maxPageCount)
            {
                var maxTaskReachedMessage = TLanguage.GetString(7089);
                WorkspaceMessageBox.Show(maxTaskReachedMessage, string.Empty, TLanguage.GetString(2322), EmoMessageBoxImage.Warning);

                // Cancel the window tab (page) opening.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Raised when a monitor page has been removed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event data.</param>
        protected override void OnMonitorPageRemoved(object sender, Lantedor.Workspace.Pages.PageRemovedEventArgs e)
        {
            foreach (var item in e.Pages)
            {
                if (item is ICustomPage taskPage && taskPage.TaskType != null)
                {
                    // The SDK certificate for a task type is unregistered only when no other page
                    // of that type remains on the active monitor, and not while that monitor is
                    // still loading pages. Pages of the same type on other monitors are not
                    // checked.
                    if (ActiveMonitor.Pages.FirstOrDefault(
                        x => x is ICustomPage page &&
                        page.TaskType == taskPage.TaskType) == null &&
                        !ActiveMonitor.IsLoadingPages)
                    {
                        Proxy.SdkCertificateManager.UnRegisterCertificate(taskPage.TaskType);
                    }
                }
            }
        }

        /// <summary>
        /// Called when the proxy has just logged off and before events are sent.
        /// </summary>
        /// <param name="e">The <see cref="Lantedor.Synergis.Common.Interfaces.DatastoreProxy.EventArgs.LoggedOffEventArgs" /> instance containing the event data.</param>
        protected virtual void OnProxyLoggedOff(LoggedOffEventArgs e)
        {
            // IsFirstLogon becomes false at the first log-off and stays false for the rest of the
            // process.
            IsFirstLogon = false;

            // The list is static. Clearing it here lets the cannot-load message for a task type
            // show again after the next logon.
            s_cannotLoadTaskMessageDisplayedTypes.Clear();
        }

        /// <summary>
        /// Called when the proxy has just logged in and before events are sent.
        /// </summary>
        /// <param name="e">The <see cref="Lantedor.Synergis.Common.Interfaces.DatastoreProxy.EventArgs.LoggedOnEventArgs" /> instance containing the event data.</param>
        protected virtual void OnProxyLoggedOn(LoggedOnEventArgs e)
        {
            // To be overriden
        }

        /// <summary>
        /// Called when the import is done.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Lantedor.Windows.Controls.Options.ImportingDoneEventArgs"/> instance containing the event data.</param>
        private void OnOptionsDlgImportingDone(object sender, ImportingDoneEventArgs e)
        {
            switch (e.ImportOutcome.Status)
            {
                case ImportStatus.NothingToImport:
                    DisplayNothingToImport();
                    break;

                case ImportStatus.ImportSucceeded:
                    DisplayImportSucceeded();
                    break;

                case ImportStatus.ImportFailed:
                    DisplayImportFailed(e.ImportOutcome);
                    break;
            }
        }

        /// <summary>
        /// Called when the proxy is about to log on.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Lantedor.Synergis.Common.Interfaces.DatastoreProxy.EventArgs.LoggedOnEventArgs" /> instance containing the event data.</param>
        private void OnProxyBeforeLoggedOn(object sender, LoggedOnEventArgs e)
        {
            // Modules are loaded before LoggedOn is raised, so Connected subscribers already see
            // the licensed modules.
            LoadModulesWhenConnected();
        }

        /// <summary>
        /// Called when the proxy has just logged off.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Lantedor.Synergis.Common.Interfaces.DatastoreProxy.EventArgs.LoggedOffEventArgs"/> instance containing the event data.</param>
        private void OnProxyLoggedOff(object sender, LoggedOffEventArgs e)
        {
            // Clear administrator state.
            IsAdministrator = false;

            // Clear connected state.
            IsConnected = false;

            // Clear extra information regarding the connection. (PlatformWorkspaceUsername, User GUID, Login time, etc.)
            GlogFile.ClearExtraInformationByKeyPrefix("PlatformWorkspace");

            // Dispose the option dialog because it is connection related
            DisposeOptionsDialog();

            // The overridable hook runs before the Disconnected event. Subclasses therefore see
            // IsFirstLogon already false and the cannot-load-task list already cleared.
            OnProxyLoggedOff(e);

            // Fire dispatched event to alert everyone.
            Disconnected?.Invoke(sender, e);

            RefreshTaskExtensions();

            RaiseModulesUnloaded();
        }

        /// <summary>
        /// Called when the proxy has just logged in.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Lantedor.Synergis.Common.Interfaces.DatastoreProxy.EventArgs.LoggedOnEventArgs"/> instance containing the event data.</param>
        private void OnProxyLoggedOn(object sender, LoggedOnEventArgs e)
        {
            // Set administrator. (We could also read the public property from the workspace.)
            IsAdministrator = Proxy.IsAdministrator;

            // Set connected state.
            IsConnected = true;

            // Global Wellness Monitoring connection information
            if (Proxy.ApplicationType == ApplicationType.Client || Proxy.ApplicationType == ApplicationType.Config)
            {
                ProcessWellnessMonitor.EnableTimeDriftChecking(new ProxyBasedReferenceTimeProvider(Proxy));

                // Log extra information about the connection. (PlatformWorkspaceUsername, User GUID, Login time, etc.)
                var logonTime = DateTime.Now;
                GlogFile.AddExtraInformation("PlatformWorkspaceDirEndpoint", "Directory", Proxy.Login.ActualDirectoryEndpoint, "Login");
                GlogFile.AddExtraInformation("PlatformWorkspaceDirServer", "Directory Server", Proxy.Login.ConnectedServerId.ToString(), "Login");
                GlogFile.AddExtraInformation("PlatformWorkspaceDirVersion", "Directory Version", Proxy.Login.ConnectedServerVersion?.ToString(), "Login");
                GlogFile.AddExtraInformation("PlatformWorkspaceCredentialsKind", "Login Method", Proxy.Login.UserCredentials?.GetType().Name, "Login");
                GlogFile.AddExtraInformation("PlatformWorkspaceUsername", "Directory Username", Proxy.EntityManager.CurrentUser?.Name + (IsAdministrator ? "*" : ""), "Login");
                GlogFile.AddExtraInformation("PlatformWorkspaceUserGuid", "User Guid", Proxy.CurrentUserGuid.ToString(), "Login");
                GlogFile.AddExtraInformation("PlatformWorkspaceLogonTime", "Connection Time", logonTime.ToString("R"), "Login");
                // The duration is given as a delegate, so each log read computes the time since
                // logon rather than a fixed value.
                GlogFile.AddExtraInformation("PlatformWorkspaceLogonDuration", "Connection Duration", () => (DateTime.Now - logonTime).ToString("g"), "Login");
                GlogFile.AddExtraInformation("PlatformWorkspaceDirectoryTimeDrift", "Time drift w/ Directory", () => ProcessWellnessMonitor.LatestReferenceTimeDrift.ToString("g"), "Login");
            }

            // The initial queries are started before the hooks and Connected. Their results arrive
            // asynchronously and may come after those handlers have run.
            LaunchInitialQuery();

            OnProxyLoggedOn(e);

            if (Connected != null)
            {
                // Connected is raised through EventLauncher, whereas Disconnected is invoked
                // directly on the current thread.
                EventLauncher.Fire(Connected, sender, e);
            }

            RefreshTaskExtensions();
        }

        /// <summary>
        /// Called when the file cache manager has to make a decision regarding tile plugin download
        /// </summary>
        /// <param name="sender">the WFFileCacheManager since this is the callback</param>
        /// <param name="e">eventargs containing the entity's guid</param>
        private void OnProxyFileCacheManagerTilePluginDownloadCallback(object sender, TilePluginDownloadEventArgs e)
        {
            // allow by default
            e.Cancel = false;

            // While logged off, no policy is applied and the download is allowed by the default
            // set above.
            if (Proxy.Login.IsLoggedOn)
            {
                // The static policy from configuration decides first. Only values other than Allow
                // and Deny fall through to asking the user.
                switch (s_tilePluginsSecurity)
                {
                    case SecurityAction.Allow:
                        e.Cancel = false;
                        return;
                    case SecurityAction.Deny:
                        e.Cancel = true;
                        return;
                    default:
                        {
                            var entityId = e.EntityId;
                            // Dashboard request, get the guid to download from the directory and retrieve the name from the UniqueName
                            var entity = Proxy.EntityManager.GetEntity<IBOTilePlugin>(entityId);
                            // If the entity cannot be resolved, nobody is asked and e.Cancel keeps
                            // its default of false, so the download goes ahead.
                            if (entity != null)
                            {
                                // Reading the options and showing the message box are wrapped in
                                // this local function so they run on the workspace dispatcher
                                // thread. The callback itself may arrive on another thread.
                                void DecideDownload()
                                {
                                    // Skip if any context setting overrides user actions
                                    var optionPage = Options["Security"] as Lantedor.Workspace.Options.IDependencyPropertyContainer;
                                    if (optionPage != null)
                                    {
                                        var deniedTilePluginGuids = optionPage["DeniedTilePlugins"] as IList<Guid>;
                                        // A saved denial is checked before a saved allowance. If a
                                        // GUID appears in both lists, the denial wins.
                                        if (deniedTilePluginGuids != null && deniedTilePluginGuids.Contains(entityId))
                                        {
                                            e.Cancel = true;
                                            return;
                                        }

                                        var allowedTilePluginGuids = optionPage["AllowedTilePlugins"] as IList<Guid>;
                                        if (allowedTilePluginGuids != null && allowedTilePluginGuids.Contains(entityId))
                                        {
                                            e.Cancel = false;
                                            return;
                                        }
                                    }

                                    var title = string.Format(TLanguage.GetString(13721), entity.Name);

                                    // Show a message box to ask the user if he wants to download this plugin and persist answer if checked
                                    var result = EmoMessageBox.Show(
                                        TLanguage.GetString(13723),
                                        title,
                                        // Optional check box
                                        TLanguage.GetString(13724),
                                        // Allow button
                                        TLanguage.GetString(13725),
                                        string.Empty,
                                        // Deny button
                                        TLanguage.GetString(13722),
                                        EmoMessageBoxImage.Warning,
                                        EmoMessageBoxInput.Cancel,
                                        TimeSpan.FromSeconds(30));

                                    // Only Cancel counts as a denial. That covers the deny button
                                    // and the 30-second timeout, whose default input is Cancel.
                                    // Any other input allows the download.
                                    bool isDenied = result.Input == EmoMessageBoxInput.Cancel;
                                    // The callback runs synchronously through Dispatcher.Invoke.
                                    // The file cache manager therefore sees e.Cancel only after
                                    // the user answers or the box times out.
                                    e.Cancel = isDenied;

                                    // The answer is saved only when the user ticks the optional
                                    // check box and the Security option page exists. Without the
                                    // page, the same plugin asks again next time.
                                    if (result.IsOptionalChecked && optionPage != null)
                                    {
                                        if (isDenied)
                                        {
                                            var deniedList = optionPage["DeniedTilePlugins"] as IList<Guid> ?? new List<Guid>();
                                            if (!deniedList.Contains(entityId))
                                            {
                                                deniedList.Add(entityId);
                                                // A new list is assigned instead of only calling Add
                                                // on the existing one. The assignment goes through
                                                // the option page indexer, so the change reaches the
                                                // stored option value.
                                                optionPage["DeniedTilePlugins"] = new List<Guid>(deniedList);
                                            }
                                        }
                                        else
                                        {
                                            var allowedList = optionPage["AllowedTilePlugins"] as IList<Guid> ?? new List<Guid>();
                                            if (!allowedList.Contains(entityId))
                                            {
                                                allowedList.Add(entityId);
                                                // A new list is assigned for the same reason as the
                                                // denied list, so the option page sees the change.
                                                optionPage["AllowedTilePlugins"] = new List<Guid>(allowedList);
                                            }
                                        }
                                    }
                                }

                                Dispatcher.Invoke(DecideDownload);
                            }
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Roles query has completed.
        /// </summary>
        /// <param name="ar">The asynchronous result.</param>
        private void OnRolesQueryCompleted(IAsyncResult ar)
        {
            WFEntityQueryResult results = Proxy.EntityManager.EndEntityQuery(ar);
            // A null result ends here, and no follow-up query is sent.
            if (results == null)
            {
                return;
            }

            EntityGuidQuery query = new EntityGuidQuery();

            foreach (Guid guid in results.Results)
            {
                IBOEntity entity = Proxy.EntityManager.GetEntity<IBOEntity>(guid);
                if (entity != null)
                {
                    // Only entities already known to the entity manager are queried again for
                    // their properties and relationships. GUIDs that cannot be resolved are
                    // dropped.
                    query.AddQuery(guid, entity.Type, ValidFlags.Property | ValidFlags.RelationshipCollectionContent);
                }
            }

            Proxy.EntityManager.BeginEntityQuery(query);
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Validates the certificate.
        /// </summary>
        /// <param name="certificateManager">The certificate manager.</param>
        /// <param name="type">The type.</param>
        /// <param name="silent">if set to <c>true</c> [silent].</param>
        public static bool ValidateCertificate(IWFSdkCertificateManager certificateManager, Type type, bool silent = false)
        {
            if (type == null)
            {
                if (!silent)
                {
                    WorkspaceMessageBox.Show(
                        TLanguage.GetString(7410),
                        TLanguage.GetString(SdkCertificateRegistrationError.TypeNullException.GetEnumerationAttribute().ResourceId),
                        TLanguage.GetString(25),
                        EmoMessageBoxImage.Warning, TimeSpan.FromSeconds(10));
                }

                return false;
            }

            SdkCertificateRegistrationError result = certificateManager.ValidateCertificate(type);

            if (result == SdkCertificateRegistrationError.Success)
            {
                return true;
            }

            if (!silent)
            {
                WorkspaceMessageBox.Show(
                    string.Format("{0} '{1}'", TLanguage.GetString(7410), type),
                    TLanguage.GetString(result.GetEnumerationAttribute().ResourceId),
                    TLanguage.GetString(25),
                    EmoMessageBoxImage.Warning, TimeSpan.FromSeconds(10));
            }

            return false;
        }

        /// <summary>
        /// Registers the certificate.
        /// </summary>
        /// <param name="certificateManager">The certificate manager.</param>
        /// <param name="type">The type.</param>
        /// <param name="silent">if set to <c>true</c> [silent].</param>
        public static bool RegisterCertificate(IWFSdkCertificateManager certificateManager, Type type, bool silent = false)
        {
            if (type == null)
            {
                if (!silent)
                {
                    WorkspaceMessageBox.Show(
                        TLanguage.GetString(7410),
                        TLanguage.GetString(SdkCertificateRegistrationError.TypeNullException.GetEnumerationAttribute().ResourceId),
                        TLanguage.GetString(25),
                        EmoMessageBoxImage.Warning, TimeSpan.FromSeconds(10));
                }

                return false;
            }

            SdkCertificateRegistrationError result = certificateManager.RegisterCertificate(type);
            if (result == SdkCertificateRegistrationError.Success)
            {
                return true;
            }

            if (!silent)
            {
                WorkspaceMessageBox.Show(
                    string.Format("{0} '{1}'", TLanguage.GetString(7410), type),
                    TLanguage.GetString(result.GetEnumerationAttribute().ResourceId),
                    TLanguage.GetString(25),
                    EmoMessageBoxImage.Warning, TimeSpan.FromSeconds(10));
            }

            return false;
        }
        #endregion

        #region IWorkspace Members
        /// <summary>
        /// Attaches the specified adapter.
        /// </summary>
        /// <param name="adapter">The adapter.</param>
        public void Attach(IWorkspaceAdapter adapter)
        {
            m_adapter = adapter;
        }

        /// <summary>
        /// Evaluates the command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="args">The arguments.</param>
        public override void EvaluateCommand(Lantedor.Workspace.Commands.IWorkspaceCommand command, Lantedor.Workspace.Commands.EvaluateCommandEventArgs args)
        {
            if (command.Id == WorkspaceCommands.DisplayOptions)
            {
                // Check if the dialog is already displayed
                bool isDisplayed = m_optionsDlg != null && m_optionsDlg.IsActive;
                bool isEnabled = true;

                // Check the privileges first
                if (Proxy.ApplicationType == ApplicationType.Client)
                {
                    // Without the privilege, only the peripheral settings may be reached if AlwaysAllowPeripheralConfiguration is true.
                    if (OptionsPermissionsSection.Current.AlwaysAllowPeripheralConfiguration)
                    {
                        // Without the privilege, the dialog can still be opened when the parameter
                        // is not a string, or when it is exactly "Peripherals".
                        // DisplayOptionsDialog then limits the pages shown.
                        isEnabled = IsConnected && (Proxy.SecurityManager.IsPrivilegeGranted(Privilege.ChangeSecurityDeskOptions) || !(args.Parameter is string str) || str == "Peripherals");
                    }
                    else
                    {
                        isEnabled = IsConnected && Proxy.SecurityManager.IsPrivilegeGranted(Privilege.ChangeSecurityDeskOptions);
                    }
                }
                else if (Proxy.ApplicationType == ApplicationType.Config)
                {
                    isEnabled = IsConnected && !IsRemoteConfig();
                }

                // Set the value
                args.CanExecute = (isEnabled && !isDisplayed) && !FeatureAvailabilityManager.IsSecurityCenterCompact;
                args.Handled = true;
            }

            if (!args.Handled)
            {
                base.EvaluateCommand(command, args);
            }
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="args">The arguments.</param>
        public override void ExecuteCommand(Lantedor.Workspace.Commands.IWorkspaceCommand command, Lantedor.Workspace.Commands.ExecuteCommandEventArgs args)
        {
            if (command.Id == WorkspaceCommands.DisplayOptions)
            {
                DisplayOptionsDialog(args.Parameter as string ?? string.Empty);
                args.Handled = true;
            }

            if (!args.Handled)
            {
                base.ExecuteCommand(command, args);
            }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Initialize()
        {
            // This overload creates its own proxy, so the identifier passed in is empty and is
            // replaced below.
            Initialize(null, Guid.Empty);

            // Get the "ApplicationGuid" from the proxy since dependent components like the HealthMonitoring session require it
            if (Proxy != null)
            {
                m_workspaceIdentifier = Proxy.ApplicationGuid;
            }
        }

        /// <summary>
        /// Initializes the specified proxy.
        /// </summary>
        /// <param name="proxy">The proxy.</param>
        public void Initialize(IDatastoreProxy proxy)
        {
            // Throws NullReferenceException if proxy is null. Use Initialize() to have the
            // workspace create its own proxy.
            Initialize(proxy, proxy.ApplicationGuid);
        }

        /// <summary>
        /// Initializes the specified proxy.
        /// </summary>
        /// <param name="proxy">The datastore proxy.</param>
        /// <param name="identifier">The identifier.</param>
        public void Initialize(IDatastoreProxy proxy, Guid identifier)
        {
            // The identifier is stored before anything else. Initialize() with no arguments
            // overwrites it afterwards with the proxy's ApplicationGuid, once the proxy exists.
            m_workspaceIdentifier = identifier;

            // First of all, initialize module loader and let it find all the module.
            m_moduleLoader.Initialize(this);

            // Then, load workspace settings.
            // Load settings before initiating "proxy" and user interface.
            LoadSettings();

            // Setup extra SDK parameters
            InitializeApplicationParameters();

            // Initialize SDK logging
            InitializeSdkLogging();

            // Setup proxy.
            InitializeProxy(proxy);

            // Setup the workspace dependecies for Proxy
            InitializeProxyWorkspaceDependencies();

            // Setup Privileges Manager
            InitializePrivilegesManager();

            FeatureAvailabilityManager.Instance.Initialize(this);

            // Finally, enter main UI initialization.
            base.Initialize();

            // Custom privileges depend on m_additionalModules, which the base initialization fills
            // through InitializeModules and InitializeCustomModules. They must therefore be loaded
            // last.
            InitializeCustomPrivileges();
        }

        /// <summary>
        /// Cleanups the command manager.
        /// </summary>
        protected override void CleanupCommandManager()
        {
            base.CleanupCommandManager();

            // The input manager is unregistered only when OnInitialized found the service and
            // registered it.
            if (m_keyboardInputManagerService != null)
            {
                CommandManager.UnregisterInputManager(m_keyboardInputManagerService);
            }
        }

        /// <summary>
        /// Cleanups the modules.
        /// </summary>
        protected override void CleanupModules()
        {
            if (m_adapter != null)
            {
                // Custom modules come from the adapter, so they are unloaded before the base class
                // removes the other modules.
                m_adapter.UnloadCustomModules();
            }

            base.CleanupModules();
        }

        /// <summary>
        /// Cleanups the proxy.
        /// </summary>
        protected virtual void CleanupProxy()
        {
            if (Proxy != null)
            {
                // Handlers are detached before disposal, so a disposed proxy raises no logon or
                // log-off events into this workspace.
                UnsubscribeProxy();
                Proxy.Dispose();
                Proxy = null;
            }
        }

        /// <summary>
        /// Creates the command manager.
        /// </summary>
        protected override Lantedor.Workspace.Commands.ICommandManager CreateCommandManager()
        {
            return new Lantedor.Platform.Workspace.Command.CommandManager(this);
        }

        /// <summary>
        /// Creates the component collection.
        /// </summary>
        protected override Lantedor.Workspace.Components.IComponentCollection CreateComponents()
        {
            return new Lantedor.Platform.Workspace.Components.ComponentCollection();
        }

        /// <summary>
        /// Creates the options collection.
        /// </summary>
        protected override Lantedor.Workspace.Options.IOptionsCollection CreateOptions()
        {
            return new Lantedor.Platform.Workspace.Options.OptionsCollection();
        }

        /// <summary>
        /// Creates the proxy.
        /// </summary>
        /// <returns>An <see cref="IDatastoreProxy"/>.</returns>
        protected virtual IDatastoreProxy CreateProxy()
        {
            Guid id = RetrieveApplicationIdentifier();

            ApplicationDiagnostic.Trace(string.Format("Application id = {0}", id));

            return TDSProxy.Create(
                id,
                ApplicationName,
                ApplicationType,
                null,
                null,
                null,
                true,
                true);
        }

        /// <summary>
        /// Creates the root task extension.
        /// </summary>
        /// <returns>A RootTaskExtension instance</returns>
        protected override Lantedor.Workspace.Tasks.ITaskExtension CreateRootTaskExtension()
        {
            return new RootTaskExtension();
        }

        /// <summary>
        /// Generates the application identifier.
        /// </summary>
        /// <returns>Application unique identifier.</returns>
        /// <remarks>
        /// This method uses the application identifier settings if present.
        /// </remarks>
        protected override Guid GenerateApplicationIdentifier()
        {
            var uiApplicationConfiguration = ApplicationConfigurationBase.GetCurrentConfiguration() as UiApplicationConfigurationBase;

            // Check the user config
            if (uiApplicationConfiguration?.Workspace is WorkspaceSection section && section.ApplicationId != null)
            {
                // An ApplicationId that is set but cannot be parsed yields Guid.Empty rather than
                // falling back to the base identifier.
                return GenerateApplicationIdentifier(section.ApplicationId);
            }

            return base.GenerateApplicationIdentifier();
        }

        /// <summary>
        /// Generates the application identifier.
        /// </summary>
        /// <param name="applicationId">The application identifier (if null or empty, one will be generated). </param>
        /// <returns>Application unique identifier.</returns>
        /// <remarks>
        /// This method uses the application identifier argument.
        /// </remarks>
        private Guid GenerateApplicationIdentifier(string applicationId)
        {
            var value = Guid.Empty;

            // Keywords are matched without regard to case. Any other text must parse as a GUID.
            // Otherwise Guid.Empty is returned, including for null.
            if (string.Equals(applicationId, "machine", StringComparison.InvariantCultureIgnoreCase))
            {
                // Machine based. In theory, there should only be one user.
                value = GenerateNewApplicationIdentifier(true, false);
            }
            else if (string.Equals(applicationId, "user", StringComparison.InvariantCultureIgnoreCase))
            {
                // User + machine based.
                value = GenerateNewApplicationIdentifier(true, true);
            }
            else if (string.Equals(applicationId, "new", StringComparison.InvariantCultureIgnoreCase)
                  || string.Equals(applicationId, "random", StringComparison.InvariantCultureIgnoreCase))
            {
                // A new one... Not for production.
                value = Guid.NewGuid();
            }
            else
            {
                if (Guid.TryParse(applicationId, out var guid))
                {
                    value = guid;
                }
            }

            return value;
        }

        /// <summary>
        /// Initializes the application parameters.
        /// </summary>
        protected virtual void InitializeApplicationParameters()
        {
            // Set default values before reading application command line argument values.
            ForceFullscreen = false;
            TestMode = false;

            // Retrieve current parameters.
            PlatformApplication application = (PlatformApplication)PlatformApplication.Current;
            if (application != null)
            {
                ForceFullscreen = application.Parameters.ForceFullscreen.GetValueOrDefault();

                TestMode = application.Parameters.TestMode.GetValueOrDefault();

                string applicationId = application.Parameters.ApplicationGuid;
                // Only a non-empty command-line value overrides ApplicationGuid. As with
                // configuration, unparsable text results in Guid.Empty.
                if (!String.IsNullOrEmpty(applicationId))
                {
                    ApplicationGuid = GenerateApplicationIdentifier(applicationId);
                }
            }
        }

        protected override void InitializeCommandManager()
        {
            base.InitializeCommandManager();

            // Register the handler loading the diagnostic module.
            CommandManager.RegisterHandler(".loaddiag", LoadDiagnosticModule);
        }

        /// <summary>
        /// Initializes the custom modules.
        /// </summary>
        protected virtual void InitializeCustomModules()
        {
            // Custom modules are skipped in safe mode and when no adapter has been attached before
            // initialization.
            if (m_adapter != null && !SafeMode)
            {
                m_additionalModules = m_adapter.LoadCustomModules();
            }
        }

        protected virtual void InitializeCustomPrivileges()
        {
            // Paths are lowercased so that the same module, listed with different casing by the
            // plugin installer and the adapter, is parsed only once.
            var privilegeFileNames = new HashSet<string>();
            var pluginInstallationEntries = PluginInstaller.GetAllPluginInstallationEntries();
            foreach (PluginInstallationEntry pluginInstallationEntry in pluginInstallationEntries)
            {
                if (pluginInstallationEntry.Enabled)
                {
                    var path = pluginInstallationEntry.ClientModule;
                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        privilegeFileNames.Add(path.ToLowerInvariant());
                    }
                }
            }

            if (m_additionalModules != null)
            {
                foreach (var module in m_additionalModules)
                {
                    var path = module.Information?.FilePath;
                    if (!string.IsNullOrEmpty(path))
                    {
                        privilegeFileNames.Add(path.ToLowerInvariant());
                    }
                }
            }

            foreach (string path in privilegeFileNames)
            {
                if (!string.IsNullOrWhiteSpace(path))
                {
                    FileInfo info = null;

                    try
                    {
                        info = new FileInfo(path);
                    }
                    catch (ArgumentException ex)
                    {
                        ApplicationDiagnostic.Trace("Invalid module file path " + path, ex);
                    }

                    if (info != null)
                    {
                        // The privilege file sits next to the module, with the extension replaced.
                        // For example, "c:\plugins\foo.dll" becomes
                        // "c:\plugins\foo.privileges.xml". A path with no extension simply gets
                        // the suffix appended.
                        var privilegeFileName = path.Substring(0, path.Length - info.Extension.Length) + ".privileges.xml";
                        if (!string.IsNullOrEmpty(privilegeFileName))
                        {
                            try
                            {
                                PrivilegeParser.AppendCustomPrivileges(privilegeFileName);
                            }
                            catch (Exception ex)
                            {
                                ApplicationDiagnostic.Trace($"Error parsing privilege file {privilegeFileName}", ex);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the modules.
        /// </summary>
        /// <param name="minProgress">The minimum progress.</param>
        /// <param name="maxProgress">The maximum progress.</param>
        protected override void InitializeModules(int minProgress, int maxProgress)
        {
            try
            {
                ApplicationDiagnostic.EnterScope("Loading workspace modules");

                // Initialize and load modules.

                // We have to inialize and load each module just after his scan otherwise we could have dependency problems.
                var unloadedModules = m_moduleLoader.GetUnlicensedModules();

                // Calc the initializing progress
                int totalProgress = maxProgress - minProgress;
                // The first 30% of the given range is counted as already done before any module
                // loads.
                int progress = minProgress + (int)(totalProgress * 0.3);
                // With no unlicensed modules, no Initializing progress is raised here and the
                // weight division is skipped. Custom modules are still initialized below.
                if (unloadedModules.Count > 0) // Avoid a division by zero when no module can be loaded
                {
                    // Raise Initializing.
                    RaiseInitializing(new Lantedor.Workspace.InitializingEventArgs(progress));

                    // Integer division spreads the remaining range over the modules. For example,
                    // with min 20, max 100 and 3 modules, progress starts at 20 + (int)(80 * 0.3)
                    // = 44, the weight is (100 - 44) / 3 = 18, and the steps are 62, 80 and 98.
                    // The last report can stop short of maxProgress by the remainder.
                    int weight = (maxProgress - progress) / unloadedModules.Count;

                    foreach (ModuleAssemblyDefinition module in unloadedModules)
                    {
                        InitializeAndLoadModule(module);

                        progress += weight;

                        // Raise Initializing.
                        RaiseInitializing(new Lantedor.Workspace.InitializingEventArgs(progress));
                    }
                }

                InitializeCustomModules();
            }
            catch (Exception ex)
            {
                // A failure stops the remaining modules and the custom modules from loading, but
                // it does not abort workspace initialization.
                Trace("An error occurs while loading workspace modules", ex);
            }
            finally
            {
                ApplicationDiagnostic.ExitScope();
            }
        }

        protected virtual void InitializeProxyWorkspaceDependencies()
        {
            InitializeAuditTrailsFormatters();
        }

        /// <summary>
        /// Initializes the proxy.
        /// </summary>
        /// <param name="proxy">The proxy.</param>
        protected virtual void InitializeProxy(IDatastoreProxy proxy)
        {
            // Instance a new proxy.
            if (proxy == null)
            {
                proxy = CreateProxy();
            }

            Proxy = proxy;

            if (proxy != null)
            {
                proxy.PropagateErrors = false;

                EntityDebuggingUtils.SetDebugProxy(proxy, (p, g, c) => ((IDatastoreProxy)p).EntityManager.GetDebugDisplayForEntity(g, c), false);

                // Login settings of the proxy.
                proxy.Login.LogonTimeout = TimeSpan.FromMilliseconds(Timeout.Infinite);

                // Automatic reconnection is turned off only for a remote configuration that runs
                // through a tunneled endpoint. All other cases keep the proxy's default.
                if (IsRemoteConfig())
                {
                    // Do not reconnect automatically when the remote configuration goes through a tunneled endpoint.
                    if (LogonEndpointIsTunneled())
                    {
                        proxy.Login.ReconnectOnUnexpectedLogOff = false;
                    }
                }

                // Setup the file cache manager callbacks
                proxy.FileCacheManager.SetTilePluginDownloadCallback(OnProxyFileCacheManagerTilePluginDownloadCallback);

                // The engine is created on the same proxy.
                this.Sdk = new Lantedor.Sdk.Engine(proxy, true, null);
                (Sdk as Lantedor.Sdk.IEngine).ViewLocalUpdatesAsRemote = true;

                // Subscribe to event
                SubscribeProxy();
            }
        }

        /// <summary>
        /// Launches the initial query.
        /// </summary>
        protected virtual void LaunchInitialQuery()
        {
            EntityGuidQuery query = new EntityGuidQuery();

            // Configuration of the system
            query.AddQuery(Guids.SystemConfiguration, EntityType.SystemConfiguration,
                ValidFlags.Property | ValidFlags.RelationshipCollectionContent | ValidFlags.DynamicProperties | ValidFlags.Names);

            // Administrator of the system
            query.AddQuery(Guids.Administrator, EntityType.User, ValidFlags.Property | ValidFlags.RelationshipCollectionContent | ValidFlags.Name);

            // Administrators group
            query.AddQuery(Guids.Administrators, EntityType.UserGroup, ValidFlags.Property | ValidFlags.RelationshipCollectionContent | ValidFlags.Name);

            // Current user
            query.AddQuery(Proxy.CurrentUserGuid, EntityType.User, ValidFlags.Property | ValidFlags.RelationshipCollectionContent | ValidFlags.Name);

            // System partition
            query.AddQuery(Guids.SystemPartition, EntityType.Partition, ValidFlags.Property);

            Proxy.EntityManager.BeginEntityQuery(query, OnInitialEntityQueryCompleted, null);

            EntityTypeQuery rolesQuery = new EntityTypeQuery();

            // After the connection and during the initial data retrieval, we might need the role and sms search system
            rolesQuery.QueryTypeData.Add(EntityType.Role);
            rolesQuery.QueryTypeData.Add(EntityType.ProximitySearchSystem);

            // Launch the thread to query the server and find all the instances of those two entity types
            Proxy.EntityManager.BeginEntityQuery(rolesQuery, OnRolesQueryCompleted, null);

            // Prefetch the standard entities in the background
            ThreadPool.QueueUserWorkItem(c =>
            {
                try
                {
                    IBOSystemConfiguration systemConfiguration = Proxy.EntityManager.SystemConfiguration;
                    // Always verify if the systemConfiguration is not null
                    // the proxy could still be connecting and the systemConfiguration could not be available
                    if (systemConfiguration != null)
                    {
                        Guid localNetwork = systemConfiguration.LocalNetwork;
                        IEnumerable<System.Net.IPEndPoint> locators = systemConfiguration.LocatorEndPoints;
                    }

                    PrefetchHelper.PrefetchEntitiesStandard(Proxy, Proxy.ApplicationGuid);
                }
                catch (Exception ex)
                {
                    string message = string.Format("Exception when getting local network and locator end points: {0}", ex.ToString());
                    Log(message);
                }
            });
        }

        private void LoadDiagnosticModule()
        {
            // The diagnostic module is looked up only next to the executable.
            var possibleModuleLocation = Path.Combine(Path.GetDirectoryName(WpfApplication.ExecutablePath), "Lantedor.Platform.Module.Diagnostic.dll");

            if (File.Exists(possibleModuleLocation))
            {
                LoadModule(possibleModuleLocation);
            }
            else
            {
                ApplicationDiagnostic.Trace($"Unable to find the diagnostic module ({possibleModuleLocation})");
            }
        }

        public Lantedor.Workspace.Modules.IModule LoadModule(string filePath)
        {
            Lantedor.Workspace.Modules.IModule module = m_moduleLoader.LoadModule(filePath);

            // A module loaded while disconnected is only created here. Its loading is deferred
            // until LoadModulesWhenConnected runs at logon.
            if (!IsConnected)
            {
                m_modulesToInitialize.Add(module);
            }
            else
            {
                m_moduleLoader.LoadModule(module);
            }

            return module;
        }

        /// <summary>
        /// Loads the modules when connected.
        /// </summary>
        protected virtual void LoadModulesWhenConnected()
        {
            try
            {
                ApplicationDiagnostic.EnterScope("Loading workspace modules (after proxy is logged-on)");

                // Load Unlicensed Modules
                // Initialize and load all the modules without license.
                var unlicensedModules = m_moduleLoader.GetUnlicensedModules();

                foreach (ModuleAssemblyDefinition module in unlicensedModules)
                {
                    InitializeAndLoadModule(module);
                }

                // Check licenses
                // Initialize and load all the modules which have a valid license.
                var licensedModules = m_moduleLoader.GetLicensedModules();

                // Load licensed modules only if they can be loaded.
                foreach (ModuleAssemblyDefinition module in licensedModules)
                {
                    // A licensed module is loaded only if its assembly is already loaded or its
                    // license check reports it as valid.
                    if (module.Module.AssemblyLoaded || module.Module.IsValid)
                    {
                        InitializeAndLoadModule(module);
                    }
                }

                // This avoid to switch load / unload of modules during the LoadModulesWhenConnected step
                foreach (var module in m_modulesToInitialize)
                {
                    m_moduleLoader.LoadModule(module);
                }

                m_modulesToInitialize.Clear();

                //Ensure all the required languages resources have been loaded
                FieldResourcesProvider.LoadResources();
            }
            catch (Exception ex)
            {
                Trace("An error occurs while loading workspace modules (after proxy is logged-on)", ex);
            }
            finally
            {
                ApplicationDiagnostic.ExitScope();
                // ModulesLoaded is raised in finally, so subscribers are notified even when
                // loading throws part way through.
                RaiseModulesLoaded();
            }
        }

        /// <summary>
        /// Loads the settings of the workspace.
        /// </summary>
        protected override void LoadOptions()
        {
            // Load default options
            base.LoadOptions();

            // Get configuration for the application.
            var config = ApplicationConfigurationBase.GetCurrentConfiguration() as UiApplicationConfigurationBase;

            // Retrieve the max task count from the configuration.
            m_maxPageCount = config?.Workspace != null ? config.Workspace.MaxTaskCount : 50;
        }

        /// <summary>
        /// Subscribes to application events.
        /// </summary>
        protected override void SubscribeApplication()
        {
            if (m_application != null)
            {
                m_application.Exit += OnApplicationExit;
            }
        }

        /// <summary>
        /// Unsubscribes from application events.
        /// </summary>
        protected override void UnsubscribeApplication()
        {
            if (m_application != null)
            {
                m_application.Exit -= OnApplicationExit;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Displays a message telling the user of error while importing options.
        /// </summary>
        /// <param name="importOutcome">Outcome of the import operation.</param>
        private void DisplayImportFailed(IImportOutcome importOutcome)
        {
            // Serialization errors report the line and position in the imported file. Every other
            // failure gets a generic message.
            if (importOutcome.IsSerializationError(out int lineNumber, out int linePosition))
            {
                // We have information about the xml file that can't be imported
                EmoMessageBox.Show(
                    string.Format(TLanguage.GetString(17343), lineNumber, linePosition), // Feedback message
                    string.Empty,
                    TLanguage.GetString(19), // Title
                    EmoMessageBoxImage.Error);
            }
            else
            {
                // Not enough information, display a generic feedback  message.
                EmoMessageBox.Show(
                    TTrademark.GetString(79), // Message
                    string.Empty,
                    TLanguage.GetString(19), // Title
                    EmoMessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Displays a message telling the user that nothing to import has been found.
        /// </summary>
        private void DisplayNothingToImport()
        {
            EmoMessageBox.Show(
                TLanguage.GetString(17188), // Message
                string.Empty,
                TLanguage.GetString(19), // Title
                EmoMessageBoxImage.Information);
        }

        /// <summary>
        /// Displays a message telling the user that the options have been imported successfully.
        /// </summary>
        private void DisplayImportSucceeded()
        {
            EmoMessageBoxResult result = EmoMessageBox.Show(
                TLanguage.GetString(522), // Message
                TLanguage.GetString(10555), // Optional Message
                TLanguage.GetString(853), // Button title
                TLanguage.GetString(10532), // Title
                EmoMessageBoxImage.Information,
                EmoMessageBoxInput.Ok);
            // The application restarts only when the user confirms with Ok. A missing shell
            // service means no restart.
            if (result.Input == EmoMessageBoxInput.Ok)
            {
                var shellService = Services.Get<IShellService>();
                shellService?.RestartApplication();
            }
        }
        /// <summary>
        /// Sets the workspace as a property to all the data workspace Sentinel Audit formatters
        /// </summary>
        private void InitializeAuditTrailsFormatters()
        {
            if (Proxy?.AuditTrailsManager != null)
            {
                foreach (IAuditFormatter auditFormatter in Proxy.AuditTrailsManager.AuditFormatters)
                {
                    if (auditFormatter is IWorkspaceAuditFormatter workspaceAuditFormatter)
                    {
                        workspaceAuditFormatter.Workspace = this;
                    }
                }
            }
        }

        private static void InitializeSdkLogging()
        {
            Lantedor.Diagnostics.Logging.DebugMethodHelper.RegisterDebugMethodAttribute(typeof(DebugMethodAttribute),
                new Lantedor.Diagnostics.Logging.DebugMethodAttributeWrapper<DebugMethodAttribute>(
                    attribute => attribute.DisplayName,
                    attribute => attribute.Description,
                    attribute => attribute.IsHidden,
                    attribute => attribute.IsSecured));
            Lantedor.Diagnostics.Logging.DebugMethodHelper.RegisterUserCommandAttribute(typeof(UserCommandAttribute),
                new Lantedor.Diagnostics.Logging.UserCommandAttributeWrapper<UserCommandAttribute>(attribute => attribute.Category));
        }

        private void CleanupPrivilegesManager()
        {
            if (Privileges != null)
            {
                Privileges.Dispose();
            }
        }

        /// <summary>
        /// Displays the modules.
        /// </summary>
        [Lantedor.Diagnostics.Logging.DebugMethod]
        [Lantedor.Diagnostics.Logging.UserCommand("Workspace")]
        private string DisplayModules()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine(string.Format("Modules list ({0} items)", Modules.Count));
            if (Modules.Count > 0)
            {
                stringBuilder.AppendLine("-----------------------------------------------------------");
                int index = 1;
                foreach (Lantedor.Workspace.Modules.IModule module in Modules)
                {
                    stringBuilder.AppendLine(string.Format("{0}) {1}", index, module.Name));
                    index++;
                }

                stringBuilder.AppendLine("-----------------------------------------------------------");
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Displays the modules types.
        /// </summary>
        [Lantedor.Diagnostics.Logging.DebugMethod]
        [Lantedor.Diagnostics.Logging.UserCommand("Workspace")]
        private string DisplayModulesTypes()
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (Lantedor.Workspace.Modules.IModule module in Modules)
            {
                stringBuilder.AppendLine(module.Name);
                stringBuilder.AppendLine("-----------------------------------------------------------");
                // The method is looked up on the module's direct base type, so a module that
                // derives more than one level deep from that base is reported as not having it.
                MethodInfo methodInfo = module.GetType().BaseType.GetMethod("DisplayModulesTypes", BindingFlags.Instance | BindingFlags.NonPublic);
                if (methodInfo != null)
                {
                    stringBuilder.AppendLine(methodInfo.Invoke(module, null) as string);
                }
                else
                {
                    stringBuilder.AppendLine("Could not find DisplayModulesTypes() method in ModuleBase");
                }

                stringBuilder.AppendLine("-----------------------------------------------------------");
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Displays the options dialog.
        /// </summary>
        /// <param name="selectedOptionExtensionName">Name of the selected option extension.</param>
        private void DisplayOptionsDialog(string selectedOptionExtensionName)
        {
            if (FeatureAvailabilityManager.IsSecurityCenterCompact) return;

            // The dialog is built once per connection. Its allowed pages are computed then and are
            // not reevaluated until it is disposed at log-off.
            if (m_optionsDlg == null)
            {
                m_optionsDlg = new OptionsDlg();

                List<string> allowedOptionNames = null;

                // Without the privilege, only the peripheral options may be displayed, and only if permitted
                if (!Proxy.SecurityManager.IsPrivilegeGranted(Privilege.ChangeSecurityDeskOptions))
                {
                    allowedOptionNames = new List<string>();

                    if (OptionsPermissionsSection.Current.AlwaysAllowPeripheralConfiguration)
                    {
                        allowedOptionNames.Add("Peripherals");
                    }
                }

                m_optionsDlg.Initialize(this, allowedOptionNames, selectedOptionExtensionName);
                m_optionsDlg.ImportingDone += OnOptionsDlgImportingDone;
            }

            m_optionsDlg.Owner = ActiveMonitor.Window;

            if (!string.IsNullOrEmpty(selectedOptionExtensionName))
            {
                m_optionsDlg.SetCurrentExtension(selectedOptionExtensionName);
            }

            m_optionsDlg.RefreshExtensions();

            if (m_optionsDlg.IsVisible)
            {
                // inform active Window that Options is active only if isvisible
                m_optionsDlg.Activate();
            }
            else
            {
                // grey out : do not allow action if already opened
                m_optionsDlg.CenterInOwnerScreen(false);
                // ShowDialog blocks until the dialog closes. A second request while it is open
                // only reaches the Activate branch.
                m_optionsDlg.ShowDialog();
            }
        }

        /// <summary>
        /// Disposes the options dialog.
        /// </summary>
        private void DisposeOptionsDialog()
        {
            if (m_optionsDlg != null)
            {
                // We shouldn't need to cancel, since at that point we have already logged off the proxy and sent our options to it...
                m_optionsDlg.Cancel();

                // Free it and make sure we only have one instance open when logging back into a different system.
                m_optionsDlg.Dispose();
                m_optionsDlg.ImportingDone -= OnOptionsDlgImportingDone;
                // Clearing the field makes the next display build a fresh dialog for the new
                // connection.
                m_optionsDlg = null;
            }
        }

        /// <summary>
        /// Initializes the and load module.
        /// </summary>
        /// <param name="module">The module.</param>
        protected void InitializeAndLoadModule(ModuleAssemblyDefinition module)
        {
            ApplicationDiagnostic.EnterScope("Assembly: " + module.AssemblyName);

            m_moduleLoader.InitializeModule(module);
            m_moduleLoader.LoadModule(module);

            ApplicationDiagnostic.ExitScope();
        }

        /// <summary>
        /// Initializes the send link connection.
        /// </summary>
        private void InitializeGNetServer()
        {
            // Remote configuration always uses an empty service host and never loads the console
            // server assembly.
            ServiceHost gNetServerConnection;
            if (IsRemoteConfig())
            {
                gNetServerConnection = new ServiceHost();
            }
            else
            {
                try
                {
                    // We can't use "typeof(ConsoleServer)" because this class is in an assembly
                    // that references us and hence can't be referenced directly.
                    Type gNetServerType = Assembly.LoadFrom("Lantedor.ServerAdminWeb.Console.dll").GetType("Lantedor.ServerAdminWeb.Console.ConsoleServer");

                    // Create the server instance.
                    m_gNetServer = Activator.CreateInstance(gNetServerType);

                    // And save the module link connection in our member variable.
                    gNetServerConnection = (ServiceHost)gNetServerType.GetProperty("ServiceHost").GetValue(m_gNetServer, null);
                }
                catch (Exception)
                {
                    // This is a normal situation when the server assembly is not loaded. Whithout the server assembly,
                    // the server can't provide its features and is simply not running.
                    gNetServerConnection = new ServiceHost();
                }
            }

            if (gNetServerConnection != null)
            {
                GlobalServiceHost.SetServiceHost(gNetServerConnection);
            }
        }

        private void InitializePrivilegesManager()
        {
            this.Privileges = new Lantedor.Platform.Workspace.Privileges.PrivilegesManager();
            this.Privileges.Initialize(this.Proxy);
        }

        /// <summary>
        /// Determines whether [is remote config].
        /// </summary>
        /// <returns>True if it's a remote config.</returns>
        private bool IsRemoteConfig()
        {
            bool remoteConfig = false;

            // Only Config applications can be remote. The configuration service takes priority
            // over the command-line flag, and the result defaults to false.
            if (ApplicationType == ApplicationType.Config)
            {
                var configService = Services?.Get<IConfigurationService>();
                if (configService != null)
                {
                    remoteConfig = configService.RemoteConfig;
                }
                else
                {
                    if ((PlatformApplication.Current as PlatformApplication)?.Parameters is DefaultCommandLineArguments arguments)
                    {
                        if (arguments.RemoteConfig.HasValue)
                        {
                            remoteConfig = arguments.RemoteConfig.Value;
                        }
                    }
                }
            }

            return remoteConfig;
        }

        /// <summary>
        /// Determines whether the logon endpoint is tunneled.
        /// </summary>
        /// <returns>True if the logon endpoint is tunneled.</returns>
        private bool LogonEndpointIsTunneled()
        {
            bool tunneledEndpoint = false;

            // Only Config applications read the tunneled flag from the command line. Every other
            // type reports false.
            if (ApplicationType == ApplicationType.Config)
            {
                if ((PlatformApplication.Current as PlatformApplication)?.Parameters is DefaultCommandLineArguments arguments)
                {
                    if (arguments.TunneledEndpoint.HasValue)
                    {
                        tunneledEndpoint = arguments.TunneledEndpoint.Value;
                    }
                }
            }

            return tunneledEndpoint;
        }

        /// <summary>
        /// Subscribes to proxy events.
        /// </summary>
        private void SubscribeProxy()
        {
            if (Proxy != null)
            {
                Proxy.BeforeLoggedOn += OnProxyBeforeLoggedOn;
                Proxy.LoggedOn += OnProxyLoggedOn;
                Proxy.LoggedOff += OnProxyLoggedOff;
            }
        }

        /// <summary>
        /// Unsubscribes from proxy events.
        /// </summary>
        private void UnsubscribeProxy()
        {
            if (Proxy != null)
            {
                Proxy.BeforeLoggedOn -= OnProxyBeforeLoggedOn;
                Proxy.LoggedOn -= OnProxyLoggedOn;
                Proxy.LoggedOff -= OnProxyLoggedOff;
            }
        }
        #endregion

        #region Helper Classes
        /// <summary>
        /// Monitors and forwards the status of the proxy.
        /// </summary>
        private sealed class ProxyConnectionStatusProvider : IProxyConnectionStatusProvider, IDisposable
        {
            public EventSourceInformation Source { get; set; }

            /// <summary>
            /// Occurs when communication with the server has failed.
            /// This normally occurs when we get logged off but a situation similar to a broken connection.
            /// </summary>
            public event EventHandler<ProxyStatusEventArgs> ProxyCommunicationFailed;

            /// <summary>
            /// Occurs when communication with the server has been recovered.
            /// </summary>
            public event EventHandler ProxyCommunicationRecovered;

            /// <summary>
            /// NOT SUPPORTED:
            /// Occurs when the workspace has just logged off the proxy following an explicit user action.
            /// </summary>
            event EventHandler<ProxyStatusEventArgs> IProxyConnectionStatusProvider.ProxyLoggedOff
            {
                // Subscribing to this event is accepted and silently ignored, so handlers are
                // never called.
                add { }
                remove { }
            }

            /// <summary>
            /// NOT SUPPORTED:
            /// Occurs when the workspace has just logged onto the proxy.
            /// </summary>
            event EventHandler<ProxyStatusEventArgs> IProxyConnectionStatusProvider.ProxyLoggedOn
            {
                // Subscribing to this event is accepted and silently ignored, so handlers are
                // never called.
                add { }
                remove { }
            }
            private bool m_crashOnLogoff;
            private IDatastoreProxy m_proxy;
            private EventSourceInformation m_observerInfo;

            /// <summary>
            /// Initializes a new instance of the <see cref="ProxyConnectionStatusProvider" /> class.
            /// </summary>
            /// <param name="proxy">The proxy.</param>
            public ProxyConnectionStatusProvider(IDatastoreProxy proxy)
            {
                m_proxy = proxy;
                if (m_proxy != null)
                {
                    m_proxy.LoggedOn += OnLoggedOn;
                    m_proxy.LoggedOff += OnLoggedOff;
                    m_proxy.LoggingOff += OnLoggingOff;

                    // Without a matching source type, m_observerInfo stays null and the failure
                    // event carries a null observer.
                    EventSourceType? observerType = HealthMonitoringContext.GetSource(proxy.ApplicationType);
                    if (observerType != null)
                    {
                        m_observerInfo = new EventSourceInformation(observerType.Value, Environment.MachineName, proxy.ApplicationGuid);
                    }
                }
            }

            /// <summary>
            /// Releases unmanaged and - optionally - managed resources.
            /// </summary>
            public void Dispose()
            {
                if (m_proxy != null)
                {
                    m_proxy.LoggedOn -= OnLoggedOn;
                    m_proxy.LoggedOff -= OnLoggedOff;
                    m_proxy.LoggingOff -= OnLoggingOff;
                    m_proxy = null;
                }
            }

            /// <summary>
            /// Handles the <see cref="IDatastoreProxy.LoggedOff" /> event.
            /// </summary>
            /// <param name="sender">The sender.</param>
            /// <param name="e">The <see cref="LoggedOffEventArgs" /> instance containing the event data.</param>
            private void OnLoggedOff(object sender, LoggedOffEventArgs e)
            {
                // Only a log-off that follows a logon, and has no LoggingOff before it, is
                // reported as a failure.
                if (m_crashOnLogoff)
                {
                    InvokeProxyCommunicationFailed();
                }
            }

            /// <summary>
            /// Handles the <see cref="IDatastoreProxy.LoggedOn" /> event.
            /// </summary>
            /// <param name="sender">The sender.</param>
            /// <param name="e">The <see cref="LoggedOnEventArgs" /> instance containing the event data.</param>
            private void OnLoggedOn(object sender, LoggedOnEventArgs e)
            {
                if (m_crashOnLogoff)
                {
                    InvokeProxyCommunicationRecovered();
                }

                // The first LoggedOn after construction arms the flag without reporting a
                // recovery. Each later LoggedOn while armed reports that communication has been
                // recovered.
                m_crashOnLogoff = true;
            }

            /// <summary>
            /// Handles the <see cref="IDatastoreProxy.LoggingOff" /> event.
            /// Occurs when an administrator explicitly tries to log-off a user.
            /// Occurs before the LoggedOff event.
            /// </summary>
            /// <param name="sender"> The object raising the event. </param>
            /// <param name="e"> The <see cref="LoggingOffEventArgs" /> instance containing the event data. </param>
            private void OnLoggingOff(object sender, LoggingOffEventArgs e)
            {
                // An explicit log-off clears the flag before LoggedOff is raised. An intended
                // disconnection is therefore not reported as a communication failure.
                m_crashOnLogoff = false;
            }

            /// <summary>
            /// A new watcher has been attached to the health monitoring interconnect
            /// </summary>
            public void ProviderConnected()
            {
            }

            /// <summary>
            /// A watcher has been lost on the health monitoring interconnect
            /// </summary>
            public void ProviderDisconnected()
            {
            }

            private void InvokeProxyCommunicationFailed()
            {
                var handler = ProxyCommunicationFailed;
                // After Dispose clears m_proxy, no failure is raised, even if handlers are still
                // attached.
                if (m_proxy != null && handler != null)
                {
                    handler(this,
                        new ProxyStatusEventArgs(m_proxy.ApplicationType, m_proxy.ApplicationGuid, Environment.MachineName,
                            m_observerInfo));
                }
            }

            private void InvokeProxyCommunicationRecovered()
            {
                var handler = ProxyCommunicationRecovered;
                handler?.Invoke(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
