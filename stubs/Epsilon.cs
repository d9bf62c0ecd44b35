// Stand-in for the maker's Epsilon interfaces (workspace, privileges, commands, monitors and pages).
// It is not the real library: it declares only what the workspace calls.
using System;
using Lantedor.Epsilon.Common.Interfaces.Privileges;
using Lantedor.Synergis.Common.Enumerations;
using Lantedor.Synergis.Common.Interfaces.DatastoreProxy;
using Lantedor.Synergis.Common.Interfaces.Services;
using Lantedor.Synergis.Common.Interfaces.Tiles;
using Lantedor.Workspace.Commands;

namespace Lantedor.Epsilon.Common.Interfaces.Workspace
{
    public interface IWorkspace : Lantedor.Workspace.IWorkspace
    {
        IDatastoreProxy Proxy { get; }

        IPrivilegesManager Privileges { get; }
    }
}

namespace Lantedor.Epsilon.Common.Interfaces.Privileges
{
    public interface IPrivilegesManager
    {
        bool HasPrivilege(Privilege privilege);
    }
}

namespace Lantedor.Epsilon.Common.Interfaces.Commands
{
    /// <summary>
    /// The ids of the workspace's well-known commands.
    /// </summary>
    public static class WorkspaceCommands
    {
        public static readonly Guid SortPages = new Guid("6f1c1a52-0b7e-4c55-9a3e-000000000001");
        public static readonly Guid SelectTile = new Guid("6f1c1a52-0b7e-4c55-9a3e-000000000002");
        public static readonly Guid DisplayEntity = new Guid("6f1c1a52-0b7e-4c55-9a3e-000000000003");
        public static readonly Guid DisplaySequence = new Guid("6f1c1a52-0b7e-4c55-9a3e-000000000004");
        public static readonly Guid DisplayOptions = new Guid("6f1c1a52-0b7e-4c55-9a3e-000000000005");
    }

    public interface ICommandManager
    {
        ICommandManagerContext Context { get; }

        void RegisterInputManager(IKeyboardInputManagerService inputManager);

        void UnregisterInputManager(IKeyboardInputManagerService inputManager);

        void RegisterHandler(string text, Action handler);
    }

    /// <summary>
    /// Where commands go: this workstation, or another monitor, with the tile and entity chosen.
    /// </summary>
    public interface ICommandManagerContext
    {
        bool IsLocal { get; set; }

        int Monitor { get; set; }

        int ScratchPad { get; set; }

        int Tile { get; set; }

        int Entity { get; set; }

        EntityType EntityType { get; set; }

        void UpdateContext();
    }

    public interface ICommandManagerHandler
    {
        bool CanExecuteRemoteCommand(int monitor);

        void ExecuteRemoteCommand(int monitor, IWorkspaceCommand command, ExecuteCommandEventArgs args, out string processedMessage);

        void UpdateCommandContext(ICommandManagerContext context);
    }

    public interface IScratchPadCommand : IWorkspaceCommand
    {
        bool IsInputSupported(System.Windows.Input.KeyEventArgs args);
    }
}

namespace Lantedor.Epsilon.Common.Interfaces.Monitors
{
    public interface IMonitor : ICommandThunk
    {
        ITileContent CurrentPopupContent { get; }

        Lantedor.Workspace.Pages.IPage ActivePage { get; }
    }

    public interface IMonitorContext
    {
    }

    public interface IMonitorWindow
    {
        void HideHomePage();
    }
}

namespace Lantedor.Epsilon.Common.Interfaces.Pages
{
    public interface IPage
    {
        bool IsConnected { get; }

        void Close(bool force);
    }
}
