/*
 * xUnit tests drive the service client held by a shared ServiceFixture through user
 * administration, lookup lists, merge categories and raw queries against a live database. Each
 * test makes its own rows under Unique names, so tests need no order among themselves and don't
 * clash with rows left by earlier runs. User tests create logins with NewUser, then prove a change
 * by logging in through DBlogin with a per-user string from Connect and reading the role back with
 * RoleOf. Lookup and entry tests check each save both by its result and by reading the list back
 * from the service.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RaltaZo.Shared;
using RaltaZo.Shared.Enums;
using Xunit;
using static RaltaZo.Tests.TestData;

namespace RaltaZo.Tests
{
    /// <summary>
    /// xUnit gives every test class in the "Service" collection the same ServiceFixture instance
    /// and runs those classes one after another, so client, connection string and SaveArg are
    /// created once for all of them.
    /// </summary>
    [Collection("Service")]
    public class UsersTests
    {
        private readonly ServiceFixture service;

        /// <summary>
        /// xUnit injects the collection's fixture here; the class keeps no other state, so each
        /// test starts from the fixture alone.
        /// </summary>
        public UsersTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// the fixture's SaveArg, passed unchanged to the lookup, entry and shelter saves.
        /// </summary>
        private SaveArg Sa
        {
            get { return service.Arg; }
        }

        // a new user saved through SaveUser
        private User NewUser(string role)
        {
            // IsNew set to true sends SaveUser down its create path; Unique("u") yields "u" plus 8
            // hex digits, so the login name is 9 characters and new on every run.
            User user = new User { UserName = Unique("u"), Password = Unique("Pw#"), DbRole = role, IsNew = true };
            MethodResult saved = service.Client.SaveUser(user, service.ConnectString);
            Assert.True(saved.OK, saved.Message);
            return user;
        }

        // a login's connection string; "fresh" ones skip the pool (it refuses a string for a while after a failed login)
        private static string Connect(User user, string password, bool fresh = false)
        {
            // the string carries only the user's credentials, so the service acts as that user;
            // with fresh set, Pooling=false and a new Application Name make each string distinct,
            // e.g. "User ID=u1a2b3c4d;Password=Pw#5e6f7a8b;Pooling=false;Application
            // Name=<guid>;".
            return "User ID=" + user.UserName + ";Password=" + password + ";" + (fresh ? "Pooling=false;Application Name=" + Guid.NewGuid() + ";" : "");
        }

        private string RoleOf(User user)
        {
            // lists users through the fixture's connection and matches on MemberName; a missing
            // user gives null, which the delete test relies on.
            DataRow row = service.Client.GetUsers(service.ConnectString).Rows.Cast<DataRow>().FirstOrDefault(r => (string)r["MemberName"] == user.UserName);
            return row == null ? null : (string)row["DbRole"];
        }

        [Fact]
        public void NewUsersInARoleAndAsSysAdminLogInAndAreListedWithTheirRoles()
        {
            User staff = NewUser("StaffDataUser");
            User admin = NewUser("SysAdmin");

            // a successful DBlogin with the user's own string shows both the login and its
            // password were created.
            Assert.True(service.Client.DBlogin(Connect(staff, staff.Password), staff.UserName).OK);
            Assert.True(service.Client.DBlogin(Connect(admin, admin.Password), admin.UserName).OK);
            Assert.Equal("StaffDataUser", RoleOf(staff));
            Assert.Equal("SysAdmin", RoleOf(admin));
            // UserRole maps the SysAdmin database role to UserRole.AdminUser.
            Assert.Equal(UserRole.AdminUser, service.Client.UserRole(new SaveArg { UserName = admin.UserName, ConnectString = Connect(admin, admin.Password) }));
        }

        [Fact]
        public void ChangePasswordChangesTheCallersOwnPassword()
        {
            User user = NewUser("ReadOnlyUser");
            string newPassword = Unique("New#");

            // the call runs on the user's own connection, so the password being changed is the
            // caller's; a wrong old password is refused with this message.
            MethodResult wrongOld = service.Client.ChangePassword("not-it", newPassword, Connect(user, user.Password));
            Assert.False(wrongOld.OK);
            Assert.Contains("Old (current) password incorrect", wrongOld.Message);

            MethodResult changed = service.Client.ChangePassword(user.Password, newPassword, Connect(user, user.Password));
            Assert.True(changed.OK, changed.Message);
            // the old-password string was used at the call above, so a pooled connection could
            // still be handed back; a fresh string forces a real login attempt, which must fail.
            Assert.False(service.Client.DBlogin(Connect(user, user.Password, true), user.UserName).OK);
            Assert.True(service.Client.DBlogin(Connect(user, newPassword), user.UserName).OK);
        }

        [Fact]
        public void EditingAUserChangesItsRoleAndPasswordAlsoToAndFromSysAdmin()
        {
            User user = NewUser("LimitedUser");
            string oldPassword = user.Password;
            // IsNew false plus OldRole sends SaveUser down its edit path, moving the user out of
            // OldRole into DbRole; PasswordChanged asks it to reset the password as well.
            user.IsNew = false;
            user.OldRole = "LimitedUser";
            user.DbRole = "HotlineUser";
            user.Password = Unique("Ed#");
            user.PasswordChanged = true;
            Assert.True(service.Client.SaveUser(user, service.ConnectString).OK);
            Assert.Equal("HotlineUser", RoleOf(user));
            Assert.False(service.Client.DBlogin(Connect(user, oldPassword, true), user.UserName).OK);
            Assert.True(service.Client.DBlogin(Connect(user, user.Password), user.UserName).OK);
            // HotlineUser maps to UserRole.Hotline.
            Assert.Equal(UserRole.Hotline, service.Client.UserRole(new SaveArg { UserName = user.UserName, ConnectString = Connect(user, user.Password) }));

            user.OldRole = "HotlineUser";
            user.DbRole = "SysAdmin";
            // moving into SysAdmin without PasswordChanged leaves the password from the first edit
            // in place.
            user.PasswordChanged = false;
            Assert.True(service.Client.SaveUser(user, service.ConnectString).OK);
            Assert.Equal("SysAdmin", RoleOf(user));

            user.OldRole = "SysAdmin";
            user.DbRole = "ClientDataUser";
            Assert.True(service.Client.SaveUser(user, service.ConnectString).OK);
            Assert.Equal("ClientDataUser", RoleOf(user));
            // after moving out of SysAdmin the password set in the first edit still logs in, so
            // neither role move touched it.
            Assert.True(service.Client.DBlogin(Connect(user, user.Password, true), user.UserName).OK);
        }

        [Fact]
        public void EditingAUserWithoutALoginSaysSo()
        {
            // this name was never saved, so the edit path finds no server login and reports that
            // first.
            User ghost = new User { UserName = Unique("ghost"), Password = "x", DbRole = "LimitedUser", OldRole = "LimitedUser", PasswordChanged = true };
            MethodResult result = service.Client.SaveUser(ghost, service.ConnectString);
            Assert.False(result.OK);
            Assert.StartsWith("There is no server login for this user.", result.Message);
        }

        [Fact]
        public void DeleteUserRemovesTheUserAndItsLogin()
        {
            User staff = NewUser("StaffDataUser");
            User admin = NewUser("SysAdmin");

            // deletion works for a database-role user and for a SysAdmin alike; afterwards neither
            // is listed nor can log in.
            Assert.True(service.Client.DeleteUser(staff, service.ConnectString).OK);
            Assert.True(service.Client.DeleteUser(admin, service.ConnectString).OK);
            Assert.Null(RoleOf(staff));
            Assert.Null(RoleOf(admin));
            Assert.False(service.Client.DBlogin(Connect(staff, staff.Password, true), staff.UserName).OK);
            Assert.False(service.Client.DBlogin(Connect(admin, admin.Password, true), admin.UserName).OK);
        }

        [Fact]
        public void SavingANewUserWhoseLoginExistsGoesOnOnlyForADatabaseRole()
        {
            User admin = NewUser("SysAdmin");
            // saving the same new SysAdmin again stops at login creation.
            MethodResult again = service.Client.SaveUser(admin, service.ConnectString);
            Assert.False(again.OK);
            Assert.StartsWith("Unable to create new login.", again.Message);

            // the login exists (15025) but has no database user yet: it gets one in the role
            User asRole = new User { UserName = admin.UserName, Password = admin.Password, DbRole = "ReadOnlyUser", IsNew = true };
            // this time the save goes on to give the existing login a database user, and it shows
            // up in GetUsers.
            Assert.True(service.Client.SaveUser(asRole, service.ConnectString).OK);
            Assert.Contains(service.Client.GetUsers(service.ConnectString).Rows.Cast<DataRow>(), r => (string)r["MemberName"] == admin.UserName);

            User staff = NewUser("StaffDataUser");
            // a user made by NewUser already has its database user, so a second create gets past
            // the login and stops at granting access.
            MethodResult twice = service.Client.SaveUser(staff, service.ConnectString);
            Assert.False(twice.OK);
            Assert.StartsWith("Unable to grant db access.", twice.Message);
        }

        [Fact]
        public void LookupAddNewEntryAddsToTheListAndRetrieveLookupsHoldsIt()
        {
            string county = Unique("County ");
            // the result pairs the save with the whole list after it, keyed by name, so the new ID
            // can be checked in the same call.
            Tuple<SaveResult, Dictionary<string, int>> added = service.Client.LookupAddNewEntry(county, "County", false, Sa);
            Assert.True(added.Item1.OK, added.Item1.Message);
            Assert.Equal(added.Item1.ID, added.Item2[county]);
            // an entry already present in the County list, showing the returned list is complete
            // and not just the new entry.
            Assert.Contains("North County", added.Item2.Keys);
            Assert.Equal(added.Item1.ID, service.Client.RetrieveLookups(service.ConnectString)["County"][county]);

            string source = Unique("Source ");
            Tuple<SaveResult, Dictionary<string, int>> other = service.Client.LookupAddNewEntry(source, "ReferralSource", true, Sa);
            Assert.True(other.Item1.OK, other.Item1.Message);
            Assert.Equal(other.Item1.ID, other.Item2[source]);
            Dictionary<string, int> retrieved = service.Client.RetrieveLookups(service.ConnectString)["ReferralSource"];
            // the list returned by the add matches the one RetrieveLookups gives, entry for entry.
            Assert.Equal(retrieved, other.Item2);
            // the ReferralSource list is expected to hold "---Other---" with ID 100.
            Assert.Equal(100, retrieved["---Other---"]);
        }

        [Fact]
        public void LookupAddNewEntryRefusesADuplicateAndTheEntityLists()
        {
            string tribe = Unique("Tribe ");
            Assert.True(service.Client.LookupAddNewEntry(tribe, "Tribe", false, Sa).Item1.OK);
            // a second add of the same name in the same list is refused.
            SaveResult duplicate = service.Client.LookupAddNewEntry(tribe, "Tribe", false, Sa).Item1;
            Assert.False(duplicate.OK);
            Assert.Contains("is already in the list", duplicate.Message);
            string reason = Unique("Reason ");
            Assert.True(service.Client.LookupAddNewEntry(reason, "ReasonDenied", true, Sa).Item1.OK);
            Assert.False(service.Client.LookupAddNewEntry(reason, "ReasonDenied", true, Sa).Item1.OK);

            string shelter = Unique("Shelter ");
            // the Shelter list takes no entries through this call, and nothing is added to it.
            Assert.False(service.Client.LookupAddNewEntry(shelter, "Shelter", false, Sa).Item1.OK);
            Assert.DoesNotContain(shelter, service.Client.RetrieveLookups(service.ConnectString)["Shelter"].Keys);
        }

        [Fact]
        public void SaveEntrySavesANewAndAnEditedEntry()
        {
            string focus = Unique("Focus ");
            // true with ID 0 creates an entry; the later call with false and the created ID
            // renames that same row.
            SaveResult created = service.Client.SaveEntry(focus, true, RecordType.Focus, 0, Sa);
            Assert.True(created.OK, created.Message);
            Assert.True(created.ID > 0);

            string renamed = Unique("Renamed ");
            SaveResult edited = service.Client.SaveEntry(renamed, false, RecordType.Focus, created.ID, Sa);
            Assert.True(edited.OK, edited.Message);
            Dictionary<string, int> focuses = service.Client.GetOtherMergeCategories(service.ConnectString)["Focuses"];
            Assert.Equal(created.ID, focuses[renamed]);
            // the old name is gone and the ID is unchanged, so the edit renamed rather than added.
            Assert.DoesNotContain(focus, focuses.Keys);

            // SaveEntry refuses RecordType.Bed.
            Assert.False(service.Client.SaveEntry(Unique("Bed "), true, RecordType.Bed, 0, Sa).OK);
        }

        [Fact]
        public void GetOtherMergeCategoriesListsTheSevenLists()
        {
            string campus = Unique("Campus ");
            string credential = Unique("Credential ");
            int campusID = service.Client.SaveEntry(campus, true, RecordType.Campus, 0, Sa).ID;
            int credentialID = service.Client.SaveEntry(credential, true, RecordType.Credential, 0, Sa).ID;

            Dictionary<string, Dictionary<string, int>> lists = service.Client.GetOtherMergeCategories(service.ConnectString);
            // keys are sorted before comparing, so the test doesn't depend on the dictionary's
            // order.
            Assert.Equal(new[] { "Campuses", "Credentials", "Focuses", "GoodTypes", "LawAgencies", "ReleaseEntities", "ReleaseTypes" }, lists.Keys.OrderBy(k => k));
            Assert.Equal(campusID, lists["Campuses"][campus]);
            Assert.Equal(credentialID, lists["Credentials"][credential]);
        }

        [Fact]
        public void MergeCategoryMovesWhatPointedAtTheSourceToTheTargetAndRemovesTheSource()
        {
            string sourceName = Unique("Campus ");
            int source = service.Client.SaveEntry(sourceName, true, RecordType.Campus, 0, Sa).ID;
            int target = service.Client.SaveEntry(Unique("Campus "), true, RecordType.Campus, 0, Sa).ID;
            // the shelter points at the source campus, giving the merge a row to move.
            Shelter shelter = new Shelter { ShelterName = Unique("Shelter "), CampusID = source, HousingTypeID = 1, ShelterTypeID = -1, IsCurrent = true, IsNew = true };
            SaveResult saved = service.Client.SaveShelter(shelter, Sa);
            Assert.True(saved.OK, saved.Message);

            SaveResult merged = service.Client.MergeCategory("Campus", source, target, service.ConnectString);
            Assert.True(merged.OK, merged.Message);
            // after the merge the shelter points at the target and the source campus is no longer
            // listed.
            Assert.Equal(target, service.Client.GetShelter(saved.ID, service.ConnectString).CampusID);
            Assert.DoesNotContain(sourceName, service.Client.GetOtherMergeCategories(service.ConnectString)["Campuses"].Keys);

            // "County" is not a category MergeCategory accepts.
            Assert.False(service.Client.MergeCategory("County", 1, 2, service.ConnectString).OK);
        }

        [Fact]
        public void RebuildIndexesAnswersOK()
        {
            MethodResult result = service.Client.RebuildIndexes(service.ConnectString);
            Assert.True(result.OK, result.Message);
        }

        [Fact]
        public void GetDataSetAndGetDataTableReturnTheRowsOfASelect()
        {
            string county = Unique("County ");
            int id = service.Client.LookupAddNewEntry(county, "County", false, Sa).Item1.ID;
            // the county's unique name makes the filter match exactly one row, which Single below
            // requires.
            string select = "SELECT ID, Name FROM xCounty WHERE Name = '" + county + "'";

            DataTable table = service.Client.GetDataTable(select, "Counties", service.ConnectString);
            Assert.Equal("Counties", table.TableName);
            Assert.Equal(id, (int)table.Rows.Cast<DataRow>().Single()["ID"]);

            // names are given to the result sets in order: the first SELECT fills "Counties", the
            // second "Settings".
            DataSet set = service.Client.GetDataSet(select + "; SELECT Revision FROM zsSettings", new[] { "Counties", "Settings" }, service.ConnectString);
            Assert.Equal(county, (string)set.Tables["Counties"].Rows[0]["Name"]);
            // the settings row is expected to hold Revision 288.
            Assert.Equal(288, (int)set.Tables["Settings"].Rows[0]["Revision"]);

            // a failing query gives null rather than throwing.
            Assert.Null(service.Client.GetDataTable("SELECT * FROM NoSuchTable", "None", service.ConnectString));
        }

        [Fact]
        public void GetStartupDataReturnsTheDelinquentDataAndTanfTables()
        {
            DataSet data = service.Client.GetStartupData(service.ConnectString);
            Assert.NotNull(data);
            // the tables must come back in exactly this order and with these names.
            Assert.Equal(new[] { "IntakeData", "ExtendedCrisis", "InactiveNonResidents", "UnlinkedCalls", "TanfValues" },
                data.Tables.Cast<DataTable>().Select(t => t.TableName));
            // TanfValues is expected to hold exactly one row.
            Assert.Single(data.Tables["TanfValues"].Rows);
        }
    }
}
