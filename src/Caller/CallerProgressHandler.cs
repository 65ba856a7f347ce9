/*
 * Throttles progress reports from a caller into the worker result pool. A SetProgressStatus call
 * is dropped unless the interval has passed since the last accepted call; the clock starts at
 * construction. An accepted call resets the clock and, when the bar's result is a
 * ResultInfo<object>, writes an incomplete state under Handle. WorkerResultPool and Handle are
 * used directly, so they must be set before reports arrive.
 */
using Kingdee.BOS.App.Guard.Worker;
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Util;
using System;

namespace Kingdee.BOS.App.Guard.Caller
{
    public class CallerProgressHandler : IProgressHandler
    {
        public IWorkerResultPool WorkerResultPool { get; set; }

        public Context Context { get; set; }

        public string Handle { get; set; }

        protected virtual TimeSpan SetProgressTimeSapn { get; private set; }

        protected DateTime ProgressSetLastTime { get; private set; }

        public CallerProgressHandler()
        {
            // The default interval is 3 seconds. The app setting overrides it only with a whole
            // number from 1 to 29, so "10" gives 10 seconds while "45", "0" or "abc" keep 3.
            this.SetProgressTimeSapn = new TimeSpan(0,0, 3);

            if (KDConfiguration.Current != null)
            {
                string value = KDConfiguration.Current.GetAppSettingItemValue("_guardCallerProgressSetTimeSeconds");
                if (!string.IsNullOrEmpty(value))
                {
                    int val = 0;
                    if (int.TryParse(value, out val))
                    if (val < 30 && val > 0)
                    {
                        this.SetProgressTimeSapn = new TimeSpan(0, 0, val);
                    }
                }
            }
            this.ProgressSetLastTime = DateTime.Now;
        }



        public void SetProgressStatus(ProgressBar progressBar)
        {
            if (!this.IsCanSetProgressValue(progressBar))
            {
                return;
            }
            // The timestamp moves even when the result below is not a ResultInfo<object>, so such
            // a call still uses up the interval; no Refresh is called on the pool here.
            this.SetProgressLastTime(progressBar);
            ResultInfo<object> resultInfo = progressBar.Result as ResultInfo<object>;
            if (resultInfo != null)
            {
                WorkerExecuteResultState workerExecuteResultState = new WorkerExecuteResultState()
                {
                    IsCompleted = false,
                    IsSuccessed = resultInfo.IsSuccessed,
                    Result = resultInfo.Result,
                    Message = "call worker run is progress rate." + progressBar.GetRate()
                };
                this.WorkerResultPool.SetWorkerExecuteResult(this.Handle, workerExecuteResultState);
            }
        }

        public virtual bool IsCanSetProgressValue(ProgressBar progressBar)
        {
            // For example, with a 3-second interval and the last accepted call at 10:00:00, a call
            // at 10:00:02 is dropped and one at 10:00:04 passes.
            if(this.ProgressSetLastTime.Add(this.SetProgressTimeSapn) < DateTime.Now)
            {
                return true;
            }
            return false;
        }

        public virtual void SetProgressLastTime(ProgressBar progressBar)
        {
            this.ProgressSetLastTime = DateTime.Now;
        }
    }
}
