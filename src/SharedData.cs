/*
 * A process-wide singleton holding app configuration and helpers shared by the activities. It
 * provides the API endpoint strings and shared-preference storage for the language, the PIN,
 * per-telco usernames and dealer ids. Upload tokens are kept in the Xamarin.Auth account store. It
 * also holds one progress dialog and provides network-type detection, telco short names, file
 * cleanup and Unix timestamp conversion. Activities use its public fields (selectedSIM,
 * retakeImagePath, idType, isOldSim) to pass state to each other instead of intents. Its
 * constructor reads Application.Context, so the application context must exist when Instance is
 * first used.
 */
using System;
using Android.Content;
using Android.App;
using Android.Widget;
using Android.Locations;
using Android.Net;
using System.Collections.Generic;
using Android.Runtime;
using System.Linq;
using Java.IO;
using Android.Provider;
using Android.Preferences;
using Xamarin.Auth;

namespace SIMRegister
{
    public class SharedData
    {
        /// <summary>
        /// The base URL; the api_ names below are appended to it, as UploadPhotosAsync does with
        /// api_upload.
        /// </summary>
        public static String server_link = "https://203.0.113.10:6789/simregister/api/";
        public static String api_login = "login";
        public static String api_upload = "Sim";
        public static String api_check_exist = "Sim/checkExist";
        public static String api_login_status = "check_auth";
        public static String api_history = "Sim/getHistory";
        public static String api_change_pass = "updatepass";

        /// <summary>
        /// Only one progress dialog is tracked at a time; each call to
        /// showLoadingIndicatorWithMessage replaces this reference.
        /// </summary>
        ProgressDialog progress;
        NetworkInfo networkInfo;
        ConnectivityManager connectivityManager;

        ISharedPreferences mSharedPrefs;
        /// <summary>
        /// A single editor is reused for every write. saveCurrentLang uses Apply, which writes
        /// asynchronously; the other writes use Commit, which writes synchronously.
        /// </summary>
        ISharedPreferencesEditor mPrefsEditor;

        public String retakeImagePath = "";

        public SimRegDAO selectedSIM;

        static SharedData instance;

        public static String LANG_LAOS = "lo";
        public static String LANG_ENG = "en";

        /// <summary>
        /// Created lazily on first access and then reused for the life of the process.
        /// </summary>
        public static SharedData Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SharedData();
                }

