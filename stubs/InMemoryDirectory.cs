// Stand-in for the directory server and the maker's proxy to it: an in-memory directory. It is not
// the real proxy. Entities are kept by Guid and by logical id; log-on and log-off raise
// BeforeLoggedOn, LoggedOn, LoggingOff and LoggedOff in that order; the security manager grants
// the logged-on administrator every privilege and answers other users from what was granted to
// it; queries complete through their callbacks; updates report the SystemError they are told to
// fail with; launched actions are kept for their recipients, as no server passes them on. The SDK
// certificate manager refuses every certificate.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Lantedor.Sentinel.Common.DataSet.EntityQuery;
using Lantedor.Sentinel.Common.Interfaces.License;
using Lantedor.Sentinel.Common.Interfaces.Privileges;
using Lantedor.Sentinel.Common.Interfaces.ReportQuery;
using Lantedor.Sentinel.Common.Interfaces.Services;
using Lantedor.Synergis.Common;
using Lantedor.Synergis.Common.Config.Enumerations;
using Lantedor.Synergis.Common.Enumerations;
using Lantedor.Synergis.Common.Interfaces.DatastoreProxy;
using Lantedor.Synergis.Common.Interfaces.DatastoreProxy.Entities;
using Lantedor.Synergis.Common.Interfaces.DatastoreProxy.EventArgs;
using Lantedor.Synergis.Common.Interfaces.DatastoreProxy.Workflows;
using Lantedor.Synergis.Routables;

namespace Lantedor.Sentinel.DSProxy
{
    public static class TDSProxy
    {
        /// <summary>
        /// Creates a proxy to an in-memory directory that holds its system configuration.
        /// </summary>
        public static IDatastoreProxy Create(Guid applicationGuid, string applicationName, ApplicationType applicationType,
            string directory, object credentials, object options, bool propagateErrors, bool reconnect)
        {
            return new DatastoreProxy(applicationGuid, applicationType)
            {
                PropagateErrors = propagateErrors,
            };
        }
    }

    public class DirectoryProxyException : Exception
    {
        public DirectoryProxyException(SystemError error)
            : base(error?.ExceptionMessage, error?.Origin)
        {
        }
    }

    /// <summary>
    /// A proxy to an in-memory directory, and the directory's action service.
    /// </summary>
    public class DatastoreProxy : IDatastoreProxy, ITodoRemoveFromProxy, IActionService
    {
        private readonly EntityManager m_entityManager;
        private readonly List<Routable> m_launchedActions = new List<Routable>();
        private readonly SecurityManager m_securityManager;
        private readonly LoginManager m_login = new LoginManager();

        public DatastoreProxy(Guid applicationGuid, ApplicationType applicationType)
        {
            ApplicationGuid = applicationGuid;
            ApplicationType = applicationType;
            m_entityManager = new EntityManager(this);
            m_securityManager = new SecurityManager(this);
            m_entityManager.Add(new BOSystemConfiguration());
        }

        public event EventHandler<LoggedOnEventArgs> BeforeLoggedOn;

        public event EventHandler<LoggedOnEventArgs> LoggedOn;

        public event EventHandler<LoggingOffEventArgs> LoggingOff;

        public event EventHandler<LoggedOffEventArgs> LoggedOff;

        public IEntityManager EntityManager => m_entityManager;

        /// <summary>
        /// The entities of the directory, to add to.
        /// </summary>
        public EntityManager Entities => m_entityManager;

        public ISecurityManager SecurityManager => m_securityManager;

        /// <summary>
        /// What the directory grants the logged-on user, to grant to.
        /// </summary>
        public SecurityManager Security => m_securityManager;

        public ILoginManager Login => m_login;

        public IWFSdkCertificateManager SdkCertificateManager { get; } = new SdkCertificateManager();

        public IWFFileCacheManager FileCacheManager { get; } = new FileCacheManager();

        public IAuditTrailsManager AuditTrailsManager { get; } = new AuditTrailsManager();

        public ApplicationType ApplicationType { get; private set; }

        public Guid ApplicationGuid { get; private set; }

        public Guid CurrentUserGuid { get; private set; }

        public bool IsAdministrator => m_login.IsLoggedOn && CurrentUserGuid == Guids.Administrator;

        public bool PropagateErrors { get; set; }

        /// <summary>
        /// The actions launched to the directory, each for its recipient.
        /// </summary>
        public IReadOnlyList<Routable> LaunchedActions => m_launchedActions;

