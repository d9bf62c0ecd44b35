// Stand-in for the maker's Synergis libraries (service and tile interfaces, routable actions,
// application configuration, the WPF application and its command line, and feature licensing).
// It is not the real library: it holds only what the workspace calls. The licence stays in force:
// FeatureAvailabilityManager refuses every feature.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Lantedor.Synergis.Common.Config;
using Lantedor.Synergis.Common.Enumerations;
using Lantedor.Synergis.Configuration.Sections;
using Lantedor.Workspace;
using Lantedor.Workspace.Commands;

namespace Lantedor.Synergis.Common.Interfaces
{
    public interface IApplicationAware
    {
    }
}

namespace Lantedor.Synergis.Common.Interfaces.Services
{
    public interface IDiagnosticService
    {
        void Trace(string message);

        void TraceFormat(string format, params object[] args);

        void EnterTraceScope(string name);

        void ExitTraceScope();
    }

    /// <summary>
    /// Input from CCTV keyboards and joysticks.
    /// </summary>
    public interface IKeyboardInputManagerService
    {
        event EventHandler<InputEventArgs> InputReceived;

        void Initialize(IWorkspace workspace);
    }

    public interface IDirectoryService
    {
    }

    public interface IShellService
    {
        void RestartApplication();
    }

    public interface IConfigurationService
    {
        bool RemoteConfig { get; }
    }
}

namespace Lantedor.Synergis.Common.Interfaces.Tiles
{
    public interface ITileContent : ICommandThunk
    {
    }

    public interface ITilePluginContent : ITileContent
    {
        bool OverrideCommands { get; }
    }

    public interface ITileContentGroup : ICommandThunk
    {
        ITileContent Current { get; }

        ITileContent CurrentOverride { get; }
    }

    public interface ITileState
    {
        ITileContentGroup Content { get; }

        bool IsSelected { get; set; }
    }

    public interface ITileLayout : Lantedor.Workspace.Pages.IPage
    {
        ITileLayout UnpackedLayout { get; }

        ITileState SelectedState { get; }

        ITileContentGroup RetrieveActiveContent();
    }

    public interface ITileLayoutHost
    {
        ITileLayout DisplayedLayout { get; }
    }
}

namespace Lantedor.Synergis.Routables
{
    /// <summary>
    /// Something sent through the directory to a recipient.
    /// </summary>
    public abstract class Routable
    {
        public Guid Recipient { get; set; }
    }
}

namespace Lantedor.Synergis.Routables.Actions
{
    public class ExecuteWorkspaceCommandAction : Routable
    {
        public Guid WorkspaceCommandId { get; set; }

        public object Parameter { get; set; }

        public bool IsTransitionDown { get; set; }
    }
}

namespace Lantedor.Synergis.Configuration.ApplicationSettings
{
    /// <summary>
    /// The application's configuration, read from its configuration file's appSettings.
    /// </summary>
    public class ApplicationConfigurationBase
    {
        private static readonly Lazy<ApplicationConfigurationBase> s_current =
            new Lazy<ApplicationConfigurationBase>(() => new UiApplicationConfigurationBase());

        public static ApplicationConfigurationBase GetCurrentConfiguration()
        {
            return s_current.Value;
        }

        internal static T Read<T>(string key, T defaultValue)
        {
            string value = ConfigurationManager.AppSettings[key];
            if (string.IsNullOrEmpty(value))
                return defaultValue;

            return typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), value, true) : (T)Convert.ChangeType(value, typeof(T));
        }
    }

    public class UiApplicationConfigurationBase : ApplicationConfigurationBase
    {
        public SecuritySection Security { get; } = new SecuritySection
        {
            TilePluginsSecurity = Read("TilePluginsSecurity", SecurityAction.Ask)
        };

        public WorkspaceSection Workspace { get; } = new WorkspaceSection
        {
            ApplicationId = Read<string>("ApplicationId", null),
            SupportsMultipleScreen = Read("SupportsMultipleScreen", true),
            ShutdownTimeout = Read("ShutdownTimeout", 5000),
            MaxTaskCount = Read("MaxTaskCount", 50)
        };
    }

    public class SecuritySection
    {
        public SecurityAction TilePluginsSecurity { get; set; }
    }
}

