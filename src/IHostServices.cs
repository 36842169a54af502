/*
 * Contract that creates a service of a named type for one data store.
 */
namespace HostServices
{
    public interface IHostServices
    {
        Service GetService(string servicesSpec, string typeName, DatastoreSpec dsSpec);
    }
}
