/*
 * Checks the local database jobs by building the window models the way the program's windows do,
 * calling DatabaseManager and the importers, and reading the results back through those models and
 * a converter. The constructor prepares the database copy before each test. The user and
 * data-point tests give their rows a fresh Guid or a name ending in DBT and delete them at their
 * end, so other tests' lists are not affected. The first test moves the user-folder database aside
 * and puts it back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DBImporter.Importer;
using SOLDERIA.Converters;
using SOLDERIA.Database;
using SOLDERIA.Enums;
using SOLDERIA.Helpers;
using SOLDERIA.Models;
using SOLDERIA.WindowsModels;
using SOLDERIA.WindowsModels.EditorWindowsModels;
using Xunit;

namespace SOLDERIA.Tests
{
    /// <summary>
    /// The jobs on the local database, on the copy that the program's start brings to the user's
    /// folder, as the users windows, the login window and the import windows run them.
    /// </summary>
    public class DatabaseTests
    {
        public DatabaseTests()
        {
            // xUnit builds a new instance of this class for each test, so this runs before every
            // test.
            ProgramStart.Run();
        }

        [Fact]
        public void DatabaseAtTheTopOfTheProgramFolderIsBroughtToTheUserFolder()
        {
            string top = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DataBaseHelper.DataBaseName);
            string saved = ProgramStart.DatabasePath + ".saved";
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataBase", DataBaseHelper.DataBaseName), top);
            // The user-folder database is moved aside, so the file checked below can only be the
            // one copied from the top of the program folder.
            File.Move(ProgramStart.DatabasePath, saved);
            try
            {
                ProgramStart.CopyDatabaseAsTheProgram();
                Assert.True(File.Exists(ProgramStart.DatabasePath));
            }
            finally
            {
                // Removes the top copy and the new file, then puts the saved database back, even
                // when the assertion failed, so later tests find it unchanged.
                File.Delete(top);
                File.Delete(ProgramStart.DatabasePath);
                File.Move(saved, ProgramStart.DatabasePath);
            }
        }

        [Fact]
        public void UserAddedChangedListedAndRemoved()
        {
            var accounts = new AccountsManagerWindowModel();
            var changed = new List<string>();
            // Records the raised property names, so the test can see that setting ApplicationUsers
            // makes the users window raise "Users".
            accounts.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // The user window saves a new user and reads the users again.
            var dialog = new UserWindowModel { UserLevel = UserLevelEnum.USER_READ_ONLY };
            // Null from CheckUser means all three entries pass.
            Assert.Null(dialog.CheckUser("tester", "secret", "secret"));
            Guid id = Guid.NewGuid();
            Assert.True(DatabaseManager.AddUser("tester", "secret", (int)dialog.UserLevel, id));
            ApplicationManager.Instance.ApplicationUsers = DatabaseManager.SelectUsers();
            Assert.Contains("Users", changed);
            User added = accounts.Users.Single(u => u.Id == id.ToString());
            // The converter turns the stored level number of USER_READ_ONLY into its display text.
            Assert.Equal("User, read only", new UserTypeToStringConverter().Convert(added.IsAdmin, typeof(string), null, CultureInfo.InvariantCulture));

            // The user window opened on the selected user changes it.
            accounts.SelectedUser = added;
            // The selected user's stored number is cast back to the level enum, as the user window
            // opened on it does.
            dialog = new UserWindowModel { UserLevel = (UserLevelEnum)accounts.SelectedUser.IsAdmin };
            dialog.UserLevel = UserLevelEnum.SPECIALIST;
            Assert.True(DatabaseManager.UpdateUser("tester2", "secret2", (int)dialog.UserLevel, new Guid(accounts.SelectedUser.Id)));
            ApplicationManager.Instance.ApplicationUsers = DatabaseManager.SelectUsers();
            User changedUser = accounts.Users.Single(u => u.Id == id.ToString());
            Assert.Equal(new[] { "tester2", "secret2" }, new[] { changedUser.UserName, changedUser.Password });
            // SPECIALIST is stored as the number 3.
            Assert.Equal(3, changedUser.IsAdmin);

            // The users window removes the selected user.
            accounts.SelectedUser = changedUser;
            Assert.True(DatabaseManager.DeleteUser(new Guid(accounts.SelectedUser.Id)));
            ApplicationManager.Instance.ApplicationUsers = DatabaseManager.SelectUsers();
            Assert.DoesNotContain(accounts.Users, u => u.Id == id.ToString());
        }

        [Fact]
        public void UserEntriesRefusedWithTheirText()
        {
            var dialog = new UserWindowModel();
            // CheckUser returns the resource text of the rule that fails.
            Assert.Equal(Resources.Resources.UserMgMt_EmptyUsername, dialog.CheckUser("", "secret", "secret"));
            Assert.Equal(Resources.Resources.UserMgMt_EmptyPassword, dialog.CheckUser("tester", "", ""));
            // "secret" and "Secret" differ only in case, and the retype check still refuses them.
            Assert.Equal(Resources.Resources.UserMgMt_RetypeFailed, dialog.CheckUser("tester", "secret", "Secret"));
        }

        [Fact]
        public void StoredUserLogsIn()
        {
            Guid id = Guid.NewGuid();
            DatabaseManager.AddUser("stored", "pass", (int)UserLevelEnum.SPECIALIST, id);
            // As the login window's constructor.
            ApplicationManager.Instance.ApplicationUsers = DatabaseManager.SelectUsers();

            var model = new LoginWindowModel();
            // The password comparison is case-sensitive: "Pass" is refused where "pass" logs in.
            Assert.False(model.ValidateUserCredentials("stored", "Pass", 0));
            Assert.True(model.ValidateUserCredentials("stored", "pass", 0));
            Assert.True(model.IsLogged);
            Assert.Equal(id.ToString(), ApplicationManager.Instance.CurrentUser.Id);
            // A specialist works on devices but does not manage users.
            Assert.True(ApplicationManager.Instance.IsSpecialist);
            Assert.False(ApplicationManager.Instance.IsSuperuser);
            DatabaseManager.DeleteUser(id);
        }

        [Fact]
        public void DataPointsImportedSavedListedFoundAndDeleted()
        {
            // The second record names the list BA_LISTE; the translation file gives the references
            // DB_KESSEL and DB_MODUS the numbers 601 and 602.
            string points = ImportTests.WriteFile("db-datenpkt.txt",
                ImportTests.DataPointRecord("1", "DB_KESSEL", "Kesseltemperatur DBT", "10", "90", "1", "1", "2", "") +
                ImportTests.DataPointRecord("2", "DB_MODUS", "Betriebsart DBT", "0", "3", "0", "0", "2", "BA_LISTE"));
            string translation = ImportTests.WriteFile("db-datenpkt-translation.txt", "Nummer Referenz\r\n601 DB_KESSEL\r\n602 DB_MODUS\r\n");

            // As the import window's Import and Save buttons, with a category chosen from its list.
            string err;
            var devices = DataPointImporter.ImportDataPoints(out err, points);
            var translations = DataPointImporter.ImportDataPointsTranslation(translation);
            var window = new ImportDataPointsWindowModel();
            // Nodes left without an OId after translation are dropped before saving.
            window.ImportedPoints = devices.Select(d => XMLHelper.BuildNode(d, translations)).Where(l => !string.IsNullOrEmpty(l.OId)).ToList();
            // The position of "ECR" in the window's category list is cast to DeviceCategoryEnum;
            // the check on Category below shows that it maps to ECR.
            int selectedIndex = window.EnumCategory.ToList().IndexOf("ECR");
            Assert.True(DatabaseManager.InsertDataPoints(window.ImportedPoints, (DeviceCategoryEnum)selectedIndex));

            // The catalogue lists them, finds one by part of its name and deletes it.
            var catalogue = new DataPointsWindowModel();
            catalogue.LoadPointsFromDb();
            DeviceNode stored = catalogue.ImportedPoints.Single(n => n.Name == "Kesseltemperatur DBT");
            // The OId 601 comes from the translation file, not from the record's own number 1.
            Assert.Equal(new[] { "601", "10", "90", "°C" }, new[] { stored.OId, stored.ParamMinValue.ToString(), stored.ParamMaxValue.ToString(), stored.Unit });
            Assert.Equal(DeviceCategoryEnum.ECR, stored.Category);
            Assert.Equal("BA_LISTE", catalogue.ImportedPoints.Single(n => n.Name == "Betriebsart DBT").CollectionRefName);

            // Among the test's points, only "Kesseltemperatur DBT" contains "temperatur DB", so
            // Single below finds exactly one row.
            catalogue.LoadPointsByNameFromDb("temperatur DB");
            catalogue.SelectedRow = catalogue.ImportedPoints.Single();
            catalogue.DeleteDataPoint();
            // After the delete, ImportedPoints no longer holds the deleted point; "Betriebsart
            // DBT" is still there.
            Assert.Equal(new[] { "Betriebsart DBT" }, catalogue.ImportedPoints.Where(n => n.Name.EndsWith("DBT")).Select(n => n.Name));

            catalogue.LoadPointsByNameFromDb("DBT");
            // With the list narrowed to names containing DBT, DeleteAllPoints leaves no DBT point
            // in the reloaded list.
            catalogue.DeleteAllPoints();
            Assert.DoesNotContain(catalogue.ImportedPoints, n => n.Name.EndsWith("DBT"));
        }
    }
}
