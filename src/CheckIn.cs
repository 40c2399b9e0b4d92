/*
 * Runs the daily store check-in and check-out of the current user against a remote service.
 * RunCheckInLogic finds the store from the device location, stores it as clubnumber in
 * Application.Current.Properties and posts it through SubmitCheckIn. When location is unavailable,
 * too coarse or matches no store, it hands over to the store-choosing page, whose result comes
 * back through StoreSelectionDidComplete or StoreSelectionWasCancelled. RunCheckOut posts through
 * SubmitCheckOut. Per-user keys isCheckedIn{n} and lastCheckInDay{n}, where n is
 * MainPage.main.currentUserIndex, hold the checked-in state, and checkInState blocks a second run
 * while one is in progress.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Net.Http;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelleNix
{
	public class CheckIn
	{
		public enum checkInStateType { Idle, CheckingIn, CheckingOut };
		/// <summary>
		/// Guard for RunCheckInLogic and RunCheckOut: each returns at once unless this is Idle, and
		/// each puts it back to Idle on every return path after setting it.
		/// </summary>
		public checkInStateType checkInState;
		/// <summary>
		/// Only RunCheckOut reads this: ButtonPressed shows the CheckingOut button while
		/// submitting, and UserSwitchLogIn leaves the button at AwaitingCheckIn after a successful
		/// check-out.
		/// </summary>
		public enum checkInContext { AppOpened, UserSwitchLogIn, ButtonPressed };
		/// <summary>
		/// Created on the first check-in attempt that needs it; the latitude, longitude and
		/// accuracy read below are static members of GeoFencing, so they outlive this instance.
		/// </summary>
		public GeoFencing geoFencing = null;
		private double lastSendCheckInTime = 0;
		private double lastSendCheckOutTime = 0;
		/// <summary>
		/// Minutes since midnight at the last successful submit; 13:05 gives 13 * 60 + 5 = 785.
		/// </summary>
		public int lastPingTimeInMinutes = 0;
		private bool sendCheckInresult = false;
		private int checkedInStatus = 0;
		public string checkOutReason = "";
		public string checkInReason = "";
		public bool lastCheckInActionWasManual = false;
		private string sendPingReason = "";

		public CheckIn()
		{
		}

		/// <summary>
		/// Being async void, callers can't await it or catch its exceptions; the outcome shows only
		/// through checkInState, the stored flags and the button state.
		/// </summary>
		public async void RunCheckInLogic(checkInContext context, Object sender, EventArgs e)
		{
			System.Console.WriteLine("Doing check in stuff " + CoreAppData.appCurrentProgram.ToString());

			// 2022-06-27 override program to Jalvavia
			CoreAppData.appCurrentProgram = CoreAppData.appProgramType.Jalvavia;

			// An open inner page (anything other than PageType.None) stops the run, and the same
			// check is repeated before each alert or page change below so nothing is shown over
			// another page.
			if (MainPage.main.currentInnerPageType != MainPage.PageType.None)
			{
				System.Console.WriteLine("Returning because we're not in the main page.");
				AbortCheckInLogic();
				return;
			}
			// checkInState is set to CheckingIn before the first await, so a second call made
			// while the location lookup is pending stops here.
			if (checkInState != checkInStateType.Idle)
			{
				System.Console.WriteLine("Returning because check-in is already running.");
				return;
			}

			// When already checked in today only the button is refreshed; IsCheckedIn may clear a
			// flag left from an earlier day on the way.
			if (!IsCheckedIn())
			{
				checkInState = checkInStateType.CheckingIn;
				MainPage.main.SetCheckInButtonState(MainPage.checkInButtonState.CheckingIn);

				if (geoFencing == null)
					geoFencing = new GeoFencing();

				int clubNumberByLocation = 0;

				// Without location service the store can't be found automatically, so the store
				// page is opened and the state returned to Idle; the choice is then finished
				// through StoreSelectionDidComplete.
				if (!geoFencing.IsLocationAvailable())
				{
					System.Console.WriteLine("Location service NOT available");
					if (MainPage.main.currentInnerPageType != MainPage.PageType.None)
					{
						System.Console.WriteLine("Returning because we're not in the main page (2).");
						AbortCheckInLogic();
						return;
					}
					MainPage.main.DisplayAlert("Alert", "GPS not available on this platform, switching to non-automatic location", "Okay");
					MainPage.main.OpenChooseStorePage(this, null);
					MainPage.main.SetCheckInButtonState(MainPage.checkInButtonState.AwaitingCheckIn);
					checkInState = checkInStateType.Idle;
					return;
				}
				else
				{
					System.Console.WriteLine("Location service available");
					// Zero means no store matched; the fix is copied to MainPage before any of the
					// checks below, so it is kept even when the run stops.
					clubNumberByLocation = await geoFencing.GetStoreByLocation(sender, null);
					MainPage.main.lastLat = GeoFencing.latitude;
					MainPage.main.lastLong = GeoFencing.longitude;
					MainPage.main.lastAccuracy = GeoFencing.accuracy;
					System.Console.WriteLine("GeoFencing.accuracy:" + GeoFencing.accuracy.ToString());
					// An accuracy above 50 (for example 75) is treated as too coarse, while
					// exactly 50 passes; the user is then sent to choose the store by hand.
					if (GeoFencing.accuracy > 50)
					{
						if (MainPage.main.currentInnerPageType != MainPage.PageType.None)
						{
							System.Console.WriteLine("Returning because we're not in the main page (3).");
							AbortCheckInLogic();
							return;
						}
						MainPage.main.DisplayAlert("Alert", "The GPS accuracy is too low to determine the store number automatically", "Okay");
						MainPage.main.OpenChooseStorePage(this, null);
						checkInState = checkInStateType.Idle;
						MainPage.main.SetCheckInButtonState(MainPage.checkInButtonState.AwaitingCheckIn);
						return;
					}
					if (clubNumberByLocation == 0)
					{
						System.Console.WriteLine("Could not find store.");
						// Latitude and longitude both 0 are taken as no fix at all, which leads to
						// manual store choice; any other position is reported as lying outside
						// every known store.
						if(GeoFencing.latitude==0 && GeoFencing.longitude == 0)
                        {
							// The GPS not working
							if (MainPage.main.currentInnerPageType != MainPage.PageType.None)
							{
								// Here the state and button are reset directly, always to
								// AwaitingCheckIn, instead of through AbortCheckInLogic.
								checkInState = checkInStateType.Idle;
								MainPage.main.SetCheckInButtonState(MainPage.checkInButtonState.AwaitingCheckIn);
								return;
							}
							MainPage.main.DisplayAlert("Alert", "GPS could not be accessed", "Okay");
							// Opens the store page; the run then falls through to Idle, so the
							// page's completion handlers run with checkInState already Idle.
							this.DoManualCheckIn();
						}
                        else
                        {
							if (MainPage.main.currentInnerPageType != MainPage.PageType.None)
							{
								AbortCheckInLogic();
								return;
							}
							MainPage.main.DisplayAlert("Alert", "No store was found at location " + GeoFencing.latitude.ToString() + ", " + GeoFencing.longitude.ToString(), "Okay");
						}
							// Reached by both the no-fix and the no-store paths.
							checkInState = checkInStateType.Idle;
						MainPage.main.SetCheckInButtonState(MainPage.checkInButtonState.AwaitingCheckIn);
						return;
					}
					else
					{
						if (MainPage.main.currentInnerPageType != MainPage.PageType.None)
						{
							System.Console.WriteLine("Returning because we're not in the main page (4).");
							AbortCheckInLogic();
							return;
						}

						// Set current selected club as current location
						Application.Current.Properties["clubnumber"] = clubNumberByLocation;
						// Not awaited, so saving goes on while the check-in is logged and
						// submitted; the in-memory Properties already hold the new club number
						// that SubmitCheckIn reads.
						Application.Current.SavePropertiesAsync();

						// Save GPS position
						MainPage.main.LogGeofencingEvent("CheckIn", Application.Current.Properties["clubnumber"].ToString(), GeoFencing.latitude.ToString(), GeoFencing.longitude.ToString());

						System.Console.WriteLine("Submitting check-in");
						// SubmitCheckIn returns true only for HTTP 200, and on success it has
						// already recorded lastCheckinAction and called
						// MainPage.main.CheckInDidComplete.
						if (await SubmitCheckIn(sender, null))
						{
							// The day is stored with the flag, as StoreSelectionDidComplete does, so
							// IsCheckedIn finds the check-in today.
							Application.Current.Properties["isCheckedIn" + MainPage.main.currentUserIndex.ToString()] = "1";
							Application.Current.Properties["lastCheckInDay" + MainPage.main.currentUserIndex.ToString()] = DateTime.Now.DayOfYear.ToString();
							Application.Current.SavePropertiesAsync();
							MainPage.main.SetCheckInButtonState(MainPage.checkInButtonState.CheckedIn);
						}
						else
						{
							// The isCheckedIn flag is left unchanged; if an inner page is open,
							// AbortCheckInLogic then replaces the Error state with the stored one.
							MainPage.main.SetCheckInButtonState(MainPage.checkInButtonState.Error);
							if (MainPage.main.currentInnerPageType != MainPage.PageType.None)
							{
								AbortCheckInLogic();
								return;
							}
							MainPage.main.DisplayAlert("Alert", "Check-in could not be submitted due to an error with LANRINIACentral. Please contact RENVOLOR support for help.", "Okay");
						}
					}
				}
			}
			else
			{
				MainPage.main.SetCheckInButtonState(MainPage.checkInButtonState.CheckedIn);
			}
			// Reached after the already-checked-in case and after both submit outcomes.
			checkInState = checkInStateType.Idle;
		}

		/// <summary>
		/// Used whenever a run stops because an inner page is open: frees the guard and shows the
		/// button that matches the stored check-in state.
		/// </summary>
		private void AbortCheckInLogic()
		{
			checkInState = checkInStateType.Idle;
			if (IsCheckedIn())
				MainPage.main.SetCheckInButtonState(MainPage.checkInButtonState.CheckedIn);
			else
				MainPage.main.SetCheckInButtonState(MainPage.checkInButtonState.AwaitingCheckIn);
		}

		/// <summary>
		/// Both per-user keys must exist and hold integers, or the lookup or int.Parse throws.
		/// Example: flag "1", stored day 45 and today day 46 give false and rewrite the flag to
		/// "0"; a stored day of 46 gives true.
		/// </summary>
		public bool IsCheckedIn()
		{
			bool retVal = false;
			if (int.Parse(Application.Current.Properties["isCheckedIn" + MainPage.main.currentUserIndex.ToString()].ToString()) == 1)
			{
				// Check if last date is not today
				var day = DateTime.Now;
				int dayInYear = day.DayOfYear;

				string lastCheckInDayString = Application.Current.Properties["lastCheckInDay" + MainPage.main.currentUserIndex.ToString()].ToString();
				int lastCheckInDay = int.Parse(lastCheckInDayString);
				if (lastCheckInDay != dayInYear)
				{
					Application.Current.Properties["isCheckedIn" + MainPage.main.currentUserIndex.ToString()] = "0";
					// Not awaited; the flag is already "0" in memory, so later calls see it at
					// once.
					Application.Current.SavePropertiesAsync();
				}
				else
				{
					retVal = true;
				}
			}
			return retVal;
		}

		private void DoManualCheckIn()
		{
			MainPage.main.OpenChooseStorePage(this, null);
		}

		/// <summary>
		/// Called when no store is picked; only resets state and button, nothing is sent.
		/// </summary>
		public void StoreSelectionWasCancelled()
		{
			MainPage.main.DisplayAlert("Alert", "No store was chosen. Check-In by using hardware with a GPS or choosing a store manually.", "Okay");
			checkInState = checkInStateType.Idle;
			MainPage.main.SetCheckInButtonState(MainPage.checkInButtonState.AwaitingCheckIn);
		}

		/// <summary>
		/// Finishes a manual check-in with the club number already in Properties; it neither checks
		/// nor sets checkInState, and the coordinates logged are whatever the last location lookup
		/// left in GeoFencing.
		/// </summary>
		public async void StoreSelectionDidComplete(Object sender, EventArgs e)
        {
            MainPage.main.SetCheckInButtonState(MainPage.checkInButtonState.CheckingIn);
			MainPage.main.LogGeofencingEvent("CheckIn", Application.Current.Properties["clubnumber"].ToString(), GeoFencing.latitude.ToString(), GeoFencing.longitude.ToString());
			if (await SubmitCheckIn(sender, null))
			{
                // The same flag and day pair that IsCheckedIn reads, written only after the server
                // accepted the check-in.
                Application.Current.Properties["isCheckedIn" + MainPage.main.currentUserIndex.ToString()] = "1";
                var day = DateTime.Now;
                int dayInYear = day.DayOfYear;
                Application.Current.Properties["lastCheckInDay" + MainPage.main.currentUserIndex.ToString()] = dayInYear.ToString();
                Application.Current.SavePropertiesAsync();
                MainPage.main.SetCheckInButtonState(MainPage.checkInButtonState.CheckedIn);
            }
            else
            {
                MainPage.main.SetCheckInButtonState(MainPage.checkInButtonState.Error);
                MainPage.main.DisplayAlert("Alert", "Check-in could not be submitted due to an error with LANRINIACentral. The store may have been chosen wrong. Please contact RENVOLOR support for help.", "Okay");
            }
        }

        /// <summary>
        /// Checks the raw isCheckedIn flag without the day comparison of IsCheckedIn, so a flag
        /// left from an earlier day still leads to a check-out being sent.
        /// </summary>
        public async void RunCheckOut(checkInContext context, Object sender, EventArgs e)
		{
			if (checkInState != checkInStateType.Idle)
				return;

			if (int.Parse(Application.Current.Properties["isCheckedIn" + MainPage.main.currentUserIndex.ToString()].ToString()) == 1)
			{
				checkInState = checkInStateType.CheckingOut;
				System.Console.WriteLine("Checking out");

				// Logged before submitting, so the check-out is in the log even when the server
				// call fails, as the failure alert tells the user.
				MainPage.main.LogGeofencingEvent("CheckOut", Application.Current.Properties["clubnumber"].ToString(), GeoFencing.latitude.ToString(), GeoFencing.longitude.ToString());

				if (context == checkInContext.ButtonPressed)
					MainPage.main.SetCheckInButtonState(MainPage.checkInButtonState.CheckingOut);

				StopListening();
				if (await SubmitCheckOut(sender, e))
				{
					// A check-out caused by switching users leaves the button ready for the next
					// user's check-in.
					if (context == checkInContext.UserSwitchLogIn)
						MainPage.main.SetCheckInButtonState(MainPage.checkInButtonState.AwaitingCheckIn);
					else
						MainPage.main.SetCheckInButtonState(MainPage.checkInButtonState.CheckedOut);

					// Cleared only on success; on failure the flag stays "1" while the button
					// shows CheckedOut.
					Application.Current.Properties["isCheckedIn" + MainPage.main.currentUserIndex.ToString()] = "0";
					var day = DateTime.Now;
					int dayInYear = day.DayOfYear;
					Application.Current.Properties["lastCheckOutDay" + MainPage.main.currentUserIndex.ToString()] = dayInYear.ToString();
					Application.Current.SavePropertiesAsync();
				}
				else
				{
					MainPage.main.DisplayAlert("Alert", "Check-out could not be submitted due to an error with LANRINIACentral. The check-out was recorded in your log. Please contact RENVOLOR support for help.", "Okay");
					MainPage.main.SetCheckInButtonState(MainPage.checkInButtonState.CheckedOut);
				}
			}
			else
			{
				// already checked out
				MainPage.main.SetCheckInButtonState(MainPage.checkInButtonState.CheckedOut);
			}
			checkInState = checkInStateType.Idle;
		}

		/// <summary>
		/// Posts the stored club number and the local check-in time as JSON with the API token.
		/// Returns true only for status 200; any other status or an exception returns false after
		/// logging whether the server answers.
		/// </summary>
		private async Task<bool> SubmitCheckIn(Object sender, EventArgs e)
		{
			System.Console.WriteLine("SubmitCheckIn started");
            // Seconds since midnight: 13:05:30 gives 13 * 3600 + 5 * 60 + 30 = 47130. It is only
            // logged and kept, not used to hold back a send.
            double sendCheckInTime = System.DateTimeOffset.Now.Hour * (60.0 * 60.0) + System.DateTimeOffset.Now.Minute * 60.0 + System.DateTimeOffset.Now.Second;
			System.Console.WriteLine((sendCheckInTime - 20000).ToString() + " > " + lastSendCheckInTime.ToString());
			this.lastSendCheckInTime = sendCheckInTime;
			System.Console.WriteLine("LANRINIACentralCheckInEnabled");

			// Quotes are removed from the token on MainPage itself, so the cleaned value stays for
			// later calls.
			MainPage.main.apiToken = MainPage.main.apiToken.Replace("\"", "");
			string sUrl = CoreAppData.LANRINIABaseURLCheckIn + "Geo/CheckIn";
			System.Console.WriteLine("sUrl:" + sUrl);

            var dtCheckIn = DateTime.Now;
			// The invariant culture keeps '/' and ':' as separators whatever the device culture,
			// with the month before the day.
			string dateTimeCheckInString = dtCheckIn.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
			JObject jsonContentObj = new JObject();
			// The store number goes under ClubNumber or StoreNumber depending on the program type,
			// and no store number is sent for any other type; Properties["clubnumber"] must hold
			// an integer or int.Parse throws.
			if (CoreAppData.appCurrentProgram == CoreAppData.appProgramType.ElroTo)
			{
				jsonContentObj.Add("ClubNumber", int.Parse(Application.Current.Properties["clubnumber"].ToString()));
			}
			else if (CoreAppData.appCurrentProgram == CoreAppData.appProgramType.Jalvavia)
			{
				jsonContentObj.Add("StoreNumber", int.Parse(Application.Current.Properties["clubnumber"].ToString()));
			}

			jsonContentObj.Add("CheckInDateTime", dateTimeCheckInString);
			string jsonContent = jsonContentObj.ToString();

			System.Console.WriteLine("jsonContent: " + jsonContent);
			try
			{
				HttpResponseMessage response = await ConnectionHandler.PostAsyncJSONWithAuthentication(this, null, sUrl, jsonContent, MainPage.main.apiToken);
				var postResult = await response.Content.ReadAsStringAsync();
				System.Console.WriteLine("result:" + postResult);
				System.Console.WriteLine("StatusCode:" + response.StatusCode);
				if (response.StatusCode == System.Net.HttpStatusCode.OK)
				{
					System.Console.WriteLine("Status OK");
					sendCheckInresult = true;
					var dateNow = DateTime.Now;
					int nowHourInMinutes = dateNow.Hour * 60;
					int nowPartMinute = dateNow.Minute;
					this.lastPingTimeInMinutes = nowHourInMinutes + nowPartMinute;
					checkedInStatus = 1;
					Application.Current.Properties["lastCheckinAction"] = "checkin";
					DateTime today = DateTime.Today;
					// Four characters, day first, then month, each padded to two digits.
					string day = today.Day.ToString("00") + today.Month.ToString("00");
					Application.Current.Properties["lastCheckinDate"] = day;
					Application.Current.SavePropertiesAsync();
					StartListening();
					// Only check-in notifies MainPage here; SubmitCheckOut has no such call.
					MainPage.main.CheckInDidComplete(sender, e);
					return true;
				}
				else
				{
					System.Console.WriteLine("Status NOT OK");

					string lanriNiaServerRunning = await ConnectionHandler.CheckLANRINIAServer();
					MainPage.main.AddDebugLog("(Checkin3468) Online:" + lanriNiaServerRunning + " " + response.StatusCode.ToString() + " " + postResult);
					System.Console.WriteLine("Status " + response.StatusCode.ToString() + " CheckLANRINIAServer:" + lanriNiaServerRunning);
				}
			}
			catch (Exception ex)
			{
				System.Console.WriteLine("Exception " + ex.Message);
				if (!MainPage.main.remoteData.suppressConnectionErrors)
					sendCheckInresult = false;

				string lanriNiaServerRunning = await ConnectionHandler.CheckLANRINIAServer();
				MainPage.main.AddDebugLog("(Checkin3486)" + lanriNiaServerRunning + " " + ex.Message);
				return false;
			}
			return false;
		}

		/// <summary>
		/// Mirrors SubmitCheckIn for the Geo/CheckOut endpoint with a CheckOutDateTime field; on
		/// 200 it records lastCheckinAction "checkout" and lastCheckoutDate, and it returns false
		/// on any other status or an exception.
		/// </summary>
		private async Task<bool> SubmitCheckOut(Object sender, EventArgs e)
		{
			System.Console.WriteLine("SubmitCheckIn started");
			double sendCheckOutTime = System.DateTimeOffset.Now.Hour * (60.0 * 60.0) + System.DateTimeOffset.Now.Minute * 60.0 + System.DateTimeOffset.Now.Second;
			System.Console.WriteLine((sendCheckOutTime - 20000).ToString() + " > " + lastSendCheckInTime.ToString());
			this.lastSendCheckOutTime = sendCheckOutTime;

			MainPage.main.apiToken = MainPage.main.apiToken.Replace("\"", "");
			string sUrl = CoreAppData.LANRINIABaseURLCheckIn + "Geo/CheckOut";
			System.Console.WriteLine("sUrl:" + sUrl);
			var dtCheckOut = DateTime.Now;
			string dateTimeCheckOutString = dtCheckOut.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
			JObject jsonContentObj = new JObject();
			if (CoreAppData.appCurrentProgram == CoreAppData.appProgramType.ElroTo)
			{
				jsonContentObj.Add("ClubNumber", int.Parse(Application.Current.Properties["clubnumber"].ToString()));
			}
			else if (CoreAppData.appCurrentProgram == CoreAppData.appProgramType.Jalvavia)
			{
				jsonContentObj.Add("StoreNumber", int.Parse(Application.Current.Properties["clubnumber"].ToString()));
			}
			jsonContentObj.Add("CheckOutDateTime", dateTimeCheckOutString);
			string jsonContent = jsonContentObj.ToString();

			System.Console.WriteLine("jsonContent: " + jsonContent);
			try
			{
				HttpResponseMessage response = await ConnectionHandler.PostAsyncJSONWithAuthentication(this, null, sUrl, jsonContent, MainPage.main.apiToken);
				var postResult = await response.Content.ReadAsStringAsync();
				System.Console.WriteLine("result:" + postResult);
				System.Console.WriteLine("StatusCode:" + response.StatusCode);
				if (response.StatusCode == System.Net.HttpStatusCode.OK)
				{
					System.Console.WriteLine("Status OK");

					sendCheckInresult = true;
					var dateNow = DateTime.Now;
					int nowHourInMinutes = dateNow.Hour * 60;
					int nowPartMinute = dateNow.Minute;
					this.lastPingTimeInMinutes = nowHourInMinutes + nowPartMinute;
					checkedInStatus = 0;
					Application.Current.Properties["lastCheckinAction"] = "checkout";
					DateTime today = DateTime.Today;
					string day = today.Day.ToString("00") + today.Month.ToString("00");
					Application.Current.Properties["lastCheckoutDate"] = day;
					Application.Current.SavePropertiesAsync();
					StartListening();
					return true;
				}
				else
				{
					System.Console.WriteLine("Status NOT OK");

					string lanriNiaServerRunning = await ConnectionHandler.CheckLANRINIAServer();
					MainPage.main.AddDebugLog("(Checkout548) Online:" + lanriNiaServerRunning + " " + response.StatusCode.ToString() + " " + postResult);
					System.Console.WriteLine("Status " + response.StatusCode.ToString() + " CheckLANRINIAServer:" + lanriNiaServerRunning);
				}
			}
			catch (Exception ex)
			{
				System.Console.WriteLine("Exception " + ex.Message);
				if (!MainPage.main.remoteData.suppressConnectionErrors)
					sendCheckInresult = false;
				string lanriNiaServerRunning = await ConnectionHandler.CheckLANRINIAServer();
				MainPage.main.AddDebugLog("(CheckOut569)" + lanriNiaServerRunning + " " + ex.Message);
				return false;
			}
			return false;
		}

		private void StartListening()
		{
		}

		private void StopListening()
		{
		}
	}
}
