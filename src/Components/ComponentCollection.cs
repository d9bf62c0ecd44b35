namespace Lantedor.Platform.Workspace.Components
{
    /// <summary>
    /// The workspace's components.
    /// </summary>
    public class ComponentCollection : Lantedor.Workspace.Components.IComponentCollection
    {
    }
}
