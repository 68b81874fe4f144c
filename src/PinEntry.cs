/*
 * Gates entry with a four-character PIN kept in shared preferences. On creation the screen picks a
 * mode. If a stored key of exactly length 4 exists, a single field is shown to verify it.
 * Otherwise a PIN field and a confirmation field are shown so a PIN can be created. The Enter
 * button validates the input for that mode and either saves the new PIN or compares the entry with
 * the stored one. It finishes the activity only on success; otherwise it shows a toast and stays
 * open.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Graphics;

namespace SIMRegister
{
    [Activity(Label="Pin Entry")]
    public class PinEntry : Activity
    {
        Button btnEnter;
        EditText textPin;
        EditText textConfirm;
        TextView textTitle;

        /// <summary>
        /// Set once in OnCreate and read by btnEnterClicked to pick validation rules.
        /// </summary>
        bool isCreateNew;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate (savedInstanceState);

            // Create your application here
            SetContentView(Resource.Layout.PinEntry);

            btnEnter = FindViewById<Button>(Resource.Id.btnEnter);
            textPin = FindViewById <EditText>(Resource.Id.editTextPin);
            textConfirm = FindViewById <EditText>(Resource.Id.editTextPinConfirm);
            textTitle = FindViewById <TextView>(Resource.Id.textViewPinTitle);

            String accesskey = SharedData.Instance.getAccessKey();
            // Any stored value whose length is not 4, including the empty string getAccessKey
            // returns when nothing is saved, switches to create mode.
            if (accesskey != null && accesskey.Length == 4) {
                textConfirm.Visibility = Android.Views.ViewStates.Gone;
                textPin.Hint = "PIN";
                btnEnter.Text = "Access";
                textTitle.Text = "Enter your PIN";
                isCreateNew = false;
            } else {
                textConfirm.Visibility = Android.Views.ViewStates.Visible;
                textPin.Hint = "New PIN";
                btnEnter.Text = "Create PIN";
                textTitle.Text = "Create your PIN with 4 digits";
                isCreateNew = true;
            }

            btnEnter.Click += (object sender, EventArgs e) => {
                this.btnEnterClicked();
            };
        }

        void btnEnterClicked() {
            if (isCreateNew) {
                String pin = textPin.Text;
                String pinConfirm = textConfirm.Text;
                // Any length other than 4, including empty, is rejected for either field; the
                // zero-length tests are already covered by the length-4 tests.
                if (pin.Length == 0 || pinConfirm.Length == 0 || pin.Length != 4 || pinConfirm.Length != 4) {
                    Toast.MakeText(this, "Please enter PIN with 4 digits.", ToastLength.Short).Show();
                    return;
                } else if (!pin.Equals(pinConfirm)) {
                    Toast.MakeText(this, "PIN and confirmation PIN do not match.", ToastLength.Short).Show();
                    return;
                }
                // saveAccessKey commits synchronously, so the new PIN is stored before the
                // activity closes.
                SharedData.Instance.saveAccessKey(pin);
            } else {
                String pin = textPin.Text;
                if (pin.Length == 0) {
                    Toast.MakeText(this, "Please enter your PIN.", ToastLength.Short).Show();
                    return;
                }

                String accesskey = SharedData.Instance.getAccessKey();
                // Verification is an exact string comparison against the stored key.
                if (!pin.Equals(accesskey)) {
                    Toast.MakeText(this, "PIN is not correct.", ToastLength.Short).Show();
                    return;
                }

            }

            // This line is reached only when validation passed in either mode; every failure path
            // returns early above.
            this.Finish ();
        }

    }
}
