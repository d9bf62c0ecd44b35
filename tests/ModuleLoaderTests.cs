/*
 * Drives the module loader against a temporary module configuration beside the test binaries,
 * naming this assembly, the licensed module and a disabled one. It checks how modules split into
 * licensed and unlicensed sets, and that creating, initializing and loading a module happens once
 * however often it is asked. The shared settings file is put back before any assertion runs, so
 * the loader must read the configuration inside Initialize. These tests rely on the assembly-wide
 * attribute that turns off parallel runs.
 */
using System;
using System.IO;
using System.Linq;
using Lantedor.Platform.Workspace.Modules;
using Xunit;

namespace Lantedor.Platform.Workspace.Tests
{
    public class ModuleLoaderTests
    {
        private static readonly string SettingsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModuleConfiguration.xml");

        /// <summary>
        /// Runs the loader on a settings file naming this assembly's module, the licensed module
        /// and a disabled module.
        /// </summary>
        private static ModuleLoader Initialize(TestWorkspace workspace)
        {
            // Keeping the shipped text lets the finally block restore it even when Initialize
            // throws, so later tests never read the three-module list.
            var shipped = File.ReadAllText(SettingsFile);
            try
            {
                File.WriteAllText(SettingsFile,
                    @"<ModuleConfiguration>
                        <Module Assembly=""Lantedor.Platform.Workspace.Tests.dll"" Enabled=""true"" />
                        <Module Assembly=""LicensedModule.dll"" Enabled=""true"" />
                        <Module Assembly=""Missing.dll"" Enabled=""false"" />
                      </ModuleConfiguration>");
                var loader = new ModuleLoader();
                loader.Initialize(workspace);
                return loader;
            }
            finally
            {
                File.WriteAllText(SettingsFile, shipped);
            }
        }

        [Fact]
        public void UnlicensedModuleIsCreatedInitializedAndLoadedOnce()
        {
            var workspace = new TestWorkspace();
            var loader = Initialize(workspace);
            // The counter is static and is reset only after the loader's Initialize, so the
            // assertions below count only instances built by InitializeModule and LoadModule.
            TestModule.Created = 0;

            var definition = Assert.Single(loader.GetUnlicensedModules());
            // Running both steps twice checks two things: a second InitializeModule neither builds
            // another instance nor calls Initialize again, and a second LoadModule adds nothing
            // more to the workspace's modules.
            for (int i = 0; i < 2; i++)
            {
                loader.InitializeModule(definition);
                loader.LoadModule(definition);
            }

            var module = Assert.IsType<TestModule>(Assert.Single(workspace.Modules));
            Assert.Equal(1, TestModule.Created);
            Assert.Equal(1, module.Initializations);
            Assert.True(definition.Module.AssemblyLoaded);
            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lantedor.Platform.Workspace.Tests.dll"), definition.Module.FullName);
        }

        [Fact]
        public void ModuleDeclaringAFeatureIsLicensedAndNotValid()
        {
            var loader = Initialize(new TestWorkspace());

            var definition = Assert.Single(loader.GetLicensedModules());
            Assert.Equal("LicensedModule.dll", definition.AssemblyName);
            Assert.True(definition.Module.NeedLicense);
            Assert.False(definition.Module.IsValid);
            Assert.Null(definition.Module.Instance);
        }

        [Fact]
        public void ModuleLoadedFromAPathIsInitializedWhenLoadedIntoModulesOnce()
        {
            var workspace = new TestWorkspace();
            var loader = Initialize(workspace);

            // Loading from an assembly path only builds the module: it is neither initialized nor
            // added until the LoadModule overload taking the instance is called.
            var module = Assert.IsType<TestModule>(loader.LoadModule(typeof(TestModule).Assembly.Location));
            Assert.Empty(workspace.Modules);
            Assert.Equal(0, module.Initializations);

            loader.LoadModule(module);
            loader.LoadModule(module);

            Assert.Same(module, workspace.Modules.Single());
            Assert.Equal(1, module.Initializations);
        }
    }
}
