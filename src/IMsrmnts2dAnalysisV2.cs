/*
 * Exposes an analysis tree as one flat list of nodes.
 */
using System.Collections.Generic;

namespace HostServices
{
    public interface IMsrmnts2dAnalysisV2
    {
        List<IMsrmnts2dAnalysisNodeV2> AnalysisTree { get; }
    };
}
