/*
 * WaitForPriority runs a nested dispatcher loop on the current thread until the dispatcher reaches
 * the given priority, so queued work of higher priority is processed before the call returns.
 */
using System.Windows.Threading;
 
namespace Nordalix.Satsuma.Utility.Core
{
    internal static class Threading
    {
        internal static void WaitForPriority(DispatcherPriority priority)
        {
            DispatcherFrame frame = new DispatcherFrame();
            DispatcherOperation op = Dispatcher.CurrentDispatcher.BeginInvoke(priority, new DispatcherOperationCallback(ExitFrameOperation), frame);
            Dispatcher.PushFrame(frame);
            if (op.Status != DispatcherOperationStatus.Completed)
            {
                // Drops the exit operation if the frame ended some other way, so that it does not
                // run later.
                op.Abort();
            }
        }

        private static object ExitFrameOperation(object obj)
        {
            ((DispatcherFrame)obj).Continue = false;
            return null;
        }
    }
}
