/*
 * Runs the app's launcher screen, where the user picks one of four carriers or opens the help and
 * about pages. A carrier tap first checks write-storage permission. It then records the carrier in
 * the `telcomName` field, shows a loading indicator, and asks the server whether the stored token
 * for that carrier's user is still valid. The carrier's login screen or the `ChooseFunction`
 * screen is then opened, with the carrier passed as the integer extra "TelComName". `telcomName`
 * is the only state shared between the click handlers, `checkLoginStatusAsync`, `RequestLongAsync`
 * and the camera paths, so it must be assigned before any of them run. Permission results come
 * back through `OnRequestPermissionsResult`, with request code 108 for storage and 128 for the
 * camera.
 */
using System;
using System.Threading.Tasks;
using System.Net;
using System.Threading;
using System.IO;
using Org.Json;

using Android;
using Android.App;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using Android.OS;
using Android.Util;
using Android.Support.V4.Content;
using Android.Support.V4.App;
using Android.Locations;
using Android.Content;
using Java.IO;
using Android.Provider;
using Java.Util;
using Android.Content.PM;
using Android.Content.Res;
using Android.Support.V4.Content.Res;
using Java.Interop;
using Android.Graphics;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Auth;

namespace SIMRegister
{
    [Activity(Label = "SIM Register", MainLauncher = true, Icon = "@mipmap/ic_launcher", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : Activity
    {
        /// <summary>
        /// The carrier picked by the most recent button tap. Until a button is tapped it holds the
        /// enum's default value, so the request and camera code that read it would use that
        /// default.
        /// </summary>
        TELCOMNAME telcomName;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate (savedInstanceState);
            SetContentView(Resource.Layout.activity_main);
            // `StartActivity` only queues the launch and returns at once, so the rest of this
            // setup still runs and this activity stays in the task under `PinEntry`.
            StartActivity(typeof(PinEntry));
            // Get our button from the layout resource,
            // and attach an event to it
            Button btn_help = FindViewById<Button>(Resource.Id.btn_help);
            Button btn_about = FindViewById<Button> (Resource.Id.btn_about);

            Button btn_etl = FindViewById<Button>(Resource.Id.btn_etl);
            Button btn_beeline = FindViewById<Button> (Resource.Id.btn_beeline);
            Button btn_unitel = FindViewById<Button> (Resource.Id.btn_unitel);
            Button btn_lao_telecom = FindViewById<Button> (Resource.Id.btn_lao_telecom);

            // set default is lao, or the language saved by changeLanguage
            Locale saved_lang = new Locale (SharedData.Instance.loadCurrentLang());
            // The configuration is changed in place and then pushed back with
            // `UpdateConfiguration`, so every later `GetText` and `SetText` call resolves strings
            // in the saved language.
            Resources.Configuration.SetLocale (saved_lang);
            Resources.UpdateConfiguration (Resources.Configuration, Resources.DisplayMetrics);

            // BTN ETL clicked action
            btn_etl.Click += (sender, e) => {
                // Permission is checked again at tap time because it may have been denied at
                // startup. When it is missing, the tap only triggers the request, and the user
                // must tap again once it is granted.
                if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.WriteExternalStorage) != Permission.Granted) {
                    // can not access external storage 
                    RequestWriteStoragePermission();
                } else {
                    // The indicator is shown on the UI thread before any work starts, and is
                    // dismissed only after the awaited call below has completed.
                    SharedData.Instance.showLoadingIndicatorWithMessage(this, Resources.GetText(Resource.String.loading));
                    // Set before the async call, because `checkLoginStatusAsync` and
                    // `RequestLongAsync` read this field to pick the telco name, username and
                    // token.
                    telcomName = TELCOMNAME.TELCOMNAME_ETL;

                    // The new thread only posts the lambda back to the UI thread. The login check
                    // therefore runs on the UI thread, and its HTTP call is awaited without
                    // blocking that thread.
                    new Thread(() => {
                            RunOnUiThread(async () => {
                                await btnETLClickedAsync();
                                SharedData.Instance.dismissLoadingIndicator();

                            });
                        }).Start();
                }
            };


            // BTN beeline clicked action
            btn_beeline.Click += (sender, e) => {
                // Same flow as the first carrier button, differing only in the carrier value
                // stored and the handler awaited.
                if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.WriteExternalStorage) != Permission.Granted) {
                    // can not access external storage 
                    RequestWriteStoragePermission();
                } else {
                    SharedData.Instance.showLoadingIndicatorWithMessage(this, Resources.GetText(Resource.String.loading));
                    telcomName = TELCOMNAME.TELCOMNAME_BEELINE;
                    new Thread(() => {
                        RunOnUiThread(async () => {
                            await btnBeelineClickedAsync();
                            SharedData.Instance.dismissLoadingIndicator();

                        });
                    }).Start();
                }
            };

            // BTN Unitel clicked action
            btn_unitel.Click += (sender, e) => {
                // Same flow as the first carrier button, with its own carrier value and handler.
                if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.WriteExternalStorage) != Permission.Granted) {
                    // can not access external storage 
                    RequestWriteStoragePermission();
                } else {
                    SharedData.Instance.showLoadingIndicatorWithMessage(this, Resources.GetText(Resource.String.loading));
                    telcomName = TELCOMNAME.TELCOMNAME_UNITEL;
                    new Thread(() => {
                        RunOnUiThread(async () => {
                            await btnUnitelClickedAsync();
                            SharedData.Instance.dismissLoadingIndicator();

                        });
                    }).Start();
                }
            };

            // BTN Lao Telecom clicked action
            btn_lao_telecom.Click += (sender, e) => {
                // Same flow as the first carrier button, with its own carrier value and handler.
                if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.WriteExternalStorage) != Permission.Granted) {
                    // can not access external storage 
                    RequestWriteStoragePermission();
                } else {
                    SharedData.Instance.showLoadingIndicatorWithMessage(this, Resources.GetText(Resource.String.loading));
                    telcomName = TELCOMNAME.TELCOMNAME_LAOTELCOM;
                    new Thread(() => {
                        RunOnUiThread(async () => {
                            await btnLaoTelecomClickedAsync();
                            SharedData.Instance.dismissLoadingIndicator();
                            
                        });
                    }).Start();
                }
            };

            // BTN help clicked action
            btn_help.Click += (sender, e) => {
                btnHelpClicked();
            };

            // BTN about clicked action
            btn_about.Click += (sender, e) => {
                btnAboutClicked();
            };
                
            // Asks for storage permission once at startup. The answer arrives in
            // `OnRequestPermissionsResult` under code 108, which only shows an alert on denial.
            if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.WriteExternalStorage) != Permission.Granted) {
                // can not access external storage 
                RequestWriteStoragePermission();
            }

           
            // Reloaded here so these two labels use the locale set above.
            btn_help.SetText(Resource.String.help);
            btn_about.SetText(Resource.String.about);
        }

        /// <summary>
        /// Request code 108 is the value `OnRequestPermissionsResult` matches for the storage
        /// answer. Changing it here means changing it there too.
        /// </summary>
        private void RequestWriteStoragePermission()
        {
            //Finally request permissions with the list of permissions and Id
            ActivityCompat.RequestPermissions (this, new string[] { Manifest.Permission.WriteExternalStorage }, 108);
        }

        /// <summary>
        /// Applies the language at once, then saves it so that `OnCreate`, which reads the saved
        /// value through `loadCurrentLang`, keeps it after `Recreate` rebuilds the activity. Saving
        /// must come before `Recreate`.
        /// </summary>
        private void changeLanguage(string lang)
        {
            Locale new_lang = new Locale (lang);
            Resources.Configuration.SetLocale (new_lang);
            Resources.UpdateConfiguration (Resources.Configuration, Resources.DisplayMetrics);
            SharedData.Instance.saveCurrentLang (lang);
            // refresh activity
            Recreate ();
        }

        #region BTN EVENT
        /// <summary>
        /// A false login status opens `LoginScreen` and a true one opens `ChooseFunction`. Both
        /// receive the same carrier value as an int extra. The other three carrier handlers match
        /// this one apart from the enum value.
        /// </summary>
        private async Task btnETLClickedAsync()
        {
            bool login_status = await checkLoginStatusAsync();
            if (!login_status)
            {
                var intentLogin = new Intent(this, typeof(LoginScreen));
                intentLogin.PutExtra("TelComName", (int)TELCOMNAME.TELCOMNAME_ETL);
                StartActivity(intentLogin);
            }
            else
            {
                var intentChoice = new Intent(this, typeof(ChooseFunction));
                intentChoice.PutExtra("TelComName", (int)TELCOMNAME.TELCOMNAME_ETL);
                StartActivity(intentChoice);
            }

        }

        private async Task btnBeelineClickedAsync()
        {
            bool login_status = await checkLoginStatusAsync();
            if (!login_status)
            {
                var intent = new Intent(this, typeof(LoginScreen));
                intent.PutExtra("TelComName", (int)TELCOMNAME.TELCOMNAME_BEELINE);
                StartActivity(intent);
            }
            else
            {
                var intentChoice = new Intent(this, typeof(ChooseFunction));
                intentChoice.PutExtra("TelComName", (int)TELCOMNAME.TELCOMNAME_BEELINE);
                StartActivity(intentChoice);
            }
        }

        private async Task btnUnitelClickedAsync()
        {
            bool login_status = await checkLoginStatusAsync();
            if (!login_status)
            {
                var intent = new Intent(this, typeof(LoginScreen));
                intent.PutExtra("TelComName", (int)TELCOMNAME.TELCOMNAME_UNITEL);
                StartActivity(intent);
            }
            else
            {
                var intentChoice = new Intent(this, typeof(ChooseFunction));
                intentChoice.PutExtra("TelComName", (int)TELCOMNAME.TELCOMNAME_UNITEL);
                StartActivity(intentChoice);
            }
        }

        private async Task btnLaoTelecomClickedAsync()
        {
            bool login_status = await checkLoginStatusAsync();
            if (!login_status)
            {
                var intent = new Intent(this, typeof(LoginScreen));
                intent.PutExtra("TelComName", (int)TELCOMNAME.TELCOMNAME_LAOTELCOM);
                StartActivity(intent);
            }
            else
            {
                var intentChoice = new Intent(this, typeof(ChooseFunction));
                intentChoice.PutExtra("TelComName", (int)TELCOMNAME.TELCOMNAME_LAOTELCOM);
                StartActivity(intentChoice);
            }
        }

        /// <summary>
        /// Help and about open the same `LocalWebContent` activity and differ only in the
        /// "WebContentType" int extra.
        /// </summary>
        private void btnHelpClicked()
        {
            Intent webContentActivity = new Intent(this, typeof(LocalWebContent));
            webContentActivity.PutExtra ("WebContentType", (int)LOCALWEBCONTENT_TYPE.WEB_TYPE_HELP);
            StartActivity(webContentActivity);
        }

        private void btnAboutClicked()
        {
            Intent webContentActivity = new Intent(this, typeof(LocalWebContent));
            webContentActivity.PutExtra ("WebContentType", (int)LOCALWEBCONTENT_TYPE.WEB_TYPE_ABOUT);
            StartActivity(webContentActivity);
        }

        #region REQUEST API
        /// <summary>
        /// Builds the lookup key as telco name, underscore, username. The server is asked only when
        /// a token is stored, and the result is true only when the reply has an "id" greater than
        /// zero. Missing replies, parse failures and a missing "id" all give false.
        /// </summary>
        private async Task<bool> checkLoginStatusAsync()
        {
            string telcoName = SharedData.Instance.getTelcoName(telcomName);
            String username = SharedData.Instance.getUsernameWithTelco(telcoName);
            String tokenKey = SharedData.Instance.getTokenKeyWithUsername(telcoName + "_" + username);

            // An empty token means no stored session, so false is returned without any network
            // call.
            if (tokenKey.Length == 0)
            {
                return false;
            }

            var api_link = string.Format("{0}{1}", SharedData.server_link, SharedData.api_login_status);
            // `RequestLongAsync` returns null for any network or parse failure, which the else
            // branch below turns into false.
            JToken responseJson = await RequestLongAsync(api_link);
            bool login_status = false;
            if (responseJson != null)
            {
                // The Newtonsoft token is turned into an Org.Json object by round-tripping through
                // its string form, so that `Has` and `GetInt` can be used.
                JSONObject responseObject = new JSONObject(responseJson.ToString());
                if(responseObject != null)
                {
                    if (responseObject.Has("id"))
                    {
                        int dealer_id = responseObject.GetInt("id");

                        if (dealer_id > 0)
                        {
                            // The old dealer id is cleared before the new one is saved under the
                            // same combined key. For example, with an id of 42 the stored value
                            // becomes 42 and the result is true.
                            SharedData.Instance.clearDealerId(telcoName + "_" + username);
                            SharedData.Instance.saveDealerId(dealer_id, telcoName + "_" + username);
                            login_status = true;
                        }
                        else
                        {
                            // An id of zero or less clears any dealer id saved by an earlier
                            // check, so no stale id stays stored after a failed check.
                            SharedData.Instance.clearDealerId(telcoName + "_" + username);
                            login_status = false;
                        }
                    } else
                    {
                        login_status = false;
                    }

                }
                else
                {
                    login_status = false;
                }
                
            }
            else
            {
                login_status = false;
            }

            return login_status;

        }
        #endregion
        #endregion
        #region UTILITY
        /// <summary>
        /// Camera path: without the camera permission it requests it under code 128, and
        /// `OnRequestPermissionsResult` then opens the camera itself if the permission is granted.
        /// With the permission it opens `CustomCamera` directly, passing the current carrier.
        /// </summary>
        private void startCamera()
        {
            //Check if camera permission has been granted
            if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.Camera) != Permission.Granted) {
                //Camera permission has not been granted.
                RequestCameraPermission();
            } else {
                //Camera permission has been granted, continue on with taking the photos.
                Intent cameraActivity = new Intent (this, typeof(CustomCamera));
                cameraActivity.PutExtra ("TelComName", (int)telcomName); 
                StartActivity (cameraActivity);
            }
        }

      
        /// <summary>
        /// Sends a POST with no body. The stored token and telco name go in the "access_token" and
        /// "telco" headers, and both are derived the same way as in `checkLoginStatusAsync`. The
        /// result is the parsed JSON object, or null on failure.
        /// </summary>
        private async Task<JToken> RequestLongAsync(string url) {
            var request = (HttpWebRequest)WebRequest.Create(new Uri(url));
            request.ContentType = "application/json";
            request.Method = "POST";

            string telcoName = SharedData.Instance.getTelcoName(telcomName);
            String username = SharedData.Instance.getUsernameWithTelco(telcoName);
            String tokenKeyCombined = string.Format("{0}_{1}", telcoName, username);
            String tokenKey = SharedData.Instance.getTokenKeyWithUsername(tokenKeyCombined);

            request.Headers.Add("access_token", tokenKey);
            request.Headers.Add("telco", telcoName);

            // `HttpWebRequest` throws a `WebException` for error status codes as well as for
            // connection failures. The outer catch closes any response attached to that exception
            // before returning null.
            try
            {

                using (var response = await request.GetResponseAsync() as HttpWebResponse)
                {
                    // The inner catch covers read and JSON parse errors in the body. Those also
                    // return null, while the `using` blocks still dispose the response.
                    try
                    {
                        using (Stream stream = response.GetResponseStream())
                        using (var reader = new StreamReader(stream))
                        {
                            return JsonConvert.DeserializeObject<JObject>(reader.ReadToEnd());
                        }
                    }
                    catch (Exception e)
                    {
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                (e as WebException)?.Response?.Close();
                return null;
            }
        }
        #endregion

        #region OVERRIDE API
        /// <summary>
        /// Code 128 answers the camera request: a grant opens `CustomCamera` and a denial shows an
        /// alert. Code 108 answers the storage request and only alerts on denial, without resuming
        /// the tap that caused it. An empty results array, as happens when the request is
        /// cancelled, counts as a denial.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode == 128)
            {
                if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                {
                    //Grant permission for camera
                    Intent cameraActivity = new Intent(this, typeof(CustomCamera));
                    cameraActivity.PutExtra("TelComName", (int)telcomName);
                    StartActivity(cameraActivity);

                }
                else
                {
                    //Not granted - show alert to user
                    showAlertWithContent(Resources.GetText(Resource.String.denyCamera));
                }
            } else if (requestCode == 108)
            {
                // check permission external storage ok
                if (grantResults.Length == 0 || grantResults[0] != Permission.Granted)
                {
                    //Not granted - show alert to user
                    showAlertWithContent(Resources.GetText(Resource.String.deny_write_external_storage));
                }
            }
        }
        #endregion

        /// <summary>
        /// Code 128 must match the camera branch in `OnRequestPermissionsResult`.
        /// </summary>
        void RequestCameraPermission()
        {
            //Finally request permissions with the list of permissions and Id
            ActivityCompat.RequestPermissions(this, new string[] { Manifest.Permission.Camera }, 128);
        }
            
        /// <summary>
        /// Shows a one-button message. The button's handler is empty because tapping an
        /// `AlertDialog` button already closes the dialog.
        /// </summary>
        private void showAlertWithContent(string content)
        {
            Android.App.AlertDialog.Builder alertDiag = new Android.App.AlertDialog.Builder(this);
            alertDiag.SetMessage(content);
            alertDiag.SetPositiveButton(Resources.GetText(Resource.String.yesButtonTitle), (senderAlert, args) =>
                {
                });
            Android.App.Dialog diag = alertDiag.Create();
            diag.Show();
        }
    }
}
