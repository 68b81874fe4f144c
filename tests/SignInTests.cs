/*
 * Tests for operator sign-in and the token that lets a dealer skip it. Each test uses its own
 * Server. The first builds a Phone with null storage; the others use Phone.SignedIn. The tests
 * cover empty fields, a wrong password, token reuse across launches, loss of the token after a
 * server restart, user names kept per operator, and errors while the server is down.
 */
using Xunit;

namespace SIMRegister.Tests
{
    public class SignInTests
    {
        [Fact]
        public void TheDealerSignsInWithTheRightPasswordOnly()
        {
            using var server = new Server();
            // Null storage, in contrast with the reused storage path at 183.
            using var phone = new Phone(null, server.Api).Unlock();
            phone.Do("allow", "tap btn_etl");
            Assert.Contains("screen: LoginScreen", phone.Screen);
            Assert.Contains("ImageView imgTelCom image etl", phone.Screen);
            // A missing password gives a toast without contacting the server. A wrong password
            // gives a dialog that must be closed before retrying.
            phone.Do("type editUsername etl_dealer", "tap buttonLogin");
            Assert.Contains("toast: Please enter your user name and password.", phone.Screen);
            phone.Do("type editPass wrong", "tap buttonLogin");
            Assert.Contains("dialog: message \"The user name or password is not correct.\"", phone.Screen);
            phone.Do("dialog positive", "type editPass etl123", "tap buttonLogin");
            Assert.Contains("screen: ChooseFunction", phone.Screen);
            Assert.Contains("ImageView choose_simtype image ETL_logo_2017", phone.Screen);
            // A new dealer has no saved rows, so the saved-registrations button is hidden.
            Assert.Contains("Button btnOpenSaved \"Saved registrations\" (gone)", phone.Screen);
        }

        [Fact]
        public void AValidTokenSkipsSignInAcrossLaunchesAndALostOneDoesNot()
        {
            using var server = new Server();
            string storage;
            using (var phone = Phone.SignedIn(server))
            {
                // Keeping the storage path lets the second Phone at 183 reopen the same data, like
                // a relaunch of the app.
                storage = phone.Storage;
                phone.Do("back", "tap btn_etl");
                Assert.Contains("screen: ChooseFunction", phone.Screen);
            }
            using (var phone = new Phone(storage, server.Api).Unlock())
            {
                phone.Do("tap btn_etl");
                Assert.Contains("screen: ChooseFunction", phone.Screen);
                phone.Do("back");
                // After the restart the stored token no longer gets past the sign-in, so the login
                // screen appears.
                server.Stop();
                server.Start();
                phone.Do("tap btn_etl");
                Assert.Contains("screen: LoginScreen", phone.Screen);
            }
        }

        [Fact]
        public void EachOperatorKeepsItsOwnUserName()
        {
            using var server = new Server();
            // Arguments are the operator button, the user name and the password.
            using var phone = Phone.SignedIn(server, "btn_unitel", "unitel_dealer", "unitel123");
            Assert.Contains("ImageView choose_simtype image Unitel_logo_2017", phone.Screen);
            phone.Do("back", "tap btn_etl");
            // The Unitel user name does not leak into the ETL login, which is empty with only its
            // hint.
            Assert.Contains("EditText editUsername \"\" hint \"User name\"", phone.Screen);
            phone.Do("back", "tap btn_beeline", "back");
            server.Stop();
            server.Start();
            phone.Do("tap btn_unitel");
            // After the restart drops the token, the Unitel login is pre-filled with the name
            // saved earlier.
            Assert.Contains("EditText editUsername \"unitel_dealer\"", phone.Screen);
        }

        [Fact]
        public void WithTheServerDownSignInEndsInAnAlert()
        {
            using var server = new Server();
            using var phone = Phone.SignedIn(server);
            phone.Do("back");
            server.Stop();
            phone.Do("tap btn_etl");
            Assert.Contains("screen: LoginScreen", phone.Screen);
            phone.Do("type editPass etl123", "tap buttonLogin");
            // Only the presence of a dialog is checked, not its wording, along with the absence of
            // a crash.
            Assert.Contains("dialog: message", phone.Screen);
            Assert.DoesNotContain("crash", phone.Screen);
            // ErrorPage holds the server's port only for these two steps. The login then ends in
            // the generic failure message with no progress indicator left showing.
            using (new ErrorPage(server.Port)) phone.Do("dialog positive", "tap buttonLogin");
            Assert.Contains("dialog: message \"The request failed. Please try again.\"", phone.Screen);
            Assert.DoesNotContain("crash", phone.Screen);
            Assert.DoesNotContain("progress:", phone.Screen);
        }
    }
}
