/*
 * Tests how the privileges manager answers privilege, entity-type, report-query and type-attribute
 * checks from the in-memory directory's security manager. TestWorkspace has already initialized
 * the manager, and the constructor logs on as the ordinary operator, so each test starts logged
 * on. In the cases shown, logging off turns grants back to false, and an administrator logon
 * passes checks the operator fails. Custom privileges are registered through PrivilegeParser from
 * temporary privileges files.
 */
using System;
using System.IO;
using Lantedor.Platform.Security.Privileges;
using Lantedor.Platform.Workspace.Privileges;
using Lantedor.Sentinel.Common.Interfaces.Privileges;
using Lantedor.Sentinel.DSProxy;
using Lantedor.Synergis.Common;
using Lantedor.Synergis.Common.Config.Enumerations;
using Lantedor.Synergis.Common.Enumerations;
using Lantedor.Synergis.Windows.Data.Entity;
using Lantedor.Synergis.Windows.Data.FeatureManager;
using Xunit;

namespace Lantedor.Platform.Workspace.Tests
{
    public class PrivilegesManagerTests
    {
        /// <summary>
        /// Constants, because attribute arguments must be compile-time constants. This lets Define
        /// and the AnyRequired and AllRequired attributes below name the same two custom
        /// privileges.
        /// </summary>
        private const string CustomPrivilege = "3b0c9a4e-1d2f-4e6a-8c7b-000000000001";
        private const string OtherPrivilege = "3b0c9a4e-1d2f-4e6a-8c7b-000000000002";

        private readonly TestWorkspace m_workspace = new TestWorkspace();

        private PrivilegesManager Manager => m_workspace.Privileges;

        private SecurityManager Security => m_workspace.Directory.Security;

        public PrivilegesManagerTests()
        {
            m_workspace.Directory.LogOn(TestWorkspace.User);
        }

        /// <summary>
        /// Appends a custom privilege definition, as a module's privileges file does.
        /// </summary>
        private static Privilege Define(string id, PrivilegeType type, string features = "")
        {
            // AppendCustomPrivileges takes a file path, so the definition is written to a
            // temporary file and deleted once parsed. The returned Privilege is the same id cast
            // back.
            var file = Path.GetTempFileName();
            File.WriteAllText(file, $@"<Privileges><Privilege Id=""{id}"" Type=""{type}"" Features=""{features}"" /></Privileges>");
            PrivilegeParser.AppendCustomPrivileges(file);
            File.Delete(file);
            return (Privilege)Guid.Parse(id);
        }

        [Fact]
        public void HasPrivilegeAnswersFromTheDirectoryWhileLoggedOn()
        {
            Security.SetPrivilege(Privilege.ViewAlarms, true);
            Security.SetPrivilege(Privilege.ViewDoors, false);

            // ViewAlarms is granted and ViewDoors denied. HasPrivileges with nothing to check is
            // true, but asking for both is false because one is missing.
            Assert.True(Manager.HasPrivilege(Privilege.ViewAlarms));
            Assert.False(Manager.HasPrivilege(Privilege.ViewDoors));
            Assert.True(Manager.HasPrivileges());
            Assert.False(Manager.HasPrivileges(Privilege.ViewAlarms, Privilege.ViewDoors));

            m_workspace.Directory.LogOff();
            Assert.False(Manager.HasPrivilege(Privilege.ViewAlarms));
        }

        [Fact]
        public void AdministratorHoldsEveryPrivilegeWhileLoggedOn()
        {
            // ViewDoors is denied first, yet the administrator logon passes both checks; back as
            // the operator, both fail.
            var door = Guid.NewGuid();
            Security.SetPrivilege(Privilege.ViewDoors, false);
            m_workspace.Directory.LogOff();
            m_workspace.Directory.LogOn(Guids.Administrator);

            Assert.True(Manager.HasPrivilege(Privilege.ChangeSecurityDeskOptions));
            Assert.True(Manager.HasPrivilege(door, Privilege.ViewDoors));

            m_workspace.Directory.LogOff();
            m_workspace.Directory.LogOn(TestWorkspace.User);
            Assert.False(Manager.HasPrivilege(Privilege.ChangeSecurityDeskOptions));
            Assert.False(Manager.HasPrivilege(door, Privilege.ViewDoors));
        }

