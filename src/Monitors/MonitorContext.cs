using Lantedor.Workspace;

namespace Lantedor.Platform.Workspace.Monitors
{
    /// <summary>
    /// The context of a monitor: its workspace and itself.
    /// </summary>
    public class MonitorContext : Epsilon.Common.Interfaces.Monitors.IMonitorContext
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MonitorContext" /> class.
        /// </summary>
        /// <param name="workspace">The workspace.</param>
        /// <param name="monitor">The monitor.</param>
        public MonitorContext(IWorkspace workspace, MonitorBase monitor)
        {
            Workspace = workspace;
            Monitor = monitor;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the workspace.
        /// </summary>
        public IWorkspace Workspace { get; private set; }

        /// <summary>
        /// Gets the monitor.
        /// </summary>
        public MonitorBase Monitor { get; private set; }

        #endregion
    }
}
