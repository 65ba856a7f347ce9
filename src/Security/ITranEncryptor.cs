namespace Kingdee.BOS.App.Guard.Security
{
    /// <summary>
    /// 传输加密
    /// </summary>
    public interface ITranEncryptor : IEncryptor
    {
    }

    /// <summary>
    /// 数据加密
    /// </summary>
    public interface IDataEncryptor : IEncryptor
    {
    }
}
