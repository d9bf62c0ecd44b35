using System;
using System.Collections.Generic;
using System.Linq;
using Lantedor.Synergis.Common.Interfaces.DatastoreProxy;
using Lantedor.Synergis.Common.Interfaces.Services;
using Lantedor.Synergis.Common.Interfaces.Tiles;
using Lantedor.Workspace;
using Lantedor.Workspace.Commands;
using Lantedor.Workspace.Monitors;
using Lantedor.Workspace.Pages;

namespace Lantedor.Platform.Workspace.Monitors
{
    /// <summary>
    /// The Monitor base class.
    /// </summary>
    public abstract class MonitorBase : global::Lantedor.Workspace.Monitors.MonitorBase, Epsilon.Common.Interfaces.Monitors.IMonitor
    {
        #region Properties

        /// <summary>
        /// Gets the monitor context.
        /// </summary>
        public Epsilon.Common.Interfaces.Monitors.IMonitorContext Context { get; private set; }

        /// <summary>
        /// Gets or sets the current popup content.
        /// </summary>
        public ITileContent CurrentPopupContent { get; set; }

        /// <summary>
        /// Gets or sets the entity GUID.
        /// </summary>
        /// <value>The entity GUID.</value>
        public virtual Guid EntityGuid { get; set; }

        /// <summary>
        /// Gets the monitor ID.
        /// </summary>
        public Guid Id { get; protected set; }

        /// <summary>
        /// Gets the proxy.
        /// </summary>
        /// <value>The proxy.</value>
        public IDatastoreProxy Proxy { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MonitorBase" /> class.
        /// </summary>
        protected MonitorBase()
        {
            // Each monitor instance gets a new random ID.
            Id = Guid.NewGuid();
        }

        #endregion

        #region Public Methods

        #region IMonitor Members

        /// <summary>
        /// Initialize the monitor.
        /// </summary>
        /// <param name="workspace">The workspace.</param>
        public override void Initialize(IWorkspace workspace)
        {
            base.Initialize(workspace);

            Proxy = ((Epsilon.Common.Interfaces.Workspace.IWorkspace)workspace).Proxy;
            SubscribeProxy();
            Context = new MonitorContext(workspace, this);
        }

        /// <summary>
        /// Closes the pages.
        /// </summary>
        public override void CleanupPages()
        {
            try
            {
                // These flags mark the bulk close so the base class can react differently while
                // pages are being removed.
                m_cleaningPages = true;
                IsLoadingPages = true;
                // Iterates over a copy because closing a page removes it from Pages.
                var pages = new List<IPage>(Pages);

                foreach (var page in pages)
                {
                    // Pages that do not implement the Epsilon page interface are skipped.
                    var epsilonPage = page as Epsilon.Common.Interfaces.Pages.IPage;
                    if (epsilonPage != null && epsilonPage.IsConnected)
                    {
                        epsilonPage.Close(true);
                    }
                }
            }
            finally
            {

                m_cleaningPages = false;
                IsLoadingPages = false;
                // Always reselects the first remaining page, or null when none are left, even if
                // closing failed partway.
                ActivePage = Pages.FirstOrDefault();
            }
        }

        /// <summary>
        /// Evaluates the specified command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="args">The <see cref="EvaluateCommandEventArgs" /> instance containing the event data.</param>
        public override void EvaluateCommand(IWorkspaceCommand command, EvaluateCommandEventArgs args)
        {
            if (((ICommandInfo)command).Id == Epsilon.Common.Interfaces.Commands.WorkspaceCommands.SortPages)
            {
                // Sorting is offered only when there are at least two pages.
                args.CanExecute = Pages.Count > 1;
                args.Handled = true;
            }

            if (!args.Handled)
            {
                base.EvaluateCommand(command, args);
            }
        }

        /// <summary>
        /// Executes the specified command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="args">The <see cref="ExecuteCommandEventArgs" /> instance containing the event data.</param>
        public override void ExecuteCommand(IWorkspaceCommand command, ExecuteCommandEventArgs args)
        {
            if (((ICommandInfo)command).Id == Epsilon.Common.Interfaces.Commands.WorkspaceCommands.SortPages)
            {
                Pages.Sort();
                args.Handled = true;
            }

            if (!args.Handled)
            {
                base.ExecuteCommand(command, args);
            }
        }

        #endregion

        #endregion

        #region Protected Methods

        /// <summary>
        /// Called when the proxy is subscribed.
        /// </summary>
        protected virtual void SubscribeProxy() { }

        /// <summary>
        /// Called when the proxy is unsubscribed.
        /// </summary>
        protected virtual void UnsubscribeProxy() { }

        protected override void OnActivePageChanged(IPage oldPage, IPage newPage)
        {
            base.OnActivePageChanged(oldPage, newPage);

            Epsilon.Common.Interfaces.Monitors.IMonitorWindow monitorWindow = Window as Epsilon.Common.Interfaces.Monitors.IMonitorWindow;
            if (newPage != null && monitorWindow != null) {
                monitorWindow.HideHomePage();
            }

            if (newPage != null) {
                // Keep track of the last selected page for diagnostics
                var weakPage = new WeakReference(newPage);
                Lantedor.IO.GlogFile.AddExtraInformation(@"WorkspaceMonitor_LatestPage", @"Last selected page",
                    () => (weakPage.Target as IPage)?.GetDebugSummary() ?? string.Empty, @"UI");
            }

            ((Epsilon.Common.Interfaces.Commands.ICommandManager)Workspace.CommandManager).Context.UpdateContext();
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Unsubscribing happens whenever a proxy is set, whether or not disposing is true.
            if (Proxy != null)
            {
                UnsubscribeProxy();
                Proxy = null;
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
