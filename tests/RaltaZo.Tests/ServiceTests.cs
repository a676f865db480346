/*
 * Checks the service's lifecycle through the shared fixture: the connection test, reading and
 * clearing the log, and the start aborting when the settings file is missing.
 */
using System.IO;
using Xunit;

namespace RaltaZo.Tests
{
    [Collection("Service")]
    public class ServiceTests
    {
        private readonly ServiceFixture service;

        public ServiceTests(ServiceFixture service)
        {
            this.service = service;
        }

        [Fact]
        public void StartedServiceAnswersTestConnection()
        {
            Assert.True(service.Client.TestConnection());
        }

        [Fact]
        public void LogHoldsTheStartAndClearLogEmptiesIt()
        {
            Assert.Contains("RaltaZo Server started.", service.Client.GetLog());
            Assert.True(service.Client.ClearLog().OK);
            // After ClearLog the log must read as an empty string, not null.
            Assert.Equal("", service.Client.GetLog());
        }

        [Fact]
        public void StartWithoutSettingsFileAborts()
        {
            string moved = ServiceFixture.SettingsFile + ".moved";
            // The shared settings file is moved aside, and the finally block always puts it back
            // so later tests and hosts can still start.
            File.Move(ServiceFixture.SettingsFile, moved);
            try
            {
                // Mono has no service control manager: the stop request the abort makes throws
                try { new ServiceFixture.Host().Start(); } catch (System.NotImplementedException) { }
            }
            finally
            {
                File.Move(moved, ServiceFixture.SettingsFile);
            }
            // The abort message is read through the already running service, so the test expects
            // the new host's abort to appear in that service's log.
            Assert.Contains("RaltaZo server start aborted; missing settings file.", service.Client.GetLog());
        }
    }
}
