/*
 * Holds a flat set of geofencing, location, check-in, photo, appointment and UI settings as public
 * read-write properties. The constructor gives every property a default, so a new instance is
 * fully usable before any value is assigned. Callers overwrite single properties as needed; the
 * class itself does no checks, conversions or cross-field validation.
 */
#region

using Xamarin.Forms;
using Xamarin.Essentials;
#endregion

namespace MelleNix
{
    public class RemoteSettingsData
    {
        /// <summary>
        /// Defaults to 200, four times the default geofenceRadius of 50.
        /// </summary>
        public double geofenceCheckoutRadius { get; set; }

        public double geofenceRadius { get; set; }

        public double desiredAccuracy { get; set; }

        public double minTime { get; set; }

        public double minDistance { get; set; }

        public string updateActivityType { get; set; }

        /// <summary>
        /// Works together with deferralDistance and deferralTime, which default to 5 and 120 while
        /// this flag defaults to true.
        /// </summary>
        public bool deferLocationUpdatesSetting { get; set; }

        public double deferralDistance { get; set; }

        public double deferralTime { get; set; }

        public bool pauseLocationAutomatically { get; set; }

        /// <summary>
        /// Defaults to 100, a looser bound than fencingMinAccuracy's default of 15.
        /// </summary>
        public double minAccuracy { get; set; }

        public bool runInBackgroundAndroid { get; set; }

        public bool LANRINIACentralCheckInEnabled { get; set; }

        public bool RENVOLORServerCheckInEnabled { get; set; }

        public bool useRENVOLORAuthentification { get; set; }

        public bool useLANRINIAAuthentification { get; set; }

        public bool newGeofenceAlertRequireManualCheckIn { get; set; }

        public double fencingMinAccuracy { get; set; }

        public bool useStatusUpdates { get; set; }

        public string RENVOLORCheckinURL { get; set; }

        public string elroToLANRINIABaseURL { get; set; }

        public string elroToLANRINIABaseURLCheckIn { get; set; }

        public string jalvaviaLANRINIABaseURL { get; set; }

        public string jalvaviaLANRINIABaseURLCheckIn { get; set; }

        public bool sendTokenAsVariableCheckin { get; set; }

        public bool sendTokenAsVariableAuth { get; set; }

        public bool requireMemberID { get; set; }

        public bool checkOutWhenOutOfHours { get; set; }

        /// <summary>
        /// Defaults to 120, with useStatusUpdates defaulting to true.
        /// </summary>
        public int idleTimeUntilStatusUpdate { get; set; }

        public int pingSendType { get; set; }

        public bool displayCheckOutWarnings { get; set; }

        public bool dnsTimeoutFix { get; set; }

        public bool allowCheckinByEmail { get; set; }

        public bool allowGeofenceByEmail { get; set; }

        public bool allowCheckinCorrection { get; set; }

        public string requestTakePhoto { get; set; }

        /// <summary>
        /// Defaults to 6 days, one day shorter than promotorPromiseResetDays' default of 7.
        /// </summary>
        public int photoRequestResetDays { get; set; }

        public bool showPromotorPromise { get; set; }

        public int promotorPromiseResetDays { get; set; }

        public bool allowEmailCheckInWhenNoGPS { get; set; }

        public bool allowEmailCheckInWhenSignalLow { get; set; }

        public bool allowAllPhotosToBeCancelled { get; set; }

        public string leadPhoneNumber { get; set; }

        public bool showSendLogsButton { get; set; }

        public bool suppressConnectionErrors { get; set; }

        public bool appointmentsEnabled { get; set; }

        /// <summary>
        /// Together with apptMaximumDays this defaults to a 7 to 20 day window; nothing here keeps
        /// the minimum at or below the maximum once either is reassigned.
        /// </summary>
        public int apptMinimumDays { get; set; }

        public int apptMaximumDays { get; set; }

        public bool useXMLProductsList { get; set; }

        public bool addXMLProducts { get; set; }

        public bool allowManualPhotoSubmission { get; set; }

        /// <summary>
        /// The four directConnect settings default to empty strings and false.
        /// </summary>
        public string directConnectButtonTitle { get; set; }

        public string directConnectButtonURL { get; set; }

        public bool directConnectButtonAddUsername { get; set; }

        public bool directConnectUseInternal { get; set; }           

        /// <summary>
        /// The password of the demo account that the "Apple" and "Google" logins use, kept on the
        /// server rather than in the app.
        /// </summary>
        public string demoAccountPassword { get; set; }
       
        /// <summary>
        /// Assigns defaults in declaration order, ending with appContext, which is declared below
        /// the constructor but is still set here to 2.
        /// </summary>
        public RemoteSettingsData()
        {

            geofenceCheckoutRadius = 200;

            geofenceRadius = 50;

            desiredAccuracy = 10;

            minTime = 50;

            minDistance = 3;

            updateActivityType = "other";

            deferLocationUpdatesSetting = true;

            deferralDistance = 5;

            deferralTime = 120;

            pauseLocationAutomatically = false;

            minAccuracy = 100;

            runInBackgroundAndroid = false;

            LANRINIACentralCheckInEnabled = true;

            RENVOLORServerCheckInEnabled = true;

            useRENVOLORAuthentification = false;

            useLANRINIAAuthentification = true;

            newGeofenceAlertRequireManualCheckIn = false;

            fencingMinAccuracy = 15;

            useStatusUpdates = true;

            // Both check-in flags below default to true while only the LANRINIA authentication
            // flag does, so by default check-ins go to both endpoints but authentication uses one.
            RENVOLORCheckinURL = "https://checkin-server.example/geonew/checkin.php";

            elroToLANRINIABaseURL = "https://api.partner-service.example/";

            elroToLANRINIABaseURLCheckIn = "https://api.partner-service.example/";

            jalvaviaLANRINIABaseURL = "???";

            jalvaviaLANRINIABaseURLCheckIn = "???";

            sendTokenAsVariableCheckin = false;

            sendTokenAsVariableAuth = false;

            requireMemberID = false;

            checkOutWhenOutOfHours = true;

            idleTimeUntilStatusUpdate = 120;

            pingSendType = 1;

            displayCheckOutWarnings = true;

            dnsTimeoutFix = false;

            allowCheckinByEmail = true;

            allowGeofenceByEmail = true;

            allowCheckinCorrection = false;

            requestTakePhoto = "";

            photoRequestResetDays = 6;

            showPromotorPromise = false;

            promotorPromiseResetDays = 7;

            allowEmailCheckInWhenNoGPS = true;

            allowEmailCheckInWhenSignalLow = false;

            allowAllPhotosToBeCancelled = false;

            // The default lead phone number is kept in international format with a leading plus
            // sign.
            leadPhoneNumber = "+15555550100";

            showSendLogsButton = false;

            suppressConnectionErrors = false;

            appointmentsEnabled = true;

            apptMinimumDays = 7;

            apptMaximumDays = 20;

            useXMLProductsList = true;

            addXMLProducts = false;

            allowManualPhotoSubmission = true;

            directConnectButtonTitle = "";

            directConnectButtonURL = "";

            directConnectButtonAddUsername = false;

            directConnectUseInternal = false;

            demoAccountPassword = "";

            appContext = 2;
        }

        public int appContext { get; set; }
    }
}
