/*
 * Declares COM interop types for a host application. The Application object offers a logger
 * factory, settings, splash messages and a BeforeConfigure event, and that event hands its
 * subscribers a PropertyPages collection. IPropPage is the contract for a settings page, and
 * IDialer exposes a single Dial call. A BeforeConfigure subscriber can add its own page object
 * through Add and can write back through the by-reference Cancel flag. TypeIdentifier on each type
 * lets the runtime match it to the host's own type by Guid.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security;


namespace Lime
{
    #region DIALER.TLH

    #region IApplicationEvents_BeforeConfigureEventHandler
    /// <summary>
    /// The scope Guid and full name let this delegate be treated as equivalent to the host's own
    /// declaration of the event handler type.
    /// </summary>
    [global::System.Runtime.InteropServices.TypeIdentifierAttribute("908CAFD0-7640-11D3-9325-444553540000", "Lime.IApplicationEvents_BeforeConfigureEventHandler")]
    public delegate void IApplicationEvents_BeforeConfigureEventHandler([MarshalAs(UnmanagedType.Interface)] PropertyPages Pages, ref bool Cancel);
    #endregion

    #region Application and PropertyPages interfaces
    // The members are those the add-in uses; the interface ids are not in the repo and are placeholders.
    [ComImport, Guid("FBEE599B-D1B4-4557-B43F-DB814F272A92")]
    [global::System.Runtime.InteropServices.TypeIdentifierAttribute]
    public interface Application
    {
        object LoggerFactory { get; }
        LDE.Settings Settings { get; }
        void SplashMessage([MarshalAs(UnmanagedType.BStr)] string Message);
        event IApplicationEvents_BeforeConfigureEventHandler BeforeConfigure;
    }

    [ComImport, Guid("1E600330-A642-43CC-A4CF-62B7A9807615")]
    [global::System.Runtime.InteropServices.TypeIdentifierAttribute]
    public interface PropertyPages
    {
        void Add([MarshalAs(UnmanagedType.Interface)] object Page);
    }
    #endregion
    #endregion

    #region PropPage.TLH

    #region IPropPage interface
    [ComImport, Guid("9E7CE9B5-7E9E-480D-A561-D7E608AA72B2")]
    [global::System.Runtime.InteropServices.TypeIdentifierAttribute]
    public interface IPropPage
    {
        /// <summary>
        /// The host calls Apply, Cancel, Activate and Deactivate by dispatch id, so each id must
        /// match the host's definition whatever the declaration order.
        /// </summary>
        [DispId(139)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Apply();
        [DispId(154)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Cancel();
        [DispId(103)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Activate();
        [DispId(194)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Deactivate();

        /// <summary>
        /// The read-only properties give the caller the page's state and display data, and Icon
        /// comes back as a variant.
        /// </summary>
        [DispId(206)]
        bool Dirty
        {
            [DispId(206), MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [DispId(-518)]
        string Caption
        {
            [DispId(-518), MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(203)]
        string Description
        {
            [DispId(203), MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(270)]
        object Icon
        {
            [DispId(270), MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
        }
    }
    #endregion
    #endregion

    #region IDIALER.TLH

    #region IDialer interface
    [ComImport, Guid("DE4DAC8B-3F11-4389-A5C1-7D611CD04B4F")]
    [global::System.Runtime.InteropServices.TypeIdentifierAttribute]
    public interface IDialer
    {
        [DispId(205)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Dial([MarshalAs(UnmanagedType.BStr)] string Number);
    }
    #endregion
    #endregion
}
