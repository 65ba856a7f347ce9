// Stand-in for the host ERP platform: the service registry. Not the real platform code.

namespace Kingdee.BOS.DependencyInjection
{
    public class ServiceProvider
    {
        private static readonly ServiceProvider _current = new ServiceProvider();

        public static ServiceProvider Current
        {
            get { return _current; }
        }

        /// <summary>The instance registered for T; nothing is registered here, so the given default.</summary>
        public T GetService<T>(T defaultValue)
        {
            return defaultValue;
        }
    }
}
