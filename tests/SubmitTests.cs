/*
 * Tests for uploading registrations. Filled gives a signed-in phone with three photos and valid
 * fields. Registered keeps only the "registered" lines of the server's Log, so each count is an
 * upload the server actually stored. The tests cover a single submit, resubmitting a number
 * already registered, prompts for no network or mobile data, the batch upload from the saved list,
 * and keeping data when the server is down.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace SIMRegister.Tests
{
    public class SubmitTests
    {
        /// <summary>
        /// The same digits feed both ThreeShots, with the 020 prefix, and Fill. The caller owns and
        /// disposes the returned phone.
        /// </summary>
        static Phone Filled(Server server, string number = "22345678")
        {
            var phone = Phone.SignedIn(server);
            phone.ThreeShots("020 " + number).Fill("Vongsa", "Bounmy", number);
            return phone;
        }

        /// <summary>
        /// Log is a ConcurrentQueue, so lines keep their arrival order, which lets 320 check the
        /// upload order.
        /// </summary>
        static string[] Registered(Server server) => server.Log.Where(l => l.StartsWith("registered")).ToArray();

        [Fact]
        public void SubmitUploadsTheRegistrationAndRemovesTheLocalPhotos()
        {
            using var server = new Server();
            using var phone = Filled(server);
            phone.Do("tap btnSubmit");
            Assert.Contains("dialog: message \"Bounmy Vongsa is registered with the number 020 22345678.\" [positive: Finish]", phone.Screen);
            Assert.Empty(Directory.GetFiles(phone.PhotoFolder()));
            // The number is logged without its space, the request is marked "new", and three JPEG
            // parts are listed. Single fails if the number was uploaded twice.
            Assert.Matches("^registered 02022345678 \\(Bounmy Vongsa, new\\) for dealer 101: sim_img \\d+ bytes JPEG, subs_img \\d+ bytes JPEG, id_img \\d+ bytes JPEG$",
                Registered(server).Single());
            phone.Do("dialog positive");
            Assert.Contains("screen: SIM Register", phone.Screen);
        }

        [Fact]
        public void AnAlreadyRegisteredNumberIsSentAgainOnlyWhenTheDealerSaysYes()
        {
            using var server = new Server();
            using var phone = Filled(server);
            // Finishing the first submit returns to the main screen. A second registration is then
            // started with new names, and the dialog at 269 flags its number as already
            // registered.
            phone.Do("tap btnSubmit", "dialog positive", "tap btn_etl");
            phone.ThreeShots();
            phone.Do("type editSurName Keo", "type editFirstName Dara", "tap btnSubmit");
            Assert.Matches("dialog: message \"This number is already registered: Bounmy Vongsa, registered at 20\\d\\d-\\d\\d-\\d\\d \\d\\d:\\d\\d:\\d\\d. Register it again\\?\" \\[positive: Yes\\] \\[negative: No\\]", phone.Screen);
            // Answering No sends nothing and keeps the three photos for another try.
            phone.Do("dialog negative");
            Assert.Single(Registered(server));
            Assert.Equal(3, Directory.GetFiles(phone.PhotoFolder()).Length);
            // Answering Yes uploads again, so the server now holds two entries for the number.
            phone.Do("tap btnSubmit", "dialog positive");
            Assert.Contains("Dara Keo is registered with the number 020 22345678.", phone.Screen);
            Assert.Equal(2, Registered(server).Length);
        }

        [Fact]
        public void OffWifiTheDealerIsWarnedOrAsked()
        {
            using var server = new Server();
            using var phone = Filled(server);
            // With no network the submit is refused. On mobile data the dealer gets three choices
            // instead.
            phone.Do("network none", "tap btnSubmit");
            Assert.Contains("dialog: message \"There is no WiFi or mobile data connection.\"", phone.Screen);
            phone.Do("dialog positive", "network cell", "tap btnSubmit");
            Assert.Contains("dialog: message \"You are on mobile data. Save the registration for later, or submit it now?\" [positive: Save for later] [negative: Submit now] [neutral: Cancel]", phone.Screen);
            phone.Do("dialog neutral");
            Assert.Contains("screen: InputSimData", phone.Screen);
            // The positive choice is "Save for later", so nothing reaches the server.
            phone.Do("tap btnSubmit", "dialog positive");
            Assert.Contains("toast: The registration was saved.", phone.Screen);
            Assert.Empty(Registered(server));
            // The saved row is reopened and submitted while still on mobile data. Negative is
            // "Submit now", which uploads once.
            phone.Do("tap btn_etl", "tap btnOpenSaved", "item simListView 0", "tap btnSubmit", "dialog negative");
            Assert.Contains("Bounmy Vongsa is registered with the number 020 22345678.", phone.Screen);
            Assert.Single(Registered(server));
            phone.Do("dialog positive");
            Assert.Contains("screen: SIM Register", phone.Screen);
        }

        [Fact]
        public void TheBatchUploadsEveryTickedRowInTurn()
        {
            using var server = new Server();
            using var phone = Filled(server);
            phone.Do("tap btnSave", "tap btn_etl");
            phone.ThreeShots("020 23456789").Fill("Keo", "Dara", "23456789");
            phone.Do("tap btnSave", "tap btn_etl", "tap btnOpenSaved");
            // The batch button stays disabled until a row is ticked, and unticking the only ticked
            // row disables it again.
            Assert.Contains("Button btnSubmitList \"Submit now\" (disabled)", phone.Screen);
            phone.Do("tap simListView 0 simList_CellCheckbox");
            Assert.Contains("Button btnSubmitList \"Submit now\"\n", phone.Screen + "\n");
            phone.Do("tap simListView 0 simList_CellCheckbox");
            Assert.Contains("Button btnSubmitList \"Submit now\" (disabled)", phone.Screen);
            phone.Do("tap simListView 0 simList_CellCheckbox", "tap simListView 1 simList_CellCheckbox", "network cell", "tap btnSubmitList");
            Assert.Contains("dialog: message \"You are on mobile data. Press OK to send the registrations anyway.\" [positive: OK] [negative: Cancel]", phone.Screen);
            // Cancelling the mobile-data prompt leaves both rows unsent.
            phone.Do("dialog negative");
            Assert.Contains("ListView simListView 2 rows", phone.Screen);
            Assert.Empty(Registered(server));
            phone.Do("tap btnSubmitList", "dialog positive");
            Assert.Contains("toast: All registrations were uploaded.", phone.Screen);
            Assert.Contains("screen: SIM Register", phone.Screen);
            // Rows go up in list order, newest first, so 23456789 is uploaded before 22345678.
            // Split(' ')[1] takes the number from each log line.
            Assert.Equal(new[] { "02023456789", "02022345678" }, Registered(server).Select(l => l.Split(' ')[1]));
            Assert.Empty(Directory.GetFiles(phone.PhotoFolder()));
            phone.Do("tap btn_etl");
            Assert.Contains("Button btnOpenSaved \"Saved registrations\" (gone)", phone.Screen);
        }

        [Fact]
        public void WithTheServerDownNothingIsLost()
        {
            using var server = new Server();
            using var phone = Filled(server);
            phone.Do("tap btnSave", "tap btn_etl", "tap btnOpenSaved", "item simListView 0");
            // The server stops after the saved row is already open, so the submit fails rather
            // than the opening.
            server.Stop();
            phone.Do("tap btnSubmit");
            Assert.Contains("dialog: message \"The server could not be reached.\"", phone.Screen);
            Assert.Contains("screen: InputSimData", phone.Screen);
            phone.Do("dialog positive", "back");
            // Leaving an already saved registration asks a different question from a new one,
            // because closing it keeps the row.
            Assert.Contains("dialog: title \"Leave this page\" message \"Close this registration? It stays saved.\"", phone.Screen);
            phone.Do("dialog positive", "tap simListView 0 simList_CellCheckbox", "tap btnSubmitList");
            Assert.Contains("dialog: message \"The upload failed. Please try again later.\"", phone.Screen);
            // The failed batch keeps the saved row's three photos.
            Assert.Equal(3, Directory.GetFiles(phone.PhotoFolder()).Length);
            server.Start();
            // The restart drops the token, so signing in is needed again. The visible button shows
            // the row survived both failures.
            phone.Do("dialog positive", "tap btn_etl", "type editPass etl123", "tap buttonLogin");
            Assert.Contains("Button btnOpenSaved \"Saved registrations\"\n", phone.Screen + "\n");
            Assert.DoesNotContain("crash", phone.Screen);
        }
    }
}
