/*
 * Process-wide entry point for loggers. On first use it searches loaded assemblies for a single
 * ILoggerFactory implementation and delegates to it, falling back to NullLogger when none is
 * found.
 */
namespace Nordalix.AutoUpdate.Logging
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    public sealed class LoggerFactory
    {
        private static readonly object _syncRoot = new object();
        private static LoggerFactory _instance;
        private readonly ILoggerFactory _factoryObject;

        /// <summary>
        /// Only assemblies loaded when Instance is first read are scanned, and that read happens
        /// from the static logger fields of other classes; a factory in an assembly loaded later is
        /// never seen. Two or more candidates throw, and the exception surfaces from the static
        /// initialiser that first read Instance.
        /// </summary>
        private LoggerFactory()
        {
            var ifType = typeof(ILoggerFactory);

            // Collect factory impls.
            var items =
                AppDomain.CurrentDomain
                    .GetAssemblies()
                    .SelectMany(_GetAsmTypes)
                    .Where(
                        p =>
                        ifType.IsAssignableFrom(p) &&
                        (p.IsInterface == false) &&
                        (p.GetConstructor(new Type[0]) != null)).ToList();

            if (items.Count > 1)
            {
                throw new
                    InvalidOperationException(string.Format(
                        "More than one type that implement {0} found: {1}",
                        typeof(ILoggerFactory).FullName,
                        string.Join(", ", items.Select(t => t.FullName))));
            }
            if (items.Count == 1)
            {
                _factoryObject =
                    Activator.CreateInstance(items[0], true)
                        as ILoggerFactory;
            }
        }

        /// <summary>
        /// An assembly whose types fail to load contributes nothing, and the scan continues.
        /// </summary>
        private static IEnumerable<Type> _GetAsmTypes(Assembly asm)
        {
            try
            {
                return asm.GetTypes();
            }
            catch (ReflectionTypeLoadException)
            {
                return Enumerable.Empty<Type>();
            }
        }

        public static LoggerFactory Instance
        {
            get
            {
                // Double-checked lock: the outer check skips locking once the instance is set, and
                // the inner check stops two threads from both building and scanning.
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new LoggerFactory();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Falls back to NullLogger both when no factory was found and when the factory returns
        /// null.
        /// </summary>
        public ILogger GetLogger(string name)
            => _factoryObject?.GetLogger(name) ?? NullLogger.Instance;
    }
}
