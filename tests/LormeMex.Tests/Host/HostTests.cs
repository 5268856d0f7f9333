/*
 * Runs the host's Main with a new, unregistered extension id. The test expects exit code 1 and a
 * message on standard error naming that id.
 */
namespace LormeMex.Tests.Host
{
    using System;
    using System.IO;
    using LormeMex.Host;
    using Xunit;

    public class HostTests
    {
        [Fact]
        public void AnUnregisteredExtensionStopsTheHostWithItsMessage()
        {
            Guid extensionId = Guid.NewGuid();
            // The real error writer is restored in finally, so later tests write to it even if
            // Main throws.
            TextWriter error = Console.Error;
            var captured = new StringWriter();
            Console.SetError(captured);
            try
            {
                Assert.Equal(1, Program.Main(new[] { extensionId.ToString() }));
            }
            finally
            {
                Console.SetError(error);
            }

            Assert.Contains("Extension " + extensionId + " is not registered", captured.ToString());
        }
    }
}
