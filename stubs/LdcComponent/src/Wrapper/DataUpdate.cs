// Stands in for the data component's asynchronous update object (LDC.DataUpdate; the ProgId is inferred); nothing calls more than Destroy.
using System.Runtime.InteropServices;
using Nordalix.LdcComponent;

namespace Nordalix.Data.Components.Wrapper
{
    [ComVisible(true)]
    [ProgId("LDC.DataUpdate")]
    public class DataUpdate : ComponentObject
    {
    }
}
