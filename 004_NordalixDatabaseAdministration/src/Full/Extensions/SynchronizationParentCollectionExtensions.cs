using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core.Utils;
using Nordalix.Database.Administration.Simple;

namespace Nordalix.Database.Administration.Full.Extensions
{
	internal static class SynchronizationParentCollectionExtensions
	{
		internal static bool IsAutoCorrected(this SynchronizationParentCollection This, XElement[] sourceElements)
		{
			if (This.ActiveParents.Count() == 0)
			{
				// we have no parents in database 

				if (sourceElements == null || sourceElements.Count() == 0)
				{
					// nor in updated settings file
					return false;
				}

			}

			if (This.ActiveParents.Count() > 0)
			{
				// but we have parents in database but not in the updated file
				if (sourceElements == null || sourceElements.Count() == 0)
				{
					return true;
				}
			}

			// compare the parents - if one is missing, we're auto corrected

			var databaseParentKeys = new List<string>(
				from p in This.ActiveParents
				select string.Format("{0}.{1}", p.ParentTable.Id, p.ParentField.Name));

			var xmlParentKeys = new List<string>(
				from e in sourceElements
				select string.Format("{0}.{1}", e.GetAttributeValueString("idtable"), e.GetAttributeValueString("field")));

			// Check if all database parents exist in xml file
			if (databaseParentKeys.Any(k => !xmlParentKeys.Contains(k)))
			{
				return true;
			}

			// check if all parents from the xml file exist in database
			if (xmlParentKeys.Any(k => !databaseParentKeys.Contains(k)))
			{
				return true;
			}

			return false;
		}
	}
}