        /// <summary>
        /// Hands the action to the directory, which keeps it for its recipient.
        /// </summary>
        public void LaunchAction(Routable action)
        {
            m_launchedActions.Add(action);
        }

        /// <summary>
        /// Logs the user on; false when the directory holds no such user.
        /// </summary>
        public bool LogOn(Guid userGuid)
        {
            if (m_login.IsLoggedOn || m_entityManager.GetEntity<IBOUser>(userGuid) == null)
                return false;

            CurrentUserGuid = userGuid;
            BeforeLoggedOn?.Invoke(this, new LoggedOnEventArgs());
            m_login.IsLoggedOn = true;
            LoggedOn?.Invoke(this, new LoggedOnEventArgs());
            return true;
        }

        public bool LogOff()
        {
            if (!m_login.IsLoggedOn)
                return false;

            LoggingOff?.Invoke(this, new LoggingOffEventArgs());
            m_login.IsLoggedOn = false;
            CurrentUserGuid = Guid.Empty;
            LoggedOff?.Invoke(this, new LoggedOffEventArgs());
            return true;
        }

        public void Shutdown(int timeout)
        {
            LogOff();
        }

        public void Dispose()
        {
            LogOff();
        }
    }

    public class LoginManager : ILoginManager
    {
        public bool IsLoggedOn { get; internal set; }

        public string ActualDirectoryEndpoint => IsLoggedOn ? "in-memory" : null;

        public Guid ConnectedServerId { get; } = Guid.NewGuid();

        public Version ConnectedServerVersion => typeof(LoginManager).Assembly.GetName().Version;

        public object UserCredentials => null;

        public TimeSpan LogonTimeout { get; set; }

        public bool ReconnectOnUnexpectedLogOff { get; set; } = true;
    }

    public class EntityManager : IEntityManager
    {
        private readonly DatastoreProxy m_proxy;
        private readonly Dictionary<Guid, BOEntity> m_entities = new Dictionary<Guid, BOEntity>();

        internal EntityManager(DatastoreProxy proxy)
        {
            m_proxy = proxy;
        }

        /// <summary>
        /// When set, updates fail and report this error.
        /// </summary>
        public SystemError UpdateError { get; set; }

        /// <summary>
        /// How many updates were saved.
        /// </summary>
        public int UpdateCount { get; private set; }

        public IBOUser CurrentUser => GetEntity<IBOUser>(m_proxy.CurrentUserGuid);

        public IBOSystemConfiguration SystemConfiguration => GetEntity<IBOSystemConfiguration>(Guids.SystemConfiguration);

        public void Add(BOEntity entity)
        {
            m_entities[entity.EntityGuid] = entity;
        }

        public T GetEntity<T>(Guid entityGuid) where T : class
        {
            m_entities.TryGetValue(entityGuid, out BOEntity entity);
            return entity as T;
        }

        public T GetEntity<T>(Guid entityGuid, EntityType type) where T : class
        {
            var entity = GetEntity<BOEntity>(entityGuid);
            return entity?.Type == type ? entity as T : null;
        }

        public T GetEntity<T>(int logicalId, bool query) where T : class
        {
            return m_entities.Values.FirstOrDefault(x => x.LogicalID == logicalId && x is T) as T;
        }

        public T GetEntity<T>(int logicalId, EntityType type, bool query) where T : class
        {
            return m_entities.Values.FirstOrDefault(x => x.LogicalID == logicalId && x.Type == type && x is T) as T;
        }

        public IAsyncResult BeginEntityQuery(EntityGuidQuery query)
        {
            return BeginEntityQuery(query, null, null);
        }

        public IAsyncResult BeginEntityQuery(EntityGuidQuery query, AsyncCallback callback, object state)
        {
            return Complete(query.Guids.Where(m_entities.ContainsKey), callback, state);
        }

        public IAsyncResult BeginEntityQuery(EntityTypeQuery query, AsyncCallback callback, object state)
        {
            return Complete(m_entities.Values.Where(x => query.QueryTypeData.Contains(x.Type)).Select(x => x.EntityGuid), callback, state);
        }

        public WFEntityQueryResult EndEntityQuery(IAsyncResult result)
        {
            return ((QueryResult)result).Result;
        }

        public string GetDebugDisplayForEntity(Guid entityGuid, bool detailed)
        {
            var entity = GetEntity<BOEntity>(entityGuid);
            if (entity == null)
                return entityGuid.ToString();

            return detailed ? $"{entity.Name} ({entity.Type} {entityGuid})" : entity.Name;
        }

