namespace Nordalix.Database.Ldc
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using Microsoft.VisualBasic;

    /// <summary>
    /// Helper class for interop calls to software libraries
    /// that Nordalix develops. In particular, deals with
    /// instantiating objects implemented in LDC.
    /// </summary>
    public static class LdcInterop
    {
        /// <summary>
        /// Creates an instance of the managed object of the specified type.
        /// Assumes the object is local, i.e. residing on the same machine as this code.
        /// </summary>
        /// <param name="typeName">The progID of the type to create.</param>
        /// <returns>An instance of the object of the specified type.</returns>
        public static dynamic CreateObject(string typeName)
        {
            return CreateObject(typeName, null);
        }

        /// <summary>
        /// Creates an instance of the managed object of the specified type.
        /// </summary>
        /// <param name="typeName">The progID of the type to create.</param>
        /// <param name="server">The name of the server to instantiate the object on.</param>
        /// <returns>
        /// An instance of the object of the specified type.
        /// </returns>
        [SuppressMessage(
            "Microsoft.Usage",
            "CA1806:DoNotIgnoreMethodResults",
            MessageId = "System.Type.GetTypeFromProgID(System.String,System.String)",
            Justification = "This call may be to the legacy version of LDC that did not return a Type.")]
        public static dynamic CreateObject(string typeName, string server)
        {
            if (!typeName.StartsWith("LDC."))
            {
                throw new ArgumentException("Can only create LDC objects using this class.", "typeName");
            }

            object result = null;

            try
            {
                if (string.IsNullOrEmpty(server))
                {
                    result = Interaction.CreateObject(typeName);
                }
                else
                {
                    result = Interaction.CreateObject(typeName, server);
                }
            }
            catch (COMException ex)
            {
                throw new TypeLoadException(
                    string.Format(
                        "The type {0} has not been registered. Please verify " +
                        "that all required components have been correctly installed.",
                        typeName),
                    ex);
            }

            return result;
        }

        /// <summary>
        /// Creates an instance of the managed object of the specified type,
        /// and sets the <c>ldc.DatabaseAccessBase.SessionIdentifier</c> of
        /// the instance to the specified value.
        /// </summary>
        /// <param name="typeName">The progID of the type to create.</param>
        /// <param name="server">The name of the server to instantiate the object on.</param>
        /// <param name="sessionId">The session identifier to use.</param>
        /// <returns>
        /// An instance of the object of the specified type.
        /// </returns>
        public static dynamic CreateObject(string typeName, string server, string sessionId)
        {
            dynamic result = CreateObject(typeName, server);

            try
            {
                result.SessionIdentifier = sessionId;
            }
            catch (MissingFieldException)
            {
                // This is the old version of LDC, with no support for
                // SessionIdentifier.
            }

            return result;
        }
    }
}
