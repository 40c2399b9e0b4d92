/*
 * Tests login and multi-user handling through the UI. Covers kept and cleared passwords, three
 * tries on a refused login, and adding, switching and removing user slots. Also covers which user
 * a later start opens on, carrying legacy User1 keys into slot 0, and Settings asking before
 * log-out and checking out before switching users.
 */
using System;
using System.IO;
using Xunit;

namespace MelleNix.Tests
{
    public class LoginTests : AppTest
    {
        [Fact]
        public void LoginKeepsOrClearsThePasswordAndRetriesARefusalThreeTimes()
        {
            Saved();
            Start();
            // The saved password shows as one asterisk per character, nine for Password.
            Assert.True(Phone.WaitForText("[entry PasswordField] " + new string('*', Password.Length)));
            Assert.Equal(Password, SavedPassword(0));
            // Saved wrote the password into properties.json, so this holds only because the start
            // moved it to SecureStorage and rewrote the file.
            Assert.DoesNotContain(Password, File.ReadAllText(Path.Combine(DataFolder, "properties.json")));
            // Logging in with the remember switch off clears the stored password to "" and saves
            // "false".
            Phone.Flip("rememberPasswordSwitch");
            Phone.Tap("Log in");
            Assert.True(Phone.WaitForText("Log in complete"));
            Assert.Equal("", SavedPassword(0));
            Assert.Equal("false", Property("loginsavepassword0"));
            Phone.Tap("Continue");
            Assert.Equal(MainPage.PageType.None, MainPage.main.currentInnerPageType);
            Assert.Contains("label StatusLabel: Not checked in", Phone.Screen());

            Saved(("loginpassword0", "wrong"));
            Start();
            Assert.True(Phone.WaitForText("[entry PasswordField] *****"));
            int requests = Backend.TokenRequests;
            Phone.Tap("Log in");
            Assert.True(Phone.WaitForText("Log in username or password not found."));
            // One tap makes three token requests before the error, and the wrong password is still
            // kept.
            Assert.Equal(requests + 3, Backend.TokenRequests);
            Assert.Equal("wrong", SavedPassword(0));
        }

        [Fact]
        public void UsersAreAddedSwitchedAndRemoved()
        {
            Saved(("User1SavePassword", "true"));
            StartLoggedIn();
            // With this flag set, LogOut lands on the user list.
            MainPage.onOpenLoginSwitchUsers = true;
            MainPage.main.LogOut();
            Assert.True(Phone.WaitForText("[row UsersListView 0] " + Login));
            Phone.Tap("Add");
            Phone.Type("AddUserUsernameField", "sam@mail.example");
            Phone.Type("AddUserPasswordField", "roof-5678");
            Phone.Tap("Add user");
            // The added user takes slot 1. Its password goes to SecureStorage, not to the
            // properties.
            Assert.Equal(1, MainPage.main.currentUserIndex);
            Assert.Contains("[entry UsernameField] sam@mail.example", Phone.Screen());
            Assert.Equal("roof-5678", SavedPassword(1));
            Assert.Null(Property("loginpassword1"));
            Phone.Tap("Log in");
            Assert.True(Phone.WaitForText("Log in complete"));

            Phone.Tap("Switch user");
            Phone.Tap(Login);
            Assert.Equal(0, MainPage.main.currentUserIndex);
            Assert.Contains("[entry UsernameField] " + Login, Phone.Screen());

            // Remove then a name asks first. No keeps the slot; Yes blanks loginusername1 to ""
            // rather than deleting the key, and its row goes.
            Phone.Tap("Switch user");
            Phone.Tap("Remove");
            Phone.Tap("sam@mail.example");
            Assert.True(Phone.WaitForText("Are you sure you want to remove user sam@mail.example?"));
            Phone.Answer("No");
            Assert.Equal("sam@mail.example", Property("loginusername1"));
            Phone.Tap("Remove");
            Phone.Tap("sam@mail.example");
            Phone.Answer("Yes");
            Assert.Equal("", Property("loginusername1"));
            Assert.DoesNotContain("[row UsersListView 1]", Phone.Screen());
        }

