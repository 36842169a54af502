using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using HostServices;
using ILVSLib;

namespace exnHost
{
    /// <summary>
    /// The host of the file mode (ApplicationMode.exnSQLServerCompact): creates the service class
    /// that the services spec names for the asked type name, e.g.
    /// "ProjectsServiceClass=exnHost.exnProjectsHostServices;...", on the given store.
    /// </summary>
    public class exnHostServices : IHostServices
    {
        public Service GetService(string servicesSpec, string typeName, DatastoreSpec dsSpec)
        {
            Type type = typeof(exnHostServices).Assembly.GetType(ilLIB.ReadToken(typeName, servicesSpec, ";"), true);
            try
            {
                return (Service)Activator.CreateInstance(type, dsSpec);
            }
            catch (TargetInvocationException e)
            {
                // the service's own error, not the reflection wrapper
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
