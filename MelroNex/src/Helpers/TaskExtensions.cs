using System.Threading.Tasks;

namespace MelroNex.Helpers
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Runs the task from a method that cannot await it (a command's handler).
        /// </summary>
        public static async void Await(this Task task)
        {
            await task;
        }
    }
}