                return instance;
            }
        }

        public static String ETL_PREFIX = "020 2xxx xxxx / 030 2xxx xxx";
        public static String UNITEL_PREFIX = "020 9xxx xxxx / 030 9xxx xxx";
        public static String BEELINE_PREFIX = "020 7xxx xxxx / 030 7xxx xxx";
        public static String LAOTELECOM_PREFIX = "020 5xxx xxxx / 030 5xxx xxx";

        public ID_TYPE idType;

        public bool isOldSim;

        public SharedData()
        {
            mSharedPrefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
            mPrefsEditor = mSharedPrefs.Edit();

            connectivityManager = (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);
            networkInfo = connectivityManager.ActiveNetworkInfo;
        }

        public void saveCurrentLang (String lang) {
            mPrefsEditor.PutString("currentlang", lang);
            mPrefsEditor.Apply();
        }

        public String loadCurrentLang() {
            // Returns the Lao language code when no language has been saved.
            return mSharedPrefs.GetString ("currentlang", LANG_LAOS);
        }

        //--------------------------------------------------start access key functions
        public void saveAccessKey(String key) {
            // This is the same preference key getAccessKey reads. The PIN is stored as given.
            mPrefsEditor.PutString ("qkhjnvbnvbnLKLJLertyuiopADFGJKLG", key);
            mPrefsEditor.Commit();
        }

        public String getAccessKey() {
            // Returns "" when no PIN is saved, which PinEntry treats as create mode.
            return mSharedPrefs.GetString ("qkhjnvbnvbnLKLJLertyuiopADFGJKLG", "");
        }
        //--------------------------------------------------end section


        //--------------------------------------------------start saved username
        public void saveUsername(String name, String telco) {
            // The telco short name itself is the preference key, so each telco holds one username.
            mPrefsEditor.PutString (telco, name);
            mPrefsEditor.Commit();
        }

        public String getUsernameWithTelco(String telco) {
            return mSharedPrefs.GetString (telco, "");
        }

        public void clearUsernameWithTelco(String telco) {
            mPrefsEditor.Remove (telco);
            mPrefsEditor.Commit();
        }
        //--------------------------------------------------end section

        //--------------------------------------------------start saved dealerid
        public void saveDealerId(int did, String key) {
            mPrefsEditor.PutInt (key, did);
            mPrefsEditor.Commit();
        }

        public int getDealerId(String key) {
            // Returns 0 when no dealer id is stored under the key.
            return mSharedPrefs.GetInt (key, 0);
        }

        public void clearDealerId(String name) {
            mPrefsEditor.Remove (name);
            mPrefsEditor.Commit();
        }

        /// <summary>
        /// Maps the enum to the short code used in preference keys, database keys and folder names.
        /// A value with no mapping yields "".
        /// </summary>
        public String getTelcoName(TELCOMNAME telco) {

            String telcoName = "";
            if (telco.Equals(TELCOMNAME.TELCOMNAME_ETL)) {
                telcoName = "etl";
            } else if (telco.Equals(TELCOMNAME.TELCOMNAME_BEELINE)) {
                telcoName = "beeline";
            } else if (telco.Equals(TELCOMNAME.TELCOMNAME_UNITEL)) {
                telcoName = "unitel";
            } else if (telco.Equals(TELCOMNAME.TELCOMNAME_LAOTELCOM)) {
                telcoName = "ltc";
            }

            return telcoName;
        }

        // With Xamarin.Auth
        public void saveTokenKey(String userName, String token) {
            // Nothing is saved unless both values are non-empty. Each token is stored as the
            // "Token" property of an account named after the user, under the service "RegSim".
            if (userName != null && !String.IsNullOrEmpty (userName) && token != null && !String.IsNullOrEmpty(token)) {
                Account account = new Account {
                    Username = userName
                };
                account.Properties.Add ("Token", token);
                AccountStore.Create(Application.Context).Save(account, "RegSim");
            }
        }

        public String getTokenKeyWithUsername(String userName) {
            // Returns the token of the first "RegSim" account whose username matches exactly, or
            // "" when none matches.
            if (AccountStore.Create(Application.Context).FindAccountsForService("RegSim").Count () > 0) {
                IEnumerable<Account> accounts = AccountStore.Create(Application.Context).FindAccountsForService("RegSim");
                foreach (Account account in accounts) {
                    if (account != null && account.Username != null && account.Username.Equals (userName)) {
                        return account.Properties["Token"];
                    }
                }
            
            }

            return "";
        }

        public void deleteTokenKey(String userName) {
            IEnumerable<Account> accounts = AccountStore.Create(Application.Context).FindAccountsForService("RegSim");
            foreach (Account account in accounts) {
                if (account != null && account.Username != null && account.Username.Equals (userName)) {
                    // Only the first matching account is deleted.
                    AccountStore.Create(Application.Context).Delete (account, "RegSim");
                    break;
                }
            }
        }
        //--------------------------------------------------end section

        //--------------------for loading indicator
        public void showLoadingIndicatorWithMessage(Context context, String message) {
            // Shows a non-cancelable spinner, with "..." appended to the message; for example,
            // "Uploading" is shown as "Uploading...".
            progress = new ProgressDialog(context);
            progress.Indeterminate = true;
            progress.SetProgressStyle (ProgressDialogStyle.Spinner);
            progress.SetMessage(String.Format("{0}...", message));
            progress.SetCancelable(false);
            progress.Show ();
        }

        public void updateProgressMessage(String message) {
            // Does nothing when no dialog exists or it is no longer showing.
            if (progress != null && progress.IsShowing) {
                progress.SetMessage(String.Format("{0}...", message));
            }
        }

        public void dismissLoadingIndicator() {
            if (progress != null && progress.IsShowing) {
                progress.Dismiss ();
            }
        }

        public void removeAllTrashFileOfTelco(TELCOMNAME telco) {
            // The folder is <app external files dir>/SIMRegister/<telco short name>/<username for
            // that telco>. Only its direct children are deleted, and the folder itself is kept.
            File telcoFolder = new File (Application.Context.GetExternalFilesDir (null), "SIMRegister");

            String telCoName = SharedData.Instance.getTelcoName (telco); 
            telcoFolder = new File (telcoFolder, telCoName);
            String userNameOfTelco = SharedData.Instance.getUsernameWithTelco (telCoName);
            telcoFolder = new File (telcoFolder, userNameOfTelco);
            if (telcoFolder.IsDirectory) {
                string[] children = telcoFolder.List();
                for (int i = 0; i < children.Length; i++)
                {
                    new File(telcoFolder, children[i]).Delete();
                }
            }
        }

        public NETWORK_TYPE checkWifiConnection() {
            // The active network is queried fresh on each call rather than reusing the value read
            // in the constructor.
            connectivityManager = (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);
            networkInfo = connectivityManager.ActiveNetworkInfo;

            NETWORK_TYPE networkType = NETWORK_TYPE.NETWORK_LOST;
            if (networkInfo == null){
                networkType = NETWORK_TYPE.NETWORK_LOST;
            }  else if (networkInfo.Type == ConnectivityType.Wifi) {
                networkType = NETWORK_TYPE.NETWORK_WIFI;
            }  else if (networkInfo.Type == ConnectivityType.Mobile) {
                networkType = NETWORK_TYPE.NETWORK_CELL;
            } else {
                networkType = NETWORK_TYPE.NETWORK_LOST;
            }
            return  networkType;
        }

        //--------------------for timezone
        public long getCurrentTimestamp() {
            DateTime currentTime = DateTime.Now;
            // The cast drops fractional seconds.
            long unixTime = (long) ToUnixTimeStamp (currentTime);
            return unixTime; 
        }

        public double ToUnixTimeStamp(DateTime dtime){
            // The epoch is treated as UTC and shifted to local time, so subtracting it from a
            // local time such as DateTime.Now gives seconds since the Unix epoch.
            return (dtime-new DateTime(1970,1,1,0,0,0).ToLocalTime()).TotalSeconds; }
        public DateTime FromUnixTimeStamp(long unixTimeStamp){
            // This is the reverse conversion. The seconds are added to the epoch, which is treated
            // as UTC, and the result is converted to local time; for example, 3600 gives 01:00 UTC
            // on the epoch day, shown in the device's zone.
            DateTime mydate=new DateTime(1970,1,1,0,0,0);
            mydate=mydate.AddSeconds(unixTimeStamp);
            return mydate.ToLocalTime();
        }

    }
}
