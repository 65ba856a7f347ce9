using Kingdee.BOS.App.Guard.Data.Writer;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Util;
using System;


namespace Kingdee.BOS.App.Guard.Cycle
{
    public class GuardCleanTask
    {
        public Context Context { get; set; }

        /// <summary>
        /// 检测日志等至少保留2个月的历史记录
        /// </summary>
        /// <param name="ctx"></param>
        public GuardCleanTask(Context ctx)
        {
            this.Context = ctx;
        }
        public void Run()
        {
            // Records are cleared for the days two months back that yesterday's run did not reach,
            // from dt up to dtBegin; for example, running on 2024-05-10 clears 2024-03-10, and
            // running on 2024-03-01 clears 2023-12-30 to 2024-01-01.
            DateTime dt = DateTime.Now.Date.AddDays(-1).AddMonths(-2).AddDays(1);
            DateTime dtBegin = DateTime.Now.Date.AddMonths(-2).AddDays(1);
            {
                GuardCycleWriter gCWriter = new GuardCycleWriter(this.Context);
                gCWriter.ClearHistroy(dt, dtBegin);
            }
        }
    }
}
