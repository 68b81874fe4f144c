/*
 * Tests for saving registrations on the phone for later. Each test starts its own Server and a
 * signed-in Phone. It drives the app with text commands through Do and Fill, then checks the
 * rendered Screen text with substring or regex assertions. The tests cover field checks on save,
 * newest-first listing, editing, deleting with photo cleanup, dropping a new registration's photos
 * on back, and keeping saved rows per dealer.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace SIMRegister.Tests
{
    public class SavedListTests
    {
        [Fact]
        public void SaveChecksTheFieldsThenStoresTheRegistration()
        {
            // Using declarations are disposed in reverse order, so each phone is torn down while
            // its server is still running.
            using var server = new Server();
            using var phone = Phone.SignedIn(server);
            phone.ThreeShots();
            // Nothing has been typed yet, so the save stops at the empty-field message.
            phone.Do("tap btnSave");
            Assert.Contains("dialog: message \"Please fill in every field.\"", phone.Screen);
            // Fill takes surname, first name and the number without its 020 prefix, as row 0 later
            // shows "020 22345678" and "Bounmy Vongsa". Here "92345678" does not start with 2, so
            // the number is rejected.
            phone.Fill("Vongsa", "Bounmy", "020 92345678");
            // Every failed save leaves its dialog open, so "dialog positive" must close it before
            // the next tap can reach btnSave.
            phone.Do("dialog positive", "tap btnSave");
            Assert.Contains("dialog: message \"The number is not valid for this operator: use 020 2xxx xxxx / 030 2xxx xxx.\"", phone.Screen);
            // The number is now valid, and the digit zero in "B0unmy" makes the first name check
            // fail.
            phone.Fill("Vongsa", "B0unmy", "22345678");
            phone.Do("dialog positive", "tap btnSave");
            Assert.Contains("dialog: message \"The first name is not valid.\"", phone.Screen);
            phone.Fill("Vongsa", "Bounmy", "22345678");
            phone.Do("dialog positive", "tap btnSave");
            Assert.Contains("toast: The registration was saved.", phone.Screen);
            phone.Do("tap btn_etl");
            // Appending "\n" makes the pattern require the end of the line, so a "(gone)" or
            // "(disabled)" suffix would not match.
            Assert.Contains("Button btnOpenSaved \"Saved registrations\"\n", phone.Screen + "\n");
            phone.Do("tap btnOpenSaved");
            // The checkbox starts unticked. The timestamp is only checked for shape: three time
            // pairs, then a date with a 20xx year.
            Assert.Matches("row 0: CheckBox simList_CellCheckbox \"\" \\| TextView simList_CellSimNo \"020 22345678\" \\| TextView simList_CellCustName \"Bounmy Vongsa\" \\| TextView simList_CellTimeStamp \"\\d\\d:\\d\\d:\\d\\d \\d\\d/\\d\\d/20\\d\\d\"", phone.Screen);
        }

        [Fact]
        public void SavedRowsAreListedNewestFirstEditedAndDeleted()
        {
            using var server = new Server();
            using var phone = Phone.SignedIn(server);
            phone.ThreeShots();
            phone.Fill("Vongsa", "Bounmy", "22345678");
            phone.Do("tap btnSave", "tap btn_etl");
            // The second registration gets its own three photos, so the folder holds six files for
            // two saved rows.
            phone.ThreeShots("020 23456789");
            phone.Fill("Keo", "Dara", "23456789");
            phone.Do("tap btnSave", "tap btn_etl", "tap btnOpenSaved");
            Assert.Contains("ListView simListView 2 rows", phone.Screen);
            // The row saved second sits at row 0, which shows the list is ordered newest first.
            Assert.Matches("row 0: .*\"020 23456789\".*\n.*row 1: .*\"020 22345678\"", phone.Screen);
            Assert.Equal(6, Directory.GetFiles(phone.PhotoFolder()).Length);

            // Row 1 is the older Bounmy registration. Saving the edit keeps two rows and moves the
            // edited row to row 0.
            phone.Do("item simListView 1");
            Assert.Contains("EditText editFirstName \"Bounmy\"", phone.Screen);
            phone.Do("type editFirstName Somchai", "tap btnSave");
            Assert.Contains("ListView simListView 2 rows", phone.Screen);
            Assert.Matches("row 0: .*\"020 22345678\" \\| TextView simList_CellCustName \"Somchai Vongsa\"", phone.Screen);

            // Row 0 is now the edited row. Deleting it removes exactly its three photos, leaving
            // the other row's three.
            phone.Do("item simListView 0", "tap btnDelete");
            Assert.Contains("toast: The registration was deleted.", phone.Screen);
            Assert.Contains("ListView simListView 1 rows", phone.Screen);
            Assert.Equal(3, Directory.GetFiles(phone.PhotoFolder()).Length);
            // Deleting the last row returns to the main screen and empties the folder, and
            // btnOpenSaved is hidden again.
            phone.Do("item simListView 0", "tap btnDelete");
            Assert.Contains("screen: SIM Register", phone.Screen);
            Assert.Empty(Directory.GetFiles(phone.PhotoFolder()));
            phone.Do("tap btn_etl");
            Assert.Contains("Button btnOpenSaved \"Saved registrations\" (gone)", phone.Screen);
        }

        [Fact]
        public void LeavingANewRegistrationDropsItsPhotos()
        {
            using var server = new Server();
            using var phone = Phone.SignedIn(server);
            phone.ThreeShots();
            // Going back from a new, unsaved registration asks before anything is dropped.
            phone.Do("back");
            Assert.Contains("dialog: title \"Leave this page\" message \"Leave and drop this registration with its photos?\"", phone.Screen);
            // Declining keeps the input screen and all three photos. Accepting at 76 drops the
            // photos together with the registration.
            phone.Do("dialog negative");
            Assert.Contains("screen: InputSimData", phone.Screen);
            Assert.Equal(3, Directory.GetFiles(phone.PhotoFolder()).Length);
            phone.Do("back", "dialog positive");
            Assert.Contains("screen: SIM Register", phone.Screen);
            Assert.Empty(Directory.GetFiles(phone.PhotoFolder()));
        }

        [Fact]
        public void EachDealerSeesOnlyItsOwnRows()
        {
            using var server = new Server();
            using var phone = Phone.SignedIn(server);
            phone.ThreeShots();
            phone.Fill("Vongsa", "Bounmy", "22345678");
            // The row is saved as the ETL dealer before signing in to Unitel, and the hidden
            // button shows that dealer has no rows.
            phone.Do("tap btnSave", "tap btn_unitel", "type editUsername unitel_dealer", "type editPass unitel123", "tap buttonLogin");
            Assert.Contains("Button btnOpenSaved \"Saved registrations\" (gone)", phone.Screen);
        }
    }
}
