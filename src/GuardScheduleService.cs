/*
 * Runs an automatic guard detection cycle for the given context each time the scheduler calls Run;
 * the schedule argument is not read.
 */
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.App.Guard.Cycle;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
namespace Kingdee.BOS.App.Guard
{
    public class GuardScheduleService : IScheduleService
    {
        public void Run(Context ctx, Schedule schedule)
        {
            GuardCycleTask task = new GuardCycleTask(ctx);
            task.AutoExecute();
        }
    }

}
