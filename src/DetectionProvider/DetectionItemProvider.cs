/*
 * Creates detection items, detectors and repairers from a "TypeName,AssemblyName" string by
 * reflection. GetType resolves the assembly through the current DetectionAssemblyProvider's
 * assembly container and looks up the type in it. Create instantiates that type and casts it to
 * the requested interface. Most failures, including no container, a malformed name, a missing
 * assembly or type, a failed constructor, or a type that does not implement the interface, end in
 * null after logging. All three public getters share that path.
 */
using System;

using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Core.Log;
using Kingdee.BOS.Log;

namespace Kingdee.BOS.App.Guard.DetectionProvider
{
    public class DetectionItemProvider : IDetectionItemProvider
    {

        public IDetectionItem GetDetectionItem(string typeFulleName)
        {
            IDetectionItem di = Create<IDetectionItem>(typeFulleName);
            return di;
        }

        public IDetector GetDetector(string typeFulleName)
        {
            IDetector d = Create<IDetector>(typeFulleName);
            return d;
        }

        public IRepairer GetRepairer(string typeFulleName)
        {
            IRepairer r = Create<IRepairer>(typeFulleName);
            return r;
        }

        /// <summary>
        /// The cast sits inside the try, so a type that does not implement T is logged and turned
        /// into null rather than thrown.
        /// </summary>
        private T Create<T>(string typeFullName) where T : class
        {
            Type ty = GetType(typeFullName);
            if (ty == null)
            {
                return default(T);
            }
            try
            {
                // CreateInstance on the type's own assembly needs a public parameterless
                // constructor; a missing one throws and is caught below.
                object o = ty.Assembly.CreateInstance(ty.FullName);
                if (o != null)
                {
                    return (T)o;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("DE", String.Format("create the type instance is error.type full name:{0}", typeFullName), ex);
            }
            return default(T);
        }

        private Type GetType(string typeFullName)
        {
            Kingdee.BOS.AssemblyExtend.IAssemblyContainer assContainer = null;
            if (AssemblyExtend.DetectionAssemblyProvider.Current != null)
            {
                assContainer = AssemblyExtend.DetectionAssemblyProvider.Current.GetAssemblyContainer();
            }
            if (assContainer == null)
            {
                return null;
            }
            // Exactly one comma is required: "A.B.Check,A.B" splits into type "A.B.Check" and
            // assembly "A.B", while a name that also carries Version or Culture parts has more
            // than two pieces and is rejected; the pieces are not trimmed.
            string[] strList = typeFullName.Split(',');
            if (strList.Length != 2)
            {
                // The pool name is fetched only to make the log line identify the process.
                string poolName = WebSite.WebSiteAppPoolManager.Current.GetPoolName();
                LogHelper.Debug("create detection item type is fialed,the type full name is invalid.pool:{0}, typeFullName:{1}", poolName, typeFullName);
                return null;
            }
            string assName = strList[1];
            string tyName = strList[0];
            try
            {
                //加载dll
                System.Reflection.Assembly a = assContainer.GetAssembly(assName);
                if (a == null)
                {
                    string poolName = WebSite.WebSiteAppPoolManager.Current.GetPoolName();
                    LogHelper.Debug("create detection item type is fialed,the assembly is null.pool:{0}, assemblyName:{1}", poolName, assName);
                    return null;
                }
                // Assembly.GetType returns null for an unknown name, and Create turns that into a
                // null result.
                Type ty = a.GetType(tyName);
                return ty;
            }
            catch (Exception ex)
            {
                Logger.Error("DE", String.Format("load the type name is error.type full name:{0}", typeFullName), ex);
                return null;
            }
        }
    }
}
