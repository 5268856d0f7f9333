/*
 * Wraps a failed S3 web request, reading the service's error code and message from the response's
 * XML error body, or taking the code from the WebException status when the response stream is
 * Stream.Null.
 */
using System;
using System.Xml.XPath;
using System.IO;
using System.Net;

namespace LormeMex.S3Provider
{
   /// <summary>
   /// Represents an Amazon S3 WebException
   /// </summary>
   internal class AmazonException : Exception
   {
      internal string Code { get; set; }
      internal string ErrorMessage { get; set; }
      internal string ClientCode
      {
         // For a Code of "NoSuchKey" this yields "Client.NoSuchKey"; a null Code yields "Client.".
         get { return string.Format("Client.{0}", Code); }
      }

      internal AmazonException(WebException webException) : base(webException.Message, webException)
      {
         // Without a response, only the inherited message and inner exception are set, and Code
         // stays null.
         if (webException.Response != null)
         {
            using (Stream responseStream = webException.Response.GetResponseStream())
            {
               if (responseStream != Stream.Null)
               {
                  XPathNavigator xPath = new XPathDocument(responseStream).CreateNavigator();
                  // An element the body lacks leaves its property null.
                  System.Xml.XPath.XPathNavigator codeNode = xPath.SelectSingleNode("//Error/Code");
                  Code = codeNode == null ? null : codeNode.Value;
                  XPathNavigator messageNode = xPath.SelectSingleNode("//Error/Message");
                  ErrorMessage = messageNode == null ? null : messageNode.Value;
               }
               else
                  Code = webException.Status.ToString();
            }
         }
      }
   }
}
