/*
 * Keeps worker execution states and results for one Context in a store reached through a data
 * provider. Each read or write creates a new provider from DataProviderFactory and takes a
 * worker-result reader or writer for the context given at construction. Reads catch exceptions,
 * log them and return null, while writes let exceptions reach the caller. Refresh uses a static
 * per-context timestamp to clear all stored results on the first call for a context since the type
 * was loaded, and after that at most about once an hour.
 */
using Kingdee.BOS.App.Guard.Data.Proivder;
using Kingdee.BOS.Guard.Core.Log;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Util;
using System;
namespace Kingdee.BOS.App.Guard.Worker
{
    public class WorkerResultDataCenterPool : IWorkerResultPool
    {
        /// <summary>
        /// Shared by every instance, so the last-clear time is tracked per Context rather than per
        /// pool object; only Refresh reads and updates it.
        /// </summary>
        private static WorkerResultPoolDataTimeContainer _dataTimeContainer;
        private Context _ctx;

        static WorkerResultDataCenterPool()
        {
            _dataTimeContainer = new WorkerResultPoolDataTimeContainer();
        }
        public WorkerResultDataCenterPool(Context ctx)
        {
            this._ctx = ctx;
        }
        /// <summary>
        /// Callers get null both for an empty handle and for a read that threw; the exception is
        /// logged and not rethrown.
        /// </summary>
        public WorkerExecuteResultState<T> GetWorkerExecuteResult<T>(string handle)
              where T : class, new()
        {
            if (StringUtils.IsEmpty(handle))
            {
                return null;
            }
            WorkerExecuteResultState<T> result = new WorkerExecuteResultState<T>();
            Data.Proivder.IDataProvider dataProvider = DataProviderFactory.Create();
            Data.Reader.IWorkerResultReader workerResultReader = dataProvider.GetWorkerResultReader(this._ctx);
            try
            {
                result = workerResultReader.ReadResult<T>(handle);
                return result;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex, "set worker result is error.");
                return null;
            }
        }
        /// <summary>
        /// Follows the same pattern as GetWorkerExecuteResult, but reads only the state through
        /// Read.
        /// </summary>
        public WorkerExecuteState GetWorkerExecuteState(string handle)
        {
            if (StringUtils.IsEmpty(handle))
            {
                return null;
            }
            WorkerExecuteState result = new WorkerExecuteState();
            Data.Proivder.IDataProvider dataProvider = DataProviderFactory.Create();
            Data.Reader.IWorkerResultReader workerResultReader = dataProvider.GetWorkerResultReader(this._ctx);
            try
            {
                result = workerResultReader.Read(handle);
                return result;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex, "read worker result is error.");
                return null;
            }
        }
        /// <summary>
        /// The argument is a WorkerExecuteResultState&lt;object&gt;, so Write is called with T as
        /// object. Unlike the readers there is no try/catch, so writer exceptions reach the caller.
        /// </summary>
        public void SetWorkerExecuteResult(string handle, WorkerExecuteResultState workerExecuteResultState)
        {
            if (StringUtils.IsEmpty(handle))
            {
                return;
            }
            Data.Proivder.IDataProvider dataProvider = DataProviderFactory.Create();
            Data.Writer.IWorkerResultWriter workerResultReader = dataProvider.GetWorkerResultWriter(this._ctx);
            workerResultReader.Write(handle, workerExecuteResultState);
        }
        /// <summary>
        /// An empty handle or a null state is ignored silently; otherwise the state object itself
        /// is passed to the writer.
        /// </summary>
        public void SetWorkerExecuteResult<T>(string handle, WorkerExecuteResultState<T> workerExecuteResultState)
                     where T : class, new()
        {
            if (StringUtils.IsEmpty(handle))
            {
                return;
            }
            if (workerExecuteResultState == null)
            {
                return;
            }
            var strResult = string.Empty;
            var content = workerExecuteResultState.Result;
            if (content != null)
            {
                strResult = KDObjectConverter.SerializeObject(content);
            }
            Data.Proivder.IDataProvider dataProvider = DataProviderFactory.Create();
            Data.Writer.IWorkerResultWriter workerResultReader = dataProvider.GetWorkerResultWriter(this._ctx);
            workerResultReader.Write(handle, workerExecuteResultState);
        }

        /// <summary>
        /// Clears this context's stored results when no time is recorded, or when more than one
        /// hour has passed since the recorded one. Example: with 09:00 recorded, a call at 09:59
        /// does nothing, while a call at 10:01 records 10:01 and clears.
        /// </summary>
        public void Refresh()
        {
            DateTime? time = _dataTimeContainer.Get(this._ctx);
            if (time == null)
            {
                time = DateTime.Now;
                // The time is stored before Clear runs, here and in the hourly branch, so if Clear
                // throws, the next clear still waits an hour.
                _dataTimeContainer.AddOrUpdate(this._ctx, time);
                Data.Proivder.IDataProvider dataProvider = DataProviderFactory.Create();
                Data.Writer.IWorkerResultWriter workerResultReader = dataProvider.GetWorkerResultWriter(this._ctx);
                workerResultReader.Clear();
            }
            else
            {
                // The comparison is strict: a call exactly 60 minutes after the recorded time does
                // not clear yet.
                if (time.Value.Add(new TimeSpan(1, 0, 0)) < DateTime.Now)
                {
                    _dataTimeContainer.AddOrUpdate(this._ctx, DateTime.Now);
                    Data.Proivder.IDataProvider dataProvider = DataProviderFactory.Create();
                    Data.Writer.IWorkerResultWriter workerResultReader = dataProvider.GetWorkerResultWriter(this._ctx);
                    workerResultReader.Clear();
                }
            }
        }
    }
}
