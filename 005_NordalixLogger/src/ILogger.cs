/*
 * Declares the COM-imported dual interface of a single logger: three message methods taking BSTR
 * strings and two read-only string properties, all carried out by the COM object behind it.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Nordalix.Logger
{
	/// <summary>
	/// COM interface of a single logger instance.
	/// </summary>
	[ComImport]
	[Guid("A445007F-3129-4F93-835D-0091F69E12EB")]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
	public interface ILogger
	{
		/// <summary>
		/// Declaration order fixes each vtable slot, so members must not be reordered; the DispId
		/// serves late-bound callers.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(6)]
		void Log([MarshalAs(UnmanagedType.BStr)] string msg);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(7)]
		void LogError([MarshalAs(UnmanagedType.BStr)] string msg);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(8)]
		void LogWarning([MarshalAs(UnmanagedType.BStr)] string msg);

		/// <summary>
		/// Read-only; its getter carries the same DispId 13.
		/// </summary>
		[DispId(13)]
		string Category
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(13)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(15)]
		string Component
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(15)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
	}
}
