/*
 * Holds the app's shared settings and a small file logger as static members, so any activity or
 * service can reach them without an instance. Nearly every property wraps the default shared
 * preferences of Application.Context. Each get opens the store and reads one key with a fallback
 * value. Each set opens an editor, writes that one key and commits it at once, so values survive a
 * process restart. Only version, supportEmail, logWriteFlag, the current dialog and IsAppLoaded
 * live purely in memory and are lost when the process ends. LoginDataTokenObject is a separate
 * plain holder that pairs a contact ID with an access token.
 */
using System;
using System.Json; 
using System.IO;
 

using Android.App;
using Android.Content;
using Android.Preferences; 
using Android.OS;

namespace EvbeRo
{
	internal class SystemProperties
	{  
        /// <summary>
        /// A fixed literal, so changing the version label shown by the app means editing this
        /// string.
        /// </summary>
        public static string version = "v1.0.1.0";
        public static string supportEmail = "support@tracking.example";
        /// <summary>
        /// Guard for writeLogToFile. While it is true a write is under way, and any further log
        /// text is dropped rather than queued.
        /// </summary>
        public static bool logWriteFlag = false;

        /// <summary>
        /// Appends one timestamped line to a per-day text file in the root of external storage. A
        /// message logged at 14:05:09 is written as "[day/month/year 14:05:09] message", using the
        /// 24-hour clock. The file name carries the day, month and four-digit year with no
        /// separators, so each calendar day gets its own file and that day's lines accumulate in
        /// it. Any failure, such as missing or unmounted storage, is swallowed and only resets the
        /// guard, so a log call never throws to its caller.
        /// </summary>
        public static void writeLogToFile(string logText)
        {
            try
            {
                // Text that arrives while the flag is set is discarded, not retried.
                if (logWriteFlag == false)
                {
                    logWriteFlag = true;
                    // The true flag passed to StreamWriter below opens the file in append mode, so
                    // earlier lines from the same day are kept.
                    string filePath = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "log_" + DateTime.Now.ToString("ddMMyyyy") + ".txt");
                    using System.IO.StreamWriter file = new System.IO.StreamWriter(filePath, true);
                    file.WriteLine("[" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "] " + logText);
                    file.Close();
                    // This is only reached on success. If a write throws, the catch clears the
                    // flag and the using declaration closes the file.
                    logWriteFlag = false;
                }
            }
            catch (Exception)
            {
                // Clearing the flag here keeps one failed write from blocking every later log
                // call.
                logWriteFlag = false;
            }
        }

        #region Settings 

