namespace LormeMex.Tests.Auditor
{
    using System;
    using System.Configuration;
    using System.Linq;
    using System.Threading;
    using LormeMex.Auditor;
    using LormeMex.Stubs;
    using Xunit;

    public class AuditServiceTests
    {
        // AuditService's queue and timer are shared by the process, so one stand-in serves every test.
        static readonly AuditSite Site = new AuditSite(ConfigurationManager.AppSettings["AuditWebSite"] + "/");
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own service and three
        /// new Guids.
        /// </summary>
        readonly IAuditService _audit = new AuditService();
        readonly Guid _a = Guid.NewGuid(), _b = Guid.NewGuid(), _c = Guid.NewGuid();

        /// <summary>
        /// Returns false if ten seconds pass first. Contains compares whole strings exactly, so the
        /// expected path must match the raw, undecoded path the site recorded.
        /// </summary>
        static bool Reached(string path)
        {
            return SpinWait.SpinUntil(() => Site.Paths.Contains(path), TimeSpan.FromSeconds(10));
        }

        [Fact]
        public void EachAuditReachesTheSiteWithThePathItsProcessBuilds()
        {
            // The company and user name need escaping: a space becomes %20, & becomes %26 and the
            // backslash becomes %5C, as the first assertion below expects.
            _audit.ApplicationInitializeAudit(_a, "Acme & Sons", @"CORP\jo doe");
            // Null company and user name are expected to give empty segments, which is why the
            // path checked below ends in "//".
            _audit.ApplicationInitializeAudit(_b, null, null);
            _audit.FileAudit(_a, _b, _c);
            _audit.FileSizeAudit(_c, 1048576);
            _audit.DeleteFileAudit(_c);

            Assert.True(Reached("/Audit/ApplicationInitialize/" + _a + "/Acme%20%26%20Sons/CORP%5Cjo%20doe"));
            Assert.True(Reached("/Audit/ApplicationInitialize/" + _b + "//"));
            Assert.True(Reached("/Audit/File/" + _a + "/" + _b + "/" + _c));
            Assert.True(Reached("/Audit/FileSize/" + _c + "/1048576"));
            Assert.True(Reached("/Audit/FileDelete/" + _c));
        }

        [Fact]
        public void AuditsFromManyThreadsAtOnceAllReachTheSite()
        {
            Guid file = Guid.NewGuid();
            // Each thread waits at the barrier until all eight have reached it, so all the audits
            // are sent at once.
            var start = new Barrier(8);
            var threads = Enumerable.Range(0, 8).Select(t => new Thread(() =>
            {
                start.SignalAndWait();
                // Thread t sends the sizes t*125 through t*125+124, so the threads together send
                // the 1000 distinct values 0 to 999.
                for (int i = 0; i < 125; i++)
                    _audit.FileSizeAudit(file, t * 125 + i);
            })).ToList();
            threads.ForEach(thread => thread.Start());
            threads.ForEach(thread => thread.Join());

            // An exact count of 1000 shows that no audit was lost or sent twice. The Guid is new
            // to this test, so no other test can add to the count, and the limit is 30 seconds
            // because there are a thousand requests.
            Assert.True(SpinWait.SpinUntil(() => Site.Paths.Count(p => p.StartsWith("/Audit/FileSize/" + file + "/", StringComparison.Ordinal)) == 1000, TimeSpan.FromSeconds(30)));
        }

        [Fact]
        public void ExtensionInitializeSendsNothingOffWindowsAndItemsBehindItStillGoOut()
        {
            _audit.ExtensionInitializeAudit(_a, _b, _c, 1, 2, 3, 4);
            _audit.DeleteFileAudit(_c);

            Assert.True(Reached("/Audit/FileDelete/" + _c));
            // This is checked only after the later delete audit has arrived, so the test cannot
            // pass just because the first item has not been sent yet.
            Assert.DoesNotContain(Site.Paths, p => p.StartsWith("/Audit/ExtensionInitialize/" + _a, StringComparison.Ordinal));
        }
    }
}
