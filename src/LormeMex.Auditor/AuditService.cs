/*
 * Receives audit calls from COM clients and sends them to the audit site in the background. Each
 * public method wraps its arguments in an Audit subclass, enqueues it on the static queue shared
 * by all instances, then calls Initialize, which starts the single shared timer on first use. On
 * every tick the timer handler drains the queue in enqueue order and calls Process on each item,
 * so callers never wait on the network.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.EnterpriseServices;
using System.Runtime.InteropServices;
using System.Timers;
namespace LormeMex.Auditor
{
    /// <summary>
    /// Dual interface, so COM clients may bind through the vtable or late through IDispatch.
    /// </summary>
    [ComVisible(true), Guid("A1BC748A-6890-49AA-B8C4-83AB513BECB6"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IAuditService
    {
        void DeleteFileAudit(Guid fileId);
        void FileAudit(Guid extensionId, Guid folderId, Guid fileId);
        void FileSizeAudit(Guid fileId, Int64 size);
        void ExtensionInitializeAudit(Guid applicationId, Guid providerId, Guid extensionId, int majorVersion, int minorVersion, int buildVersion, int intradayVersion);
        void ApplicationInitializeAudit(Guid applicationId, string companyName, string userName);
    }
    /// <summary>
    /// ClassInterfaceType.None exposes only IAuditService to COM, and the ProgId lets clients
    /// create the class by name.
    /// </summary>
    [ProgId("LormeMex.Auditor"), ComVisible(true), Guid("C3CD9C38-6D6B-4F1A-82E8-FA2FC77D64B2"), ClassInterface(ClassInterfaceType.None)]
    public class AuditService : ServicedComponent, IAuditService
    {
        // static queue of auditable items, filled by callers on any thread and drained by the timer
        static ConcurrentQueue<Audit> _auditQueue = new ConcurrentQueue<Audit>();

        //static timer event which processes queues
        private static Timer _timer;
        /// <summary>
        /// Tick interval in milliseconds.
        /// </summary>
        private static double _timerFrequency = 1000;
        private static readonly object _timerLock = new object();

        private static void Initialize()
        {
            // see if we've started up the timer; the lock keeps two first calls from starting two
            lock (_timerLock)
            {
                if (_timer == null)
                {
                    _timer = new Timer(_timerFrequency);
                    _timer.Elapsed += new System.Timers.ElapsedEventHandler(_timer_Elapsed);
                    _timer.Enabled = true;
                }
            }
        }

        private static void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Pausing the timer keeps further ticks from arriving during a long drain; re-enabling
            // it restarts the one-second interval.
            _timer.Enabled = false;
            try
            {
                Audit audit;
                // If Process throws, that item has already been dequeued and is lost, while the
                // items behind it wait for the next tick.
                while (_auditQueue.TryDequeue(out audit))
                {
                    audit.Process();
                }
            }
            finally
            {
                // Runs even when Process throws, so draining resumes on later ticks.
                _timer.Enabled = true;
            }
        }

        #region Public Methods

        public void ExtensionInitializeAudit(Guid applicationId, Guid providerId, Guid extensionId, int majorVersion, int minorVersion, int buildVersion, int intradayVersion)
        {
            _auditQueue.Enqueue(new ExtensionInitializeAudit(applicationId, providerId, extensionId, majorVersion, minorVersion, buildVersion, intradayVersion));
            // Initialize runs on every call, but only the first call builds the timer.
            AuditService.Initialize();
        }
        
        public void ApplicationInitializeAudit(Guid applicationId, string companyName, string userName)
        {
            _auditQueue.Enqueue (new ApplicationInitializeAudit (applicationId, companyName, userName));
            AuditService.Initialize();
        }



        public void DeleteFileAudit(Guid fileId)
        {
            _auditQueue.Enqueue (new FileDeleteAudit (fileId));
            AuditService.Initialize();
        }

        public void FileAudit(Guid extensionId, Guid folderId, Guid fileId)
        {
            _auditQueue.Enqueue (new FileAudit (extensionId, folderId, fileId));
            AuditService.Initialize();
        }

        public void FileSizeAudit(Guid fileId, Int64 size)
        {
            _auditQueue.Enqueue (new FileSizeAudit (fileId, size));
            AuditService.Initialize();
        }
        #endregion
    }
}
