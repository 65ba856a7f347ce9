namespace Kingdee.BOS.App.Guard.CallWorker
{
    /// <summary>
    /// Provides the result pool, the worker that runs a call instruction, and the worker that stops
    /// the work for a handle.
    /// </summary>
    public interface ICallWorkerProivder
    {
        /// <summary>
        /// 获取工作结果池
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        Worker.IWorkerResultPool GetWorkerResultPool(Context ctx);

        /// <summary>
        /// 获取工作
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="callInstruction"></param>
        /// <returns></returns>
        Worker.IWorker GetCallWorker(Context ctx, Kingdee.BOS.Guard.Entity.CallInstruction callInstruction);

        /// <summary>
        /// 获取中断工作
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="handle"></param>
        /// <returns></returns>
        Worker.IWorker GetStopCallWorker(Context ctx, string handle);


    }
}
