using System;

namespace Nordalix.Database.LdcQGen
{
    /// <summary>
    /// Parses Assimil expression syntax into SQL.
    /// </summary>
    public class ExpressionParser
    {
        /// <summary>
        /// System.Xml.Linq.XElement: _dataStructure field.
        /// </summary>
        private System.Xml.Linq.XElement _dataStructure;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpressionParser"/> class.
        /// </summary>
        /// <param name="dataStructure">xml representation of Assimils data structure.</param>
        public ExpressionParser(System.Xml.Linq.XElement dataStructure)
        {
            if (dataStructure == null)
            {
                throw new ArgumentException("dataStructure must be specified.");
            }

            this._dataStructure = dataStructure;
        }

        /// <summary>
        /// Parses an Assimil Expression into SQL.
        /// </summary>
        /// <param name="expression">the expression to parse.</param>
        /// <param name="table">table the expression is based on.</param>
        /// <returns>a piece of SQL.</returns>
        public string Parse(string expression, string table)
        {
            if (string.IsNullOrWhiteSpace(table))
            {
                throw new ArgumentException("table must be specified.");
            }

            dynamic parser = null;
            dynamic tree = null;

            if (!string.IsNullOrWhiteSpace(expression))
            {
                try
                {
                    parser = Microsoft.VisualBasic.Interaction.CreateObject("LDCQueryGenerator.ExpressionParser");

                    tree = parser.Parse(_dataStructure.ToString(), table, expression.ToLower());

                    return tree.XML;
                }
                finally
                {	
                    if (parser != null && System.Runtime.InteropServices.Marshal.IsComObject(parser))
					{
						System.Runtime.InteropServices.Marshal.ReleaseComObject(parser);
					}
					if (tree != null && System.Runtime.InteropServices.Marshal.IsComObject(tree))
					{
						System.Runtime.InteropServices.Marshal.ReleaseComObject(tree);
					}
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Parses an Assimil Option Query Expression into SQL.
        /// </summary>
        /// <param name="expression">the expression to parse.</param>
        /// <param name="table">table the expression is based on.</param>
        /// <returns>a piece of SQL.</returns>
        public string ParseOptionQuery(string expression, string table)
        {
            if (string.IsNullOrWhiteSpace(table))
            {
                throw new ArgumentException("table must be specified.");
            }

            dynamic parser = null;
            dynamic tree = null;

            if (!string.IsNullOrWhiteSpace(expression))
            {
                try
                {
                    parser = Microsoft.VisualBasic.Interaction.CreateObject("LDCQueryGenerator.ExpressionParser");

                    tree = parser.ParseOptionQuery(_dataStructure.ToString(), table, expression.ToLower());

                    return tree.XML;
                }
                finally
                {
                    if (parser != null && System.Runtime.InteropServices.Marshal.IsComObject(parser))
					{
						System.Runtime.InteropServices.Marshal.ReleaseComObject(parser);
					}
					if (tree != null && System.Runtime.InteropServices.Marshal.IsComObject(tree))
					{
						System.Runtime.InteropServices.Marshal.ReleaseComObject(tree);
					}
                }
            }

            return string.Empty;
        }
    }
}
