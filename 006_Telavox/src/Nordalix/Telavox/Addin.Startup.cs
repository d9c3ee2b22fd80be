/*
 * The rest of the add-in's start: Startup runs on a worker thread once OnConnection has set up the
 * logger, settings and API client. It loads the translations for the current UI culture (the host
 * names no locale), and then adds the options tab to the host's BeforeConfigure event.
 */
using System.Globalization;
using Telavox.Utils;

namespace Nordalix.Telavox
{
    public partial class Addin
    {
        private void Startup()
        {
            AddinLocalizer.Initialize(CultureInfo.CurrentUICulture.Name);
            _application.BeforeConfigure += OnBeforeConfigure;
        }
    }
}
