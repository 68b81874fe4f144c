/*
 * Checks the dealer's history and the password change against a live Server, including how the app
 * copes when the server is gone or an ErrorPage answers in its place. Registrations go through the
 * full camera and form flow, and a second dealer or a second phone confirms what the server kept.
 */
using Xunit;

namespace SIMRegister.Tests
{
    public class HistoryAndPasswordTests
    {
        [Fact]
        public void HistoryListsTheDealersRegistrationsNewestFirst()
        {
            using var server = new Server();
            using var phone = Phone.SignedIn(server);
            foreach (var (number, first) in new[] { ("22345678", "Bounmy"), ("23456789", "Dara") })
            {
                // Each pass runs the three shots, fills the form and submits; tapping btn_etl
                // afterwards reaches the function screen again without a new sign-in.
                phone.ThreeShots("020 " + number).Fill("Vongsa", first, number);
                phone.Do("tap btnSubmit", "dialog positive", "tap btn_etl");
            }
            phone.Do("tap btnViewHistory");
            Assert.Contains("screen: History", phone.Screen);
            Assert.Contains("TextView textView2 \"2 registered SIMs\"", phone.Screen);
            Assert.Contains("TextView textView3 \"Total: 2\"", phone.Screen);
            // Dara, registered second, must be row 0, so the list runs newest first; the number is
            // shown as eleven digits with no space.
            Assert.Matches("row 0: TextView txtSim \"02023456789\" \\| TextView txtName \"Dara Vongsa\" \\| TextView txtTime \"20\\d\\d-\\d\\d-\\d\\d \\d\\d:\\d\\d:\\d\\d\"\n.*row 1: TextView txtSim \"02022345678\"", phone.Screen);

            // A dealer of another operator has no registrations, so an empty list and a total of 0
            // are expected rather than an error.
            phone.Do("back", "tap btn_unitel", "type editUsername unitel_dealer", "type editPass unitel123", "tap buttonLogin", "tap btnViewHistory");
            Assert.Contains("ListView viewlist_listview 0 rows", phone.Screen);
            Assert.Contains("TextView textView3 \"Total: 0\"", phone.Screen);

            phone.Do("back", "tap btn_unitel");
            server.Stop();
            // The ErrorPage answers with 200 and HTML on the server's port; the app must report no
            // connection and must not leave a progress indicator showing.
            using (new ErrorPage(server.Port)) phone.Do("tap btnViewHistory");
            Assert.Contains("dialog: message \"Could not connect to the server.\"", phone.Screen);
            Assert.Contains("TextView textView2 \"The history could not be loaded.\"", phone.Screen);
            Assert.DoesNotContain("crash", phone.Screen);
            Assert.DoesNotContain("progress:", phone.Screen);

            server.Start();
            // After the restart the dealer signs in again, typing only the password; then the
            // server stops with nothing on its port, and this must give the same message as the
            // HTML answer.
            phone.Do("dialog positive", "back", "tap btn_unitel", "type editPass unitel123", "tap buttonLogin");
            server.Stop();
            phone.Do("tap btnViewHistory");
            Assert.Contains("dialog: message \"Could not connect to the server.\"", phone.Screen);
            Assert.Contains("TextView textView2 \"The history could not be loaded.\"", phone.Screen);
        }

        [Fact]
        public void ThePasswordChangesOnlyWithTheRightOldOne()
        {
            using var server = new Server();
            using var phone = Phone.SignedIn(server);
            phone.Do("tap btnChangePass", "type editOldPass etl123", "type editNewPass new456", "tap btnSubmitNewPass");
            Assert.Contains("toast: Please fill in every field.", phone.Screen);
            phone.Do("type editConfirmPass new457", "tap btnSubmitNewPass");
            Assert.Contains("toast: The new password and its confirmation differ.", phone.Screen);
            // With the new password and its confirmation matching, a wrong old password comes back
            // as a dialog and the change screen stays open for another try.
            phone.Do("type editOldPass wrong", "type editConfirmPass new456", "tap btnSubmitNewPass");
            Assert.Contains("dialog: message \"The old password is not correct.\"", phone.Screen);
            Assert.Contains("screen: ChangePass", phone.Screen);
            phone.Do("dialog positive", "type editOldPass etl123", "tap btnSubmitNewPass");
            Assert.Contains("toast: The password was changed to new456.", phone.Screen);
            Assert.Contains("screen: SIM Register", phone.Screen);

            // A second phone signing in with the old password etl123 must now fail, so the change
            // is held by the server, not only by the first phone.
            using var other = Phone.SignedIn(server);
            Assert.Contains("dialog: message \"The user name or password is not correct.\"", other.Screen);
            other.Do("dialog positive", "type editPass new456", "tap buttonLogin");
            Assert.Contains("screen: ChooseFunction", other.Screen);

            phone.Do("tap btn_etl", "tap btnChangePass", "type editOldPass new456", "type editNewPass new789", "type editConfirmPass new789");
            server.Stop();
            // A failed request must keep the change screen open.
            using (new ErrorPage(server.Port)) phone.Do("tap btnSubmitNewPass");
            Assert.Contains("dialog: message \"Could not connect to the server.\"", phone.Screen);
            Assert.Contains("screen: ChangePass", phone.Screen);
            Assert.DoesNotContain("crash", phone.Screen);
            Assert.DoesNotContain("progress:", phone.Screen);
        }
    }
}
