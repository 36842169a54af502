// Stand-in for the general helpers of the maker's ILVSLib library, which is not to be had: only
// the members that HostServices calls, written from those calls.
using System;
using System.Globalization;

namespace ILVSLib
{
    /// <summary>Settings of the running program.</summary>
    public class ilAppFlags
    {
        public ilAppFlags()
        {
            SetDefaults();
        }

        public bool Development { get; set; }
        public bool CommonDB { get; set; }
        public string UserGID { get; set; }
        public string DBNames { get; set; }
        public bool ShowWPCode { get; set; }
        public bool ShowWPCodeOnMainForm { get; set; }
        public bool ShowWPId { get; set; }

        public void SetDefaults()
        {
            Development = false;
            CommonDB = false;
            UserGID = Guid.Empty.ToString();
            DBNames = "";
            ShowWPCode = false;
            ShowWPCodeOnMainForm = false;
            ShowWPId = false;
        }
    }

    public static class ilLIB
    {
        public static ilAppFlags AppFlags { get; } = new ilAppFlags();

        public static string LanguageTwoLetters
        {
            get { return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName; }
        }

        public static bool IsGuid(object value)
        {
            Guid id;
            return value != null && Guid.TryParse(value.ToString(), out id);
        }

        public static bool IsNull(object value)
        {
            return value == null || value == DBNull.Value;
        }

        public static int o2i(object value, int defaultValue)
        {
            try
            {
                return IsNull(value) ? defaultValue : Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public static int ToInt(object value, int defaultValue)
        {
            return o2i(value, defaultValue);
        }

        /// <summary>A number as SQL text, whatever the culture.</summary>
        public static string d2s(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>The value of KEY in a "KEY=value;KEY2=value2" text, or "" when the key is missing.</summary>
        public static string ReadToken(string key, string str, string separator)
        {
            foreach (string part in (str ?? "").Split(new[] { separator }, StringSplitOptions.None))
            {
                int idx = part.IndexOf('=');
                if (idx > 0 && string.Equals(part.Substring(0, idx).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return part.Substring(idx + 1).Trim();
            }
            return "";
        }

        public static void ThrowException(string message)
        {
            throw new Exception(message);
        }

        /// <summary>For a state that should not happen.</summary>
        public static void ThrowExceptionSNH(string message)
        {
            throw new InvalidOperationException(message);
        }

        /// <summary>For what is not implemented yet.</summary>
        public static void ThrowExceptionNIY(string message)
        {
            throw new NotImplementedException(message);
        }
    }
}
