/*
 * Shows one of two HTML pages bundled in the app's assets in a WebView, chosen by the
 * "WebContentType" intent extra.
 */
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Widget;
using Android.OS;
using Android.Webkit;

namespace SIMRegister
{
    [Activity(Label = "LocalWebContent", ScreenOrientation = ScreenOrientation.Portrait)]
    public class LocalWebContent : Activity
    {
        public LOCALWEBCONTENT_TYPE webContentType;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.webview);

            webContentType = (LOCALWEBCONTENT_TYPE)Intent.GetIntExtra("WebContentType", 0);

            WebView webView = FindViewById<WebView>(Resource.Id.webview_res);
            // A missing extra reads as 0, which is WEB_TYPE_ABOUT; every value other than 0 loads
            // the help page.
            if(webContentType == LOCALWEBCONTENT_TYPE.WEB_TYPE_ABOUT)
            {
                webView.LoadUrl("file:///android_asset/simreg_about.html");
            }else{
                webView.LoadUrl("file:///android_asset/simreg_help.html");
            }
        }
    }
}
