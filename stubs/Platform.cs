// Stand-in for the maker's platform libraries (contextual actions, workspace adapter, actions,
// entity debugging, plugin installer, privilege definitions, branding and the workspace's message
// box). It is not the real library: it holds only what the workspace calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Lantedor.Platform.Interfaces.ContextualActions;
using Lantedor.Synergis.Common.Enumerations;
using Lantedor.Synergis.Common.Interfaces.DatastoreProxy;
using Lantedor.Windows.Controls;

namespace Lantedor.Platform.Interfaces.Commands
{
    /// <summary>
    /// Offers a command as a contextual action in the given contexts.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class WorkspaceCommandContextualActionAttribute : Attribute
    {
        public WorkspaceCommandContextualActionAttribute(string supportedContexts, string group)
        {
            SupportedContexts = supportedContexts;
            Group = group;
        }

        public string SupportedContexts { get; private set; }

        public string Group { get; private set; }
    }
}

namespace Lantedor.Platform.Interfaces.ContextualActions
{
    public interface IContextualAction
    {
        Guid Id { get; }
    }

}

namespace Lantedor.Platform.Interfaces.Services
{
    public interface IContextualActionsService
    {
        void Register(IContextualAction action);

        void Unregister(IContextualAction action);
    }
}

namespace Lantedor.Platform.Windows.Data.ContextualActions
{
    /// <summary>
    /// A contextual action that runs a workspace command.
    /// </summary>
    /// <remarks>No contextual action menu is drawn here: the contexts, priority and group are not kept.</remarks>
    public class WorkspaceCommandContextualAction : IContextualAction
    {
        public WorkspaceCommandContextualAction(Guid commandId, string supportedContexts, int priority, string group)
        {
            Id = commandId;
        }

        public Guid Id { get; private set; }

        public void Initialize(Epsilon.Common.Interfaces.Workspace.IWorkspace workspace)
        {
        }
    }
}

namespace Lantedor.Platform.Interfaces.Workspace
{
    public interface IWorkspaceAdapter
    {
        IList<Lantedor.Workspace.Modules.IModule> LoadCustomModules();

        void UnloadCustomModules();
    }

    public interface IWorkspaceAuditFormatter
    {
        object Workspace { set; }
    }
}

namespace Lantedor.Platform.Common.Core.Actions
{
    public static class ActionsHelper
    {
        /// <summary>
        /// Remote access to an application is the remote task privilege.
        /// </summary>
        public static bool HasRemoteAccess(IDatastoreProxy proxy, Guid userGuid, Guid applicationGuid)
        {
            return proxy.SecurityManager.IsPrivilegeGranted(Privilege.RemoteSecurityDeskTask, userGuid, applicationGuid);
        }
    }
}

namespace Lantedor.Platform.Common.Core.Diagnostics
{
    public static class EntityDebuggingUtils
    {
        /// <summary>
        /// No entity debugger runs here: nothing asks for the display.
        /// </summary>
        public static void SetDebugProxy(object proxy, Func<object, Guid, bool, string> debugDisplay, bool detailed)
        {
        }
    }
}

namespace Lantedor.Platform.Common.Core.PluginInstaller
{
    public class PluginInstallationEntry
    {
        public bool Enabled { get; set; }

        public string ClientModule { get; set; }
    }

    public static class PluginInstaller
    {
        /// <summary>
        /// No plugin is installed on this machine.
        /// </summary>
        public static IEnumerable<PluginInstallationEntry> GetAllPluginInstallationEntries()
        {
            return Enumerable.Empty<PluginInstallationEntry>();
        }
    }
}

namespace Lantedor.Platform.Security.Privileges
{
    public enum PrivilegeType
    {
        Global,
        AnyPartition
    }

    public class PrivilegeDefinition
    {
        public PrivilegeType Type { get; set; }

        public Guid[] Features { get; set; } = new Guid[0];
    }

    /// <summary>
    /// Reads privilege definitions: &lt;Privileges&gt;&lt;Privilege Id="…" Type="AnyPartition" Features="guid;guid"/&gt;.
    /// </summary>
    public static class PrivilegeParser
    {
        public static IDictionary<Privilege, PrivilegeDefinition> AllPrivilegeDefinitions { get; } = new Dictionary<Privilege, PrivilegeDefinition>();

        public static void AppendCustomPrivileges(string fileName)
        {
            if (!File.Exists(fileName))
                return;

            foreach (var element in XDocument.Load(fileName).Root.Elements("Privilege"))
            {
                var features = ((string)element.Attribute("Features") ?? string.Empty)
                    .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                AllPrivilegeDefinitions[(Privilege)Guid.Parse((string)element.Attribute("Id"))] = new PrivilegeDefinition
                {
                    Type = (PrivilegeType)Enum.Parse(typeof(PrivilegeType), (string)element.Attribute("Type") ?? nameof(PrivilegeType.Global)),
                    Features = Array.ConvertAll(features, Guid.Parse)
                };
            }
        }
    }
}

namespace Lantedor.Platform.Windows.Controls
{
    public static class WorkspaceMessageBox
    {
        public static void Show(string message, string details, string title, EmoMessageBoxImage image)
        {
            EmoMessageBox.Show(message, details, title, image);
        }

        /// <summary>
        /// A WPF message box does not close by itself: the timeout is not kept.
        /// </summary>
        public static void Show(string message, string details, string title, EmoMessageBoxImage image, TimeSpan timeout)
        {
            Show(message, details, title, image);
        }
    }

    public static class WorkspaceOptimizer
    {
        /// <summary>
        /// Starts pre-loading of task page content; this project has no task page content to pre-load.
        /// </summary>
        public static void Start()
        {
        }
    }
}

namespace Lantedor.Platform.Windows.Data
{
    public static class Branding
    {
        /// <summary>
        /// No custom branding is drawn here, whatever the flag.
        /// </summary>
        public static void SetIgnoreFlag(bool ignore)
        {
        }
    }
}
