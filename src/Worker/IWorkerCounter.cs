namespace Kingdee.BOS.App.Guard.Worker
{
    /// <summary>
    /// Counts workers per context; each Increment should be matched by a Decrement for the same
    /// worker or id, or GetCount drifts upward.
    /// </summary>
    public interface IWorkerCounter
    {
        /// <summary>
        /// 增加计数
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="worker"></param>
        void Increment(Context ctx, IWorker worker);
        /// <summary>
        /// 增加计数
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="workerId"></param>
        void Increment(Context ctx, string workerId);
        /// <summary>
        /// 获取计数值
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        int GetCount(Context ctx);
        /// <summary>
        /// 减少计数
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="worker"></param>
        void Decrement(Context ctx, IWorker worker);
        /// <summary>
        /// 减少计数
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="workerId"></param>
        void Decrement(Context ctx, string workerId);
    }
}
