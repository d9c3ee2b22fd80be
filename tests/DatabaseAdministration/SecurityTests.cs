/*
 * Exercises users, groups and access policies end to end against databases opened through Admin.
 * Items are added or changed on one Database object, written with Save, and checked through a
 * second object opened under another login. The user, group and policy with id 1 reject every
 * change that would weaken them, and the batch stays empty. Ids handed out before saving are
 * negative and are replaced on Save by server ids above 1000, even where new items refer to each
 * other. A stored procedure is also run with an in-out parameter, and its failure cases are
 * checked.
 */
using System.Linq;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Exceptions;
using Nordalix.Database.Administration.Full;
using Xunit;
using AdminDatabase = Nordalix.Database.Administration.Full.Database;
using ParameterDirection = Nordalix.Database.Ldc.ParameterDirection;

namespace Nordalix.Tests.DatabaseAdministration
{
	/// <summary>004's security and procedure jobs (6, 8), the administrator's protections and the new-id mapping.</summary>
	public class SecurityTests
	{
		[Fact]
		public void UsersGroupsAndPoliciesAreSaved()
		{
			AdminDatabase database = Admin.Create("dbadmin-security");
			User user = database.Users.Add("eva");
			user.Password = "eva-pw";
			Group group = database.Groups.Add("Managers");
			group.AddMember(user);
			Policy policy = database.Policies.Add("Projects");
			policy.AddMember(group, AccessType.ReadWriteAddDelete);
			database.Save();

			// Opening under the new login shows the saved password works. The group's Users list
			// holds user ids, not user objects.
			AdminDatabase asEva = Admin.Open("dbadmin-security", "eva", "eva-pw");
			Assert.Equal(new[] { user.Id }, asEva.Groups.Lookup("Managers").Users);
			Assert.Equal(AccessType.ReadWriteAddDelete, asEva.Policies.Lookup(policy.Id).GetAccess(group.Id));
			// Id 1 is the administrators group: a new policy grants it full access as well, which
			// is why it is still the one member left at the end.
			Assert.Equal(AccessType.ReadWriteAddDelete, asEva.Policies.Lookup(policy.Id).GetAccess(1));

			Group managers = asEva.Groups.Lookup(group.Id);
			managers.RemoveMember(asEva.Users.Lookup(user.Id));
			// The raw access value is read back unchanged through the first Database object once
			// it has been refreshed.
			asEva.Policies.Lookup(policy.Id).UpdateAccess(managers, (AccessType)3);
			asEva.Save();
			// Refresh(false) makes this older Database object reread what asEva saved. Without it,
			// the assertions below would see its earlier members and access.
			database.Refresh(false);
			Assert.Empty(database.Groups.Lookup(group.Id).Users);
			Assert.Equal((AccessType)3, database.Policies.Lookup(policy.Id).GetAccess(group.Id));
			database.Policies.Lookup(policy.Id).RemoveMember(group.Id);
			database.Save();
			// With the group removed, only the administrators group, id 1, is still a member of
			// the policy.
			Assert.Equal(new[] { 1 }, Admin.Open("dbadmin-security", "admin", "admin-pw").Policies.Lookup(policy.Id).Members);
		}

