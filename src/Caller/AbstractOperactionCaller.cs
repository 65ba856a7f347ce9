/*
 * Base caller for operations. Execute runs ValidateParameter and then Run, and the default
 * versions of both simply succeed. Stop only sets a flag that subclasses can read through
 * IsStoping. Nothing in this class clears that flag, so a stopped instance stays in the stopping
 * state. AddProgressHandler stores a single handler for subclasses to use.
 */
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Entity;

namespace Kingdee.BOS.App.Guard.Caller
{
    /// <summary>
    /// 抽象的业务操作执行器
    /// </summary>
    public abstract class AbstractOperactionCaller : IOperactionCaller,IOperactionCallValidtor,ICallerProgress
    {
        /// <summary>
        /// 业务逻辑是否正在停止
        /// </summary>
        private bool _isStoping;

        /// <summary>
        /// 是否正在停止
        /// </summary>
        protected bool IsStoping {

            // Set only by Stop and never reset here, so subclasses that reuse an instance see it
            // as stopping from then on.
            get { return _isStoping; }
        }

        /// <summary>
        /// 进度条处理程序
        /// </summary>
        public IProgressHandler ProgressHandler { get; private set; }

        /// <summary>
        /// 验证宿主程序是否有效
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="callInstruction"></param>
        /// <returns></returns>
        public virtual ResultInfo ValidateParameter(Context ctx, CallInstruction callInstruction)
        {
            ResultInfo resultInfo = new ResultInfo()
            {
                IsSuccessed = false
            };
            // The default validation accepts any context and instruction, including a null
            // instruction.
            resultInfo.IsSuccessed = true;
            return resultInfo;
        }


        /// <summary>
        /// 隐藏该方法，调用该方法提供者需要执行Run方法逻辑提供者执行。
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="callInstruction"></param>
        /// <returns></returns>
        public virtual ResultInfo<object> Execute(Context ctx, CallInstruction callInstruction)
        {
            ResultInfo<object> resultInfo = new ResultInfo<object>()
            {
                IsSuccessed = true
            };
            Kingdee.BOS.Guard.Core.ProgressBar progressBar = new ProgressBar();
            //1、验证是否合法的参数
            ResultInfo resultInfoItem = ValidateParameter(ctx, callInstruction);
            // Run is skipped when validation fails. The returned result has IsSuccessed false and
            // no message.
            if (!resultInfoItem.IsSuccessed)
            {
                resultInfo.IsSuccessed = false;
                return resultInfo;
            }
            //2、开始执行业务逻辑
            return Run(ctx, callInstruction);
        }

        /// <summary>
        /// 停止业务计算
        /// </summary>
        /// <returns></returns>
        public virtual ResultInfo<object> Stop()
        {
            // Stopping is cooperative. A Run already in progress keeps going unless the subclass
            // checks IsStoping.
            _isStoping = true;
            return new ResultInfo<object>()
            {
                IsSuccessed = true
            };
        }

        /// <summary>
        /// 业务逻辑执行器
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="callInstruction"></param>
        /// <returns></returns>
        public virtual ResultInfo<object> Run(Context ctx, CallInstruction callInstruction)
        {
            ResultInfo<object> resultInfo = new ResultInfo<object>()
            {
                IsSuccessed = true
            };
            return resultInfo;
        }

        /// <summary>
        /// 添加显示进度条处理方法
        /// </summary>
        /// <param name="progressHandler"></param>
        public virtual void AddProgressHandler(IProgressHandler progressHandler)
        {
            // Each call replaces the previous handler, so only the most recent one is kept.
            this.ProgressHandler = progressHandler;
        }
    }
}
