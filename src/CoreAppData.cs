/*
 * Selects which of two programs the app talks to, and seeds the defaults in the persisted
 * application properties. SetAppDataContext stores the chosen program, and SetAppData then copies
 * that program's client id and base URLs into the shared "current" fields.
 * InitializeApplicationProperties adds every missing property key with a default and resets the
 * daily status-alert flag when its day has passed. It also loads the user indexes into
 * MainPage.main and moves remembered passwords into secure storage. MainPage.main and
 * Application.Current must exist before that call.
 */
using System;
using Xamarin.Forms;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Essentials;
namespace MelleNix
{
    public static class CoreAppData
    {
        /// <summary>
        /// Backed by ushort; the two values pick which block of program fields SetAppData copies.
        /// </summary>
        public enum appProgramType : ushort
        {
            ElroTo = 0,
            Jalvavia = 1
        }

        /// <summary>
        /// Read by SetAppData to choose the field block; set through SetAppDataContext.
        /// </summary>
        public static appProgramType appCurrentProgram = appProgramType.ElroTo;

        /// <summary>
        /// Copies the selected program's client id and both base URLs into the current fields and
        /// sets programString. A value outside the two enum members, such as a ushort cast of 5,
        /// matches neither branch and leaves every current field unchanged.
        /// </summary>
        public static void SetAppData()
        {
            if (appCurrentProgram == appProgramType.ElroTo)
            {
                currentClientId = elroToClientId;
                LANRINIABaseURL = elroToLANRINIABaseURL;
                LANRINIABaseURLCheckIn = elroToLANRINIABaseURLCheckIn;
                programString = "ElroTo";

            }


            else if (appCurrentProgram == appProgramType.Jalvavia)
            {
                currentClientId = jalvaviaClientId;
                LANRINIABaseURL = jalvaviaLANRINIABaseURL;
                LANRINIABaseURLCheckIn = jalvaviaLANRINIABaseURLCheckIn;
                programString = "Jalvavia";
            }


        }

        /// <summary>
        /// The program is stored first because SetAppData reads appCurrentProgram rather than
        /// taking a parameter.
        /// </summary>
        public static void SetAppDataContext(appProgramType program)
        {
            //Save app context
            appCurrentProgram = program;

            //Update relevant vars
            SetAppData();
        }


        /// <summary>
        /// Values for ElroTo, copied into the current fields only when that program is selected.
        /// </summary>
        public static string elroToClientId = "YOUR_CLIENT_ID";
        public static string elroToLANRINIABaseURL = "https://api.program-one.example/";
        public static string elroToLANRINIABaseURLCheckIn = "https://api.program-one.example/";


        /// <summary>
        /// Values for Jalvavia, copied into the current fields only when that program is selected.
        /// </summary>
        public static string jalvaviaClientId = "YOUR_CLIENT_ID";
        public static string jalvaviaLANRINIABaseURL = "https://api.program-two.example/";
        public static string jalvaviaLANRINIABaseURLCheckIn = "https://api.program-two.example/";


        /// <summary>
        /// Shared values read elsewhere; they keep these initial values until SetAppData or
        /// SetAppDataContext first runs.
        /// </summary>
        public static string programString = "Jalvavia";
        public static string currentClientId = "YOUR_CLIENT_ID";
        public static string LANRINIABaseURL = "https://api.program-two.example/";
        public static string LANRINIABaseURLCheckIn = "https://api.program-two.example/";

