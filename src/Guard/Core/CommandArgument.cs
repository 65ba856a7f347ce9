/*
 * Parses command-line arguments into a case-insensitive name-to-value map and answers lookups by
 * name.
 */
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Guard.Core.OS
{
    /// <summary>
    /// 命令行参数：形如 name=value（可带前缀 - 或 /），名称不区分大小写
    /// </summary>
    public class CommandArgument
    {
        private readonly Dictionary<string, string> _arguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public CommandArgument(string[] args)
        {
            foreach (var arg in args)
            {
                int index = arg.IndexOf('=');
                // The text is split at the first "=" only, so "k=a=b" gives "a=b". Arguments with
                // no "=" or starting with "=" are skipped, and a repeated name keeps its last
                // value.
                if (index > 0)
                {
                    // The prefix is trimmed after the name is cut, so "-ap=x", "--ap=x" and
                    // "/AP=x" all set the same key.
                    _arguments[arg.Substring(0, index).TrimStart('-', '/')] = arg.Substring(index + 1);
                }
            }
        }

        public bool HasArgument(string name)
        {
            return _arguments.ContainsKey(name);
        }

        public string GetArgumentValue(string name)
        {
            string value;
            // Unknown names return null rather than throwing.
            return _arguments.TryGetValue(name, out value) ? value : null;
        }
    }
}
