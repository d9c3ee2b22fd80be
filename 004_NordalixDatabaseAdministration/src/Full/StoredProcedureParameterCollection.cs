using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using Nordalix.Database.Administration.Core;
using System.Runtime.InteropServices;
using ParameterDirection = Nordalix.Database.Ldc.ParameterDirection;

namespace Nordalix.Database.Administration.Full
{
    public sealed class StoredProcedureParameterCollection
    {
        private Dictionary<string, StoredProcedureParameter> _parameters = new Dictionary<string, StoredProcedureParameter>();

        internal StoredProcedureParameterCollection(StoredProcedure procedure)
        {
            if (procedure == null)
            {
                throw new ArgumentException("database must be specified.");
            }

            Procedure = procedure;
            if (Procedure.Element != null)
            {
                foreach (XElement element in Procedure.Element.Elements("parameter"))
                {
                    StoredProcedureParameter parameter = new StoredProcedureParameter(element);
                    _parameters.Add(parameter.Name, parameter);
                }
            }
        }

        internal StoredProcedureParameterCollection(StoredProcedure procedure, IEnumerable<XElement> elements)
        {
            if (procedure == null)
            {
                throw new ArgumentException("database must be specified.");
            }

            if (elements == null)
            {
                throw new ArgumentException("elements must be specified.");
            }

            Procedure = procedure;
            foreach (XElement element in elements)
            {
                StoredProcedureParameter parameter = new StoredProcedureParameter(element);
                _parameters.Add(parameter.Name, parameter);
            }
        }


        /// <summary>
        /// Gets the <see cref="StoredProcedureParameter"/> with the specified index.
        /// </summary>
        public StoredProcedureParameter this[int index]
        {
            get
            {
                if (index < 0 || index >= _parameters.Count)
                {
                    throw new IndexOutOfRangeException();
                }

                return _parameters.Values.ElementAt(index);
            }
        }

        /// <summary>
        /// Gets the <see cref="StoredProcedureParameter"/> with the specified name.
        /// </summary>
        public StoredProcedureParameter this[string name]
        {
            get
            {
                StoredProcedureParameter parameter = Lookup(name);
                if (parameter == null)
                {
                    throw new System.ArgumentOutOfRangeException(string.Format("The collection does not contain the parameter '{0}'.", name));
                }

                return parameter;
            }
        }

        /// <summary>
        /// Gets the number of parameters in the collection.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get
            {
                return _parameters.Count;
            }
        }

        /// <summary>
        /// Gets or sets the stored procedure owning this parameter collection.
        /// </summary>
        /// <value>The procedure.</value>
        private StoredProcedure Procedure
        {
            get;
            set;
        }

        /// <summary>
        /// Returns an array with XElements representing the parameters.
        /// </summary>
        /// <value>The XML.</value>
        public XElement[] Xml
        {
            get
            {
                List<XElement> elements = new List<XElement>();
                foreach (StoredProcedureParameter procedure in _parameters.Values)
                {
                    elements.Add(procedure.Xml);
                }

                return elements.ToArray();
            }
        }

        /// <summary>
        /// Adds a parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        public void Add(string name, object value)
        {         
            if (Procedure.IsSystem)
            {
                throw new Exception("Parameters cannot be added to system stored procedures.");
            }

            _parameters.Add(name, new StoredProcedureParameter(name, value));
        }

        /// <summary>
        /// Adds a parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <param name="direction">The direction of the parameter.</param>
        public void Add(string name, object value, ParameterDirection direction)
        {
            if (Procedure.IsSystem)
            {
                throw new Exception("Parameters cannot be added to system stored procedures.");
            }

            _parameters.Add(name, new StoredProcedureParameter(name, value, direction));
        }

        /// <summary>
        /// Adds a parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <param name="type">The type of the parameter.</param>
        public void Add(string name, object value, VarEnum type)
        {
            if (Procedure.IsSystem)
            {
                throw new Exception("Parameters cannot be added to system stored procedures.");
            }

            _parameters.Add(name, new StoredProcedureParameter(name, value, type));
        }

        /// <summary>
        /// Adds a parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <param name="type">The type of the parameter.</param>
        /// <param name="direction">The direction of the parameter</param>
        public void Add(string name, object value, VarEnum type, ParameterDirection direction)
        {
            if (Procedure.IsSystem)
            {
                throw new Exception("Parameters cannot be added to system stored procedures.");
            }

            _parameters.Add(name, new StoredProcedureParameter(name, value, type, direction, 0));
        }

        /// <summary>
        /// Adds a parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <param name="length">The length of the parameter. Used for string and "character" types only.</param>
        public void Add(string name, object value, int length)
        {
            if (Procedure.IsSystem)
            {
                throw new Exception("Parameters cannot be added to system stored procedures.");
            }

            _parameters.Add(name, new StoredProcedureParameter(name, value, length));
        }

        /// <summary>
        /// Adds a parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <param name="direction">The direction of the parameter</param>
        /// <param name="length">The length of the parameter. Used for string and "character" types only.</param>
        public void Add(string name, object value, ParameterDirection direction, int length)
        {
            if (Procedure.IsSystem)
            {
                throw new Exception("Parameters cannot be added to system stored procedures.");
            }

            _parameters.Add(name, new StoredProcedureParameter(name, value, direction, length));
        }

        /// <summary>
        /// Adds a parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <param name="type">The type of the parameter.</param>
        /// <param name="length">The length of the parameter. Used for string and "character" types only.</param>
        public void Add(string name, object value, VarEnum type, int length)
        {
            if (Procedure.IsSystem)
            {
                throw new Exception("Parameters cannot be added to system stored procedures.");
            }

            _parameters.Add(name, new StoredProcedureParameter(name, value, type, length));
        }

        /// <summary>
        /// Adds a parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <param name="type">The type of the parameter.</param>
        /// <param name="direction">The direction of the parameter</param>
        /// <param name="length">The length of the parameter. Used for string and "character" types only.</param>
        public void Add(string name, object value, VarEnum type, ParameterDirection direction, int length)
        {
            if (Procedure.IsSystem)
            {
                throw new Exception("Parameters cannot be added to system stored procedures.");
            }

            _parameters.Add(name, new StoredProcedureParameter(name, value, type, direction, length));
        }

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns>An enumerator over the parameters.</returns>
        public List<StoredProcedureParameter>.Enumerator GetEnumerator()
        {
            return _parameters.Values.ToList().GetEnumerator();
        }

        /// <summary>
        /// Lookups the specified parameter.
        /// </summary>
        /// <param name="name">The name of the parameter to lookup.</param>
        /// <returns>The parameter with the specified name.</returns>
        public StoredProcedureParameter Lookup(string name)
        {
            return _parameters.Values.ToList().FirstOrDefault(p => String.Compare(p.Name, name, true) == 0);
        }

        /// <summary>
        /// Removes the specified parameter from the collection.
        /// </summary>
        /// <param name="name">The name of the parameter to remove.</param>
        public void Remove(string name)
        {
            if (Procedure.IsSystem)
            {
                throw new Exception("Parameters cannot be removed from system stored procedures.");
            }

            StoredProcedureParameter parameter = Lookup(name);
            if (parameter != null)
            {
                _parameters.Remove(parameter.Name);
            }
        }
    }
}
