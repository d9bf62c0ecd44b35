/*
 * A module with no behaviour whose feature availability attribute makes the module loader mark it
 * as needing a licence and not valid.
 */
using Lantedor.Synergis.Windows.Data.FeatureManager;
using Lantedor.Workspace;
using Lantedor.Workspace.Modules;

namespace Lantedor.Platform.Workspace.Tests.LicensedModule
{
    [FeatureAvailability("5d1e6c1a-7f5b-4a4e-9f0e-2f6f3b7d9a01")]
    public class LicensedModule : IModule
    {
        public string Name => nameof(LicensedModule);

        public ModuleInformation Information => null;

        public void Initialize(IWorkspace workspace)
        {
        }
    }
}
