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
                String key1 = textPin.Text;
                String key2 = textConfirm.Text;
                if (key1.Length == 0 || key2.Length == 0 || key1.Length != 4 || key2.Length != 4) {
                    Toast.MakeText(this, "Please enter PIN with 4 digits.", ToastLength.Short).Show();
                    return;
                } else if (!key1.Equals(key2)) {
                    Toast.MakeText(this, "PIN and confirmation PIN do not match.", ToastLength.Short).Show();
                    return;
                }
                SharedData.Instance.saveAccessKey(key1);
            } else {
                String key1 = textPin.Text;
                if (key1.Length == 0) {
                    Toast.MakeText(this, "Please enter your PIN.", ToastLength.Short).Show();
                    return;
                }

                String accesskey = SharedData.Instance.getAccessKey();
                if (!key1.Equals(accesskey)) {
                    Toast.MakeText(this, "PIN is not correct.", ToastLength.Short).Show();
                    return;
                }

            }

            this.Finish ();
        }

    }
}
