/*
 * Decides whether a worker may start by running every controller from the caller-controller
 * provider in list order. The first controller that refuses ends the loop, and its Code and
 * Message are returned with IsSuccessed false. When every controller allows, or the list is empty,
 * the result is success.
 */
using System.Collections.Generic;
using Kingdee.BOS.DependencyInjection;
using Kingdee.BOS.App.Guard.Controller;
using Kingdee.BOS.Guard.Entity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Guard.Core;

namespace Kingdee.BOS.App.Guard.Controller
{
    public class CallerControllerHelper
    {
        /// <summary>
        /// 判断Worker是否可启动
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="callInstruction"></param>
        /// <returns></returns>
        public static ResultInfo IsCanStarWorker(Context ctx, CallInstruction callInstruction)
        {
            // The CallerControllerProvider instance is passed as the argument to GetService, and
            // whichever provider comes back supplies the controllers.
            ICallerControllerProvider iProvider = ServiceProvider.Current.GetService<ICallerControllerProvider>(new CallerControllerProvider());
            List<ICallerController> controllerList = iProvider.GetControllers(ctx);
            // No controllers means no restriction, so the start is allowed.
            if (ListUtils.IsEmpty(controllerList))
            {
                return new ResultInfo() { IsSuccessed = true } ;
            }
            ResultInfo rInfo = new ResultInfo() { IsSuccessed = true };
            // The loop short-circuits: controllers after the first refusal are never asked.
            foreach (var controller in controllerList)
            {
                ResultInfo resultInfo = controller.IsCanStarWorker(ctx, callInstruction);
                if (!resultInfo.IsSuccessed)
                {
                    rInfo.Code = resultInfo.Code;
                    rInfo.Message = resultInfo.Message;
                    rInfo.IsSuccessed = false;
                    return rInfo;
                }
            }
            return rInfo;
        }

    }
}
