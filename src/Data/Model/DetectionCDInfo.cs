/*
 * Holds one detection command record: its row id, task id, command text and an encryption flag.
 */
namespace Kingdee.BOS.App.Guard.Data.Model
{
    public class DetectionCDInfo
    {
        public bool IsEncrypted { get; set; }
        public string TaskId { get; set; }
        public string Id { get; set; }
        public string DetectionCD { get; set; }
    }
}
