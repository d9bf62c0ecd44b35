// Stand-in for the maker's workspace options framework (the options collection and its extensions,
// persistence kinds and import outcomes). It is not the real library: it holds what the workspace
// calls. Options persist as XML files, one per extension, in a folder per persistence kind.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using Lantedor.Synergis.Common;
using Lantedor.Workspace.Interfaces.Options;

namespace Lantedor.Workspace.Interfaces.Options
{
    public interface IOptionsExtension
    {
        string InternalName { get; }

        void BeginImport();

        void EndImport();
    }

    public enum ImportStatus
    {
        Success,
        NothingToImport,
        ImportFailed,

        /// <summary>
        /// The name the options dialog's users give to a successful import.
        /// </summary>
        ImportSucceeded = Success
    }

    public interface IImportOutcome
    {
        ImportStatus Status { get; }

        bool IsSerializationError(out int lineNumber, out int linePosition);
    }

    public class ImportOutcome : IImportOutcome
    {
        private ImportOutcome(ImportStatus status, Exception error)
        {
            Status = status;
            Error = error;
        }

        public ImportStatus Status { get; private set; }

        public Exception Error { get; private set; }

        public static ImportOutcome Empty() => new ImportOutcome(ImportStatus.NothingToImport, null);

        public static ImportOutcome Success() => new ImportOutcome(ImportStatus.Success, null);

        public static ImportOutcome FromError(Exception error) => new ImportOutcome(ImportStatus.ImportFailed, error);

        /// <summary>
        /// True when the error comes from malformed XML, with where it is.
        /// </summary>
        public bool IsSerializationError(out int lineNumber, out int linePosition)
        {
            for (var error = Error; error != null; error = error.InnerException)
            {
                if (error is XmlException xmlError)
                {
                    lineNumber = xmlError.LineNumber;
                    linePosition = xmlError.LinePosition;
                    return true;
                }
            }

            lineNumber = linePosition = 0;
            return false;
        }
    }
}

namespace Lantedor.Workspace.Options
{
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class PersistenceAttribute : Attribute
    {
    }

    /// <summary>
    /// Kept for the user on this machine.
    /// </summary>
    public class LocalPersistenceAttribute : PersistenceAttribute
    {
    }

    /// <summary>
    /// Kept for every user of this machine.
    /// </summary>
    public class MachinePersistenceAttribute : PersistenceAttribute
    {
    }

    /// <summary>
    /// Kept with the user in the directory.
    /// </summary>
    public class UserPersistenceAttribute : PersistenceAttribute
    {
    }

    public interface IOptionsCollection : IEnumerable<IOptionsExtension>
    {
        IOptionsExtension this[string internalName] { get; }

        void Initialize(IWorkspace workspace);

        void LoadOptions();

        void Save();
    }

    public interface IDependencyPropertyContainer
    {
        object this[string propertyName] { get; set; }
    }

    public static class PersistenceHelper
    {
        /// <summary>
        /// Overrides that leave out every property not carrying one of the persistence attributes.
        /// </summary>
        /// <param name="noPersistedProperty">True when no property carries one of them.</param>
        public static XmlAttributeOverrides CreateOverridesAttribute(Type type, List<Type> persistenceAttributes, out bool noPersistedProperty)
        {
            var overrides = new XmlAttributeOverrides();
            noPersistedProperty = true;

            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (IsPersisted(property, persistenceAttributes))
                {
                    noPersistedProperty = false;
                    continue;
                }

                overrides.Add(type, property.Name, new XmlAttributes { XmlIgnore = true });
                if (property.DeclaringType != type)
                {
                    overrides.Add(property.DeclaringType, property.Name, new XmlAttributes { XmlIgnore = true });
                }
            }

            return overrides;
        }

