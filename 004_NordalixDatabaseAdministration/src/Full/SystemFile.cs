/*
 * Holds a file's bytes and loads them lazily: an item created with a positive id and no data
 * fetches them from Database.GetFileData on the first GetData. State follows edits, so SetData
 * marks the file Modified, or Deleted for null or empty data. The string helpers use UTF-16
 * through Encoding.Unicode. IsEmpty answers without triggering a load.
 */
using System.Text;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Meta;

namespace Nordalix.Database.Administration.Full
{
    public class SystemFile : ItemBase
    {
        private byte[] _data;

        /// <summary>
        /// Creates a new instance of SystemFile.
        /// </summary>
        /// <param name="database"></param>
        /// <param name="filetype"></param>
        internal SystemFile(Database database, FileType filetype)
            : base(database)
        {
            this.FileType = filetype;
            // A new file takes a fresh id and counts as loaded, so GetData never asks the database
            // for it.
            this.Id = IdProvider.GetNextId();
            this.IsLoaded = true;
            this.State = ItemState.New;
        }

        /// <summary>
        /// Creates a new instance of SystemFile.
        /// </summary>
        /// <param name="database"></param>
        /// <param name="filetype"></param>
        internal SystemFile(Database database, FileType filetype, byte[] data)
            : base(database)
        {
            this.FileType = filetype;
            this.Id = IdProvider.GetNextId();
            this.IsLoaded = true;
            this.State = ItemState.New;
            // Keeps the given array reference. State is New even when data is null.
            this._data = data;
        }

        /// <summary>
        /// Creates a new instance of SystemFile.
        /// </summary>
        /// <param name="database"></param>
        /// <param name="filetype"></param>
        /// <param name="id"></param>
        internal SystemFile(Database database, FileType filetype, int id)
            : base(database)
        {
            this.FileType = filetype;
            this.Id = id;
            // Not loaded yet, so the first GetData reads the bytes from the database.
            this.IsLoaded = false;
            this.State = ItemState.Undefined;
        }

        /// <summary>
        /// Creates a new instance of SystemFile.
        /// </summary>
        /// <param name="database"></param>
        /// <param name="filetype"></param>
        /// <param name="id"></param>
        internal SystemFile(Database database, FileType filetype, int id, byte[] data)
            : base(database)
        {
            this.FileType = filetype;
            this.Id = id;
            // SetData marks the file loaded and sets the state to Modified, or Deleted for empty
            // data, so this constructor never yields New or Undefined.
            this.SetData(data);
        }

        public FileType FileType { get; private set; }

        public bool IsEmpty
        {
            get
            {
                // For example, id 7 not yet loaded reports false without fetching, whatever the
                // database holds.
                if (this.Id > 0 && !this.IsLoaded)
                {
                    return false;
                }
                else if (this.State == ItemState.Deleted)
                {
                    // A deleted file reads as empty even while bytes are still held.
                    return true;
                }

                return (this._data == null);
            }
        }

        private bool IsLoaded { get; set; }

        #region Public methods

        public override void Delete()
        {
            this.State = ItemState.Deleted;
        }

        public byte[] GetData()
        {
            if (!this.IsLoaded && this.Id > 0)
            {
                // The flag is set before the fetch, so if GetFileData throws, later calls return
                // the old value without retrying. Ids of zero or less are never fetched.
                this.IsLoaded = true;
                this._data = this.Database.GetFileData(this.Id);
            }

            return this._data;
        }

        public string GetDataString()
        {
            this.GetData();

            // Null or zero-length data gives an empty string.
            if (this._data != null && this._data.Length > 0)
            {
                return Encoding.Unicode.GetString(this._data);
            }

            return string.Empty;
        }

        public void SetData(byte[] data)
        {
            this._data = data;
            this.IsLoaded = true;

            // For example, SetData(new byte[0]) marks the file Deleted rather than storing an
            // empty file.
            if (this._data == null || this._data.Length == 0)
            {
                this.State = ItemState.Deleted;
            }
            else
            {
                this.State = ItemState.Modified;
            }
        }

        public void SetDataString(string data)
        {
            // A whitespace-only string such as "  " counts as no data and deletes the file.
            if (string.IsNullOrWhiteSpace(data))
            {
                this.SetData(null);
            }
            else
            {
                this.SetData(Encoding.Unicode.GetBytes(data));
            }
        }

        #endregion
    }
}