        [Fact]
        public void LaterStartsOpenOnTheAddedUserAndSurviveRemovedAndEmptySlots()
        {
            StartLoggedIn();
            MainPage.onOpenLoginSwitchUsers = true;
            MainPage.main.LogOut();
            Phone.Tap("Add");
            Phone.Type("AddUserUsernameField", "sam@mail.example");
            Phone.Type("AddUserPasswordField", "roof-5678");
            Phone.Tap("Add user");
            // After Sleep, Start restarts the app on the user added last.
            Phone.Sleep();
            Start();
            Assert.True(Phone.WaitForText("[entry UsernameField] sam@mail.example"));

            Phone.Tap("Switch user");
            Phone.Tap("Remove");
            Phone.Tap("sam@mail.example");
            Phone.Answer("Yes");
            Phone.Tap("Log in");
            Assert.True(Phone.WaitForText("Log in complete"));
            Phone.Tap("Continue");
            Assert.Contains("label StatusLabel: Not checked in", Phone.Screen());

            MainPage.onOpenLoginSwitchUsers = true;
            MainPage.main.LogOut();
            Phone.Tap("Add");
            // Adding with empty fields still writes slot 2 with an empty username, so the removed
            // slot 1 is not reused.
            Phone.Tap("Add user");
            Assert.Equal("", Property("loginusername2"));
            Phone.Sleep();
            Start();
            // After the restart only slot 0 is listed; the removed slot 1 and the empty slot 2 are
            // skipped.
            Phone.Tap("Switch user");
            Assert.Contains("[row UsersListView 0] " + Login, Phone.Screen());
            Assert.DoesNotContain("[row UsersListView 1]", Phone.Screen());
        }

        [Fact]
        public void LegacyUserKeysAreCarriedIntoSlotZero()
        {
            Start();
            // With maxUserIndex "0", constructing a LoginPage moves the legacy name into
            // loginusername0 and the password into SecureStorage slot 0, and removes
            // User1Password.
            Properties["User1Username"] = "old@mail.example";
            Properties["User1Password"] = "old-pass";
            Properties["User1SavePassword"] = "true";
            Properties["maxUserIndex"] = "0";
            var login = new LoginPage();
            Assert.Equal("old@mail.example", Property("loginusername0"));
            Assert.Equal("old-pass", SavedPassword(0));
            Assert.Null(Property("User1Password"));
        }

        [Fact]
        public void SettingsAsksBeforeLoggingOutAndChecksOutBeforeSwitchingUsers()
        {
            StartLoggedIn(("isCheckedIn0", "1"), ("lastCheckInDay0", DateTime.Now.DayOfYear.ToString()));
            Phone.Tap("Settings");
            Phone.Tap("Log out");
            Assert.True(Phone.WaitForText("do you wish to log out?"));
            // No keeps the Settings page and the token.
            Phone.Answer("No");
            Assert.Equal(MainPage.PageType.Settings, MainPage.main.currentInnerPageType);
            Assert.NotEqual("", MainPage.main.apiToken);

            Phone.Tap("Switch users");
            Phone.Answer("Yes");
            Assert.True(Phone.WaitForText("[row UsersListView 0] " + Login));
            Assert.Equal(MainPage.PageType.Login, MainPage.main.currentInnerPageType);
            // WaitFor, because the check-out clears the flag and may finish after the user list
            // appears. Switching also empties the token and resets onOpenLoginSwitchUsers.
            Assert.True(Phone.WaitFor(() => Property("isCheckedIn0") == "0"));
            Assert.NotEmpty(Visits("CheckOut", "4720"));
            Assert.Equal("", MainPage.main.apiToken);
            Assert.False(MainPage.onOpenLoginSwitchUsers);
        }
    }
}