namespace Lantedor.Synergis.Configuration.Sections
{
    public class WorkspaceSection
    {
        public string ApplicationId { get; set; }

        public bool SupportsMultipleScreen { get; set; }

        public int ShutdownTimeout { get; set; }

        public int MaxTaskCount { get; set; }
    }
}

namespace Lantedor.Synergis.Configuration.Settings.Sections
{
    public class OptionsPermissionsSection
    {
        public static OptionsPermissionsSection Current { get; } = new OptionsPermissionsSection
        {
            AlwaysAllowPeripheralConfiguration = bool.TryParse(ConfigurationManager.AppSettings["AlwaysAllowPeripheralConfiguration"], out bool allow) && allow
        };

        public bool AlwaysAllowPeripheralConfiguration { get; set; }
    }
}

namespace Lantedor.Synergis.Windows.Data.CommandLine
{
    /// <summary>
    /// Reads "/Name:value" arguments; a flag alone is true.
    /// </summary>
    public class DefaultCommandLineArguments : CommandLineArguments
    {
        public DefaultCommandLineArguments(IEnumerable<string> args)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in args.Where(x => x.StartsWith("/")).Select(x => x.Substring(1).Split(new[] { ':' }, 2)))
            {
                values[pair[0]] = pair.Length > 1 ? pair[1] : bool.TrueString;
            }

            bool? Flag(string name) => values.TryGetValue(name, out string value) ? bool.Parse(value) : (bool?)null;

            values.TryGetValue(nameof(ApplicationGuid), out string applicationGuid);
            values.TryGetValue(nameof(ImportOptions), out string importOptions);
            ApplicationGuid = applicationGuid;
            ImportOptions = importOptions;
            ForceFullscreen = Flag(nameof(ForceFullscreen));
            TestMode = Flag(nameof(TestMode));
            RemoteConfig = Flag(nameof(RemoteConfig));
            TunneledEndpoint = Flag(nameof(TunneledEndpoint));
        }

        public string ImportOptions { get; private set; }

        public bool? RemoteConfig { get; private set; }

        public bool? TunneledEndpoint { get; private set; }
    }
}

namespace Lantedor.Synergis.Windows.Data.Application
{
    /// <summary>
    /// The WPF application of a platform program, with its command line.
    /// </summary>
    public class PlatformApplication : WorkspaceApplication
    {
        public PlatformApplication()
        {
            Parameters = new CommandLine.DefaultCommandLineArguments(Environment.GetCommandLineArgs().Skip(1));
        }
    }

    public static class WpfApplication
    {
        public static string ExecutablePath => (Assembly.GetEntryAssembly() ?? typeof(WpfApplication).Assembly).Location;
    }
}

namespace Lantedor.Synergis.Windows.Data.Fields
{
    public static class FieldResourcesProvider
    {
        /// <summary>
        /// The modules here bring no field resources: there is nothing to load.
        /// </summary>
        public static void LoadResources()
        {
        }
    }
}

namespace Lantedor.Synergis.Windows.Data.Interfaces
{
    public interface IWorkspaceSdkSupport
    {
    }
}

namespace Lantedor.Synergis.Windows.Data.Entity
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class EntityTypeAvailabilityAttribute : Attribute
    {
        public EntityTypeAvailabilityAttribute(EntityType entityType)
        {
            EntityType = entityType;
        }

        public EntityType EntityType { get; private set; }
    }
}

namespace Lantedor.Synergis.Windows.Data.FeatureManager
{
    /// <summary>
    /// The licensed features (Guid strings) a class needs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class FeatureAvailabilityAttribute : Attribute
    {
        public FeatureAvailabilityAttribute(params string[] features)
        {
            Features = features;
        }

        public string[] Features { get; private set; }
    }

    /// <summary>
    /// Answers whether licensed features are available. No licence can be had here: it refuses
    /// every feature.
    /// </summary>
    public class FeatureAvailabilityManager
    {
        public static FeatureAvailabilityManager Instance { get; } = new FeatureAvailabilityManager();

        public static bool IsSecurityCenterCompact => false;

        public void Initialize(IWorkspace workspace)
        {
        }

        public bool IsAvailable(string[] features)
        {
            return false;
        }

        public bool IsAvailable(Guid[] features)
        {
            return false;
        }
    }
}
