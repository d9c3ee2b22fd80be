using System;
using System.Runtime.InteropServices;


namespace Nordalix.Database.LdcQuery {
    /// <summary>
    /// This class offers an interface to create queries against an LDC database.
    /// </summary>
    public class Query : IDisposable {

        private bool _disposed;
        private dynamic _query;

        
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Query"/> class.
        /// </summary>
        public Query() {
            
            if (_query == null) {
                _query = Microsoft.VisualBasic.Interaction.CreateObject("LDCQuery.Query");
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the query text used in the query.
        /// </summary>
        /// <value>The query text.</value>
        public string Text {
            get { return _query.Text; }
            set { _query.Text = value; }
        }
        #endregion


        /// <summary>
        /// Loads a query from XML.
        /// </summary>
        /// <param name="xml">XML query string.</param>
        /// <remarks>Use the <see cref="Text"/> property to set the XML query string.</remarks>
        public void Load(string xml) {
            _query.Load(xml);
        }

        #region IDisposable

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            if (!_disposed) {
                if (disposing) {
                    if (_query != null && Marshal.IsComObject(_query)) {
                        Marshal.ReleaseComObject(_query);
                        _query = null;
                    }
                }
                _disposed = true;
            }
        }
        #endregion
    }
}
