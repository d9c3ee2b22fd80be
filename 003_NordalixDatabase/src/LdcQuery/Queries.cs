using System;

namespace Nordalix.Database.LdcQuery
{
    /// <summary>
    /// Represents an Nordalix LDCQuery.Queries
    /// </summary>
    public class Queries : IDisposable
    {
        /// <summary>
        /// Indicates whether this instance of the Queries has been disposed or
        /// not.
        /// </summary>
        private bool _disposed;
        //The underlying LDCQuery.Queries.
        private dynamic _queries;

        /// <summary>
        /// Initializes a new instance of the Queries class.
        /// </summary>
        public Queries()
        {
            if (_queries == null)
            {
                _queries = Microsoft.VisualBasic.Interaction.CreateObject(
                    "LDCQuery.Queries");
            }
        }

        /// <summary>
        /// Gets or sets the LDCQuery XML.
        /// </summary>
        /// <value>The LDCQuery XML.</value>
        public string Text
        {
            get
            {
                return _queries.Text;
            }
            set
            {
                _queries.Text = value;
            }
        }

        /// <summary>
        /// Loads the specified LDCQuery XML.
        /// </summary>
        /// <param name="xml">The LDCQuery XML, as string.</param>
        public void Load(string xml)
        {
            _queries.Load(xml);
        }

        /// <summary>
        /// Releases all unmanaged resources maintained by this instance of the
        /// queries.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases all unmanaged resources maintained by this instance of the
        /// queries.
        /// </summary>
        /// <param name="disposing">Whether to call Dispose explicitly or let
        /// the garbage collector call it.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_queries != null && System.Runtime.InteropServices.Marshal.IsComObject(_queries))
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(_queries);
                        _queries = null;
                    }
                }
                _disposed = true;
            }
        }
    }
}
