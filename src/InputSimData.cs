/*
 * Provides an Android activity where a dealer enters a subscriber's surname, first name and phone
 * number next to three photos (SIM, face, identifier). The data comes either from a stored record
 * in SharedData.Instance.selectedSIM or from file paths passed in the launching intent. For new
 * registrations, tapping a photo starts CustomCamera for a retake, and OnResume swaps the returned
 * path in through the shared retakeImagePath. Worker threads decode the photos into the image
 * views and run text recognition on the SIM photo to fill the phone field. Submit validates the
 * form, asks the server whether the number is already registered, then uploads a multipart form on
 * a worker thread; Save writes the record to SQLite through SqliteHelper, and Delete removes the
 * record or the loose photo files.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Gms.Vision.Texts;
using Android.Gms.Vision;
using Java.Nio;
using Java.IO;
using Android.Graphics;
using System.IO;
using System.IO.Compression;
using static Android.Gms.Vision.Texts.TextRecognizer;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using System.Linq;
using System.Net.Http.Headers;
using Newtonsoft.Json;


namespace SIMRegister
{
    /// <summary>
    /// Form state lives in instance fields that the UI thread and the worker threads started here
    /// both use: the three photo paths, the decoded bitmaps, and the camera type and retake flag
    /// set before CustomCamera starts.
    /// </summary>
    [Activity(Label = "InputSimData" , ScreenOrientation = ScreenOrientation.Portrait)]
    public class InputSimData : Activity
    {
        /// <summary>
        /// The operator picked on the previous screen. It selects the logo, the phone hint, the
        /// prefix in the wrong-format message and the verify rule, and it is passed on to
        /// CustomCamera as an int. A value outside the four handled cases sets no logo or hint, and
        /// it makes verifyPhoneNumber return false with the phone field emptied.
        /// </summary>
        public TELCOMNAME telcomName;
        /// <summary>
        /// When true, Save, Delete and Submit are hidden, so the screen only displays the data.
        /// </summary>
        public bool isViewDetail;
        private EditText editSurName, editFirstName , editPhonenumber;
        private ImageView imgSIMView, imgFaceView, imgIdentifierView;
        /// <summary>
        /// Decoded at half resolution by loadPhotosIntoImageViews on a worker thread and then
        /// handed to the views on the UI thread. Each reload replaces a bitmap only when its file
        /// exists, so a missing file keeps whatever bitmap was decoded before.
        /// </summary>
        private Bitmap mySIMBitmap, myFaceBitmap, myIDBitmap;
        /// <summary>
        /// camType and isRetake are set together in the photo dialogs just before CustomCamera
        /// starts. OnResume reads both to decide which path to replace.
        /// </summary>
        private CAMERA_TYPE camType;
        private bool isRetake;

        /// <summary>
        /// Absolute paths of the three photo files. OnCreate first takes them from the intent
        /// extras, then overwrites them from the selected stored record if there is one. Retakes
        /// and deletes work on whatever these fields hold at that moment.
        /// </summary>
        public string imgSimPath = "";
        public string imgFacePath = "";
        public string imgIdentifierPath = "";
   
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.InputSimData);

            // The extra is stored as an int and cast back to the enum; when the extra is missing,
            // the default 0 maps to whichever TELCOMNAME member has that value.
            telcomName = (TELCOMNAME)Intent.GetIntExtra("TelComName", 0);
            isViewDetail = Intent.GetBooleanExtra("IsViewDetai", false);

            // Only the four known operators get a logo; any other value leaves the layout's
            // default image.
            var imgTelco = FindViewById<ImageView>(Resource.Id.imgTelco);
            if (telcomName.Equals(TELCOMNAME.TELCOMNAME_ETL))
            {
                imgTelco.SetImageResource(Resource.Drawable.etl_circle);
            }
            else if (telcomName.Equals(TELCOMNAME.TELCOMNAME_BEELINE))
            {
                imgTelco.SetImageResource(Resource.Drawable.beeline_circle);
            }
            else if (telcomName.Equals(TELCOMNAME.TELCOMNAME_UNITEL))
            {
                imgTelco.SetImageResource(Resource.Drawable.unitel_circle);
            }
            else if (telcomName.Equals(TELCOMNAME.TELCOMNAME_LAOTELCOM))
            {
                imgTelco.SetImageResource(Resource.Drawable.lao_telecom_circle);
            }

            var txtPhone = FindViewById<TextView>(Resource.Id.txtPhone);
            txtPhone.Text = this.Resources.GetText(Resource.String.phone_number);

            // These are the paths of a new registration; when a stored record is selected, the
            // block further down replaces them with the record's own paths.
            imgSimPath = Intent.GetStringExtra("ImgSimPath");
            imgFacePath = Intent.GetStringExtra("ImgFacePath");
            imgIdentifierPath = Intent.GetStringExtra("ImgIdentifierPath");

            editSurName = FindViewById<EditText>(Resource.Id.editSurName);
            editFirstName = FindViewById<EditText>(Resource.Id.editFirstName);
            editPhonenumber = FindViewById<EditText>(Resource.Id.editPhonenumber);

            imgSIMView = FindViewById<ImageView>(Resource.Id.imgSIMView);
            imgFaceView = FindViewById<ImageView>(Resource.Id.imgFaceView);
            imgIdentifierView = FindViewById<ImageView>(Resource.Id.imgIdentifierView);

           // Retake handlers are attached only for a new registration, so a stored record's photos
           // cannot be retaken from this screen. The three handlers differ only in their hint
           // message and camera type.
           if (SharedData.Instance.selectedSIM == null)
            {
                imgSIMView.Click += (sender, e) =>
                {
                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    alert.SetMessage(this.Resources.GetText(Resource.String.move_camera_away));

                    // isRetake and camType must be set before StartActivity, because OnResume runs
                    // when the camera activity returns and uses them to know which of the three
                    // paths to replace.
                    alert.SetPositiveButton(this.Resources.GetText(Resource.String.OK), (senderAlert, args) => {
                        isRetake = true;
                        camType = CAMERA_TYPE.CAMERA_SIM;
                        Intent intent = new Intent(this, typeof(CustomCamera));
                        intent.PutExtra("TelComName", (int)telcomName);
                        intent.PutExtra("IsRetake", isRetake);
                        intent.PutExtra("CamType", (int)camType);
                        this.StartActivity(intent);
                    });

                    // Cancel only dismisses the dialog; the flags stay as they were, so nothing
                    // happens on resume.
                    alert.SetNegativeButton(this.Resources.GetText(Resource.String.Cancel), (senderAlert, args) => {
                    });

                    Dialog dialog = alert.Create();
                    dialog.Show();
                };
                // Same flow as the SIM photo, but it marks the face photo as the one to replace.
                imgFaceView.Click += (sender, e) =>
                {
                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    alert.SetMessage(this.Resources.GetText(Resource.String.focus_on_user_face));

                    alert.SetPositiveButton(this.Resources.GetText(Resource.String.OK), (senderAlert, args) => {
                        isRetake = true;
                        camType = CAMERA_TYPE.CAMERA_FACE;
                        Intent intent = new Intent(this, typeof(CustomCamera));
                        intent.PutExtra("TelComName", (int)telcomName);
                        intent.PutExtra("IsRetake", isRetake);
                        intent.PutExtra("CamType", (int)camType);
                        this.StartActivity(intent);
                    });

                    alert.SetNegativeButton(this.Resources.GetText(Resource.String.Cancel), (senderAlert, args) => {
                    });

                    Dialog dialog = alert.Create();
                    dialog.Show();
                };

                // Same flow again, this time for the identifier photo.
                imgIdentifierView.Click += (sender, e) =>
                {
                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    alert.SetMessage(this.Resources.GetText(Resource.String.focus_on_identifier));

                    alert.SetPositiveButton(this.Resources.GetText(Resource.String.OK), (senderAlert, args) => {
                        isRetake = true;
                        camType = CAMERA_TYPE.CAMERA_IDENTIFIER;
                        Intent intent = new Intent(this, typeof(CustomCamera));
                        intent.PutExtra("TelComName", (int)telcomName);
                        intent.PutExtra("IsRetake", isRetake);
                        intent.PutExtra("CamType", (int)camType);
                        this.StartActivity(intent);
                    });

                    alert.SetNegativeButton(this.Resources.GetText(Resource.String.Cancel), (senderAlert, args) => {
                    });

                    Dialog dialog = alert.Create();
                    dialog.Show();
                };
            }
            var btnSubmit = FindViewById<Button>(Resource.Id.btnSubmit);
            var btnSave = FindViewById<Button>(Resource.Id.btnSave);
            var btnDelete = FindViewById<Button>(Resource.Id.btnDelete);

            // The connection type is checked before any validation. With no network, the user only
            // sees an alert. On cellular data, the user chooses between saving locally and
            // submitting anyway. On Wi-Fi, submission starts at once. A result matching none of
            // the three NETWORK_TYPE cases does nothing.
            btnSubmit.Click += async (sender, e) =>
            {
                if (SharedData.Instance.checkWifiConnection() == NETWORK_TYPE.NETWORK_LOST)
                {
                    showAlertWithContent(this.Resources.GetText(Resource.String.no_mobile_wifi_connection));
                    return;
                }
                else if (SharedData.Instance.checkWifiConnection() == NETWORK_TYPE.NETWORK_CELL)
                {
                    // The Cancel choice is neutral, so the dialog closes without saving or
                    // sending.
                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    alert.SetMessage(this.Resources.GetText(Resource.String.cellualr_data_warning));

                    alert.SetNeutralButton(this.Resources.GetText(Resource.String.Cancel), (senderAlert, args) => {
                    });

                    alert.SetPositiveButton(this.Resources.GetText(Resource.String.Save_later), (senderAlert, args) => {
                        // idType is reset to ID_IDENTIFICATION before either choice runs,
                        // whichever path the user picks.
                        SharedData.Instance.idType = ID_TYPE.ID_IDENTIFICATION;
                        btnSaveClicked();
                    });

                    alert.SetNegativeButton(this.Resources.GetText(Resource.String.Submit_now), async (senderAlert, args) => {
                        SharedData.Instance.idType = ID_TYPE.ID_IDENTIFICATION;
                        await btnSubmitClickedAsync();
                    });

                    Dialog dialog = alert.Create();
                    dialog.Show();
                }
                else if (SharedData.Instance.checkWifiConnection() == NETWORK_TYPE.NETWORK_WIFI)
                {
                    // On Wi-Fi there is no confirmation step; validation and the existence check
                    // start straight away.
                    await btnSubmitClickedAsync();
                }
            };

            btnSave.Click += (sender, e) =>
            {
                btnSaveClicked();
            };

            btnDelete.Click += (sender, e) =>
            {
                btnDeleteClicked();
            };
            // A selected stored record fills the three fields and replaces the photo paths from
            // the intent. This has to happen before the photo-loading thread below starts, so the
            // record's files are the ones decoded.
            var simData = SharedData.Instance.selectedSIM;
            if (simData != null)
            {
                editSurName.Text = simData.surname;
                editFirstName.Text = simData.firstname;
                editPhonenumber.Text = simData.simid;
                imgSimPath = simData.imgSim;
                imgFacePath = simData.imgFace;
                imgIdentifierPath = simData.imgIdentifier;
            }

            // Hiding the buttons is the only thing view-detail mode changes. The fields stay
            // editable and, for a new registration, the photos are still tappable.
            if (isViewDetail)
            {
                btnSave.Visibility = ViewStates.Gone;
                btnDelete.Visibility = ViewStates.Gone;
                btnSubmit.Visibility = ViewStates.Gone;
            }

            // Button labels and name hints are set here from string resources rather than taken
            // from the layout.
            btnSubmit.SetText(Resource.String.Submit_now);
            btnSave.SetText(Resource.String.Save_later);
            btnDelete.SetText(Resource.String.Delete);
            editSurName.SetHint(Resource.String.SurName);
            editFirstName.SetHint(Resource.String.FirstName);

            // The phone hint shows the operator's number prefix, taken from the same SharedData
            // constants that showWrongFormatPhone uses.
            if (telcomName.Equals(TELCOMNAME.TELCOMNAME_ETL))
            {
                editPhonenumber.Hint = SharedData.ETL_PREFIX;
            }
            else if (telcomName.Equals(TELCOMNAME.TELCOMNAME_BEELINE))
            {
                editPhonenumber.Hint = SharedData.BEELINE_PREFIX;
            }
            else if (telcomName.Equals(TELCOMNAME.TELCOMNAME_UNITEL))
            {
                editPhonenumber.Hint = SharedData.UNITEL_PREFIX;
            }
            else if (telcomName.Equals(TELCOMNAME.TELCOMNAME_LAOTELCOM))
            {
                editPhonenumber.Hint = SharedData.LAOTELECOM_PREFIX;
            }

            // Decoding runs off the UI thread; loadPhotosIntoImageViews posts the finished bitmaps
            // back with RunOnUiThread.
            Thread threadLoadPhotos = new Thread(() =>
            {
                loadPhotosIntoImageViews();
            });
            threadLoadPhotos.Start();

            // OCR runs only for a new registration, so a stored record's saved phone number is
            // never overwritten by recognised text.
            if (simData == null)
            {
                Thread threadExtractPhoneFromSIM = new Thread(() =>
                {
                    extractPhoneFromSIMPhoto();
                });
                threadExtractPhoneFromSIM.Start();
            }
        }

        /// <summary>
        /// Runs the retake flow only when a camera was launched from this screen and took a photo.
        /// The old photo file for that camera type is deleted, then replaced by the path in
        /// SharedData.Instance.retakeImagePath. Photos reload, and OCR runs again only for a new
        /// SIM photo. The shared path is cleared afterwards.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            // An empty retakeImagePath means the camera came back without a new photo. In that
            // case nothing is swapped and isRetake stays set, so the check repeats on the next
            // resume.
            if (isRetake && SharedData.Instance.retakeImagePath.Length > 0)
            {
             
                // Cleared before the swap so a later resume without a new camera trip does
                // nothing.
                isRetake = false;
                // All three File objects are created, but only the one matching camType is used
                // below.
                Java.IO.File mySIMFile = new Java.IO.File(imgSimPath);
                Java.IO.File myFaceFile = new Java.IO.File(imgFacePath);
                Java.IO.File myIDFile = new Java.IO.File(imgIdentifierPath);

                if (camType == CAMERA_TYPE.CAMERA_SIM)
                {
                    // The old image file is deleted before its path is replaced; otherwise it
                    // would stay on storage with no record pointing to it.
                    if (mySIMFile.Exists())
                    {
                        mySIMFile.Delete();
                    }
                    imgSimPath = SharedData.Instance.retakeImagePath;
                }
                else if (camType == CAMERA_TYPE.CAMERA_FACE)
                {
                    if (myFaceFile.Exists())
                    {
                        myFaceFile.Delete();
                    }
                    imgFacePath = SharedData.Instance.retakeImagePath;
                }
                else if (camType == CAMERA_TYPE.CAMERA_IDENTIFIER)
                {
                    if (myIDFile.Exists())
                    {
                        myIDFile.Delete();
                    }
                    imgIdentifierPath = SharedData.Instance.retakeImagePath;
                }

                // All three photos are reloaded, not just the replaced one. Unchanged bitmaps are
                // simply decoded again from the same files.
                Thread threadLoadPhotos = new Thread(() =>
                {
                    loadPhotosIntoImageViews();
                });
                threadLoadPhotos.Start();

                // Recognition repeats only for a new SIM photo, so a face or identifier retake
                // keeps whatever phone number is in the field.
                if (camType == CAMERA_TYPE.CAMERA_SIM)
                {
                    Thread threadExtractPhoneFromSIM = new Thread(() =>
                    {
                        extractPhoneFromSIMPhoto();
                    });
                    threadExtractPhoneFromSIM.Start();
                }

                // Cleared so the next return from the camera is not mistaken for this one.
                SharedData.Instance.retakeImagePath = "";
            }
        }

        /// <summary>
        /// Asks for confirmation before leaving. No only dismisses the dialog. For a stored record,
        /// Yes just closes the screen and leaves the record intact. For a new registration, Yes
        /// closes it and also runs btnDeleteClicked, which deletes the three photo files, resets
        /// idType, shows a toast and calls Finish.
        /// </summary>
        public override void OnBackPressed()
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(this);
            alert.SetTitle(this.Resources.GetText(Resource.String.leave_this_page));
            alert.SetNegativeButton(this.Resources.GetText(Resource.String.No), (senderAlert, args) => {
            });

            if (SharedData.Instance.selectedSIM != null)
            {
                string msg = this.Resources.GetText(Resource.String.leave_and_close_sub_view_data);
                alert.SetMessage(msg);
                alert.SetPositiveButton(this.Resources.GetText(Resource.String.Yes), (senderAlert, args) => {
                    base.OnBackPressed();
                });
            }
            else
            {
                string msg = this.Resources.GetText(Resource.String.leave_drop_new_data);
                alert.SetMessage(msg);
                // base.OnBackPressed runs first; btnDeleteClicked then still deletes the files and
                // calls Finish on the same activity.
                alert.SetPositiveButton(this.Resources.GetText(Resource.String.Yes), (senderAlert, args) => {
                    base.OnBackPressed();
                    btnDeleteClicked();
                });
            }

            Dialog dialog = alert.Create();
            dialog.Show();
        }

        /// <summary>
        /// Runs on a worker thread. It reads the SIM photo at full resolution (InSampleSize 1) so
        /// small printed digits stay readable. Each recognised text block is reduced to its digits
        /// and tried as a phone number, and each block's result is written into the phone field
        /// until one passes; the blocks after it are skipped. A toast appears for each block that
        /// fails before that. Any exception is swallowed, so a missing or unreadable photo just
        /// leaves the field as it was.
        /// </summary>
        private void extractPhoneFromSIMPhoto()
        {
            try
            {
                // A new recognizer is built on each run and released at the end, so nothing is
                // kept between retakes.
                TextRecognizer.Builder builder = new TextRecognizer.Builder(this);
                var textRecognizer = builder.Build();
                // If the recognizer reports it is not operational, detection is skipped and the
                // recognizer is released straight away, leaving the phone field untouched.
                if (textRecognizer.IsOperational)
                {
                    // The SIM photo is decoded from imgSimPath as it is at the moment the thread
                    // runs, so after a retake it reads the new file.
                    Android.Graphics.BitmapFactory.Options options = new Android.Graphics.BitmapFactory.Options
                    {
                        InSampleSize = 1,
                    };
                    Java.IO.File simFile = new Java.IO.File(imgSimPath);
                  
                    Bitmap bitmap = Android.Graphics.BitmapFactory.DecodeFile(simFile.AbsolutePath, options);

                    Android.Gms.Vision.Frame frame = new Android.Gms.Vision.Frame.Builder()
                                            .SetBitmap(bitmap)
                                            .Build();

                    // Detect returns a SparseArray of results keyed by id. The loop walks it by
                    // index and looks each value up through KeyAt.
                    SparseArray textBoxBlocks = textRecognizer.Detect(frame);
                    // phoneFound is captured by every posted callback. The callbacks run one after
                    // another on the UI thread, so once one succeeds, the ones queued after it
                    // return at once.
                    bool phoneFound = false;
                    for (int i = 0; i < textBoxBlocks.Size(); ++i)
                    {
                        // Values that are not TextBlock instances are skipped.
                        Java.Lang.Object item = textBoxBlocks.Get(textBoxBlocks.KeyAt(i));
                        TextBlock textBlock = item as TextBlock;
                        if (textBlock != null)
                        {
                            // GetNumbers drops everything but digits, so a block reading 'ab
                            // 12-34' is tried as '1234'.
                            string phoneStr = GetNumbers(textBlock.Value) ;
                            this.RunOnUiThread(() =>
                            {
                                if (phoneFound)
                                {
                                    return;
                                }
                                // verifyPhoneNumber also writes the normalised or rejected digits
                                // into editPhonenumber. That is why this call has to run inside
                                // RunOnUiThread rather than on the worker thread.
                                phoneFound = this.verifyPhoneNumber(phoneStr);
                                if (phoneFound == false)
                                {
                                    Toast.MakeText(this, this.Resources.GetText(Resource.String.could_not_extract_phone), ToastLength.Short).Show();
                                }
                            });
                        }
                    }
                    // The bitmap's pixel memory is freed once detection has returned; the queued
                    // callbacks only hold the digit strings.
                    bitmap.Recycle();
                }
                textRecognizer.Release();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Keeps every character that char.IsDigit accepts, in order. For example, 'ab 12-34' gives
        /// '1234', and text without digits gives an empty string.
        /// </summary>
        private static string GetNumbers(string input)
        {
            return new string(input.Where(c => char.IsDigit(c)).ToArray());
        }

        /// <summary>
        /// Returns true only when the text has no digit, no character that char.IsSymbol accepts,
        /// and none of the characters in the list below. For example, 'Anna' gives true and 'Ann4'
        /// gives false. An empty string gives true, so minimum length is left to
        /// verifySurnameAndFirstname.
        /// </summary>
        private bool checkNumericText(string input)
        {
            bool ret = true;
            // The first two checks can only turn the result to false; neither one returns early.
            string outStr = new string(input.Where(c => char.IsDigit(c)).ToArray());
            if (outStr.Length > 0)
            {
                ret = false;
            }
            // char.IsSymbol covers math, currency and modifier symbols, so such a character is
            // rejected even if it is not in the list below.
            outStr = new string(input.Where(c => char.IsSymbol(c)).ToArray());
            if (outStr.Length > 0)
            {
                ret = false;
            }

             // The list includes the hyphen, apostrophe, dot, comma and tab, so names such as
             // 'Lee-Ann' or 'O'Neil' are rejected. Spaces and accented letters pass because they
             // are not listed. The loop stops at the first match.
             string strSuspicious = "€¥£βμ℃℉§©®™°²˙↑↓←→√¦●○◎※¿¡★✩♡÷~!@#$%^&*()_-=`\\|!#$%&/()=?»«@£§€{}.-;:'<>_,{}[]\"'<>?+\t";
            foreach (char c in strSuspicious)
            {
                if(input.Contains(c))
                {
                    ret = false;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Runs the same three checks as btnSaveClicked, in the same order, and each failure stops
        /// the submission after its own alert. Only then does it ask the server about the number. A
        /// null from checkExistedSIM means the request failed; checkExistedSIM has already shown an
        /// alert in that case, so nothing more happens here.
        /// </summary>
        private async Task btnSubmitClickedAsync()
        {
            if (verifyBlankFields() == false)
            {
                showAlertWithContent(this.Resources.GetText(Resource.String.blank_fields_warning));
                return;
            }

            // verifyPhoneNumber rewrites the field into its normalised form, space included, so
            // the text sent to checkExistedSIM below is that formatted string.
            if(verifyPhoneNumber(editPhonenumber.Text) == false)
            {
                showWrongFormatPhone();
                return;
            }

            // verifySurnameAndFirstname shows its own alert and moves focus, so a failure here
            // just returns.
            if (verifySurnameAndFirstname(editSurName.Text, editFirstName.Text) == false)
            {
                return;
            }

            var checkRes = await checkExistedSIM(editPhonenumber.Text);
            if (checkRes != null)
            {
                if (checkRes.Length == 0)
                {// API sẽ trả về chuỗi rỗng nếu SIM chưa tồn tại 
                    await uploadDataAsync();
                }
                else
                {
                    // The indicator is dismissed before the question appears, so the dialog is not
                    // left behind it.
                    SharedData.Instance.dismissLoadingIndicator();

                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    string content = this.Resources.GetText(Resource.String.SIM_existed);
                    // The server's reply fills the {0} placeholder of the SIM_existed message. The
                    // upload only starts if the user answers Yes.
                    content = System.String.Format(content, checkRes);
                    alert.SetMessage(content);
                    alert.SetPositiveButton(this.Resources.GetText(Resource.String.Yes), async (senderAlert, args) => {
                        await uploadDataAsync();
                    });

                    alert.SetNegativeButton(this.Resources.GetText(Resource.String.No), (senderAlert, args) => {
                    });

                    Dialog dialog = alert.Create();
                    dialog.Show();
                }
            }
        }

        /// <summary>
        /// Shows the uploading indicator, then starts a plain Thread whose async lambda awaits
        /// UploadPhotosAsync. The method returns as soon as the thread starts, so a caller awaiting
        /// it does not wait for the upload. After its await, the lambda may continue on another
        /// thread, which is why all view work is posted through RunOnUiThread.
        /// </summary>
        private async Task uploadDataAsync()
        {
            SharedData.Instance.showLoadingIndicatorWithMessage(this, this.Resources.GetText(Resource.String.uploading));
            Thread threadUploadImage = new Thread(async () => {
                var res = await UploadPhotosAsync();
                SharedData.Instance.dismissLoadingIndicator();
                this.RunOnUiThread(() =>
                {
                    // A null result covers both a non-success HTTP status and any exception inside
                    // UploadPhotosAsync; both lead to the cannot_upload alert, and all local data
                    // is kept.
                    if (res != null)
                    {
                        // After a successful upload the local copy is removed. For a stored
                        // record, that is its database row and the files it points to, and the
                        // selection is cleared. For a new registration there is no row, so only
                        // the three photo files are deleted.
                        if (SharedData.Instance.selectedSIM != null)
                        {
                            deleteSimData(SharedData.Instance.selectedSIM);
                            SharedData.Instance.selectedSIM = null;
                        }
                        else
                        {
                            deleteFileAtPath(imgSimPath);
                            deleteFileAtPath(imgFacePath);
                            deleteFileAtPath(imgIdentifierPath);
                        }
                        // The fields are read after the upload finished, so the summary shows the
                        // normalised phone text that was sent.
                        AlertDialog.Builder alert = new AlertDialog.Builder(this,AlertDialog.ThemeHoloLight);
                        // The name is shown first name first: first name 'Anna' and surname 'Lee'
                        // give 'Anna Lee'. It fills {0} of complete_submit_contents, and the phone
                        // text fills {1}.
                        string nameStr = System.String.Format("{0} {1}" ,this.editFirstName.Text , this.editSurName.Text);
                        string content = this.Resources.GetText(Resource.String.complete_submit_contents);
                        content = System.String.Format(content, nameStr, this.editPhonenumber.Text);
                        alert.SetMessage(content);
                        alert.SetPositiveButton(this.Resources.GetText(Resource.String.Finish), (senderAlert, args) => {
                            this.Finish();
                        });
                         Dialog dialog = alert.Create();
                        dialog.Show();
                    }
                    else
                    {
                        showAlertWithContent(this.Resources.GetText(Resource.String.cannot_upload));
                    }
                });
            });
            threadUploadImage.Start();
        }

        /// <summary>
        /// Validates like the submit path, then builds a SimRegDAO from the form and writes it to
        /// the local database; nothing is sent to the server. Afterwards it shows a toast, resets
        /// idType and closes the activity. On a validation failure the activity stays open.
        /// </summary>
        private void btnSaveClicked()
        {
            if (verifyBlankFields() == false)
            {
                showAlertWithContent(this.Resources.GetText(Resource.String.blank_fields_warning));
                return;
            }

            if (verifyPhoneNumber(editPhonenumber.Text) == false)
            {
                showWrongFormatPhone();
                return;
            }

            if (verifySurnameAndFirstname(editSurName.Text, editFirstName.Text) == false)
            {
                return;
            }

            // The dealer string '<telco>_<username>' built here has the same form as the one
            // UploadPhotosAsync and checkExistedSIM use to look up the access token.
            var telcoStr = SharedData.Instance.getTelcoName(telcomName);
            var usernameStr = SharedData.Instance.getUsernameWithTelco(telcoStr);
            // A stored record keeps its id, so the update branch below can target the same row. A
            // new registration leaves id at the SimRegDAO default.
            SimRegDAO simReg = new SimRegDAO();
            if (SharedData.Instance.selectedSIM != null)
            {
                simReg.id = SharedData.Instance.selectedSIM.id;
            }
            simReg.dealer = System.String.Format("{0}_{1}", telcoStr, usernameStr);
            simReg.surname = editSurName.Text;
            simReg.firstname = editFirstName.Text;
            simReg.simid = editPhonenumber.Text;
            simReg.telcoId = (int)telcomName;
            // isOldSim is stored as 1 or 0; the upload sends the same flag as 'old' or 'new'.
            simReg.isSimOld = SharedData.Instance.isOldSim ? 1 : 0;
            // Only the paths are stored. The image files stay where they are until a delete or a
            // successful upload removes them.
            simReg.imgSim = imgSimPath;
            simReg.imgFace = imgFacePath;
            simReg.imgIdentifier = imgIdentifierPath;
            // The creation time is taken again on every save, so updating a stored record also
            // refreshes its create_datetime.
            simReg.create_datetime = SharedData.Instance.getCurrentTimestamp();

            // A result above zero leads to an update; zero or less leads to an insert.
            int checkExisted = SqliteHelper.Instance.checkSimExisted(simReg);
            if (checkExisted > 0)
            {
                //Update
                SqliteHelper.Instance.updateSimInfoToDatabase(simReg);
            }
            else
            {
                //Insert
                SqliteHelper.Instance.insertSimInfoToDatabase(simReg);
            }

            // The toast is shown before Finish, so it stays visible on the previous screen.
            Toast.MakeText(this, this.Resources.GetText(Resource.String.data_was_saved), ToastLength.Short).Show();

            SharedData.Instance.idType = ID_TYPE.ID_IDENTIFICATION;
            this.Finish();
        }

        /// <summary>
        /// Fills {0} of the invalid_phone_number message with the operator's prefix. For an
        /// operator outside the four cases the prefix stays empty, and the message is shown anyway.
        /// </summary>
        private void showWrongFormatPhone()
        {
            string prefix = "";
            if (telcomName.Equals(TELCOMNAME.TELCOMNAME_ETL))
            {
                prefix = SharedData.ETL_PREFIX;
            }
            else if (telcomName.Equals(TELCOMNAME.TELCOMNAME_BEELINE))
            {
                prefix = SharedData.BEELINE_PREFIX;
            }
            else if (telcomName.Equals(TELCOMNAME.TELCOMNAME_UNITEL))
            {
                prefix = SharedData.UNITEL_PREFIX;
            }
            else if (telcomName.Equals(TELCOMNAME.TELCOMNAME_LAOTELCOM))
            {
                prefix = SharedData.LAOTELECOM_PREFIX;
            }

            string content = System.String.Format(this.Resources.GetText(Resource.String.invalid_phone_number), prefix);
            this.showAlertWithContent(content);
        }

        /// <summary>
        /// For a stored record, it removes the database row and the three files named in that
        /// record, then clears the selection. For a new registration, only the three photo files
        /// are removed, since no row exists yet. Both branches show the same toast, and the
        /// activity always closes.
        /// </summary>
        private void btnDeleteClicked()
        {
            SharedData.Instance.idType = ID_TYPE.ID_IDENTIFICATION;
            if (SharedData.Instance.selectedSIM != null)
            {
                deleteSimData(SharedData.Instance.selectedSIM);
                SharedData.Instance.selectedSIM = null;
                Toast.MakeText(this, this.Resources.GetText(Resource.String.data_was_deleted), ToastLength.Short).Show();
            }
            else
            {
                deleteFileAtPath(imgSimPath);
                deleteFileAtPath(imgFacePath);
                deleteFileAtPath(imgIdentifierPath);
                Toast.MakeText(this, this.Resources.GetText(Resource.String.data_was_deleted), ToastLength.Short).Show();
            }

            this.Finish();
        }

        /// <summary>
        /// The row is deleted first, then the files named in the record itself rather than the
        /// activity's fields.
        /// </summary>
        private void deleteSimData(SimRegDAO simData)
        {
            SqliteHelper.Instance.deleteSimInfoFromDatabase(simData);
            deleteFileAtPath(simData.imgSim);
            deleteFileAtPath(simData.imgFace);
            deleteFileAtPath(simData.imgIdentifier);
        }

        /// <summary>
        /// A path that does not exist is skipped, and the result of Delete is not checked, so a
        /// file that cannot be removed is ignored.
        /// </summary>
        private void deleteFileAtPath(string path)
        {
            var file = new Java.IO.File(path);
            if (file.Exists())
            {
                file.Delete();
            }
        }

        /// <summary>
        /// Dispatches to the current operator's rule and always writes the rule's output string
        /// back into editPhonenumber. On success that is the normalised number with a space after
        /// the third digit; on failure it is the input with spaces, dots and plus signs removed.
        /// Callers rely on this: the validated text is what gets saved, checked and uploaded.
        /// Because it touches the EditText, it must run on the UI thread.
        /// </summary>
        private  bool verifyPhoneNumber(string stringPhone)
        {
            bool ret = false;
            string outStr = "";
            if (telcomName.Equals(TELCOMNAME.TELCOMNAME_ETL))
            {
                ret = verifyETLPhoneNumber(stringPhone, out outStr);
            }
            else if (telcomName.Equals(TELCOMNAME.TELCOMNAME_BEELINE))
            {
                ret = verifyBeelinePhoneNumber(stringPhone, out outStr);
            }
            else if (telcomName.Equals(TELCOMNAME.TELCOMNAME_UNITEL))
            {
                ret = verifyUnitelPhoneNumber(stringPhone, out outStr);
            }
            else if (telcomName.Equals(TELCOMNAME.TELCOMNAME_LAOTELCOM))
            {
                ret = verifyLaoTelecomPhoneNumber(stringPhone, out outStr);
            }

            // The field is written even on failure, so a rejected number shows up stripped of
            // spaces, dots and plus signs.
            editPhonenumber.Text = outStr;

            return ret;
        }

        /// <summary>
        /// Checks the surname before the first name and stops at the first problem, so only one
        /// alert appears and focus moves to that field. Character rules come before the
        /// two-character minimum: 'A' passes checkNumericText but fails on length, while 'A1' fails
        /// the character check first.
        /// </summary>
        private bool verifySurnameAndFirstname(string surname, string first)
        {
            bool ret = true;
            if(this.checkNumericText(surname) == false)
            {
                ret = false;
                this.showAlertWithContent(this.Resources.GetText(Resource.String.SurName_is_wrong));
                editSurName.RequestFocus();
            }
            else if(this.checkNumericText(first) == false)
            {
                ret = false;
                this.showAlertWithContent(this.Resources.GetText(Resource.String.FirstName_is_wrong));
                editFirstName.RequestFocus();
            }
            else if(surname.Length < 2)
            {
                // The length check counts characters after the trim done in verifyBlankFields,
                // since callers run that first.
                ret = false;
                this.showAlertWithContent(this.Resources.GetText(Resource.String.SurName_is_wrong));
                editSurName.RequestFocus();
            }
            else if (first.Length < 2)
            {
                ret = false;
                this.showAlertWithContent(this.Resources.GetText(Resource.String.FirstName_is_wrong));
                editFirstName.RequestFocus();
            }

            return ret;
        }

        /// <summary>
        /// Trims the two names and writes them back into the fields, so later checks and the saved
        /// record use the trimmed text. The phone text is stripped of spaces, dots and plus signs
        /// only for the emptiness test and is not written back; an entry of '+ .' therefore counts
        /// as blank. Focus moves to the first empty field, in the order surname, first name, phone.
        /// </summary>
        private bool verifyBlankFields()
        {
            bool ret = true;
            // Focus is cleared from all three fields before one of them may request it again
            // below.
            editSurName.ClearFocus();
            editFirstName.ClearFocus();
            editPhonenumber.ClearFocus();
            string surNameStr = editSurName.Text;
            string firstNameStr = editFirstName.Text;
            string phoneStr = editPhonenumber.Text;
            surNameStr = surNameStr.Trim();
            firstNameStr = firstNameStr.Trim();
            editSurName.Text = surNameStr;
            editFirstName.Text = firstNameStr;
            // Only these three characters are removed; any other non-digit still counts as content
            // here and is left for verifyPhoneNumber to reject.
            phoneStr = phoneStr.Replace(" ", System.String.Empty);
            phoneStr = phoneStr.Replace(".", System.String.Empty);
            phoneStr = phoneStr.Replace("+", System.String.Empty);

            if (surNameStr.Length == 0)
            {
                ret = false;
                editSurName.RequestFocus();
            }
            else if (firstNameStr.Length == 0)
            {
                ret = false;
                editFirstName.RequestFocus();
            }
            else if (phoneStr.Length == 0)
            {
                ret = false;
                editPhonenumber.RequestFocus();
            }

            return ret;
        }

        /// <summary>
        /// Runs on a worker thread and decodes whichever of the three files exist with InSampleSize
        /// 2, which halves both sides: a 4000x3000 photo becomes 2000x1500. It then posts one
        /// UI-thread callback that shows each bitmap it holds and resizes each view's height to
        /// keep the photo's aspect ratio at the view's current width.
        /// </summary>
        private void loadPhotosIntoImageViews()
        {
            //Load Images
            Java.IO.File mySIMFile = new Java.IO.File(imgSimPath);
            Java.IO.File myFaceFile = new Java.IO.File(imgFacePath);
            Java.IO.File myIDFile = new Java.IO.File(imgIdentifierPath);

            // One options object serves all three decodes, so all three photos are halved the same
            // way.
            Android.Graphics.BitmapFactory.Options options = new Android.Graphics.BitmapFactory.Options
            {
                InSampleSize = 2,
            };
            // When a file is missing, its bitmap field keeps its previous value, and the callback
            // below shows that bitmap again.
            if (mySIMFile.Exists())
            {
                 mySIMBitmap = Android.Graphics.BitmapFactory.DecodeFile(mySIMFile.AbsolutePath, options);
                  

            }

            if (myFaceFile.Exists())
            {
                myFaceBitmap = Android.Graphics.BitmapFactory.DecodeFile(myFaceFile.AbsolutePath, options);
            }

            if (myIDFile.Exists())
            {
                myIDBitmap = Android.Graphics.BitmapFactory.DecodeFile(myIDFile.AbsolutePath, options);
            }

            // Views may only be changed on the UI thread, so setting the bitmaps and heights is
            // posted there.
            this.RunOnUiThread(() =>
            {
                if (mySIMBitmap != null)
                {
                    imgSIMView.SetImageBitmap(mySIMBitmap);
                    // The ratio compares the bitmap width to the view width. For example, a
                    // 2000x1500 bitmap in a 1000-pixel-wide view gives a ratio of 2, so the view
                    // height becomes 1500 / 2 = 750.
                    float imageRatio = (float)mySIMBitmap.Width / imgSIMView.Width;
                    imgSIMView.LayoutParameters.Height = (int)(mySIMBitmap.Height / imageRatio);
                }

                if (myFaceBitmap != null)
                {
                    imgFaceView.SetImageBitmap(myFaceBitmap);
                    float imageRatio = (float)myFaceBitmap.Width / imgFaceView.Width;
                    imgFaceView.LayoutParameters.Height = (int)(myFaceBitmap.Height / imageRatio);
                }

                if (myIDBitmap != null)
                {
                    imgIdentifierView.SetImageBitmap(myIDBitmap);
                    float imageRatio = (float)myIDBitmap.Width / imgIdentifierView.Width;
                    imgIdentifierView.LayoutParameters.Height = (int)(myIDBitmap.Height / imageRatio);
                }
            });
        }

        /// <summary>
        /// Accepts ETL numbers and normalises them to 11 digits starting 0202 or 10 digits starting
        /// 0302, then inserts a space after the third digit. Spaces, dots and plus signs are
        /// removed, and the rest must parse as a ulong, which rejects empty text and letters. A
        /// leading 856 is removed before the length rules run. Null input returns false with an
        /// empty output.
        /// </summary>
        private bool verifyETLPhoneNumber(string stringPhone, out string outString)
        {
            bool ret = false;
            ulong phoneNum = 0;
            bool parseRes = false;
            if (stringPhone == null)
            {
                stringPhone = "";
                ret = false;
            }
            else
            {
                stringPhone = stringPhone.Replace(" ", System.String.Empty);
                stringPhone = stringPhone.Replace(".", System.String.Empty);
                stringPhone = stringPhone.Replace("+", System.String.Empty);
                // The parsed value is not used; the parse only decides whether the stripped text
                // counts as a number. The string itself keeps its leading zeros.
                parseRes = ulong.TryParse(stringPhone, out phoneNum);
                if (parseRes)
                {
                    // For example, '+856 20 2123 4567' is stripped to '8562021234567', and
                    // removing the 856 leaves '2021234567', which the 10-digit rule handles.
                    if (stringPhone.StartsWith("856"))
                    {
                        stringPhone = stringPhone.Substring(3);//remove 856
                    }

                    if (stringPhone.StartsWith("+856"))
                    {
                        stringPhone = stringPhone.Substring(4);//remove 856
                    }

                    // An 11-digit number must already start with 0202 and is kept as it is.
                    if (stringPhone.Length == 11)
                    {
                        if (stringPhone.StartsWith("0202"))
                        {
                            ret = true;
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                    else if (stringPhone.Length == 10)
                    {
                        // A 10-digit number starting 202 gets a leading zero, so '2021234567'
                        // becomes '02021234567'; a 10-digit number starting 0302 is accepted
                        // unchanged.
                        if (stringPhone.StartsWith("202"))
                        {
                            ret = true;
                            stringPhone = "0" + stringPhone;
                        }
                        else if (stringPhone.StartsWith("0302"))
                        {
                            ret = true;
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                    else if (stringPhone.Length == 9)
                    {
                        // A 9-digit number starting 302 gets a leading zero: '302123456' becomes
                        // '0302123456'.
                        if (stringPhone.StartsWith("302"))
                        {
                            ret = true;
                            stringPhone = "0" + stringPhone;
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                    else if (stringPhone.Length == 8)
                    {
                        // Eight digits starting with 2 get the 020 prefix: '21234567' becomes
                        // '02021234567'.
                        if (stringPhone.StartsWith("2"))
                        {
                            ret = true;
                            stringPhone = "020" + stringPhone;
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                    else if (stringPhone.Length == 7)
                    {
                        // Seven digits starting with 2 get the 030 prefix instead: '2123456'
                        // becomes '0302123456'.
                        if (stringPhone.StartsWith("2"))
                        {
                            ret = true;
                            stringPhone = "030" + stringPhone;
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                    else
                    {
                        ret = false;
                    }
                }
                else
                {
                    ret = false;
                }
            }

            // The space goes after the third digit, so '02021234567' is returned as '020
            // 21234567'. A rejected number is returned without a space, as stripped so far.
            if (ret)
            {
                outString = stringPhone.Insert(3, " ");
            }
            else
            {
                outString = stringPhone;
            }

            return ret;
        }

        /// <summary>
        /// Follows the same steps as verifyETLPhoneNumber, with 7 as the operator digit: 11 digits
        /// must start 0207, 10 digits 207 or 0307, 9 digits 307, and 8 or 7 digits must start with
        /// 7. For example, '77123456' becomes '02077123456' and is returned as '020 77123456'.
        /// </summary>
        private bool verifyBeelinePhoneNumber(string stringPhone, out string outString)
        {
            bool ret = false;
            ulong phoneNum = 0;
            bool parseRes = false;
            if (stringPhone == null)
            {
                stringPhone = "";
                ret = false;
            }
            else
            {
                stringPhone = stringPhone.Replace(" ", System.String.Empty);
                stringPhone = stringPhone.Replace(".", System.String.Empty);
                stringPhone = stringPhone.Replace("+", System.String.Empty);
                parseRes = ulong.TryParse(stringPhone, out phoneNum);
                if (parseRes)
                {
                    // Only the 856 prefix without a plus is checked here, but the plus sign has
                    // already been removed above.
                    if (stringPhone.StartsWith("856"))
                    {
                        stringPhone = stringPhone.Substring(3);//remove 856
                    }

                    if (stringPhone.Length == 11)
                    {
                        if (stringPhone.StartsWith("0207"))
                        {
                            ret = true;
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                    else if (stringPhone.Length == 10)
                    {
                        if (stringPhone.StartsWith("207"))
                        {
                            ret = true;
                            stringPhone = "0" + stringPhone;
                        }
                        else if (stringPhone.StartsWith("0307"))
                        {
                            ret = true;
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                    else if (stringPhone.Length == 9)
                    {
                        if (stringPhone.StartsWith("307"))
                        {
                            ret = true;
                            stringPhone = "0" + stringPhone;
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                    else if (stringPhone.Length == 8)
                    {
                        // Eight digits starting with 7 get 020 in front, and seven digits starting
                        // with 7 get 030, as in the other operators' rules.
                        if (stringPhone.StartsWith("7"))
                        {
                            ret = true;
                            stringPhone = "020" + stringPhone;
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                    else if (stringPhone.Length == 7)
                    {
                        if (stringPhone.StartsWith("7"))
                        {
                            ret = true;
                            stringPhone = "030" + stringPhone;
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                    else
                    {
                        ret = false;
                    }
                }
                else
                {
                    ret = false;
                }
            }

            if (ret)
            {
                outString = stringPhone.Insert(3, " ");
            }
            else
            {
                outString = stringPhone;
            }

            return ret;
        }

        /// <summary>
        /// Follows the same steps as verifyETLPhoneNumber, with 9 as the operator digit: 11 digits
        /// must start 0209, 10 digits 209 or 0309, 9 digits 309, and 8 or 7 digits must start with
        /// 9. For example, '9123456' becomes '0309123456' and is returned as '030 9123456'.
        /// </summary>
        private bool verifyUnitelPhoneNumber(string stringPhone, out string outString)
        {
            bool ret = false;
            ulong phoneNum = 0;
            bool parseRes = false;
            if (stringPhone == null)
            {
                stringPhone = "";
                ret = false;
            }
            else
            {
                stringPhone = stringPhone.Replace(" ", System.String.Empty);
                stringPhone = stringPhone.Replace(".", System.String.Empty);
                stringPhone = stringPhone.Replace("+", System.String.Empty);
                parseRes = ulong.TryParse(stringPhone, out phoneNum);
                if (parseRes)
                {
                    if (stringPhone.StartsWith("856"))
                    {
                        stringPhone = stringPhone.Substring(3);//remove 856
                    }

                    if (stringPhone.Length == 11)
                    {
                        if (stringPhone.StartsWith("0209"))
                        {
                            ret = true;
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                    else if (stringPhone.Length == 10)
                    {
                        if (stringPhone.StartsWith("209"))
                        {
                            ret = true;
                            stringPhone = "0" + stringPhone;
                        }
                        else if (stringPhone.StartsWith("0309"))
                        {
                            ret = true;
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                    else if (stringPhone.Length == 9)
                    {
                        if (stringPhone.StartsWith("309"))
                        {
                            ret = true;
                            stringPhone = "0" + stringPhone;
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                    else if (stringPhone.Length == 8)
                    {
                        // Eight digits starting with 9 get the 020 prefix: '91234567' is returned
                        // as '020 91234567'.
                        if (stringPhone.StartsWith("9"))
                        {
                            ret = true;
                            stringPhone = "020" + stringPhone;
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                    else if (stringPhone.Length == 7)
                    {
                        if (stringPhone.StartsWith("9"))
                        {
                            ret = true;
                            stringPhone = "030" + stringPhone;
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                    else
                    {
                        ret = false;
                    }
                }
                else
                {
                    ret = false;
                }
            }

            if (ret)
            {
                outString = stringPhone.Insert(3, " ");
            }
            else
            {
                outString = stringPhone;
            }

            return ret;
        }

        /// <summary>
        /// Follows the same steps as verifyETLPhoneNumber, with 5 as the operator digit: 11 digits
        /// must start 0205, 10 digits 205 or 0305, 9 digits 305, and 8 or 7 digits must start with
        /// 5. For example, '8562055123456' loses its 856, gains a leading zero and is returned as
        /// '020 55123456'.
        /// </summary>
        private bool verifyLaoTelecomPhoneNumber(string stringPhone, out string outString)
        {
            bool ret = false;
            ulong phoneNum = 0;
            bool parseRes = false;
            if (stringPhone == null)
            {
                stringPhone = "";
                ret = false;
            }
            else
            {
                stringPhone = stringPhone.Replace(" ", System.String.Empty);
                stringPhone = stringPhone.Replace(".", System.String.Empty);
                stringPhone = stringPhone.Replace("+", System.String.Empty);
                parseRes = ulong.TryParse(stringPhone, out phoneNum);
                if (parseRes)
                {
                    if (stringPhone.StartsWith("856"))
                    {
                        stringPhone = stringPhone.Substring(3);//remove 856
                    }

                    if (stringPhone.Length == 11)
                    {
                        if (stringPhone.StartsWith("0205"))
                        {
                            ret = true;
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                    else if (stringPhone.Length == 10)
                    {
                        if (stringPhone.StartsWith("205"))
                        {
                            ret = true;
                            stringPhone = "0" + stringPhone;
                        }
                        else if (stringPhone.StartsWith("0305"))
                        {
                            ret = true;
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                    else if (stringPhone.Length == 9)
                    {
                        if (stringPhone.StartsWith("305"))
                        {
                            ret = true;
                            stringPhone = "0" + stringPhone;
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                    else if (stringPhone.Length == 8)
                    {
                        // Eight digits starting with 5 get the 020 prefix; seven digits starting
                        // with 5 get 030 below.
                        if (stringPhone.StartsWith("5"))
                        {
                            ret = true;
                            stringPhone = "020" + stringPhone;
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                    else if (stringPhone.Length == 7)
                    {
                        if (stringPhone.StartsWith("5"))
                        {
                            ret = true;
                            stringPhone = "030" + stringPhone;
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                    else
                    {
                        ret = false;
                    }
                }
                else
                {
                    ret = false;
                }
            }

            if (ret)
            {
                outString = stringPhone.Insert(3, " ");
            }
            else
            {
                outString = stringPhone;
            }

            return ret;
        }

        /// <summary>
        /// Shows a message with a single Close button that only dismisses it. Building and showing
        /// a dialog has to happen on the UI thread.
        /// </summary>
        private void showAlertWithContent(string content)
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(this);
            alert.SetMessage(content);
            alert.SetPositiveButton(this.Resources.GetText(Resource.String.Close), (senderAlert, args) => {
            });
            Dialog dialog = alert.Create();
            dialog.Show();
        }

        /// <summary>
        /// Sends one multipart/form-data POST with the three photos as JPEG parts named sim_img,
        /// subs_img and id_img. It also adds text parts msisdn, lastname, firstname, source and
        /// sim_type, and an access_token header. It returns the response body for a success status
        /// and null for any other status or any exception, including a missing photo file or a
        /// timeout.
        /// </summary>
        public async Task<string> UploadPhotosAsync()
        {
            try
            {
                // The URL ends with the phone field text as it is, including the space that
                // verifyPhoneNumber inserted; only the msisdn part below has the space removed.
                string postParameterStr = string.Format("{0}{1}/{2}", SharedData.server_link, SharedData.api_upload , this.editPhonenumber.Text);
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                System.IO.MemoryStream streamFace = new System.IO.MemoryStream();
                System.IO.MemoryStream streamId = new System.IO.MemoryStream();

                Android.Graphics.BitmapFactory.Options options = new Android.Graphics.BitmapFactory.Options()
                {
                    InSampleSize = 2,
                };
                // Each photo is decoded at half size and re-encoded as JPEG. The SIM photo uses
                // quality 50, while the face and identifier photos use 100.
                var image = await Android.Graphics.BitmapFactory.DecodeFileAsync(imgSimPath, options);
                image.Compress(Bitmap.CompressFormat.Jpeg, 50, stream);
                image.Recycle();
                var simContent = new ByteArrayContent(stream.ToArray());
                simContent.Headers.ContentType = MediaTypeHeaderValue.Parse("application/octet-stream");
                simContent.Headers.ContentDisposition = new ContentDispositionHeaderValue(
                "form-data")
                {
                    Name = "sim_img",
                    FileName = System.IO.Path.GetFileName(imgSimPath)
                };
                // MultipartFormDataContent writes this fixed boundary string between the parts it
                // is given.
                var boundary = "---8d0f01e6b3b5dafaaadaada";
                var multipartContent = new System.Net.Http.MultipartFormDataContent(boundary);
                multipartContent.Add(simContent);

                var imageFace = await Android.Graphics.BitmapFactory.DecodeFileAsync(imgFacePath, options);
                // The compressed bytes are copied out with ToArray before the bitmap is recycled,
                // so the part does not depend on the bitmap afterwards.
                imageFace.Compress(Bitmap.CompressFormat.Jpeg, 100, streamFace);
                imageFace.Recycle();
                var faceContent = new ByteArrayContent(streamFace.ToArray());
                faceContent.Headers.ContentType = MediaTypeHeaderValue.Parse("application/octet-stream");
                faceContent.Headers.ContentDisposition = new ContentDispositionHeaderValue(
                                    "form-data")
                {
                    Name = "subs_img",
                    FileName = System.IO.Path.GetFileName(imgFacePath)
                };
                multipartContent.Add(faceContent);

                var imageIdentifier = await Android.Graphics.BitmapFactory.DecodeFileAsync(imgIdentifierPath, options);
                imageIdentifier.Compress(Bitmap.CompressFormat.Jpeg, 100, streamId);
                imageIdentifier.Recycle();
                var idContent = new ByteArrayContent(streamId.ToArray());
                idContent.Headers.ContentType = MediaTypeHeaderValue.Parse("application/octet-stream");
                idContent.Headers.ContentDisposition = new ContentDispositionHeaderValue(
                                            "form-data")
                {
                    Name = "id_img",
                    FileName = System.IO.Path.GetFileName(imgIdentifierPath)
                };

                multipartContent.Add(idContent);

                // Removing the space turns '020 21234567' into the msisdn value '02021234567'.
                var phoneStr = editPhonenumber.Text.Replace(" ", System.String.Empty);
                var msisdnContent = new StringContent(phoneStr);
                multipartContent.Add(msisdnContent, "msisdn");

                // The token is looked up from '<telco>_<username>', the same dealer string
                // btnSaveClicked stores, and added as a header on the content rather than on the
                // request.
                var telcoStr = SharedData.Instance.getTelcoName(telcomName);
                var usernameStr = SharedData.Instance.getUsernameWithTelco(telcoStr);
                var dealerID = System.String.Format("{0}_{1}", telcoStr, usernameStr);
                var token_key = SharedData.Instance.getTokenKeyWithUsername(dealerID);
                multipartContent.Headers.Add("access_token", token_key);

                var lastnameContent = new StringContent(editSurName.Text);
                multipartContent.Add(lastnameContent, "lastname");

                var firstnameContent = new StringContent(editFirstName.Text);
                multipartContent.Add(firstnameContent, "firstname");

                var sourceContent = new StringContent("android");
                multipartContent.Add(sourceContent, "source");

                // sim_type is 'old' when SharedData.Instance.isOldSim is true, otherwise 'new';
                // the same flag is stored locally as 1 or 0.
                if (SharedData.Instance.isOldSim == false)
                {
                    var simTypeContent = new StringContent("new");
                    multipartContent.Add(simTypeContent, "sim_type");
                }
                else
                {
                    var simTypeContent = new StringContent("old");
                    multipartContent.Add(simTypeContent, "sim_type");
                }

                // A request that takes longer than 60 seconds throws; the catch below turns that
                // into null like any other failure.
                using var httpClient = new HttpClient();
                httpClient.Timeout = new System.TimeSpan(0, 0, 60);
                using HttpResponseMessage response = await httpClient.PostAsync(postParameterStr, multipartContent);

                // The body is returned even when it is empty; uploadDataAsync only treats null as
                // a failure.
                if (response.IsSuccessStatusCode)
                {
                    string res = await response.Content.ReadAsStringAsync();
                    return res;
                }
                else
                {
                    return null;
                }
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Shows the loading indicator, then sends a GET to server_link + api_check_exist + '/' +
        /// msisdn, with msisdn and access_token headers. The body is returned as read, with null
        /// turned into an empty string. btnSubmitClickedAsync treats an empty body as a number not
        /// yet registered and puts any other text into the SIM_existed message.
        /// </summary>
        public async Task<string> checkExistedSIM(string msisdn)
        {
            SharedData.Instance.showLoadingIndicatorWithMessage(this, this.Resources.GetText(Resource.String.uploading));
            // msisdn is the phone field text passed by btnSubmitClickedAsync, so the path segment
            // includes the space inserted during validation.
            string apiPath = System.String.Format("{0}{1}/{2}", SharedData.server_link, SharedData.api_check_exist, msisdn);
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new System.Uri(apiPath));
            webRequest.ContentType = "application/json";
            webRequest.Method = "GET";

            var telcoStr = SharedData.Instance.getTelcoName(telcomName);
            var usernameStr = SharedData.Instance.getUsernameWithTelco(telcoStr);
            var dealerID = System.String.Format("{0}_{1}", telcoStr, usernameStr);
            var token_key = SharedData.Instance.getTokenKeyWithUsername(dealerID);
            // The number is sent both in the path and as a header.
            webRequest.Headers.Add("msisdn", msisdn);
            webRequest.Headers.Add("access_token", token_key);

            try
            {
                // An error HTTP status makes GetResponseAsync throw a WebException, so such
                // responses end in the catch below rather than being read here.
                using (var response = await webRequest.GetResponseAsync())
                {
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        var res = reader.ReadToEnd();
                        SharedData.Instance.dismissLoadingIndicator();
                        // A null body is turned into an empty string, which the caller reads as a
                        // number not yet registered.
                        if (res == null)
                        {
                            res = "";
                        }
                        return res;
                    }
                }
            }
            catch (WebException ex)
            {
                // Closing the error response frees its connection. ConnectFailure shows the
                // no-connection message, and every other status, including an error HTTP status,
                // shows cannot_connect_server. The indicator is dismissed, and null tells the
                // caller to stop.
                ex.Response?.Close();
                if(ex.Status == WebExceptionStatus.ConnectFailure)
                {
                    this.showAlertWithContent(this.Resources.GetText(Resource.String.no_mobile_wifi_connection));
                }
                else
                {
                    this.showAlertWithContent(this.Resources.GetText(Resource.String.cannot_connect_server));

                }
                SharedData.Instance.dismissLoadingIndicator();
                return null;
            }
        }
    }
}
