/*
 * Drives the app through the shared AppTest harness to check which inner page MainPage shows at
 * start, how the settings page hands over to the check-in log, and how geofencing log lines are
 * stored. Each test begins with Start or StartLoggedIn, then reads what the user sees through
 * Phone and what was saved through Properties. Writing Properties and calling Phone.Sleep before a
 * second Start lets one test cover both a first launch and a later one.
 */
using Xamarin.Forms;
using Xunit;

namespace MelleNix.Tests
{
    public class MainPageTests : AppTest
    {
        [Fact]
        public void FirstStartOpensSetupAndALaterStartOpensLogin()
        {
            Start();
            // A first start opens setup, recognised by its no-login button, and offers no Switch
            // user button yet.
            Assert.True(Phone.WaitForText("[button] I don't have a login"));
            Assert.Equal(MainPage.PageType.Setup, MainPage.main.currentInnerPageType);
            Assert.DoesNotContain("[button] Switch user", Phone.Screen());
            // These four values describe a finished setup with one saved login at index 0;
            // Phone.Sleep ends the session so the next Start reads them.
            Properties["SetupComplete"] = "true";
            Properties["loginusername0"] = Login;
            Properties["loginpassword0"] = Password;
            Properties["loginsavepassword0"] = "true";
            Phone.Sleep();

            Start();
            // With setup complete and a stored login, the start lands on the login page instead of
            // setup.
            Assert.True(Phone.WaitForText("[button] Switch user"));
            Assert.Equal(MainPage.PageType.Login, MainPage.main.currentInnerPageType);
        }

        [Fact]
        public void ViewLogInSettingsOpensTheLogAfterSettingsCloses()
        {
            StartLoggedIn();
            Phone.Tap("Settings");
            Assert.True(Phone.WaitForText("label ClubNumber: Current store number: 4720"));
            Phone.Tap("View log");
            Assert.True(Phone.WaitForText("label GeofencingLog: Nothing has been logged yet for " + Login));
            // Settings must be closed before the log is shown, so no settings label may remain on
            // screen.
            Assert.DoesNotContain("ClubNumber", Phone.Screen());
            Assert.Equal(MainPage.PageType.CheckinLog, MainPage.main.currentInnerPageType);
            Phone.Tap("Done");
            // Done leaves no inner page open and no pending page in goToPage.
            Assert.Equal(MainPage.PageType.None, MainPage.main.currentInnerPageType);
            Assert.Equal(0, MainPage.goToPage);
            // A phone set up without a login has no login name: the log still opens.
            Properties.Remove("loginusername0");
            Phone.Tap("Settings");
            Phone.Tap("View log");
            // With the name gone, the message ends with an empty name followed by a newline rather
            // than failing.
            Assert.True(Phone.WaitForText("label GeofencingLog: Nothing has been logged yet for " + System.Environment.NewLine));
            Assert.Equal(MainPage.PageType.CheckinLog, MainPage.main.currentInnerPageType);
        }

        [Fact]
        public void LogLinesAreKeptPerUserInOrder()
        {
            StartLoggedIn();
            MainPage.main.LogGeofencingEvent("CheckIn", "4720", "30.39", "-97.72");
            MainPage.main.LogGeofencingEvent("CheckOut", "4720", "30.39", "-97.72");
            // Changing currentUserIndex sends the next event to a separate set of keys for user 1.
            MainPage.main.currentUserIndex = 1;
            MainPage.main.LogGeofencingEvent("CheckIn", "6188", "0", "0");
            // Keys follow User{index}geofencingLog{n}, and User{index}currentGeofencingLogID holds
            // the index of the last line written, so two lines for user 0 give 1 and one line for
            // user 1 gives 0.
            Assert.Contains("CheckIn store #4720 (30.39, -97.72)", Property("User0geofencingLog0"));
            Assert.Contains("CheckOut store #4720", Property("User0geofencingLog1"));
            Assert.Equal("1", Property("User0currentGeofencingLogID"));
            Assert.Contains("CheckIn store #6188", Property("User1geofencingLog0"));
            Assert.Equal("0", Property("User1currentGeofencingLogID"));
        }
    }
}
