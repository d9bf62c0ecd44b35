/*
 * Tests export, import, save and logon reload of the options collection, using a DisplayOptions
 * extension with one locally persisted and one user persisted property. Each test points the
 * product's local and machine data folders at a new temporary folder. It then builds the
 * collection through Activator, initializes it on a workspace and registers the extension. Dispose
 * tears the collection down and deletes the folder. Export and Import receive the persistence
 * attribute types to copy, which is how each test selects local, user or both kinds.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Lantedor.Synergis.Common;
using Lantedor.Workspace.Interfaces.Options;
using Lantedor.Workspace.Options;
using Xunit;
using OptionsCollection = Lantedor.Platform.Workspace.Options.OptionsCollection;

namespace Lantedor.Platform.Workspace.Tests
{
    public sealed class OptionsCollectionTests : IDisposable
    {
        /// <summary>
        /// Attribute sets handed to Export and Import: Local limits copying to LocalPersistence
        /// properties, LocalAndUser takes both kinds.
        /// </summary>
        private static readonly Type[] Local = { typeof(LocalPersistenceAttribute) };
        private static readonly Type[] LocalAndUser = { typeof(LocalPersistenceAttribute), typeof(UserPersistenceAttribute) };

        private readonly string m_folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly TestWorkspace m_workspace = new TestWorkspace();
        /// <summary>
        /// CreateInstance with nonPublic set to true can also reach a non-public parameterless
        /// constructor.
        /// </summary>
        private readonly OptionsCollection m_options = (OptionsCollection)Activator.CreateInstance(typeof(OptionsCollection), true);
        private readonly DisplayOptions m_display = new DisplayOptions { Zoom = 3, Theme = "dark" };

        public OptionsCollectionTests()
        {
            // Both folders point at the temporary folder, so Save writes Options/Display.xml there
            // and Dispose can delete everything it wrote.
            Define.Product.LocalApplicationData = m_folder;
            Define.Product.MachineApplicationData = m_folder;
            m_options.Initialize(m_workspace);
            m_options.Add(m_display);
        }

        public void Dispose()
        {
            m_options.Dispose();
            if (System.IO.Directory.Exists(m_folder))
            {
                System.IO.Directory.Delete(m_folder, true);
            }
        }

        public class DisplayOptions : OptionsExtension
        {
            public override string InternalName => "Display";

            [LocalPersistence]
            public int Zoom { get; set; }

            [UserPersistence]
            public string Theme { get; set; }

            /// <summary>
            /// Each import wraps itself in BeginImport and EndImport, appending "(" and ")". So
            /// "()" means exactly one bracketed import, and XmlIgnore keeps this trace out of the
            /// exported XML.
            /// </summary>
            [XmlIgnore]
            public string Imports { get; set; } = string.Empty;

            public override void BeginImport() => Imports += "(";

            public override void EndImport() => Imports += ")";
        }

        public class OtherOptions : DisplayOptions
        {
            public override string InternalName => "Other";
        }

        [Fact]
        public void ImportCopiesOnlyTheRequestedPersistenceKindAndUpdatesTheDirectory()
        {
            // The export captures Zoom 3 and Theme "dark". After both are changed, importing only
            // the local kind restores Zoom to 3 while Theme stays "light", and the directory is
            // updated exactly once.
            var xml = m_options.Export(LocalAndUser, m_options);
            m_display.Zoom = 1;
            m_display.Theme = "light";

            var outcome = m_options.Import(xml, Local, m_options, out _);

            Assert.Equal(ImportStatus.Success, outcome.Status);
            Assert.Equal(3, m_display.Zoom);
            Assert.Equal("light", m_display.Theme);
            Assert.Equal("()", m_display.Imports);
            Assert.Equal(1, m_workspace.Directory.Entities.UpdateCount);
        }

        [Fact]
        public void DisabledImportIsEmpty()
        {
            // With IsEnabled flipped to false in the exported XML, Import reports NothingToImport
            // and Zoom keeps its changed value 1.
            var xml = m_options.Export(LocalAndUser, m_options).Replace(@"IsEnabled=""true""", @"IsEnabled=""false""");
            m_display.Zoom = 1;

            var outcome = m_options.Import(xml, Local, m_options, out _);

            Assert.Equal(ImportStatus.NothingToImport, outcome.Status);
            Assert.Equal(1, m_display.Zoom);
        }

        [Fact]
        public void UnknownExtensionIsSkipped()
        {
            // The XML holds an extension named Other, unknown to the collection, ahead of Display.
            // Import logs a warning for it and still applies Zoom 5 to the registered extension.
            var xml = m_options.Export(Local, new DisplayOptions[] { new OtherOptions { Zoom = 7 }, new DisplayOptions { Zoom = 5 } });

            var outcome = m_options.Import(xml, Local, m_options, out string log);

            Assert.Equal(ImportStatus.Success, outcome.Status);
            Assert.Equal(5, m_display.Zoom);
            Assert.Contains("WARNING: The extension named Other cannot be found", log);
        }

        [Fact]
        public void FailedDirectoryUpdateMakesTheImportAnError()
        {
            var xml = m_options.Export(Local, m_options);
            m_workspace.Directory.Entities.UpdateError = new SystemError { ExceptionMessage = "directory down" };

            var outcome = m_options.Import(xml, Local, m_options, out string log);

            Assert.Equal(ImportStatus.ImportFailed, outcome.Status);
            Assert.Contains("directory down", log);
        }

        [Fact]
        public void MalformedImportIsASerializationError()
        {
            // The XML breaks off on its second line, and IsSerializationError reports that line
            // number, 2.
            var outcome = m_options.Import("<OptionsExport IsEnabled=\"true\">\n<Display", Local, m_options, out _);

            Assert.Equal(ImportStatus.ImportFailed, outcome.Status);
            Assert.True(outcome.IsSerializationError(out int line, out _));
            Assert.Equal(2, line);
        }

        [Fact]
        public void SaveWhileLoggedOnUpdatesTheDirectoryAndThrowsWhenItFails()
        {
            // Before logon, Save writes only the local file and leaves the directory alone; once
            // logged on, each Save updates the directory. A failed update rethrows its Origin
            // exception when one is set. Otherwise it throws an Exception whose message is "#"
            // plus the ResourceId, or else one mentioning UpdateDS.
            m_options.Save();
            Assert.Equal(0, m_workspace.Directory.Entities.UpdateCount);
            Assert.True(File.Exists(Path.Combine(m_folder, "Options", "Display.xml")));

            m_workspace.Directory.LogOn(TestWorkspace.User);
            m_options.Save();
            Assert.Equal(1, m_workspace.Directory.Entities.UpdateCount);

            var origin = new InvalidOperationException();
            m_workspace.Directory.Entities.UpdateError = new SystemError { Origin = origin };
            Assert.Same(origin, Assert.Throws<InvalidOperationException>(() => m_options.Save()));

            m_workspace.Directory.Entities.UpdateError = new SystemError { ResourceId = 42 };
            Assert.Equal("#42", Assert.Throws<Exception>(() => m_options.Save()).Message);

            m_workspace.Directory.Entities.UpdateError = new SystemError();
            Assert.Contains("UpdateDS failed", Assert.Throws<Exception>(() => m_options.Save()).Message);
        }

        [Fact]
        public void OptionsAreReloadedAtLogon()
        {
            // Zoom 3 is saved and then changed to the unsaved value 1; logging on reloads the
            // saved options and brings back 3.
            m_options.Save();
            m_display.Zoom = 1;

            m_workspace.Directory.LogOn(TestWorkspace.User);

            Assert.Equal(3, m_display.Zoom);
        }
    }
}
