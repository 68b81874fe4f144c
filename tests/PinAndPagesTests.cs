/*
 * Checks the PIN on first and later launches, the rules for a new PIN, the Help and About pages
 * and a denied storage permission. The second launch reuses the first Phone's storage folder, so
 * the PIN created there must persist in it.
 */
using Xunit;

namespace SIMRegister.Tests
{
    public class PinAndPagesTests
    {
        [Fact]
        public void FirstLaunchCreatesThePinAndLaterLaunchesAskForIt()
        {
            string storage;
            using (var phone = new Phone())
            {
                storage = phone.Storage;
                Assert.Contains("Create your PIN with 4 digits", phone.Screen);
                // The storage permission prompt already shows on the first screen, beside PIN
                // creation.
                Assert.Contains("permission: allow SIM Register to use android.permission.WRITE_EXTERNAL_STORAGE", phone.Screen);
                phone.Do("type editTextPin 1234", "type editTextPinConfirm 1234", "tap btnEnter");
                Assert.Contains("screen: SIM Register", phone.Screen);
                Assert.Contains("Button btn_lao_telecom \"Lao Telecom\"", phone.Screen);
                Assert.Contains("Button btn_help \"Help\"", phone.Screen);
            }
            using (var phone = new Phone(storage))
            {
                Assert.Contains("Enter your PIN", phone.Screen);
                // An empty PIN gets its own toast; a wrong one keeps the Pin Entry screen.
                phone.Do("tap btnEnter");
                Assert.Contains("toast: Please enter your PIN.", phone.Screen);
                phone.Do("type editTextPin 4321", "tap btnEnter");
                Assert.Contains("toast: PIN is not correct.", phone.Screen);
                Assert.Contains("screen: Pin Entry", phone.Screen);
                phone.Do("type editTextPin 1234", "tap btnEnter");
                Assert.Contains("screen: SIM Register", phone.Screen);
            }
        }

        /// <summary>
        /// A PIN that is too short, an empty confirmation and a mismatch are each refused with a
        /// toast while Pin Entry stays open.
        /// </summary>
        [Theory]
        [InlineData("12", "12", "Please enter PIN with 4 digits.")]
        [InlineData("1234", "", "Please enter PIN with 4 digits.")]
        [InlineData("1234", "4321", "PIN and confirmation PIN do not match.")]
        public void ABadNewPinIsRefused(string pin, string confirm, string toast)
        {
            using var phone = new Phone();
            phone.Do("type editTextPin " + pin, "type editTextPinConfirm " + confirm, "tap btnEnter");
            Assert.Contains("toast: " + toast, phone.Screen);
            Assert.Contains("screen: Pin Entry", phone.Screen);
        }

        [Fact]
        public void HelpAndAboutShowTheirPages()
        {
            using var phone = new Phone();
            phone.Unlock();
            phone.Do("tap btn_help");
            Assert.Contains("webview_res page \"Help SIM Register help Enter your PIN", phone.Screen);
            phone.Do("back", "tap btn_about");
            Assert.Contains("webview_res page \"About About SIM Register", phone.Screen);
        }

        [Fact]
        public void DeniedStorageIsExplained()
        {
            using var phone = new Phone();
            phone.Unlock();
            // Unlock leaves the storage prompt open, so "deny" answers it.
            phone.Do("deny");
            Assert.Contains("dialog: message \"Storage access was denied", phone.Screen);
        }
    }
}
