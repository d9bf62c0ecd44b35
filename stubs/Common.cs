// Stand-in for the maker's common library (product constants, enumerations, privileges, system
// errors and helpers). It is not the real library: it holds only what the workspace calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Lantedor.Synergis.Common.Config.Enumerations;
using Lantedor.Synergis.Common.Enumerations;

namespace Lantedor.Synergis.Common
{
    /// <summary>
    /// Product constants.
    /// </summary>
    public static class Define
    {
        public static class Product
        {
            public static Version CurrentAssemblyVersion => typeof(Define).Assembly.GetName().Version;

            /// <summary>
            /// Per-user data folder of the product; may be pointed elsewhere (tests do).
            /// </summary>
            public static string LocalApplicationData { get; set; } =
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lantedor");

            /// <summary>
            /// Per-machine data folder of the product; may be pointed elsewhere (tests do).
            /// </summary>
            public static string MachineApplicationData { get; set; } =
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Lantedor");
        }
    }

    /// <summary>
    /// Well-known entity identifiers of a directory.
    /// </summary>
    public static class Guids
    {
        public static readonly Guid SystemConfiguration = new Guid("00000000-0000-0000-0000-000000000001");
        public static readonly Guid Administrator = new Guid("00000000-0000-0000-0000-000000000002");
        public static readonly Guid Administrators = new Guid("00000000-0000-0000-0000-000000000003");
        public static readonly Guid SystemPartition = new Guid("00000000-0000-0000-0000-000000000004");
    }

    /// <summary>
    /// An error reported by the directory.
    /// </summary>
    public class SystemError
    {
        public Exception Origin { get; set; }

        /// <summary>
        /// -1 when no localized message exists.
        /// </summary>
        public int ResourceId { get; set; } = -1;

        public string ExceptionMessage { get; set; }
    }

    public static class EventLauncher
    {
        public static void Fire<T>(EventHandler<T> handler, object sender, T e)
        {
            handler?.Invoke(sender, e);
        }
    }

    /// <summary>
    /// An entity type, with the sub type of custom entities.
    /// </summary>
    public class EntityTypeData
    {
        public EntityTypeData(EntityType type)
        {
            Type = type;
        }

        public EntityType Type { get; private set; }

        public Guid SubTypeGuid { get; set; }
    }

    /// <summary>
    /// Describes a custom entity type: the privileges its access levels require.
    /// </summary>
    public class CustomEntityTypeDescriptor
    {
        /// <summary>
        /// Used for a custom type the system configuration does not describe: it requires nothing.
        /// </summary>
        public static readonly CustomEntityTypeDescriptor Default = new CustomEntityTypeDescriptor(Privilege.None, Privilege.None);

        private readonly Privilege m_addPrivilege;
        private readonly Privilege m_viewPrivilege;

        public CustomEntityTypeDescriptor(Privilege addPrivilege, Privilege viewPrivilege)
        {
            m_addPrivilege = addPrivilege;
            m_viewPrivilege = viewPrivilege;
        }

        public Privilege GetAccessPrivilege(EntityAccessLevel accessLevel)
        {
            return accessLevel == EntityAccessLevel.Add ? m_addPrivilege : m_viewPrivilege;
        }
    }

    /// <summary>
    /// Gives an enumeration value the id of its localized text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumerationAttribute : Attribute
    {
        public EnumerationAttribute(int resourceId)
        {
            ResourceId = resourceId;
        }

        public int ResourceId { get; private set; }
    }

    public static class EnumExtensions
    {
        /// <summary>
        /// Returns the attributes of type T placed on the enumeration value's field.
        /// </summary>
        public static IEnumerable<T> GetFieldAttributes<T>(this Enum value) where T : Attribute
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            return field == null ? Enumerable.Empty<T>() : field.GetCustomAttributes<T>(false);
        }

        /// <summary>
        /// Returns the value's enumeration attribute; a value without one has no text (ResourceId -1).
        /// </summary>
        public static EnumerationAttribute GetEnumerationAttribute(this Enum value)
        {
            return value.GetFieldAttributes<EnumerationAttribute>().FirstOrDefault() ?? new EnumerationAttribute(-1);
        }
    }

    public static class StringBuilderExtensions
    {
        public static StringBuilder AppendLine(this StringBuilder builder, string format, params object[] args)
        {
            return builder.AppendLine(string.Format(format, args));
        }
    }
}

namespace Lantedor.Synergis.Common.Config
{
    public enum SecurityAction
    {
        Ask,
        Allow,
        Deny
    }
}

namespace Lantedor.Synergis.Common.Config.Enumerations
{
    public enum EntityAccessLevel
    {
        View,
        Add
    }
}

