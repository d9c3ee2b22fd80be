// Stands in for the script engine's type-library interop (the COM server "BELLEVAN.Script"):
// the coclass interface that Utility/Script.cs casts the created engine to. The engine itself is
// a COM server on the CRM host's machine; without it Script.Evaluate returns null.
using System.Runtime.InteropServices;

namespace BELLEVAN
{
	[ComImport]
	[Guid("F33E9BD1-4162-4169-9ED4-EDE4F6524DEF")]
	[CoClass(typeof(ScriptClass))]
	public interface Script : IScript
	{
	}

	[ComImport]
	[Guid("B0354111-9270-4EA9-90AF-D076D240B794")]
	[ClassInterface(ClassInterfaceType.None)]
	public class ScriptClass
	{
	}
}
