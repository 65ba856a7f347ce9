/*
 * Finds the app pool id for this process. It reads the APP_POOL_ID process environment variable
 * first. Failing that, it reads the "ap" command-line argument through CommandArgument. An
 * exception anywhere yields string.Empty.
 */
using System;
using System.Linq;
using System.Security.AccessControl;

using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Core.Log;
using Kingdee.BOS.Guard.Core.OS;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Guard.WebSite
{
    public class WebSiteAppPool
    {
        public string GetAppPoolId()
        {
            try
            {
                string appPoolId = string.Empty;
                // An empty value falls through to the command-line check just as a missing one
                // does.
                appPoolId = Environment.GetEnvironmentVariable("APP_POOL_ID", EnvironmentVariableTarget.Process);
                if (!string.IsNullOrEmpty(appPoolId))
                {
                    LogHelper.Debug("get web site app pool id:{0}", appPoolId);
                    return appPoolId;
                }

                string[] args = Environment.GetCommandLineArgs();
                if (args != null)
                {
                    CommandArgument cArg = new CommandArgument(args);
                    if (cArg.HasArgument("ap"))
                    {
                        // An empty argument value is ignored, leaving the result from the
                        // environment lookup.
                        string appPoolName = cArg.GetArgumentValue("ap");
                        if (!string.IsNullOrEmpty(appPoolName))
                        {
                            appPoolId = appPoolName;
                            LogHelper.Debug("get web site app pool id from command:{0}", appPoolId);
                        }
                    }
                }
                // When neither source yields a value, this is what GetEnvironmentVariable
                // returned, which is null for an absent variable, so callers can get null as well
                // as empty.
                return appPoolId;
            }
            catch (Exception e)
            {
                LogHelper.Info("get web site app pool id is error.msg:{0}", e.Message);
                return string.Empty;
            }
        }
    }
}
