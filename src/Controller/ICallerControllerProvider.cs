/*
 * Returns a list of ICallerController instances for a given Context.
 */
using System.Collections.Generic;

namespace Kingdee.BOS.App.Guard.Controller
{
    public interface ICallerControllerProvider
    {
        List<ICallerController> GetControllers(Context ctx);
    }

}
