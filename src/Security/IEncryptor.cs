using System;

namespace Kingdee.BOS.App.Guard.Security
{
    /// <summary>
    /// Reversible string encryption; Decrypt is expected to undo Encrypt. Callers should dispose it
    /// after use.
    /// </summary>
    public interface IEncryptor : IDisposable
    {
        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="strContent"></param>
        /// <returns></returns>
        string Encrypt(string strContent);
        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="strContent"></param>
        /// <returns></returns>

        string Decrypt(string strContent);
    }
}
