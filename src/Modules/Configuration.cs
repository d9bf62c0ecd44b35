using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Lantedor.Synergis.Windows.Data.FeatureManager;
using Lantedor.Workspace.Modules;

namespace Lantedor.Platform.Workspace.Modules
{
    /// <summary>
    /// Root of the module settings XML. Each repeated Module element becomes one entry in
    /// ModuleAssemblies.
    /// </summary>
    [System.Serializable]
    [XmlRoot("ModuleConfiguration")]
    public class ModuleConfiguration
    {
        /// <summary>
        /// Property that gets and sets the module assemblies.
        /// </summary>
        [XmlElement("Module")]
        public List<ModuleAssemblyDefinition> ModuleAssemblies { get; set; }

        /// <summary>
        /// Missing from the XML reads as false.
        /// </summary>
        [XmlAttribute("SkipOptimization")]
        public bool SkipOptimization { get; set; }
    }

    [XmlRoot("Module")]
    public class ModuleAssemblyDefinition : AssemblyDefinition
    {
        /// <summary>
        /// Not read from XML. It is filled in at run time to link the definition to its loaded
        /// file.
        /// </summary>
        [XmlIgnore]
        public ModuleFile Module { get; set; }

        /// <summary>
        /// Gets or sets the Modules' Report.
        /// </summary>
        [XmlElement("Report")]
        public List<AssemblyDefinition> Reports { get; set; }

        /// <summary>
        /// Gets or sets the Modules' Task.
        /// </summary>
        [XmlElement("Task")]
        public List<AssemblyDefinition> Tasks { get; set; }

        #region Overrides

        /// <summary>
        /// Returns null when the Assembly attribute is missing.
        /// </summary>
        public override string ToString()
        {
            return AssemblyName;
        }

        #endregion
    }

    /// <summary>
    /// Run-time state for one module file. The feature ids decide whether the file needs a license
    /// and whether it may load.
    /// </summary>
    public sealed class ModuleFile
    {
        #region Properties

        public bool AssemblyLoaded { get; set; }

        public IList<string> FeatureGuids { get; private set; }

        public string FullName { get; private set; }

        public IModule Instance { get; set; }

        /// <summary>
        /// A file with no feature ids is always valid. Otherwise the full id list is passed to
        /// FeatureAvailabilityManager in one call.
        /// </summary>
        public bool IsValid =>
            FeatureGuids.Count == 0 || FeatureAvailabilityManager.Instance.IsAvailable(FeatureGuids.ToArray());

        public bool NeedLicense => FeatureGuids.Count > 0;

        #endregion

        #region Constructor

        /// <summary>
        /// Starts with an empty feature list, so NeedLicense is false and IsValid is true.
        /// </summary>
        public ModuleFile(string fullName)
            : this(fullName, new List<string>())
        {
        }

        /// <summary>
        /// Keeps the caller's list rather than a copy, so later changes to it alter IsValid and
        /// NeedLicense.
        /// </summary>
        public ModuleFile(string fullName, IList<string> featureGuids)
        {
            FullName = fullName;
            FeatureGuids = featureGuids;
        }

        #endregion
    }

    /// <summary>
    /// Shared shape for the Module, Report and Task elements.
    /// </summary>
    public class AssemblyDefinition
    {
        #region Properties
        /// <summary>
        /// Gets or sets the path to the assembly.
        /// </summary>
        [XmlAttribute("Assembly")]
        public string AssemblyName { get; set; }

        /// <summary>
        /// Gets or sets the flag indicating if the module is enabled or not.
        /// </summary>
        [XmlAttribute("Enabled")]
        public bool IsEnabled { get; set; }
        #endregion
    }
}
