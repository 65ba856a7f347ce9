/*
 * Runs the guard clean task once for the given context each time the scheduler calls Run; the
 * schedule argument is not read.
 */
using Kingdee.BOS.App.Guard.Cycle;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
namespace Kingdee.BOS.App.Guard
{
    public class GuardCleanScheduleService : IScheduleService
    {
        public void Run(Context ctx, Schedule schedule)
        {
            GuardCleanTask task = new GuardCleanTask(ctx);
            task.Run();
         }
     }
}
