/*
 * Stand-in for the CRM host's side of the add-in: the Application object handed to OnConnection
 * (settings kept in a file, a logger printing to the console, the splash message and the
 * BeforeConfigure event), and the create, connect and shutdown calls the host makes, late-bound.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using Nordalix.Logger;

namespace TelavoxHost
{
    public class HostApplication
    {
        public HostApplication(string settingsFile)
        {
            Settings = new HostSettings(settingsFile);
            LoggerFactory = new ConsoleLogger();
        }

        public object LoggerFactory { get; set; }

        public HostSettings Settings { get; private set; }

        public string Splash { get; private set; }

        public Delegate BeforeConfigure { get; private set; }

        public void SplashMessage(string message)
        {
            Splash = message;
            Console.WriteLine("Splash: " + message);
        }

        /// <summary>The add-in subscribes through the interface's event accessor.</summary>
        public virtual void add_BeforeConfigure(Delegate handler)
        {
            BeforeConfigure = Delegate.Combine(BeforeConfigure, handler);
        }

        /// <summary>Creates the add-in by its ProgId and connects it as the host does at startup.</summary>
        public dynamic Connect()
        {
            dynamic addin = Microsoft.VisualBasic.Interaction.CreateObject("LimeTelavox.Addin");
            var startup = Enum.ToObject(((object)addin).GetType().Assembly.GetType("Extensibility.ext_ConnectMode"), 1);
            Array custom = new object[0];
            addin.OnConnection(ComObject.Wrap(this), (dynamic)startup, new AddInInstance(), ref custom);
            return addin;
        }

        /// <summary>The add-in finishes its start on a worker thread; it is done once it listens to BeforeConfigure.</summary>
        public bool WaitForStartup()
        {
            for (var i = 0; i < 100 && BeforeConfigure == null; i++)
                Thread.Sleep(100);
            return BeforeConfigure != null;
        }

        /// <summary>Raises BeforeConfigure, as when the user opens the options, and returns the pages added.</summary>
        public List<object> Configure()
        {
            var pages = new PropertyPages();
            var args = new object[] { ComObject.Wrap(pages), false };
            BeforeConfigure?.DynamicInvoke(args);
            return pages.Pages;
        }

        public static void Shutdown(dynamic addin)
        {
            Array custom = new object[0];
            addin.OnBeginShutdown(ref custom);
        }
    }

    public class AddInInstance
    {
        public object Object { get; set; }
    }

    public class PropertyPages
    {
        public readonly List<object> Pages = new List<object>();

        public void Add(object page)
        {
            Pages.Add(page);
        }
    }

    /// <summary>
    /// The host's settings: sections of named values, kept as "section.name=value" lines in a file
    /// and written back on each change. Read gives the stored value as the type of the default.
    /// </summary>
    public class HostSettings
    {
        private readonly string _file;
        private readonly string _section;
        private readonly Dictionary<string, string> _values;

        public HostSettings(string file)
        {
            _file = file;
            _values = File.Exists(file)
                ? File.ReadAllLines(file).Where(l => l.Contains("=")).ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1))
                : new Dictionary<string, string>();
        }

        private HostSettings(HostSettings root, string section)
        {
            _file = root._file;
            _values = root._values;
            _section = section;
        }

        public HostSettings Item(string section)
        {
            return new HostSettings(this, section);
        }

        public object Read(string name, object defaultValue)
        {
            string value;
            lock (_values)
                if (!_values.TryGetValue(_section + "." + name, out value))
                    return defaultValue;
            if (defaultValue is bool)
                return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
            return defaultValue == null ? value : Convert.ChangeType(value, defaultValue.GetType(), CultureInfo.InvariantCulture);
        }

        public void Write(string name, object value)
        {
            lock (_values)
            {
                _values[_section + "." + name] = Convert.ToString(value, CultureInfo.InvariantCulture);
                File.WriteAllLines(_file, _values.Select(v => v.Key + "=" + v.Value));
            }
        }
    }

    /// <summary>The host's logger factory; every logger prints its lines to the console.</summary>
    public class ConsoleLogger : ILoggerFactory, ILogger
    {
        public void Log(string msg) { Console.WriteLine("LOG   " + msg); }
        public void LogError(string msg) { Console.WriteLine("ERROR " + msg); }
        public void LogWarning(string msg) { Console.WriteLine("WARN  " + msg); }
        public string Category { get { return "General"; } }
        public string Component { get { return "TelavoxHost"; } }
        public ILogger CreateLogger(object category, object component) { return this; }
        public bool IsEnabled(object category) { return true; }
        public void Register() { }
        public void Unregister() { }
        public void HookErrorHandling() { }
        public bool CategoryExists(object category) { return true; }
        public void TestHook() { }
        public ILogger DefaultLogger { get { return this; } }
    }

    /// <summary>
    /// Hands a host object to the add-in as a COM object: the add-in casts it to the host interfaces
    /// it declares itself, which COM answers by QueryInterface. Here any COM interface is granted and
    /// each call goes to the object's public member of the same name; interface results are wrapped too.
    /// </summary>
    public class ComObject : RealProxy, IRemotingTypeInfo
    {
        private readonly object _target;

        private ComObject(object target) : base(typeof(MarshalByRefObject))
        {
            _target = target;
        }

        public static object Wrap(object target)
        {
            return new ComObject(target).GetTransparentProxy();
        }

        public string TypeName { get; set; }

        public bool CanCastTo(Type type, object o)
        {
            return type.IsImport || type.IsInstanceOfType(_target);
        }

        public override IMessage Invoke(IMessage message)
        {
            var call = (IMethodCallMessage)message;
            var args = call.Args;
            try
            {
                var result = _target.GetType().GetMethod(call.MethodName).Invoke(_target, args);
                var type = ((MethodInfo)call.MethodBase).ReturnType;
                if (result != null && type.IsImport && !type.IsInstanceOfType(result))
                    result = Wrap(result);
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException e)
            {
                return new ReturnMessage(e.InnerException, call);
            }
        }
    }
}
