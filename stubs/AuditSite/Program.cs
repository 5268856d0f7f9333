// Runs the audit-site stand-in (AuditSite) on its own, for a run of the host: it prints the path of
// each audit as it arrives, until stopped.
namespace LormeMex.Stubs
{
    using System;
    using System.Threading;

    internal static class Program
    {
        /// <summary>
        /// Listens at the address given as the only argument, the host's AuditWebSite (e.g.
        /// http://127.0.0.1:5006), until the process is stopped.
        /// </summary>
        internal static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: LormeMex.Stubs.AuditSite <address, e.g. http://127.0.0.1:5006>");
                return 2;
            }

            var site = new AuditSite(args[0].TrimEnd('/') + "/");
            Console.WriteLine("Audit site listening at {0}; stop it with Ctrl+C.", args[0]);
            for (int printed = 0; ; Thread.Sleep(100))
            {
                string[] paths = site.Paths;
                for (; printed < paths.Length; printed++)
                {
                    Console.WriteLine(paths[printed]);
                }
            }
        }
    }
}
