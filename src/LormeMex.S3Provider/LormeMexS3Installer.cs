/*
 * Wraps the base installation's provider and extension registration so that each call is recorded
 * in the Windows event log before it runs, and any exception is logged as an error and then
 * rethrown. All logging goes through the lazily built EventLog property. Its instance is static,
 * so every installer object in the process shares it. When it yields null, the operations still
 * run but nothing is written. The explicit interface members pass setting reads, writes and the
 * provider GUID straight to the base class.
 */
using System;
using System.Collections.Generic;

namespace LormeMex.S3Provider
{
    public class LormeMexS3Installer : LormeMex.Configuration.LormeMexInstallation, ILormeMexInstallation
    {
        /// <summary>
        /// Only hands two names and two fixed GUIDs to the base installation, so the event log is
        /// first touched by the first operation.
        /// </summary>
        public LormeMexS3Installer() : base("LormeMex Amazon S3 Provider", "Amazon S3", new System.Guid("0490E147-F2D2-4909-A4B8-3533D2F264D0"), new Guid("DD963A71-0227-4752-A311-6C8EEEE937D7"))
        {
        }

        /// <summary>
        /// Used both as source name and as log name, so creating the source also creates a custom
        /// log of that same name.
        /// </summary>
        const string _eventLogSource = "Amazon S3 Provider";
        /// <summary>
        /// Shared by all instances once built; it stays null while the source cannot be checked or
        /// created.
        /// </summary>
        static System.Diagnostics.EventLog _eventLog = null;

        protected System.Diagnostics.EventLog EventLog
        {
            get
            {
                // When the source check or creation throws, null is returned and nothing is
                // cached, so the next access tries again.
                if (_eventLog == null)
                {
                    try
                    {
                        if (!System.Diagnostics.EventLog.SourceExists(_eventLogSource))
                        {
                            System.Diagnostics.EventLog.CreateEventSource(_eventLogSource, _eventLogSource);
                        }
                    }
                    catch
                    {
                        // We don't have permission to write, therefor can't log a message.
                        return null;
                    }

                    _eventLog = new System.Diagnostics.EventLog();
                    _eventLog.Source = _eventLogSource;
                }

                return _eventLog;
            }
        }

        public override void RegisterProvider(string license)
        {
            // The assembly whose code called RegisterProvider; its full name goes into the log
            // entry.
            System.Reflection.Assembly callingAssembly = System.Reflection.Assembly.GetCallingAssembly();

            if (EventLog != null)
            {
                EventLog.WriteEntry(String.Format("Registering Provider: '{0}' Provider Guid: '{1}' Assembly: '{2}'", ProviderName, ProviderGuid, callingAssembly.FullName),
                    System.Diagnostics.EventLogEntryType.Information);
            }

            try
            {
                // The information entry is written before this call, so a failed registration
                // leaves two entries: the attempt and an Error entry with the exception text.
                base.RegisterProvider(license);
            }
            catch (Exception ex)
            {
                if (EventLog != null)
                {
                    EventLog.WriteEntry(ex.ToString(),
                        System.Diagnostics.EventLogEntryType.Error);
                }
                
                throw ex;
            }

        }

        public override void UnregisterProvider()
        {
            if (EventLog != null)
            {
                EventLog.WriteEntry(String.Format("Unregistering Provider: '{0}'", ProviderName),
                    System.Diagnostics.EventLogEntryType.Information);
            }

            try
            {
                base.UnregisterProvider();
            }
            catch (Exception ex)
            {
                if (EventLog != null)
                {
                    EventLog.WriteEntry(ex.ToString(),
                        System.Diagnostics.EventLogEntryType.Error);
                }

                throw ex;
            }
        }

        public override void RegisterExtension(string extensionName, Guid extensionGuid)
        {
            if (EventLog != null)
            {
                EventLog.WriteEntry(String.Format("Register Extension: '{0}' Extension Guid: '{1}' Provider: '{2}'", extensionName, extensionGuid, ProviderName),
                    System.Diagnostics.EventLogEntryType.Information);
            }

            try
            {
                base.RegisterExtension(extensionName, extensionGuid);
            }
            catch (Exception ex)
            {
                if (EventLog != null)
                {
                    EventLog.WriteEntry(ex.ToString(),
                        System.Diagnostics.EventLogEntryType.Error);
                }

                throw ex;
            }
        }

        /// <summary>
        /// Declared with new, not override, so a call through a base-class reference reaches the
        /// base method and writes no log entry.
        /// </summary>
        public new void UnregisterExtension(Guid extensionGuid)
        {
            if (EventLog != null)
            {
                EventLog.WriteEntry(String.Format("Unregister Extension Guid: '{0}'", extensionGuid),
                    System.Diagnostics.EventLogEntryType.Information);
            }

            try
            {
                base.UnregisterExtension(extensionGuid);
            }
            catch (Exception ex)
            {
                if (EventLog != null)
                {
                    EventLog.WriteEntry(ex.ToString(),
                        System.Diagnostics.EventLogEntryType.Error);
                }

                throw ex;
            }
        }

        /// <summary>
        /// Returns bucket, accessKeyId, secretAccessKey and savePassword in that order, as a new
        /// array on each call.
        /// </summary>
        public override string[] Settings()
        {
            var list = new List<string>();

            list.Add("bucket");
            list.Add("accessKeyId");
            list.Add("secretAccessKey");
            list.Add("savePassword");

            return list.ToArray();
        }

        #region ILormeMexInstallation Members

        /// <summary>
        /// Interface callers reach the same base storage as base-class callers, with no logging.
        /// </summary>
        void ILormeMexInstallation.SetExtensionSetting(Guid extensionGuid, string settingName, string settingValue)
        {
            base.SetExtensionSetting(extensionGuid, settingName, settingValue);
        }

        string ILormeMexInstallation.GetExtensionSetting(Guid extensionGuid, string settingName)
        {
            return base.GetExtensionSetting(extensionGuid, settingName);
        }

        Guid ILormeMexInstallation.ProviderGuid
        {
            get
            {
                return base.ProviderGuid;
            }
        }

        #endregion
    }
}
