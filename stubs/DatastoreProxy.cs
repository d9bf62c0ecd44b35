// Stand-in for the maker's directory proxy interfaces (proxy, managers, entities, event args and
// workflows). It is not the real library: it declares only what the workspace calls.
using System;
using System.Collections.Generic;
using System.Net;
using Lantedor.Sentinel.Common.DataSet.EntityQuery;
using Lantedor.Sentinel.Common.Interfaces.License;
using Lantedor.Sentinel.Common.Interfaces.Privileges;
using Lantedor.Sentinel.Common.Interfaces.ReportQuery;
using Lantedor.Synergis.Common;
using Lantedor.Synergis.Common.Config.Enumerations;
using Lantedor.Synergis.Common.Enumerations;
using Lantedor.Synergis.Common.Interfaces.DatastoreProxy.Entities;
using Lantedor.Synergis.Common.Interfaces.DatastoreProxy.EventArgs;
using Lantedor.Synergis.Common.Interfaces.DatastoreProxy.Workflows;

namespace Lantedor.Synergis.Common.Interfaces.DatastoreProxy
{
    /// <summary>
    /// The connection of an application to the directory.
    /// </summary>
    public interface IDatastoreProxy : IDisposable
    {
        event EventHandler<LoggedOnEventArgs> BeforeLoggedOn;

        event EventHandler<LoggedOnEventArgs> LoggedOn;

        event EventHandler<LoggingOffEventArgs> LoggingOff;

        event EventHandler<LoggedOffEventArgs> LoggedOff;

        IEntityManager EntityManager { get; }

        ISecurityManager SecurityManager { get; }

        ILoginManager Login { get; }

        IWFSdkCertificateManager SdkCertificateManager { get; }

        IWFFileCacheManager FileCacheManager { get; }

        IAuditTrailsManager AuditTrailsManager { get; }

        ApplicationType ApplicationType { get; }

        Guid ApplicationGuid { get; }

        Guid CurrentUserGuid { get; }

        bool IsAdministrator { get; }

        bool PropagateErrors { get; set; }

        bool LogOff();

        void Shutdown(int timeout);
    }

    public interface ITodoRemoveFromProxy
    {
        event EventHandler<LoggedOnEventArgs> LoggedOn;
    }

    public interface IEntityManager
    {
        IBOUser CurrentUser { get; }

        IBOSystemConfiguration SystemConfiguration { get; }

        T GetEntity<T>(Guid entityGuid) where T : class;

        T GetEntity<T>(Guid entityGuid, EntityType type) where T : class;

        T GetEntity<T>(int logicalId, bool query) where T : class;

        T GetEntity<T>(int logicalId, EntityType type, bool query) where T : class;

        IAsyncResult BeginEntityQuery(EntityGuidQuery query);

        IAsyncResult BeginEntityQuery(EntityGuidQuery query, AsyncCallback callback, object state);

        IAsyncResult BeginEntityQuery(EntityTypeQuery query, AsyncCallback callback, object state);

        WFEntityQueryResult EndEntityQuery(IAsyncResult result);

        string GetDebugDisplayForEntity(Guid entityGuid, bool detailed);

        bool UpdateDS(out SystemError error);

        bool SafeUpdateDS(out SystemError error);
    }

    public interface ISecurityManager
    {
        bool IsPrivilegeGranted(Privilege privilege);

        bool IsPrivilegeGranted(Privilege privilege, Guid userGuid, Guid entityGuid);

        bool AreAccessLevelsOnLoggedOnUserSufficient(EntityAccessLevel accessLevel, Guid entityGuid);

        bool AreAccessLevelsOnLoggedOnUserSufficient(ReportQueryType queryType);

        bool AreAccessLevelsOnLoggedOnUserSufficient(ActionType actionType);

        bool AreAccessLevelsOnLoggedOnUserSufficient(Guid entityGuid, ActionType actionType);

        bool HasAccess(EntityAccessLevel accessLevel, EntityType type);

        bool IsEntityTypeDisplayed(EntityType type);

        ICollection<Guid> GetAllPartitions(Privilege privilege);

        PrivilegeInfo GetPrivilegeInfo(Privilege privilege);
    }

    public interface ILoginManager
    {
        bool IsLoggedOn { get; }

        string ActualDirectoryEndpoint { get; }

        Guid ConnectedServerId { get; }

        Version ConnectedServerVersion { get; }

        object UserCredentials { get; }

        TimeSpan LogonTimeout { get; set; }

        bool ReconnectOnUnexpectedLogOff { get; set; }
    }

    public interface IAuditTrailsManager
    {
        IEnumerable<IAuditFormatter> AuditFormatters { get; }
    }
}

namespace Lantedor.Synergis.Common.Interfaces.DatastoreProxy.EventArgs
{
    public class LoggedOnEventArgs : System.EventArgs
    {
    }

    public class LoggingOffEventArgs : System.EventArgs
    {
    }

    public class LoggedOffEventArgs : System.EventArgs
    {
    }
}

namespace Lantedor.Synergis.Common.Interfaces.DatastoreProxy.Entities
{
    public interface IBOEntity
    {
        Guid EntityGuid { get; }

        string Name { get; }

        EntityType Type { get; }
    }

    public interface IBOUser : IBOEntity
    {
        bool IsOptionsAlreadyImported { get; set; }
    }

    public interface IBOOwners
    {
        Guid MasterApplication { get; }
    }

    public interface IBOMonitor : IBOEntity
    {
        int LogicalID { get; }

        IBOOwners Owners { get; }
    }

    public interface IBOSequence : IBOEntity
    {
    }

    public interface IBOTilePlugin : IBOEntity
    {
    }

    public interface IBOSystemConfiguration : IBOEntity
    {
        ITLicenseInfo License { get; }

        Guid LocalNetwork { get; }

        IEnumerable<IPEndPoint> LocatorEndPoints { get; }

        CustomEntityTypeDescriptor GetCustomEntityTypeDescriptor(Guid subType);
    }
}

namespace Lantedor.Synergis.Common.Interfaces.DatastoreProxy.Workflows
{
    public enum SdkCertificateRegistrationError
    {
        Success,
        TypeNullException,
        CertificateNotFound
    }

    public interface IWFSdkCertificateManager
    {
        SdkCertificateRegistrationError ValidateCertificate(Type type);

        SdkCertificateRegistrationError RegisterCertificate(Type type);

        void UnRegisterCertificate(Type type);
    }

    public interface IWFFileCacheManager
    {
        void SetTilePluginDownloadCallback(EventHandler<TilePluginDownloadEventArgs> callback);
    }

    public class TilePluginDownloadEventArgs : System.EventArgs
    {
        public TilePluginDownloadEventArgs(Guid entityId)
        {
            EntityId = entityId;
        }

        public bool Cancel { get; set; }

        public Guid EntityId { get; private set; }
    }
}
