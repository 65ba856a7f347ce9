/*
 * Helpers that index detection items by Id and derive a display name for a detection run from its
 * call instruction.
 */
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Core.Detection;
using Kingdee.BOS.Guard.Entity;
using Kingdee.BOS.Util;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Guard.Utils
{
    public class GuardCycleUtil
    {
        /// <summary>
        /// 拆分检测范围名称。
        /// </summary>
        /// <param name="callInstruction">检测范围名称。</param>
        /// <param name="allDetectItem">所有检测项集合。</param>
        public static string ExtractDetectTypeName(CallInstruction callInstruction, IEnumerable<DetectionItemInfo> allDetectItem)
        {
            string detectItemIds = string.Empty;
            // Only the "ids" parameter is read; without it, the name is empty.
            if (callInstruction.Paras.TryGetValue("ids", out detectItemIds))
            {
                // Only the first id decides the name. Example: ids "7,9" gives item 7's
                // checkCategoryDesc.
                string[] itemArrays = detectItemIds.Split(new char[] { ',' });
                if (itemArrays.Length > 0 && allDetectItem != null)
                {
                    Dictionary<string, DetectionItemInfo> all = allDetectItem.ToDictionary(detectItem => detectItem.Id);
                    // A first id that is not among the items gives an empty name, and ToDictionary
                    // throws on duplicate ids.
                    DetectionItemInfo firstItem;
                    if (all.TryGetValue(itemArrays[0], out firstItem))
                    {
                        return ObjectUtils.GetString(firstItem.Data["checkCategoryDesc"]);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Gives callers id-based lookup of the items; a null input returns an empty dictionary
        /// instead of throwing.
        /// </summary>
        public static Dictionary<string, DetectionItemInfo> CreateDetectionItemDictionary(IEnumerable<DetectionItemInfo> allDetectItem)
        {
            if (allDetectItem == null)
            {
                return new Dictionary<string, DetectionItemInfo>();
            }
            // Ids must be unique here, because a repeated Id makes ToDictionary throw
            // ArgumentException.
            return allDetectItem.ToDictionary(detectItem => detectItem.Id);
        }
    }
}
