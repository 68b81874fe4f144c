/*
 * Runs the login screen for one telco, chosen by the "TelComName" integer extra, which it also
 * passes on to the next screen. On a login tap, the fields are checked first. The username is then
 * stored per telco. RequestLongAsync POSTs the credentials as headers and keeps any returned
 * access token under a "telco_username" key. A positive "id" in the JSON reply is saved as the
 * dealer id under that same key, and ChooseFunction opens. Failures show an alert dialog.
 * Permission results are routed by request code 128 (camera) or 108 (storage) to
 * OnRequestPermissionsResult.
 */
using System;
using System.IO;
using System.Net;
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Content.PM;
using Android.Widget;
using Org.Json;
using Android.Support.V4.Content;
using Android.Support.V4.App;
using Android.Content;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace SIMRegister
{
    [Activity(Label = "LoginScreen", ScreenOrientation = ScreenOrientation.Portrait)]
    public class LoginScreen : Activity
    {
        /// <summary>
        /// Cast from the intent extra in OnCreate. It is used to pick the logo, to build the telco
        /// string for storage keys and the request header, and it is forwarded unchanged to
        /// whichever screen opens next.
        /// </summary>
        public TELCOMNAME telcomName;
        public SELECTED_FUNCTION selectedFunction;
        ImageView imgTelCom;
        EditText editUsername, editPass;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Set our view from the "main" layout resource
            SetContentView(Resource.Layout.login_screen);
            // If the extra is absent, the enum member with value 0 is used.
            telcomName = (TELCOMNAME)Intent.GetIntExtra("TelComName", 0);
            imgTelCom = FindViewById<ImageView>(Resource.Id.imgTelCom);
            editUsername = FindViewById<EditText>(Resource.Id.editUsername);
            editPass = FindViewById<EditText>(Resource.Id.editPass);

            // The stored username is looked up by telco name, so each telco keeps its own last
            // username, which is prefilled here.
            String telcoName = SharedData.Instance.getTelcoName(telcomName);
            string username = SharedData.Instance.getUsernameWithTelco(telcoName);
            editUsername.Text = username;

            TextView textEmScreen = FindViewById<TextView>(Resource.Id.textEmScreen);
            // Shows the phone_number resource text followed by a fixed dotted placeholder, not a
            // real number.
            string phoneNumberLbStr = string.Format("{0}: .... .... ...", Resources.GetText(Resource.String.phone_number));
            textEmScreen.Text = phoneNumberLbStr;

            Button buttonLogin = FindViewById<Button>(Resource.Id.buttonLogin);
            // Any telco value outside these four leaves the image view with whatever the layout
            // gave it.
            if (telcomName.Equals(TELCOMNAME.TELCOMNAME_ETL))
            {
                imgTelCom.SetImageResource(Resource.Drawable.etl);
            }
            else if (telcomName.Equals(TELCOMNAME.TELCOMNAME_BEELINE))
            {
                imgTelCom.SetImageResource(Resource.Drawable.beeline);
            }
            else if (telcomName.Equals(TELCOMNAME.TELCOMNAME_UNITEL))
            {
                imgTelCom.SetImageResource(Resource.Drawable.unitel);
            }
            else if (telcomName.Equals(TELCOMNAME.TELCOMNAME_LAOTELCOM))
            {
                imgTelCom.SetImageResource(Resource.Drawable.laotel);
            }
            // The handler awaits the login flow, so the UI thread stays free while the request is
            // in flight.
            buttonLogin.Click += async delegate
            {
                await this.btnLoginClickedAsync();
            };
            editUsername.SetHint(Resource.String.user_name);
            editPass.SetHint(Resource.String.user_pass);               
            buttonLogin.SetText(Resource.String.title_activity_login);
        }

        /// <summary>
        /// The username is saved before the request and read back afterwards to build the dealer-id
        /// key, so both it and the token key in RequestLongAsync have the form "telco_username". If
        /// the result is null, RequestLongAsync has already shown an alert, so this method adds
        /// nothing.
        /// </summary>
        private async System.Threading.Tasks.Task btnLoginClickedAsync()
        {
            if (!verifyBlankFields())
            {
                Toast.MakeText(this, Resources.GetText(Resource.String.ErrorEmptyInput), ToastLength.Short).Show();
                return;
            }

            // Shown before the network call and dismissed as soon as RequestLongAsync returns,
            // whether it got JSON or null.
            SharedData.Instance.showLoadingIndicatorWithMessage(this, Resources.GetText(Resource.String.title_activity_login));
            string telcoNameStr = SharedData.Instance.getTelcoName(telcomName);
            // Clearing before saving replaces, rather than adds to, the stored username for this
            // telco.
            SharedData.Instance.clearUsernameWithTelco(telcoNameStr);
            SharedData.Instance.saveUsername(editUsername.Text, telcoNameStr);
            string loginUrl = $"{SharedData.server_link}{SharedData.api_login}";
            JToken jsonData = await RequestLongAsync(loginUrl);
            SharedData.Instance.dismissLoadingIndicator();
            if (jsonData != null)
            {
                // Re-parses the Newtonsoft token as an Android JSONObject so Has and GetInt can
                // test for and read the "id" field.
                JSONObject obj = new JSONObject(jsonData.ToString());
                if ((obj != null) && (obj.Has("id")))
                {
                    int dealerId = obj.GetInt("id");
                    // An id of zero or below is treated as an invalid dealer, not as a failed
                    // request.
                    if (dealerId > 0)
                    {
                        string username = SharedData.Instance.getUsernameWithTelco(telcoNameStr);
                        // For telco name T and username u the key becomes "T_u", the same shape
                        // RequestLongAsync uses for the token.
                        username = $"{telcoNameStr}_{username}";
                        SharedData.Instance.clearDealerId(username);
                        SharedData.Instance.saveDealerId(dealerId, username);
                        Intent scrActivity = new Intent(this, typeof(ChooseFunction));
                        scrActivity.PutExtra("TelComName", (int)telcomName);
                        StartActivity(scrActivity);
                        // Finishing removes this screen from the back stack, so Back from
                        // ChooseFunction does not return to the login form.
                        Finish();
                    }
                    else
                    {
                        showAlertWithContent(Resources.GetText(Resource.String.errInvalidDealerId));
                    }
                }
                else
                {
                    showAlertWithContent(Resources.GetText(Resource.String.req_fail));
                }
            }
        }

        /// <summary>
        /// When camera permission is missing, only the request is made here. CustomCamera opens
        /// later from OnRequestPermissionsResult under code 128 if the user grants it.
        /// </summary>
        private void startCamera()
        {
            if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.Camera) != Permission.Granted)
            {
                this.RequestCameraPermission();
            }
            else
            {
                Intent scrActivity = new Intent(this, typeof(CustomCamera));
                scrActivity.PutExtra("TelComName", (int)telcomName);
                StartActivity(scrActivity);
                this.Finish();
            }
        }

        /// <summary>
        /// The codes 128 and 108 must match those passed in RequestCameraPermission and
        /// RequestWriteStoragePermission. An empty grantResults array, as on a cancelled prompt,
        /// falls into the denial branch.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            switch (requestCode)
            {
                case 128:
                    {
                        if (grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
                        {
                            Intent scrActivity = new Intent(this, typeof(CustomCamera));
                            scrActivity.PutExtra("TelComName", (int)telcomName);
                            StartActivity(scrActivity);
                            this.Finish();
                        }
                        else
                        {
                            // After a denial the alert is shown and the activity is finished.
                            this.showAlertWithContent(Resources.GetText(Resource.String.notify_camera_permission));
                            this.Finish();
                        }
                    }
                    break;
                case 108:
                    {
                        // A storage grant triggers no further step here. Only a denial has an
                        // effect.
                        if (grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
                        {

                        }
                        else
                        {
                            this.showAlertWithContent(Resources.GetText(Resource.String.notify_storage_permission));
                            this.Finish();
                        }
                    }
                    break;
            }
        }

        void RequestCameraPermission()
        {
            ActivityCompat.RequestPermissions(this, new String[] { Android.Manifest.Permission.Camera }, 128);
        }

        void RequestWriteStoragePermission()
        {
            ActivityCompat.RequestPermissions(this, new String[] { Android.Manifest.Permission.WriteExternalStorage }, 108);
        }
        /// <summary>
        /// Follows the same steps as btnLoginClickedAsync, but the indicator text is the literal
        /// "Login" and a valid dealer id opens ViewHistory instead of ChooseFunction.
        /// </summary>
        private async System.Threading.Tasks.Task btnHistoryClickedAsync()
        {
            if (!verifyBlankFields())
            {
                Toast.MakeText(this, Resources.GetText(Resource.String.ErrorEmptyInput), ToastLength.Short).Show();
                return;
            }

            SharedData.Instance.showLoadingIndicatorWithMessage(this, "Login");
            string telcoNameStr = SharedData.Instance.getTelcoName(telcomName);
            SharedData.Instance.clearUsernameWithTelco(telcoNameStr);
            SharedData.Instance.saveUsername(editUsername.Text, telcoNameStr);
            string loginUrl = $"{SharedData.server_link}{SharedData.api_login}";
            JToken jsonData = await RequestLongAsync(loginUrl);
            SharedData.Instance.dismissLoadingIndicator();
            if (jsonData != null)
            {
                JSONObject obj = new JSONObject(jsonData.ToString());
                if ((obj != null) && (obj.Has("id")))
                {
                    int dealerId = obj.GetInt("id");
                    if (dealerId > 0)
                    {
                        string username = SharedData.Instance.getUsernameWithTelco(telcoNameStr);
                        username = $"{telcoNameStr}_{username}";
                        SharedData.Instance.clearDealerId(username);
                        SharedData.Instance.saveDealerId(dealerId, username);
                        Intent scrActivity = new Intent(this, typeof(ViewHistory));
                        scrActivity.PutExtra("TelComName", (int)telcomName);
                        StartActivity(scrActivity);
                        Finish();
                    }
                    else
                    {
                        showAlertWithContent(Resources.GetText(Resource.String.errInvalidDealerId));
                    }
                }
                else
                {
                    showAlertWithContent(Resources.GetText(Resource.String.req_fail));
                }
            }
        }
        /// <summary>
        /// Sends a POST with no body. The username, password and telco name travel as request
        /// headers. The whole response body is parsed as a JSON object. It returns null after
        /// showing an alert when a WebException or JsonException occurs. HttpWebRequest reports
        /// non-success HTTP statuses as WebException, so those land in the catch too.
        /// </summary>
        async System.Threading.Tasks.Task<JToken> RequestLongAsync(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(url));
            request.ContentType = "application/json";
            request.Method = "POST";
            request.Headers.Add("username", editUsername.Text);
            request.Headers.Add("password", editPass.Text);
            String telcoNameStr = SharedData.Instance.getTelcoName(telcomName);
            request.Headers.Add("telco", telcoNameStr);
            try
            {
                using (var result = await request.GetResponseAsync())
                {
                    JToken jsonResponse;
                    using (Stream stream = result.GetResponseStream())
                    using (StreamReader sr = new StreamReader(stream))
                        jsonResponse = JsonConvert.DeserializeObject<JObject>(sr.ReadToEnd());
                    // The token is stored only when the response carries an access_token header.
                    // The old entry is deleted first so the key holds just the latest token.
                    if (result.Headers.Get("access_token") != null)
                    {
                        // This uses the field text that verifyBlankFields already trimmed, so it
                        // matches the username saved by the caller.
                        string tokenKeyStr = $"{telcoNameStr}_{editUsername.Text}";
                        SharedData.Instance.deleteTokenKey(tokenKeyStr);
                        SharedData.Instance.saveTokenKey(tokenKeyStr, result.Headers.Get("access_token"));
                    }
                    return jsonResponse;
                }
            }
            catch (WebException e)
            {
                // Closing the error response, when there is one, releases its connection before
                // the alert is shown.
                e.Response?.Close();
                // Only a connection failure gets the generic request-failed text. Every other web
                // failure, such as an HTTP error status from bad credentials, shows the
                // invalid-dealer message.
                if (e.Status == WebExceptionStatus.ConnectFailure)
                {
                    showAlertWithContent(Resources.GetText(Resource.String.req_fail));
                }
                else
                {
                    showAlertWithContent(Resources.GetText(Resource.String.errInvalidDealerId));
                }
            }
            catch (JsonException)
            {
                showAlertWithContent(Resources.GetText(Resource.String.req_fail));
            }
            return null;
        }
        /// <summary>
        /// Both fields are trimmed and the trimmed text written back, so later reads of
        /// editUsername.Text see no surrounding spaces. Username is checked first. For example, "
        /// " in the username and "x" in the password leaves the username empty, moves focus there
        /// and returns false without checking the password.
        /// </summary>
        private bool verifyBlankFields()
        {
            bool verifyOk = true;
            editUsername.ClearFocus();
            editPass.ClearFocus();
            string username = editUsername.Text;
            string password = editPass.Text;
            username = username.Trim();
            password = password.Trim();
            editUsername.Text = username;
            editPass.Text = password;
            if (username.Length == 0)
            {
                verifyOk = false;
                editUsername.RequestFocus();
            }
            else if (password.Length == 0)
            {
                verifyOk = false;
                editPass.RequestFocus();
            }
            return verifyOk;
        }
        /// <summary>
        /// The OK handler is empty. Tapping it only closes the dialog through the builder's default
        /// dismiss behaviour.
        /// </summary>
        private void showAlertWithContent(string content)
        {
            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
            builder.SetMessage(content);

            builder.SetPositiveButton(Resources.GetText(Resource.String.OK), (senderAlert, args) =>
            {

            });          // Create the alert dialog        




            Android.App.Dialog dialog = builder.Create();               // Show the dialog
            dialog.Show();
        }
    }
}