namespace Lantedor.Synergis.Common.Enumerations
{
    public enum ApplicationType
    {
        Client,
        Config,
        Workspace
    }

    public enum EntityType
    {
        Unknown,
        AccessControlUnit,
        AccessRule,
        [EntityTypeAccess(EntityAccessLevel.Add, nameof(Privilege.AddAlarms))]
        [EntityTypeAccess(EntityAccessLevel.View, nameof(Privilege.ViewAlarms))]
        Alarm,
        AlarmMonitor,
        AnalogMonitor,
        Area,
        Asset,
        BadgeTemplate,
        Camera,
        CameraSequence,
        Cardholder,
        CardholderGroup,
        CashRegister,
        Credential,
        CustomEntity,
        [EntityTypeAccess(EntityAccessLevel.Add, nameof(Privilege.AddDoors))]
        [EntityTypeAccess(EntityAccessLevel.View, nameof(Privilege.ViewDoors))]
        Door,
        Elevator,
        IntrusionArea,
        IntrusionUnit,
        LprDenied,
        LprExpiredCredential,
        LprSoonToExpireCredential,
        LprStolen,
        LprUnit,
        LprUnknown,
        Macro,
        MapPlugin,
        Monitor,
        OutputBehavior,
        ParkingZone,
        ParkingZoneRule,
        Partition,
        Patroller,
        Plate,
        ProximitySearchSystem,
        Role,
        Schedule,
        ScheduledTask,
        Sequence,
        SystemConfiguration,
        Task,
        User,
        UserGroup,
        VideoUnit,
        Visitor,
        Zone
    }

    public enum ActionType
    {
    }

    public enum ReportQueryType
    {
    }

    /// <summary>
    /// The privilege that an access level on an entity type requires.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class EntityTypeAccessAttribute : Attribute
    {
        private readonly string m_privilegeName;

        public EntityTypeAccessAttribute(EntityAccessLevel accessLevel, string privilegeName)
        {
            AccessLevel = accessLevel;
            m_privilegeName = privilegeName;
        }

        public EntityAccessLevel AccessLevel { get; private set; }

        public Privilege RequiredPrivilege => Privilege.Named(m_privilegeName);
    }

