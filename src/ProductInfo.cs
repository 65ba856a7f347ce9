/*
 * Plain settable holder for product registration, instance id, customer name, demo flag and
 * version text, with no logic.
 */
namespace Kingdee.BOS.App.Guard
{
    public class ProductInfo
    {
        public string ProductRegNo { get; set; }

        public string ProductInstanctId { get; set; }

        public string CustomerName { get; set; }

        public bool IsDemoVersion { get; set; }

        public string VersionInfo { get; set; }
    }
}
