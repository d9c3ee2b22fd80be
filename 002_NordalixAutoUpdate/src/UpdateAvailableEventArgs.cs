/*
 * Event data for UpdateAvailable, carrying the downloaded Update, which is set once in the
 * constructor.
 */
namespace Nordalix.AutoUpdate
{
    using System;

    public class UpdateAvailableEventArgs : EventArgs
    {
        public Update Update { get; private set; }

        public UpdateAvailableEventArgs(Update update)
        {
            this.Update = update;
        }
    }
}
