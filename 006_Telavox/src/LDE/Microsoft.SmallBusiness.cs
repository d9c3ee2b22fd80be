/*
 * Declares a COM settings interface that reads values by name, with an optional default, and
 * writes them back, both through methods and through a named indexer. Settings derives from
 * ISettings under the same Guid, so it serves as the type that Item returns.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace LDE {
    [
        ComImport,
        Guid("2e6fba9f-52c0-4512-9af1-48fe0123a229"),
        TypeIdentifier
    ]
    public interface ISettings
    {
        [DispId(364)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        dynamic Read(
            [In, MarshalAs(UnmanagedType.BStr)] string Name,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object Default);

        [DispId(464)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Write(
            [In, MarshalAs(UnmanagedType.BStr)] string Name,
            [In, MarshalAs(UnmanagedType.Struct)] object Value);

        [DispId(0)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Settings Item([In, MarshalAs(UnmanagedType.BStr)] string Name);

        /// <summary>
        /// The indexer gets and sets one named value under a single dispatch id. IndexerName gives
        /// it the member name Value instead of the default Item, which the interface already uses
        /// for a method.
        /// </summary>
        [DispId(608)]
        [IndexerName("Value")]
        object this[[In, MarshalAs(UnmanagedType.BStr)] string Name] {
            [DispId(608)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
            [DispId(608)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.Struct)]
            set;
        }

        
    }

    [
        ComImport,
        Guid("2e6fba9f-52c0-4512-9af1-48fe0123a229"),
        TypeIdentifier
    ]
    public interface Settings : ISettings
    {
    }
}
