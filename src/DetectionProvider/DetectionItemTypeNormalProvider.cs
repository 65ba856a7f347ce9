/*
 * Creates detection items, detectors and repairers from classes named in a DetectionItemInfo,
 * loaded from the current detection assembly container. Each public getter passes a
 * "TypeName,AssemblyName" string to Create, which finds the type through GetType and builds it
 * with its parameterless constructor. A missing container, a badly formed name, a missing assembly
 * or type, a constructor failure or a failed cast is logged and returned as null rather than
 * thrown.
 */
using System;
using System.Reflection;
using Kingdee.BOS.App.Guard.WebSite;
using Kingdee.BOS.AssemblyExtend;
using Kingdee.BOS.Guard.Core.Detection;
using Kingdee.BOS.Guard.Core.Log;

namespace Kingdee.BOS.App.Guard.DetectionProvider
{

    /// <summary>
    /// 巡检项目类型提供者，默认从应用平台中加载类
    /// </summary>
    public class DetectionItemTypeNormalProvider : IDetectionItemTypeProvider
    {
        /// <summary>
        /// 获取巡检项目
        /// </summary>
        /// <param name="detectionItemInfo">巡检项目信息</param>
        /// <returns>巡检项目</returns>
        public virtual Kingdee.BOS.Guard.Core.IDetectionItem GetDetectionItem(DetectionItemInfo detectionItemInfo)
        {
            // Item and detector both come from DetectTypeName, so one class serves both calls. If
            // it does not implement the interface a call asks for, that call returns null.
            return Create<Kingdee.BOS.Guard.Core.IDetectionItem>(detectionItemInfo.DetectTypeName);
        }

        /// <summary>
        /// 获取巡检器要执行
        /// </summary>
        /// <param name="detectionItemInfo">巡检项目信息</param>
        /// <returns>巡检器</returns>
        public virtual Kingdee.BOS.Guard.Core.IDetector GetDetector(DetectionItemInfo detectionItemInfo)
        {
            return Create<Kingdee.BOS.Guard.Core.IDetector>(detectionItemInfo.DetectTypeName);
        }

        /// <summary>
        /// 获取修复器
        /// </summary>
        /// <param name="detectionItemInfo">巡检项目</param>
        /// <returns>修复器</returns>
        public virtual Kingdee.BOS.Guard.Core.IRepairer GetRepairer(DetectionItemInfo detectionItemInfo)
        {
            // The repairer is named separately by RepairTypeName.
            return Create<Kingdee.BOS.Guard.Core.IRepairer>(detectionItemInfo.RepairTypeName);
        }

        /// <summary>
        /// 创建类型的实例
        /// </summary>
        /// <typeparam name="T">创建对象的类型</typeparam>
        /// <param name="typeFullName">类型的全名以及程序集(如：XXX.XXXX.XX.XX,XXXXX)</param>
        /// <returns>实例</returns>
        private T Create<T>(string typeFullName) where T : class
        {
            // A null type means GetType has already logged why.
            Type type = GetType(typeFullName);

            if (type == null)
            {
                return null;
            }

            try
            {
                // CreateInstance uses the public parameterless constructor. A type without one, or
                // a constructor that throws, lands in the catch below.
                object instance = type.Assembly.CreateInstance(type.FullName);

                if (instance != null)
                {
                    // The cast throws InvalidCastException when the type does not implement T, and
                    // the catch logs that before returning null.
                    return (T)instance;
                }
            }
            catch (Exception ex)
            {
                Kingdee.BOS.Log.Logger.Error("DE", string.Format("create the type instance is error.type full name:{0}", typeFullName), ex);
            }

            return null;
        }

        /// <summary>
        /// 根据类型名称和程序集版本获取类型
        /// </summary>
        /// <param name="typeFullName">类型的全名以及程序集(如：XXX.XXXX.XX.XX,XXXXX)</param>
        /// <returns>类型</returns>
        private Type GetType(string typeFullName)
        {
            IAssemblyContainer assemblyContainer = null;
            //增加DetectionAssemblyProvider.Current的空判断
            if (AssemblyExtend.DetectionAssemblyProvider.Current != null)
            {
                 // The container is fetched from the provider current at call time; nothing is
                 // cached here.
                 assemblyContainer = AssemblyExtend.DetectionAssemblyProvider.Current.GetAssemblyContainer();
            }

            if (assemblyContainer == null)
            {
                string poolName = WebSiteAppPoolManager.Current.GetPoolName();
                LogHelper.Debug("create detection item type is fialed,assemblyContainer is null,pool:{0}, typeFullName:{1}"
                    , poolName, typeFullName);
                return null;
            }

            // Splits on every comma: "A.B.C,D" gives type A.B.C in assembly D. A name that also
            // carries version or culture has more parts and is rejected, and parts are not
            // trimmed. A null name throws here, outside the try.
            string[] fullNameArray = typeFullName.Split(new char[] { ',' });

            //无程序集版本综合
            if (fullNameArray.Length != 2)
            {
                string poolName = WebSiteAppPoolManager.Current.GetPoolName();
                LogHelper.Debug("create detection item type is fialed,the type full name is invalid.pool:{0}, typeFullName:{1}"
                    , poolName, typeFullName);
                return null;
            }

            string assemblyName = fullNameArray[1];
            string typeName = fullNameArray[0];

            try
            {
                Assembly assembly = assemblyContainer.GetAssembly(assemblyName);

                if (assembly == null)
                {
                    string poolName = WebSiteAppPoolManager.Current.GetPoolName();
                    LogHelper.Debug("create detection item type is fialed,the assembly is null.pool:{0}, assemblyName:{1}"
                        , poolName, assemblyName);
                    return null;
                }

                // throwOnError and ignoreCase are both true, so a missing type throws into the
                // catch, and letter case in the type name is ignored.
                Type type = assembly.GetType(typeName, true, true);

                return type;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex, "load the type name is error.type full name:{0}", typeFullName);

                return null;
            }
        }
    }
}
