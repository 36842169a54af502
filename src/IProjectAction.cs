namespace HostServices
{
    /// <summary>
    /// Base interface of all DomainView actions
    /// </summary>
    public interface IProjectAction : IBaseAction
    {
        /// <summary>
        /// Gets Sets The project domain object that is been controlled
        /// </summary>
        IProjectDomain ProjDomain { get; set; }
    }
}
