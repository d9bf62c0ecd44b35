/*
 * Exports option extensions to XML, imports them back filtered by persistence attribute types, and
 * applies a default options file when the workspace starts. Initialize takes the proxy from the
 * workspace and subscribes to the proxy's LoggedOn event and to the workspace's Initialized and
 * Modules.Loaded events. On initialization, DetermineImportationSettings picks the source file and
 * the local and machine attribute types that need importing, and ImportIfRequired applies them to
 * the extensions present so far. When modules load, the same import runs for the extensions added
 * since, then user persistence is imported once per user unless forced. Save stores the options
 * and then pushes them to the directory through the proxy.
 */
namespace Lantedor.Platform.Workspace.Options {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Windows;
    using System.Xml;
    using System.Xml.Serialization;
    using Lantedor.Sentinel.DSProxy;
    using Lantedor.Synergis.Common;
    using Lantedor.Synergis.Common.Config;
    using Lantedor.Synergis.Common.Enumerations;
    using Lantedor.Synergis.Common.Interfaces.DatastoreProxy;
    using Lantedor.Synergis.Common.Interfaces.DatastoreProxy.Entities;
    using Lantedor.Synergis.Common.Interfaces.DatastoreProxy.EventArgs;
    using Lantedor.Synergis.Common.Interfaces.Services;
    using Lantedor.Synergis.Windows.Data.CommandLine;
    using Lantedor.Windows.Controls.Options;
    using Lantedor.Workspace;
    using Lantedor.Workspace.Interfaces.Options;
    using Lantedor.Workspace.Options;

    /// <summary>
    /// Class OptionsCollection.
    /// </summary>
    public class OptionsCollection : global::Lantedor.Workspace.Options.OptionsCollection {

        #region Fields

        // List of custom attributes that will be imported at runtime
        private readonly List<Type> m_attributesToImport = new List<Type>();

        /// <summary>
        /// The default options file is looked up in the application startup folder. It is both the
        /// default import source and the timestamp that RequiresImport compares against.
        /// </summary>
        private const string DefaultOptionsFileName = @"DefaultOptions.xml";
        private const string IsEnabledTag = "IsEnabled";
        /// <summary>
        /// A marker file written into each persistence attribute folder after a successful import.
        /// Only its last write time is read back, by FindLastImportTime; its content is never
        /// parsed.
        /// </summary>
        private const string LastImportFileName = @"LastDefaultOptionsImport.xml";
        /// <summary>
        /// The root element and attribute names written by Export. Import reads the same three root
        /// attributes back, but only IsEnabled changes its behaviour; the other two are only
        /// logged.
        /// </summary>
        private const string OptionsExportTag = "OptionsExport";
        private const string StreamingTag = "Streaming";
        private const string VersionTag = "Version";

