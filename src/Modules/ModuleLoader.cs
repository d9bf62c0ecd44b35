using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Lantedor.Synergis.Windows.Data.FeatureManager;
using Lantedor.Workspace;
using Lantedor.Workspace.Modules;

namespace Lantedor.Platform.Workspace.Modules
{
    /// <summary>
    /// Finds the workspace's modules in the module settings file, creates them and loads them into
    /// the workspace's Modules.
    /// </summary>
    public class ModuleLoader
    {
        #region Fields

        /// <summary>
        /// Module settings file, read from the application's base folder.
        /// </summary>
        private const string ModuleConfigurationFileName = @"ModuleConfiguration.xml";

        private readonly List<ModuleAssemblyDefinition> m_definitions = new List<ModuleAssemblyDefinition>();

        private IWorkspace m_workspace;

        #endregion

        #region Public Methods

        /// <summary>
        /// Reads the module settings. Each enabled module gets its file: the assembly's full path
        /// and the features its module class declares, which decide whether it needs a licence.
        /// </summary>
        /// <param name="workspace">The workspace the modules are loaded into.</param>
        public void Initialize(IWorkspace workspace)
        {
            m_workspace = workspace;
            m_definitions.Clear();

            var fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ModuleConfigurationFileName);
            if (!File.Exists(fileName))
            {
                return;
            }

            ModuleConfiguration configuration;
            using (var reader = new StreamReader(fileName))
            {
                configuration = (ModuleConfiguration)new XmlSerializer(typeof(ModuleConfiguration)).Deserialize(reader);
            }

            foreach (var definition in configuration.ModuleAssemblies.Where(x => x.IsEnabled))
            {
                var fullName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, definition.AssemblyName);
                var features = FindModuleType(fullName)
                    .GetCustomAttributes<FeatureAvailabilityAttribute>(true)
                    .SelectMany(x => x.Features)
                    .ToList();

                definition.Module = new ModuleFile(fullName, features);
                m_definitions.Add(definition);
            }
        }

        /// <summary>
        /// Gets the modules whose file needs no licence.
        /// </summary>
        public List<ModuleAssemblyDefinition> GetUnlicensedModules()
        {
            return m_definitions.Where(x => !x.Module.NeedLicense).ToList();
        }

        /// <summary>
        /// Gets the modules whose file needs a licence.
        /// </summary>
        public List<ModuleAssemblyDefinition> GetLicensedModules()
        {
            return m_definitions.Where(x => x.Module.NeedLicense).ToList();
        }

        /// <summary>
        /// Creates the module and initializes it with the workspace, once.
        /// </summary>
        public void InitializeModule(ModuleAssemblyDefinition definition)
        {
            var file = definition.Module;
            if (file.Instance == null)
            {
                file.Instance = CreateModule(file.FullName);
                file.AssemblyLoaded = true;
                file.Instance.Initialize(m_workspace);
            }
        }

        /// <summary>
        /// Puts the initialized module into the workspace's Modules, once.
        /// </summary>
        public void LoadModule(ModuleAssemblyDefinition definition)
        {
            var module = definition.Module.Instance;
            if (module != null && !m_workspace.Modules.Contains(module))
            {
                m_workspace.Modules.Add(module);
            }
        }

        /// <summary>
        /// Loads the assembly at the path and creates its module.
        /// </summary>
        public IModule LoadModule(string filePath)
        {
            return CreateModule(Path.GetFullPath(filePath));
        }

        /// <summary>
        /// Initializes the module with the workspace and puts it into the workspace's Modules, once.
        /// </summary>
        public void LoadModule(IModule module)
        {
            if (!m_workspace.Modules.Contains(module))
            {
                module.Initialize(m_workspace);
                m_workspace.Modules.Add(module);
            }
        }

        #endregion

        #region Private Methods

        private static IModule CreateModule(string fullName)
        {
            return (IModule)Activator.CreateInstance(FindModuleType(fullName));
        }

        /// <summary>
        /// The module class of the assembly: its public class that implements IModule.
        /// </summary>
        private static Type FindModuleType(string fullName)
        {
            return Assembly.LoadFrom(fullName).GetExportedTypes()
                .First(x => x.IsClass && !x.IsAbstract && typeof(IModule).IsAssignableFrom(x));
        }

        #endregion
    }
}
