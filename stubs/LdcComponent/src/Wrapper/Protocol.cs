// Stands in for the typed wrapper's transport choice; the stand-in serves every protocol in process.
namespace Nordalix.Data.Components.Wrapper
{
    public enum Protocol
    {
        DCOM,
        NetTcp,
        Http,
        Https
    }
}