        public bool UpdateDS(out SystemError error)
        {
            error = UpdateError;
            if (error != null)
                return false;

            UpdateCount++;
            return true;
        }

        public bool SafeUpdateDS(out SystemError error)
        {
            return UpdateDS(out error);
        }

        private static IAsyncResult Complete(IEnumerable<Guid> results, AsyncCallback callback, object state)
        {
            var result = new QueryResult(new WFEntityQueryResult(results.ToList()), state);
            callback?.Invoke(result);
            return result;
        }

        private sealed class QueryResult : IAsyncResult
        {
            public QueryResult(WFEntityQueryResult result, object state)
            {
                Result = result;
                AsyncState = state;
            }

            public WFEntityQueryResult Result { get; private set; }

            public object AsyncState { get; private set; }

            public WaitHandle AsyncWaitHandle => new ManualResetEvent(true);

            public bool CompletedSynchronously => true;

            public bool IsCompleted => true;
        }
    }

    /// <summary>
    /// Grants every privilege to the administrator while the administrator is logged on; answers
    /// other users from the privileges, partitions and access levels granted to the logged-on user.
    /// </summary>
    public class SecurityManager : ISecurityManager
    {
        private readonly DatastoreProxy m_proxy;
        private readonly Dictionary<Privilege, bool> m_privileges = new Dictionary<Privilege, bool>();
        private readonly Dictionary<Privilege, HashSet<Guid>> m_partitions = new Dictionary<Privilege, HashSet<Guid>>();
        private readonly HashSet<Tuple<EntityAccessLevel, EntityType>> m_typeAccess = new HashSet<Tuple<EntityAccessLevel, EntityType>>();
        private readonly HashSet<Tuple<EntityAccessLevel, Guid>> m_entityAccess = new HashSet<Tuple<EntityAccessLevel, Guid>>();
        private readonly HashSet<ReportQueryType> m_reports = new HashSet<ReportQueryType>();
        private readonly HashSet<Tuple<Guid, ActionType>> m_actions = new HashSet<Tuple<Guid, ActionType>>();

        internal SecurityManager(DatastoreProxy proxy)
        {
            m_proxy = proxy;
        }

        /// <summary>
        /// Grants or denies a privilege; one never set is undefined.
        /// </summary>
        public void SetPrivilege(Privilege privilege, bool granted)
        {
            m_privileges[privilege] = granted;
        }

        public void GrantInPartition(Privilege privilege, Guid partition)
        {
            if (!m_partitions.TryGetValue(privilege, out HashSet<Guid> partitions))
            {
                m_partitions[privilege] = partitions = new HashSet<Guid>();
            }

            partitions.Add(partition);
        }

        public void GrantAccess(EntityAccessLevel accessLevel, EntityType type)
        {
            m_typeAccess.Add(Tuple.Create(accessLevel, type));
        }

        public void GrantAccess(EntityAccessLevel accessLevel, Guid entityGuid)
        {
            m_entityAccess.Add(Tuple.Create(accessLevel, entityGuid));
        }

        public void GrantAccess(ReportQueryType queryType)
        {
            m_reports.Add(queryType);
        }

        /// <summary>
        /// Grants an action on an entity, or on every entity with Guid.Empty.
        /// </summary>
        public void GrantAccess(Guid entityGuid, ActionType actionType)
        {
            m_actions.Add(Tuple.Create(entityGuid, actionType));
        }

        public bool IsPrivilegeGranted(Privilege privilege)
        {
            return m_proxy.IsAdministrator || (m_privileges.TryGetValue(privilege, out bool granted) && granted);
        }

        public bool IsPrivilegeGranted(Privilege privilege, Guid userGuid, Guid entityGuid)
        {
            return IsPrivilegeGranted(privilege) || GetAllPartitions(privilege).Contains(entityGuid);
        }

        public bool AreAccessLevelsOnLoggedOnUserSufficient(EntityAccessLevel accessLevel, Guid entityGuid)
        {
            return m_entityAccess.Contains(Tuple.Create(accessLevel, entityGuid));
        }

        public bool AreAccessLevelsOnLoggedOnUserSufficient(ReportQueryType queryType)
        {
            return m_reports.Contains(queryType);
        }

