/*
 * Declares a COM interface through which a script host receives named IDispatch objects and
 * evaluates expression strings, returning each result as a VARIANT.
 */
using System;
using System.Runtime.InteropServices;

namespace BELLEVAN
{
	[ComImport]
	[Guid("F33E9BD1-4162-4169-9ED4-EDE4F6524DEF")]
	public interface IScript
	{
		[DispId(1)]
		void AddObject([In][MarshalAs(UnmanagedType.BStr)] string Name, [In][MarshalAs(UnmanagedType.IDispatch)] object Object);

		[DispId(2)]
		[return: MarshalAs(UnmanagedType.Struct)]
		object Eval([In][MarshalAs(UnmanagedType.BStr)] string Expression);
	}
}
