/*
 * Runs a three-step photo capture with the legacy Android.Hardware.Camera API: first the SIM card,
 * then the face, then an identity document. The camera preview draws on one surface. A second,
 * translucent overlay surface shows a green guide rectangle drawn by Draw, and its coordinates are
 * kept in the Rect fields. OnPictureTaken later reuses those coordinates to crop the rotated JPEG.
 * Each capture saves a file, moves camType to the next stage and calls refreshCamera to restart
 * the preview and redraw the guide; after the identifier shot the three paths go to InputSimData.
 * In retake mode a single capture stores its path in SharedData.Instance.retakeImagePath and
 * closes the activity.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Hardware;
using Java.IO;
using System.Text;
using Android.Util;
using Android.Provider;
using Android.Content.PM;

using System.Collections.Generic;
using System.Linq;

using Android.Graphics;
using Android;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Camera = Android.Hardware.Camera;


namespace SIMRegister
{
    /// <summary>
    /// The class implements the picture, preview, shutter and surface callbacks itself, so `this`
    /// is passed both to camera.TakePicture and to both surface holders.
    /// </summary>
    [Activity(Label = "CustomCamera",Theme ="@android:style/Theme.Black.NoTitleBar.Fullscreen")]
    public class CustomCamera : Activity, Android.Hardware.Camera.IPictureCallback, Android.Hardware.Camera.IPreviewCallback, Android.Hardware.Camera.IShutterCallback, Android.Views.ISurfaceHolderCallback

    {
             
        /// <summary>
        /// Null whenever no camera is open: OnPause, releaseCamera and SurfaceDestroyed all reset
        /// it. The capture button treats null as a request to close the screen.
        /// </summary>
        private Camera camera;
        private SurfaceView surfaceView;

        /// <summary>
        /// Overlay surface that holds only the guide rectangle; it is drawn over the preview
        /// surface.
        /// </summary>
        private SurfaceView transparentView;
        private ISurfaceHolder surfaceHolder;

        private ISurfaceHolder transparentHolder;
        TextView camTitle = null;
        Button btnTakePicture = null;
        Spinner spinner = null;
        private RadioButton newSimRadio;
        private RadioButton oldSimRadio;
        RadioGroup radioSimTypeGroup;

        /// <summary>
        /// True between a StartPreview and the next StopPreview; SurfaceChanged and
        /// SurfaceDestroyed read it to decide whether the preview must be stopped first.
        /// </summary>
        private bool previewing = false;

        private LayoutInflater controlInflater = null;
        private int defaultCameraId;
        /// <summary>
        /// Guide rectangle in screen pixels, written by Draw and read by OnPictureTaken for
        /// cropping. Draw must therefore have run for the current camType before a picture is
        /// taken.
        /// </summary>
        private float RectLeft;
        private float RectTop;
        private float RectRight;
        private float RectBottom;
        /// <summary>
        /// Screen size in pixels; a height above 2500 selects the wider margins in Draw and the
        /// downsampling and crop corrections in OnPictureTaken.
        /// </summary>
        private int deviceHeight;
        private int deviceWidth;

        /// <summary>
        /// Makes the first OnResume skip opening the camera, because SurfaceCreated opens it for
        /// the initial start.
        /// </summary>
        bool isInit = true;
        /// <summary>
        /// Paths of the photos saved in this session, filled one per stage by OnPictureTaken and
        /// removed by deleteJunkFiles.
        /// </summary>
        String imgSimPath = "";
        String imgFacePath = "";
        String imgIdentifierPath = "";
        /// <summary>
        /// Current capture stage. OnPictureTaken advances it from SIM to FACE to IDENTIFIER when
        /// not retaking.
        /// </summary>
        public CAMERA_TYPE camType;
        /// <summary>
        /// When true, one capture of the stage given by the intent ends the activity instead of
        /// moving on.
        /// </summary>
        public bool isRetake = false;

        public TELCOMNAME telcomName;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.SetContentView(Resource.Layout.RegisterCamera);
            isInit = true;

            // A fresh start without extras begins at the SIM stage, with retake off and telco
            // value 0.
            telcomName = (TELCOMNAME)Intent.GetIntExtra("TelComName", 0);
            isRetake = Intent.GetBooleanExtra("IsRetake", false);
            camType = (CAMERA_TYPE)Intent.GetIntExtra ("CamType", (int) CAMERA_TYPE.CAMERA_SIM);

            RequestedOrientation = ScreenOrientation.Portrait;

            // Finish only schedules the close, so the rest of OnCreate still runs and sets up the
            // views.
            if (IsThereAnAppToTakePictures())
            {
                CreateDirectoryForPictures();
            }else{
                Finish();
            }

            // The display size is the coordinate space of the guide rectangle and the divisor of
            // the crop scale in OnPictureTaken.
            deviceWidth = this.Resources.DisplayMetrics.WidthPixels;
            deviceHeight = this.Resources.DisplayMetrics.HeightPixels;

            surfaceView = (SurfaceView)FindViewById(Resource.Id.surface_camera);
            surfaceHolder = surfaceView.Holder;
            // Both holders register this activity; SurfaceCreated tells them apart with
            // holder.Equals(transparentHolder).
            surfaceHolder.AddCallback(this);

            // A secure surface keeps its content out of screenshots and off non-secure displays.
            surfaceView.SetSecure(true);

            transparentView = (SurfaceView)FindViewById(Resource.Id.surface_transparent);
            transparentHolder = transparentView.Holder;
            transparentHolder.AddCallback(this);

            // The overlay is translucent and placed as a media overlay, so the guide is drawn
            // above the preview surface.
            transparentHolder.SetType(SurfaceType.GpuOverlay);
            transparentHolder.SetFormat(Android.Graphics.Format.Translucent);

            transparentView.SetZOrderMediaOverlay(true);


            controlInflater = LayoutInflater.From(BaseContext);
            // The button layout is added on top of the existing content at full size instead of
            // replacing it.
            View viewControl = controlInflater.Inflate(Resource.Layout.AddCameraButton, null);
            Android.Support.V4.Widget.DrawerLayout.LayoutParams layoutParamsControl = new Android.Support.V4.Widget.DrawerLayout.LayoutParams(ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.FillParent);
            this.AddContentView(viewControl, layoutParamsControl);

            spinner = FindViewById<Spinner>(Resource.Id.idType_spinner);
            // A spinner change writes the chosen ID type to SharedData and redraws the guide,
            // because Draw sizes the rectangle by ID type.
            spinner.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(spinner_ItemSelected);
            var adapter = ArrayAdapter.CreateFromResource(
                    this, Resource.Array.idType_array, Android.Resource.Layout.SimpleSpinnerItem);

            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            spinner.Adapter = adapter;


            btnTakePicture = (Button)FindViewById(Resource.Id.button_take_picture);
            // With an open camera the button takes a picture. With no camera it closes the screen,
            // deleting this session's photos unless in retake mode.
            btnTakePicture.Click += (sender, e) =>
            {
                if (camera != null)
                {
                    if (camType == CAMERA_TYPE.CAMERA_SIM)
                    {
                        // At the SIM stage a SIM type must be chosen before capture, because
                        // OnPictureTaken does not ask again.
                        if (!newSimRadio.Checked && !oldSimRadio.Checked)
                        {
                            Toast.MakeText(this, this.Resources.GetText(Resource.String.pls_select_simtype), ToastLength.Short).Show();
                            return;
                        }
                    }

                    // The button stays disabled until OnPictureTaken re-enables it, so repeated
                    // taps cannot issue a second TakePicture while one is pending.
                    btnTakePicture.Enabled = false;

                    Android.Hardware.Camera.Parameters p = camera.GetParameters();
                    p.PictureFormat = ImageFormatType.Jpeg;
                    p.JpegQuality = 100;

                    camera.SetParameters(p);
                    // `this` is the shutter, raw and JPEG callback, so OnPictureTaken can also be
                    // called for the raw image, whose data may be null; the null check there skips
                    // that call.
                    camera.TakePicture(this, this, this);
                }
                else
                {
                    if (!isRetake)
                    {
                        //remove junk files
                        deleteJunkFiles();
                    }

                    Finish();
                }
            };


            radioSimTypeGroup = FindViewById<RadioGroup>(Resource.Id.radioSimTypeGroup);
            newSimRadio = FindViewById<RadioButton>(Resource.Id.radioNewSimColor);
            oldSimRadio = FindViewById<RadioButton>(Resource.Id.radioOldSimColor);
            newSimRadio.Click += onRadioButtonClicked;
            oldSimRadio.Click += onRadioButtonClicked;

            newSimRadio.SetText(Resource.String.SIMType_NewSim_Text);
            oldSimRadio.SetText(Resource.String.SIMType_OldSim_Text);

            // Only the SIM stage shows the SIM type selector. On a retake the previously saved
            // choice is pre-checked, so the capture check at the button passes without a new tap.
            if (camType == CAMERA_TYPE.CAMERA_SIM)
            {
                radioSimTypeGroup.Visibility = ViewStates.Visible;
                if (isRetake)
                {
                    if (SharedData.Instance.isOldSim)
                    {
                        oldSimRadio.Checked = true;
                    }
                    else { 
                        newSimRadio.Checked = true;
                    }
                }
            }else{
                radioSimTypeGroup.Visibility = ViewStates.Gone;
            }

            // Spinner positions 0 to 3 follow the order identification, passport, residence
            // registration, address certificate; setCamTitle uses the same order.
            if (camType == CAMERA_TYPE.CAMERA_IDENTIFIER)
            {
                spinner.Visibility = ViewStates.Visible;
                if (SharedData.Instance.idType == ID_TYPE.ID_IDENTIFICATION)
                {
                    spinner.SetSelection(0);
                }
                else if (SharedData.Instance.idType == ID_TYPE.ID_PASSPORT)
                {
                    spinner.SetSelection(1);
                }
                else if (SharedData.Instance.idType == ID_TYPE.ID_RESIDENT_REG)
                {
                    spinner.SetSelection(2);
                }
                else if (SharedData.Instance.idType == ID_TYPE.ID_CERT_ADDRESS)
                {
                    spinner.SetSelection(3);
                }
            }else{
                spinner.Visibility = ViewStates.Gone;
            }

            // The result of this request arrives in OnRequestPermissionsResult under code 108.
            if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) != Permission.Granted)
            {
                // Storage permission has not been granted yet.
                RequestWriteStoragePermission();
            }
        }

        void RequestWriteStoragePermission()
        {
            // The request code 108 must match the case handled in OnRequestPermissionsResult.
            ActivityCompat.RequestPermissions(this, new String[] { Android.Manifest.Permission.WriteExternalStorage }, 108);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            switch (requestCode)
            {
                case 108:
                    {
                        // An empty result array, as from a cancelled request, counts as a denial:
                        // the alert is shown and the activity finishes.
                        if (grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
                        {
                        }
                        else
                        {
                            showAlertWithContent(this.Resources.GetText(Resource.String.Permission_Storage));
                            Finish();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// For an ArrayAdapter the item id equals the position, so the position is cast straight to
        /// ID_TYPE. The camera is refreshed only when the value changes, so reselecting the same
        /// entry does not restart the preview.
        /// </summary>
        void spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            Spinner spinner = (Spinner)sender;
            string toast = spinner.GetItemAtPosition(e.Position).ToString();
            Toast.MakeText(this, toast, ToastLength.Long).Show();
            if (SharedData.Instance.idType != (ID_TYPE) spinner.SelectedItemId)
            {
                SharedData.Instance.idType = (ID_TYPE)spinner.SelectedItemId;
                refreshCamera();
            }
        }

        /// <summary>
        /// Records the tapped choice in SharedData when the button is now checked and shows a toast
        /// for SIM types. It refreshes the camera in every case, so the guide and title match the
        /// new choice.
        /// </summary>
        private void onRadioButtonClicked(object sender, EventArgs e)
        {
            // Is the button now checked?
            RadioButton radButton = (RadioButton)sender;

            bool bStatus = radButton.Checked;

            // Check which radio button was clicked
            switch (radButton.Id)
            {
                case Resource.Id.radio_normal_id:
                    if (bStatus)
                    {
                        SharedData.Instance.idType = ID_TYPE.ID_IDENTIFICATION;
                    }
                    break;
                case Resource.Id.radio_passport_id:
                    if (bStatus)
                    {
                        SharedData.Instance.idType = ID_TYPE.ID_PASSPORT;
                    }
                    break;
                case Resource.Id.radioNewSimColor:
                    if (bStatus)
                    {
                        SharedData.Instance.isOldSim = false;
                        Toast.MakeText(this, this.Resources.GetText(Resource.String.SIMType_NewSim_Toast), ToastLength.Short).Show();
                    }
                    break;
                case Resource.Id.radioOldSimColor:
                    if (bStatus)
                    {
                        SharedData.Instance.isOldSim = true;
                        Toast.MakeText(this, this.Resources.GetText(Resource.String.SIMType_OldSim_Toast), ToastLength.Short).Show();
                    }
                    break;
            }

            refreshCamera();
        }

        /// <summary>
        /// The OK button only dismisses the dialog.
        /// </summary>
        private void showAlertWithContent(string content)
        {
            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
            alert.SetMessage(content);
            alert.SetPositiveButton(this.Resources.GetText(Resource.String.OK), (senderAlert, args) =>
            {
                return;
            });
            Dialog dialog = alert.Create();
            dialog.Show();
        }

        /// <summary>
        /// Builds App._dir as the app's external files directory, then SIMRegister, then the telco
        /// name, then the user name with telco, creating each missing level. OnPictureTaken writes
        /// into App._dir, so this has to run before any capture.
        /// </summary>
        private void CreateDirectoryForPictures()
        {
            App._dir = new Java.IO.File(Android.App.Application.Context.GetExternalFilesDir(null), "SIMRegister");
            if (!App._dir.Exists())
            {
                App._dir.Mkdirs();
            }

            String telCom = SharedData.Instance.getTelcoName(telcomName);
            App._dir = new Java.IO.File(App._dir, telCom);
            if (!App._dir.Exists())
            {
                App._dir.Mkdirs();
            }

            String fullName = SharedData.Instance.getUsernameWithTelco(telCom);
            App._dir = new Java.IO.File(App._dir, fullName);
            if (!App._dir.Exists())
            {
                App._dir.Mkdirs();
            }
        }

        /// <summary>
        /// True when at least one activity answers the image-capture intent; OnCreate closes the
        /// screen otherwise.
        /// </summary>
        private bool IsThereAnAppToTakePictures()
        {
            Intent intent = new Intent(MediaStore.ActionImageCapture);
            IList<ResolveInfo> availableActivities = PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
            return availableActivities != null && availableActivities.Count > 0;
        }

        // CAMERA_PICTURE callback


        static readonly int MAX_PREVIEW_WIDTH = 1080;
        static readonly int MAX_PREVIEW_HEIGHT = 1920;

        /// <summary>
        /// Decodes the JPEG, rotates it to portrait, crops it to the guide rectangle scaled into
        /// image pixels, and saves it under App._dir. It then moves to the next stage, or ends the
        /// activity on retake or after the last stage.
        /// </summary>
        public void OnPictureTaken(byte[] data, Android.Hardware.Camera camera)
        {
            FileOutputStream outStream = null;
            if (data != null)
            {
                try
                {
                    // Write to SD Card
                    String destPath = String.Format("{0}/sim_reg_{1}.jpg", App._dir, GenerateRandomName());

                    // Closed in the finally block even when decoding or cropping throws.
                    outStream = new FileOutputStream(destPath);

                    ByteArrayOutputStream ostream = new ByteArrayOutputStream();
                    var width = RectRight - RectLeft;
                    var height = RectBottom - RectTop;

                    BitmapFactory.Options opt = new BitmapFactory.Options();
                    // Screens taller than 2500 px decode at a quarter of the width and height; for
                    // example a 4000x3000 JPEG becomes 1000x750. Both other branches decode at
                    // full size.
                    if (deviceHeight > 2500)
                    {
                        opt.InSampleSize = 4;
                    }else if (camType == CAMERA_TYPE.CAMERA_FACE || (camType == CAMERA_TYPE.CAMERA_IDENTIFIER && 
                                                                     (SharedData.Instance.idType == ID_TYPE.ID_PASSPORT || 
                                                                      SharedData.Instance.idType == ID_TYPE.ID_RESIDENT_REG|| 
                                                                      SharedData.Instance.idType == ID_TYPE.ID_CERT_ADDRESS)))
                    {
                        opt.InSampleSize = 1;
                    }else{
                        opt.InSampleSize = 1;
                    }
                    Android.Graphics.Bitmap bitmap = Android.Graphics.BitmapFactory.DecodeByteArray(data, 0, data.Length, opt);
                    
                    Matrix matrix = new Matrix();

                    // Rotating 90 degrees matches the SetDisplayOrientation(90) preview and swaps
                    // the sides, so 1000x750 becomes 750x1000.
                    matrix.PostRotate(90);
                    Android.Graphics.Bitmap rotatedBitmap = Android.Graphics.Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, false);
                    bitmap.Recycle();


                    // The cropping runs for these stage and ID type combinations. An identifier
                    // stage with any other ID type saves the whole rotated image, and for that
                    // case Draw uses an invisible full-screen rectangle.
                    if (camType == CAMERA_TYPE.CAMERA_SIM || camType == CAMERA_TYPE.CAMERA_FACE ||
                        (camType == CAMERA_TYPE.CAMERA_IDENTIFIER &&
                        (SharedData.Instance.idType == ID_TYPE.ID_IDENTIFICATION ||
                         SharedData.Instance.idType == ID_TYPE.ID_PASSPORT || SharedData.Instance.idType == ID_TYPE.ID_RESIDENT_REG || 
                            SharedData.Instance.idType == ID_TYPE.ID_CERT_ADDRESS)))
                    {
                        // Maps screen coordinates to bitmap pixels; a 750x1000 bitmap on a
                        // 1080x1920 screen gives scaleX ≈ 0.694 and scaleY ≈ 0.521.
                        float scaleX = (float)rotatedBitmap.Width / deviceWidth;
                        float scaleY = (float)rotatedBitmap.Height / deviceHeight;

                        int statusBarHeight = 0;
                        int resourceId = this.Resources.GetIdentifier("status_bar_height", "dimen", "android");
                        if (resourceId > 0)
                        {
                            statusBarHeight = this.Resources.GetDimensionPixelSize(resourceId);
                        }

                        // newRight is the crop width: the left margin is mirrored on the right.
                        // With RectLeft 120 and scaleX 0.694, newLeft is 83 and the width is 750 -
                        // 166 = 584.
                        int newLeft = (int)(RectLeft * scaleX);
                        int newTop = (int)(RectTop * scaleY);
                        int newRight = rotatedBitmap.Width - (2 * newLeft);
                        int newHeight = (int)(height * scaleY);
                        // On tall screens the face and document crops start higher and reach
                        // further than the scaled rectangle; for example the face stage uses 0.75
                        // of the scaled top and 1.32 times the scaled height. The SIM crop keeps
                        // the plain scaled values.
                        if (deviceHeight > 2500)
                        {
                            if(camType == CAMERA_TYPE.CAMERA_FACE){
                                newTop = (int)(RectTop * scaleY * 0.75);
                                newHeight = (int)(height * scaleY * 1.32);
                            }else if (camType == CAMERA_TYPE.CAMERA_IDENTIFIER){
                                newTop = (int)(RectTop * scaleY * 0.87);
                                newHeight = (int)(height * scaleY * 1.35);

                                if (SharedData.Instance.idType == ID_TYPE.ID_PASSPORT || SharedData.Instance.idType == ID_TYPE.ID_RESIDENT_REG ||
                                    SharedData.Instance.idType == ID_TYPE.ID_CERT_ADDRESS)
                                {
                                    newTop = (int)(RectTop * scaleY * 0.55);
                                    newHeight = (int)(height * scaleY * 1.32);
                                }
                            }else if (camType == CAMERA_TYPE.CAMERA_SIM){
                                newTop = (int)(RectTop * scaleY);
                                newHeight = (int)(height * scaleY);
                            }
                        }

                        // The array is sized for the whole bitmap, but only a newRight x newHeight
                        // block starting at (newLeft, newTop) is copied, with row stride newRight.
                        // Android's GetPixels throws if that block does not lie inside the bitmap.
                        int[] pixels = new int[rotatedBitmap.Width * rotatedBitmap.Height];
                        rotatedBitmap.GetPixels(pixels, 0, newRight, newLeft, newTop, newRight, newHeight);
                        rotatedBitmap.Recycle();
                        // The crop becomes a new bitmap built from the copied pixels, replacing
                        // the recycled full image.
                        rotatedBitmap = Bitmap.CreateBitmap(pixels, 0, newRight, newRight, newHeight, Bitmap.Config.Argb8888);

                        if (camType == CAMERA_TYPE.CAMERA_IDENTIFIER)
                        {
                            // A residence registration crop is turned back by -90 degrees, and the
                            // intermediate crop is recycled once the rotated copy exists.
                            if (SharedData.Instance.idType == ID_TYPE.ID_RESIDENT_REG)
                            {
                                Matrix matrixId = new Matrix();
                                matrixId.PostRotate(-90);
                                Bitmap croppedBitmap = rotatedBitmap;
                                rotatedBitmap = Bitmap.CreateBitmap(rotatedBitmap, 0, 0, rotatedBitmap.Width, rotatedBitmap.Height, matrixId, false);
                                croppedBitmap.Recycle();
                            }
                        }
                    }
                    //save bitmap to file
                    using (var stream = System.IO.File.Create(destPath))
                    {
                        // The final bitmap is written as a JPEG at quality 100 into the file
                        // created for destPath.
                        rotatedBitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);

                        outStream.Write(ostream.ToByteArray());
                        outStream.Close();
                    }
                    rotatedBitmap.Recycle();

                    // Re-enabled here because the capture handler disabled it before TakePicture.
                    btnTakePicture.Enabled = true;
                    // Each stage stores its own path before branching. Without retake the stage
                    // advances and refreshCamera redraws the guide for it; with retake the path
                    // goes to SharedData and the screen closes.
                    if(camType == CAMERA_TYPE.CAMERA_SIM)
                    {
                        imgSimPath = destPath;
                        if (isRetake)
                        {
                            SharedData.Instance.retakeImagePath = destPath;
                            Finish();
                        }
                        else { 
                            camType = CAMERA_TYPE.CAMERA_FACE;
                            refreshCamera();
                        }
                    }
                    else if (camType == CAMERA_TYPE.CAMERA_FACE)
                    {
                        imgFacePath = destPath;
                        if (isRetake)
                        {
                            SharedData.Instance.retakeImagePath = destPath;
                            Finish();
                        }
                        else { 
                            camType = CAMERA_TYPE.CAMERA_IDENTIFIER;
                            refreshCamera();
                        }
                    }
                    else if (camType == CAMERA_TYPE.CAMERA_IDENTIFIER)
                    {
                        imgIdentifierPath = destPath;
                        if (isRetake)
                        {
                            SharedData.Instance.retakeImagePath = destPath;
                            Finish();
                        }
                        else { 
                            //go to input data
                            Intent intentInput = new Intent(this, typeof(InputSimData));
                            intentInput.PutExtra("TelComName", (int)telcomName);
                            intentInput.PutExtra("ImgSimPath", imgSimPath);
                            intentInput.PutExtra("ImgFacePath", imgFacePath);
                            intentInput.PutExtra("ImgIdentifierPath", imgIdentifierPath);

                            SharedData.Instance.selectedSIM = null;

                            StartActivity(intentInput);
                            Finish();
                        }
                    }
                }
                catch (Java.IO.FileNotFoundException e)
                {
                    System.Console.Out.WriteLine(e.Message);
                    Finish();
                }
                catch (Java.IO.IOException e)
                {
                    System.Console.Out.WriteLine(e.Message);
                    Finish();
                }
                finally
                {
                    if (outStream != null)
                    {
                        outStream.Close();
                    }
                }
            }
        }

        /// <summary>
        /// No per-frame work is done; the method exists to satisfy IPreviewCallback.
        /// </summary>
        public void OnPreviewFrame(byte[] b, Android.Hardware.Camera c)
        {
        }

        /// <summary>
        /// Intentionally empty; passing a shutter callback to TakePicture is all that is needed
        /// here.
        /// </summary>
        public void OnShutter()
        {
        }
        /// <summary>
        /// Computes the guide rectangle for the current stage and ID type, stores it in the Rect
        /// fields and strokes it on the overlay. Every LockCanvas is paired with
        /// UnlockCanvasAndPost at the end.
        /// </summary>
        private void Draw()
        {
            Canvas canvas = transparentHolder.LockCanvas();
            Paint paint = new Paint(PaintFlags.AntiAlias);
            paint.SetStyle(Paint.Style.Stroke);
            paint.Color = Color.Green;
            paint.StrokeWidth = 6;

            //init rect
            RectLeft = 50;
            RectRight = RectLeft + deviceWidth - 100;

            float width = RectRight - RectLeft;
            float height = 0;
            if (camType == CAMERA_TYPE.CAMERA_SIM)
            {
                RectLeft = 120;
                RectRight = RectLeft + deviceWidth - 240;

                if (deviceHeight > 2500)
                {
                    RectLeft = 240;
                    RectRight = RectLeft + deviceWidth - 480;
                }

                // SIM example on a 1080x1920 screen: width stays 980 from the default, so height =
                // 980 / 4.8 ≈ 204.2 and RectTop = (1920 - 204.2) / 2 ≈ 857.9, while the drawn
                // sides are 120 and 960.
                height = (float)(width / 4.8);

                RectTop = (float)((deviceHeight - height) / 2);
                RectBottom = RectTop + height;
            }
            else if (camType == CAMERA_TYPE.CAMERA_FACE)
            {
                RectLeft = 100;
                RectRight = RectLeft + deviceWidth - 200;

                width = RectRight - RectLeft;

                // Face example on a 1080x1920 screen: width = 880, height = 880 x 8 / 7 ≈ 1005.7
                // and RectTop ≈ 457.1, which centres the rectangle vertically.
                height = (float)(width * 8.0 / 7.0);

                RectTop = (float)((deviceHeight - height) / 2);

                if (deviceHeight > 2500)
                {
                    RectLeft = 200;
                    RectRight = RectLeft + deviceWidth - 400;

                    width = RectRight - RectLeft;

                    height = (float)(width * 8.0 / 7.0);

                    RectTop = (float)((deviceHeight - height) / 2);
                }

                RectBottom = RectTop + height;

            }
            else if (camType == CAMERA_TYPE.CAMERA_IDENTIFIER)
            {
                if (SharedData.Instance.idType == ID_TYPE.ID_IDENTIFICATION)
                {
                    // The card aspect uses the default 980 px width on normal screens, giving a
                    // height of about 616.4; only tall screens recompute the width from the 110 px
                    // margins.
                    height = (float)(width / 1.59);
                    RectTop = (float)((deviceHeight - height) / 2);

                    if (deviceHeight > 2500)
                    {
                        RectLeft = 110;
                        RectRight = RectLeft + deviceWidth - 220;

                        width = RectRight - RectLeft;

                        height = (float)(width / 1.59);
                        RectTop = (float)((deviceHeight - height) / 2);
                    }

                    RectBottom = RectTop + height;
                }else if (SharedData.Instance.idType == ID_TYPE.ID_PASSPORT || SharedData.Instance.idType == ID_TYPE.ID_RESIDENT_REG ||
                         SharedData.Instance.idType == ID_TYPE.ID_CERT_ADDRESS){
                    RectLeft = 75;
                    RectRight = RectLeft + deviceWidth - 150;

                    width = RectRight - RectLeft;

                    // Portrait documents are 1.42 times taller than wide; on a 1080 px wide screen
                    // the width is 930, the height is 1320.6 and RectTop ≈ 299.7.
                    height = (float)(width * 1.42);
                    RectTop = (float)((deviceHeight - height) / 2);

                    if (deviceHeight > 2500)
                    {
                        RectLeft = 150;
                        RectRight = RectLeft + deviceWidth - 300;

                        width = RectRight - RectLeft;

                        height = (float)(width * 1.42);
                        RectTop = (float)((deviceHeight - height) / 2);
                    }

                    RectBottom = RectTop + height;
                }else{
                    // Any other ID type gets a full-screen rectangle with a transparent,
                    // zero-width stroke. Nothing visible is drawn, and the stored crop bounds
                    // cover the whole screen.
                    RectLeft = 0;
                    RectRight = deviceWidth;
                    RectTop = 0;
                    RectBottom = deviceHeight;

                    paint.Color = Color.Transparent;
                    paint.StrokeWidth = 0;
                }
            }else{
                RectLeft = 0;
                RectRight = deviceWidth;
                RectTop = 0;
                RectBottom = deviceHeight;

                paint.Color = Color.Transparent;
                paint.StrokeWidth = 0;
            }

            // The float bounds are truncated to whole pixels for drawing only; the fields keep
            // their fractional values for cropping.
            Rect dst = new Rect((int)RectLeft, (int)RectTop, (int)RectRight, (int)RectBottom);

            canvas.DrawRect(dst, paint);
            transparentHolder.UnlockCanvasAndPost(canvas);
        }

        /// <summary>
        /// Clears the whole overlay with the Clear blend mode, so the previous stage's rectangle
        /// does not remain under the new one. refreshCamera calls it before Draw.
        /// </summary>
        private void clearCanvas()
        {
            Canvas canvas = transparentHolder.LockCanvas();
            canvas.DrawColor(Color.Transparent, PorterDuff.Mode.Clear);

            transparentHolder.UnlockCanvasAndPost(canvas);
        }

        /// <summary>
        /// Stops the preview and releases the camera so it is free while the activity is paused.
        /// camera is then null, which OnResume relies on to reopen it.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();

            if (camera != null)
            {
                camera.StopPreview();
                camera.Release();
                camera = null;
            }
        }

        /// <summary>
        /// Reopens the camera after a pause. The first resume after OnCreate returns early because
        /// SurfaceCreated opens the camera for the initial start.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            if (camera == null)
            {
                if (isInit)
                {
                    //skip surfaceChange
                    isInit = false;
                    return;
                }

                camera = Android.Hardware.Camera.Open();
                refreshCamera();
            }
        }

        /// <summary>
        /// Deletes this session's photos on back regardless of isRetake.
        /// </summary>
        public override void OnBackPressed()
        {
            base.OnBackPressed();
            //remove junk files
            deleteJunkFiles();
        }

        /// <summary>
        /// Deletes each of the three session paths that exists on disk.
        /// </summary>
        private void deleteJunkFiles()
        {
            Java.IO.File fileSim = new Java.IO.File(imgSimPath);
            Java.IO.File fileFace = new Java.IO.File(imgFacePath);
            Java.IO.File fileIdentifier = new Java.IO.File(imgIdentifierPath);

            if (fileSim.Exists())
            {
                fileSim.Delete();
            }

            if (fileFace.Exists())
            {
                fileFace.Delete();
            }

            if (fileIdentifier.Exists())
            {
                fileIdentifier.Delete();
            }
        }

        /// <summary>
        /// Called for both surfaces. Only the overlay gets the guide drawn, and the camera is
        /// released first so that the second call's Camera.Open does not find it held by the first.
        /// Any failure shows a toast and ends the activity.
        /// </summary>
        public void SurfaceCreated(ISurfaceHolder holder)
        {
            try
            {
                releaseCamera();

                // True for each of the three stages, so the guide is drawn at every stage.
                if (camType == CAMERA_TYPE.CAMERA_SIM || camType == CAMERA_TYPE.CAMERA_FACE || camType == CAMERA_TYPE.CAMERA_IDENTIFIER)
                {
                    if (holder.Equals(transparentHolder))
                    {
                        // Locking on the overlay holder keeps this Draw from overlapping the one
                        // in refreshCamera.
                        lock (transparentHolder)
                        {
                            Draw();
                        }
                    }
                }
                setCamTitle();

                camera = Android.Hardware.Camera.Open();
            }
            catch (Exception e)
            {
                Toast.MakeText(this, this.Resources.GetText(Resource.String.Camera_BackFront_Error), ToastLength.Short).Show();
                Finish();
            }
        }

        private void releaseCamera()
        {
            if (camera != null)
            {
                camera.Release();
                camera = null;
            }
        }

        /// <summary>
        /// Also called once per surface. On the second call camera is already null, so Release
        /// throws, and that exception is swallowed together with any other.
        /// </summary>
        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            try
            {
                if (previewing)
                {
                    camera.Unlock();
                    camera.StopPreview();
                    previewing = false;
                }

                camera.Release();
                camera = null;
                previewing = false;
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Restarts the preview with a 90-degree display rotation and continuous focus. It always
        /// uses the camera surface's holder, even when the change came from the overlay, and
        /// ignores any failure.
        /// </summary>
        public void SurfaceChanged(ISurfaceHolder holder, [GeneratedEnum] Android.Graphics.Format format, int width, int height)
        {
            if (previewing && camera != null)
            {
                camera.StopPreview();
                previewing = false;
            }
            if (camera != null)
            {
                try
                {
                    camera.SetDisplayOrientation(90);
                    setFocus();

                    camera.SetPreviewDisplay(surfaceHolder);
                    camera.StartPreview();
                    previewing = true;

                    setCamTitle();
                }
                catch (Exception e)
                {
                }
            }
        }

        /// <summary>
        /// Restarts the preview and redraws the guide and title for the current camType, which is
        /// how a stage change or ID change becomes visible. It returns early while the camera
        /// surface does not exist yet.
        /// </summary>
        public void refreshCamera()
        {
            if (surfaceHolder.Surface == null)
            {
                return;
            }
            try
            {
                // Stopping can throw when camera is null or no preview is running; either case is
                // ignored so the restart below still runs.
                camera.StopPreview();
            }
            catch (Exception e)
            {
            }

            try
            {
                camera.SetDisplayOrientation(90);
                setFocus();

                camera.SetPreviewDisplay(surfaceHolder);
                camera.StartPreview();
                previewing = true;

                clearCanvas();
                if (camType == CAMERA_TYPE.CAMERA_SIM || camType == CAMERA_TYPE.CAMERA_FACE || camType == CAMERA_TYPE.CAMERA_IDENTIFIER)
                {
                    lock (transparentHolder)
                    {
                        Draw();
                    }
                }
                setCamTitle();
            }
            catch (Exception e)
            {
                // A failure here only shows a toast; unlike SurfaceCreated it does not close the
                // activity.
                Toast.MakeText(this, this.Resources.GetText(Resource.String.Camera_BackFront_Error), ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Both size helpers copy the camera's supported list and defer the choice to
        /// determineBestSize.
        /// </summary>
        public Camera.Size determineBestPreviewSize(Camera.Parameters mParameters)
        {
            List<Camera.Size> sizes = new List<Camera.Size>(mParameters.SupportedPreviewSizes);

            return determineBestSize(sizes);
        }

        public Camera.Size determineBestPictureSize(Camera.Parameters mParameters)
        {
            List<Camera.Size> sizes = new List<Camera.Size>(mParameters.SupportedPictureSizes);

            return determineBestSize(sizes);
        }

        /// <summary>
        /// Picks the widest size that is about 4:3 and whose cost of 16 bytes per pixel fits in the
        /// heap still available. The 4:3 test uses integer division: 640x480 gives 160 == 160 and
        /// passes, 1920x1080 gives 480 vs 360 and fails. If nothing passes, the first listed size
        /// is returned, which throws on an empty list.
        /// </summary>
        protected static Camera.Size determineBestSize(List<Camera.Size> sizes)
        {
            Camera.Size retSize = null;

            // Despite its name, totalMemory is the heap currently in use; memoryLimit is how much
            // the heap can still grow before reaching MaxMemory.
            long totalMemory = Java.Lang.Runtime.GetRuntime().TotalMemory() - Java.Lang.Runtime.GetRuntime().FreeMemory();
            long memoryLimit = Java.Lang.Runtime.GetRuntime().MaxMemory() - totalMemory;

            foreach (var i in sizes)
            {
                int nPixels = i.Width * i.Height;
                long memoryCost = nPixels * 4 * 4;
                bool bKeepRatio = (i.Width / 4 == i.Height / 3);
                bool bBiggerSize = (retSize == null) || (i.Width > retSize.Width);
                bool bMemoryEnough = (memoryCost < memoryLimit);
                if (bKeepRatio && bBiggerSize && bMemoryEnough)
                {
                    retSize = i;
                }
            }

            if (retSize == null)
            {
                return sizes[0];
            }

            return retSize;
        }

        /// <summary>
        /// Builds a 15-character name from a 62-character alphabet, giving 62^15 possible names.
        /// The new Random is seeded from the clock on each call.
        /// </summary>
        private string GenerateRandomName()
        {
            Random random = new Random();
            string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            StringBuilder stringBuilder = new StringBuilder(15);

            for (int i = 0; i < 15; i++)
            {
                stringBuilder.Append(chars[random.Next(chars.Length)]);
            }
            return stringBuilder.ToString();
        }

        void setFocus()
        {
            var p = camera.GetParameters();
            // Continuous picture focus keeps the preview sharp without a tap. SetParameters throws
            // on a camera that does not support it, so such a camera keeps its own focus mode.
            if (!p.SupportedFocusModes.Contains(Android.Hardware.Camera.Parameters.FocusModeContinuousPicture))
            {
                return;
            }
            p.FocusMode = Android.Hardware.Camera.Parameters.FocusModeContinuousPicture;

            camera.SetParameters(p);
        }

        /// <summary>
        /// Sets the title and shows the selector for the current stage: the SIM type radios, the ID
        /// spinner, or neither for the face. It looks up the title view again on every call.
        /// </summary>
        void setCamTitle()
        {
            camTitle = (TextView)FindViewById(Resource.Id.textview_camera_title);

            if (camType == CAMERA_TYPE.CAMERA_SIM)
            {
                camTitle.Text = this.Resources.GetText(Resource.String.Camera_Title_SIM_Photo);

                spinner.Visibility = ViewStates.Gone;
                radioSimTypeGroup.Visibility = ViewStates.Visible;
                // On a retake the saved SIM type is re-checked each time the stage is shown,
                // matching OnCreate.
                if (isRetake)
                {
                    if (SharedData.Instance.isOldSim)
                    {
                        oldSimRadio.Checked = true;
                    }else
                    {
                        newSimRadio.Checked = true;
                    }
                }
            }
            else if (camType == CAMERA_TYPE.CAMERA_FACE)
            {
                camTitle.Text = this.Resources.GetText(Resource.String.Camera_Title_Face_Photo);

                spinner.Visibility = ViewStates.Gone;
                radioSimTypeGroup.Visibility = ViewStates.Gone;
            }
            else if (camType == CAMERA_TYPE.CAMERA_IDENTIFIER)
            {
                camTitle.Text = this.Resources.GetText(Resource.String.Camera_Title_Identifier_Photo);

                spinner.Visibility = ViewStates.Visible;
                radioSimTypeGroup.Visibility = ViewStates.Gone;
                // Keeps the spinner in step with SharedData using the same 0 to 3 position order
                // as OnCreate.
                if (SharedData.Instance.idType == ID_TYPE.ID_IDENTIFICATION)
                {
                    spinner.SetSelection(0);
                }
                else if (SharedData.Instance.idType == ID_TYPE.ID_PASSPORT)
                {
                    spinner.SetSelection(1);
                }else if (SharedData.Instance.idType == ID_TYPE.ID_RESIDENT_REG)
                {
                    spinner.SetSelection(2);
                }else if (SharedData.Instance.idType == ID_TYPE.ID_CERT_ADDRESS)
                {
                    spinner.SetSelection(3);
                }
            }
        }
    }
}
