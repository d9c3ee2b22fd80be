/*
 * Keeps an ordered list of jobs; AddJob appends one and returns the zero-based position it was
 * stored at, so the first job gets 0 and the second gets 1, and raises JobAdded with that position.
 */
using System.Collections.Generic;

namespace Nordalix.Satsuma.Utility.JobsProgressNotifier
{
    public class JobsProgressNotifier
    {
        #region Fields (1)
        private List<Job> _jobs = new List<Job>();
        #endregion

        #region Events
        public event JobProgressEventHandler JobAdded;
        #endregion

        #region Methods (1)
        public int AddJob(Job job)
        {
            int position = _jobs.Count;
            _jobs.Add(job);
            if (JobAdded != null)
                JobAdded(new JobProgressEventArgs { Index = position });
            return position;
        }
        #endregion
    }
}
