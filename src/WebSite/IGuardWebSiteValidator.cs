/*
 * Single-method contract: implementations decide availability, and callers only get a boolean
 * back.
 */
namespace Kingdee.BOS.App.Guard.WebSite
{
    public interface IGuardWebSiteValidator
    {
        /// <summary>
        /// 网站诊断服务是否可用
        /// </summary>
        /// <returns></returns>
        bool IsAvailabledWebSite();
    }
}
