// Stand-in for the host ERP platform: values kept per data center. Not the real platform code.
using System;
using System.Collections.Concurrent;

namespace Kingdee.BOS.DataCenterContainer
{
    /// <summary>
    /// One value per data center (Context.DBId), thread-safe. Each instance has its own storage;
    /// held in a static field it lives as long as the process.
    /// </summary>
    public class DataCenterContainer<T>
    {
        private readonly ConcurrentDictionary<string, T> _values = new ConcurrentDictionary<string, T>();

        /// <summary>The value of the context's data center, or default when there is none.</summary>
        public T Get(Context ctx)
        {
            return Get(ctx.DBId);
        }

        public void AddOrUpdate(Context ctx, T value)
        {
            _values[Key(ctx.DBId)] = value;
        }

        protected T Get(string dbId)
        {
            T value;
            return _values.TryGetValue(Key(dbId), out value) ? value : default(T);
        }

        protected T GetOrAdd(string dbId, Func<T> create)
        {
            return _values.GetOrAdd(Key(dbId), k => create());
        }

        private static string Key(string dbId)
        {
            return dbId ?? string.Empty;
        }
    }

    /// <summary>Per data center, a dictionary of entities by key.</summary>
    public class DataCenterDictionaryContainer<T> : DataCenterContainer<ConcurrentDictionary<string, T>>
    {
        /// <summary>The entity, or default (null) when missing.</summary>
        public T GetEntity(string dbId, string key)
        {
            ConcurrentDictionary<string, T> entities = Get(dbId);
            T entity;
            return entities != null && key != null && entities.TryGetValue(key, out entity) ? entity : default(T);
        }

        public void AddOrUpdateEntity(string dbId, string key, T entity)
        {
            GetOrAdd(dbId, () => new ConcurrentDictionary<string, T>())[key] = entity;
        }
    }
}
