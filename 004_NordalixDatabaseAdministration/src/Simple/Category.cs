/*
 * Serializable category item built from attributes and a template, whose state comes from its id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Templates;

namespace Nordalix.Database.Administration.Simple
{
	[DataContract(IsReference = true)]
	public class Category : AttributedItem
	{
		internal Category(int id, Dictionary<string, Core.Attribute> attributes, Template template)
			: base(attributes, template)
		{
			Id = id;
			// A negative id marks an unsaved item: -1 gives New, while 0 or 5 give Unchanged.
			State = (id < 0) ? ItemState.New : ItemState.Unchanged;
		}

		[DataMember]
		public bool IsShared { get; internal set; }
	}
}
