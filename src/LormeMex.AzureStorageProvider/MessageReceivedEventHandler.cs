using System;

namespace LormeMex.AzureStorageProvider
{
    /// <summary>
    /// Represents a method that will handle the MessageReceived event.
    /// </summary>
    /// <param name="sender"><see cref="System.Object"/> that sends the event.</param>
    /// <param name="e"><see cref="MessageReceivedEventArgs"/> that contains the event data.</param>
    public delegate void MessageReceivedEventHandler(object sender, MessageReceivedEventArgs e);
}