		[Fact]
		public void TheAdministratorKeepsItsGroupAndFullAccess()
		{
			// The demo database is opened directly rather than as a copy, and nothing here is
			// saved. The closing IsEmpty check shows that none of these calls queued a change.
			AdminDatabase database = Admin.Open("demo", "admin", "admin-pw");
			Group administrators = database.Groups.Lookup(1);
			Policy policy = database.Policies.Lookup(1);
			Assert.Throws<RemoveAdminUserFromGroupException>(() => administrators.RemoveMember(database.Users.Lookup(1)));
			Assert.Throws<RemoveAdministratorGroupAccessException>(() => policy.RemoveMember(administrators));
			Assert.Throws<ModifyAdministratorGroupAccessException>(() => policy.UpdateAccess(administrators, (AccessType)1));
			// Adding the administrators group again with a lower access does not throw, but it
			// changes nothing: access stays ReadWriteAddDelete and no batch entry is made.
			policy.AddMember(administrators, (AccessType)1);
			Assert.Equal(AccessType.ReadWriteAddDelete, policy.GetAccess(administrators));
			// Policy 1 applies to the tables company and person, in that order.
			Assert.Equal(new[] { "company", "person" }, policy.AppliedTo.OfType<Table>().Select(t => t.Name).ToArray());
			Assert.Throws<AttributeNotWriteableException>(() => database.Users.Lookup(1).IsActive = false);
			Assert.Throws<AttributeNotWriteableException>(() => administrators.Name = "Admins");
			Assert.Throws<DeleteSystemItemException>(() => database.Users.Lookup(1).Delete());
			Assert.True(database.Batch.IsEmpty);
		}

		[Fact]
		public void NewItemsNamingEachOtherGetTheirNewIds()
		{
			AdminDatabase database = Admin.Create("dbadmin-ids");
			Policy policy = database.Policies.Add("Clients");
			Group group = database.Groups.Add("Sellers");
			policy.AddMember(group, AccessType.ReadWriteAddDelete);
			User user = database.Users.Add("olof");
			group.AddMember(user);
			Table table = database.Tables.Add("client");
			table.Policy = policy;
			table.DisplayName.SetString("en", "Client");
			// These are captured before Save because Save rewrites the Id properties of these same
			// objects.
			int[] temporary = { policy.Id, group.Id, user.Id, table.Id };
			database.Save();

			// Before saving every id is negative; after saving every id is above 1000.
			Assert.True(temporary.All(id => id < 0) && new[] { policy.Id, group.Id, user.Id, table.Id }.All(id => id > 1000));
			AdminDatabase again = Admin.Open("dbadmin-ids", "admin", "admin-pw");
			// The links made while the ids were temporary are stored under the new ids: the policy
			// keeps group 1 and the new group, the group keeps the user, and the table keeps the
			// policy.
			Assert.Equal(new[] { 1, group.Id }, again.Policies.Lookup(policy.Id).Members);
			Assert.Equal(new[] { user.Id }, again.Groups.Lookup(group.Id).Users);
			Assert.Equal(policy.Id, again.Tables.Lookup(table.Id).Policy.Id);
			Assert.Equal("Client", again.Tables.Lookup(table.Id).DisplayName.GetString("en"));
		}

		[Fact]
		public void StoredProceduresRunWithParameters()
		{
			// The procedure runs under a non-administrator login.
			AdminDatabase database = Admin.Open("demo", "anna", "anna-pw");
			var procedure = new StoredProcedure(database, "csp_getrecords");
			procedure.Parameters.Add("@@table", "person");
			// The in-out count goes in as 0 and comes back as the number of person elements
			// returned.
			procedure.Parameters.Add("@@count", 0, ParameterDirection.InOut);
			StoredProcedureResult result = procedure.Execute();
			Assert.Equal(result.Data.Elements("person").Count(), (int)result.OutputParameters["@@count"]);
			Assert.Equal("Holm", (string)result.Data.Element("person").Attribute("lastname"));

			// The constructor that takes a server and a database name accepts a missing procedure
			// name. The failure only comes from Execute.
			Assert.Throws<StoredProcedureNotFoundException>(() => new StoredProcedure(Admin.Server, "demo", "csp_missing").Execute());
			var wrong = new StoredProcedure(database, "csp_getrecords");
			wrong.Parameters.Add("@@table", "nothing");
			Assert.Throws<StoredProcedureExecutionException>(() => wrong.Execute());
			// Adding the long value, which is outside the int range, records the valuetype
			// asserted below in the parameter's XML.
			wrong.Parameters.Add("@@count", 5000000000L);
			Assert.Equal("20", (string)wrong.Parameters.Lookup("@@count").Xml.Attribute("valuetype"));
		}
	}
}
