/*
 * Holds the string constants used as a cache region name and a cache key.
 */
namespace Kingdee.BOS.App.Guard.Cycle
{
    public class GuardCycleConst
    {
        public const string CacheRegion = "GuardCycleRegion";
        public const string CacheKey = "GuardCycleKey";
    }
}
