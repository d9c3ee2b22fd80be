// 004 as an admin tool uses it: create a database on a server, add a table with a field, a user in a group and a
// policy for the table, save, and print the structure.
// Usage: mono DatabaseAdminExample.exe [server [database]]   (defaults: 127.0.0.1 projects; the stand-in serves any server)
using System;
using Nordalix.Database.Administration.Core;
using Nordalix.Database.Administration.Full;

class Program
{
    static void Main(string[] args)
    {
        string server = args.Length > 0 ? args[0] : "127.0.0.1";
        string name = args.Length > 1 ? args[1] : "projects";

        // The server's databases and the languages a new database may have.
        var databases = new Databases(server);
        foreach (Database existing in databases)
        {
            Console.WriteLine("database on {0}: {1}", server, existing.Name);
        }

        var request = databases.CreateDatabaseRequest();
        request.Name = name;
        request.DataSource = server;
        request.AdminPassword = "admin-pw";
        request.SetActiveLanguages(new[] { "en", "sv" });
        Database database = databases.Add(request);
        Console.WriteLine("created {0} (catalog {1}, collation {2})", database.Name, database.InitialCatalog, database.Collation);

        database.Open("admin", "admin-pw");
        Table table = database.Tables.Add("project");
        table.DisplayName.SetString("en", "Project");
        table.DisplayName.SetString("sv", "Projekt");
        Field field = table.Fields.Add("title", "string");
        field.DisplayName.SetString("en", "Title");
        field.DisplayName.SetString("sv", "Titel");

        User user = database.Users.Add("eva");
        user.Password = "eva-pw";
        user.Fullname = "Eva Holm";
        Group group = database.Groups.Add("Project managers");
        group.AddMember(user);
        Policy policy = database.Policies.Add("Projects");
        policy.AddMember(group, AccessType.ReadWriteAddDelete);
        table.Policy = policy;
        database.Save();
        Console.WriteLine("saved: table {0}, field {1}, user {2}, group {3}, policy {4}", table.Id, field.Id, user.Id, group.Id, policy.Id);

        database.Close();
        var asEva = new Database(server, name);
        asEva.Open("eva", "eva-pw");
        Console.WriteLine(asEva.Xml);
        asEva.Close();
    }
}
