// Stand-in for the host ERP platform: a text in several languages. Not the real platform code.
using System.Collections.Generic;

namespace Kingdee.BOS
{
    /// <summary>Texts by language id (LCID, e.g. 2052, 1033).</summary>
    public class LocaleValue
    {
        private readonly Dictionary<int, string> _values = new Dictionary<int, string>();

        /// <summary>The text of that language, or null.</summary>
        public string this[int lcid]
        {
            get
            {
                string value;
                return _values.TryGetValue(lcid, out value) ? value : null;
            }
            set { _values[lcid] = value; }
        }
    }
}
