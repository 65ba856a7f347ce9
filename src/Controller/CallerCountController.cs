/*
 * Refuses a start when WorkerCounterHelper.GetCount for the context exceeds a limit. The limit is
 * 10 unless "_guardCallMaxCount" holds an integer from 1 to 19, read once in the static
 * constructor.
 */
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Entity;
using Kingdee.BOS.Util;
using Kingdee.BOS.App.Guard.Worker;
namespace Kingdee.BOS.App.Guard.Controller
{
    public class CallerCountController : ICallerController
    {
        private static readonly int Max_Count = 10;
        /// <summary>
        /// For example "15" sets the limit to 15. A value of "25", "0" or "abc" fails the checks
        /// and leaves it at 10.
        /// </summary>
        static CallerCountController()
        {
            string strMaxCount = KDConfiguration.Current != null ? KDConfiguration.Current.GetAppSettingItemValue("_guardCallMaxCount") : string.Empty;
            if (!StringUtils.IsEmpty(strMaxCount))
            {
                int iMaxCount = 0;
                if (int.TryParse(strMaxCount, out iMaxCount) && iMaxCount > 0 && iMaxCount < 20)
                {
                    Max_Count = iMaxCount;
                }
            }
        }

        /// <summary>
        /// 判定当前数量
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="callInstruction"></param>
        /// <returns></returns>
        public ResultInfo IsCanStarWorker(Context ctx, CallInstruction callInstruction)
        {
            ResultInfo rInfo = new ResultInfo() { IsSuccessed = false };
            int iCount = WorkerCounterHelper.GetCount(ctx);
            // The comparison is strictly greater-than. With a limit of 10, a count of 10 still
            // passes and 11 is refused.
            if (iCount > Max_Count)
            {
                // 10003 is the code returned to the caller through CallerControllerHelper.
                rInfo.Code = 10003;
                rInfo.Message = "当前发起执行指令超过最大数量，请稍后再试";
                return rInfo;
            }
            rInfo.IsSuccessed = true;
            return rInfo;
        }
    }
}
