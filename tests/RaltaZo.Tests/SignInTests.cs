/*
 * Tests sign-in, startup and script calls of the service client against the database behind
 * ServiceFixture. They cover successful and failed logins and what each writes to the client's
 * log, how the caller's connect string is combined with the settings, the startup bundle, the role
 * a login maps to, and how multi-batch SQL scripts run and report failures. All tests share the
 * one fixture of the "Service" collection, and nothing here undoes the saved hotline user or the
 * settings rows the script test changes.
 */
using System.Collections.Generic;
using System.Data;
using RaltaZo.Shared;
using RaltaZo.Shared.Enums;
using Xunit;

namespace RaltaZo.Tests
{
    [Collection("Service")]
    public class SignInTests
    {
        private readonly ServiceFixture service;

        public SignInTests(ServiceFixture service)
        {
            this.service = service;
        }

        [Fact]
        public void GoodLoginIsLogged()
        {
            MethodResult result = service.Client.DBlogin(service.ConnectString, "sa");
            Assert.True(result.OK, result.Message);
            Assert.Contains("sa successful login.", service.Client.GetLog());
        }

        [Fact]
        public void FailedLoginsAnswerWithTheServerErrorsMessage()
        {
            MethodResult wrongPassword = service.Client.DBlogin("User ID=sa;Password=wrong;", "sa");
            Assert.False(wrongPassword.OK);
            // The message must begin with the server's own error text, and the failed attempt is
            // still logged under the user name passed in.
            Assert.StartsWith("Login failed for user.", wrongPassword.Message);

            Assert.Contains("Unsuccessful login by sa.", service.Client.GetLog());
        }

        [Fact]
        public void ServerAndDatabaseInTheCallersConnectStringGiveWayToTheSettings()
        {
            // The bad server and database come first, so the test passes only if those two keys
            // are replaced by the configured values instead of being used to connect.
            MethodResult login = service.Client.DBlogin("Server=127.0.0.1,1;Database=Nowhere;" + service.ConnectString, "sa");
            Assert.True(login.OK, login.Message);
        }

        [Fact]
        public void StartupInfoHoldsRevisionLookupsRoleAndShelters()
        {
            KeyValuePair<string, int> serverInfo = service.Client.GetServerInfo(service.ConnectString);
            Assert.Equal(288, serverInfo.Value);

            var startup = service.Client.GetStartupInfo(service.Arg);
            Assert.Equal(serverInfo, startup.Item1);
            Assert.Equal(41, startup.Item2.Count);
            // An empty list would pass this loop without checking anything, so emptiness is
            // asserted separately below.
            foreach (KeyValuePair<string, int> victim in startup.Item2["VictimType"])
                Assert.InRange(victim.Value, 3, 99);
            Assert.NotEmpty(startup.Item2["VictimType"]);
            Assert.Equal(UserRole.AdminUser, startup.Item3);
            Assert.NotEmpty(startup.Item4.Rows);
        }

        [Fact]
        public void UserRoleFollowsTheLoginsRole()
        {
            User hotline = new User { UserName = "hotline1", Password = "Hot#line1", DbRole = "HotlineUser", IsNew = true };
            Assert.True(service.Client.SaveUser(hotline, service.ConnectString).OK);

            // The role follows the database role given when the user was saved, read back through
            // that user's own credentials.
            Assert.Equal(UserRole.Hotline, service.Client.UserRole(new SaveArg { UserName = "hotline1", ConnectString = "User ID=hotline1;Password=Hot#line1;" }));
            Assert.Equal(UserRole.AdminUser, service.Client.UserRole(service.Arg));
        }

        [Fact]
        public void ScriptBatchesRunAndAFailingScriptSaysWhy()
        {
            // GO splits the script into two batches, and the second copies TempPath into
            // BackupPath, so BackupPath reading 'scripted' shows the batches ran in order.
            MethodResult ran = service.Client.RunSqlScript("UPDATE zsSettings SET TempPath = 'scripted'\nGO\nUPDATE zsSettings SET BackupPath = TempPath\n", service.ConnectString);
            Assert.True(ran.OK, ran.Message);
            DataTable settings = service.Client.GetBackupData(service.ConnectString);
            Assert.Equal("scripted", settings.Rows[0]["BackupPath"]);

            MethodResult failed = service.Client.RunSqlScript("UPDATE NoSuchTable SET X = 1", service.ConnectString);
            Assert.False(failed.OK);
            Assert.StartsWith("Script execution failed.", failed.Message);
            Assert.Contains("NoSuchTable", failed.Message);

            MethodResult printed = service.Client.RunSqlScript("PRINT 'starting'\nGO\nUPDATE zsSettings SET TempPath = 'printed'", service.ConnectString);
            Assert.True(printed.OK, printed.Message);
            // Both failing batches must be named in the message, so a failed batch does not stop
            // the later one, while PRINT output from the first batch stays out of the message.
            MethodResult twoFailed = service.Client.RunSqlScript("PRINT 'starting'\nGO\nUPDATE NoSuchTable SET X = 1\nGO\nUPDATE OtherTable SET X = 1", service.ConnectString);
            Assert.Contains("NoSuchTable", twoFailed.Message);
            Assert.Contains("OtherTable", twoFailed.Message);
            Assert.DoesNotContain("starting", twoFailed.Message);
        }
    }
}
