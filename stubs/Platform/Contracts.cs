// Stand-in for the host ERP platform: platform services (ids, metadata, permissions, schedules). Not the real platform code.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Permission;

namespace Kingdee.BOS.Contracts
{
    public interface IDBService
    {
        /// <summary>count new unique ids.</summary>
        string[] GetSequenceString(int count);
    }

    public interface IMetaDataService
    {
        AbstractMetadata Load(Context ctx, string formId, bool loadReferenceMetadata);
    }

    public interface IPermissionService
    {
        PermissionAuthResult FuncPermissionAuth(Context ctx, BusinessObject businessObject, string permissionItemId);
    }

    /// <summary>A service the platform's scheduler runs.</summary>
    public interface IScheduleService
    {
        void Run(Context ctx, Schedule schedule);
    }

    public static class ServiceFactory
    {
        public static IDBService GetDBService(Context ctx)
        {
            return new DBService();
        }

        public static IMetaDataService GetMetaDataService(Context ctx)
        {
            return new MetaDataService();
        }

        public static IPermissionService GetPermissionService(Context ctx)
        {
            return new PermissionService();
        }
    }

    internal class DBService : IDBService
    {
        public string[] GetSequenceString(int count)
        {
            return Enumerable.Range(0, count).Select(i => Guid.NewGuid().ToString("N")).ToArray();
        }
    }

    /// <summary>The stand-in keeps no form metadata: every form exists and is under permission control.</summary>
    internal class MetaDataService : IMetaDataService
    {
        public AbstractMetadata Load(Context ctx, string formId, bool loadReferenceMetadata)
        {
            return new FormMetadata { BusinessInfo = new BusinessInfo(new Form { Id = formId, SupportPermissionControl = 1 }) };
        }
    }

    /// <summary>
    /// Passed when T_SEC_FUNCPERMISSION has a row (FUSERID, FOBJECTTYPEID, FPERMISSIONITEMID) for the
    /// context's user, the object's id and the permission item.
    /// </summary>
    internal class PermissionService : IPermissionService
    {
        public PermissionAuthResult FuncPermissionAuth(Context ctx, BusinessObject businessObject, string permissionItemId)
        {
            string sql = "SELECT COUNT(*) AS FCOUNT FROM T_SEC_FUNCPERMISSION WHERE FUSERID = @FUSERID AND FOBJECTTYPEID = @FOBJECTTYPEID AND FPERMISSIONITEMID = @FPERMISSIONITEMID";
            List<SqlParam> paramList = new List<SqlParam>
            {
                new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId),
                new SqlParam("@FOBJECTTYPEID", KDDbType.String, businessObject.Id),
                new SqlParam("@FPERMISSIONITEMID", KDDbType.String, permissionItemId)
            };
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, paramList))
            {
                return new PermissionAuthResult { Passed = reader.Read() && Convert.ToInt64(reader["FCOUNT"]) > 0 };
            }
        }
    }
}
