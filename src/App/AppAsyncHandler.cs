using Kingdee.BOS.KDThread;

namespace Kingdee.BOS.App.Guard.App
{
    /// <summary>
    /// 基于异步调用的应用程序处理器
    /// </summary>
    public class AppAsyncHandler : AppHandler
    {
        /// <summary>
        /// 启动事件处理器
        /// </summary>
        public override void Start()
        {
            //因为在应用程序启动的上下文中使用异步会导致web site 的 app_start目录获取不到文件。
            //所以使用MainWorker类将任务添加到主线程启动。
            MainWorker.QuequeTask(() => {
                // The queued task runs the synchronous base start, so the enable switch and error
                // logging still apply there.
                BasicStart();
            }, null);
        }

        /// <summary>
        /// 重新加载程序集
        /// </summary>
        public override void ReloadAssebmly()
        {
            MainWorker.QuequeTask(() => {
                // Reload is queued the same way as start, so it returns before the assemblies are
                // reloaded.
                BasicReloadAssebmly();
            }, null);
        }

        /// <summary>
        /// 基础方法(start),用于任务调用
        /// </summary>
        private void BasicStart()
        {
            // A private wrapper is needed because a lambda cannot call the base implementation
            // directly through the overridden method.
            base.Start();
        }

        /// <summary>
        /// 基础方法(reloadassembly),用于任务调用
        /// </summary>
        private void BasicReloadAssebmly()
        {
            base.ReloadAssebmly();
        }
    }
}
