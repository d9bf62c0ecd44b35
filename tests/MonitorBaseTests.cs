/*
 * Exercises the monitor base through TestMonitor: setup against a workspace, evaluating and
 * executing the sort-pages command, page cleanup and disposal. xUnit builds a new class instance
 * for each test, so every test starts with a fresh workspace and a monitor already initialized on
 * it.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Lantedor.Epsilon.Common.Interfaces.Commands;
using Lantedor.Platform.Workspace.Monitors;
using Lantedor.Workspace.Commands;
using Xunit;

namespace Lantedor.Platform.Workspace.Tests
{
    public class MonitorBaseTests
    {
        private readonly TestWorkspace m_workspace = new TestWorkspace();
        private readonly TestMonitor m_monitor = new TestMonitor();

        public MonitorBaseTests()
        {
            m_monitor.Initialize(m_workspace);
        }

        [Fact]
        public void InitializeTakesTheWorkspaceProxyAndContext()
        {
            Assert.Same(m_workspace.Proxy, m_monitor.Proxy);
            Assert.Equal(1, m_monitor.Subscriptions);
            var context = Assert.IsType<MonitorContext>(m_monitor.Context);
            Assert.Same(m_monitor, context.Monitor);
            Assert.Same(m_workspace, context.Workspace);
        }

        [Fact]
        public void SortPagesCanExecuteWithTwoPagesOnly()
        {
            var sortPages = new TestCommand(WorkspaceCommands.SortPages);
            m_monitor.AddPage(new TestPage("b"));

            // With a single page the sort command is handled but not executable; with two it
            // becomes executable. A command with an unknown id leaves its args unhandled.
            var one = new EvaluateCommandEventArgs(null);
            m_monitor.EvaluateCommand(sortPages, one);
            m_monitor.AddPage(new TestPage("a"));
            var two = new EvaluateCommandEventArgs(null);
            m_monitor.EvaluateCommand(sortPages, two);
            var other = new EvaluateCommandEventArgs(null);
            m_monitor.EvaluateCommand(new TestCommand(Guid.NewGuid()), other);

            Assert.True(one.Handled);
            Assert.False(one.CanExecute);
            Assert.True(two.Handled);
            Assert.True(two.CanExecute);
            Assert.False(other.Handled);
        }

        [Fact]
        public void SortPagesExecutedSortsThePages()
        {
            m_monitor.AddPage(new TestPage("b"));
            m_monitor.AddPage(new TestPage("a"));
            // Its constructor names WPF's InputEventArgs, which Mono cannot load.
            var args = (ExecuteCommandEventArgs)FormatterServices.GetUninitializedObject(typeof(ExecuteCommandEventArgs));

            m_monitor.ExecuteCommand(new TestCommand(WorkspaceCommands.SortPages), args);

            Assert.True(args.Handled);
            // Sorting goes through TestPage.CompareTo, an ordinal compare of titles, so "a" moves
            // ahead of "b" although it was added later.
            Assert.Equal(new[] { "a", "b" }, m_monitor.Pages.Cast<TestPage>().Select(x => x.Title));
        }

        [Fact]
        public void CleanupPagesClosesEpsilonPagesPastOthersAndSelectsTheFirstLeft()
        {
            var other = new TestPage("other");
            var epsilon = new EpsilonPage("epsilon", m_monitor);
            m_monitor.AddPage(other);
            m_monitor.AddPage(epsilon);

            // EpsilonPage.Close removes the page from this monitor, so cleanup shrinks the page
            // list as it closes pages. The TestPage that remains becomes active, and the loading
            // flag is cleared by the end.
            m_monitor.CleanupPages();

            Assert.True(epsilon.Closed);
            Assert.Same(other, m_monitor.Pages.Single());
            Assert.Same(other, m_monitor.ActivePage);
            Assert.False(m_monitor.IsLoadingPages);
        }

        [Fact]
        public void DisposeClosesThePagesAndReleasesTheProxy()
        {
            var epsilon = new EpsilonPage("epsilon", m_monitor);
            m_monitor.AddPage(epsilon);

            // Disposal closes the pages, clears the proxy and calls UnsubscribeProxy once,
            // bringing the counter from 1 back to 0.
            m_monitor.Dispose();

            Assert.True(epsilon.Closed);
            Assert.Null(m_monitor.Proxy);
            Assert.Equal(0, m_monitor.Subscriptions);
        }
    }
}
