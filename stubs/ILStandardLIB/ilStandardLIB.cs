// Stand-in for the maker's ILStandardLIB helper library, which is not to be had: only the members
// that HostServices calls, written from those calls.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;

namespace ILStandardLIB
{
    public static class ilStandardLIB
    {
        /// <summary>The product name the running program goes by; the entry program's name until set.</summary>
        public static string ApplicationName { get; set; } = Assembly.GetEntryAssembly()?.GetName().Name ?? "";

        /// <summary>The folder this library was loaded from, which is the program's own folder.</summary>
        public static string ExecutingAssemblyFolder
        {
            get { return Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath); }
        }

        public static ilResourceManager RsrcMngr { get; } = new ilResourceManager();

        public static MemoryStream StrToStream(string str)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(str ?? ""));
        }

        public static string StreamToStr(MemoryStream ms)
        {
            return ms == null ? "" : Encoding.UTF8.GetString(ms.ToArray());
        }

        /// <summary>
        /// Returns the text before the first token and leaves the rest, after the token, in str;
        /// without a token the whole text is returned and str becomes empty.
        /// </summary>
        public static string StrUpToToken(ref string str, string token)
        {
            int idx = str.IndexOf(token, StringComparison.Ordinal);
            string head = idx < 0 ? str : str.Substring(0, idx);
            str = idx < 0 ? "" : str.Substring(idx + token.Length);
            return head;
        }
    }

    /// <summary>
    /// Texts of the user interface by id. It holds no translations of its own, so an id that no
    /// given resource manager resolves is answered with the id itself.
    /// </summary>
    public class ilResourceManager
    {
        public string GetStrRsrc(string id)
        {
            return id;
        }

        public string rsrcGetMessage(string id)
        {
            return id;
        }

        public string rsrcGet(ResourceManager resources, string id)
        {
            return resources?.GetString(id) ?? id;
        }
    }

    /// <summary>A value tagged with its id.</summary>
    public class AIUniqueID<TId, TValue>
    {
        public AIUniqueID(TId id, TValue value)
        {
            Id = id;
            Value = value;
        }

        public TId Id { get; set; }
        public TValue Value { get; set; }
    }

    public static class ilExtensions
    {
        public static bool IsEqual(this string str, string other)
        {
            return string.Equals(str, other, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A formula as shown to the user; formulae are stored in the form they are shown.</summary>
        public static string Func2View(this string func)
        {
            return func;
        }

        /// <summary>The value read as a Guid, or Guid.Empty when it is empty or not a Guid.</summary>
        public static Guid GetGuid(this object value)
        {
            Guid id;
            return value != null && Guid.TryParse(value.ToString(), out id) ? id : Guid.Empty;
        }

        /// <summary>A table with a column for each public property of T and a row for each item.</summary>
        public static DataTable ToDataTable<T>(this IEnumerable<T> items, string tableName)
        {
            var dt = new DataTable(tableName);
            PropertyInfo[] props = typeof(T).GetProperties();
            foreach (PropertyInfo prop in props)
                dt.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
            foreach (T item in items)
            {
                DataRow row = dt.NewRow();
                foreach (PropertyInfo prop in props)
                    row[prop.Name] = prop.GetValue(item) ?? DBNull.Value;
                dt.Rows.Add(row);
            }
            return dt;
        }
    }
}
