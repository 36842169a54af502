// Stand-in for the FlexCel spreadsheet library: reads the first sheet of an .xls or .xlsx file
// through the ExcelDataReader package, with only the members that HostServices calls.
using System.Collections.Generic;
using System.IO;
using ExcelDataReader;

namespace FlexCel.Core
{
    /// <summary>A spreadsheet whose cells are read by 1-based row and column.</summary>
    public abstract class ExcelFile
    {
        /// <summary>The value of a cell, or null for an empty cell or one outside the sheet.</summary>
        public abstract object GetCellValue(int row, int col);
    }
}

namespace FlexCel.XlsAdapter
{
    public class XlsFile : FlexCel.Core.ExcelFile
    {
        private readonly List<object[]> m_Rows = new List<object[]>();

        public XlsFile(string fileName, bool allowOverwritingFiles)
        {
            using (var stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = ExcelReaderFactory.CreateReader(stream))
            {
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    for (int i = 0; i < row.Length; i++)
                        row[i] = reader.GetValue(i);
                    m_Rows.Add(row);
                }
            }
        }

        public override object GetCellValue(int row, int col)
        {
            if (row < 1 || row > m_Rows.Count || col < 1 || col > m_Rows[row - 1].Length)
                return null;
            return m_Rows[row - 1][col - 1];
        }
    }
}
