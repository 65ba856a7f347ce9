// Stand-in for the host ERP platform: multi-language resources. Not the real platform code.
namespace Kingdee.BOS.Resource
{
    public enum SubSystemType
    {
        BOS = 0
    }

    /// <summary>The stand-in has no resource files: each text is its default text.</summary>
    public static class ResManager
    {
        public static string LoadKDString(string defaultText, string resourceId)
        {
            return defaultText;
        }

        /// <summary>The default text, formatted with the arguments when there are any.</summary>
        public static string LoadKDString(string defaultText, string resourceId, SubSystemType subSystem, params object[] args)
        {
            return args == null || args.Length == 0 ? defaultText : string.Format(defaultText, args);
        }

        public static string LoadResFormat(string defaultText, string resourceId, string cultureName)
        {
            return defaultText;
        }
    }
}
