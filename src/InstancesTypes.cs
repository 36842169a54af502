using System.Collections.Generic;
using ILVSLib;

namespace HostServices
{
    public static class InstancesTypes
    {
        static Dictionary<string, InstanceTypeParams> m_InstancesTypes;
        /// <summary>
        /// Keys are "measurementType_instanceType"; an unknown pair throws rather than returning
        /// null.
        /// </summary>
        public static InstanceTypeParams GetInstanceType(int measurementType, int instanceType)
        {
            // Built lazily on first lookup.
            if (m_InstancesTypes == null)
                InitList();

            string key = string.Format("{0}_{1}", measurementType, instanceType);
            InstanceTypeParams aa = null;
            if (!m_InstancesTypes.TryGetValue(key, out aa))
                ilLIB.ThrowExceptionSNH("Instance type not found");
            return aa;
        }
        static void InitList()
        {
            m_InstancesTypes = new Dictionary<string, InstanceTypeParams>();

            // Instance counts per measurement type 1 to 4: type 1 has 4 instances, type 2 has 6,
            // types 3 and 4 have 10 each, giving 30 entries.
            int[] instancesNoti = { 4, 6, 10, 10 };
            for (int i = 1; i <= 4; i++)
                for (int j = 1; j <= instancesNoti[i - 1]; j++)
                    m_InstancesTypes.Add(string.Format("{0}_{1}", i, j), new InstanceTypeParams(i, j));
        }
    }
    /// <summary>
    /// Flags and units for one measurement and instance type pair; every property is fixed by these
    /// two numbers.
    /// </summary>
    public class InstanceTypeParams
    {
        public InstanceTypeParams(int measurementType, int instanceType)
        {
            this.MeasurementType = measurementType;
            this.InstanceType = instanceType;
        }
        public int MeasurementType { get; set; }
        public int InstanceType { get; set; }
        /// <summary>
        /// Same format as the dictionary key, e.g. "3_5".
        /// </summary>
        public string Code
        {
            get
            {
                return string.Format("{0}_{1}", MeasurementType, InstanceType);
            }
        }
        bool InVectorDrawing
        {
            get
            {
                bool aa = false;
                // Measurement types outside 1 to 4 give false.
                switch (MeasurementType)
                {
                    case 1:
                        aa = InstanceType == 1 || InstanceType == 2 ||
                            InstanceType == 3;
                        break;
                    case 2:
                        aa = true;
                        break;
                    case 3:
                    case 4:
                        aa = InstanceType != 10;
                        break;
                }
                return aa;
            }
        }
        public bool InImageDrawing
        {
            get
            {
                bool aa = false;
                switch (MeasurementType)
                {
                    case 1:
                        aa = InstanceType == 1 || InstanceType == 4;
                        break;
                    case 2:
                        aa = InstanceType == 1 || InstanceType == 4 ||
                                InstanceType == 5;
                        break;
                    case 3:
                    case 4:
                        aa = InstanceType == 1 || InstanceType == 3 ||
                                InstanceType == 5 || InstanceType == 10;
                        break;
                }
                return aa;
            }
        }
        public bool HasMarkingFigure
        {
            get
            {
                bool aa = false;
                switch (MeasurementType)
                {
                    case 1:
                        aa = true;
                        break;
                    case 3:
                    case 4:
                        aa = InstanceType == 5 || InstanceType == 6 ||
                                InstanceType == 7 || InstanceType == 10;
                        break;
                }
                return aa;
            }
        }
        /// <summary>
        /// '?' is returned for measurement types outside 1 to 4. For types 3 and 4, instances 1-2
        /// give 'A', 3-4 give 'L', and all others give 'I'.
        /// </summary>
        public char PrimaryMeasuredUnit
        {
            get
            {
                char aa = '?';  
                switch (MeasurementType)
                {
                    case 1:
                        aa = 'I';
                        break;
                    case 2:
                         aa = 'L';
                        break;
                    case 3:
                    case 4:
                        if (InstanceType == 1 || InstanceType == 2)
                            aa = 'A';
                        else if (InstanceType == 3 || InstanceType == 4)
                            aa = 'L';
                        else
                            aa = 'I';
                        break;
                }
                return aa;
            }
        }
        public bool Is3d
        {
            get
            {
                bool aa = false;
                switch (MeasurementType)
                {
                    case 3:
                        // Instances 1 to 4 count as 3D for both types 3 and 4.
                        if (InstanceType == 1 || InstanceType == 2)
                            aa = true;
                        if (InstanceType == 3 || InstanceType == 4)
                            aa = true;
                        break;
                    case 4:
                        if (InstanceType == 1 || InstanceType == 2 || InstanceType == 3 || InstanceType == 4)
                            aa = true;
                        break;
                }
                return aa;
            }
        }
        public bool HasExtraLength
        {
            get
            {
                bool aa = false;
                switch (MeasurementType)
                {
                    case 2:
                        aa = InstanceType == 4;
                        break;
                }
                return aa;
            }
        }
        public bool HasInputSegmentLength
        {
            get
            {
                bool aa = false;
                switch (MeasurementType)
                {
                    case 2:
                        aa = InstanceType == 5 || InstanceType == 6;
                        break;
                }
                return aa;
            }
        }
        public char SlopeFlag
        {
            get
            {
                // 'N' is the default; only type 3 with instance 1 or 2 gives 'O'.
                char aa = 'N';
                switch (MeasurementType)
                {
                    case 3:
                        if (InstanceType == 1 || InstanceType == 2)
                            aa = 'O';
                        break;
                }
                return aa;
            }
        }
        public char CommonHeightFlag
        {
            get
            {
                // For type 4, instances 1-2 give 'Y' and 3-4 give 'O'; type 3 gives 'O' only for
                // 3-4.
                char aa = 'N';
                switch (MeasurementType)
                {
                    case 3:
                        if (InstanceType == 3 || InstanceType == 4)
                            aa = 'O';
                        break;
                    case 4:
                        if (InstanceType == 1 || InstanceType == 2)
                            aa = 'Y';
                        else if (InstanceType == 3 || InstanceType == 4)
                            aa = 'O';
                        break;
                }
                return aa;
            }
        }
        public char CommonAreaFlag
        {
            get
            {
                // For type 3 only: 5-6 give 'O', 7 and 10 give 'Y'; every other pair gives 'N'.
                char aa = 'N';
                switch (MeasurementType)
                {
                    case 3:
                        if (InstanceType == 5 || InstanceType == 6)
                            aa = 'O';
                        else if (InstanceType == 7 || InstanceType == 10)
                            aa = 'Y';
                        break;
                }
                return aa;
            }
        }
        public bool InputHeightPerNode
        {
            get
            {
                bool aa = false;
                switch (MeasurementType)
                {       
                    case 3:
                    case 4:
                        if (InstanceType == 3 || InstanceType == 4)
                            aa = true;
                        break;
                }
                return aa;
            }
        }
        public bool InputAreaPerSelection
        {
            get
            {
                bool aa = false;
                switch (MeasurementType)
                {
                    case 3:
                        if (InstanceType == 5 || InstanceType == 6)
                            aa = true;
                        break;
                }
                return aa;
            }
        }
        public char CommonVolumeFlag
        {
            get
            {
                // Mirrors CommonAreaFlag but for measurement type 4.
                char aa = 'N';
                switch (MeasurementType)
                {       
                    case 4:
                        if (InstanceType == 5 || InstanceType == 6)
                            aa = 'O';
                        else if (InstanceType == 7 || InstanceType == 10)
                            aa = 'Y';
                        break;
                }
                return aa;
            }
        }
        public char WidthFlag
        {
            get
            {
                // The default here is '?', not 'N' as in the other flags; only type 4 with
                // instance 3 or 4 gives 'Y'.
                char aa = '?';
                switch (MeasurementType)
                {
                    case 4:
                        if (InstanceType == 3 || InstanceType == 4)
                            aa = 'Y';
                        break;
                }
                return aa;
            }
        }
        public bool InputVolumePerSelection
        {
            get
            {
                bool aa = false;
                switch (MeasurementType)
                {
                    case 4:
                        if (InstanceType == 5 || InstanceType == 6)
                            aa = true;
                        break;
                }
                return aa;
            }
        }
    }
}
