/*
 * Blocks the caller until a task finishes, then returns its result or rethrows its exception
 * unwrapped, not as AggregateException.
 */
using System.Threading.Tasks;

namespace RennoVik.SSO.Utils.Extensions
{
    public static class AsyncExtensions
    {
        public static T Result<T>(this Task<T> task)
        {
            return task.GetAwaiter().GetResult();
        }

        public static void Result(this Task task)
        {
            task.GetAwaiter().GetResult();
        }
    }
}
