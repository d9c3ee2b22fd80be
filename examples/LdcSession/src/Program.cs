// 003's jobs against the data component's stand-in: a session, a data batch, stored procedures.
// Usage: mono LdcSessionExample.exe [database user password]   (defaults: demo anna anna-pw)
using System;
using System.Linq;
using System.Xml.Linq;
using Nordalix.Database.Ldc;

class Program
{
    static void Main(string[] args)
    {
        string database = args.Length > 0 ? args[0] : "demo";
        string user = args.Length > 1 ? args[1] : "anna";
        string password = args.Length > 2 ? args[2] : "anna-pw";

        // 1. Session: log in, resume by id, ask for administrator, log out; a wrong password and a stale id fail.
        var session = new LdcSession(database);
        session.Login(user, password);
        var resumed = new LdcSession(database);
        resumed.Login(session.Identifier);
        Console.WriteLine("session {0}, administrator: {1}", session.Identifier, resumed.IsAdministrator());
        try { new LdcSession(database).Login(user, password + "x"); }
        catch (Exception e) { Console.WriteLine("wrong password: " + e.Message); }

        // 2. Batch: add a company, commit, update and remove it; read the table back after each commit.
        using (var batch = new LdcDatabase(session))
        {
            batch.AddDatabase("<xml><company idcompany=\"-1\" name=\"Example Trading AB\" city=\"Malmö\"/></xml>");
            string id = XElement.Parse(batch.UpdateBatch2()).Element("record").Attribute("idnew").Value;
            Console.WriteLine("added company {0}: {1}", id, Records("company", database).Data.Elements().Last());
            batch.UpdateDatabase("<xml><company idcompany=\"" + id + "\" city=\"Ystad\"/></xml>");
            batch.UpdateBatch2();
            Console.WriteLine("updated: " + Records("company", database).Data.Elements().Last());
            batch.RemoveDatabase("<xml><company idcompany=\"" + id + "\"/></xml>");
            batch.UpdateBatch2();
            Console.WriteLine("removed; companies left: " + Records("company", database).OutputParameters["@@count"]);
        }

        // 3. Stored procedures: input and in/out parameters, data, output values, return value; an unknown one fails.
        var add = new StoredProcedure(database, "lsp_syncaddfilter");
        add.Parameters.Add("@@name", "Example filter");
        add.Parameters.Add("@@filter", "<syncfilter/>");
        add.Parameters.Add("@@idsyncfilter", 0, ParameterDirection.InOut);
        ProcedureResult added = add.Execute();
        Console.WriteLine("filter id {0}, return value {1}", added.OutputParameters["@@idsyncfilter"], added.ReturnValue);
        Console.WriteLine(new StoredProcedure(database, "lsp_syncgetfilters").Execute().Data);
        try { new StoredProcedure(database, "lsp_nosuchprocedure").Execute(); }
        catch (StoredProcedureNotFoundException e) { Console.WriteLine("not found: " + e.ProcedureName); }

        string identifier = session.Identifier;
        session.Logout();
        try { new LdcSession(database).Login(identifier); }
        catch (Exception e) { Console.WriteLine("stale id: " + e.GetType().Name); }
    }

    static ProcedureResult Records(string table, string database)
    {
        var procedure = new StoredProcedure(database, "csp_getrecords");
        procedure.Parameters.Add("@@table", table);
        procedure.Parameters.Add("@@count", 0, ParameterDirection.InOut);
        return procedure.Execute();
    }
}
