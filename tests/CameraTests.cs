/*
 * Drives a signed-in app through the camera flow and checks both the screen dumps and the cropped
 * photos saved in the dealer's photo folder. Picture.Write supplies each lens image, so the number
 * read off the SIM shot can be compared with the text drawn on it. Each test makes its own Phone,
 * and with it a fresh temporary storage folder, so no photos carry over between tests.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace SIMRegister.Tests
{
    public class CameraTests
    {
        [Fact]
        public void ThreeShotsCroppedToTheirFramesOpenInputSimDataWithTheNumberReadOff()
        {
            using var server = new Server();
            using var phone = Phone.SignedIn(server);
            phone.ThreeShots();
            Assert.Contains("screen: InputSimData", phone.Screen);
            Assert.Contains("EditText editPhonenumber \"020 22345678\"", phone.Screen);
            // Sorting by width pins each crop to its shot: the SIM crop is the narrowest and, with
            // ID type 1, the ID crop the widest.
            var sizes = Directory.GetFiles(phone.PhotoFolder()).Select(Picture.Size).OrderBy(s => s.width).ToList();
            Assert.Equal(new[] { (840, 204), (880, 1005), (930, 1320) }, sizes);
            // The preview is expected at half the saved SIM crop on each side: 840 / 2 = 420 and
            // 204 / 2 = 102.
            Assert.Contains("ImageView imgSIMView image bitmap 420x102", phone.Screen);
        }
    
        [Fact]
        public void TheCameraNeedsItsPermissionAndTheSimTypeFirst()
        {
            using var server = new Server();
            using var phone = Phone.SignedIn(server);
            phone.Do("tap btnRegSIM");
            Assert.Contains("permission: allow SIM Register to use android.permission.CAMERA", phone.Screen);
            phone.Do("deny");
            Assert.Contains("dialog: message \"Camera access is needed to register a SIM.\"", phone.Screen);
            // After the denial the button has to be tapped again to ask anew, and this time the
            // permission is allowed.
            phone.Do("dialog positive", "tap btnRegSIM", "allow");
            Assert.Contains("TextView textview_camera_title \"Photo of the SIM card\"", phone.Screen);
            Assert.Contains("SurfaceView surface_transparent frame 120,857,960,1062", phone.Screen);
            // The ID type picker is hidden during the SIM shot; ThreeShots picks it only before
            // the third shot.
            Assert.Contains("Spinner idType_spinner \"Identification card\" (gone)", phone.Screen);
            phone.Do("tap button_take_picture");
            // Without a SIM type the shot is refused, and the title shows the camera still waits
            // for the SIM photo.
            Assert.Contains("toast: Please choose the SIM type first.", phone.Screen);
            Assert.Contains("TextView textview_camera_title \"Photo of the SIM card\"", phone.Screen);
            phone.Do("tap radioOldSimColor", "tap button_take_picture");
            Assert.Contains("TextView textview_camera_title \"Photo of the subscriber\"", phone.Screen);
            phone.Do("back");
            // Backing out after the first accepted shot leaves the photo folder empty.
            Assert.Empty(Directory.GetFiles(phone.PhotoFolder()));
        }

        [Fact]
        public void ARetakeReplacesThatPhotoAlone()
        {
            using var server = new Server();
            using var phone = Phone.SignedIn(server);
            // ID type 0 instead of the default 1 gives the ID crop a different size, 980 by 616
            // rather than 930 by 1320.
            phone.ThreeShots(idType: 0);
            var before = Directory.GetFiles(phone.PhotoFolder());
            phone.Do("tap imgFaceView", "dialog positive");
            Assert.Contains("TextView textview_camera_title \"Photo of the subscriber\"", phone.Screen);
            phone.Do("lens " + Picture.Write(phone.Storage, "face2.png", "AGAIN"), "tap button_take_picture");
            Assert.Contains("screen: InputSimData", phone.Screen);
            Assert.Contains("EditText editPhonenumber \"020 22345678\"", phone.Screen);
            var after = Directory.GetFiles(phone.PhotoFolder());
            // Exactly two old paths survive, so the SIM and ID photos are untouched, only the face
            // file is new, and the number keeps the value read from the SIM.
            Assert.Equal(2, after.Intersect(before).Count());
            Assert.Equal((880, 1005), Picture.Size(after.Except(before).Single()));
            Assert.Contains((980, 616), after.Select(Picture.Size));

            // A SIM retake cancelled with back must leave every file as it was.
            phone.Do("tap imgSIMView", "dialog positive", "back");
            Assert.Contains("screen: InputSimData", phone.Screen);
            Assert.Equal(after.Order(), Directory.GetFiles(phone.PhotoFolder()).Order());
            // The two-line picture puts the new number in the frame's upper part; the field must
            // take that number.
            phone.Do("tap imgSIMView", "dialog positive", "lens " + Picture.Write(phone.Storage, "sim2.png", "020 23456789", "LAO SIM CARD 4G"), "tap button_take_picture");
            Assert.Contains("EditText editPhonenumber \"020 23456789\"", phone.Screen);
        }
    }
}
