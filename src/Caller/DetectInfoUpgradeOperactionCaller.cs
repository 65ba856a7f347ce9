/*
 * Refreshes the check item definitions, then reloads the detection item info and the detection
 * assemblies. Both reloads run only after InnerUpdateCheckItemInfo reports success. On failure,
 * its message is returned unsuccessfully and the reloads are skipped.
 */
using Kingdee.BOS.App;
using Kingdee.BOS.App.Guard;
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Core.Log;
using Kingdee.BOS.Guard.Entity;

namespace Kingdee.BOS.App.Guard.Caller
{
    /// <summary>
    /// 检测信息升级调用者
    /// </summary>
    public class DetectInfoUpgradeOperactionCaller  : AbstractOperactionCaller, IOperactionCaller, IOperactionCallValidtor, ICallerProgress
    {

        /// <summary>
        /// 升级检测项
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public override ResultInfo<object> Run(Context ctx, CallInstruction callInstruction)
        {
            var returnResult = new ResultInfo<object>() { IsSuccessed = true };

            LogHelper.Info(true, "the upgrade operaction call begin.");

            var progressBar = new ProgressBar();

            var checkItemInfoService = new GuardCheckItemService();
            //更新检测项内容
            var updateItemResult = checkItemInfoService.InnerUpdateCheckItemInfo(ctx);
            if (!updateItemResult.IsSuccessed)
            {
                LogHelper.Debug("the upgrade check item info is failed.msg:{0}",updateItemResult.Message);
                returnResult.Message = updateItemResult.Message;
                // Only the Upgraded code is mapped to Denied, which lets callers tell it apart;
                // any other failure code leaves Code unset.
                if(updateItemResult.Code == NoneDBCheckItemSynCode.Upgraded)
                {
                    returnResult.Code = ErrorCode.Denied;
                }
                returnResult.IsSuccessed = false;
                return returnResult;
            }
            // This runs only after the update succeeded; the item info is loaded first, and then
            // the detection assemblies are reloaded.
            var detectionItemInfoService = new DetectionItemInfoService();
            detectionItemInfoService.Load();

            var detectionAssemblyService = new DetectionAssemblyService();
            detectionAssemblyService.Reload();

            LogHelper.Info(true, "the upgrade operaction call end.");

            return returnResult;
        }
    }
}
