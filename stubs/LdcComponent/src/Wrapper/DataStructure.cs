// Stands in for the data component's structure object (ProgId LDC.DataStructure): it takes only a valid session.
using System.Runtime.InteropServices;
using Nordalix.LdcComponent;

namespace Nordalix.Data.Components.Wrapper
{
    [ComVisible(true)]
    [ProgId("LDC.DataStructure")]
    public class DataStructure : ComponentObject
    {
        /// <summary>Throws for an unknown or ended session, as the component does on loading the structure.</summary>
        public override string SessionIdentifier
        {
            get { return base.SessionIdentifier; }
            set
            {
                LdcServer.FindSession(value);
                base.SessionIdentifier = value;
            }
        }
    }
}
