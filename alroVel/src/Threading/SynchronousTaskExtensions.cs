using System.Threading.Tasks;

namespace alroVel.Threading
{
    public static class SynchronousTaskExtensions
    {
        /// <summary>
        /// Blocks until the task ends and returns its result; a failure throws the task's own
        /// exception rather than an AggregateException.
        /// </summary>
        public static T WaitAndUnwrapException<T>(this Task<T> task)
        {
            return task.GetAwaiter().GetResult();
        }
    }
}
