/*
 * Holds the context given at construction and derives a language ID from it, falling back to 2052
 * when the context has no user locale.
 */
using Kingdee.BOS.Log;
using Kingdee.BOS.Core;

namespace Kingdee.BOS.App.Guard.Data
{
    public abstract class AbstractDataCenterData
    {
        public AbstractDataCenterData(Context ctx)
        {
            this.Context = ctx;
        }

        /// <summary>
        /// 获取上下文
        /// </summary>
        public Context Context
        {
            get;
            private set;
        }

        /// <summary>
        /// 当前语言类别
        /// </summary>
        public int LCID
        {
            get
            {
                int result = 2052;//非多语言站点，默认取简体
                // Read on every access, so a locale set on the context later is picked up.
                if(this.Context.UserLocale != null)
                {
                    result = this.Context.UserLocale.LCID;
                }
                return result;
            }
        }
    }
}
