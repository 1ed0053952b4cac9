using System.Threading.Tasks;
using Serilog;

namespace Dalrotia.VPN.Core
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Lets a task that nobody awaits run on, and logs its exception.
        /// </summary>
        public static void CatchAll(this Task task)
        {
            task.ContinueWith(failed => Log.Error(failed.Exception, "Background task failed"),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