        [Fact]
        public void UndefinedAnyPartitionPrivilegePassesThroughItsPartitions()
        {
            // An AnyPartition privilege with no direct setting counts as held once it is granted
            // in some partition. A Global privilege granted the same way stays unheld.
            var anyPartition = Define(CustomPrivilege, PrivilegeType.AnyPartition);
            var global = Define(OtherPrivilege, PrivilegeType.Global);
            Assert.False(Manager.HasPrivilege(anyPartition));

            Security.GrantInPartition(anyPartition, Guids.SystemPartition);
            Security.GrantInPartition(global, Guids.SystemPartition);

            Assert.True(Manager.HasPrivilege(anyPartition));
            Assert.False(Manager.HasPrivilege(global));

            // A denied privilege never falls back to its partitions.
            Security.SetPrivilege(anyPartition, false);
            Assert.False(Manager.HasPrivilege(anyPartition));
        }

        [Fact]
        public void EntityPrivilegeNeedsAUserThenComesFromTheDirectory()
        {
            var door = Guid.NewGuid();
            // Granting ViewDoors with the door's guid makes it hold on that entity. AddDoors was
            // never granted there and stays false.
            Security.GrantInPartition(Privilege.ViewDoors, door);
            Assert.True(Manager.HasPrivilege(door, Privilege.ViewDoors));
            Assert.False(Manager.HasPrivilege(door, Privilege.AddDoors));

            m_workspace.Directory.LogOff();
            Assert.False(Manager.HasPrivilege(door, Privilege.ViewDoors));
        }

        [Fact]
        public void EntityCreationNeedsAccessThenAnAllowedTypeThenItsPrivilege()
        {
            // Creation needs Add access on the type, then a type the manager allows, then that
            // type's own privilege: User passes with access alone, Door waits for AddDoors, and
            // Camera stays disabled even after AddCameraSequences is granted.
            Assert.False(Manager.IsEntityCreationEnabled(EntityType.Door));

            Security.GrantAccess(EntityAccessLevel.Add, EntityType.Door);
            Security.GrantAccess(EntityAccessLevel.Add, EntityType.Camera);
            Security.GrantAccess(EntityAccessLevel.Add, EntityType.User);
            Assert.False(Manager.IsEntityCreationEnabled(EntityType.Door));
            Assert.False(Manager.IsEntityCreationEnabled(EntityType.Camera));
            Assert.True(Manager.IsEntityCreationEnabled(EntityType.User));

            Security.SetPrivilege(Privilege.AddDoors, true);
            Security.SetPrivilege(Privilege.AddCameraSequences, true);
            Assert.True(Manager.IsEntityCreationEnabled(EntityType.Door));
            Assert.False(Manager.IsEntityCreationEnabled(EntityType.Camera));
        }

        [Fact]
        public void EntityVisibilityNeedsViewAccessThenItsPrivilege()
        {
            // ViewCameras alone is not enough until View access on Camera is granted. Visitor has
            // View access but no privilege, so it stays hidden.
            Security.SetPrivilege(Privilege.ViewCameras, true);
            Assert.False(Manager.IsEntityVisibilityEnabled(EntityType.Camera));

            Security.GrantAccess(EntityAccessLevel.View, EntityType.Camera);
            Security.GrantAccess(EntityAccessLevel.View, EntityType.Visitor);
            Assert.True(Manager.IsEntityVisibilityEnabled(EntityType.Camera));
            Assert.False(Manager.IsEntityVisibilityEnabled(EntityType.Visitor));
        }

        [Fact]
        public void CustomEntityTypesUseTheirDescriptorOrTheDefaultOne()
        {
            // A random custom type guid with no descriptor in the system configuration is enabled
            // for both creation and visibility. The described type needs its descriptor's Add and
            // View privileges.
            var described = Guid.NewGuid();
            var configuration = (BOSystemConfiguration)m_workspace.Directory.EntityManager.SystemConfiguration;
            configuration.CustomEntityTypes[described] = new CustomEntityTypeDescriptor(Privilege.AddAssets, Privilege.ViewAssets);

            Assert.True(Manager.IsCustomEntityCreationEnabled(Guid.NewGuid()));
            Assert.True(Manager.IsCustomEntityVisibilityEnabled(Guid.NewGuid()));
            Assert.False(Manager.IsCustomEntityCreationEnabled(described));
            Assert.False(Manager.IsCustomEntityVisibilityEnabled(described));

            Security.SetPrivilege(Privilege.AddAssets, true);
            Security.SetPrivilege(Privilege.ViewAssets, true);
            Assert.True(Manager.IsCustomEntityCreationEnabled(described));
            Assert.True(Manager.IsCustomEntityVisibilityEnabled(described));
        }

