/*
 * Turns a JSON array string into a list of check item objects, keeping each element's raw JSON
 * object alongside its typed fields. Failures are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS.Guard.Core.Log;

namespace Kingdee.BOS.App.Guard
{
    public class CheckItemConvertor
    {
        public virtual List<Kingdee.BOS.Guard.Core.Api.CheckItemInfo> Convert(string strJson)
        {
            var items = new List<Kingdee.BOS.Guard.Core.Api.CheckItemInfo>();
            try
            {
                // Null or empty input gives an empty list, not null.
                if (string.IsNullOrEmpty(strJson))
                {
                    return items;
                }

                var jsonArray = JSON.JSONArray.Parse(strJson);
                foreach (var item in jsonArray)
                {
                    if (item == null)
                    {
                        continue;
                    }

                    // Each element goes through a string round trip, and the same text feeds both
                    // the typed deserialize and the JSONObject kept as DataSource.
                    var str = JSON.KDObjectConverter.SerializeObject(item);
                    var info = JSON.KDObjectConverter.DeserializeObject<Kingdee.BOS.Guard.Core.Api.CheckItemInfo>(str);
                    var dataSource = JSON.JSONObject.Parse(str);
                    info.DataSource = dataSource;
                    items.Add(info);
                }

                return items;
            }
            catch (Exception ex)
            {
                // Items converted before the failure stay in the returned list, so a bad element
                // yields a partial result.
                LogHelper.Error(ex, "convert check item info is error.");
                LogHelper.Debug("convert check item info is error.json string:{0}", strJson);
                return items;
            }
        }
    }
}
