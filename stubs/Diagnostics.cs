// Stand-in for the maker's health monitoring, diagnostics, logging, SDK engine, log file, service
// host and prefetch libraries. It is not the real library: it holds only what the workspace calls.
// The health monitoring session traces the communication failures and recoveries of the providers
// registered with it.
using System;
using System.Collections.Generic;
using Lantedor.Diagnostics.Performance;
using Lantedor.HealthMonitoring.Providers;
using Lantedor.Synergis.Common.Enumerations;
using Lantedor.Synergis.Common.Interfaces.DatastoreProxy;

namespace Lantedor.HealthMonitoring
{
    public enum EventSourceType
    {
        Client,
        Config
    }

    public class EventSourceInformation
    {
        /// <summary>
        /// No health monitoring interconnect runs here: the observer is not kept.
        /// </summary>
        public EventSourceInformation(EventSourceType type, string machineName, Guid applicationGuid)
        {
        }
    }

    public static class HealthMonitoringContext
    {
        public static EventSourceType? GetSource(ApplicationType applicationType)
        {
            switch (applicationType)
            {
                case ApplicationType.Client:
                    return EventSourceType.Client;
                case ApplicationType.Config:
                    return EventSourceType.Config;
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// Watches the connection of the registered providers.
    /// </summary>
    public class HealthMonitoringSession
    {
        private static readonly Dictionary<Guid, HealthMonitoringSession> s_sessions = new Dictionary<Guid, HealthMonitoringSession>();
        private readonly List<IProxyConnectionStatusProvider> m_providers = new List<IProxyConnectionStatusProvider>();

        public static HealthMonitoringSession SingleInstance { get; } = new HealthMonitoringSession();

        public static HealthMonitoringSession Open(Guid identifier)
        {
            lock (s_sessions)
            {
                if (!s_sessions.TryGetValue(identifier, out HealthMonitoringSession session))
                {
                    s_sessions[identifier] = session = new HealthMonitoringSession();
                }

                return session;
            }
        }

        /// <summary>
        /// The in-memory directory holds no health monitoring policy to apply.
        /// </summary>
        public void ApplyPolicy(IDatastoreProxy proxy)
        {
        }

        public void Register(IProxyConnectionStatusProvider provider, int priority)
        {
            m_providers.Add(provider);
            provider.ProxyCommunicationFailed += OnProxyCommunicationFailed;
            provider.ProxyCommunicationRecovered += OnProxyCommunicationRecovered;
        }

        public void Unregister(IProxyConnectionStatusProvider provider)
        {
            if (m_providers.Remove(provider))
            {
                provider.ProxyCommunicationFailed -= OnProxyCommunicationFailed;
                provider.ProxyCommunicationRecovered -= OnProxyCommunicationRecovered;
            }
        }

        private void OnProxyCommunicationFailed(object sender, ProxyStatusEventArgs e)
        {
            System.Diagnostics.Trace.TraceWarning("Communication with the directory failed ({0} {1} on {2})", e.ApplicationType, e.ApplicationGuid, e.MachineName);
        }

        private void OnProxyCommunicationRecovered(object sender, EventArgs e)
        {
            System.Diagnostics.Trace.TraceInformation("Communication with the directory recovered");
        }
    }
}

namespace Lantedor.HealthMonitoring.Providers
{
    public interface IProxyConnectionStatusProvider
    {
        event EventHandler<ProxyStatusEventArgs> ProxyLoggedOff;

        event EventHandler<ProxyStatusEventArgs> ProxyLoggedOn;

        event EventHandler<ProxyStatusEventArgs> ProxyCommunicationFailed;

        event EventHandler ProxyCommunicationRecovered;
    }

    public class ProxyStatusEventArgs : EventArgs
    {
        public ProxyStatusEventArgs(ApplicationType applicationType, Guid applicationGuid, string machineName, EventSourceInformation observer)
        {
            ApplicationType = applicationType;
            ApplicationGuid = applicationGuid;
            MachineName = machineName;
        }

        public ApplicationType ApplicationType { get; private set; }

        public Guid ApplicationGuid { get; private set; }

        public string MachineName { get; private set; }
    }

    /// <summary>
    /// The directory's time; the in-memory directory runs on this machine's clock.
    /// </summary>
    public class ProxyBasedReferenceTimeProvider : IReferenceTimeProvider
    {
        public ProxyBasedReferenceTimeProvider(IDatastoreProxy proxy)
        {
        }

        public DateTime GetReferenceTime()
        {
            return DateTime.UtcNow;
        }
    }
}

namespace Lantedor.Diagnostics.Performance
{
    public interface IReferenceTimeProvider
    {
        DateTime GetReferenceTime();
    }

    public static class ProcessWellnessMonitor
    {
        private static IReferenceTimeProvider s_provider;

        public static TimeSpan LatestReferenceTimeDrift => s_provider == null ? TimeSpan.Zero : s_provider.GetReferenceTime() - DateTime.UtcNow;

        public static void EnableTimeDriftChecking(IReferenceTimeProvider provider)
        {
            s_provider = provider;
        }
    }
}

namespace Lantedor.Diagnostics.Logging
{
    [AttributeUsage(AttributeTargets.Method)]
    public class DebugMethodAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class UserCommandAttribute : Attribute
    {
        public UserCommandAttribute(string category)
        {
            Category = category;
        }

        public string Category { get; private set; }
    }

    public class DebugMethodAttributeWrapper<T>
    {
        public DebugMethodAttributeWrapper(Func<T, string> displayName, Func<T, string> description, Func<T, bool> isHidden, Func<T, bool> isSecured)
        {
        }
    }

    public class UserCommandAttributeWrapper<T>
    {
        public UserCommandAttributeWrapper(Func<T, string> category)
        {
        }
    }

    /// <summary>
    /// No debug console lists debug methods and user commands here: registrations are not kept.
    /// </summary>
    public static class DebugMethodHelper
    {
        public static void RegisterDebugMethodAttribute<T>(Type attributeType, DebugMethodAttributeWrapper<T> wrapper)
        {
        }

        public static void RegisterUserCommandAttribute<T>(Type attributeType, UserCommandAttributeWrapper<T> wrapper)
        {
        }
    }

    public class Logger
    {
        private readonly string m_name;

        public Logger(string name)
        {
            m_name = name;
        }

        public void TraceDebug(string message)
        {
            System.Diagnostics.Trace.WriteLine(message, m_name);
        }
    }
}

namespace Lantedor.Sdk
{
    public interface IEngine
    {
        bool ViewLocalUpdatesAsRemote { get; set; }
    }

    /// <summary>
    /// The SDK engine, on the workspace's proxy.
    /// </summary>
    public class Engine : IEngine
    {
        public Engine(IDatastoreProxy proxy, bool shared, object options)
        {
        }

        public bool ViewLocalUpdatesAsRemote { get; set; }
    }
}

namespace Lantedor.Sdk.Diagnostics.Logging
{
    [AttributeUsage(AttributeTargets.Method)]
    public class DebugMethodAttribute : Attribute
    {
        public string DisplayName { get; set; }

        public string Description { get; set; }

        public bool IsHidden { get; set; }

        public bool IsSecured { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class UserCommandAttribute : Attribute
    {
        public string Category { get; set; }
    }
}

namespace Lantedor.Windows.Data.Diagnostics
{
    public static class ApplicationDiagnostic
    {
        public static void Trace(string message)
        {
            System.Diagnostics.Trace.WriteLine(message);
        }

        public static void Trace(string message, Exception exception)
        {
            System.Diagnostics.Trace.WriteLine(message + ": " + exception);
        }

        public static void EnterScope(string name)
        {
            System.Diagnostics.Trace.WriteLine(name);
            System.Diagnostics.Trace.Indent();
        }

        public static void ExitScope()
        {
            System.Diagnostics.Trace.Unindent();
        }
    }
}

namespace Lantedor.IO
{
    /// <summary>
    /// Extra information written with the application's log. No log file is written here: the
    /// information is not kept.
    /// </summary>
    public static class GlogFile
    {
        public static void AddExtraInformation(string key, string name, string value, string category)
        {
        }

        public static void AddExtraInformation(string key, string name, Func<string> value, string category)
        {
        }

        public static void ClearExtraInformationByKeyPrefix(string prefix)
        {
        }
    }
}

namespace Lantedor.ServiceModel.Publishing.Core
{
    public class ServiceHost
    {
    }
}

namespace Lantedor.ServiceModel.Publishing
{
    public static class GlobalServiceHost
    {
        /// <summary>
        /// No service is published here: the host is not kept.
        /// </summary>
        public static void SetServiceHost(Core.ServiceHost serviceHost)
        {
        }
    }
}

namespace Lantedor.Directory.Proxy.Helpers
{
    public static class PrefetchHelper
    {
        /// <summary>
        /// The in-memory directory holds every entity already: there is nothing to fetch.
        /// </summary>
        public static void PrefetchEntitiesStandard(IDatastoreProxy proxy, Guid applicationGuid)
        {
        }
    }
}

namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>
    /// net48 lacks it: the value is not null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.ReturnValue)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}
