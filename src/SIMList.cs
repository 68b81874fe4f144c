/*
 * Lists the SIM registrations stored locally for the current telco and dealer, and uploads the
 * ones the user checks. The telco arrives as the int extra "TelComName". Its short name and the
 * stored username for it form a "telco_username" key, which is used for database lookups and for
 * the upload token. The list is reloaded on every resume, and the activity closes when no records
 * remain. Submitting first checks connectivity and asks for confirmation on mobile data. Checked
 * records are then uploaded one at a time, each on a background thread. After a success the record
 * and its images are deleted and the next upload starts from the UI thread. The first failure
 * stops the chain and closes the activity.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using Android.Graphics;
using System.Collections.Generic;
using Android.Views;
using Xamarin.Auth;

namespace SIMRegister
{
    [Activity (Label = "SIM List", ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait)]
    public class SIMList : Activity
    {
        /// <summary>
        /// This list is shared with CheckBoxAdapter, whose listener reads it through the activity
        /// and sets isChecked on its records. The submit code reads those flags.
        /// </summary>
        public List<SimRegDAO> simsList = new List<SimRegDAO>();
        ListView simListView;

        /// <summary>
        /// Read from the intent in OnCreate and reused for every later key lookup, including inside
        /// UploadPhotosAsync.
        /// </summary>
        public TELCOMNAME telcomName;

        protected override void OnCreate (Bundle savedInstanceState)
        {
            base.OnCreate (savedInstanceState);

            // Create your application here
            SetContentView(Resource.Layout.SimList);
            this.SetTitle (Resource.String.app_name);

            // When the extra is missing, 0 is cast to the enum.
            telcomName = (TELCOMNAME)(this.Intent.GetIntExtra ("TelComName", 0));

            var imageLogo = FindViewById<ImageView> (Resource.Id.imageLogoTelco);
            // A telco value that matches none of these branches leaves the logo image unchanged.
            if (telcomName.Equals(TELCOMNAME.TELCOMNAME_ETL)) {
                imageLogo.SetImageResource (Resource.Drawable.logo_etl);
            } else if (telcomName.Equals(TELCOMNAME.TELCOMNAME_BEELINE)) {
                imageLogo.SetImageResource (Resource.Drawable.logo_beeline);
            } else if (telcomName.Equals(TELCOMNAME.TELCOMNAME_UNITEL)) {
                imageLogo.SetImageResource (Resource.Drawable.logo_unitel);
            } else if (telcomName.Equals(TELCOMNAME.TELCOMNAME_LAOTELCOM)) {
                imageLogo.SetImageResource (Resource.Drawable.logo_laotelecom);
            }

            var button = this.FindViewById<Button> (Resource.Id.btnSubmitList);
            button.Click += (object sender, EventArgs e) => {
                // No network shows an alert only. Mobile data asks for confirmation before
                // uploading. Wi-Fi uploads at once.
                NETWORK_TYPE networkType = SharedData.Instance.checkWifiConnection();
                if (networkType == NETWORK_TYPE.NETWORK_LOST) {
                    showAlertWithContent(this.Resources.GetText(Resource.String.multiple_upload_no_wifi_message));
                } else if (networkType == NETWORK_TYPE.NETWORK_CELL) {
                    var builder = new AlertDialog.Builder(this);
                    builder.SetMessage(this.Resources.GetText(Resource.String.multiple_upload_wifi_message));

                    builder.SetPositiveButton(this.Resources.GetText(Resource.String.OKButtonTitle), (senderAlert, args) => {
                        this.btnSubmitListClicked();
                    });

                    builder.SetNegativeButton(this.Resources.GetText(Resource.String.CancelButtonTitle), (senderAlert, args) => {
                    });
                    Dialog dialog = builder.Create();
                    dialog.Show();

                } else if (networkType == NETWORK_TYPE.NETWORK_WIFI) {
                    this.btnSubmitListClicked ();
                }
            };
            button.SetText (Resource.String.Submit_now);
            // The button starts disabled; the adapter's listener enables it once any box is
            // checked.
            button.Enabled = false;

           
			String telCoName = SharedData.Instance.getTelcoName (telcomName); 
            String userName = SharedData.Instance.getUsernameWithTelco (telCoName);
            // For example, short name "abc" and username "dealer1" give the key "abc_dealer1".
            String simRegKey = String.Format ("{0}_{1}", telCoName, userName);

            // OnResume runs right after OnCreate and clears and reloads this list, so this first
            // load is replaced.
            simsList.AddRange (SqliteHelper.Instance.getAllSimInfosOfDealer (simRegKey));

			simListView = FindViewById<ListView> (Resource.Id.simListView);
            simListView.Adapter = new CheckBoxAdapter (this, simsList);
            // Tapping the row itself opens InputSimData. The telco is passed as an int extra, and
            // the record is handed over through the SharedData singleton rather than the intent.
            simListView.ItemClick += (object sender, AdapterView.ItemClickEventArgs e) => {
                SimRegDAO simData = simsList[e.Position];
                System.Console.WriteLine(simData.simid);

                Intent intent = new Intent(this, typeof (InputSimData));
                intent.PutExtra("TelComName", (int)this.telcomName);
                SharedData.Instance.selectedSIM = simData;
                StartActivity(intent);
            };
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Reloading from the database drops any check states set on the previous records. A
            // fresh adapter is built so the rows rebind to the new objects.
            this.simsList.Clear();

            String telCoName = SharedData.Instance.getTelcoName(telcomName);
            String userName = SharedData.Instance.getUsernameWithTelco (telCoName);
            String simRegKey = String.Format ("{0}_{1}", telCoName, userName);

            List<SimRegDAO> infos = SqliteHelper.Instance.getAllSimInfosOfDealer(simRegKey);
            // An empty result closes the activity instead of showing an empty list.
            if (infos.Count > 0) {
                this.simsList.AddRange (infos);
                this.simListView.Adapter = new CheckBoxAdapter (this, this.simsList);
            }
            else
                this.Finish();
        }

        void btnSubmitListClicked() {
            SharedData.Instance.showLoadingIndicatorWithMessage (this, this.Resources.GetText (Resource.String.multiple_uploading_message));

            // numberChecked always equals the size of simsListToBeUploaded and is passed as the
            // total.
            int numberChecked = 0;
            List<SimRegDAO> simsListToBeUploaded = new List<SimRegDAO>();
            foreach (SimRegDAO simData in this.simsList) {
                if (simData.isChecked) {
                    numberChecked += 1;
                    simsListToBeUploaded.Add (simData);
                }
            }
            // Starts the upload chain at index 0. The button is enabled only when something is
            // checked, so the total is normally at least 1.
            this.uploadSimData(simsListToBeUploaded, 0, numberChecked);

        }

        /// <summary>
        /// Uploads record number order (zero-based) out of total, then continues itself from the UI
        /// callback. For example, with total 3 the progress reads .../1/3, 2/3, 3/3. After order 2
        /// succeeds, (2+1)&lt;3 is false, so informAfterUpload runs.
        /// </summary>
        void uploadSimData(List<SimRegDAO> simsList, int order, int total) {
            if (order < total) {
                SimRegDAO simData = simsList[order];

                String message = String.Format ("{0} {1}/{2}", this.Resources.GetText (Resource.String.multiple_uploading_message), order + 1, total);

                SharedData.Instance.updateProgressMessage (message);

                // The network call runs off the UI thread. Everything that touches views or starts
                // the next step is marshalled back with RunOnUiThread.
                System.Threading.Thread thread = new System.Threading.Thread(async () => {
                    String res = await UploadPhotosAsync(simData);

                    // The UI must be modify on the main thread.
                    this.RunOnUiThread(() => {
                        // A null result means the upload failed for any reason. The chain stops
                        // there: records uploaded earlier are already deleted, and the rest stay
                        // in the database.
                        if (res == null) {
                            SharedData.Instance.dismissLoadingIndicator();

                            this.showAlertWithContent(this.Resources.GetText (Resource.String.upload_ask_time_out));

                            this.Finish();
                        } else {
                            // A record is deleted only after the server accepted it, so failed
                            // records remain for a later attempt.
                            this.deleteSimData(simData);

                            if ((order + 1) < total) {
                                this.uploadSimData (simsList, order + 1, total);
                            }
                            else {
                                this.informAfterUpload();
                            }
                        }
                        
                    });
                }
                );
                thread.Start();
            }
        }

        /// <summary>
        /// Runs after the last upload succeeds. If records remain, such as unchecked ones, the list
        /// is rebuilt. Otherwise the telco's leftover files are removed and the activity closes.
        /// </summary>
        void informAfterUpload() {
            SharedData.Instance.dismissLoadingIndicator();

            Toast.MakeText(this, this.Resources.GetText (Resource.String.upload_success), ToastLength.Short).Show();

            this.simsList.Clear();

            String telCoName = SharedData.Instance.getTelcoName(telcomName);
            String userName = SharedData.Instance.getUsernameWithTelco (telCoName);
            String simRegKey = String.Format ("{0}_{1}", telCoName, userName);

            List<SimRegDAO> infos = SqliteHelper.Instance.getAllSimInfosOfDealer(simRegKey);
            if (infos.Count > 0) {
                this.simsList.AddRange (infos);
                this.simListView.Adapter = new CheckBoxAdapter (this, this.simsList); 
            }
            else {
                SharedData.Instance.removeAllTrashFileOfTelco (this.telcomName);
                this.Finish();
            }
        }

        /// <summary>
        /// Builds a multipart POST to server_link + api_upload + "/" + simid. It holds the three
        /// photos, the msisdn, the names, the source and the SIM type, with the token sent as a
        /// header. It returns the response body on a success status. It returns null on a
        /// non-success status or on any exception, such as a failed image decode, a network error
        /// or the 60-second timeout.
        /// </summary>
        public async System.Threading.Tasks.Task<String> UploadPhotosAsync(SimRegDAO simData) {

            try {
                String apiUpload = String.Format("{0}{1}/{2}", SharedData.server_link, SharedData.api_upload, simData.simid);
                using (var stream = new MemoryStream())
                using (var streamFace = new MemoryStream())
                using (var streamId = new MemoryStream()) {
                    var options = new BitmapFactory.Options();
                    // A sample size of 2 decodes each image at half width and half height, a
                    // quarter of the pixels.
                    options.InSampleSize = 2; 

                    var bitmapSim = await BitmapFactory.DecodeFileAsync(simData.imgSim, options);
                    // The SIM photo is compressed at JPEG quality 50, while the face and ID photos
                    // below use 100.
                    bitmapSim.Compress (Bitmap.CompressFormat.Jpeg, 50, stream);
                    // The bitmap is recycled as soon as its bytes are in the stream, so only one
                    // decoded image is held at a time.
                    bitmapSim.Recycle ();
                    var contentSim = new ByteArrayContent(stream.ToArray ());
                    contentSim.Headers.ContentType = MediaTypeHeaderValue.Parse ("application/octet-stream");
                    contentSim.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") {
                        Name = "sim_img",
                        FileName = System.IO.Path.GetFileName (simData.imgSim)
                    };
                    var boundary = "---8d0f01e6b3b5dafaaadaada";
                    // The same multipart body collects all parts, with this fixed boundary
                    // separating them.
                    var multipartContent = new MultipartFormDataContent(boundary);
                    multipartContent.Add(contentSim);

                    var bitmapFace = await BitmapFactory.DecodeFileAsync(simData.imgFace, options);
                    bitmapFace.Compress (Bitmap.CompressFormat.Jpeg, 100, streamFace);
                    bitmapFace.Recycle ();
                    var contentFace = new ByteArrayContent(streamFace.ToArray ());
                    contentFace.Headers.ContentType = MediaTypeHeaderValue.Parse ("application/octet-stream");
                    contentFace.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") {
                        Name = "subs_img",
                        FileName = System.IO.Path.GetFileName (simData.imgFace)
                    };
                    multipartContent.Add(contentFace);

                    var bitmapId = await BitmapFactory.DecodeFileAsync(simData.imgIdentifier, options);
                    bitmapId.Compress (Bitmap.CompressFormat.Jpeg, 100, streamId);
                    bitmapId.Recycle ();
                    var contentId = new ByteArrayContent(streamId.ToArray ());
                    contentId.Headers.ContentType = MediaTypeHeaderValue.Parse ("application/octet-stream");
                    contentId.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") {
                        Name = "id_img",
                        FileName = System.IO.Path.GetFileName (simData.imgIdentifier)
                    };
                    multipartContent.Add(contentId);
    
                    // Spaces are stripped for the msisdn field; for example, "020 1234 5678"
                    // becomes "02012345678".
                    String numberWithoutWhiteSpace = simData.simid.Replace (" ", String.Empty);
                    StringContent stringContent = new StringContent(numberWithoutWhiteSpace);
                    multipartContent.Add(stringContent, "msisdn");

					String telCoName = SharedData.Instance.getTelcoName(telcomName);
		            String userName = SharedData.Instance.getUsernameWithTelco (telCoName);
		            String simRegKey = String.Format ("{0}_{1}", telCoName, userName);

                    // The token is looked up with the same telco_username key used for the
                    // database. getTokenKeyWithUsername returns "" when none is stored.
                    String token = SharedData.Instance.getTokenKeyWithUsername (simRegKey);
                    // The token goes in as a header on the multipart content, not as a form field.
                    multipartContent.Headers.Add("access_token", token);

                    StringContent lastname = new StringContent(simData.surname);
                    multipartContent.Add(lastname, "lastname");

                    StringContent firstname = new StringContent(simData.firstname);
                    multipartContent.Add(firstname, "firstname");

                    StringContent sourceString = new StringContent("android");
                    multipartContent.Add(sourceString, "source");

                    // An isSimOld value of 0 sends "new"; any other value sends "old".
                    if (simData.isSimOld == 0) {
                        StringContent simType = new StringContent("new");
                        multipartContent.Add(simType, "sim_type");
                    } else {
                        StringContent simType = new StringContent ("old");
                        multipartContent.Add(simType, "sim_type");
                    }

                    using var httpClient = new HttpClient();
                    // A request lasting longer than 60 seconds throws, which the catch below turns
                    // into a null result.
                    httpClient.Timeout = new TimeSpan (0, 0, 60);
                    using var uploadResponse = await httpClient.PostAsync(apiUpload, multipartContent);

                    if (uploadResponse.IsSuccessStatusCode) {
                        String serverResponse = await uploadResponse.Content.ReadAsStringAsync ();
                        return serverResponse;
                    } else {
                        return null;
                    }
                }
            } catch (Exception) {
                return null;
            }
        }

        /// <summary>
        /// Shows a message with a single button, labelled with the cancel text, that only dismisses
        /// the dialog.
        /// </summary>
        void showAlertWithContent(String content) {

            var builder = new AlertDialog.Builder(this);
            builder.SetMessage(content);

            builder.SetPositiveButton(this.Resources.GetText(Resource.String.CancelButtonTitle), (senderAlert, args) => {
            });

            Dialog dialog = builder.Create();
            dialog.Show();
        }

        /// <summary>
        /// The database row is removed first, then the three image files the record points to.
        /// </summary>
        void deleteSimData(SimRegDAO simData) {
            SqliteHelper.Instance.deleteSimInfoFromDatabase(simData);
            File.Delete(simData.imgSim);
            File.Delete (simData.imgFace);
            File.Delete (simData.imgIdentifier);
        }
    }
}
