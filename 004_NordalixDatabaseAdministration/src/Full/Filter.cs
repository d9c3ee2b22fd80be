/*
 * Represents a stored filter file whose properties are read from and written to named attributes
 * through the File base class. Both constructors require the owning FilterCollection and keep it
 * in Filters. Cost and Points parse attribute text and return null when it is not an integer, and
 * CacheData is false for every filter. LastAccessedBy caches the looked-up User and queries the
 * database users again only when the stored lastaccessuser id changes.
 */
using System;
using Nordalix.Database.Administration.Core;

using System.Xml.Linq;
using Nordalix.Database.Administration.Core.Utils;

namespace Nordalix.Database.Administration.Full
{
    public class Filter : File
    {
        private User _lastAccessedBy;

        internal Filter(Database database, FilterCollection filters)
            : base(database, filters)
        {
            // This check runs only after the base constructor has already received filters.
            if (filters == null)
            {
                throw new ArgumentException("filters must be specifed.");
            }

            Filters = filters;
        }

        internal Filter(Database database, FilterCollection filters, XElement element)
            : base(database, filters, element)
        {
            if (filters == null)
            {
                throw new ArgumentException("filters must be specifed.");
            }

            Filters = filters;
        }

        #region Public Properties

        public int? Cost
        {
            get
            {
                int cost;
                // A missing, empty or non-numeric cost gives null rather than 0.
                if (Int32.TryParse(GetAttribute("cost"), out cost))
                {
                    return cost;
                }
                return null;
            }
        }

        protected override bool CacheData
        {
            get
            {
                //Vi sparar aldrig SQL-Queryn för filter.
                return false;
            }
        }

        public User CreatedBy
        {
            get
            {
                // The as cast yields null whenever the stored value is not a User.
                return GetAttribute("iduser", (object)null) as User;
            }
        }

        public string Description
        {
            get
            {
                return GetAttribute("description");
            }
            set
            {
                SetAttribute("description", value);
            }
        }

        protected override int FileTypeId
        {
            get
            {
                return 111;
            }
        }

        public FilterCollection Filters { get; private set; }

        public string Folder
        {
            get
            {
                return GetAttribute("folder");
            }
            set
            {
                SetAttribute("folder", value);
            }
        }

        public DateTime? LastAccessed
        {
            get
            {
                return GetAttributeDate("lastaccesstime");
            }
        }

        public User LastAccessedBy
        {
            get
            {
                // For example, if lastaccessuser changes from 12 to 15, the cached user with Id 12
                // no longer matches, so Users.Lookup(15) runs. With no attribute the id read is 0.
                if (_lastAccessedBy == null || _lastAccessedBy.Id != GetAttribute("lastaccessuser", 0))
                {
                    _lastAccessedBy = this.Database.Users.Lookup(GetAttribute("lastaccessuser", 0));
                }

                return _lastAccessedBy;
            }
        }

        public string Name
        {
            get
            {
                return GetAttribute("name");
            }
            set
            {
                SetAttribute("name", value);
            }
        }

        public int? Points
        {
            get
            {
                int points;
                // As with Cost, text that does not parse as an integer yields null.
                if (Int32.TryParse(GetAttribute("points"), out points))
                {
                    return points;
                }
                return null;
            }
        }

        public Policy Policy
        {
            get
            {
                return GetAttribute("idpolicy", (object)null) as Policy;
            }
            set
            {
                SetAttribute("idpolicy", value);
            }
        }

        public DateTime? Timestamp
        {
            get
            {
                return GetAttributeDate("timestamp");
            }
        }

        #endregion Public Properties
    }
}
