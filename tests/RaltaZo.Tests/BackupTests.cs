/*
 * Tests backup and restore through the service, using the saved BackupFrequency setting as a
 * marker: it is set before a backup, changed afterwards, and must return to the earlier value
 * after a restore. Covers backups returned as bytes, backup files kept on the server, their
 * listing and deletion, a restore with a failed login, and the automatic backup made at the first
 * login of a new host.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using RaltaZo.Shared;
using Xunit;

namespace RaltaZo.Tests
{
    [Collection("Service")]
    public class BackupTests
    {
        private readonly ServiceFixture service;

        public BackupTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// Reads the BackupFrequency column of the first row of GetBackupData, cast to int; it is
        /// the marker that shows which backup was restored.
        /// </summary>
        private int BackupFrequency()
        {
            return (int)service.Client.GetBackupData(service.ConnectString).Rows[0]["BackupFrequency"];
        }

        [Fact]
        public void RestoreDatabaseBringsBackWhatBackupDatabaseGave()
        {
            // The backup is taken while the frequency is 7 and the frequency is then changed to
            // 30, so a restore that really ran brings back 7.
            Assert.True(service.Client.SaveBackupSettings(false, 7, "", "", false, service.ConnectString).OK);
            byte[] backup = service.Client.BackupDatabase(false, service.ConnectString);
            Assert.NotEmpty(backup);
            Assert.True(service.Client.SaveBackupSettings(false, 30, "", "", false, service.ConnectString).OK);
            Assert.Equal(30, BackupFrequency());

            MethodResult restored = service.Client.RestoreDatabase(backup, service.ConnectString);
            Assert.True(restored.OK, restored.Message);
            Assert.Equal(7, BackupFrequency());
        }

        private string[] BackupFiles()
        {
            // Lists the full Path of every backup file the server reports.
            return service.Client.GetBackupFileInfo(service.ConnectString).Rows.Cast<DataRow>().Select(r => (string)r["Path"]).ToArray();
        }

        [Fact]
        public void ServerBackupsAreListedRestoredAndDeleted()
        {
            string[] before = BackupFiles();
            Assert.True(service.Client.SaveBackupSettings(false, 5, "", "", false, service.ConnectString).OK);
            Assert.True(service.Client.BackupToServer(service.ConnectString).OK);
            // Except(before).Single() picks the one file the backup added and fails if it made
            // none or more than one.
            string first = BackupFiles().Except(before).Single();
            Assert.True(service.Client.SaveBackupSettings(false, 12, "", "", false, service.ConnectString).OK);
            Assert.True(service.Client.BackupToServer(service.ConnectString).OK);
            string second = BackupFiles().Except(before).Except(new[] { first }).Single();

            DataTable files = service.Client.GetBackupFiles(service.ConnectString);
            Assert.Equal(before.Length + 2, files.Rows.Count);
            // Server backup names start with "RaltaZoBU-", then today's date as MMddyy, then a
            // dash.
            Assert.StartsWith("RaltaZoBU-" + DateTime.Today.ToString("MMddyy") + "-", Path.GetFileName(second));

            // Restoring the first file, made while the frequency was 5, must bring back 5, even
            // though 12 was saved since.
            MethodResult restored = service.Client.RestoreDB(first, "", service.ConnectString);
            Assert.True(restored.OK, restored.Message);
            Assert.Equal(5, BackupFrequency());

            // DeleteBackupFiles returns the list that remains after the deletion.
            DataTable left = service.Client.DeleteBackupFiles(new[] { second }, service.ConnectString);
            Assert.Equal(before.Length + 1, left.Rows.Count);
            Assert.False(File.Exists(second));

            // A .bak copied into the data folder is not a listed backup, and the delete call must
            // leave it in place.
            string elsewhere = Path.Combine(service.DataFolder, "Elsewhere.bak");
            File.Copy(first, elsewhere);
            service.Client.DeleteBackupFiles(new[] { elsewhere }, service.ConnectString);
            Assert.True(File.Exists(elsewhere));
        }

        [Fact]
        public void RestoreWithAFailedLoginAnswersItsError()
        {
            // A connect string with the wrong password makes the restore fail; the message must
            // begin with the fixed failure text.
            MethodResult restored = service.Client.RestoreDB("RaltaZo.bak", "", service.WrongPasswordArg.ConnectString);
            Assert.False(restored.OK);
            Assert.StartsWith("RaltaZo restore operation failed.", restored.Message);
        }

        [Fact]
        public void FirstLoginMakesTheAutomaticBackupWhenDue()
        {
            // Automatic backups are turned on with a frequency of 1, so a backup is due at the
            // next first login.
            Assert.True(service.Client.SaveBackupSettings(true, 1, "", "", false, service.ConnectString).OK);
            int before = service.Client.GetBackupFiles(service.ConnectString).Rows.Count;

            // a second host: a new DataManager, whose first login reads the backup settings
            ServiceFixture.Host host = service.StartAnotherHost(out IDataManager client);
            try
            {
                // The first DBlogin on the new host makes one more backup file and sets
                // BackupDate.
                Assert.True(client.DBlogin(service.ConnectString, "sa").OK);
                Assert.Equal(before + 1, service.Client.GetBackupFiles(service.ConnectString).Rows.Count);
                Assert.NotEqual(DBNull.Value, service.Client.GetBackupData(service.ConnectString).Rows[0]["BackupDate"]);
            }
            finally
            {
                ((ICommunicationObject)client).Abort();
                host.Stop();
                // The settings go back to automatic off and a frequency of 7, so later logins in
                // other tests do not make backups.
                service.Client.SaveBackupSettings(false, 7, "", "", false, service.ConnectString);
            }
        }
    }
}
