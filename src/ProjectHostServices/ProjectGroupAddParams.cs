/*
 * Settings for adding a project group: its name, group type and temporary flag.
 */
namespace HostServices.ProjectHostServices
{
    public class ProjectGroupAddParams
    {
        public string Name { get; set; }
        public int GroupType { get; set; }
        public bool IsTemp { get; set; }

        public ProjectGroupAddParams()
        {
        }
    }

}
