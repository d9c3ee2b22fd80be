// Stands in for what every object of the CRM's data component (LDC) has: the server it runs on and the session it acts for.
namespace Nordalix.LdcComponent
{
    public abstract class ComponentObject
    {
        /// <summary>The machine name or address of the component's server; the stand-in serves every name from one state.</summary>
        public string Server { get; set; }

        public virtual string SessionIdentifier { get; set; }

        /// <summary>The session this object acts for; throws for an unknown one.</summary>
        protected SessionState CurrentSession
        {
            get { return LdcServer.FindSession(SessionIdentifier); }
        }

        /// <summary>Releases the object; nothing to release in memory.</summary>
        public void Destroy()
        {
        }
    }
}
