using System;

namespace LormeMex.AzureStorageProvider
{
    /// <summary>
    /// The event data of MessageReceivedEventHandler. Nothing raises that event, so it carries no
    /// more than EventArgs does.
    /// </summary>
    public class MessageReceivedEventArgs : EventArgs
    {
    }
}
