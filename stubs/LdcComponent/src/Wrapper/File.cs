// Stands in for the data component's file object (LDC.File; the ProgId is inferred): files of the session's database.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Nordalix.LdcComponent;

namespace Nordalix.Data.Components.Wrapper
{
    [ComVisible(true)]
    [ProgId("LDC.File")]
    public class File : ComponentObject
    {
        /// <summary>&lt;files&gt;&lt;file idfile filetype name .../&gt;&lt;/files&gt;, without content.</summary>
        public string XML(string filter)
        {
            return Files.List(CurrentSession.Database).ToString();
        }

        public object GetFile(int idfile)
        {
            return Files.Content(CurrentSession.Database, idfile);
        }

        /// <summary>Stores the file of &lt;xml&gt;&lt;file ...&gt;base64&lt;/file&gt;&lt;/xml&gt; at once; hands back its id and the id it was given.</summary>
        public void AddFile(string xml, object attribute, ref object id, ref object tempId)
        {
            Store(xml, ref id, ref tempId);
        }

        public void UpdateFile(string xml, object attribute, ref object id, ref object tempId)
        {
            Store(xml, ref id, ref tempId);
        }

        public void RemoveFile(int idfile, object attribute)
        {
            Commit(Batches.Remove, new XElement("file", new XAttribute("idfile", idfile)));
        }

        private void Store(string xml, ref object id, ref object tempId)
        {
            XElement batch = XElement.Parse(xml);
            XElement file = batch.DescendantsAndSelf("file").First();
            XElement record = Commit(Batches.File, batch).Elements("record").FirstOrDefault();
            tempId = (int?)file.Attribute("idfile") ?? 0;
            id = record == null ? tempId : (int)record.Attribute("idnew");
        }

        private XElement Commit(string operation, XElement batch)
        {
            return Batches.Commit(CurrentSession.Database, new List<KeyValuePair<string, XElement>> { new KeyValuePair<string, XElement>(operation, batch) });
        }
    }
}
