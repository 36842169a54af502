/*
 * Pairs a WBS item id with an IMeasurement; the empty constructor leaves Msrmnt null and WBSItemId
 * at Guid.Empty.
 */
using FlexCel.Core;

using ILStandardLIB;
using ILVSLib;
using ILVSLib.Datastores;
using ILVSLib.DataStores;

using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using VectorDraw.Professional.vdFigures;

namespace HostServices
{
    public class MsrmntAnalysisParams
    {
        public Guid WBSItemId { get; set; }
        public IMeasurement Msrmnt { get; set; }
        public MsrmntAnalysisParams()
        { }
    }
}