        /// <summary>
        /// Stored under the key "ConnectionString", not under the property name. An unset key reads
        /// as an empty string, so an empty result means nothing or an empty string was saved.
        /// </summary>
        public static string ELDEDEXConnectionString
        {
            get
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                return prefs.GetString("ConnectionString", "");
            }
            set
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                ISharedPreferencesEditor editor = prefs.Edit();
                editor.PutString("ConnectionString", value); 
                editor.Commit();
            }
        }
 
        /// <summary>
        /// Username and Password use keys equal to their property names and read as empty strings
        /// until first set.
        /// </summary>
        public static string Username
        {
            get
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                return prefs.GetString("Username", "");
            }
            set
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                ISharedPreferencesEditor editor = prefs.Edit();
                editor.PutString("Username", value);
                editor.Commit();
            }
        }

        /// <summary>
        /// Each set commits immediately, so a value written here is on disk before the setter
        /// returns.
        /// </summary>
        public static string Password
        {
            get
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                return prefs.GetString("Password", "");
            }
            set
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                ISharedPreferencesEditor editor = prefs.Edit();
                editor.PutString("Password", value);
                editor.Commit();
            }
        }

        /// <summary>
        /// EntityTrackingType, EntityTrackingDisplay and EntityTrackingID are written as separate
        /// preferences, each with its own commit. A reader running between two sets can see a new
        /// value for one beside an old value for another.
        /// </summary>
        public static string EntityTrackingType
        {
            get
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                return prefs.GetString("EntityTrackingType", "");
            }
            set
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                ISharedPreferencesEditor editor = prefs.Edit();
                editor.PutString("EntityTrackingType", value);
                editor.Commit();
            }
        }

        /// <summary>
        /// Defaults to false, so a fresh install reports not tracking until something sets it.
        /// </summary>
        public static bool IsTracking
        {
            get
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                return prefs.GetBoolean("IsTracking", false);
            }
            set
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                ISharedPreferencesEditor editor = prefs.Edit();
                editor.PutBoolean("IsTracking", value);
                editor.Commit();
            }
        }
        

        /// <summary>
        /// Unlike the other flags, this one defaults to true when absent. TrackingService.OnCreate
        /// also forces it to true each time that service is created.
        /// </summary>
        public static bool SubmitTrackingEntity
        {
            get
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                return prefs.GetBoolean("SubmitTrackingEntity", true);
            }
            set
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                ISharedPreferencesEditor editor = prefs.Edit();
                editor.PutBoolean("SubmitTrackingEntity", value);
                editor.Commit();
            }
        }

        public static string EntityTrackingDisplay
        {
            get
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                return prefs.GetString("EntityTrackingDisplay", "");
            }
            set
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                ISharedPreferencesEditor editor = prefs.Edit();
                editor.PutString("EntityTrackingDisplay", value);
                editor.Commit();
            }
        }
        
        /// <summary>
        /// Returns 0 when the key is absent, so that case can't be told apart from a stored 0.
        /// </summary>
        public static int EntityTrackingID
        {			
			get
			{
				ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences (Application.Context);
				return prefs.GetInt("EntityTrackingID", 0);
			}
			set
			{
				ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences (Application.Context);
				ISharedPreferencesEditor editor = prefs.Edit ();
				editor.PutInt("EntityTrackingID", value);
				editor.Commit ();
			}
		}
         
		/// <summary>
		/// An absent key yields 15. No range check is made here, so zero or negative values are
		/// stored as given.
		/// </summary>
		public static int PostIntervalTime
		{
			set
			{
				ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences (Application.Context); 
				ISharedPreferencesEditor editor = prefs.Edit ();
				editor.PutInt("PostIntervalTime", value);
                editor.Commit();
			}
			get
			{
				ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences (Application.Context);
                return prefs.GetInt("PostIntervalTime", 15);
            }
		}

        /// <summary>
        /// Backed by the key "DisableTracking", not "DisableTrackingChecked".
        /// TrackingService.IsTrackingDisabled reads it first and looks at the from and to times
        /// only when it is true.
        /// </summary>
        public static bool DisableTrackingChecked
        {
            get
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                return prefs.GetBoolean("DisableTracking", false);
            }
            set
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                ISharedPreferencesEditor editor = prefs.Edit();
                editor.PutBoolean("DisableTracking", value);
                editor.Commit();
            }
        }


        /// <summary>
        /// A one-shot request flag. While the location service is marked running,
        /// TrackingService.checkTrackingStatus sees it on the next tick, clears it and restarts
        /// that service. If it is set while location work is stopped, it stays set and is acted on
        /// after location work next starts.
        /// </summary>
        public static bool RestartLocationService
        {
            set
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                ISharedPreferencesEditor editor = prefs.Edit();
                editor.PutBoolean("RestartLocationService", value);
                editor.Commit();
            }
            get
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                return prefs.GetBoolean("RestartLocationService", false);
            }
        }

        /// <summary>
        /// Another one-shot flag, acted on in TrackingService.OnDestroy. When it is true at that
        /// point, it is cleared, IsAppLoaded is reset, Main is scheduled to open about five seconds
        /// later and the process exits. Clearing it before the exit keeps the relaunched app from
        /// restarting again at its next service shutdown.
        /// </summary>
        public static bool RestartApplication
        {
            set
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                ISharedPreferencesEditor editor = prefs.Edit();
                editor.PutBoolean("RestartApplication", value);
                editor.Commit();
            }
            get
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                return prefs.GetBoolean("RestartApplication", false);
            }
        }

        /// <summary>
        /// Like the other request flags, it defaults to false and stays true until something writes
        /// false back.
        /// </summary>
        public static bool ReloadELDEDEXConnection
        {
            set
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                ISharedPreferencesEditor editor = prefs.Edit();
                editor.PutBoolean("ReloadELDEDEXConnection", value);
                editor.Commit();
            }
            get
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                return prefs.GetBoolean("ReloadELDEDEXConnection", false);
            }
        }
          

        /// <summary>
        /// Holds a time of day as text. TrackingService.IsTrackingDisabled splits it on ':' and
        /// reads the first two parts as hour and minute, so "22:30" gives hour 22 and minute 30. No
        /// date part is used. An empty value makes that check report tracking as enabled.
        /// </summary>
        public static string DisableTrackingFromDate
        {
            get
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                return prefs.GetString("DisableTrackingFromDate", "");
            }
            set
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                ISharedPreferencesEditor editor = prefs.Edit();
                editor.PutString("DisableTrackingFromDate", value);
                editor.Commit();
            }
        }

        /// <summary>
        /// End of the same window. A value earlier on the clock than DisableTrackingFromDate, such
        /// as "06:00" after "22:00", makes the window cross midnight.
        /// </summary>
        public static string DisableTrackingToDate
        {
            get
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                return prefs.GetString("DisableTrackingToDate", "");
            }
            set
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                ISharedPreferencesEditor editor = prefs.Edit();
                editor.PutString("DisableTrackingToDate", value);
                editor.Commit();
            }
        }
         
        
        /// <summary>
        /// PushNotificationSet and PushNotificationID are stored independently, so this flag can be
        /// true while the ID is still empty.
        /// </summary>
        public static bool PushNotificationSet
        {
            get
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                return prefs.GetBoolean("PushNotificationSet", false);
            }
            set
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                ISharedPreferencesEditor editor = prefs.Edit();
                editor.PutBoolean("PushNotificationSet", value);
                editor.Commit();
            }
        }

        public static string PushNotificationID
        {
            get
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                return prefs.GetString("PushNotificationID", "");
            }
            set
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                ISharedPreferencesEditor editor = prefs.Edit();
                editor.PutString("PushNotificationID", value);
                editor.Commit();
            }
        }

        /// <summary>
        /// StartLocationService and StopLocationService are persisted request flags. They are
        /// distinct from the TrackingService methods of the same names, which act directly and
        /// never touch these keys.
        /// </summary>
        public static bool StartLocationService
        {
            get
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                return prefs.GetBoolean("StartLocationService", false);
            }
            set
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                ISharedPreferencesEditor editor = prefs.Edit();
                editor.PutBoolean("StartLocationService", value);
                editor.Commit();
            }
        }

        public static bool StopLocationService
        {
            get
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                return prefs.GetBoolean("StopLocationService", false);
            }
            set
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                ISharedPreferencesEditor editor = prefs.Edit();
                editor.PutBoolean("StopLocationService", value);
                editor.Commit();
            }
        }

        /// <summary>
        /// When the key is absent, the getter returns the current time as text, so a first read
        /// looks like a fresh check rather than an empty string. Both this default and
        /// TrackingService.StartLocationService use DateTime.ToString(), whose format follows the
        /// device culture, so any parsing of this value has to use that same culture.
        /// </summary>
        public static String LocationTimerDateCheck
		{
			get
			{
				ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences (Application.Context);
                return prefs.GetString("LocationTimerDateCheck", DateTime.Now.ToString());
			}
			set
			{
				ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences (Application.Context);
                ISharedPreferencesEditor editor = prefs.Edit();
                editor.PutString("LocationTimerDateCheck", value);
                editor.Commit();
			}
		}

        /// <summary>
        /// Tracks one dialog at a time.
        /// </summary>
        private static Dialog m_currentDialog;
        /// <summary>
        /// Assigning a non-null dialog hooks DismissDialog to its DismissEvent, so the reference
        /// clears itself when that dialog closes. Assigning null only forgets the reference and
        /// detaches nothing. A replaced dialog keeps its handler, but its later dismissal is
        /// ignored.
        /// </summary>
        public static Dialog currentDialog
        {
            get { return m_currentDialog; }
            set
            {
                m_currentDialog = value;
                if (m_currentDialog != null) {
					m_currentDialog.DismissEvent += DismissDialog;
				}
            }
        }

        /// <summary>
        /// Handler attached by the currentDialog setter; it clears the shared reference once the
        /// dialog it holds is dismissed.
        /// </summary>
        public static void DismissDialog(object sender, System.EventArgs e)
        {
            // The sender check keeps an older dialog's late dismiss event from clearing a newer
            // dialog that replaced it.
            if (sender == m_currentDialog)
                currentDialog = null;
        }

        /// <summary>
        /// In memory only, unlike the preference-backed properties, so it starts false in every new
        /// process. TrackingService.OnDestroy also sets it to false before scheduling a relaunch.
        /// </summary>
        private static bool m_IsAppLoaded = false;
        public static bool IsAppLoaded
        {
            get { return m_IsAppLoaded; }
            set { m_IsAppLoaded = value; }
        }


        /// <summary>
        /// CurrentContactID and AccessToken persist a contact ID and token pair, the same two
        /// values LoginDataTokenObject holds in memory. Absent values read as 0 and as an empty
        /// string.
        /// </summary>
        public static int CurrentContactID
        {
            get
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                return prefs.GetInt("CurrentContactID", 0);
            }
            set
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                ISharedPreferencesEditor editor = prefs.Edit();
                editor.PutInt("CurrentContactID", value);
                editor.Commit();
            }
        }

        public static string AccessToken
        {
            get
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                return prefs.GetString("AccessToken", "");
            }
            set
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
                ISharedPreferencesEditor editor = prefs.Edit();
                editor.PutString("AccessToken", value);
                editor.Commit();
            }
        }

        #endregion
    }

    /// <summary>
    /// Plain in-memory pair of a contact ID and an access token. Nothing here reads or writes
    /// preferences, so copying these values into SystemProperties is left to the caller.
    /// </summary>
    public class LoginDataTokenObject
    {
        /// <summary>
        /// This initializer is always replaced by the constructor argument, so a null passed in is
        /// kept as null.
        /// </summary>
        private string m_CurrentAccessToken = "";

        public LoginDataTokenObject(int contactID, string accessToken)
        {
            this.CurrentContactID = contactID;
            this.CurrentAccessToken = accessToken;
        }

        public int CurrentContactID { get; set; }

        public string CurrentAccessToken 
        { 
            get { return m_CurrentAccessToken; } 
            set { m_CurrentAccessToken = value; } 
        }
    }
}
