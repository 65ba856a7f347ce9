// Stand-in for the cloud check-item service ("Guardian"): the console entry that serves a data folder on a localhost prefix.
using System;
using System.IO;

namespace Guardian
{
    public static class Program
    {
        /// <summary>
        /// Guardian.exe &lt;prefix&gt; &lt;dataFolder&gt; &lt;secret&gt;: serves until stdin closes.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: Guardian.exe <prefix, e.g. http://localhost:18090/> <dataFolder> <secret>");
                return 2;
            }
            using (var server = new GuardianServer(args[0], args[1], args[2]))
            {
                server.Start();
                Console.WriteLine("Guardian listening on {0} (data folder {1})", args[0], Path.GetFullPath(args[1]));
                Console.Out.Flush();
                while (Console.ReadLine() != null)
                {
                }
            }
            return 0;
        }
    }
}
