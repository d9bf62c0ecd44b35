// Stand-in for the maker's Sentinel libraries (entity queries, licence info, pages, report and
// privilege attributes, services and string tables). It is not the real library: it holds only
// what the workspace calls. The string tables return a neutral token made from the id.
using System;
using System.Collections.Generic;
using Lantedor.Synergis.Common.Enumerations;
using Lantedor.Synergis.Routables;

namespace Lantedor.Sentinel.Common.DataSet.EntityQuery
{
    [Flags]
    public enum ValidFlags
    {
        None = 0,
        Property = 1,
        RelationshipCollectionContent = 2,
        DynamicProperties = 4,
        Names = 8,
        Name = 16
    }

    /// <summary>
    /// A query for given entities.
    /// </summary>
    public class EntityGuidQuery
    {
        public List<Guid> Guids { get; } = new List<Guid>();

        public void AddQuery(Guid entityGuid, EntityType type, ValidFlags flags)
        {
            Guids.Add(entityGuid);
        }
    }

    /// <summary>
    /// A query for every entity of given types.
    /// </summary>
    public class EntityTypeQuery
    {
        public List<EntityType> QueryTypeData { get; } = new List<EntityType>();
    }

    public class WFEntityQueryResult
    {
        public WFEntityQueryResult(IEnumerable<Guid> results)
        {
            Results = results;
        }

        public IEnumerable<Guid> Results { get; private set; }
    }
}

namespace Lantedor.Sentinel.Common.Interfaces.License
{
    public interface ITLicenseInfo
    {
        bool UseCustomBranding { get; }
    }
}

namespace Lantedor.Sentinel.Common.Interfaces.Pages
{
    public interface ICustomPage
    {
        Type TaskType { get; }
    }
}

namespace Lantedor.Sentinel.Common.Interfaces.ReportQuery
{
    public interface IAuditFormatter
    {
    }
}

namespace Lantedor.Sentinel.Common.Interfaces.Services
{
    public interface IActionService
    {
        void LaunchAction(Routable action);
    }
}

namespace Lantedor.Sentinel.Common.Interfaces.Privileges
{
    public class PrivilegeInfo
    {
        public bool IsGranted { get; set; }

        public bool IsUndefined { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class AccessReservedToAdminAttribute : Attribute
    {
    }

    /// <summary>
    /// At least one of the privileges (Guid strings) is required.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class AnyRequiredPrivilegesAttribute : Attribute
    {
        public AnyRequiredPrivilegesAttribute(params string[] privileges)
        {
            RequiredPrivileges = Array.ConvertAll(privileges, Guid.Parse);
        }

        public Guid[] RequiredPrivileges { get; private set; }
    }

    /// <summary>
    /// All of the privileges (Guid strings) are required.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class AllRequiredPrivilegesAttribute : Attribute
    {
        public AllRequiredPrivilegesAttribute(params string[] privileges)
        {
            RequiredPrivileges = Array.ConvertAll(privileges, Guid.Parse);
        }

        public Guid[] RequiredPrivileges { get; private set; }
    }

    public static class ReportQueryTypeExtensions
    {
        /// <summary>
        /// The privilege each report query type requires; report modules fill it.
        /// </summary>
        public static Dictionary<ReportQueryType, Privilege> RequiredPrivileges { get; } = new Dictionary<ReportQueryType, Privilege>();

        public static Privilege GetRequiredPrivilege(this ReportQueryType queryType)
        {
            return RequiredPrivileges.TryGetValue(queryType, out Privilege privilege) ? privilege : Privilege.None;
        }
    }
}

namespace Lantedor.Sentinel.Resources
{
    /// <summary>
    /// The language string table: a neutral token made from the id.
    /// </summary>
    public static class TLanguage
    {
        public static string GetString(int id)
        {
            return "#" + id;
        }
    }

    /// <summary>
    /// The trademark string table: a neutral token made from the id.
    /// </summary>
    public static class TTrademark
    {
        public static string GetString(int id)
        {
            return "#TM" + id;
        }
    }
}
