/*
 * Keeps an in-process list of detection item infos in a static field shared by every instance.
 * Load replaces the list from the repository, Clear empties it, and the getters read whichever
 * list is current.
 */
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.App.Guard.Data.Proivder;
using Kingdee.BOS.Guard.Contracts;
using Kingdee.BOS.Guard.Core.Detection;

namespace Kingdee.BOS.App.Guard
{
    /// <summary>
    /// 检测项目信息服务：进程内缓存所有检测项目
    /// </summary>
    public class DetectionItemInfoService : IDetectionItemInfoService
    {
        /// <summary>
        /// This field is static, so instances made by ServiceFactory all see a Load done through
        /// any one of them.
        /// </summary>
        private static List<DetectionItemInfo> _detectionItemInfos = new List<DetectionItemInfo>();

        /// <summary>
        /// 从检测项目仓库重新加载缓存
        /// </summary>
        public void Load()
        {
            var items = DataProviderFactory.Create().GetDetectionItemInfoRepository().GetAllItems();
            // A null from the repository becomes an empty list, so readers never see null.
            _detectionItemInfos = items ?? new List<DetectionItemInfo>();
        }

        public void Clear()
        {
            _detectionItemInfos = new List<DetectionItemInfo>();
        }

        /// <summary>
        /// 按请求的顺序取得检测项目，未知的id不返回
        /// </summary>
        public List<DetectionItemInfo> GetDetectionItemInfos(List<string> itemIds)
        {
            // The field is read once, so the whole query runs against one list even if Load swaps
            // it in the meantime.
            var items = _detectionItemInfos;
            // Each requested id takes the first item with that Id, so repeated ids give repeated
            // items.
            return itemIds.Select(id => items.FirstOrDefault(x => x.Id == id)).Where(x => x != null).ToList();
        }

        public List<DetectionItemInfo> GetAllDetectionItemInfos()
        {
            // The result is a copy of the list, so callers cannot change the cache's membership;
            // the items themselves are shared.
            return _detectionItemInfos.ToList();
        }
    }
}
