/*
 * Stand-in for the Telavox HTTP API that the add-in places calls through. It serves one account on
 * http://127.0.0.1:<port>/: "GET auth/login" checks HTTP Basic credentials and opens a session
 * (one Set-Cookie), "GET dial/<number>[?onlycallmobile=true]" places a call for an open session
 * and prints it. Replies are "application/json; charset=utf-8" {"message": ...}; a missing or
 * unknown session or wrong credentials give 401.
 *
 * Usage: TelavoxApiStandIn <port> <username> <password>
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Nordalix.Stubs
{
    public class TelavoxApiServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _account;
        private readonly HashSet<string> _sessions = new HashSet<string>();

        /// <summary>Calls placed, as "number onlycallmobile=True|False".</summary>
        public readonly List<string> Calls = new List<string>();

        public int Logins { get; private set; }

        public TelavoxApiServer(int port, string username, string password)
        {
            _account = username + ":" + password;
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>Ends every open session, as when they time out.</summary>
        public void EndSessions()
        {
            lock (_sessions)
                _sessions.Clear();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        public static void Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("Usage: TelavoxApiStandIn <port> <username> <password>");
                Environment.Exit(2);
            }
            new TelavoxApiServer(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine("Telavox API stand-in on http://127.0.0.1:{0}/ for {1}", args[0], args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                var request = context.Request;
                var path = request.Url.AbsolutePath;
                if (request.HttpMethod == "GET" && path == "/auth/login")
                    Login(context);
                else if (request.HttpMethod == "GET" && path.StartsWith("/dial/"))
                    Dial(context, path.Substring("/dial/".Length));
                else
                    Reply(context, 404, "Not found");
            }
        }

        private void Login(HttpListenerContext context)
        {
            var authorization = context.Request.Headers["Authorization"] ?? "";
            string credentials = null;
            try
            {
                if (authorization.StartsWith("Basic "))
                    credentials = Encoding.GetEncoding("ISO-8859-1").GetString(Convert.FromBase64String(authorization.Substring(6)));
            }
            catch (FormatException)
            {
            }
            if (credentials != _account)
            {
                Console.WriteLine("Login refused");
                Reply(context, 401, "Unauthorized");
                return;
            }

            var session = Guid.NewGuid().ToString("N");
            lock (_sessions)
                _sessions.Add(session);
            Logins++;
            Console.WriteLine("Login {0}", _account.Split(':')[0]);
            context.Response.AddHeader("Set-Cookie", "session=" + session + "; Path=/; HttpOnly");
            Reply(context, 200, "OK");
        }

        private void Dial(HttpListenerContext context, string number)
        {
            var session = (context.Request.Headers["Cookie"] ?? "").Split(';')
                .Select(part => part.Trim())
                .Where(part => part.StartsWith("session="))
                .Select(part => part.Substring("session=".Length))
                .FirstOrDefault();
            bool open;
            lock (_sessions)
                open = session != null && _sessions.Contains(session);
            if (!open)
            {
                Console.WriteLine("Dial {0} refused: no session", number);
                Reply(context, 401, "Unauthorized");
                return;
            }

            var call = number + " onlycallmobile=" + (context.Request.QueryString["onlycallmobile"] == "true");
            lock (Calls)
                Calls.Add(call);
            Console.WriteLine("Dial {0}", call);
            Reply(context, 200, "OK");
        }

        private static void Reply(HttpListenerContext context, int status, string message)
        {
            var body = Encoding.UTF8.GetBytes("{\"message\":\"" + message + "\"}");
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
