/*
 * Fills a form from SystemProperties when the activity is created and, when OK is pressed, checks
 * the interval, writes the form back and closes. A changed address or interval is stored together
 * with the flag that asks for a reload or restart, and an unchanged one leaves its flag as it was.
 * The pause checkbox and the two window texts are written on every OK, changed or not.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace EvbeRo
{
    /// <summary>
    /// Lets the user change the server address, the posting interval and the daily pause window. Main and
    /// TrackingService act on the flags it sets.
    /// </summary>
    [Activity(Label = "Settings", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class Settings : Activity
    {
        EditText txtELDEDEXConnect;
        EditText txtIntervalNumber;
        CheckBox chkDisableTracking;
        EditText txtFromTimeDisplay;
        EditText txtToTimeDisplay;
        Button btnOK;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.Settings);

            txtELDEDEXConnect = FindViewById<EditText>(Resource.Id.txtELDEDEXConnect);
            txtIntervalNumber = FindViewById<EditText>(Resource.Id.txtIntervalNumber);
            chkDisableTracking = FindViewById<CheckBox>(Resource.Id.chkDisableTracking);
            txtFromTimeDisplay = FindViewById<EditText>(Resource.Id.txtFromTimeDisplay);
            txtToTimeDisplay = FindViewById<EditText>(Resource.Id.txtToTimeDisplay);
            btnOK = FindViewById<Button>(Resource.Id.btnOK);

            txtELDEDEXConnect.Text = SystemProperties.ELDEDEXConnectionString;
            txtIntervalNumber.Text = SystemProperties.PostIntervalTime.ToString();
            chkDisableTracking.Checked = SystemProperties.DisableTrackingChecked;
            txtFromTimeDisplay.Text = SystemProperties.DisableTrackingFromDate;
            txtToTimeDisplay.Text = SystemProperties.DisableTrackingToDate;

            btnOK.Click += new EventHandler(btnOK_Click);
        }

        void btnOK_Click(object sender, EventArgs e)
        {
            int interval;
            // A blank, non-numeric, zero or negative entry such as "0" or "-5" stops here with a
            // toast before any field is saved, and the form stays open.
            if (!int.TryParse(txtIntervalNumber.Text, out interval) || interval <= 0)
            {
                Toast.MakeText(this, "The interval must be a whole number of seconds greater than 0.", ToastLength.Short).Show();
                return;
            }

            // Main re-checks a changed address when it resumes.
            if (txtELDEDEXConnect.Text != SystemProperties.ELDEDEXConnectionString)
            {
                SystemProperties.ELDEDEXConnectionString = txtELDEDEXConnect.Text;
                SystemProperties.ReloadELDEDEXConnection = true;
            }

            // TrackingService restarts LocationService so that the new interval is used.
            if (interval != SystemProperties.PostIntervalTime)
            {
                // For example, with 30 stored, entering 60 stores 60 and sets the flag, while
                // entering 30 again sets nothing.
                SystemProperties.PostIntervalTime = interval;
                SystemProperties.RestartLocationService = true;
            }

            SystemProperties.DisableTrackingChecked = chkDisableTracking.Checked;
            SystemProperties.DisableTrackingFromDate = txtFromTimeDisplay.Text;
            SystemProperties.DisableTrackingToDate = txtToTimeDisplay.Text;

            // Finish comes only after every write, so the activity that resumes next reads the new
            // values and flags.
            Finish();
        }
    }
}
