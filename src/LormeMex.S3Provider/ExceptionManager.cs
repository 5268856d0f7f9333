using System;
using System.Diagnostics;

namespace LormeMex.S3Provider
{
   /// <summary>
   /// Manages exceptions for the S3 provider
   /// </summary>
   class ExceptionManager
   {
      const string _eventLogSource = "Amazon S3 Provider";
      
      static EventLog _eventLog = new EventLog();

      /// <summary>
      /// Creating the event source needs administrative rights on first use; later calls only
      /// write.
      /// </summary>
      internal static void Publish(Exception exception)
      {
         // Create an event source if it doesn't exist
         if (!EventLog.SourceExists(_eventLogSource))
            EventLog.CreateEventSource(_eventLogSource, _eventLogSource);

         // Write the error to the log
         _eventLog.Source = _eventLogSource;
         // The full ToString text carries the type, message, inner exception and stack trace for
         // administrators.
         _eventLog.WriteEntry(exception.ToString(), EventLogEntryType.Error);
      }
   }
}