    /// <summary>
    /// A privilege, identified by its Guid. The named privileges take a Guid made from their name.
    /// </summary>
    public struct Privilege : IEquatable<Privilege>
    {
        public static readonly Privilege None = new Privilege(Guid.Empty);
        public static readonly Privilege RemoteSecurityDeskTask = Named(nameof(RemoteSecurityDeskTask));
        public static readonly Privilege ChangeSecurityDeskOptions = Named(nameof(ChangeSecurityDeskOptions));
        public static readonly Privilege ExecuteMacros = Named(nameof(ExecuteMacros));
        public static readonly Privilege AddAccessControlUnits = Named(nameof(AddAccessControlUnits));
        public static readonly Privilege AddAccessRules = Named(nameof(AddAccessRules));
        public static readonly Privilege AddAlarms = Named(nameof(AddAlarms));
        public static readonly Privilege AddAreas = Named(nameof(AddAreas));
        public static readonly Privilege AddAssets = Named(nameof(AddAssets));
        public static readonly Privilege AddBadgeTemplates = Named(nameof(AddBadgeTemplates));
        public static readonly Privilege AddCameraSequences = Named(nameof(AddCameraSequences));
        public static readonly Privilege AddCardholderGroups = Named(nameof(AddCardholderGroups));
        public static readonly Privilege AddCardholders = Named(nameof(AddCardholders));
        public static readonly Privilege AddCashRegisters = Named(nameof(AddCashRegisters));
        public static readonly Privilege AddCredentials = Named(nameof(AddCredentials));
        public static readonly Privilege AddDoors = Named(nameof(AddDoors));
        public static readonly Privilege AddElevators = Named(nameof(AddElevators));
        public static readonly Privilege AddIntrusionDetectionAreas = Named(nameof(AddIntrusionDetectionAreas));
        public static readonly Privilege AddIntrusionDetectionUnits = Named(nameof(AddIntrusionDetectionUnits));
        public static readonly Privilege AddLprRules = Named(nameof(AddLprRules));
        public static readonly Privilege AddLprUnits = Named(nameof(AddLprUnits));
        public static readonly Privilege AddMonitorGroups = Named(nameof(AddMonitorGroups));
        public static readonly Privilege AddOutputBehaviors = Named(nameof(AddOutputBehaviors));
        public static readonly Privilege AddParkingZoneRules = Named(nameof(AddParkingZoneRules));
        public static readonly Privilege AddParkingZones = Named(nameof(AddParkingZones));
        public static readonly Privilege AddPublicTasks = Named(nameof(AddPublicTasks));
        public static readonly Privilege AddScheduledTasks = Named(nameof(AddScheduledTasks));
        public static readonly Privilege AddSchedules = Named(nameof(AddSchedules));
        public static readonly Privilege AddTilePlugins = Named(nameof(AddTilePlugins));
        public static readonly Privilege AddVideoUnits = Named(nameof(AddVideoUnits));
        public static readonly Privilege AddZones = Named(nameof(AddZones));
        public static readonly Privilege ViewAccessControlUnits = Named(nameof(ViewAccessControlUnits));
        public static readonly Privilege ViewAccessRules = Named(nameof(ViewAccessRules));
        public static readonly Privilege ViewAlarms = Named(nameof(ViewAlarms));
        public static readonly Privilege ViewAnalogMonitors = Named(nameof(ViewAnalogMonitors));
        public static readonly Privilege ViewAreas = Named(nameof(ViewAreas));
        public static readonly Privilege ViewAssets = Named(nameof(ViewAssets));
        public static readonly Privilege ViewBadgeTemplates = Named(nameof(ViewBadgeTemplates));
        public static readonly Privilege ViewCameraSequence = Named(nameof(ViewCameraSequence));
        public static readonly Privilege ViewCameras = Named(nameof(ViewCameras));
        public static readonly Privilege ViewCardholderGroups = Named(nameof(ViewCardholderGroups));
        public static readonly Privilege ViewCardholders = Named(nameof(ViewCardholders));
        public static readonly Privilege ViewCashRegisters = Named(nameof(ViewCashRegisters));
        public static readonly Privilege ViewCredentials = Named(nameof(ViewCredentials));
        public static readonly Privilege ViewDoors = Named(nameof(ViewDoors));
        public static readonly Privilege ViewElevators = Named(nameof(ViewElevators));
        public static readonly Privilege ViewIntrusionAreas = Named(nameof(ViewIntrusionAreas));
        public static readonly Privilege ViewIntrusionUnits = Named(nameof(ViewIntrusionUnits));
        public static readonly Privilege ViewLprRules = Named(nameof(ViewLprRules));
        public static readonly Privilege ViewLprUnits = Named(nameof(ViewLprUnits));
        public static readonly Privilege ViewMaps = Named(nameof(ViewMaps));
        public static readonly Privilege ViewMonitorGroups = Named(nameof(ViewMonitorGroups));
        public static readonly Privilege ViewOutputBehaviors = Named(nameof(ViewOutputBehaviors));
        public static readonly Privilege ViewParkingZoneRules = Named(nameof(ViewParkingZoneRules));
        public static readonly Privilege ViewParkingZones = Named(nameof(ViewParkingZones));
        public static readonly Privilege ViewPatrollers = Named(nameof(ViewPatrollers));
        public static readonly Privilege ViewScheduledTasks = Named(nameof(ViewScheduledTasks));
        public static readonly Privilege ViewSchedules = Named(nameof(ViewSchedules));
        public static readonly Privilege ViewUserTasks = Named(nameof(ViewUserTasks));
        public static readonly Privilege ViewVideoUnits = Named(nameof(ViewVideoUnits));
        public static readonly Privilege ViewVisitors = Named(nameof(ViewVisitors));
        public static readonly Privilege ViewZones = Named(nameof(ViewZones));

        public Privilege(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }

        /// <summary>
        /// The privilege whose Guid is made from the given name.
        /// </summary>
        public static Privilege Named(string name)
        {
            using (var md5 = MD5.Create())
            {
                return new Privilege(new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(name))));
            }
        }

        /// <summary>
        /// The feature ids that each privilege needs, as the privilege definitions declare them.
        /// </summary>
        public static Dictionary<Privilege, Guid[]> GetFeaturesId()
        {
            return Platform.Security.Privileges.PrivilegeParser.AllPrivilegeDefinitions
                .Where(x => x.Value.Features.Length > 0)
                .ToDictionary(x => x.Key, x => x.Value.Features);
        }

        public static explicit operator Privilege(Guid id) => new Privilege(id);

        public static implicit operator Guid(Privilege privilege) => privilege.Id;

        public static bool operator ==(Privilege left, Privilege right) => left.Id == right.Id;

        public static bool operator !=(Privilege left, Privilege right) => left.Id != right.Id;

        public bool Equals(Privilege other) => Id == other.Id;

        public override bool Equals(object obj) => obj is Privilege other && Equals(other);

        public override int GetHashCode() => Id.GetHashCode();

        public override string ToString() => Id.ToString();
    }
}
