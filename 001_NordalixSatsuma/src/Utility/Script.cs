/*
 * Holds one process-wide COM script engine and evaluates script text through it. Initialize must
 * run first: it creates the extension object from its ProgID once and passes it the INI file path
 * whenever that path changes. It also creates the script object once, exposing the extensions to
 * scripts as "ParExtensions". Evaluate and EvaluateToString escape line breaks and tabs before
 * evaluation and unescape the result. Release frees both COM objects so that a later Initialize
 * starts over.
 */
using log4net;
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Nordalix.Satsuma.Utility
{
    public static class Script
    {
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static object _extensions;

        /// <summary>
        /// The last INI path handed to the extension object. Release resets it, so the next
        /// Initialize sets the property again.
        /// </summary>
        private static string _iniFile;

        // Script object.
        private static BELLEVAN.IScript _script;

        public static void Initialize(string iniFile)
        {
            if(_script == null || _extensions == null)
                Log.Debug("Initializing the script engine.");

            // Get reference to the ParExtensions object.
            if (_extensions == null)
                _extensions = CreateComObject("LLVBSX01.Extensions");

            // Set the IniFile property.
            if (_extensions != null && string.Compare(iniFile, _iniFile, StringComparison.OrdinalIgnoreCase) != 0)
            {
                // A late-bound property set through reflection. The path is compared
                // case-insensitively, so re-initializing with the same file in a different case
                // skips this step.
                _extensions.GetType().InvokeMember("IniFile", BindingFlags.SetProperty, null, _extensions, new object[] { iniFile });
                _iniFile = iniFile;
            }
            
            // Create the script object.
            if (_script == null && _extensions != null)
            {
                // The script object is created only once the extension object exists, so a failed
                // ProgID leaves the engine uninitialized and evaluations return nothing.
                _script = (BELLEVAN.Script)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("B0354111-9270-4EA9-90AF-D076D240B794")));

                if(_script != null)
                    _script.AddObject("ParExtensions", _extensions);
            }
        }

        #region Private Methods
        private static object CreateComObject(string progId)
        {
            object obj = null;

            try
            {
                // Passing false makes an unregistered ProgID return null instead of throwing. An
                // exception from CreateInstance still propagates after the finally block logs the
                // failure.
                Type type = Type.GetTypeFromProgID(progId, false);

                if (type != null)
                    obj = Activator.CreateInstance(type);
            }
            finally
            {
                if(obj != null)
                    Log.InfoFormat("Successfully created a COM object instance. [progid={0}]", progId);
                else
                    Log.InfoFormat("Failed to create a COM object instance. [progid={0}]", progId);
            }

            return obj;
        }
        #endregion

        public static object Evaluate(string script)
        {
            object value = null;

            if (_script != null)
            {
                // Format the string so that we can use line feed to separate multiple statements.
                script = script.Replace(Environment.NewLine, "\n");
                // Turns each line feed into the two characters backslash and n, and tabs likewise,
                // so a multi-line script reaches Eval as a single line. Environment.NewLine is
                // normalized first so that CRLF leaves no stray carriage return.
                script = script.Replace("\n", "\\n");
                script = script.Replace("\t", "\\t");

                try
                {
                    // Evalute the script.
                    value = _script.Eval(script);
                }
                catch(Exception ex)
                {
					Log.Error("Failed to evaluate expression", ex);
                    value = null;
                }

                // Format the output string (replaces the ". See the escape char above.
                if (value != null)
                {
                    // A non-null result is returned as a trimmed string, with the escapes turned
                    // back into line feeds and tabs.
                    value = value.ToString().Trim().Replace("\\n", "\n").Replace("\\t", "\t");
                }
            }

            return value;
        }

        /// <summary>
        /// Uses the same escaping as Evaluate, but returns an empty string instead of null when the
        /// engine is missing, evaluation throws, or Eval returns null.
        /// </summary>
        public static string EvaluateToString(string script)
        {
            string value = string.Empty;

            if (_script != null)
            {
                //Format the string so that we can use line feed to separate multiple statements.
                script = script.Replace(Environment.NewLine, "\n");
                script = script.Replace("\n", "\\n");
                script = script.Replace("\t", "\\t");

                object output = null;
                try
                {
                    // Evalute the script.
                    output = _script.Eval(script);
                }
                catch (Exception ex)
                {
					Log.Error("Failed to evaluate expression", ex);
                    output = null;
                }

                if (output != null)
                {
                    // Format the output string (replaces the ". See the escape char above.
                    value = output.ToString().Trim();
                    value = value.Replace("\\n", "\n");
                    value = value.Replace("\\t", "\t");
                }
            }

            return value;
        }

        public static void Release()
        {
            if (_extensions != null)
            {
                Marshal.FinalReleaseComObject(_extensions);
                _extensions = null;
            }

            if (_script != null)
            {
                Marshal.FinalReleaseComObject(_script);
                _script = null;
            }

            _iniFile = string.Empty;
        }
    }
}
