/*
 * A plain data holder for one progress job: its name, its description, the Min to Max range its
 * progress runs over, and a JobProgressType. It has no behavior, and every property is freely
 * settable.
 */
namespace Nordalix.Satsuma.Utility.JobsProgressNotifier
{
    public class Job
    {
        #region Properties (5)
        public string Description
        {
            get;
            set;
        }

        public double Max
        {
            get;
            set;
        }

        public double Min
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public JobProgressType Type
        {
            get;
            set;
        }
        #endregion
    }
}
