/*
 * Keeps worker results in memory in a static dictionary container shared by all instances,
 * partitioned by database id and keyed by handle. Typed results are stored as the object-typed
 * WorkerExecuteResultState and converted back on read with an as-cast. Refresh does nothing, so
 * this class never removes entries.
 */
using Kingdee.BOS.DataCenterContainer;
using Kingdee.BOS.Guard.Core.Log;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Util;
using System;

namespace Kingdee.BOS.App.Guard.Worker
{
    public class WorkerResultPool : IWorkerResultPool
    {
        /// <summary>
        /// Because this container is static, pools created with the same dbId read and write the
        /// same entries.
        /// </summary>
        private static DataCenterDictionaryContainer<WorkerExecuteResultState> _workerExecuteResultStateContainer;
        private string _dbId;
        static WorkerResultPool()
        {
            _workerExecuteResultStateContainer = new DataCenterDictionaryContainer<WorkerExecuteResultState>();
        }
        public WorkerResultPool(string dbId)
        {
            this._dbId = dbId;
        }
        /// <summary>
        /// Rebuilds a typed state from the stored one. Result uses an as-cast, so if the stored
        /// object is not a T, Result is null while IsCompleted, IsSuccessed and Message still come
        /// through. It returns null for an empty handle or when no entry is stored.
        /// </summary>
        public WorkerExecuteResultState<T> GetWorkerExecuteResult<T>(string handle) where T : class, new()
        {
            if (StringUtils.IsEmpty(handle))
            {
                return null;
            }

            var entity = _workerExecuteResultStateContainer.GetEntity(this._dbId, handle);
            if (entity != null)
            {
                return new WorkerExecuteResultState<T>
                {
                    IsCompleted = entity.IsCompleted,
                    IsSuccessed = entity.IsSuccessed,
                    Message = entity.Message,
                    Result = entity.Result as T
                };

            }

            return null;
        }
        /// <summary>
        /// Returns the stored entry directly as a WorkerExecuteState, with no conversion; null for
        /// an empty handle.
        /// </summary>
        public WorkerExecuteState GetWorkerExecuteState(string handle)
        {
            if (StringUtils.IsEmpty(handle))
            {
                return null;
            }

            var entity = _workerExecuteResultStateContainer.GetEntity(this._dbId, handle);
            return entity;
        }
        /// <summary>
        /// A null state or an empty handle is ignored; otherwise the four fields are copied into an
        /// object-typed state, so one container type holds results of any T.
        /// </summary>
        public void SetWorkerExecuteResult<T>(string handle, WorkerExecuteResultState<T> workerExecuteResultState) where T : class, new()
        {
            if (StringUtils.IsEmpty(handle))
            {
                return;
            }
            if (workerExecuteResultState == null)
            {
                return;
            }
            _workerExecuteResultStateContainer.AddOrUpdateEntity(this._dbId, handle, new WorkerExecuteResultState() { IsCompleted = workerExecuteResultState.IsCompleted, IsSuccessed = workerExecuteResultState.IsSuccessed, Result = workerExecuteResultState.Result, Message = workerExecuteResultState.Message });
        } public void SetWorkerExecuteResult(string handle, WorkerExecuteResultState workerExecuteResultState)
        {
            // This overload stores the given state as is, replacing any entry for this dbId and
            // handle.
            if (StringUtils.IsEmpty(handle))
            {
                return;
            }
            _workerExecuteResultStateContainer.AddOrUpdateEntity(this._dbId, handle, workerExecuteResultState);
        }
        /// <summary>
        /// No-op here: this class only replaces stored results and never clears them.
        /// </summary>
        public void Refresh()
        {
        }
    }

    /// <summary>
    /// Fixes T to object, so results of any type share one container type.
    /// </summary>
    public class WorkerExecuteResultState : WorkerExecuteResultState<object>
    {
    }
    /// <summary>
    /// Holds a single untyped Data value.
    /// </summary>
    public class WorkerState
    {
        public Object Data
        {
            set;
            get;
        }
    }
}
