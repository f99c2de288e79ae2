// Stand-in for mXparser (org.mariuszgromada.math.mxparser): arithmetic expressions (numbers,
// + - * /, brackets), evaluated by System.Data's DataTable.Compute; NaN when that fails.
using System;
using System.Data;

namespace org.mariuszgromada.math.mxparser
{
    public class Expression
    {
        readonly string expressionString;
        public Expression(string expressionString) { this.expressionString = expressionString; }

        public double calculate()
        {
            try { return Convert.ToDouble(new DataTable().Compute(expressionString, null), System.Globalization.CultureInfo.InvariantCulture); }
            catch (Exception) { return double.NaN; }
        }
    }
}
