using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace HostServices
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [DebuggerNonUserCode]
    internal class HostServicesResources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal HostServicesResources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    ResourceManager manager = new ResourceManager("HostServices.HostServicesResources", typeof(HostServicesResources).Assembly);
                    resourceMan = manager;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string alcLIBMeasurements
        {
            get
            {
                return ResourceManager.GetString("alcLIBMeasurements", resourceCulture);
            }
        }

        internal static string alcLIBMeasurementsParams
        {
            get
            {
                return ResourceManager.GetString("alcLIBMeasurementsParams", resourceCulture);
            }
        }

        internal static string alcLIBUnitAliases
        {
            get
            {
                return ResourceManager.GetString("alcLIBUnitAliases", resourceCulture);
            }
        }
    }
}
