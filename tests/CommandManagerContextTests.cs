/*
 * Checks that a command manager context reports its monitor as local only when the directory's
 * monitor entity with that number belongs to the workspace's own application. It also checks that
 * UpdateContext moves the context back to the workspace's active monitor, number 70 here.
 */
using System;
using Lantedor.Platform.Workspace.Command;
using Lantedor.Sentinel.DSProxy;
using Xunit;

namespace Lantedor.Platform.Workspace.Tests
{
    public class CommandManagerContextTests
    {
        [Fact]
        public void ContextIsRemoteForAnotherWorkstationsMonitorAndLocalForItsOwn()
        {
            var workspace = new TestWorkspace();
            var own = new TestMonitor { EntityGuid = Guid.NewGuid() };
            workspace.Monitors.Add(own);
            workspace.ActiveMonitor = own;
            workspace.Directory.Entities.Add(new BOMonitor(own.EntityGuid, "own", 70, workspace.Proxy.ApplicationGuid));
            workspace.Directory.Entities.Add(new BOMonitor(Guid.NewGuid(), "remote", 80, Guid.NewGuid()));
            var context = new CommandManagerContext(workspace);
            Assert.True(context.IsLocal);

            // Monitor 80 belongs to a freshly generated application guid, and no entity has number
            // 99, so both read as remote.
            context.Monitor = 80;
            Assert.False(context.IsLocal);
            context.Monitor = 70;
            Assert.True(context.IsLocal);
            context.Monitor = 99;
            Assert.False(context.IsLocal);

            context.UpdateContext();
            Assert.True(context.IsLocal);
            Assert.Equal(70, context.Monitor);
        }
    }
}
