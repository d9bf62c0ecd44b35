namespace Lantedor.Platform.Workspace.Tasks
{
    /// <summary>
    /// The root of the workspace's task extensions.
    /// </summary>
    public class RootTaskExtension : Lantedor.Workspace.Tasks.ITaskExtension
    {
    }
}
