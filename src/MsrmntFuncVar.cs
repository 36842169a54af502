/*
 * A named numeric variable with a result flag; AlreadyAdded starts false and only changes when a
 * caller sets it.
 */
using HostServices;
using VectorDraw.Professional.vdPrimaries;

namespace HostServices
{
    public class MsrmntFuncVar
    {
        public MsrmntFuncVar(string name, double value, bool isResult)
        {
            this.Name = name;
            this.Value = value;
            this.IsResult = isResult;
            this.AlreadyAdded = false;
        }

        public string Name { get; set; }

        public double Value { get; set; }

        public bool AlreadyAdded { get; set; }

        public bool IsResult { get; set; }
    }
}
