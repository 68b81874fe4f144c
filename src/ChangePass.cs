/*
 * Lets a dealer change their password for the telco passed in the "TelComName" intent extra. A tap
 * on the submit button shows a loading indicator and runs btnSubmitClickedAsync, which calls the
 * server only once all three fields are filled and the new password matches its confirmation.
 * RequestLongAsync sends the old and new passwords as headers, together with an access token
 * looked up through SharedData, and returns the parsed JSON reply or null. A positive "id" in the
 * reply counts as success and closes the screen. Failures are reported in alerts and leave the
 * screen open.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.Json;

namespace SIMRegister
{
    [Activity(Label = "ChangePass", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ChangePass : Activity
    {

        EditText textOldPass;
        EditText textNewPass;
        EditText textConfirm;

        /// <summary>
        /// Read from the intent extra in OnCreate; a missing extra gives 0, which is
        /// TELCOMNAME_ETL.
        /// </summary>
        public TELCOMNAME telcomName;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.changePass);

            telcomName = (TELCOMNAME)Intent.GetIntExtra("TelComName", 0);

            Button btnSubmitNewPass = FindViewById<Button>(Resource.Id.btnSubmitNewPass);
            textOldPass = FindViewById<EditText>(Resource.Id.editOldPass);
            textNewPass = FindViewById<EditText>(Resource.Id.editNewPass);
            textConfirm = FindViewById<EditText>(Resource.Id.editConfirmPass);

            // The indicator is dismissed only after the await returns; RequestLongAsync returns null
            // after its own alert for a failed request or an unreadable reply.
            btnSubmitNewPass.Click += async (object sender, System.EventArgs e) =>
            {
                SharedData.Instance.showLoadingIndicatorWithMessage(this, Resources.GetText(Resource.String.loading_changepass));
                await btnSubmitClickedAsync();
                SharedData.Instance.dismissLoadingIndicator();
            };

            btnSubmitNewPass.SetText(Resource.String.btn_change);
            textOldPass.SetHint(Resource.String.txt_oldpass);
            textNewPass.SetHint(Resource.String.txt_newpass);
            textConfirm.SetHint(Resource.String.txt_confirmnewpass);
        }


        /// <summary>
        /// Validation runs top to bottom and stops at the first rule that fails: empty fields
        /// first, then a mismatch between the new password and its confirmation, and only then the
        /// request.
        /// </summary>
        private async Task btnSubmitClickedAsync()
        {
            textOldPass.ClearFocus();
            textNewPass.ClearFocus();
            textConfirm.ClearFocus();

            string oldpassstring = textOldPass.Text;
            string newpassstring = textNewPass.Text;
            string confirmpassstring = textConfirm.Text;

            // Any empty field gives the same toast, and focus then goes to the first empty field.
            // With the old password filled and both new fields empty, the cursor lands in the
            // new-password field.
            if ((oldpassstring.Length == 0) | (newpassstring.Length == 0) | (confirmpassstring.Length == 0))
            {
                Toast.MakeText(this, Resources.GetText(Resource.String.txt_checkemty), ToastLength.Short).Show();
                if (oldpassstring.Length == 0)
                {
                    textOldPass.RequestFocus();
                }
                else if (newpassstring.Length == 0)
                {
                    textNewPass.RequestFocus();
                }else if (confirmpassstring.Length == 0)
                {
                    textConfirm.RequestFocus();
                }
            }else if (!newpassstring.Equals(confirmpassstring)){
                Toast.MakeText(this, Resources.GetText(Resource.String.txt_checkmatchpass), ToastLength.Short).Show();
            }
            else{
                // api change pass
                string urlChangePass = String.Format("{0}{1}", SharedData.server_link, SharedData.api_change_pass);
                // A null result means RequestLongAsync has already shown its alert, so nothing
                // more is done here.
                var jsonObj = await RequestLongAsync(urlChangePass);
                if (jsonObj != null)
                {
                    // The Newtonsoft token is turned into an Org.Json object through its JSON
                    // text, so the checks below use the Android JSON API.
                    JSONObject jsObj = new JSONObject(jsonObj.ToString());
                    if (jsObj != null)
                    {
                        // A reply without an "id" key is reported with the timeout text rather
                        // than with a separate error.
                        if (jsObj.Has("id"))
                        {
                            int idNumber = jsObj.GetInt("id");
                            // Only a positive id counts as success; 0 or a negative value shows
                            // the change-failed alert and keeps the entered text.
                            if (idNumber > 0)
                            {
                                // A toast, not an alert: it stays on screen after this activity
                                // finishes.
                                Toast.MakeText(this, string.Format(Resources.GetText(Resource.String.txt_changedpass), textNewPass.Text), ToastLength.Long).Show();
                                Finish();
                            }
                            else
                            {
                                showAlertWithContent(Resources.GetText(Resource.String.txt_changepassfail));
                            }
                        }
                        else
                        {
                            showAlertWithContent(Resources.GetText(Resource.String.alert_timeout));
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Builds a POST with no body. The dealer ID is the telco name and the stored username
        /// joined by an underscore, so telco "A" and user "b" give "A_b", and that ID selects the
        /// access token. Both passwords are taken straight from the fields and sent as headers.
        /// </summary>
        private async Task<JToken> RequestLongAsync(string url)
        {
            var request = (HttpWebRequest)
                WebRequest.Create(new System.Uri(url));

            // necessary if yer sending an JSON object
            request.ContentType = "application/json";
            request.Method = "POST";

            //parameter for api
            string telcoName = SharedData.Instance.getTelcoName(telcomName);
            string usernameWithTelco = SharedData.Instance.getUsernameWithTelco(telcoName);
            string dealerID = String.Format("{0}_{1}", telcoName, usernameWithTelco);
            string token = SharedData.Instance.getTokenKeyWithUsername(dealerID);
            request.Headers.Add("old_pass", textOldPass.Text);
            request.Headers.Add("new_pass", textNewPass.Text);
            request.Headers.Add("access_token", token);
            try
            {
                // HttpWebRequest raises WebException for error status codes as well as for network
                // failures, so both reach the second catch.
                using (WebResponse response = await request.GetResponseAsync())
                {
                    // Stream result for response .. which is Json
                    using (Stream stream = response.GetResponseStream())
                    using (var sr = new StreamReader(stream))
                    {
                        var content = sr.ReadToEnd();
                        // A body that is not a JSON object raises a JsonException, which is
                        // handled below with the connection-error alert.
                        var parsedData = JsonConvert.DeserializeObject<JObject>(content);
                        return parsedData;
                    }
                }
            }
            catch (JsonException)
            {
                showAlertWithContent(Resources.GetText(Resource.String.alert_connecterr));
                return null;
            }
            catch (WebException webex)
            {
                // The error response, when present, is closed so that its connection is released.
                webex.Response?.Close();
                if (webex.Status == WebExceptionStatus.Timeout)
                {
                    showAlertWithContent(Resources.GetText(Resource.String.alert_timeout));
                }
                else
                {
                    showAlertWithContent(Resources.GetText(Resource.String.alert_connecterr));
                }
                return null;
            }
        }

        /// <summary>
        /// Shows a message with one OK button whose handler is empty, so tapping it only dismisses
        /// the dialog.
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
