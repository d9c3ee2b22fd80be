/*
 * Declares the logger factory's COM surface: the default logger and the error logger sit on the
 * interfaces and on the class under the same dispatch ids, 3 and 4, so callers by interface and by
 * IDispatch reach the same getter. The class's getters are extern, left to the runtime's COM
 * interop.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Nordalix.Logger
{
	/// <summary>
	/// Coclass interface of the factory; created through <see cref="LoggerFactoryClass"/>.
	/// </summary>
	[ComImport]
	[Guid("891F70EF-BA7F-4D35-9254-E730ACF7D6EF")]
	[CoClass(typeof(LoggerFactoryClass))]
	public interface LoggerFactory : ILoggerFactory
	{
		[DispId(4)]
		ILogger DefaultErrorLogger
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(4)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}

	public partial interface ILoggerFactory
	{
		[DispId(3)]
		ILogger DefaultLogger
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}

	public partial class LoggerFactoryClass
	{
		[DispId(3)]
		public virtual extern ILogger DefaultLogger
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// Keep this id equal to the interface's DefaultErrorLogger id; if they differ, the same
		/// name maps to two dispatch ids.
		/// </summary>
		[DispId(4)]
		public virtual extern ILogger DefaultErrorLogger
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(4)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
