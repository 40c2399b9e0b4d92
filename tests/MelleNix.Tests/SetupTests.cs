/*
 * Walks the setup flow: login, name and company, store choice, and the ways out of it without a
 * login, through demo mode or by cancelling. StartSetup waits until the first setup screen is up
 * and LogIn fills both fields and taps Log in, so each test reaches the login step the same way.
 * Remote settings choose between two login services, and Backend.Down and Backend.Reply make the
 * server fail so the retry path and its error codes show. Saved Properties and SavedPassword
 * confirm what setup keeps.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace MelleNix.Tests
{
    public class SetupTests : AppTest
    {
        void StartSetup()
        {
            Start();
            Assert.True(Phone.WaitForText("[button] I don't have a login"));
        }

        void LogIn(string password, string login = Login)
        {
            Phone.Type("UsernameField", login);
            Phone.Type("PasswordField", password);
            Phone.Tap("Log in");
        }

        [Fact]
        public void SetupLogsInTakesNameAndStoreAndCloses()
        {
            StartSetup();
            LogIn(Password);
            Assert.True(Phone.WaitForText("Log in complete"));
            Phone.Tap("Continue");
            // Next stays disabled until both name and company are filled; the name alone leaves it
            // disabled.
            Assert.Contains("[button SetupNext1Button] Next (disabled)", Phone.Screen());
            Phone.Type("NameField", "Pat Rivera");
            Assert.Contains("(disabled)", Phone.Screen());
            Phone.Type("CompanyField", "Lone Star Baths");
            Phone.Tap("Next");
            // Exactly one row of the state list ends in TX.
            Assert.Single(Phone.Screen().Split('\n'), line => line.EndsWith("] TX"));
            Phone.Tap("backarrow.png");
            // After backing out of the state list the prompt shows its longer wording and the
            // short one is gone.
            Assert.Contains("label: Choose your store from the list", Phone.Screen());
            Assert.DoesNotContain("label: Choose your store\n", Phone.Screen());
            Phone.Tap("Back");
            Phone.Tap("TX");
            Phone.Tap("Austin, TX #4720");
            Assert.True(Phone.WaitForText("label SelectedClubLabel: Austin, TX #4720"));
            Phone.Tap("Yes");
            // After Yes, the only non-empty lines below the GPS button are the checked icon and
            // Setup complete.
            Assert.Equal(new[] { "image CheckedInIcon: checkinbuttoncheckeddark.png", "label LabelCheckedInStatus: Setup complete" },
                Phone.Screen().Split('\n').SkipWhile(line => !line.StartsWith("[button GPSButton]")).Skip(1).Where(line => line != ""));
            // Setup closes by itself within six seconds and saves the store number, state and
            // name, the entered name under index 0, and the password.
            Assert.True(Phone.WaitFor(() => MainPage.main.currentInnerPageType == MainPage.PageType.None, 6));
            Assert.Equal("4720", Property("clubnumber"));
            Assert.Equal("TX", Property("clubstate"));
            Assert.Equal("Austin, TX #4720", Property("clubname"));
            Assert.Equal("true", Property("SetupComplete"));
            Assert.Equal("Pat Rivera", Property("username0"));
            Assert.Equal(Password, SavedPassword(0));
        }

        [Fact]
        public void SetupRefusesAWrongPasswordAndSaysWhenTheServerIsDown()
        {
            StartSetup();
            LogIn("wrong");
            // A wrong password gives a not-found message, and Back returns to the form.
            Assert.True(Phone.WaitForText("Log in username or password not found."));
            Phone.Tap("Back");
            // The reviewers' name takes the demo account, whose password comes with the remote settings.
            LogIn("", "Apple");
            Assert.True(Phone.WaitForText("Log in complete"));

            // Switching login service by remote setting takes a restart; then a down server gives
            // code 8B, an error reply gives 8A, and a normal reply logs in and saves the login
            // name under index 0.
            SetRemote("useLANRINIAAuthentification", false);
            SetRemote("useRENVOLORAuthentification", true);
            Phone.Sleep();
            StartSetup();
            Backend.Down = true;
            LogIn("deck+9&up", "kim@mail.example");
            Assert.True(Phone.WaitForText("(Could not reach server 8B)"));
            Backend.Down = false;
            Backend.Reply = "error/x/The database is busy";
            Phone.Tap("Retry");
            Assert.True(Phone.WaitForText("(Could not reach server 8A)"));
            Backend.Reply = null;
            Phone.Tap("Retry");
            Assert.True(Phone.WaitForText("Log in complete"));
            Assert.Equal("kim@mail.example", Property("loginusername0"));
        }

        [Fact]
        public void SetupWithoutALoginDemoModeAndCancel()
        {
            Start();
            Assert.True(Phone.WaitForText("[button] I don't have a login"));
            Phone.Tap("I don't have a login");
            Phone.Tap("Continue without a login");
            Assert.True(Phone.WaitFor(() => MainPage.main.currentInnerPageType == MainPage.PageType.None, 6));
            // Skipping the login still completes setup and sets store 1234.
            Assert.Equal("1234", Property("clubnumber"));
            Assert.Equal("true", Property("SetupComplete"));
            // With no login name saved, a log that cannot be built is mailed and Log out opens the login.
            Properties["debugLog"] = "line one\n";
            Phone.Tap("Settings");
            Phone.Tap("Send log");
            // Here the failure code is S111, where a down server gave S96.
            Assert.True(Phone.WaitForText("sending the log failed. (S111)"));
            Phone.Answer("Continue");
            Assert.Contains("line one", File.ReadAllText(Directory.GetFiles(Path.Combine(DataFolder, "mail")).Single()));
            Phone.Tap("Log out");
            Assert.True(Phone.WaitForText("do you wish to log out?"));
            Phone.Answer("Yes");
            Assert.Equal(MainPage.PageType.Login, MainPage.main.currentInnerPageType);
            // A later start has no login to show, so the main page stays open.
            Phone.Sleep();
            Start();
            Assert.Equal(MainPage.PageType.None, MainPage.main.currentInnerPageType);
            Assert.DoesNotContain("Log in", Phone.Screen());

            // Removing SetupComplete forces setup again; choosing demo mode from the store step
            // skips store choice and saves DemoMode.
            Properties.Remove("SetupComplete");
            Phone.Sleep();
            StartSetup();
            LogIn(Password);
            Assert.True(Phone.WaitForText("Log in complete"));
            Phone.Tap("Continue");
            Phone.Type("NameField", "Pat");
            Phone.Type("CompanyField", "Lone Star");
            Phone.Tap("Next");
            Phone.Tap("backarrow.png");
            Phone.Tap("Demo mode");
            Assert.DoesNotContain("Choose your store", Phone.Screen());
            Phone.Tap("Start demo");
            Assert.Equal("true", Property("DemoMode"));
            Assert.True(MainPage.main.demoMode);
            Assert.Equal(MainPage.PageType.None, MainPage.main.currentInnerPageType);

            // Cancelling setup on a later start returns to the main page and saves SetupComplete
            // as true again.
            Properties.Remove("SetupComplete");
            Phone.Sleep();
            Start();
            Assert.True(Phone.WaitForText("[button] I don't have a login"));
            Phone.Tap("Cancel");
            Assert.Equal(MainPage.PageType.None, MainPage.main.currentInnerPageType);
            Assert.Equal("true", Property("SetupComplete"));
        }
    }
}