        public bool AreAccessLevelsOnLoggedOnUserSufficient(ActionType actionType)
        {
            return m_actions.Contains(Tuple.Create(Guid.Empty, actionType));
        }

        public bool AreAccessLevelsOnLoggedOnUserSufficient(Guid entityGuid, ActionType actionType)
        {
            return AreAccessLevelsOnLoggedOnUserSufficient(actionType) || m_actions.Contains(Tuple.Create(entityGuid, actionType));
        }

        public bool HasAccess(EntityAccessLevel accessLevel, EntityType type)
        {
            return m_typeAccess.Contains(Tuple.Create(accessLevel, type));
        }

        /// <summary>
        /// A type is displayed when it may be viewed.
        /// </summary>
        public bool IsEntityTypeDisplayed(EntityType type)
        {
            return HasAccess(EntityAccessLevel.View, type);
        }

        public ICollection<Guid> GetAllPartitions(Privilege privilege)
        {
            return m_partitions.TryGetValue(privilege, out HashSet<Guid> partitions) ? partitions.ToList() : new List<Guid>();
        }

        public PrivilegeInfo GetPrivilegeInfo(Privilege privilege)
        {
            if (m_proxy.IsAdministrator)
                return new PrivilegeInfo { IsGranted = true };

            bool defined = m_privileges.TryGetValue(privilege, out bool granted);
            return new PrivilegeInfo { IsGranted = granted, IsUndefined = !defined };
        }
    }

    /// <summary>
    /// Refuses every SDK certificate: the licence stays in force.
    /// </summary>
    public class SdkCertificateManager : IWFSdkCertificateManager
    {
        public SdkCertificateRegistrationError ValidateCertificate(Type type)
        {
            return type == null ? SdkCertificateRegistrationError.TypeNullException : SdkCertificateRegistrationError.CertificateNotFound;
        }

        public SdkCertificateRegistrationError RegisterCertificate(Type type)
        {
            return ValidateCertificate(type);
        }

        public void UnRegisterCertificate(Type type)
        {
        }
    }

    public class FileCacheManager : IWFFileCacheManager
    {
        /// <summary>
        /// The in-memory directory serves no tile plugin files, so it never asks.
        /// </summary>
        public void SetTilePluginDownloadCallback(EventHandler<TilePluginDownloadEventArgs> callback)
        {
        }
    }

    public class AuditTrailsManager : IAuditTrailsManager
    {
        public IEnumerable<IAuditFormatter> AuditFormatters { get; } = new List<IAuditFormatter>();
    }

    public class BOEntity : IBOEntity
    {
        public BOEntity(Guid entityGuid, string name, EntityType type)
        {
            EntityGuid = entityGuid;
            Name = name;
            Type = type;
        }

        public Guid EntityGuid { get; private set; }

        public string Name { get; set; }

        public EntityType Type { get; private set; }

        public int LogicalID { get; set; }
    }

    public class BOUser : BOEntity, IBOUser
    {
        public BOUser(Guid entityGuid, string name)
            : base(entityGuid, name, EntityType.User)
        {
        }

        public bool IsOptionsAlreadyImported { get; set; }
    }

    public class BOMonitor : BOEntity, IBOMonitor, IBOOwners
    {
        public BOMonitor(Guid entityGuid, string name, int logicalId, Guid masterApplication)
            : base(entityGuid, name, EntityType.Monitor)
        {
            LogicalID = logicalId;
            MasterApplication = masterApplication;
        }

        public IBOOwners Owners => this;

        public Guid MasterApplication { get; private set; }
    }

    public class BOSystemConfiguration : BOEntity, IBOSystemConfiguration
    {
        public BOSystemConfiguration()
            : base(Guids.SystemConfiguration, "System", EntityType.SystemConfiguration)
        {
        }

        public ITLicenseInfo License { get; set; }

        public Guid LocalNetwork { get; set; }

        public IEnumerable<IPEndPoint> LocatorEndPoints { get; set; } = new List<IPEndPoint>();

        /// <summary>
        /// The custom entity types the system describes, by sub type.
        /// </summary>
        public Dictionary<Guid, CustomEntityTypeDescriptor> CustomEntityTypes { get; } = new Dictionary<Guid, CustomEntityTypeDescriptor>();

        public CustomEntityTypeDescriptor GetCustomEntityTypeDescriptor(Guid subType)
        {
            CustomEntityTypes.TryGetValue(subType, out CustomEntityTypeDescriptor descriptor);
            return descriptor;
        }
    }
}
