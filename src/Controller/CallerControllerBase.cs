/*
 * Provides two ICallerController checks that decide whether a worker may start. One always allows.
 * The other allows only when the current user passes a function-permission check on the form
 * "CS_GUARDCLOUDSERVICE" for a fixed item id.
 */
using System;
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Entity;
using Kingdee.BOS.Guard.Core.Log;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Permission;

namespace Kingdee.BOS.App.Guard.Controller
{
    /// <summary>
    /// 空控制器
    /// </summary>
    public class CallerEmptyController : ICallerController
    {
        public ResultInfo IsCanStarWorker(Context ctx, CallInstruction callInstruction)
        {
            // Used when caller control is switched off, so every start request is allowed.
            return new ResultInfo() { IsSuccessed = true };
        }
    }

    /// <summary>
    /// 权限控制器
    /// </summary>
    public class CallerFuncPermissionController : ICallerController
    {
        public ResultInfo IsCanStarWorker(Context ctx, CallInstruction callInstruction)
        {
            // The result starts as a failure and only becomes successful once the permission check
            // passes.
            ResultInfo rInfo = new ResultInfo() { IsSuccessed = false };
            bool isFuncPermission = IsFuncPermissionAuthed(ctx);
            if (!isFuncPermission)
            {
                // A denial carries ErrorCode.Denied and a user-facing message, which
                // CallerControllerHelper copies into its own result.
                rInfo.Code = ErrorCode.Denied;
                rInfo.IsSuccessed = false;
                rInfo.Message = "当前用户无星空卫士功能权限";
                return rInfo;
            }
            rInfo.IsSuccessed = true;
            return rInfo;
        }

        /// <summary>
        /// Loads the form's metadata to learn whether it supports permission control. It then asks
        /// the permission service to authorise the item for that business object. Any exception on
        /// the way returns false, which blocks the start.
        /// </summary>
        private bool IsFuncPermissionAuthed(Context ctx)
        {
            string FormId = "CS_GUARDCLOUDSERVICE";
            string ItemId = "633aaa93a88a9d";

            try
            {
                IMetaDataService service = ServiceFactory.GetMetaDataService(ctx);
                FormMetadata formMetaData = (FormMetadata)service.Load(ctx, FormId, true);
                BusinessInfo busInfo = formMetaData.BusinessInfo;
                Form element = busInfo.GetForm();
                IPermissionService ipmService = ServiceFactory.GetPermissionService(ctx);
                // PermissionControl is taken from the loaded form, so the check follows that
                // form's SupportPermissionControl setting.
                PermissionAuthResult resultInfo = ipmService.FuncPermissionAuth(ctx, new BusinessObject { Id = FormId, PermissionControl = element.SupportPermissionControl }, ItemId);
                if (!resultInfo.Passed)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex, "guard fun permission authed is error.");
                return false;//如果提示错误，那就阻断执行，初衷是为了执行一次权限控制、但是功能权限模块异常、认为异常执行、有点不符合实际需求
            }
            return true;
        }
    }
}
