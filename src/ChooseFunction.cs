/*
 * Menu for one telco, named by the "TelComName" intent extra, showing that telco's logo and four
 * buttons. Each button starts another activity with the same extra and then finishes this one, so
 * the menu does not stay on the back stack. The saved-SIM button is shown only when the local
 * SQLite store holds at least one saved SIM for the current dealer. SIM registration needs the
 * camera permission. When the permission is missing, the request goes out with code 128 and
 * OnRequestPermissionsResult continues the same flow once it is granted.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Support.V4.App;
using Android.OS;
using Android.Support.V4.Content;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace SIMRegister
{
    [Activity(Label = "ChooseFunction", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ChooseFunction : Activity
    {
        /// <summary>
        /// A missing extra yields 0, which is TELCOMNAME_ETL.
        /// </summary>
        public TELCOMNAME telcomName;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.choosefunction);
            telcomName = (TELCOMNAME)Intent.GetIntExtra("TelComName", 0);
            ImageView telcomImg = FindViewById<ImageView>(Resource.Id.choose_simtype);
            // A value outside the four known telcos matches no branch and leaves the image as the
            // layout set it.
            if (telcomName.Equals(TELCOMNAME.TELCOMNAME_ETL))
            {
                telcomImg.SetImageResource(Resource.Drawable.ETL_logo_2017);
            }else if (telcomName.Equals(TELCOMNAME.TELCOMNAME_BEELINE))
            {
                telcomImg.SetImageResource(Resource.Drawable.BEELINE_logo_2017);
            } else if (telcomName.Equals(TELCOMNAME.TELCOMNAME_UNITEL))
            {
                telcomImg.SetImageResource(Resource.Drawable.Unitel_logo_2017);
            } else if (telcomName.Equals(TELCOMNAME.TELCOMNAME_LAOTELCOM))
            {
                telcomImg.SetImageResource(Resource.Drawable.Laotelecom_logo_2017);
            }

            Button btnRegSIM = FindViewById<Button>(Resource.Id.btnRegSIM);
            Button btnSaved = FindViewById<Button>(Resource.Id.btnOpenSaved);
            Button btnHistory = FindViewById<Button>(Resource.Id.btnViewHistory);
            Button btnChangePass = FindViewById<Button>(Resource.Id.btnChangePass);
            btnRegSIM.SetText(Resource.String.btn_regsim);
            btnSaved.SetText(Resource.String.btn_seaved);
            btnHistory.SetText(Resource.String.btn_history);
            btnChangePass.SetText(Resource.String.btn_change);

            btnRegSIM.Click += delegate
            {
                btnRegSIMClicked();
            };

            btnSaved.Click += delegate
            {
                btnOpenSavedClicked();
            };

            btnHistory.Click += delegate
            {
                btnHistoryClicked();
            };

            btnChangePass.Click += delegate
            {
                btnChangePassClicked();
            };

            // The dealer ID is the telco name and the username joined by an underscore; it is the
            // key for counting this dealer's saved SIMs.
            string telcoName = SharedData.Instance.getTelcoName(telcomName);
            string usernameWithTelco = SharedData.Instance.getUsernameWithTelco(telcoName);
            string dealerID = String.Format("{0}_{1}", telcoName, usernameWithTelco);
            int savedSim = SqliteHelper.Instance.getCountOfSavedSimOfDealer(dealerID);
            // Gone, unlike Invisible, also removes the button's space, so the remaining buttons
            // close up.
            if (savedSim > 0)
            {
                btnSaved.Visibility = ViewStates.Visible;
            }
            else
            {
                btnSaved.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Without the camera permission it only asks for it and returns; the grant then arrives in
        /// OnRequestPermissionsResult, which repeats the steps below. Both paths set idType to
        /// ID_IDENTIFICATION and isOldSim to false in SharedData before the camera screen starts.
        /// </summary>
        private void btnRegSIMClicked()
        {
            if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.Camera) != Android.Content.PM.Permission.Granted)
            {
                RequestCameraPermission();
                return;
            }
            SharedData.Instance.idType = ID_TYPE.ID_IDENTIFICATION;
            SharedData.Instance.isOldSim = false;
            Intent intent = new Intent(this, typeof(CustomCamera));
            intent.PutExtra("TelComName", (int)telcomName);
            StartActivity(intent);
            this.Finish();
        }

        private void btnOpenSavedClicked()
        {
            Intent intent = new Intent(this, typeof(SIMList));
            intent.PutExtra("TelComName", (int)telcomName);
            StartActivity(intent);
            this.Finish();
        }

        private void btnHistoryClicked()
        {
            Intent intent = new Intent(this, typeof(ViewHistory));
            intent.PutExtra("TelComName", (int)telcomName);
            StartActivity(intent);
            this.Finish();
        }

        private void btnChangePassClicked()
        {
            Intent intent = new Intent(this, typeof(ChangePass));
            intent.PutExtra("TelComName", (int)telcomName);
            StartActivity(intent);
            this.Finish();
        }

        /// <summary>
        /// Reads only the first result, matching the single permission asked for in
        /// RequestCameraPermission; the request code is not checked. An empty result array, as when
        /// the request is interrupted, or a denial shows the camera-permission alert instead.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            if(grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
            {
                SharedData.Instance.idType = ID_TYPE.ID_IDENTIFICATION;
                SharedData.Instance.isOldSim = false;
                Intent intent = new Intent(this, typeof(CustomCamera));
                intent.PutExtra("TelComName", (int)telcomName);
                StartActivity(intent);
                this.Finish();
            }
            else{
                showAlertWithContent(this.Resources.GetText(Resource.String.alert_notify_camerapermission));
            }
        }

        private void RequestCameraPermission()
        {
            const string permission = Android.Manifest.Permission.Camera;
            // Code 128 is handed back unchanged to OnRequestPermissionsResult.
            ActivityCompat.RequestPermissions(this, new string[] { permission }, 128);

        }

        /// <summary>
        /// One-button alert whose OK handler does nothing beyond dismissing the dialog.
        /// </summary>
        private void showAlertWithContent(string content)
        {
            AlertDialog.Builder dialog = new AlertDialog.Builder(this);
            dialog.SetMessage(content);
            dialog.SetPositiveButton(this.Resources.GetText(Resource.String.alert_ok), (senderAlert, args) => {

            });
            Dialog diag = dialog.Create();
            diag.Show();
        }
    }
}