        [Fact]
        public void AccessLevelOnEntityTypeComesFromTheDescriptorOrTheTypesAttribute()
        {
            var subType = Guid.NewGuid();
            var configuration = (BOSystemConfiguration)m_workspace.Directory.EntityManager.SystemConfiguration;
            configuration.CustomEntityTypes[subType] = new CustomEntityTypeDescriptor(Privilege.AddAssets, Privilege.ViewAssets);

            // For a custom entity the privilege comes from the descriptor found by SubTypeGuid.
            // Alarm's Add privilege is returned as a guid. User yields false and Guid.Empty.
            Assert.True(Manager.GetAccessLevelOnEntityType(EntityAccessLevel.View, new EntityTypeData(EntityType.CustomEntity) { SubTypeGuid = subType }, out Privilege custom));
            Assert.Equal(Privilege.ViewAssets, custom);

            Assert.True(Manager.GetAccessLevelOnEntityType(EntityAccessLevel.Add, EntityType.Alarm, out Guid alarm));
            Assert.Equal(Privilege.AddAlarms.Id, alarm);

            Assert.False(Manager.GetAccessLevelOnEntityType(EntityAccessLevel.Add, EntityType.User, out Guid user));
            Assert.Equal(Guid.Empty, user);
        }

        [Fact]
        public void ReportQueryNeedsTheLicensedFeaturesOfItsPrivilegeBeforeAccess()
        {
            // Two report query types are mapped to the custom privileges, and both are granted
            // access. The one whose privilege lists a feature is refused; the one with no feature
            // passes.
            var licensed = (ReportQueryType)1;
            var unlicensed = (ReportQueryType)2;
            ReportQueryTypeExtensions.RequiredPrivileges[licensed] = Define(CustomPrivilege, PrivilegeType.Global, "5d1e6c1a-7f5b-4a4e-9f0e-2f6f3b7d9a01");
            ReportQueryTypeExtensions.RequiredPrivileges[unlicensed] = Define(OtherPrivilege, PrivilegeType.Global);
            Security.GrantAccess(licensed);
            Security.GrantAccess(unlicensed);

            Assert.False(Manager.HasPrivilege(licensed));
            Assert.True(Manager.HasPrivilege(unlicensed));
        }

        /// <summary>
        /// Marker classes that carry only the attribute under test, for IsTypeAllowedByPrivileges
        /// to read.
        /// </summary>
        [AccessReservedToAdmin]
        private sealed class AdminOnly
        {
        }

        [AnyRequiredPrivileges(CustomPrivilege, OtherPrivilege)]
        private sealed class AnyOfTwo
        {
        }

        [AllRequiredPrivileges(CustomPrivilege, OtherPrivilege)]
        private sealed class AllOfTwo
        {
        }

        [EntityTypeAvailability(EntityType.Door)]
        private sealed class DoorsOnly
        {
        }

        [FeatureAvailability("5d1e6c1a-7f5b-4a4e-9f0e-2f6f3b7d9a01")]
        private sealed class Licensed
        {
        }

        [Fact]
        public void TypesAreAllowedByAdminRightsPrivilegesEntityTypesAndLicence()
        {
            // With only the custom privilege held, AnyOfTwo passes and AllOfTwo fails. AdminOnly
            // needs an administrator, DoorsOnly needs View access on doors, and Licensed fails on
            // its feature throughout.
            Security.SetPrivilege((Privilege)Guid.Parse(CustomPrivilege), true);
            Assert.False(Manager.IsTypeAllowedByPrivileges(typeof(AdminOnly)));
            Assert.True(Manager.IsTypeAllowedByPrivileges(typeof(AnyOfTwo)));
            Assert.False(Manager.IsTypeAllowedByPrivileges(typeof(AllOfTwo)));
            Assert.False(Manager.IsTypeAllowedByPrivileges(typeof(DoorsOnly)));
            Assert.False(Manager.IsTypeAllowedByPrivileges(typeof(Licensed)));

            Security.SetPrivilege((Privilege)Guid.Parse(OtherPrivilege), true);
            Security.GrantAccess(EntityAccessLevel.View, EntityType.Door);
            Assert.True(Manager.IsTypeAllowedByPrivileges(typeof(AllOfTwo)));
            // GetTypesAllowedByPrivileges applies the same test to each type and keeps DoorsOnly
            // but drops Licensed.
            Assert.Equal(new[] { typeof(DoorsOnly) }, Manager.GetTypesAllowedByPrivileges(new[] { typeof(DoorsOnly), typeof(Licensed) }));

            m_workspace.Directory.LogOff();
            m_workspace.Directory.LogOn(Guids.Administrator);
            Assert.True(Manager.IsTypeAllowedByPrivileges(typeof(AdminOnly)));
        }

        [Fact]
        public void SecondInitializeThrows()
        {
            // TestWorkspace's constructor already initialized this manager with the same proxy, so
            // the second call must throw.
            Assert.Throws<Exception>(() => Manager.Initialize(m_workspace.Proxy));
        }
    }
}
