/*
 * Base for queued audit records: a subclass's Process builds a URL under AuditWebSite and passes
 * it to Post, which issues a GET request and disposes the unread response.
 */
using System.Net;

namespace LormeMex.Auditor 
{
	internal abstract class Audit 
	{
        internal static string AuditWebSite = System.Configuration.ConfigurationManager.AppSettings["AuditWebSite"] ?? "http://audit.example";
        internal Audit (AuditTypeEnum type)
        {
            _type = type; 
        }
        
        protected AuditTypeEnum _type;

        internal abstract void Process();


        protected static void Post (string url) 
        {            
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            request.Method = "GET";
            using (request.GetResponse())
            {
            }
        }
	}
}
