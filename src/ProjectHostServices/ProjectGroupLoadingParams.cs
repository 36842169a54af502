namespace HostServices.ProjectHostServices
{
    /// <summary>
    /// Identifies the project group whose items are to be loaded.
    /// </summary>
    public class ProjectGroupLoadingParams
    {
        // load group items using this group id
        public int Id { get; set; }

        public ProjectGroupLoadingParams()
        {
        }
    }

}
