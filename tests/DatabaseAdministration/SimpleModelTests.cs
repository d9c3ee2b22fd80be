/*
 * Exercises the detached Simple model, in which items are requested, edited away from the database
 * and then pushed back with Merge or MergeAndSave. Each test opens its own copy with
 * DemoCopy.Open, and DemoCopy.Reopen gives a fresh view of what was saved. An item's state decides
 * what a merge does. A new item that was deleted is dropped, an unchanged item merges to itself,
 * and a save with nothing merged leaves the database timestamp as it was.
 */
using System.Linq;
using System.Xml.Linq;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Core.Templates;
using Nordalix.Database.Administration.Simple;
using Xunit;

namespace Nordalix.Tests.DatabaseAdministration
{
	/// <summary>004's detached (Simple) model, against a copy of the stand-in's demo database.</summary>
	public class SimpleModelTests
	{
		[Fact]
		public void DetachedCopiesAreRequestedChangedMergedAndSaved()
		{
			var database = DemoCopy.Open();
			var simple = database.SimpleDatabase;
			var table = simple.RequestNewTable();
			table.Name = "orders";
			table.DisplayName["en"] = "Order";
			var field = simple.RequestNewField("company", "integer");
			field.Name = "turnover";
			var user = simple.RequestNewUser();
			user.Username = "kim";
			var group = simple.RequestNewGroup();
			group.Name = "Buyers";
			group.AddMember(simple.GetUser("anna"));
			var policy = simple.RequestNewPolicy();
			policy.Name = "Buyers only";
			policy.AddMember(group, AccessType.ReadWriteAddDelete);
			var person = simple.GetTable("person");
			person.TableOrder = 9;
			var container = new SimpleItemContainer();
			// A single container carries new and changed items of several kinds, including the new
			// group that the new policy names as its member, so that one MergeAndSave writes them
			// together.
			container.AddItems(new SimpleItem[] { table, field, user, group, policy, person });
			simple.MergeAndSave(container);
			var filter = simple.RequestNewSynchronizationFilter();
			filter.Name = "Mobile";
			filter.SetParentTable("company");
			// The filter is merged on its own, through the MergeAndSave overload that takes a
			// single item.
			simple.MergeAndSave(filter);

			var copies = DemoCopy.Reopen(database).SimpleDatabase;
			Assert.Equal("Order", copies.GetTable("orders").DisplayName["en"]);
			Assert.Contains(copies.GetFields("company").ToList(), f => f.Name == "turnover" && f.Id > 1000);
			Assert.Equal(9, copies.GetTable("person").TableOrder);
			var buyers = copies.GetGroup("Buyers");
			// The group's only member is the existing user it was given, whose id in the demo data
			// is 2.
			Assert.Equal(new[] { 2 }, buyers.Users);
			Assert.Equal(AccessType.ReadWriteAddDelete, copies.GetPolicy("Buyers only").GetAccess(buyers));
			var mobile = copies.GetSynchronizationFilter("Mobile");
			Assert.Equal("company", mobile.ParentTable.Name);
			mobile.Name = "Road";
			copies.MergeAndSave(mobile);
			// Renaming the merged copy replaces the filter rather than adding a second one.
			Assert.Equal(new[] { "Road" }, DemoCopy.Reopen(database).SimpleDatabase.SynchronizationFilterNames);

			var kim = copies.GetUser("kim");
			kim.Delete();
			// A copy that has been deleted and merged removes the user from the saved database.
			copies.MergeAndSave(kim);
			Assert.False(DemoCopy.Reopen(database).SimpleDatabase.ContainsUser("kim"));
		}

		[Fact]
		public void ItemStatesDecideWhatAMergeDoes()
		{
			var database = DemoCopy.Open();
			var simple = database.SimpleDatabase;
			long timestamp = (long)DemoCopy.State(database).Element("database").Attribute("timestamp");

			var table = simple.RequestNewTable();
			table.Name = "draft";
			Assert.Equal(ItemState.New, table.State);
			table.Delete();
			// An item that was never saved and has been deleted merges to null and queues nothing.
			Assert.Null(simple.Merge(table));

			var company = simple.GetTable("company");
			Assert.Equal(ItemState.Unmodified, company.State);
			// Assigning a property its current value keeps the state Unmodified. Merging an
			// unmodified item then returns the same object and leaves the batch empty.
			company.TableOrder = company.TableOrder;
			Assert.Equal(ItemState.Unmodified, company.State);
			Assert.Same(company, simple.Merge(company));
			Assert.True(database.Batch.IsEmpty);

			company.TableOrder = 7;
			Assert.Equal(ItemState.Modified, company.State);
			company.Delete();
			// Once an item is deleted, further edits do not move it back to Modified.
			company.TableOrder = 8;
			Assert.Equal(ItemState.Deleted, company.State);

			// The company changes were never merged, so Save writes nothing and the timestamp
			// stays the same.
			simple.Save();
			Assert.Equal(timestamp, (long)DemoCopy.State(database).Element("database").Attribute("timestamp"));
		}

		[Fact]
		public void RequestingAPackagesFieldsLeavesTheTablesOwnFieldsAlone()
		{
			var database = DemoCopy.Open();
			// Only the fields the package had to create are returned. The package's email field
			// already exists on person and is left as it is.
			var fields = database.SimpleDatabase.RequestNewFields("person", (FieldPackageTemplate)database.Templates.Lookup("contact"));
			database.SimpleDatabase.Save();

			Assert.Equal(new[] { "website" }, fields.Select(f => f.Name).ToArray());
			Assert.Contains(DemoCopy.State(database).Element("database").Elements("table").Elements("field"), f => (string)f.Attribute("name") == "email");
		}
	}
}
