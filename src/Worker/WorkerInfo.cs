/*
 * Carries a worker's id to the actions and callbacks that run on its behalf.
 */
namespace Kingdee.BOS.App.Guard.Worker
{
    public class WorkerInfo
    {
        public string Id { get; set; }
    }
}
