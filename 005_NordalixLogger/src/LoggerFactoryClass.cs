using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Nordalix.Logger
{
	/// <summary>
	/// This is a Class Type that IS intended to be viewed in Object Browsers, but should be casted into <see cref="ILoggerFactory"/> and
	/// then used as described.
	/// </summary>
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	[Guid("6D22358D-F0A7-49C7-ACC4-53371CC99541")]
	[ClassInterface(ClassInterfaceType.None)]
	public partial class LoggerFactoryClass : ILoggerFactory, LoggerFactory
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern ILogger CreateLogger([In] [MarshalAs(UnmanagedType.Struct)] object Category, [In] [MarshalAs(UnmanagedType.Struct)] object Component);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		public virtual extern bool IsEnabled([In] [MarshalAs(UnmanagedType.Struct)] object Category);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(9)]
		public virtual extern void Register();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(10)]
		public virtual extern void Unregister();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(11)]
		public virtual extern void HookErrorHandling();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(14)]
		public virtual extern bool CategoryExists([In] [MarshalAs(UnmanagedType.Struct)] object Category);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(12)]
		public virtual extern void TestHook();
	}
}
