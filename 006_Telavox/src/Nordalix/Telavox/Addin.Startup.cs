/*
 * The rest of the add-in's start: Startup runs on a worker thread once OnConnection has set up the
 * logger, settings and API client. It loads the translations for the current UI culture (the host
 * names no locale), starts the background check for a newer build of the add-in, which
 * OnBeginShutdown stops, and then adds the options tab to the host's BeforeConfigure event: the
 * host takes that subscription as the end of the start, so the handler is set before it.
 */
using System.Globalization;
using Nordalix.AutoUpdate;
using Telavox.Utils;

namespace Nordalix.Telavox
{
    public partial class Addin
    {
        private BackgroundUpdateHandler _updateHandler;

        private void Startup()
        {
            AddinLocalizer.Initialize(CultureInfo.CurrentUICulture.Name);

            // The release server root comes from the settings (ApiUrl when none is set); the
            // product is the add-in assembly's name, on the default channel.
            var assembly = typeof(Addin).Assembly.GetName();
            var updateHandler = new BackgroundUpdateHandler(_settings.Read("ApiUrl", ApiUrl), assembly.Name, null, assembly.Version);
            updateHandler.UpdateAvailable += (sender, args) => _logger.Log("Update " + args.Update.Release.Version + " downloaded to " + args.Update.Path);
            updateHandler.Start();
            _updateHandler = updateHandler;
            _application.BeforeConfigure += OnBeforeConfigure;
        }
    }
}
