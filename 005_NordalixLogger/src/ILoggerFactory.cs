/*
 * Declares the COM-imported dual factory interface that hands out ILogger instances per category
 * and component; the log4net adapter calls CategoryExists before CreateLogger.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Nordalix.Logger
{
	/// <summary>
	/// COM interface of the factory that creates logger instances.
	/// </summary>
	/// <seealso cref="LoggerFactoryClass"/>
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
	[Guid("891F70EF-BA7F-4D35-9254-E730ACF7D6EF")]
	public partial interface ILoggerFactory
	{
		/// <summary>
		/// Both arguments travel as VARIANTs, so strings or other variant-compatible values fit,
		/// and an interface pointer comes back.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		[return: MarshalAs(UnmanagedType.Interface)]
		ILogger CreateLogger([In] [MarshalAs(UnmanagedType.Struct)] object Category, [In] [MarshalAs(UnmanagedType.Struct)] object Component);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		bool IsEnabled([In] [MarshalAs(UnmanagedType.Struct)] object Category);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(9)]
		void Register();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(10)]
		void Unregister();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(11)]
		void HookErrorHandling();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(14)]
		bool CategoryExists([In] [MarshalAs(UnmanagedType.Struct)] object Category);

		/// <summary>
		/// Declared after CategoryExists despite its lower DispId; vtable order follows
		/// declaration, so keep it last.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(12)]
		void TestHook();
	}
}