        /// <summary>
        /// Adds each missing key with a default and leaves existing values alone, so repeated calls
        /// keep stored data. The exceptions are the status-alert flag, which is cleared on a new
        /// day, and password keys, which are removed once copied.
        /// </summary>
        public static void InitializeApplicationProperties()
        {
            // Creating and updating entries of App
            if (!(Application.Current.Properties.ContainsKey("lastCheckInID")))
            {
                Application.Current.Properties["lastCheckInID"] = "";

            }

            if (!(Application.Current.Properties.ContainsKey("AppCenterDeviceID")))
            {
                Application.Current.Properties["AppCenterDeviceID"] = "none";

            }

            if (!(Application.Current.Properties.ContainsKey("lastCheckinAction")))
            {
                Application.Current.Properties["lastCheckinAction"] = "none";

            }

            if (!(Application.Current.Properties.ContainsKey("lastCheckinDate")))
            {
                Application.Current.Properties["lastCheckinDate"] = "none";

            }


            
            // This runs before the "username" default below. If that order were reversed, a
            // missing username would first become "none" and then be copied into username0. As it
            // stands, username0 is created only from a real stored username.
            if ((!(Application.Current.Properties.ContainsKey("username0")))&& (Application.Current.Properties.ContainsKey("username")))
            {
                Application.Current.Properties["username0"] = Application.Current.Properties["username"];

            }
            if (!(Application.Current.Properties.ContainsKey("username")))
            {
                Application.Current.Properties["username"] = "none";

            }


            // Same ordering as for username: companyname0 is copied only from an existing
            // companyname, before the "none" default is added.
            if ((!(Application.Current.Properties.ContainsKey("companyname0"))) && (Application.Current.Properties.ContainsKey("companyname")))
            {
                Application.Current.Properties["companyname0"] = Application.Current.Properties["companyname"];

            }
            if (!(Application.Current.Properties.ContainsKey("companyname")))
            {
                Application.Current.Properties["companyname"] = "none";

            }


            if (!(Application.Current.Properties.ContainsKey("clubnumber")))
            {
                Application.Current.Properties["clubnumber"] = "none";

            }
            // Creating and updating entries of App OnStart Update Alert flag
            if (!(Application.Current.Properties.ContainsKey("OnStartUpdateType")))
            {
                Application.Current.Properties["OnStartUpdateType"] = "";

            }

            // Managing the Present Status Alert flag
            if (!(Application.Current.Properties.ContainsKey("DontPresentStatusAlertsToday")))
            {
                Application.Current.Properties["DontPresentStatusAlertsToday"] = "";
            }
            else
            {
                // The flag holds a day-then-month string, for example "0503" on 5 March. Any other
                // stored value is cleared, so suppressing alerts lasts only for the day it was
                // set.
                var today = DateTime.Today;
                var todayString = today.Day.ToString("00") + today.Month.ToString("00");
                if (Application.Current.Properties["DontPresentStatusAlertsToday"].ToString() != todayString)
                {
                    Application.Current.Properties["DontPresentStatusAlertsToday"] = "";
                }
            }


            if (!(Application.Current.Properties.ContainsKey("OnStartAlertTitle")))
            {
                Application.Current.Properties["OnStartAlertTitle"] = "";

            }

            if (!(Application.Current.Properties.ContainsKey("OnStartAlertBody")))
            {
                Application.Current.Properties["OnStartAlertBody"] = "";

            }


            if (!(Application.Current.Properties.ContainsKey("OnStartAlertButton")))
            {
                Application.Current.Properties["OnStartAlertButton"] = "";

            }

            if (!(Application.Current.Properties.ContainsKey("clubname")))
            {
                Application.Current.Properties["clubname"] = "none";

            }


            if (!(Application.Current.Properties.ContainsKey("DemoMode")))
            {
                Application.Current.Properties["DemoMode"] = "false";
            }

            if (!(Application.Current.Properties.ContainsKey("lastCheckInDay")))
            {
                Application.Current.Properties["lastCheckInDay"] = "none";

            }
            if (!(Application.Current.Properties.ContainsKey("lastCheckOutDay")))
            {
                Application.Current.Properties["lastCheckOutDay"] = "none";

            }
            if (!(Application.Current.Properties.ContainsKey("lastCheckOutWarning")))
            {
                Application.Current.Properties["lastCheckOutWarning"] = "0";

            }
            if (!(Application.Current.Properties.ContainsKey("lastCheckInCorrectionDay")))
            {
                Application.Current.Properties["lastCheckInCorrectionDay"] = "";

            }

            if (!(Application.Current.Properties.ContainsKey("lastCheckInTime")))
            {
                Application.Current.Properties["lastCheckInTime"] = "";

            }

            if (!(Application.Current.Properties.ContainsKey("lastCheckInTimeHour")))
            {
                Application.Current.Properties["lastCheckInTimeHour"] = "";

            }

            if (!(Application.Current.Properties.ContainsKey("lastCheckInTimeMinute")))
            {
                Application.Current.Properties["lastCheckInTimeMinute"] = "";

            }
            if (!(Application.Current.Properties.ContainsKey("lastPhotoTakenDay")))
            {
                // Stored as the integer 0, unlike the string defaults around it.
                Application.Current.Properties["lastPhotoTakenDay"] = 0;

            }
            if (!(Application.Current.Properties.ContainsKey("clubnumberSetDay")))
            {
                Application.Current.Properties["clubnumberSetDay"] = "";

            }

            if (!(Application.Current.Properties.ContainsKey("clubnumberSetTime")))
            {
                Application.Current.Properties["clubnumberSetTime"] = "";

            }

            // int.Parse throws a FormatException if the stored text is not a number. When the key
            // is absent, it is created as "0" and MainPage.main.maxUserIndex keeps its current
            // value.
            if (Application.Current.Properties.ContainsKey("maxUserIndex"))
            {
                MainPage.main.maxUserIndex = int.Parse(Application.Current.Properties["maxUserIndex"].ToString());

            }
            else
            {
                Application.Current.Properties["maxUserIndex"] = "0";

            }

            // Remembered passwords are kept in the device's secure storage; those that an earlier
            // version left in the properties are moved there.
            for (int n = 0; n <= MainPage.main.maxUserIndex; n++)
            {
                // Indexes run from 0 up to maxUserIndex inclusive; with maxUserIndex 2, keys
                // loginpassword0 to loginpassword2 are checked. Each key is removed after copying,
                // so a later call finds nothing to move.
                if (Application.Current.Properties.ContainsKey("loginpassword" + n.ToString()))
                {
                    SecureStorage.SetAsync("loginpassword" + n.ToString(), Convert.ToString(Application.Current.Properties["loginpassword" + n.ToString()]));
                    Application.Current.Properties.Remove("loginpassword" + n.ToString());
                }
            }

            // Loaded before the per-user block below, which builds its keys from currentUserIndex.
            // A missing key is stored as "0" and leaves the MainPage.main value as it is.
            if (Application.Current.Properties.ContainsKey("currentUserIndex"))
            {
                MainPage.main.currentUserIndex = int.Parse(Application.Current.Properties["currentUserIndex"].ToString());

            }
            else
            {
                Application.Current.Properties["currentUserIndex"] = "0";

            }

            if (!(Application.Current.Properties.ContainsKey("lastPromotorPromiseAnsweredDay")))
            {
                Application.Current.Properties["lastPromotorPromiseAnsweredDay"] = "0";

            }

            if (!(Application.Current.Properties.ContainsKey("rememberStoreNumber")))
            {
                Application.Current.Properties["rememberStoreNumber"] = "0";

            }


            // Per-user keys end in the user index; for example, user 1 gets "isCheckedIn1". All
            // seven keys are written together, and only when isCheckedIn for that user is missing.
            // The other six are not checked one by one.
            if (!(Application.Current.Properties.ContainsKey("isCheckedIn" + MainPage.main.currentUserIndex.ToString())))
            {
                Application.Current.Properties["isCheckedIn" + MainPage.main.currentUserIndex.ToString()] = "0";
                Application.Current.Properties["lastCheckInUpdateTime" + MainPage.main.currentUserIndex.ToString()] = "0";
                Application.Current.Properties["lastCheckOutTime" + MainPage.main.currentUserIndex.ToString()] = "0";
                Application.Current.Properties["lastCheckOutReason" + MainPage.main.currentUserIndex.ToString()] = "0";

                Application.Current.Properties["lastCheckInDay" + MainPage.main.currentUserIndex.ToString()] = "0";
                Application.Current.Properties["lastCheckOutDay" + MainPage.main.currentUserIndex.ToString()] = "0";
                Application.Current.Properties["lastCheckOutWarning" + MainPage.main.currentUserIndex.ToString()] = "0";


            }
            // The save is started without being awaited, so the method returns before persistence
            // finishes.
            Application.Current.SavePropertiesAsync();
        }
    }



}
