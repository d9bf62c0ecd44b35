using System;
using System.Windows;
using Lantedor.Sentinel.DSProxy;
using Lantedor.Synergis.Common;
using Lantedor.Synergis.Common.Enumerations;
using Lantedor.Synergis.Windows.Data.Application;

namespace Lantedor.Platform.Workspace.App
{
    /// <summary>
    /// The client workspace.
    /// </summary>
    public sealed class ClientWorkspace : Workspace
    {
        public override ApplicationType ApplicationType => ApplicationType.Client;
    }

    /// <summary>
    /// The monitor of the main window.
    /// </summary>
    public sealed class ClientMonitor : Monitors.MonitorBase
    {
    }

    public static class Program
    {
        /// <summary>
        /// Starts the workspace on the in-memory directory, logged on as its administrator, in the
        /// main window. Closing the window logs off; the workspace is disposed at exit.
        /// </summary>
        [STAThread]
        public static int Main()
        {
            var application = new PlatformApplication();
            var mainWindow = new Window { Title = "Workspace" };
            application.MainWindow = mainWindow;

            using (var workspace = new ClientWorkspace())
            {
                workspace.Initialize();

                var monitor = new ClientMonitor { Window = mainWindow };
                workspace.AddMonitor(monitor);
                workspace.ActiveMonitor = monitor;

                var directory = (DatastoreProxy)workspace.Proxy;
                directory.Entities.Add(new BOUser(Guids.Administrator, "Administrator"));
                directory.LogOn(Guids.Administrator);

                return application.Run(mainWindow);
            }
        }
    }
}
