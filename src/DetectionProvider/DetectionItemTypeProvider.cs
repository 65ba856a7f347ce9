/*
 * Turns a detection item's stored type and assembly names into live detection item, detector and
 * repairer objects by reflection. Each public getter picks a name pair (the detect pair or the
 * repair pair) and passes it to GetTypeName, which decides which assembly name to use. GetType
 * then finds that assembly in the container held by DetectionAssemblyProvider.Current, and Create
 * instantiates the type and casts it to the requested interface. Every failure on this path is
 * logged and returned as null instead of thrown, so callers must check for null. The getters are
 * virtual, so a subclass can change how any one kind is created.
 */
using Kingdee.BOS.AssemblyExtend;
using Kingdee.BOS.App.Guard.AssemblyExtend;
using Kingdee.BOS.App.Guard.WebSite;
using Kingdee.BOS.Guard.Core;
using Kingdee.BOS.Guard.Core.Detection;
using Kingdee.BOS.Guard.Core.Log;
using Kingdee.BOS.Log;
using System;
using System.Reflection;

namespace Kingdee.BOS.App.Guard.DetectionProvider
{
    #region class DetectionItemTypeProvider 检测项类型实例提供。
    /// <summary>
    /// 检测项类型实例提供。
    /// </summary>
    public class DetectionItemTypeProvider : IDetectionItemTypeProvider
    {
        #region 检测类型接口实现

        /// <summary>
        /// 创建检测项实例。
        /// </summary>
        /// <param name="detectionItemInfo"></param>
        /// <returns></returns>
        public virtual IDetectionItem GetDetectionItem(DetectionItemInfo detectionItemInfo)
        {
            // DetectTypeName is split at commas into a type name and an assembly name, unless the
            // separately stored assembly name takes precedence; see GetTypeName.
            Tuple<string, string> typeInfo = GetTypeName(detectionItemInfo.DetectTypeName, detectionItemInfo.DetectAssembyleName);
            // Null means no usable type and assembly pair could be formed, and the reason has
            // already been logged.
            if (typeInfo == null)
            {
                return null;
            }
            // Item1 is the type name and Item2 the assembly name; Create returns null when the
            // type cannot be found, created or cast.
            return Create<IDetectionItem>(typeInfo.Item1, typeInfo.Item2);
        }

        /// <summary>
        /// 创建检测实例。
        /// </summary>
        /// <param name="detectionItemInfo"></param>
        /// <returns></returns>
        public virtual IDetector GetDetector(DetectionItemInfo detectionItemInfo)
        {
            // Detector and detection item are built from the same detect name pair, so it is the
            // same type; only the interface it is cast to differs.
            Tuple<string, string> typeInfo = GetTypeName(detectionItemInfo.DetectTypeName, detectionItemInfo.DetectAssembyleName);
            if (typeInfo == null)
            {
                return null;
            }
            return Create<IDetector>(typeInfo.Item1, typeInfo.Item2);
        }

        /// <summary>
        /// 创建修复实例。
        /// </summary>
        /// <param name="detectionItemInfo"></param>
        /// <returns></returns>
        public virtual IRepairer GetRepairer(DetectionItemInfo detectionItemInfo)
        {
            // Repairers use their own pair, RepairTypeName and RepairAssembyleName, resolved by
            // the same rules as the detect pair.
            Tuple<string, string> typeInfo = GetTypeName(detectionItemInfo.RepairTypeName, detectionItemInfo.RepairAssembyleName);
            if (typeInfo == null)
            {
                return null;
            }
            return this.Create<IRepairer>(typeInfo.Item1, typeInfo.Item2);
        }

        #endregion

