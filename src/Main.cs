/*
 * Runs the app's main screen: it connects to a data server, logs the user in, lets them pick what
 * to track, and starts or stops a background TrackingService. On the first launch, StartupSystem
 * shows a progress dialog and then either asks for the server address or goes straight to
 * checkRego. A valid address reply also leads to checkRego, which starts any saved tracking or
 * opens the login dialog. State shared with other screens lives in SystemProperties: address,
 * credentials, contact ID, token, tracking type and target, and the tracking flag. Network calls
 * use RestSharp's ExecuteAsync, and several callbacks post their view work through RunOnUiThread.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Locations;
using System.IO;
using System.Json;
using JsonObject = System.Json.JsonObject;

using RestSharp;
using PushSharp;
using PushSharp.Client;

namespace EvbeRo
{
    /// <summary>
    /// MainLauncher makes this the activity started from the launcher icon, and the screen is fixed
    /// to portrait.
    /// </summary>
    [Activity(
        Label = "ELDEDEX Tracking"
        , MainLauncher = true
        , Icon = "@drawable/icon"
        , ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class Main : Activity
    {

        const string TAG = "ELDEDEX Tracking System";
        /// <summary>
        /// Passed to StartActivityForResult when opening the selection list and matched again in
        /// OnActivityResult, so it must differ from any other request code this activity uses.
        /// </summary>
        public const int SELECTED_ENTITY_REQUESTID = 1;

        Button btnSelectItem;
        Button btnStartStopTracking;
        Button btnSettings;
        Button btnMessages;
        Spinner ddTrackingType;
        TextView lblVersion;

        /// <summary>
        /// These three flags stop the same dialog from being opened twice when several paths ask
        /// for it; each is set after Show and cleared where its dialog is dismissed.
        /// </summary>
        public bool ELDEDEXConnectDialogVisible = false;
        public bool ProgressVisible = false;
        public bool LoginDialogVisible = false;

        public bool messagingServiceEnabled = false;

        /// <summary>
        /// Starts true and is set to false only when the server's security probe replies with
        /// "false".
        /// </summary>
        public bool IsSecurityOn = true;

        /// <summary>
        /// Created only in StartupSystem; ProgressVisible tells whether it is showing, so Dismiss
        /// is only called on a live dialog.
        /// </summary>
        ProgressDialog progress;
        
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.Main);

            // The shared flag is set before the startup sequence runs, so recreating this activity
            // does not repeat the connection and login checks while the flag stays set.
            if (!SystemProperties.IsAppLoaded)
            {
                Android.Util.Log.Info("ELDEDEX Tracking", "Main.OnCreate(): StartupSystem()");
                SystemProperties.IsAppLoaded = true;
                StartupSystem();
            }

            btnMessages = FindViewById<Button>(Resource.Id.btnMessages);

            lblVersion = FindViewById<TextView>(Resource.Id.lblVersion);
            lblVersion.Text = SystemProperties.version;

            // Library checks that the device and manifest support push registration, run on every
            // create before the registration ID is looked at.
            PushClient.CheckDevice(this);
            PushClient.CheckManifest(this);

            // A blank stored push ID means no registration is known, so any old registration is
            // dropped and a new one requested with the receiver's sender IDs; the ID itself is
            // read later in StartTrackingService.
            if (SystemProperties.PushNotificationID == ""){
                SystemProperties.writeLogToFile("PUSH NOTIFICATION BLANK");
                RunOnUiThread(() =>
                {
                    PushClient.UnRegister(this);
                    PushClient.Register(this, PushHandlerBroadcastReceiver.SENDER_IDS);
                });
            }
            
            setupForm();

            // GPS is checked only when the activity is created, and the alert only informs the
            // user; the app keeps running with GPS off.
            LocationManager locationManager = (LocationManager)GetSystemService(Context.LocationService);
            if (!locationManager.IsProviderEnabled(LocationManager.GpsProvider))
            {
                showSettingsAlert();
            }
        }

        protected override void OnResume()
        {
            Android.Util.Log.Info("ELDEDEX Tracking", "Main.OnResume(): OnResume called.");

            base.OnResume();

            // The reload flag is cleared before the check, so one request triggers one
            // revalidation of the saved address.
            if (SystemProperties.ReloadELDEDEXConnection == true)
            {
                SystemProperties.ReloadELDEDEXConnection = false;
                validateELDEDEXConnect();
            }
        }

        protected override void OnPause()
        {
            Android.Util.Log.Info("ELDEDEX Tracking", "Main.OnPause(): OnPause called.");
            base.OnPause();

            // A progress dialog left showing would outlive the paused window, so it is dismissed
            // and the flag cleared so later paths do not dismiss it again.
            if (ProgressVisible)
            {
                progress.Dismiss();
                ProgressVisible = false;
            }
        }

        /// <summary>
        /// Leaving this empty stops the back key from finishing the main screen.
        /// </summary>
        public override void OnBackPressed()
        {
            //do nothing
        }

        protected override void OnStart()
        {
            Android.Util.Log.Info("ELDEDEX Tracking", "Main.OnStart(): OnStart called.");
            SystemProperties.writeLogToFile("Main.OnStart(): OnStart called.");
            base.OnStart();
        }

        protected override void OnStop()
        {
            Android.Util.Log.Info("ELDEDEX Tracking", "Main.OnStop(): OnStop called.");
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            Android.Util.Log.Info("ELDEDEX Tracking", "Main.OnDestroy(): OnDestroy called.");
            SystemProperties.writeLogToFile("Main.OnDestroy(): OnDestroy called.");
            base.OnDestroy();
        }

        protected override void OnRestart()
        {
            Android.Util.Log.Info("ELDEDEX Tracking", "Main.OnRestart(): OnRestart called.");
            base.OnRestart();
        }
        
        /// <summary>
        /// GetButton only returns a button after Show, which is why the click handler is attached
        /// after the dialog is displayed.
        /// </summary>
        public void showSettingsAlert()
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetTitle("GPS Disabled");
            builder.SetMessage("GPS must be enabled to use ELDEDEX Tracking. Go to Settings -> Location Services and enable GPS.");
            builder.SetPositiveButton("OK", delegate { });
            AlertDialog dialog = builder.Create();
            dialog.Show();
            Android.Widget.Button b = dialog.GetButton((int)DialogButtonType.Positive);
            b.Click += (obj, arg) =>
            {
                dialog.Dismiss();
            };
        }
        
        private void StartupSystem()
        {
            // Indeterminate progress dialog; it stays up until checkRego, a successful login or
            // OnPause dismisses it.
            if (!ProgressVisible){
                progress = ProgressDialog.Show(this, "Loading...", "Loading...", true);
                ProgressVisible = true;
            }

            // A blank address means none has been entered yet; otherwise the saved address and
            // login data are trusted as they are, without contacting the server here.
            if (SystemProperties.ELDEDEXConnectionString == "")
            {
                showELDEDEXConnect();
            }
            else
            {
                checkRego();
            }
        }

        /// <summary>
        /// Attaching Click to the positive button after Show replaces the dialog's default handler,
        /// which would dismiss on any click; the dialog therefore stays open until a reply from the
        /// server is accepted.
        /// </summary>
        private void showELDEDEXConnect(){
            if (ELDEDEXConnectDialogVisible)
                return;

            View eldedexConnectView = LayoutInflater.Inflate(Resource.Layout.alert_dialog_connection_entry, null);

            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetTitle("ELDEDEX Connect");
            builder.SetCancelable(false);
            builder.SetView(eldedexConnectView);
            builder.SetPositiveButton("OK", delegate { });
            AlertDialog dialog = builder.Create();
            dialog.Show();
            ELDEDEXConnectDialogVisible = true;

            // Prefilled with the current address so a wrong one can be corrected rather than
            // retyped.
            EditText connectionEdit = dialog.FindViewById(Resource.Id.connectionstring_edit) as EditText;
            connectionEdit.Text = SystemProperties.ELDEDEXConnectionString;

            Android.Widget.Button b = dialog.GetButton((int)DialogButtonType.Positive);

            b.Click += (obj, arg) =>
            {
                bool Validate = false;
                // Empty input is rejected; a non-empty address is saved before it is tested, so a
                // failing address stays stored in SystemProperties.
                if (dialog != null && connectionEdit != null && connectionEdit.Text != null && connectionEdit.Text != "")
                {
                    Validate = true;
                    SystemProperties.ELDEDEXConnectionString = connectionEdit.Text;
                }
                
                if (!Validate)
                {
                    Toast.MakeText(this, "Please Enter a ELDEDEX Connection address.", ToastLength.Short).Show();
                }
                else
                {
                    try
                    {
                        RestClient client = new RestClient(SystemProperties.ELDEDEXConnectionString);
                        // The security probe needs no action data and is used both to test that
                        // the address reaches the right server and to learn whether login is
                        // required.
                        var request = new RestRequest("/API/DataAPI/PerformAction?ActionName=IsSecurityOn&ActionData=");

                        // ExecuteAsync returns at once and the callback runs later, so everything
                        // that touches views is posted back with RunOnUiThread.
                        client.ExecuteAsync(request, response =>
                        {
                            // The reply is judged by substring: "true" means a valid server with
                            // security on, "false" a valid server with security off, and an empty
                            // body or an error page containing neither word counts as a wrong
                            // address.
                            if(response.Content == null || !(response.Content.Contains("true") || response.Content.Contains("false")))
                            {
                                RunOnUiThread(() =>
                                {
                                    Toast.MakeText(this, "Invalid ELDEDEX Connection.  Please check connection URL is correct and you are running ELDEDEX Data Server Build 1.0.3.0 or above.", ToastLength.Long).Show();
                                });
                                return;
                            }
                            else
                            {
                                RunOnUiThread(() =>
                                {
                                    // A reply containing "false" fills in fixed default
                                    // credentials so the username and password test in checkRego
                                    // passes; contact ID and access token are still required.
                                    if (response.Content.Contains("false"))
                                    {
                                        SystemProperties.Username = "admin";
                                        SystemProperties.Password = "admin";
                                        IsSecurityOn = false;
                                    }

                                    // The dialog is dismissed and the visibility flag is cleared
                                    // only after a valid reply. An invalid address keeps the
                                    // non-cancelable dialog up, and clearing the flag lets
                                    // showELDEDEXConnect() open it again later.
                                    dialog.Dismiss();
                                    ELDEDEXConnectDialogVisible = false;
                                    checkRego();
                                });
                            }
                        });
                        
                    }
                    catch (Exception ex)
                    {
                        // Only errors raised while building or sending the request land here;
                        // failures inside the async callback are handled by the content check
                        // above.
                        Android.Util.Log.Info("ELDEDEX Tracking", "Main.showELDEDEXConnect(): ERROR OCCURRED: " + ex.Message);
                        Toast.MakeText(this, "Invalid ELDEDEX Connection", ToastLength.Short).Show();
                    }
                }
            };
        }

        /// <summary>
        /// Repeats the security probe with the saved address and no dialog, for use when the
        /// address may have changed; a bad reply falls back to the address dialog.
        /// </summary>
        public void validateELDEDEXConnect()
        {
            try
            {
                RestClient client = new RestClient(SystemProperties.ELDEDEXConnectionString);
                var request = new RestRequest("/API/DataAPI/PerformAction?ActionName=IsSecurityOn&ActionData=");

                client.ExecuteAsync(request, response =>
                {
                    if (response.Content == null || !(response.Content.Contains("true") || response.Content.Contains("false")))
                    {
                        RunOnUiThread(() =>
                        {
                            Toast.MakeText(this, "Invalid ELDEDEX Connection", ToastLength.Short).Show();
                            showELDEDEXConnect();
                        });
                        return;
                    }
                    else
                    {
                        RunOnUiThread(() =>
                        {
                            if (response.Content.Contains("false"))
                            {
                                SystemProperties.Username = "admin";
                                SystemProperties.Password = "admin";
                                IsSecurityOn = false;
                            }
                            checkRego();
                        });
                    }
                });

            }
            catch (Exception ex)
            {
                Android.Util.Log.Info("ELDEDEX Tracking", "Main.validateELDEDEXConnect(): ERROR OCCURRED: " + ex.Message);
                Toast.MakeText(this, "Invalid ELDEDEX Connection", ToastLength.Short).Show();
                showELDEDEXConnect();
            }
        }

        /// <summary>
        /// Login counts as done only when all four values are set and the contact ID is nonzero; no
        /// server call is made, so stored values are used as they are.
        /// </summary>
        public void checkRego()
        {
            if (SystemProperties.Username != "" && SystemProperties.Password != "" 
                && SystemProperties.CurrentContactID != 0 && SystemProperties.AccessToken != "")
            {
                // Tracking is resumed before the progress dialog is dismissed, so the "Now
                // Tracking" toast appears during startup when tracking was on.
                StartTrackingOnStartup();

                if (ProgressVisible)
                {
                    progress.Dismiss();
                    ProgressVisible = false;
                }
                ProgressVisible = false;
            }
            else
            {
                ShowLogon();
            }
        }
        
        /// <summary>
        /// Uses the same button-override pattern as the address dialog, so a rejected login keeps
        /// the non-cancelable dialog open for another try.
        /// </summary>
        public void ShowLogon()
        {
            if (LoginDialogVisible)
                return;

            try
            {
                View loginView = LayoutInflater.Inflate(Resource.Layout.alert_dialog_User_Login, null);

                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle("User Login");
                builder.SetView(loginView);
                builder.SetCancelable(false);
                builder.SetPositiveButton("OK", delegate { });
                AlertDialog dialog = builder.Create();
                
                dialog.Show();
                LoginDialogVisible = true;
                EditText txtUserName = dialog.FindViewById(Resource.Id.txtUserName) as EditText;
                EditText txtPassword = dialog.FindViewById(Resource.Id.txtPassword) as EditText;

                Android.Widget.Button b = dialog.GetButton((int)DialogButtonType.Positive);

                b.Click += (obj, arg) =>
                {
                    // Both fields must be non-empty before any request is sent; the check runs on
                    // every click.
                    if (txtUserName.Text == null || txtUserName.Text == "" || txtPassword.Text == null || txtPassword.Text == "")
                    {
                        Toast.MakeText(this, "You must enter a User Name and Password.", ToastLength.Short).Show();
                    }
                    else
                    {
                        Toast.MakeText(this, "Logging In..", ToastLength.Long).Show();

                        RestClient client = new RestClient(SystemProperties.ELDEDEXConnectionString);
                        // The credentials go in the POST body as JSON built by BuildLogonBody,
                        // while the query string only names the action.
                        var request = new RestRequest("/API/DataAPI/PerformAction?ActionName=Logon&ActionData=", Method.POST);
                        request.AddParameter("text/xml", BuildLogonBody(txtUserName.Text, txtPassword.Text), ParameterType.RequestBody);
                        client.ExecuteAsync(request, response =>
                        {
                            //result is INVALID LOGIN or blank
                            if (response.Content == "null" || response.Content == "" || response.Content.Contains("INVALID LOGIN"))
                            {
                                RunOnUiThread(() =>
                                {
                                    Toast.MakeText(this, "Invalid login details supplied", ToastLength.Short).Show();
                                });
                            }
                            else
                            {
                                // When the reply cannot be read, StoreLogonReply has already
                                // queued the address dialog, so the callback returns without
                                // storing credentials.
                                if (!StoreLogonReply(response.Content))
                                    return;
                                // Credentials are saved only after the contact ID and token were
                                // stored, so a later checkRego sees all four values together.
                                SystemProperties.Username = txtUserName.Text;
                                SystemProperties.Password = txtPassword.Text;

                                dialog.Dismiss();
                                if (ProgressVisible)
                                {
                                    progress.Dismiss();
                                    ProgressVisible = false;
                                }
                                ProgressVisible = false;
                                LoginDialogVisible = false;
                            }
                        });
                    }
                };

            }
            catch (Exception ex)
            {
                Android.Util.Log.Info("ELDEDEX Tracking", "Main.ShowLogon(): ERROR OCCURRED: " + ex.Message);
                showELDEDEXConnect();
            }
        }

        /// <summary>
        /// Repeats the login with the saved credentials and no dialog; a rejection opens the login
        /// dialog, and an accepted reply resumes tracking and dismisses the progress dialog.
        /// </summary>
        public void ValidateLogon()
        {
            try
            {
                RestClient client = new RestClient(SystemProperties.ELDEDEXConnectionString);
                var request = new RestRequest("/API/DataAPI/PerformAction?ActionName=Logon&ActionData=", Method.POST);
                request.AddParameter("text/xml", BuildLogonBody(SystemProperties.Username, SystemProperties.Password), ParameterType.RequestBody);

                client.ExecuteAsync(request, response =>
                {
                    //result is INVALID LOGIN or blank
                    if (response.Content == "null" || response.Content == "" || response.Content.Contains("INVALID LOGIN"))
                    {
                        RunOnUiThread(() =>
                        {
                            ShowLogon();
                        });
                    }
                    else
                    {
                        // A reply that is not readable JSON stops here; the address dialog has
                        // already been queued by StoreLogonReply.
                        if (!StoreLogonReply(response.Content))
                            return;
                        RunOnUiThread(() =>
                        {
                            StartTrackingOnStartup();

                            if (ProgressVisible)
                            {
                                progress.Dismiss();
                                ProgressVisible = false;
                            }
                            ProgressVisible = false;
                        });
                    }
                });
            }
            catch (Exception ex)
            {
                // Errors raised while building or sending the request send the user back to the
                // address dialog.
                Android.Util.Log.Info("ELDEDEX Tracking", "Main.ValidateLogon(): ERROR OCCURRED: " + ex.Message);
                showELDEDEXConnect();
            }
        }

        /// <summary>
        /// Stores the contact ID and access token from a login reply. JsonValue converts implicitly
        /// to int and string here: CurrentContactID must be numeric and AccessToken a string, or the
        /// assignment throws, the reply counts as a wrong address and the user is asked for it again.
        /// </summary>
        private bool StoreLogonReply(string reply)
        {
            try
            {
                var json = JsonValue.Parse(reply);
                SystemProperties.CurrentContactID = json["CurrentContactID"];
                SystemProperties.AccessToken = json["AccessToken"];
                return true;
            }
            catch (Exception ex)
            {
                Android.Util.Log.Info("ELDEDEX Tracking", "Main.StoreLogonReply(): ERROR OCCURRED: " + ex.Message);
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, "Invalid ELDEDEX Connection", ToastLength.Short).Show();
                    showELDEDEXConnect();
                });
                return false;
            }
        }

        /// <summary>
        /// JsonObject handles escaping, so quotes or backslashes in the user name or password stay
        /// valid JSON; the result is an object with UserName and Password string members.
        /// </summary>
        private static string BuildLogonBody(string userName, string password)
        {
            var body = new JsonObject();
            body.Add("UserName", userName);
            body.Add("Password", password);
            return body.ToString();
        }

        /// <summary>
        /// Must run after SetContentView, since it looks up the buttons and spinner that the other
        /// form methods use.
        /// </summary>
        private void setupForm()
        {
            btnSelectItem = FindViewById<Button>(Resource.Id.btnSelectItem);
            btnStartStopTracking = FindViewById<Button>(Resource.Id.btnStartStopTracking);

            btnSettings = FindViewById<Button>(Resource.Id.btnSettings);

            //Spinners
            ddTrackingType = FindViewById<Spinner>(Resource.Id.ddTrackingType);
            // The spinner's entries come from the TrackingTypes resource, and their text is
            // compared with literals such as "Track Me" elsewhere in this class.
            var adapter = ArrayAdapter.CreateFromResource(this, Resource.Array.TrackingTypes, Android.Resource.Layout.SimpleSpinnerItem);
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            ddTrackingType.Adapter = adapter;

            // Restores the saved tracking type as the spinner's selection before the change
            // handler is attached.
            if (SystemProperties.EntityTrackingType != null)
            {
                ddTrackingType.SetSelection(adapter.GetPosition(SystemProperties.EntityTrackingType));
            }

            // The spinner fires ItemSelected on its first layout too; TrackingType_ItemSelected
            // ignores that when the selection matches the saved type, so a restored choice is not
            // cleared.
            ddTrackingType.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(TrackingType_ItemSelected);

            btnSelectItem.Click += new EventHandler(btnSelectItem_Click);
            btnStartStopTracking.Click += new EventHandler(btnStartStopTracking_Click);

            btnSettings.Click += (sender, e) =>
            {
                Intent intent = new Intent(this, typeof(Settings));
                this.StartActivity(intent);
            };

            // Messaging is only opened while tracking is on; otherwise a toast explains why.
            btnMessages.Click += (sender, e) =>
            {
                if (SystemProperties.IsTracking == false)
                {
                    Toast.MakeText(this, "You must be tracking an item to send/receive messages.",ToastLength.Long).Show();
                }
                else
                {
                    Intent intent = new Intent(this, typeof(Messaging));
                    this.StartActivity(intent);
                }
            };

            // Sets button texts and enabled states from the shared state once the handlers are in
            // place.
            SetupItemSelectButton();
        }
        
        void btnSelectItem_Click(object sender, EventArgs e)
        {
            Intent selectList = new Intent();
            selectList.SetClass(this, typeof(Selector_List));
            // The DataType extra chooses the list contents: "Assets" or "People". "Track Me" sends
            // no extra, since the select button is disabled in that mode.
            if (SystemProperties.EntityTrackingType == "Track Assets/Vehicles")
                selectList.PutExtra("DataType", "Assets");
            else if (SystemProperties.EntityTrackingType == "Track People")
                selectList.PutExtra("DataType", "People");
            
            StartActivityForResult(selectList, SELECTED_ENTITY_REQUESTID);
        }

        /// <summary>
        /// Only the selection request is handled. A null result keeps the earlier choice, and a
        /// missing EntityID reads as 0, which leaves tracking disabled.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            switch (requestCode)
            {
                case SELECTED_ENTITY_REQUESTID:
                    if (data != null)
                    {
                        SystemProperties.EntityTrackingDisplay = data.GetStringExtra("EntityDisplay");
                        SystemProperties.EntityTrackingID = data.GetIntExtra("EntityID", 0);
                    }
                    // Runs even with no result, so the button text and states are refreshed
                    // whenever the list closes.
                    SetupItemSelectButton();
                    break;
                    
            }
        }

        void TrackingType_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // Only a real change of type clears the chosen target, so reselecting the same type
            // keeps it.
            if (SystemProperties.EntityTrackingType == null || SystemProperties.EntityTrackingType != (string)ddTrackingType.SelectedItem)
            {
                SystemProperties.EntityTrackingType = (string)ddTrackingType.SelectedItem;
                SystemProperties.EntityTrackingDisplay = "";
                // "Track Me" targets the logged-in contact's ID; the other types reset the ID to 0
                // so a new target must be picked from the list.
                if (SystemProperties.EntityTrackingType == "Track Me")
                {
                    SystemProperties.EntityTrackingID = SystemProperties.CurrentContactID;
                }
                else
                {
                    SystemProperties.EntityTrackingID = 0;
                }
                SetupItemSelectButton();
            }
        }

        private void SetupItemSelectButton()
        {
            // A picked target's display text wins; otherwise the prompt matches the type. For
            // example, type "Track People" with ID 0 shows "Select Person to Track...", and an
            // unknown type leaves the text unchanged.
            if (SystemProperties.EntityTrackingID != 0 && SystemProperties.EntityTrackingDisplay != "")
            {
                btnSelectItem.Text = SystemProperties.EntityTrackingDisplay;
            }
            else if (SystemProperties.EntityTrackingType == "Track Assets/Vehicles")
            {
                btnSelectItem.Text = "Select Asset/Vehicle to Track...";
            } 
            else if (SystemProperties.EntityTrackingType == "Track Me")
            {
                btnSelectItem.Text = "Tracking Me";
            } 
            else if (SystemProperties.EntityTrackingType == "Track People")
            {
                btnSelectItem.Text = "Select Person to Track...";
            }

            if (SystemProperties.IsTracking == true)
            {
                btnStartStopTracking.Text = "Stop Tracking";
            } 
            else
            {
                btnStartStopTracking.Text = "Start Tracking";
            }

            SetFormEditability();
        }

        /// <summary>
        /// Example: while tracking, the spinner and select button are disabled, but Start/Stop
        /// keeps its state so tracking can be stopped. When not tracking, "Track People" with ID 0
        /// disables Start; "Track Me" enables Start and disables select.
        /// </summary>
        private void SetFormEditability()
        {
            //dont let them edit settings if we are tracking
            if (SystemProperties.IsTracking == true)
            {
                ddTrackingType.Enabled = false;
                btnSelectItem.Enabled = false;
            }
            else
            {
                ddTrackingType.Enabled = true;
                var ItemSelected = false;
                if (SystemProperties.EntityTrackingID != 0 && SystemProperties.EntityTrackingDisplay != "")
                {
                    ItemSelected = true;
                }

                if (ItemSelected || SystemProperties.EntityTrackingType == "Track Me")
                {
                    btnStartStopTracking.Enabled = true;
                }
                else
                { 
                    btnStartStopTracking.Enabled = false; 
                }

                if (SystemProperties.EntityTrackingType == "Track Me")
                {
                    btnSelectItem.Enabled = false;
                }
                else
                {
                    btnSelectItem.Enabled = true;
                }
            }
        }
        
        private void btnStartStopTracking_Click(object sender, EventArgs e)
        {
            // A target is needed unless the type is "Track Me", whose ID is filled in just below.
            if (SystemProperties.EntityTrackingID == 0 && SystemProperties.EntityTrackingType != "Track Me")
            {
                Toast.MakeText(this, "No Item has been selected to track.", ToastLength.Short).Show();
            }
            else
            {
                if (SystemProperties.IsTracking == true)
                {
                    // The flag is changed after the service call and before SetupItemSelectButton,
                    // so button text and enabled states reflect the new state.
                    StopTrackingService();
                    SystemProperties.IsTracking = false;
                }
                else
                {
                    // "Track Me" takes the logged-in contact's ID here, since the type may have
                    // been selected before the login, while CurrentContactID was still 0.
                    if (SystemProperties.EntityTrackingType == "Track Me")
                        SystemProperties.EntityTrackingID = SystemProperties.CurrentContactID;
                    StartTrackingService();
                    SystemProperties.IsTracking = true;
                }
                SetupItemSelectButton();
            }
        }

        /// <summary>
        /// Restarts the service at startup only when the shared state says tracking is on with a
        /// type and a nonzero target ID.
        /// </summary>
        private void StartTrackingOnStartup()
        {
            if (SystemProperties.IsTracking && SystemProperties.EntityTrackingType != "" && SystemProperties.EntityTrackingID != 0)
            {
                StartTrackingService();
            }
        }

        private void StartTrackingService()
        {
            // Fills a blank push ID from the push client's registration before the service starts;
            // the lookup may still return a blank ID if registration has not finished.
            if (SystemProperties.PushNotificationID == ""){
                SystemProperties.PushNotificationID = PushClient.GetRegistrationId(this);
            }

            // StartService on an already running service does not start a second instance; the
            // toast names the current display text, which is blank for "Track Me".
            var trackingProcess = new Intent(this, typeof(TrackingService));
            this.StartService(trackingProcess);
            Toast.MakeText(this, "Now Tracking " + SystemProperties.EntityTrackingDisplay + ".", ToastLength.Short).Show();
        }

        private void StopTrackingService()
        {
            // An intent for the same service type is enough for StopService to stop the running
            // instance.
            var trackingProcess = new Intent(this, typeof(TrackingService));
            this.StopService(trackingProcess);
            Toast.MakeText(this, "Stopped Tracking " + SystemProperties.EntityTrackingDisplay + ".", ToastLength.Short).Show();
        }
    }

}
