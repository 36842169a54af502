/*
 * Measurement types whose codes 0 to 4 and 100 equal the MT_ constants, with IFC at 200.
 */
namespace HostServices
{
    public enum MsrmntType
    {
        mt2dNonDrawing = 0,
        mt2dCount = 1,
        mt2dLength = 2,
        mt2dArea = 3,
        mt2dVolume = 4,
        mtRbStrctrlElmnt = 100,

        //----------------IFC
        mtIfc = 200
    }
}
