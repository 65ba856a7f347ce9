/*
 * Runs a console host: it builds one data center Context from app settings, starts
 * GuardAppService, registers GuardCallService on a SiteHost, starts the site, and then reads
 * commands until input ends. Dispatch handles each non-blank line. It uses reflection to find a
 * service method, converts the JSON arguments and injects the shared Context. Results print as
 * indented JSON, and failures print as a single error line.
 */
using System;
using System.Linq;
using System.Reflection;
using Kingdee.BOS;
using Kingdee.BOS.App.Guard;
using Kingdee.BOS.App.Guard.WebSite;
using Kingdee.BOS.Guard.ServiceFacade;
using Kingdee.BOS.WebSite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GuardHost
{
    /// <summary>
    /// The host's part: settings, the data center context, the guard app started as the app pool
    /// given by ap=..., the site's call service, then one "Service.Method json" line at a time.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Dispatch looks services up only in this array, by exact case-sensitive Type.Name, so a
        /// class not listed here cannot be called from the console.
        /// </summary>
        private static readonly Type[] Services =
        {
            typeof(GuardAppService), typeof(GuardCheckItemService), typeof(GuardCycleService),
            typeof(GuardScheduleService), typeof(GuardCleanScheduleService)
        };

        public static void Main(string[] args)
        {
            var settings = KDConfiguration.Current;
            // This single Context is passed to every dispatched call. A missing UserId setting
            // falls back to "0". A present but non-numeric value makes long.Parse throw before
            // anything starts.
            var ctx = new Context()
            {
                DBId = settings.GetAppSettingItemValue("DBId"),
                DataCenterName = settings.GetAppSettingItemValue("DataCenterName"),
                UserId = long.Parse(settings.GetAppSettingItemValue("UserId") ?? "0"),
            };
            new GuardAppService().Start();
            // The app pool name alone decides which site URL setting is read and which name the
            // banner prints.
            bool isGuardSite = WebSiteAppPoolManager.Current.GetPoolName() == ConstWebSiteAppPool.Guard_WebSite_AppPool_Name;
            var site = new SiteHost(settings.GetAppSettingItemValue(isGuardSite ? "GuardSiteUrl" : "GuardK3CloudSiteUrl"));
            site.Register(new GuardCallService());
            site.Start();
            Console.WriteLine("guard host started as {0}; enter Service.Method [json arguments]", isGuardSite ? "K3CloudGuard" : "K3Cloud");
            string line;
            // ReadLine returns null at end of input, and that is the only way the loop ends.
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                try
                {
                    Console.WriteLine(JsonConvert.SerializeObject(Dispatch(ctx, line.Trim()), Formatting.Indented));
                }
                catch (Exception ex)
                {
                    // Exceptions thrown inside the invoked method arrive wrapped by reflection, so
                    // the inner exception's message is shown. Lookup and JSON errors have no inner
                    // exception and show their own message. The loop then continues with the next
                    // line.
                    Console.WriteLine("error: " + (ex.InnerException ?? ex).Message);
                }
            }
            site.Dispose();
        }

        /// <summary>
        /// "Service.Method" then the arguments after the Context: a JSON array, or one JSON value
        /// when the method takes one.
        /// </summary>
        private static object Dispatch(Context ctx, string line)
        {
            // The first space separates the name from the argument text. For example,
            // GuardCycleService.AutoExecuteCycle "Day" gives json "Day", and a line with no space
            // has no arguments.
            int space = line.IndexOf(' ');
            string name = space < 0 ? line : line.Substring(0, space);
            string json = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
            string[] parts = name.Split('.');
            // First throws when no listed type matches, and parts[1] throws when the name has no
            // dot. GetMethod returns null for an unknown name and throws for an overloaded one.
            Type type = Services.First(t => t.Name == parts[0]);
            MethodInfo method = type.GetMethod(parts[1]);
            var parameters = method.GetParameters().Where(p => p.ParameterType != typeof(Context)).ToArray();
            // Text starting with "[" is read as the argument list, and so is any text when the
            // method has other than one non-Context parameter. Otherwise the single value is
            // wrapped, so "Day" becomes ["Day"].
            JArray values = json.Length == 0 ? new JArray() : json.StartsWith("[") || parameters.Length != 1 ? JArray.Parse(json) : new JArray(JToken.Parse(json));
            // The Context parameter, wherever it sits, receives ctx. Parameters beyond the
            // supplied values get null, which reflection turns into zero for value types.
            var args = method.GetParameters().Select(p => p.ParameterType == typeof(Context) ? ctx
                : Array.IndexOf(parameters, p) < values.Count ? values[Array.IndexOf(parameters, p)].ToObject(p.ParameterType) : null).ToArray();
            // A new service instance is created for every command, so it needs a public
            // parameterless constructor.
            return method.Invoke(Activator.CreateInstance(type), args);
        }
    }
}
