/*
 * A flat record for one row of a measurements analysis. It carries its own id and a parent id, the
 * drawing id, measurement and instance data, formula and expression text, a unit and a value.
 * ExpressionNoSign is the only computed member; it strips the leading minus sign from
 * negative-instance expressions. Every other member is a plain auto-property.
 */
using System;

namespace HostServices
{
    public class MeasurementsAnalysisRow
    {
        #region constructor
        public MeasurementsAnalysisRow()
        {
            this.DrngGID = Guid.Empty;
        }
        #endregion


        public MeasurementsAnalysisRowType RowType { get; set; }
        public Guid Id { get; set; }
        public Guid ParentId { get; set; }
        public String Description { get; set; }
        public Guid DrngGID { get; set; }
        public int MsrmntType { get; set; }
        public Int16 MsrmntAnalysisInTriangles { get; set; }
        public int InstanceType { get; set; }
        public int InstanceNo { get; set; }
        public int InstanceSign { get; set; }
        public String InstanceParams { get; set; }
        public String InstanceData { get; set; }
        public String Formula { get; set; }
        public String FormulaNoSymbols { get; set; }
        /// <summary>
        /// Returns Expression unchanged unless InstanceSign is -1 and the text starts with '-', and
        /// turns a null Expression into "".
        /// </summary>
        public String ExpressionNoSign
        {
            get
            {
                if (!String.IsNullOrEmpty(Expression) && (InstanceSign == -1))
                {
                    String expressionNoSign = Expression;
                    // With sign -1 but no leading '-', the text is returned as it is.
                    if (expressionNoSign[0] == '-')
                    {
                        expressionNoSign = expressionNoSign.Substring(1);
                        // The brackets go only when the first one closes at the end, so "-(a)+(b)"
                        // keeps them.
                        int depth = 0, close = -1;
                        // Scans for the ')' that brings the depth back to zero, stopping at the
                        // first one. For "(2*3)" that gives close = 4.
                        for (int i = 0; i < expressionNoSign.Length && close < 0; i++)
                            if (expressionNoSign[i] == '(') depth++;
                            else if (expressionNoSign[i] == ')' && --depth == 0) close = i;
                        // "-(2*3)" becomes "(2*3)", then close 4 equals length-1, so the result is
                        // "2*3". Text such as "-x" keeps everything after the minus.
                        if (expressionNoSign.StartsWith("(") && close == expressionNoSign.Length - 1)
                            expressionNoSign = expressionNoSign.Substring(1, expressionNoSign.Length - 2);
                    }
                    return expressionNoSign;
                }
                else
                    return Expression is null ? "" : Expression;
            }
        }

        public String Unit { get; set; }

        public Double R { get; set; }
        public Double C { get; set; }
        public Double L { get; set; }
        public Double A { get; set; }
        public String Expression { get; set; }
        public Int32 MsrmntInstancesNo { get; set; }
        public Double WPValue { get; set; }
        public int WIType { get; set; }

        public double Value { get; set; }
    }
}
