/*
 * Base result for calls and HTTP requests, holding a success flag, message and numeric code;
 * ResultInfo<T> adds a typed payload, and CloudServiceApiRequest puts the HTTP status in Code.
 */
namespace Kingdee.BOS.Guard.Core
{
    /// <summary>
    /// 调用结果信息，默认为失败
    /// </summary>
    public class ResultInfo
    {
        public bool IsSuccessed { get; set; }

        public string Message { get; set; }

        public int Code { get; set; }
    }

    /// <summary>
    /// 带返回值的调用结果信息
    /// </summary>
    public class ResultInfo<T> : ResultInfo
    {
        public T Result { get; set; }
    }
}
