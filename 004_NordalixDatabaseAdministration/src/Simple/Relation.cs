using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Nordalix.Database.Administration.Core;

namespace Nordalix.Database.Administration.Simple
{
	/// <summary>
	/// Represents a relation between two tables using a refer attribute.
	/// </summary>
	[DataContract(IsReference = true)]
	public class Relation : AttributedItem
	{
		#region Creation

		/// <summary>
		/// Initializes a new instance of Relation class.
		/// </summary>
		/// <param name="id">
		/// The id of the object to represent.
		/// </param>
		internal Relation(int id,
			Dictionary<string, Core.Attribute> attributes,
			RelationField field1, RelationField field2)
			: base(attributes, null)
		{
            if (field1 == null)
			{
                throw new ArgumentRequiredException("field1");
			}
			else if (field2 == null)
			{
				throw new ArgumentRequiredException("field2");
			}

			this.Id = id;
			this.State = (id < 0) ? ItemState.New : ItemState.Undefined;
			this.Field1 = field1;
			this.Field2 = field2;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the first relation field.
		/// </summary>
		[DataMember]
		public RelationField Field1 { get; internal set; }

		/// <summary>
		/// Gets the second relation field.
		/// </summary>
		[DataMember]
		public RelationField Field2 { get; internal set; }

		#endregion
	}
}
