/*
 * Base class for detection callers. Execute validates that the instruction carries a non-empty
 * "ids" parameter with at least one comma-separated id. It splits that parameter into a list and
 * passes it to ExecuteItems, which subclasses override. The default ExecuteItems reports success
 * and does nothing. This Execute replaces the base one, so Run is not called on this path.
 */
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Core.Log;
using Kingdee.BOS.Guard.Entity;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Guard.Caller
{
    /// <summary>
    /// 探测操作执行器
    /// </summary>
    public abstract class AbstractDetectOperactionCaller:AbstractOperactionCaller
    {
        #region 验证参数合法性
        /// <summary>
        /// 验证宿主程序是否有效
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="callInstruction"></param>
        /// <returns></returns>
        public override ResultInfo ValidateParameter(Context ctx, CallInstruction callInstruction)
        {
            // The result starts as failed, and each check below returns early with the same
            // message.
            ResultInfo resultInfo = new ResultInfo()
            {
                IsSuccessed = false
            };
            if (callInstruction == null)
            {
                resultInfo.Message = "detetion parameter is invalid.";
                return resultInfo;
            }
            if (ListUtils.IsEmpty<KeyValuePair<string, string>>(callInstruction.Paras))
            {
                resultInfo.Message = "detetion parameter is invalid.";
                return resultInfo;
            }
            string ids = string.Empty;
            if (!callInstruction.Paras.TryGetValue("ids", out ids))
            {
                resultInfo.Message = "detetion parameter is invalid.";
                return resultInfo;
            }
            if (StringUtils.IsEmpty(ids))
            {
                resultInfo.Message = "detetion parameter is invalid.";
                return resultInfo;
            }
            // RemoveEmptyEntries turns "a,,b" into ["a","b"]. A value made only of commas, such as
            // ",,", yields nothing and fails validation.
            string[] itemIds = ids.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            if (ListUtils.IsEmpty<string>(itemIds))
            {
                resultInfo.Message = "detetion parameter is invalid.";
                return resultInfo;
            }
            resultInfo.IsSuccessed = true;
            return resultInfo;
        }
        #endregion

        #region 执行探测操作
        /// <summary>
        /// 指定对象进行探测操作
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="callInstruction"></param>
        /// <returns></returns>
        public override ResultInfo<object> Execute(Context ctx, CallInstruction callInstruction)
        {
            ResultInfo<object> resultInfo = new ResultInfo<object>()
            {
                IsSuccessed = true
            };

            Kingdee.BOS.Guard.Core.ProgressBar progressBar = new ProgressBar();
            //1、验证是否合法的参数
            ResultInfo resultInfoItem = ValidateParameter(ctx, callInstruction);
            if (!resultInfoItem.IsSuccessed)
            {
                // Only IsSuccessed = false is returned. The validation message is not copied into
                // the result.
                LogHelper.Debug("Kingdee.BOS.App.Guard.Caller.AbstractDetectOperactionCaller.Execute error.", resultInfoItem.Message);
                resultInfo.IsSuccessed = false;
                return resultInfo;
            }
            //2、获取探测对象
            List<string> itemIds = GetItemIds(callInstruction);
            //3、开始执行探测
            return ExecuteItems(ctx, callInstruction, itemIds);
        }

        /// <summary>
        /// 探测指定的检查项
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="callInstruction"></param>
        /// <param name="itemIds"></param>
        /// <returns></returns>
        public virtual ResultInfo<object> ExecuteItems(Context ctx, CallInstruction callInstruction, List<string> itemIds)
        {
            ResultInfo<object> resultInfo = new ResultInfo<object>()
            {
                IsSuccessed = true
            };
            // The base implementation ignores itemIds and always reports success. Real detection
            // work is left to overrides.
            return resultInfo;
        }

        /// <summary>
        /// 获取探测项id
        /// </summary>
        /// <param name="callInstruction"></param>
        /// <returns></returns>
        public virtual List<string> GetItemIds(CallInstruction callInstruction)
        {
            string ids = string.Empty;
            string[] itemIds = new string[] { };
            // This method doesn't check callInstruction or Paras for null. It relies on
            // ValidateParameter having run first, as it does in Execute.
            if (callInstruction.Paras.TryGetValue("ids", out ids))
            {
                if (!StringUtils.IsEmpty(ids))
                {
                    itemIds = ids.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            // Entries are not trimmed, so "a, b" gives "a" and " b".
            return itemIds.ToList();
        }
        #endregion
    }
}
