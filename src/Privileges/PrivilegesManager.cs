/*
 * Answers whether the logged-on user may create or view entity types, act on single entities, run
 * report queries and actions, or use extension types. It does this by asking the datastore proxy's
 * security manager, the feature availability manager and attributes declared on types or enum
 * values. Initialize must be called first: it stores the proxy that nearly every check reads, and
 * most methods use it without a null check. Two fixed tables map entity types to the privilege
 * needed to add or view them. Overloads taking a Guid cast it to Privilege, or the reverse, and
 * then call the Privilege version.
 */
using Lantedor.Epsilon.Common.Interfaces.Privileges;
using Lantedor.Sentinel.Common.Interfaces.Privileges;
using Lantedor.Synergis.Common;
using Lantedor.Synergis.Common.Config.Enumerations;
using Lantedor.Synergis.Common.Enumerations;
using Lantedor.Synergis.Common.Interfaces.DatastoreProxy;
using Lantedor.Synergis.Common.Interfaces.DatastoreProxy.Entities;
using Lantedor.Synergis.Windows.Data.Entity;
using Lantedor.Synergis.Windows.Data.FeatureManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Lantedor.Platform.Workspace.Privileges
{
    public class PrivilegesManager : DependencyObject, IPrivilegesManager, IDisposable
    {
        #region Création privilèges

        /// <summary>
        /// Null until Initialize sets it, and it is set only once. Methods without a null check on
        /// it throw if called before Initialize.
        /// </summary>
        private IDatastoreProxy Proxy { get; set; }
        /// <summary>
        /// Types missing from this table need no extra privilege in IsEntityCreationEnabled.
        /// Several LPR rule types share one entry, so a single privilege lets the user add all of
        /// them.
        /// </summary>
        private readonly Dictionary<EntityType, Privilege> m_entityCreationPrivilegeDictionary;

        /// <summary>
        /// Same lookup rule as the creation table, but used by IsEntityVisibilityEnabled. It also
        /// lists types, such as Camera, Patroller and Visitor, that have no creation entry.
        /// </summary>
        private readonly Dictionary<EntityType, Privilege> m_entityVisibilityPrivilegeDictionary;

        private Dictionary<EntityType, Privilege> EntityCreationPrivilegeDictionary
        {
            get { return m_entityCreationPrivilegeDictionary; }
        }

        private Dictionary<EntityType, Privilege> EntityVisibilityPrivilegeDictionary
        {
            get { return m_entityVisibilityPrivilegeDictionary; }
        }

        public PrivilegesManager()
        {
            m_entityCreationPrivilegeDictionary = new Dictionary<EntityType, Privilege>()
            {
                { EntityType.AccessControlUnit, Privilege.AddAccessControlUnits },
                { EntityType.AccessRule, Privilege.AddAccessRules },
                { EntityType.Alarm, Privilege.AddAlarms },
                { EntityType.AlarmMonitor, Privilege.AddMonitorGroups },
                { EntityType.Area, Privilege.AddAreas },
                { EntityType.Asset, Privilege.AddAssets },
                { EntityType.BadgeTemplate, Privilege.AddBadgeTemplates },
                { EntityType.Cardholder, Privilege.AddCardholders },
                { EntityType.CardholderGroup, Privilege.AddCardholderGroups },
                { EntityType.CashRegister, Privilege.AddCashRegisters },
                { EntityType.Credential, Privilege.AddCredentials },
                { EntityType.Door, Privilege.AddDoors },
                { EntityType.Elevator, Privilege.AddElevators },
                { EntityType.IntrusionArea, Privilege.AddIntrusionDetectionAreas },
                { EntityType.IntrusionUnit, Privilege.AddIntrusionDetectionUnits },
                { EntityType.LprDenied, Privilege.AddLprRules },
                { EntityType.LprStolen, Privilege.AddLprRules },
                { EntityType.LprExpiredCredential, Privilege.AddLprRules },
                { EntityType.LprSoonToExpireCredential, Privilege.AddLprRules },
                { EntityType.LprUnknown, Privilege.AddLprRules },
                { EntityType.LprUnit, Privilege.AddLprUnits },
                { EntityType.Macro, Privilege.ExecuteMacros },
                { EntityType.MapPlugin, Privilege.AddTilePlugins },
                { EntityType.OutputBehavior, Privilege.AddOutputBehaviors },
                { EntityType.Plate, Privilege.AddLprRules },
                { EntityType.Schedule, Privilege.AddSchedules },
                { EntityType.ScheduledTask, Privilege.AddScheduledTasks },
                { EntityType.CameraSequence, Privilege.AddCameraSequences },
                { EntityType.Task, Privilege.AddPublicTasks },
                { EntityType.VideoUnit, Privilege.AddVideoUnits },
                { EntityType.Zone, Privilege.AddZones },
                { EntityType.ParkingZone, Privilege.AddParkingZones },
                { EntityType.ParkingZoneRule, Privilege.AddParkingZoneRules },
            };

            m_entityVisibilityPrivilegeDictionary = new Dictionary<EntityType, Privilege>()
            {
                { EntityType.AccessControlUnit, Privilege.ViewAccessControlUnits },
                { EntityType.AccessRule, Privilege.ViewAccessRules },
                { EntityType.Alarm, Privilege.ViewAlarms },
                { EntityType.AlarmMonitor, Privilege.ViewMonitorGroups },
                { EntityType.Area, Privilege.ViewAreas },
                { EntityType.Asset, Privilege.ViewAssets },
                { EntityType.BadgeTemplate, Privilege.ViewBadgeTemplates },
                { EntityType.Camera, Privilege.ViewCameras },
                { EntityType.AnalogMonitor, Privilege.ViewAnalogMonitors },
                { EntityType.Cardholder, Privilege.ViewCardholders },
                { EntityType.CardholderGroup, Privilege.ViewCardholderGroups },
                { EntityType.CashRegister, Privilege.ViewCashRegisters },
                { EntityType.Credential, Privilege.ViewCredentials },
                { EntityType.Door, Privilege.ViewDoors },
                { EntityType.Elevator, Privilege.ViewElevators },
                { EntityType.IntrusionArea, Privilege.ViewIntrusionAreas },
                { EntityType.IntrusionUnit, Privilege.ViewIntrusionUnits },
                { EntityType.LprDenied, Privilege.ViewLprRules },
                { EntityType.LprStolen, Privilege.ViewLprRules },
                { EntityType.LprExpiredCredential, Privilege.ViewLprRules },
                { EntityType.LprSoonToExpireCredential, Privilege.ViewLprRules },
                { EntityType.LprUnknown, Privilege.ViewLprRules },
                { EntityType.LprUnit, Privilege.ViewLprUnits },
                { EntityType.Macro, Privilege.ExecuteMacros },
                { EntityType.MapPlugin, Privilege.ViewMaps },
                { EntityType.OutputBehavior, Privilege.ViewOutputBehaviors },
                { EntityType.Patroller, Privilege.ViewPatrollers },
                { EntityType.Plate, Privilege.ViewLprRules },
                { EntityType.Schedule, Privilege.ViewSchedules },
                { EntityType.ScheduledTask, Privilege.ViewScheduledTasks },
                { EntityType.CameraSequence, Privilege.ViewCameraSequence },
                { EntityType.Task, Privilege.ViewUserTasks },
                { EntityType.VideoUnit, Privilege.ViewVideoUnits },
                { EntityType.Visitor, Privilege.ViewVisitors },
                { EntityType.Zone, Privilege.ViewZones },
                { EntityType.ParkingZone, Privilege.ViewParkingZones },
                { EntityType.ParkingZoneRule, Privilege.ViewParkingZoneRules },
            };
        }

        #endregion Création privilèges

        /// <summary>
        /// Null before Initialize. HasPrivilege(Guid, Guid) treats a null user as having no
        /// privilege.
        /// </summary>
        private IBOUser CurrentUser
        {
            get
            {
                if (Proxy != null)
                    return Proxy.EntityManager.CurrentUser;
                return null;
            }
        }

        public bool IsInitialized { get; private set; }

        /// <summary>
        /// The one-time check tests Proxy rather than IsInitialized. A second call with a non-null
        /// proxy already set throws, even if it passes the same proxy.
        /// </summary>
        public void Initialize(IDatastoreProxy proxy)
        {
            if (Proxy != null)
                throw new Exception("The privileges manager has already been initialized");
            Proxy = proxy;
            IsInitialized = true;
        }

        public bool GetAccessLevelOnEntityType(EntityAccessLevel accessLevel, EntityType entityType, out Guid requiredPrivilege)
        {
            // On a false result the out value is Privilege.None cast to Guid, so callers must
            // check the bool before using the Guid.
            bool result = GetAccessLevelOnEntityType(accessLevel, entityType, out Privilege privilege);
            requiredPrivilege = (Guid)privilege;
            return result;
        }

        public Privilege GetAccessLevelOnEntityType(EntityAccessLevel accessLevel, EntityType entityType)
        {
            // The bool result is dropped, so a type with no matching rule yields Privilege.None.
            GetAccessLevelOnEntityType(accessLevel, entityType, out Privilege privilege);
            return privilege;
        }

        public bool GetAccessLevelOnEntityType(EntityAccessLevel accessLevel, EntityType entityType, out Privilege requiredPrivilege)
        {
            return GetAccessLevelOnEntityType(accessLevel, new EntityTypeData(entityType), out requiredPrivilege);
        }

        /// <summary>
        /// Custom entity types are resolved through their configured descriptor and always succeed.
        /// Other types are matched against EntityTypeAccessAttribute entries read from their enum
        /// value. The first entry whose access level matches wins. If nothing matches, the method
        /// returns false and the privilege stays None.
        /// </summary>
        public bool GetAccessLevelOnEntityType(
            EntityAccessLevel accessLevel,
            EntityTypeData entityType,
            out Privilege requiredPrivilege)
        {
            // Sets the out value up front so the no-match path returns None without a separate
            // assignment.
            requiredPrivilege = Privilege.None;

            // Custom entity type
            if (entityType.Type == EntityType.CustomEntity)
            {
                // Falls back to the default descriptor, so an unknown SubTypeGuid still yields a
                // privilege and a true result rather than a null reference.
                CustomEntityTypeDescriptor descriptor =
                    Proxy.EntityManager.SystemConfiguration.GetCustomEntityTypeDescriptor(entityType.SubTypeGuid) ??
                        CustomEntityTypeDescriptor.Default;

                requiredPrivilege = descriptor.GetAccessPrivilege(accessLevel);
                return true;
            }

            // Hard coded entity type
            foreach (var attribute in entityType.Type.GetFieldAttributes<EntityTypeAccessAttribute>())
            {
                if (attribute.AccessLevel == accessLevel)
                {
                    requiredPrivilege = attribute.RequiredPrivilege;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets all the partition Guids where the current user has access to the given privilege.
        /// </summary>
        /// <param name="privilege">Privilege to check.</param>
        /// <param name="partitions">Partition where the current user has any privilege.</param>
        /// <returns>Is the user has at least access to one privilege.</returns>
        public bool GetPartitionsWithPrivilege(Guid privilege, out ICollection<Guid> partitions)
        {
            // Requires an initialized proxy. The result is true as soon as one partition grants
            // the privilege.
            partitions = Proxy.SecurityManager.GetAllPartitions((Privilege)privilege);
            return partitions.Count > 0;
        }

        /// <summary>
        /// Gets all the partition Guids where the current user has access to the given privilege.
        /// </summary>
        /// <param name="privilege">Privilege to check.</param>
        /// <param name="partitions">Partition where the current user has any privilege.</param>
        /// <returns>Is the user has at least access to one privilege.</returns>
        public bool GetPartitionsWithPrivilege(Privilege privilege, out ICollection<Guid> partitions)
        {
            return GetPartitionsWithPrivilege(privilege.Id, out partitions);
        }

        /// <summary>
        /// Returns false when there is no proxy or no one is logged on. A directly granted
        /// privilege returns true. If the privilege is undefined for the user, and its definition
        /// is of type AnyPartition, it counts when at least one partition grants it. For example,
        /// an undefined AnyPartition privilege granted in 1 partition gives Count 1 and returns
        /// true. Any other undefined or denied privilege returns false.
        /// </summary>
        public bool HasPrivilege(Privilege privilege)
        {
            if (Proxy != null && Proxy.Login.IsLoggedOn)
            {
                PrivilegeInfo info = Proxy.SecurityManager.GetPrivilegeInfo(privilege);

                if (info.IsGranted)
                    return true;

                // The privilege is not defined, but we check for privilege that can apply to any partition.
                if (info.IsUndefined &&
                    Lantedor.Platform.Security.Privileges.PrivilegeParser.AllPrivilegeDefinitions != null &&
                    Lantedor.Platform.Security.Privileges.PrivilegeParser.AllPrivilegeDefinitions.ContainsKey(privilege) &&
                    Lantedor.Platform.Security.Privileges.PrivilegeParser.AllPrivilegeDefinitions[privilege].Type == Lantedor.Platform.Security.Privileges.PrivilegeType.AnyPartition)
                {
                    // Only the count matters here, so the partition list is discarded.
                    return GetPartitionsWithPrivilege(privilege, out _);
                }
            }
            return false;
        }

        public bool HasPrivilege(Guid privilege)
        {
            return HasPrivilege((Privilege)privilege);
        }

        public bool HasPrivilege(Guid entityGuid, Guid privilege)
        {
            // Unlike most other checks, this one tests both the proxy and the user for null and
            // returns false instead of throwing.
            if (Proxy == null || CurrentUser == null)
                return false;

            // Asks about this user on this specific entity, so the grant can differ from the
            // global answer of HasPrivilege(Privilege).
            return Proxy.SecurityManager.IsPrivilegeGranted((Privilege)privilege, CurrentUser.EntityGuid, entityGuid);
        }

        public bool HasPrivilege(Guid entityGuid, Privilege privilege)
        {
            return HasPrivilege(entityGuid, privilege.Id);
        }

        /// <summary>
        /// Delegates the whole access-level decision to the security manager for the logged-on
        /// user. There is no null guard on Proxy.
        /// </summary>
        public bool HasPrivilege(Guid entityGuid, EntityAccessLevel accessLevel)
        {
            return Proxy.SecurityManager.AreAccessLevelsOnLoggedOnUserSufficient(accessLevel, entityGuid);
        }

        /// <summary>
        /// Checks feature availability before access levels. If the query's privilege is tied to
        /// feature ids that are not available, the answer is false whatever the user's access
        /// levels. A query whose privilege is None skips the feature check and goes straight to the
        /// access-level test.
        /// </summary>
        public bool HasPrivilege(ReportQueryType queryType)
        {
            Privilege privilege = queryType.GetRequiredPrivilege();
            if (privilege != Privilege.None)
            {
                Dictionary<Privilege, Guid[]> allFeatures = Privilege.GetFeaturesId();
                if (allFeatures.ContainsKey(privilege) && !FeatureAvailabilityManager.Instance.IsAvailable(allFeatures[privilege]))
                    return false;
            }

            return Proxy.SecurityManager.AreAccessLevelsOnLoggedOnUserSufficient(queryType);
        }

        public bool HasPrivilege(ActionType actionType)
        {
            return Proxy.SecurityManager.AreAccessLevelsOnLoggedOnUserSufficient(actionType);
        }

        public bool HasPrivilege(Guid entityGuid, ActionType actionType)
        {
            return Proxy.SecurityManager.AreAccessLevelsOnLoggedOnUserSufficient(entityGuid, actionType);
        }

        /// <summary>
        /// All stops at the first privilege not held. An empty argument list returns true.
        /// </summary>
        public bool HasPrivileges(params Privilege[] privileges)
        {
            return privileges.All(HasPrivilege);
        }

        /// <summary>
        /// A descriptor whose Add privilege is None puts no restriction on creation, so the method
        /// returns true. Otherwise it uses HasPrivilege, including its AnyPartition fallback.
        /// </summary>
        public bool IsCustomEntityCreationEnabled(Guid type)
        {
            CustomEntityTypeDescriptor descriptor =
                Proxy.EntityManager.SystemConfiguration.GetCustomEntityTypeDescriptor(type) ??
                    CustomEntityTypeDescriptor.Default;

            Privilege privilege = descriptor.GetAccessPrivilege(EntityAccessLevel.Add);

            if (privilege == Privilege.None)
            {
                return true;
            }

            return HasPrivilege(privilege);
        }

        /// <summary>
        /// Checks run in order: the security manager's Add access for the type, then a fixed list
        /// of types that can never be created here, then the creation table. For example, Door
        /// needs AddDoors. Patroller is not in the table, so it passes once Add access is granted.
        /// </summary>
        public bool IsEntityCreationEnabled(EntityType type)
        {
            if (!Proxy.SecurityManager.HasAccess(EntityAccessLevel.Add, type))
                return false;

            switch (type)
            {
                case EntityType.Unknown:
                case EntityType.Partition:
                case EntityType.Camera:
                case EntityType.Task:
                case EntityType.CashRegister:
                    return false;
            }

            return !EntityCreationPrivilegeDictionary.TryGetValue(type, out Privilege privilege) || HasPrivilege(privilege);
        }

        /// <summary>
        /// Same order as creation without the exclusion list. For example, Visitor needs
        /// ViewVisitors, while a type not in the table only needs View access.
        /// </summary>
        public bool IsEntityVisibilityEnabled(EntityType type)
        {
            if (!Proxy.SecurityManager.HasAccess(EntityAccessLevel.View, type))
                return false;

            return !EntityVisibilityPrivilegeDictionary.TryGetValue(type, out Privilege privilege) || HasPrivilege(privilege);
        }

        public bool IsCustomEntityVisibilityEnabled(Guid type)
        {
            CustomEntityTypeDescriptor descriptor =
                Proxy.EntityManager.SystemConfiguration.GetCustomEntityTypeDescriptor(type) ??
                    CustomEntityTypeDescriptor.Default;

            Privilege privilege = descriptor.GetAccessPrivilege(EntityAccessLevel.View);

            if (privilege == Privilege.None)
                return true;

            // Reads IsGranted directly rather than calling HasPrivilege. The logged-on check and
            // the AnyPartition partition fallback therefore do not apply to custom entity
            // visibility.
            return Proxy.SecurityManager.GetPrivilegeInfo(privilege).IsGranted;
        }

        /// <summary>
        /// Filter the received types by using the privileges filter on them and the admin flag.
        /// </summary>
        public IEnumerable<Type> GetTypesAllowedByPrivileges(IEnumerable<Type> allExtensionTypes)
        {
            // Where is deferred, so each type is checked when the result is enumerated, using the
            // privileges held at that moment.
            return allExtensionTypes.Where(IsTypeAllowedByPrivileges);
        }

        /// <summary>
        /// Check if the type is authorized to be used by the user privileges.
        /// </summary>
        /// <param name="type">type to be checked</param>
        /// <returns>If true all the privileges for this type are respected</returns>
        public bool IsTypeAllowedByPrivileges(Type type)
        {
            // Inherited attributes count, so a derived type is restricted by attributes declared
            // on its base classes.
            AccessReservedToAdminAttribute adminAttribute =
                type.GetCustomAttribute<AccessReservedToAdminAttribute>(true);

            if (adminAttribute != null && !Proxy.IsAdministrator)
                return false;

            var anyRequiredPrivilegesAttribute = type.GetCustomAttribute<AnyRequiredPrivilegesAttribute>(true);
            // A type with this attribute but an empty RequiredPrivileges list is rejected, because
            // Any on an empty sequence is false.
            if (anyRequiredPrivilegesAttribute != null && !anyRequiredPrivilegesAttribute.RequiredPrivileges.Any(HasPrivilege))
            {
                return false;
            }
            var allRequiredPrivilegesAttribute = type.GetCustomAttribute<AllRequiredPrivilegesAttribute>(true);
            // An empty list here passes, because All on an empty sequence is true.
            if (allRequiredPrivilegesAttribute != null && !allRequiredPrivilegesAttribute.RequiredPrivileges.All(HasPrivilege))
            {
                return false;
            }

            EntityTypeAvailabilityAttribute availabilityAttribute =
                type.GetCustomAttribute<EntityTypeAvailabilityAttribute>(true);
            // Hides the type when the entity type it depends on is not displayed for the user.
            if (availabilityAttribute != null && !Proxy.SecurityManager.IsEntityTypeDisplayed(
                availabilityAttribute.EntityType))
                return false;

            // Several feature attributes may be stacked on one type. Every one of them must report
            // its features as available for the type to be allowed.
            IEnumerable<FeatureAvailabilityAttribute> requiredFeaturesAttribute =
                type.GetCustomAttributes<FeatureAvailabilityAttribute>(true);
            if (requiredFeaturesAttribute != null)
            {
                foreach (FeatureAvailabilityAttribute attribute in requiredFeaturesAttribute)
                {
                    if (!FeatureAvailabilityManager.Instance.IsAvailable(attribute.Features))
                        return false;
                }
            }

            return true;
        }

        #region IDisposable Members

        /// <summary>
        /// Holds nothing to release, so disposing has no effect.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion IDisposable Members
    }
}
