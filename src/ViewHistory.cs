/*
 * Shows the current dealer's SIM registration history fetched from the server. OnCreate sets
 * placeholder labels and the telco logo, shows a loading indicator and awaits
 * loadHistoryDataAsync. That method dismisses the indicator, turns the reply's "Sim" array into
 * SimRegDAO items in simsList, and fills the count and total labels. Only after that await does
 * OnCreate bind CustomSimpleAdapter to simsList, so the list is drawn with the loaded rows.
 * RequestLongAsync does the GET and reports network and parse failures itself, returning null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.OS;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.Json;

namespace SIMRegister
{
    [Activity(Label = "ViewHistory", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ViewHistory : Activity
    {
        private ListView simListView;
        /// <summary>
        /// Filled only by loadHistoryDataAsync; the adapter is given this same list, not a copy.
        /// </summary>
        public List<SimRegDAO> simsList = new List<SimRegDAO>();
        public TELCOMNAME telcomName;

        TextView lbNotice;
        TextView lbTotal;

        /// <summary>
        /// Declared async void so the request can be awaited inside the lifecycle method; until it
        /// finishes, the labels show their placeholders and the list is empty.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.PreviewList);
            SetTitle(Resource.String.btn_history);
            lbNotice = FindViewById<TextView>(Resource.Id.textView2);
            lbTotal = FindViewById<TextView>(Resource.Id.textView3);

            // An empty argument leaves the count slot blank; the real count is filled in after
            // loading.
            lbNotice.Text = String.Format(Resources.GetText(Resource.String.txt_listcount), "");
            lbTotal.Text = Resources.GetText(Resource.String.txt_tmp_total);

            telcomName = (TELCOMNAME)Intent.GetIntExtra("TelComName", 0);
            ImageView telcomImg = FindViewById<ImageView>(Resource.Id.viewlist_telcom_im);
            if (telcomName.Equals(TELCOMNAME.TELCOMNAME_ETL))
            {
                telcomImg.SetImageResource(Resource.Drawable.ETL_logo_2017);
            }
            else if (telcomName.Equals(TELCOMNAME.TELCOMNAME_BEELINE))
            {
                telcomImg.SetImageResource(Resource.Drawable.BEELINE_logo_2017);
            }
            else if (telcomName.Equals(TELCOMNAME.TELCOMNAME_UNITEL))
            {
                telcomImg.SetImageResource(Resource.Drawable.Unitel_logo_2017);
            }
            else if (telcomName.Equals(TELCOMNAME.TELCOMNAME_LAOTELCOM))
            {
                telcomImg.SetImageResource(Resource.Drawable.Laotelecom_logo_2017);
            }

            // The indicator is dismissed inside loadHistoryDataAsync right after the request
            // returns, on success and failure alike.
            SharedData.Instance.showLoadingIndicatorWithMessage(this, Resources.GetText(Resource.String.loading_viewlist));
            await loadHistoryDataAsync();


            // Binding after the load means the adapter sees the full list when it is created and
            // needs no change notification.
            simListView = FindViewById<ListView>(Resource.Id.viewlist_listview);
            simListView.Adapter = new CustomSimpleAdapter(this, simsList);
        }

        /// <summary>
        /// Maps the reply into simsList and the two labels. A null reply, whose alert was already
        /// shown, leaves the list empty and shows the empty-history text with a total of 0.
        /// </summary>
        private async Task loadHistoryDataAsync()
        {
            string urlHistory = String.Format("{0}{1}", SharedData.server_link, SharedData.api_history);
            var jsonObj = await RequestLongAsync(urlHistory);
            SharedData.Instance.dismissLoadingIndicator();
            int totalcount = 0;
            if (jsonObj != null)
            {
                // Converted through its JSON text so that the fields below are read with the
                // Android JSON API.
                JSONObject jsObj = new JSONObject(jsonObj.ToString());

                if (jsObj != null)
                {
                    lbNotice.Text = String.Format(Resources.GetText(Resource.String.txt_listcount), "");
                    if (jsObj.Has("Sim"))
                    {
                        JSONArray array = jsObj.GetJSONArray("Sim");
                        string listcount = "";
                        // The count slot gets the number plus a trailing space, so 3 entries give
                        // "3 ". An empty array leaves the slot empty, which matches the
                        // placeholder.
                        if (array.Length() > 0)
                        {
                            listcount = String.Format("{0} ", array.Length());
                        }
                        string txtCountList = String.Format(Resources.GetText(Resource.String.txt_listcount), listcount);
                        lbNotice.Text = txtCountList;

                        for (int i = 0; i < array.Length(); i++)
                        {
                            JSONObject json_data = array.GetJSONObject(i);
                            SimRegDAO item = new SimRegDAO();

                            // Each key is optional; a missing key leaves that SimRegDAO field
                            // unset, and the row is still added.
                            if (json_data.Has("lastname"))
                            {
                                item.surname = json_data.GetString("lastname");
                            }

                            if (json_data.Has("firstname"))
                            {
                                item.firstname = json_data.GetString("firstname");
                            }


                            if (json_data.Has("msisdn"))
                            {
                                item.simid = json_data.GetString("msisdn");
                            }

                            if (json_data.Has("create_time"))
                            {
                                item.server_create_time = json_data.GetString("create_time");
                            }
                            simsList.Add(item);

                        }
                    }
                    // Total is read separately from the array length. A reply with 100 entries and
                    // Total 250 shows 100 in the count and 250 in the total label; without the
                    // key, the total shows 0.
                    if (jsObj.Has("Total"))
                    {
                        totalcount = jsObj.GetInt("Total");
                    }
                    lbTotal.Text = String.Format("{0}: {1}", Resources.GetText(Resource.String.txt_tmp_total), totalcount);
                }
                else
                {
                    lbNotice.Text = Resources.GetText(Resource.String.txt_viewhistorynull);
                    lbTotal.Text = String.Format("{0}: {1}", Resources.GetText(Resource.String.txt_tmp_total), totalcount);
                }
            }
            else
            {
                lbNotice.Text = Resources.GetText(Resource.String.txt_viewhistorynull);
                lbTotal.Text = String.Format("{0}: {1}", Resources.GetText(Resource.String.txt_tmp_total), totalcount);
            }

        }
        /// <summary>
        /// Sends a GET with the token and a page size of 100 as headers. On a WebException or a
        /// reply that is not a JSON object it shows an alert and returns null.
        /// </summary>
        private async Task<JToken> RequestLongAsync(string url)
        {
            var request = (HttpWebRequest)
                WebRequest.Create(new System.Uri(url));

            // necessary if yer sending an JSON object
            request.ContentType = "application/json";
            request.Method = "GET";

            //parameter for api
            string telcoName = SharedData.Instance.getTelcoName(telcomName);
            string usernameWithTelco = SharedData.Instance.getUsernameWithTelco(telcoName);
            string dealerID = String.Format("{0}_{1}", telcoName, usernameWithTelco);
            // The token is looked up by the same underscore-joined dealer ID used on the other
            // screens.
            string token = SharedData.Instance.getTokenKeyWithUsername(dealerID);
            request.Headers.Add("access_token", token);
            request.Headers.Add("limit", "100");
            try
            {
                // Error status codes surface as WebException and reach the second catch along with
                // network failures.
                using (WebResponse response = await request.GetResponseAsync())
                {
                    // Stream result for response .. which is Json
                    using (Stream stream = response.GetResponseStream())
                    using (var sr = new StreamReader(stream))
                    {
                        var content = sr.ReadToEnd();
                        // A body that is not a JSON object throws JsonException, which is handled
                        // below.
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
                // Closes the error response, if any, so that its connection is released.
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
        /// One-button alert; the empty handler means OK only dismisses it.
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

    /// <summary>
    /// Feeds SimRegDAO items to a ListView. It keeps the caller's list by reference, so Count and
    /// the rows always read the list's current contents.
    /// </summary>
    public class CustomSimpleAdapter : BaseAdapter<SimRegDAO>
    {

        private List<SimRegDAO> data;
        private Activity activity;
        public CustomSimpleAdapter(Activity activity, List<SimRegDAO> data)
        {
            this.activity = activity;
            this.data = data;
        }

        public override SimRegDAO this[int position]
        {
            get
            {
                return data[position];
            }
        }

        public override int Count
        {
            get
            {
                return data.Count();
            }
        }

        public override long GetItemId(int position)
        {
            return data[position].id;
        }

        /// <summary>
        /// Reuses the recycled row when the ListView passes one in and inflates a new row
        /// otherwise. Every call rewrites all three text views, so a reused row keeps no values
        /// from its earlier item.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Get the current row.
            View row = convertView;

            // If the row is null then inflate the layout.
            if (row == null)
            {
                row = activity.LayoutInflater.Inflate(Resource.Layout.CustomSimRow, null);
            }

            // Get the SIM object for the specified position.
            SimRegDAO simObj = data[position];

            // Put the data into the respective control.
            TextView txtSIM = row.FindViewById<TextView>(Resource.Id.txtSim);
            txtSIM.Text = simObj.simid;

            TextView txtName = row.FindViewById<TextView>(Resource.Id.txtName);
            // A missing part becomes empty text, so a first name "A" with no surname shows "A ".
            txtName.Text = simObj.firstname + " " + simObj.surname;

            TextView txtTime = row.FindViewById<TextView>(Resource.Id.txtTime);
            txtTime.Text = simObj.server_create_time;

            return row;
        }
    }
}
