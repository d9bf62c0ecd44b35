using System.Linq;
using Lantedor.Epsilon.Common.Interfaces.Commands;
using Lantedor.Epsilon.Common.Interfaces.Workspace;
using Lantedor.Synergis.Common.Enumerations;
using Lantedor.Synergis.Common.Interfaces.DatastoreProxy.Entities;

namespace Lantedor.Platform.Workspace.Command
{
    /// <summary>
    /// Tells where commands go: this workstation, or the monitor last chosen with SelectTile.
    /// </summary>
    public class CommandManagerContext : ICommandManagerContext
    {
        #region Private Members

        private readonly IWorkspace m_workspace;

        private int m_monitor;

        #endregion

        #region Constructors

        /// <summary>
        /// Starts local, so commands run on this workstation.
        /// </summary>
        public CommandManagerContext(IWorkspace workspace)
        {
            m_workspace = workspace;
            IsLocal = true;
        }

        #endregion

        #region Public Properties

        public bool IsLocal { get; set; }

        /// <summary>
        /// Gets or sets the number of the monitor commands go to: the directory's logical id of a
        /// monitor entity. A monitor that is not one of this workspace's own makes the context
        /// remote; one of its own makes it local.
        /// </summary>
        public int Monitor
        {
            get { return m_monitor; }
            set
            {
                m_monitor = value;
                IsLocal = IsOwnMonitor(value);
            }
        }

        public int ScratchPad { get; set; }

        public int Tile { get; set; }

        public int Entity { get; set; }

        public EntityType EntityType { get; set; }

        #endregion

        #region Public Interface

        /// <summary>
        /// Brings the context back to the workspace's active monitor, local.
        /// </summary>
        public void UpdateContext()
        {
            var monitor = m_workspace.ActiveMonitor as Monitors.MonitorBase;
            var entity = monitor == null ? null : m_workspace.Proxy?.EntityManager.GetEntity<IBOMonitor>(monitor.EntityGuid);

            m_monitor = entity?.LogicalID ?? 0;
            IsLocal = true;
        }

        #endregion

        #region Private Implementation

        private bool IsOwnMonitor(int logicalId)
        {
            var entity = m_workspace.Proxy?.EntityManager.GetEntity<IBOMonitor>(logicalId, EntityType.Monitor, true);

            return entity != null && m_workspace.Monitors.OfType<Monitors.MonitorBase>().Any(x => x.EntityGuid == entity.EntityGuid);
        }

        #endregion
    }
}
