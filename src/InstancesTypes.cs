/*
 * Serves a fixed table of measurement-type and instance-type pairs. The table is built on the
 * first GetInstanceType call and keyed "m_i". Each entry is an InstanceTypeParams whose read-only
 * properties derive behaviour flags and unit letters from its two numbers through switch
 * statements. InstanceTypeParams can also be constructed directly, and its setters accept any
 * numbers. For pairs outside the table, the properties fall back to their defaults: false, 'N' or
 * '?'.
 */
using System.Collections.Generic;
using ILVSLib;

namespace HostServices
{
    public static class InstancesTypes
    {
        /// <summary>
        /// Null until InitList runs; after that it holds the 30 entries built there and is never
        /// changed.
        /// </summary>
        static Dictionary<string, InstanceTypeParams> m_InstancesTypes;
        public static InstanceTypeParams GetInstanceType(int measurementType, int instanceType)
        {
            if (m_InstancesTypes == null)
                InitList();

            // Uses the same key format as InitList and Code, so the pair (3, 10) looks up "3_10".
            string key = string.Format("{0}_{1}", measurementType, instanceType);
            InstanceTypeParams ret = null;
            // A pair outside the table, such as (1, 5) where measurement type 1 has only four
            // instance types, is reported through ThrowExceptionSNH, and ret stays null.
            if (!m_InstancesTypes.TryGetValue(key, out ret))
                ilLIB.ThrowExceptionSNH("Instance type not found");
            return ret;
        }
        static void InitList()
        {
            m_InstancesTypes = new Dictionary<string, InstanceTypeParams>();

            // Element i-1 gives the instance count for measurement type i. Type 1 gets instance
            // types 1–4, type 2 gets 1–6, and types 3 and 4 get 1–10. That makes 4+6+10+10 = 30
            // unique keys, so Add never meets a duplicate.
            int[] instancesNo = { 4, 6, 10, 10 };
            for (int i = 1; i <= 4; i++)
                for (int j = 1; j <= instancesNo[i - 1]; j++)
                    m_InstancesTypes.Add(string.Format("{0}_{1}", i, j), new InstanceTypeParams(i, j));
        }
    }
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
        /// Rebuilds the dictionary key, so Code for (2, 4) is "2_4".
        /// </summary>
        public string Code
        {
            get
            {
                return string.Format("{0}_{1}", MeasurementType, InstanceType);
            }
        }
        /// <summary>
        /// True for type 1 instances 1–3, every type 2 instance, and type 3 or 4 instances other
        /// than 10. Any other measurement type gives false.
        /// </summary>
        bool InVectorDrawing
        {
            get
            {
                bool ret = false;
                switch (MeasurementType)
                {
                    case 1:
                        ret = InstanceType == 1 || InstanceType == 2 ||
                            InstanceType == 3;
                        break;
                    case 2:
                        ret = true;
                        break;
                    case 3:
                    case 4:
                        ret = InstanceType != 10;
                        break;
                }
                return ret;
            }
        }
        /// <summary>
        /// Overlaps InVectorDrawing only in part. For example, (1, 1) is true in both, while (1, 4)
        /// and (3, 10) are true only here.
        /// </summary>
        public bool InImageDrawing
        {
            get
            {
                bool ret = false;
                switch (MeasurementType)
                {
                    case 1:
                        ret = InstanceType == 1 || InstanceType == 4;
                        break;
                    case 2:
                        ret = InstanceType == 1 || InstanceType == 4 ||
                                InstanceType == 5;
                        break;
                    case 3:
                    case 4:
                        ret = InstanceType == 1 || InstanceType == 3 ||
                                InstanceType == 5 || InstanceType == 10;
                        break;
                }
                return ret;
            }
        }
        /// <summary>
        /// True for every type 1 instance and for type 3 or 4 instances 5, 6, 7 and 10. Type 2
        /// never has one.
        /// </summary>
        public bool HasMarkingFigure
        {
            get
            {
                bool ret = false;
                switch (MeasurementType)
                {
                    case 1:
                        ret = true;
                        break;
                    case 3:
                    case 4:
                        ret = InstanceType == 5 || InstanceType == 6 ||
                                InstanceType == 7 || InstanceType == 10;
                        break;
                }
                return ret;
            }
        }
        /// <summary>
        /// '?' marks a measurement type outside 1–4. For types 3 and 4, instances 1–2 give 'A', 3–4
        /// give 'L', and all others give 'I'; for example, (4, 5) gives 'I'.
        /// </summary>
        public char PrimaryMeasuredUnit
        {
            get
            {
                char ret = '?';  
                switch (MeasurementType)
                {
                    case 1:
                        ret = 'I';
                        break;
                    case 2:
                         ret = 'L';
                        break;
                    case 3:
                    case 4:
                        if (InstanceType == 1 || InstanceType == 2)
                            ret = 'A';
                        else if (InstanceType == 3 || InstanceType == 4)
                            ret = 'L';
                        else
                            ret = 'I';
                        break;
                }
                return ret;
            }
        }
        /// <summary>
        /// Both branches select the same set: instances 1–4 of measurement type 3 or 4.
        /// </summary>
        public bool Is3d
        {
            get
            {
                bool ret = false;
                switch (MeasurementType)
                {
                    case 3:
                        if (InstanceType == 1 || InstanceType == 2)
                            ret = true;
                        if (InstanceType == 3 || InstanceType == 4)
                            ret = true;
                        break;
                    case 4:
                        if (InstanceType == 1 || InstanceType == 2 || InstanceType == 3 || InstanceType == 4)
                            ret = true;
                        break;
                }
                return ret;
            }
        }
        /// <summary>
        /// Only the pair (2, 4) is true.
        /// </summary>
        public bool HasExtraLength
        {
            get
            {
                bool ret = false;
                switch (MeasurementType)
                {
                    case 2:
                        ret = InstanceType == 4;
                        break;
                }
                return ret;
            }
        }
        /// <summary>
        /// Only (2, 5) and (2, 6) are true.
        /// </summary>
        public bool HasInputSegmentLength
        {
            get
            {
                bool ret = false;
                switch (MeasurementType)
                {
                    case 2:
                        ret = InstanceType == 5 || InstanceType == 6;
                        break;
                }
                return ret;
            }
        }
        /// <summary>
        /// Only (3, 1) and (3, 2) give 'O'; every other pair keeps 'N'.
        /// </summary>
        public char SlopeFlag
        {
            get
            {
                char ret = 'N';
                switch (MeasurementType)
                {
                    case 3:
                        if (InstanceType == 1 || InstanceType == 2)
                            ret = 'O';
                        break;
                }
                return ret;
            }
        }
        /// <summary>
        /// Type 4 instances 1–2 give 'Y'. Instances 3–4 of type 3 or 4 give 'O', which are the same
        /// pairs for which InputHeightPerNode is true.
        /// </summary>
        public char CommonHeightFlag
        {
            get
            {
                char ret = 'N';
                switch (MeasurementType)
                {
                    case 3:
                        if (InstanceType == 3 || InstanceType == 4)
                            ret = 'O';
                        break;
                    case 4:
                        if (InstanceType == 1 || InstanceType == 2)
                            ret = 'Y';
                        else if (InstanceType == 3 || InstanceType == 4)
                            ret = 'O';
                        break;
                }
                return ret;
            }
        }
        /// <summary>
        /// Type 3 instances 5–6 give 'O', matching InputAreaPerSelection. Instances 7 and 10 give
        /// 'Y', while 8 and 9 fall through to 'N'.
        /// </summary>
        public char CommonAreaFlag
        {
            get
            {
                char ret = 'N';
                switch (MeasurementType)
                {
                    case 3:
                        if (InstanceType == 5 || InstanceType == 6)
                            ret = 'O';
                        else if (InstanceType == 7 || InstanceType == 10)
                            ret = 'Y';
                        break;
                }
                return ret;
            }
        }
        /// <summary>
        /// True exactly where CommonHeightFlag is 'O'.
        /// </summary>
        public bool InputHeightPerNode
        {
            get
            {
                bool ret = false;
                switch (MeasurementType)
                {       
                    case 3:
                    case 4:
                        if (InstanceType == 3 || InstanceType == 4)
                            ret = true;
                        break;
                }
                return ret;
            }
        }
        /// <summary>
        /// True exactly where CommonAreaFlag is 'O', namely (3, 5) and (3, 6).
        /// </summary>
        public bool InputAreaPerSelection
        {
            get
            {
                bool ret = false;
                switch (MeasurementType)
                {
                    case 3:
                        if (InstanceType == 5 || InstanceType == 6)
                            ret = true;
                        break;
                }
                return ret;
            }
        }
        /// <summary>
        /// Same pattern as CommonAreaFlag, applied to measurement type 4 instead of 3.
        /// </summary>
        public char CommonVolumeFlag
        {
            get
            {
                char ret = 'N';
                switch (MeasurementType)
                {       
                    case 4:
                        if (InstanceType == 5 || InstanceType == 6)
                            ret = 'O';
                        else if (InstanceType == 7 || InstanceType == 10)
                            ret = 'Y';
                        break;
                }
                return ret;
            }
        }
        /// <summary>
        /// Defaults to '?' rather than 'N' like the other flags; only (4, 3) and (4, 4) give 'Y'.
        /// </summary>
        public char WidthFlag
        {
            get
            {
                char ret = '?';
                switch (MeasurementType)
                {
                    case 4:
                        if (InstanceType == 3 || InstanceType == 4)
                            ret = 'Y';
                        break;
                }
                return ret;
            }
        }
        /// <summary>
        /// True exactly where CommonVolumeFlag is 'O', namely (4, 5) and (4, 6).
        /// </summary>
        public bool InputVolumePerSelection
        {
            get
            {
                bool ret = false;
                switch (MeasurementType)
                {
                    case 4:
                        if (InstanceType == 5 || InstanceType == 6)
                            ret = true;
                        break;
                }
                return ret;
            }
        }
    }
}
