/*
 * Supplies the workspace, monitor, page, command and module types the other tests build on. The
 * workspace constructor creates an in-memory directory for a new application guid, adds an
 * operator and the administrator, then initializes the privileges manager on it. The manager is
 * therefore ready before any test logs on. Parallel runs are turned off assembly-wide because
 * tests share static state: the module configuration file, the Define.Product folders, custom
 * privilege definitions and TestModule's counter.
 */
using System;
using System.Collections.Generic;
using Lantedor.Epsilon.Common.Interfaces.Privileges;
using Lantedor.Platform.Workspace.Privileges;
using Lantedor.Sentinel.DSProxy;
using Lantedor.Synergis.Common;
using Lantedor.Synergis.Common.Enumerations;
using Lantedor.Synergis.Common.Interfaces.DatastoreProxy;
using Lantedor.Workspace;
using Lantedor.Workspace.Commands;
using Lantedor.Workspace.Modules;
using Lantedor.Workspace.Monitors;
using Lantedor.Workspace.Pages;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lantedor.Platform.Workspace.Tests
{
    /// <summary>
    /// Stands for the platform workspace, which needs WPF and cannot load under Mono: it joins the
    /// proxy of an in-memory directory and a privileges manager as the workspace does.
    /// </summary>
    public sealed class TestWorkspace : Epsilon.Common.Interfaces.Workspace.IWorkspace
    {
        public TestWorkspace(ApplicationType applicationType = ApplicationType.Client)
        {
            // Each workspace gets its own application guid; monitor entities created with
            // Proxy.ApplicationGuid are the ones a command context treats as local.
            Directory = new DatastoreProxy(Guid.NewGuid(), applicationType);
            Directory.Entities.Add(new BOUser(User, "operator"));
            Directory.Entities.Add(new BOUser(Guids.Administrator, "admin"));
            Privileges.Initialize(Directory);
        }

        public event EventHandler<InitializedEventArgs> Initialized;

        /// <summary>
        /// Static, so every workspace and test logs on with the same operator guid.
        /// </summary>
        public static Guid User { get; } = Guid.NewGuid();

        public DatastoreProxy Directory { get; }

        public IDatastoreProxy Proxy => Directory;

        public PrivilegesManager Privileges { get; } = new PrivilegesManager();

        IPrivilegesManager Epsilon.Common.Interfaces.Workspace.IWorkspace.Privileges => Privileges;

        /// <summary>
        /// No command manager is provided; callers reading it get null.
        /// </summary>
        public ICommandManager CommandManager => null;

        public IWorkspaceServices Services { get; } = new WorkspaceServices();

        public MonitorBase ActiveMonitor { get; set; }

        public List<MonitorBase> Monitors { get; } = new List<MonitorBase>();

        IEnumerable<MonitorBase> IWorkspace.Monitors => Monitors;

        public ModuleCollection Modules { get; } = new ModuleCollection();

        public void RaiseInitialized() => Initialized?.Invoke(this, new InitializedEventArgs());

        public void EvaluateCommand(IWorkspaceCommand command, EvaluateCommandEventArgs args)
        {
        }

        public void ExecuteCommand(IWorkspaceCommand command, ExecuteCommandEventArgs args)
        {
        }
    }

    /// <summary>
    /// A monitor as the program derives it. Its active page change is not run: the platform
    /// monitor's handler reads the WPF window, which Mono cannot load.
    /// </summary>
    internal sealed class TestMonitor : Monitors.MonitorBase
    {
        /// <summary>
        /// SubscribeProxy increments it and UnsubscribeProxy decrements it, so it reads 1 after
        /// Initialize and 0 after Dispose.
        /// </summary>
        public int Subscriptions { get; private set; }

        public List<IPage> ActivePageChanges { get; } = new List<IPage>();

        protected override void SubscribeProxy() => Subscriptions++;

        protected override void UnsubscribeProxy() => Subscriptions--;

        protected override void OnActivePageChanged(IPage oldPage, IPage newPage) => ActivePageChanges.Add(newPage);
    }

    public class TestPage : IPage
    {
        public TestPage(string title)
        {
            Title = title;
        }

        public string Title { get; }

        /// <summary>
        /// Ordinal compare of titles that casts the other page, so comparing with a page that is
        /// not a TestPage throws InvalidCastException.
        /// </summary>
        public int CompareTo(IPage other) => string.CompareOrdinal(Title, ((TestPage)other).Title);

        public void EvaluateCommand(IWorkspaceCommand command, EvaluateCommandEventArgs args)
        {
        }

        public void ExecuteCommand(IWorkspaceCommand command, ExecuteCommandEventArgs args)
        {
        }
    }

    /// <summary>
    /// A page that closes itself from its monitor.
    /// </summary>
    public sealed class EpsilonPage : TestPage, Epsilon.Common.Interfaces.Pages.IPage
    {
        private readonly MonitorBase m_monitor;

        public EpsilonPage(string title, MonitorBase monitor)
            : base(title)
        {
            m_monitor = monitor;
        }

        public bool IsConnected => true;

        public bool Closed { get; private set; }

        /// <summary>
        /// Force is ignored. The page marks itself closed and removes itself from its monitor,
        /// changing the page list the monitor may be walking during cleanup or disposal.
        /// </summary>
        public void Close(bool force)
        {
            Closed = true;
            m_monitor.RemovePage(this);
        }
    }

    public sealed class TestCommand : IWorkspaceCommand
    {
        public TestCommand(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }

        public string Name => Id.ToString();

        public bool IsLocalOnly => false;

        public int Priority => 0;

        public CommandScope Scope => CommandScope.Monitor;
    }

    /// <summary>
    /// A module of this assembly, counted as it is created and initialized.
    /// </summary>
    public sealed class TestModule : IModule
    {
        public TestModule()
        {
            Created++;
        }

        /// <summary>
        /// Static, so instances the loader builds by reflection can be counted; tests reset it
        /// before counting.
        /// </summary>
        public static int Created { get; set; }

        public int Initializations { get; private set; }

        public string Name => nameof(TestModule);

        public ModuleInformation Information => null;

        /// <summary>
        /// Counts Initialize calls, letting tests confirm that the loader initializes a module only
        /// once.
        /// </summary>
        public void Initialize(IWorkspace workspace) => Initializations++;
    }
}