        internal static bool IsPersisted(PropertyInfo property, IEnumerable<Type> persistenceAttributes)
        {
            return property.GetCustomAttributes(typeof(PersistenceAttribute), true).Any(x => persistenceAttributes.Contains(x.GetType()));
        }
    }

    /// <summary>
    /// An extension of the options: a page of the options dialog.
    /// </summary>
    public abstract class OptionsExtension : IOptionsExtension
    {
        [XmlIgnore]
        public abstract string InternalName { get; }

        internal OptionsCollection Collection { get; set; }

        public virtual void BeginImport()
        {
        }

        public virtual void EndImport()
        {
        }

        /// <summary>
        /// Saves this extension's options now.
        /// </summary>
        public void ForceSaveOptions()
        {
            Collection?.Save(this);
        }
    }

    /// <summary>
    /// The workspace's options extensions, saved to and loaded from their persistence folders.
    /// </summary>
    public abstract class OptionsCollection : IOptionsCollection, IDisposable
    {
        /// <summary>
        /// Every persistence kind, in the order options are loaded.
        /// </summary>
        internal static readonly Type[] s_persistenceKinds =
        {
            typeof(LocalPersistenceAttribute), typeof(MachinePersistenceAttribute), typeof(UserPersistenceAttribute)
        };

        private readonly List<IOptionsExtension> m_extensions = new List<IOptionsExtension>();

        public IWorkspace Workspace { get; private set; }

        public IOptionsExtension this[string internalName] => m_extensions.FirstOrDefault(x => x.InternalName == internalName);

        public void Add(IOptionsExtension extension)
        {
            m_extensions.Add(extension);
            if (extension is OptionsExtension optionsExtension)
            {
                optionsExtension.Collection = this;
            }
        }

        public virtual void Initialize(IWorkspace workspace)
        {
            Workspace = workspace;
        }

        public abstract string Export(IEnumerable<Type> persistenceAttributes, IEnumerable<IOptionsExtension> extensions);

        public abstract IImportOutcome Import(string xml, IEnumerable<Type> persistenceAttributes, IEnumerable<IOptionsExtension> extensions, out string log);

        public virtual void Save()
        {
            foreach (var extension in m_extensions)
            {
                Save(extension);
            }
        }

        /// <summary>
        /// Reads back what was saved, persistence kind by kind.
        /// </summary>
        public void LoadOptions()
        {
            foreach (var extension in m_extensions)
            {
                foreach (var kind in s_persistenceKinds)
                {
                    string file = GetFile(kind, extension);
                    if (file == null || !File.Exists(file))
                        continue;

                    object saved;
                    using (var reader = new StreamReader(file))
                    {
                        saved = CreateSerializer(extension.GetType(), kind).Deserialize(reader);
                    }

                    foreach (var property in extension.GetType().GetProperties().Where(x => PersistenceHelper.IsPersisted(x, new[] { kind })))
                    {
                        property.SetValue(extension, property.GetValue(saved, null), null);
                    }
                }
            }
        }

        public IEnumerator<IOptionsExtension> GetEnumerator() => m_extensions.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The folder of a persistence kind; user options are kept in the directory, not in a folder.
        /// </summary>
        protected static string GetPersistenceAttributeFolder(Type persistenceAttribute)
        {
            if (persistenceAttribute == typeof(LocalPersistenceAttribute))
                return Path.Combine(Define.Product.LocalApplicationData, "Options");

            if (persistenceAttribute == typeof(MachinePersistenceAttribute))
                return Path.Combine(Define.Product.MachineApplicationData, "Options");

            return null;
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        internal void Save(IOptionsExtension extension)
        {
            foreach (var kind in s_persistenceKinds)
            {
                string file = GetFile(kind, extension);
                if (file == null || extension.GetType().GetConstructor(Type.EmptyTypes) == null)
                    continue;

                PersistenceHelper.CreateOverridesAttribute(extension.GetType(), new List<Type> { kind }, out bool noPersistedProperty);
                if (noPersistedProperty)
                    continue;

                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(file));
                using (var writer = new StreamWriter(file))
                {
                    CreateSerializer(extension.GetType(), kind).Serialize(writer, extension);
                }
            }
        }

        private static string GetFile(Type kind, IOptionsExtension extension)
        {
            string folder = GetPersistenceAttributeFolder(kind);
            return string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, extension.InternalName + ".xml");
        }

        private static XmlSerializer CreateSerializer(Type type, Type kind)
        {
            return new XmlSerializer(type, PersistenceHelper.CreateOverridesAttribute(type, new List<Type> { kind }, out _));
        }
    }
}
