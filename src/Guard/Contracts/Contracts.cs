/*
 * Declares the guard service interfaces and a static factory that returns a new service object on
 * each call.
 */
using System.Collections.Generic;
using Kingdee.BOS.App.Guard;
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Core.Detection;
using Kingdee.BOS.Guard.Entity;

namespace Kingdee.BOS.Guard.Contracts
{
    public interface IGuardAppService
    {
        AsyncWorkerResult GetCallResult(Context ctx, string handle);

        DetectionCallResult GetDetectionResult(Context ctx, string resultId);
    }

    public interface IGuardCheckItemService
    {
        ResultInfo<string> GetCurtCheckItemInfo(Context ctx);

        ResultInfo<string> GetCheckItemPath(Context ctx);
    }

    public interface IGuardCycleService
    {
        ResultInfo AutoExecuteCycle(Context ctx, string detectTypeNames);
    }

    public interface IDetectionItemInfoService
    {
        List<DetectionItemInfo> GetAllDetectionItemInfos();
    }

    /// <summary>
    /// Guard服务工厂
    /// </summary>
    public static class ServiceFactory
    {
        public static IGuardAppService GetGuardAppService()
        {
            return new GuardAppService();
        }

        public static IGuardCycleService GetGuardCycleService()
        {
            return new GuardCycleService();
        }

        /// <summary>
        /// Each call returns a new object, but DetectionItemInfoService keeps its cache in a static
        /// field, so all of them share the loaded items.
        /// </summary>
        public static IDetectionItemInfoService GetDetectionItemInfoService()
        {
            return new DetectionItemInfoService();
        }
    }
}