        /// <summary>
        /// Set by DetermineImportationSettings when the command line names an existing file. It
        /// then selects every attribute type for import and bypasses the user's already-imported
        /// flag.
        /// </summary>
        private bool m_forceImport;
        /// <summary>
        /// Extensions already passed to ImportIfRequired when the workspace initialized, so the
        /// modules-loaded handler only processes extensions added after that.
        /// </summary>
        private readonly List<IOptionsExtension> m_importedOptions = new List<IOptionsExtension>();
        /// <summary>
        /// True only during the Import call made by ImportIfRequired. It suppresses the
        /// unknown-extension warnings that Import would otherwise log.
        /// </summary>
        private bool m_ignoreWarningsDuringImportation = false;
        /// <summary>
        /// The file used by both import passes. It defaults to the startup-folder default options
        /// file and is replaced by a command-line file only when that file exists.
        /// </summary>
        private string m_importationFile;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the proxy.
        /// </summary>
        /// <value>The proxy.</value>
        public IDatastoreProxy Proxy { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// The constructor is internal, so instances can only be created from within this assembly.
        /// </summary>
        internal OptionsCollection() { }

        #endregion

        #region Public Methods

        #region IDisposable Members

        /// <summary>
        /// Cleanup.
        /// </summary>
        /// <param name="disposing">True to dispose managed resources.</param>
        protected override void Dispose(bool disposing) {
            // Event handlers are detached only on an explicit dispose and before the base class
            // releases its state, so no workspace or proxy event reaches a disposed collection.
            if (disposing) {
                UnsubscribeProxy();
                UnsubscribeWorkspace();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region IOptionsCollection Members

        /// <summary>
        /// Exports the options from the workspace.
        /// </summary>
        /// <param name="persistenceAttributes">List of persitence attributes to export.</param>
        /// <param name="extensions">List of extensions to export.</param>
        /// <returns>The XML representation of the workspace.</returns>
        public override string Export(IEnumerable<Type> persistenceAttributes, IEnumerable<IOptionsExtension> extensions) {
            // The same writer settings are used in SaveLastImportTime. The output is an indented
            // fragment with no XML declaration, and disposing the XmlWriter also closes the
            // StringWriter.
            var xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.Indent = true;
            xmlWriterSettings.OmitXmlDeclaration = true;
            xmlWriterSettings.CloseOutput = true;
            xmlWriterSettings.NamespaceHandling = NamespaceHandling.OmitDuplicates;

            using (var stringWriter = new StringWriter()) {
                using (var xmlWriter = XmlWriter.Create(stringWriter, xmlWriterSettings)) {
                    // The root element is always written with IsEnabled set to true, so an export
                    // can only be disabled by editing the XML before it is imported.
                    xmlWriter.WriteStartElement(OptionsExportTag);
                    xmlWriter.WriteAttributeString(IsEnabledTag, @"true");
                    xmlWriter.WriteAttributeString(VersionTag, Define.Product.CurrentAssemblyVersion.ToString());
                    xmlWriter.WriteAttributeString(StreamingTag, 23296.ToString());

                    // An extension is skipped if its type has no public parameterless constructor,
                    // which XmlSerializer needs, or if CreateOverridesAttribute reports created as
                    // true, or if the type has no namespace.
                    foreach (var extension in extensions) {
                        var type = extension.GetType();

                        if (type.GetConstructor(Type.EmptyTypes) != null) {
                            bool created;

                            // Create the xmlAttributeOverrides
                            var overrides = PersistenceHelper.CreateOverridesAttribute(type, new List<Type>(persistenceAttributes), out created);

                            if (!created) {
                                // Create the serializer with the custom property attributes
                                var serializer = new XmlSerializer(type, overrides);

                                var assemblyName = type.Assembly.GetName();
                                var nameSpace = type.Namespace;

                                if (!string.IsNullOrEmpty(nameSpace)) {
                                    // Each extension gets a wrapper element named by its
                                    // InternalName, in its type's namespace and carrying its
                                    // assembly version. The serializer writes the object's own
                                    // element inside it, and Import relies on this two-level
                                    // layout to find the payload.
                                    xmlWriter.WriteStartElement(extension.InternalName, nameSpace);
                                    xmlWriter.WriteAttributeString(VersionTag, assemblyName.Version.ToString());
                                    serializer.Serialize(xmlWriter, extension);
                                    xmlWriter.WriteEndElement();
                                }
                            }
                        }
                    }

                    // This closes the root element; EndDocument then closes anything still open.
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndDocument();
                }

                // The string is read only after the inner using block has disposed the XmlWriter,
                // so all buffered output has been flushed into the StringWriter.
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Imports the options into the workspace.
        /// </summary>
        /// <param name="xml">The XML string.</param>
        /// <param name="persistenceAttributes">List of persistence attributes to restore.</param>
        /// <param name="extensions">List of extensions that will be restored.</param>
        /// <param name="log">The log.</param>
        /// <returns>The import outcome.</returns>
        public override IImportOutcome Import(string xml, IEnumerable<Type> persistenceAttributes, IEnumerable<IOptionsExtension> extensions, out string log) {
            // The logger collects a trace that is returned through log even when the import fails.
            // The outcome starts as Empty and becomes Success only if at least one extension had
            // its properties copied.
            var logger = new StringBuilder();
            IImportOutcome outcome = ImportOutcome.Empty();
            var stopwatch = new Stopwatch();

            var xmlReaderSettings = new XmlReaderSettings();
            xmlReaderSettings.IgnoreWhitespace = true;

            try {
                stopwatch.Start();
                logger.AppendLine(@"Importing options from an xml file");

                // Counts the extensions whose deserialized values were applied. If it stays at
                // zero, the directory is not updated and the outcome stays Empty.
                var persistenceCount = 0;

                using (var stringReader = new StringReader(xml)) {
                    using (var xmlReader = XmlReader.Create(stringReader, xmlReaderSettings)) {
                        // Go th the OptionExport node
                        xmlReader.Read();

                        // Are the export options enabled?
                        var isEnabled = true;
                        // Root attributes are read by name. If the root has no attributes,
                        // isEnabled stays true and the import goes ahead.
                        if (xmlReader.HasAttributes) {
                            xmlReader.MoveToAttribute(IsEnabledTag);
                            xmlReader.ReadAttributeValue();
                            // TryParse sets its out value to false when parsing fails, so an
                            // unreadable IsEnabled value such as "yes" disables the whole import.
                            bool.TryParse(xmlReader.Value, out isEnabled);
                            logger.AppendLine(@"IsEnabled: " + isEnabled.ToString());

                            xmlReader.MoveToAttribute(VersionTag);
                            xmlReader.ReadAttributeValue();
                            var version = xmlReader.Value;
                            logger.AppendLine(@"Version: " + version);

                            xmlReader.MoveToAttribute(StreamingTag);
                            xmlReader.ReadAttributeValue();
                            var streaming = xmlReader.Value;
                            logger.AppendLine(@"Streaming: " + streaming);
                        }

                        if (isEnabled) {
                            // Each start element reached here is treated as an extension wrapper.
                            // Reading its payload with ReadOuterXml leaves the reader on the
                            // wrapper's end node, which the next Read passes over.
                            while (xmlReader.Read()) {
                                if (xmlReader.IsStartElement()) {
                                    var extensionName = xmlReader.Name;
                                    // This placeholder appears in the log when a wrapper element
                                    // has no attributes.
                                    var extensionVersion = @"???";

                                    if (xmlReader.HasAttributes) {
                                        xmlReader.MoveToAttribute(VersionTag);
                                        xmlReader.ReadAttributeValue();
                                        extensionVersion = xmlReader.Value;
                                    }

                                    logger.AppendLine(@"Reading extension {0} ({1})", extensionName, extensionVersion);
                                    // Extensions are matched by InternalName. If two extensions
                                    // share a name, only the first is imported.
                                    var extension = extensions.FirstOrDefault(x => x.InternalName == extensionName);

                                    // If we found the extension internal name into the workspace
                                    if (extension != null) {
                                        logger.AppendLine(@"Importing extension " + extensionName);
                                        var type = extension.GetType();

                                        // Initialise the serializer
                                        XmlSerializer serializer = null;

                                        // A failure while building the serializer is only logged.
                                        // The serializer then stays null, and the payload is still
                                        // consumed below so the reader stays aligned for the next
                                        // wrapper.
                                        try {
                                            bool created;

                                            // Create the xmlAttributeOverrides
                                            var overrides = PersistenceHelper.CreateOverridesAttribute(type, new List<Type>(persistenceAttributes), out created);

                                            // Unlike Export, which skips the extension when
                                            // created is true, import falls back here to a
                                            // serializer without overrides.
                                            if (!created) {
                                                serializer = new XmlSerializer(type, overrides);
                                            }
                                            else {
                                                serializer = new XmlSerializer(type);
                                            }
                                        }
                                        catch (Exception e) {
                                            logger.AppendLine(@"ERROR: Unable to generate XmlSerializer for type {0}", type.FullName);
                                            logger.AppendLine(e.ToString());
                                        }

                                        // Read the next node
                                        xmlReader.MoveToElement();
                                        // MoveToElement returns from the Version attribute to the
                                        // wrapper element, and Read steps into its first child,
                                        // which is the serialized object that ReadOuterXml returns
                                        // as a string.
                                        xmlReader.Read();

                                        var extensionXml = xmlReader.ReadOuterXml();

                                        // This error message is also logged when the payload is
                                        // present but the serializer could not be built.
                                        if (serializer != null && !string.IsNullOrEmpty(extensionXml)) {
                                            // Let's get the new derived class
                                            using (var textReader = new StringReader(extensionXml)) {
                                                Object deserialized = null;

                                                try {
                                                    deserialized = serializer.Deserialize(textReader);
                                                }
                                                catch (Exception exception) {
                                                    logger.AppendLine(@"ERROR: Exception occurred while deserializing type {0}", type.FullName);
                                                    logger.AppendLine(exception.ToString());
                                                }

                                                // The payload is deserialized into a fresh instance,
                                                // and only the selected properties are copied onto
                                                // the live extension, so properties that don't match
                                                // keep their current values.
                                                if (deserialized != null) {
                                                    // Import the properties that are object which have the specified attributes
                                                    try {
                                                        // EndImport runs in the finally block, so the
                                                        // extension leaves its import state even if a
                                                        // property setter throws.
                                                        extension.BeginImport();
                                                        var properties = deserialized.GetType().GetProperties();

                                                        foreach (var property in properties) {
                                                            // A property is copied only if one of its
                                                            // PersistenceAttribute-derived attributes has
                                                            // exactly one of the requested types. For example,
                                                            // during a machine-only pass, a property tagged only
                                                            // with LocalPersistenceAttribute keeps its current
                                                            // value.
                                                            var attributes = property.GetCustomAttributes(typeof(PersistenceAttribute), true);

                                                            if (attributes.Length != 0) {
                                                                var contains = false;

                                                                foreach (var attribute in attributes) {
                                                                    foreach (var persistenceAttribute in persistenceAttributes) {
                                                                        if (attribute.GetType() == persistenceAttribute) {
                                                                            contains = true;
                                                                            break;
                                                                        }
                                                                    }
                                                                }

                                                                if (contains) {
                                                                    var val = property.GetValue(deserialized, null);
                                                                    property.SetValue(extension, val, null);
                                                                }
                                                            }
                                                        }

                                                        // The count rises for every successfully
                                                        // deserialized extension, even one where no property
                                                        // matched.
                                                        ++persistenceCount;
                                                    }
                                                    finally {
                                                        extension.EndImport();
                                                    }
                                                }
                                            }
                                        }
                                        else {
                                            logger.AppendLine(@"ERROR: The xml is empty for extension named {0}.", extensionName);
                                        }

                                        // ForceSaveOptions is called for every matched extension,
                                        // including ones whose payload was empty or failed to
                                        // deserialize.
                                        var optionsExtension = extension as OptionsExtension;

                                        if (optionsExtension != null) {
                                            optionsExtension.ForceSaveOptions();
                                        }
                                    }
                                    else {
                                        // An unknown extension's payload is skipped by the same
                                        // MoveToElement, Read and ReadOuterXml steps used for a
                                        // matched one, so the next loop iteration starts at the
                                        // following wrapper.
                                        if (!m_ignoreWarningsDuringImportation) {
                                            logger.AppendLine(@"WARNING: The extension named {0} cannot be found in the workspace.", extensionName);
                                        }

                                        // Skip the node of the unknown extension
                                        xmlReader.MoveToElement();
                                        xmlReader.Read();

                                        xmlReader.ReadOuterXml();
                                    }
                                }
                            }

                            // The directory is updated once, after all extensions have been
                            // processed. A failed update turns the Success outcome into an error
                            // outcome that carries the system error.
                            if (persistenceCount > 0) {
                                outcome = ImportOutcome.Success();

                                // Let's update the database
                                SystemError systemError;

                                if (!Proxy.EntityManager.SafeUpdateDS(out systemError)) {
                                    outcome = ImportOutcome.FromError(new DirectoryProxyException(systemError));
                                    logger.AppendLine(@"ERROR: Failed to save user persistence");
                                    logger.AppendLine(systemError.ExceptionMessage);
                                }
                            }
                        }
                        else {
                            logger.AppendLine(@"Importation is disabled. Exiting...");
                        }
                    }
                }
            }
            catch (Exception exception) {
                // This catches anything not handled inside the loop, such as malformed XML thrown
                // by the reader. The error outcome and a partial log are still returned.
                outcome = ImportOutcome.FromError(exception);
                logger.AppendLine(@"ERROR: An unknown exception occurred");
                logger.AppendLine(exception.ToString());
            }

            // The timing line is appended whether or not the import succeeded.
            stopwatch.Stop();
            logger.AppendFormat(@"The import process took {0} ms", stopwatch.ElapsedMilliseconds);

            log = logger.ToString();
            return outcome;
        }

        /// <summary>
        /// Initialize the collection.
        /// </summary>
        /// <param name="workspace">The workspace.</param>
        public override void Initialize(global::Lantedor.Workspace.IWorkspace workspace) {
            // The base initialization runs first, and SubscribeWorkspace reads the Workspace
            // property afterwards. The cast throws if the workspace does not implement the Epsilon
            // workspace interface.
            base.Initialize(workspace);
            Proxy = ((global::Lantedor.Epsilon.Common.Interfaces.Workspace.IWorkspace)workspace).Proxy;
            SubscribeProxy();
            SubscribeWorkspace();
        }

        /// <summary>
        /// Saves the options in the workspace.
        /// </summary>
        public override void Save() {
            // Options are first saved through the base class and then sent to the directory. Any
            // failure that UpdateDirectory throws propagates out of Save.
            base.Save();

            // Send the options to the server
            UpdateDirectory();
        }

        #endregion

        #endregion

        #region Private Methods

        /// <summary>
        /// Determines whether the options must be imported.
        /// </summary>
        /// <param name="persistenceAttribute">The type of OptionsPersistence attribute.</param>
        /// <returns><c>true</c> if the options must be imported; otherwise, <c>false</c>.</returns>
        private static bool RequiresImport(Type persistenceAttribute) {
            // Returns true when the attribute's folder is missing, when it holds no XML files, or
            // when the last import is older than the default options file. A null or empty folder
            // name yields false.
            var folder = GetPersistenceAttributeFolder(persistenceAttribute);

            if (!string.IsNullOrEmpty(folder)) {
                if (!Directory.Exists(folder)) {
                    // No user directory at all
                    return true;
                }

                if (Directory.GetFiles(folder, @"*.xml").Length == 0) {
                    // No files in the user directory
                    return true;
                }

                // The timestamp comes from the startup folder's default file, even when a
                // command-line file was chosen as the import source.
                var defaultOptionsFile = new FileInfo(Path.Combine(System.Windows.Forms.Application.StartupPath, DefaultOptionsFileName));

                // With no marker file, FindLastImportTime returns DateTime.MinValue, which
                // compares as older than the default file's write time, so a folder that was never
                // imported from always re-imports.
                if (FindLastImportTime(persistenceAttribute) < defaultOptionsFile.LastWriteTimeUtc) {
                    // The options have been updated, let's import again
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Find the last time the default options were imported.
        /// </summary>
        /// <param name="persistenceAttribute">The persistence attribute</param>
        /// <returns>The last time the default options were imported</returns>
        private static DateTime FindLastImportTime(Type persistenceAttribute) {
            // Returns the marker file's last write time, or DateTime.MinValue when there is no
            // folder name or no marker file.
            string folder = GetPersistenceAttributeFolder(persistenceAttribute);
            if (!String.IsNullOrEmpty(folder)) {
                // The marker path is built with a backslash separator, the same way as in
                // SaveLastImportTime.
                string importInfoFileName = folder + @"\" + LastImportFileName;
                if (File.Exists(importInfoFileName)) {
                    var importInfoFile = new FileInfo(importInfoFileName);
                    return importInfoFile.LastWriteTimeUtc;
                }
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Determines which persistence attributes need to be imported.
        /// </summary>
        private void DetermineImportationSettings() {
            // Only local and machine persistence are decided here. User persistence is handled per
            // user in OnWorkspaceModulesLoaded.
            var persistenceAttributesToImport = new List<Type> {
                typeof(LocalPersistenceAttribute),
                typeof(MachinePersistenceAttribute)
            };

            // Here's the logic:
            // If there's a command line overwrite:
            //      Just force the options importation
            // Else
            //      Analyze the options based on the 'Last update time'
            m_forceImport = false;
            // The startup-folder default file is the import source unless the command line names
            // an existing file, which then also forces the import.
            m_importationFile = Path.Combine(System.Windows.Forms.Application.StartupPath, DefaultOptionsFileName);
            var application = Application.Current as WorkspaceApplication;

            if (application != null) {
                var commandLine = application.Parameters as DefaultCommandLineArguments;

                if (commandLine != null) {
                    if (!String.IsNullOrEmpty(commandLine.ImportOptions) && File.Exists(commandLine.ImportOptions)) {
                        m_importationFile = commandLine.ImportOptions;
                        m_forceImport = true;
                        Workspace?.Services.Get<IDiagnosticService>()
                            ?.TraceFormat(@"Forcing options importation with file {0}", commandLine.ImportOptions);
                    }
                }
            }

            // An attribute type is added when the import is forced or when RequiresImport finds
            // its folder empty, missing or out of date.
            foreach (var type in persistenceAttributesToImport) {
                if (m_forceImport || RequiresImport(type)) {
                    m_attributesToImport.Add(type);
                }
            }
        }

        /// <summary>
        /// Checks whether the current file is not old and should be imported ...
        /// </summary>
        /// <param name="filename">The filename to import.</param>
        /// <param name="persistenceAttributes">The persistence attributes.</param>
        /// <param name="extensions">The extensions.</param>
        /// <returns><c>true</c> if we requested an importation; otherwise, <c>false</c>.</returns>
        private bool ImportIfRequired(string filename, List<Type> persistenceAttributes, IEnumerable<IOptionsExtension> extensions) {
            // Reads the file once and calls Import separately for each attribute type, so each
            // type gets its own outcome and its own marker file. For example, with Local and
            // Machine, if Local succeeds and Machine yields Empty, only Local's marker is written
            // and the method returns true.
            var imported = false;
            var stopwatch = new Stopwatch();
            var diagnosticService = Workspace?.Services.Get<IDiagnosticService>();

            diagnosticService?.EnterTraceScope(@"Importing options");

            try {
                stopwatch.Start();

                // With an empty attribute list nothing is read and false is returned; the timing
                // trace is written only in the non-empty branch.
                if (persistenceAttributes.Count > 0) {
                    if (File.Exists(filename)) {
                        using (var reader = new StreamReader(filename)) {
                            var xml = reader.ReadToEnd();

                            if (!string.IsNullOrEmpty(xml)) {
                                foreach (var attribute in persistenceAttributes) {
                                    var localPersistenceAttributes = new List<Type>();
                                    localPersistenceAttributes.Add(attribute);

                                    diagnosticService?.TraceFormat(@"Importing type {0}", attribute.Name);

                                    try {
                                        // Disable warnings to avoid the workspace log file getting filled with mostly irrelevant warning messages
                                        // during the options importation process. The workspace log file retains only the last few hundred
                                        // KBytes so we don't want to consume all that space with stuff that usually doesn't matter.
                                        m_ignoreWarningsDuringImportation = true;
                                        string log;
                                        // Import's log is traced only on success. Failed or empty
                                        // outcomes leave no trace from this loop.
                                        var outcome = Import(xml, localPersistenceAttributes, extensions, out log);

                                        if (outcome.Status == ImportStatus.Success) {
                                            imported = true;

                                            // Save the last import time
                                            SaveLastImportTime(attribute);

                                            // Avoid Possible empty string log if persistenceAttrubute does not match
                                            log = $@"Importing file {filename}{Environment.NewLine}"+log;

                                            diagnosticService?.TraceFormat(@"Importation log: {0}", log);
                                        }
                                    }
                                    catch (Exception exception) {
                                        diagnosticService?.TraceFormat(@"Importing options failed: {0}", exception.ToString());
                                    }
                                    finally {
                                        // The flag is reset in the finally block so later imports,
                                        // such as manual ones, log unknown-extension warnings
                                        // again.
                                        m_ignoreWarningsDuringImportation = false;
                                    }
                                }
                            }
                        }
                    }
                    else {
                        diagnosticService?.TraceFormat(@"The options import file {0} doesn't exist", filename);
                    }

                    stopwatch.Stop();
                    diagnosticService?.TraceFormat(@"Options importation took {0} ms", stopwatch.ElapsedMilliseconds);
                }
                else {
                    diagnosticService?.Trace(@"Options import : Nothing to import");
                }
            }
            finally {
                // The trace scope opened above is closed even if reading the file throws, although
                // that exception still propagates to the caller.
                diagnosticService?.ExitTraceScope();
            }

            return imported;
        }

        /// <summary>
        /// Saves the last import time of the default options.
        /// </summary>
        /// <param name="persistenceAttribute">The persistence attribute</param>
        private static void SaveLastImportTime(Type persistenceAttribute) {
            // The marker content records the UTC time, but FindLastImportTime only reads the
            // file's write time, so writing the file is what records the import.
            var nameSpaceFolder = GetPersistenceAttributeFolder(persistenceAttribute);

            if (!string.IsNullOrEmpty(nameSpaceFolder)) {
                var xml = string.Empty;
                var xmlWriterSettings = new XmlWriterSettings();
                xmlWriterSettings.Indent = true;
                xmlWriterSettings.OmitXmlDeclaration = true;
                xmlWriterSettings.CloseOutput = true;
                xmlWriterSettings.NamespaceHandling = NamespaceHandling.OmitDuplicates;

                using (var stringWriter = new StringWriter()) {
                    using (var xmlWriter = XmlWriter.Create(stringWriter, xmlWriterSettings)) {
                        xmlWriter.WriteStartElement(@"ImportInfo");
                        // Uses the invariant culture so the stored time text does not depend on
                        // the user's regional settings.
                        xmlWriter.WriteAttributeString(@"LastImportTime", DateTime.UtcNow.ToString(System.Globalization.CultureInfo.InvariantCulture));

                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteEndDocument();
                    }

                    xml = stringWriter.ToString();
                }

                // StreamWriter replaces any existing marker file, so each successful import moves
                // its write time forward.
                using (var writer = new StreamWriter(nameSpaceFolder + "\\" + LastImportFileName)) {
                    writer.Write(xml);
                }
            }
        }

        /// <summary>
        /// Subscribes the proxy.
        /// </summary>
        private void SubscribeProxy() {
            // With no proxy there is nothing to subscribe to, and login-triggered reloads do not
            // happen.
            if (Proxy != null) {
                ((ITodoRemoveFromProxy)Proxy).LoggedOn += OnProxyLoggedOn;
            }
        }

        /// <summary>
        /// Subscribes the workspace.
        /// </summary>
        private void SubscribeWorkspace() {
            // Initialized starts the local and machine import, and Modules.Loaded handles
            // extensions added later plus the user options.
            if (Workspace != null) {
                Workspace.Initialized += OnWorkspaceInitialized;
                Workspace.Modules.Loaded += OnWorkspaceModulesLoaded;
            }
        }

        /// <summary>
        /// Unsubscribe the proxy.
        /// </summary>
        private void UnsubscribeProxy() {
            if (Proxy != null) {
                ((ITodoRemoveFromProxy)Proxy).LoggedOn -= OnProxyLoggedOn;
            }
        }

        /// <summary>
        /// Unsubscribe the workspace.
        /// </summary>
        private void UnsubscribeWorkspace() {
            if (Workspace != null) {
                Workspace.Initialized -= OnWorkspaceInitialized;
                Workspace.Modules.Loaded -= OnWorkspaceModulesLoaded;
            }
        }

        /// <summary>
        /// Updates the directory.
        /// </summary>
        private void UpdateDirectory() {
            // Does nothing unless the proxy exists and is logged on. On failure it throws the
            // original exception if there is one, otherwise a localized message when ResourceId is
            // not -1, and a generic exception as a last resort.
            SystemError systemError;

            if (Proxy != null && Proxy.Login.IsLoggedOn) {
                if (!Proxy.EntityManager.UpdateDS(out systemError)) {
                    if (systemError != null) {
                        if (systemError.Origin != null) {
                            throw systemError.Origin;
                        }

                        if (systemError.ResourceId != -1) {
                            throw new Exception(Lantedor.Sentinel.Resources.TLanguage.GetString(systemError.ResourceId));
                        }
                    }

                    throw new Exception(@"OptionsCollection --> UpdateDS(): UpdateDS failed without System Error filled in.");
                }
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles the <see cref="E:ProxyLoggedOn" /> event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The <see cref="LoggedOnEventArgs" /> instance containing the event data.</param>
        private void OnProxyLoggedOn(object sender, LoggedOnEventArgs e) {
            // Every login reloads the options through LoadOptions.
            LoadOptions();
        }

        /// <summary>
        /// Handles the <see cref="E:WorkspaceInitialized" /> event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The <see cref="InitializedEventArgs" /> instance containing the event data.</param>
        private void OnWorkspaceInitialized(object sender, InitializedEventArgs e) {
            // Runs only for the Workspace application type. The extensions present now are
            // imported and recorded, so the modules-loaded handler later skips them.
            if (Proxy?.ApplicationType == ApplicationType.Workspace) {
                DetermineImportationSettings();
                ImportIfRequired(m_importationFile, m_attributesToImport, this);
                m_importedOptions.AddRange(this);
            }
        }

        /// <summary>
        /// Handles the <see cref="E:WorkspaceModulesLoaded" /> event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void OnWorkspaceModulesLoaded(object sender, EventArgs e) {
            // Only extensions not recorded at initialization are imported here, using the same
            // file and attribute types chosen by DetermineImportationSettings.
            if (Proxy.ApplicationType == ApplicationType.Workspace) {
                // Only add the extensions which have not been imported yet
                var list = new List<IOptionsExtension>(this.Except(m_importedOptions));
                ImportIfRequired(m_importationFile, m_attributesToImport, list);
                m_importedOptions.AddRange(list);

                // We need to import the user persistence from the user object
                var user = Proxy.EntityManager.GetEntity<IBOUser>(Proxy.CurrentUserGuid, EntityType.User);

                if (user != null) {
                    var diagnosticService = Workspace?.Services.Get<IDiagnosticService>();

                    // A forced import from the command line re-applies user options even for a
                    // user already marked as imported.
                    if (m_forceImport || !user.IsOptionsAlreadyImported) {
                        try {
                            // The user is marked and the directory updated only when the import
                            // succeeds. A failure is only traced, so the flag stays unset and the
                            // import is tried again at the next start.
                            if (ImportIfRequired(m_importationFile, new List<Type> { typeof(UserPersistenceAttribute) }, this)) {
                                user.IsOptionsAlreadyImported = true;
                                UpdateDirectory();
                            }
                        }
                        catch (Exception exception) {
                            diagnosticService?.TraceFormat(@"Importing user options failed: {0}", exception.ToString());
                        }
                    }
                    else {
                        diagnosticService?.Trace(@"User options already imported");
                    }
                }
            }
        }

        #endregion
    }
}
