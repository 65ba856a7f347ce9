/*
 * Installs a callback taking WorkerInfo and WorkerResult; the contract offers no way to read it
 * back.
 */
using Kingdee.BOS.DataCenterContainer;
using System;

namespace Kingdee.BOS.App.Guard.Worker
{
    public interface IWorkerCallBack
    {
        /// <summary>
        /// 设置回调执行方法
        /// </summary>
        /// <param name="callBack"></param>
        void SetCallBackHandler(Action<WorkerInfo, WorkerResult> callBack);
    }
}