        /// <summary>
        /// 利用反射创建对象实例。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="typeName">类型名称</param>
        /// <param name="assemblyName">程序集名称</param>
        /// <returns></returns>
        private T Create<T>(string typeName, string assemblyName) where T : class
        {
            // GetType logs its own failures, so a null here only needs to be passed on.
            Type detectedType = this.GetType(typeName, assemblyName);
            if (detectedType == null)
            {
                return null;
            }
            try
            {
                // Creates the type by its full name through its own assembly, which needs a public
                // parameterless constructor.
                object instance = detectedType.Assembly.CreateInstance(detectedType.FullName);
                if (null != instance)
                {
                    // If the type does not implement T, this cast throws InvalidCastException; the
                    // catch below logs it and null is returned.
                    return (T)instance;
                }
             }
            catch (Exception ex)
            {
                Log.Logger.Error("DE", string.Format("create the type instance is error.type full name:{0}", typeName), ex);
             }
            return null;
         }

        /// <summary>
        /// 根据类型名称和程序集名称获取类型。
        /// </summary>
        /// <param name="typeName"></param>
        /// <param name="assemblyName"></param>
        /// <returns></returns>
        private Type GetType(string typeName, string assemblyName)
        {
            // The provider and its container may both be absent, and either case leads to the same
            // logged null below.
            IAssemblyContainer assemblyContainer = null;
            if (DetectionAssemblyProvider.Current != null)
            {
                assemblyContainer = DetectionAssemblyProvider.Current.GetAssemblyContainer();
            }
            if (assemblyContainer == null)
            {
                // The app pool name is gathered only for the debug message, to show which pool
                // failed to load the type.
                string appPoolName = WebSiteAppPoolManager.Current.GetPoolName();
                LogHelper.Debug("create detection item type is fialed,the assembly contianer null.pool:{0},typeName:{1}, assemblyName:{2}", new object[] { appPoolName, typeName, assemblyName });
                return null;
            }
            try
            {
                Assembly assemblyContext = assemblyContainer.GetAssembly(assemblyName);
                if (assemblyContext == null)
                {
                    string appPoolName = WebSiteAppPoolManager.Current.GetPoolName();
                    LogHelper.Debug("create detection item type is fialed,the assembly is null.pool:{0},typeName:{1}, assemblyName:{2}", new object[] { appPoolName, typeName, assemblyName });
                    return null;
                }
                // With throwOnError and ignoreCase both true, a missing type throws and the catch
                // turns that into a logged null, while a name that differs only in case still
                // matches.
                return assemblyContext.GetType(typeName, true, true);
            }
            catch (Exception ex)
            {
                Log.Logger.Error("DE", string.Format("load the type name is error.type full name:{0},assemblyName:{1}", typeName, assemblyName), ex);
                return null;
            }
         }

        /// <summary>
        /// 获取类型名称
        /// </summary>
        /// <param name="typeFullName"></param>
        /// <param name="assemblyName"></param>
        /// <returns></returns>
        private Tuple<string, string> GetTypeName(string typeFullName, string assemblyName)
        {
            // For "Ns.Check,Ns.Asm" this gives ["Ns.Check", "Ns.Asm"].
            string[] arrys = typeFullName.Split(new char[] { ',' });
            // Unless the setting is exactly "false", a non-empty stored assembly name overrides
            // the part after the comma. Example: "Ns.Check,Old" with assemblyName "New" gives
            // ("Ns.Check", "New"). With no KDConfiguration.Current, only the comma form is used.
            if (KDConfiguration.Current!=null && KDConfiguration.Current.GetAppSettingItemValue("_isEnabledGuardFileAssemblyName") != "false")//启用保存程序集名称时，使用assemblyName。
            {
                if (!String.IsNullOrEmpty(assemblyName) && arrys.Length > 0)
                {
                    return new Tuple<string, string>(arrys[0], assemblyName);
                }
            }
            // Without a stored name, the type string must contain exactly one comma, so both
            // "Ns.Check" and "Ns.Check,Asm,Extra" are rejected.
            if (arrys.Length != 2)
            {
                string appPoolName = WebSiteAppPoolManager.Current.GetPoolName();
                LogHelper.Debug("create detection item type is fialed,the type full name is invalid.pool:{0}, typeFullName:{1}", new object[] { appPoolName, typeFullName });
                return null;
            }
            return new Tuple<string, string>(arrys[0], arrys[1]);
        }

        #endregion

    }
}
