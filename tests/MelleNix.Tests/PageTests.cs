/*
 * Exercises the inner pages reached from the main page: documents, products, photo capture,
 * check-in time correction, settings, the promise page and the GPS page. Tests start the app
 * through AppTest and steer it with Phone taps and waits. The server side is controlled through
 * Backend flags such as Down and Unreachable, and through remote settings set with SetRemote
 * before the start. Results are checked three ways: the screen text, the values saved in
 * Properties, and what reached the server, counted with Records or read back from files under
 * Backend.DataFolder and the mail folder in DataFolder.
 */
using System;
using System.IO;
using System.Linq;
using Plugin.Messaging;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace MelleNix.Tests
{
    public class PageTests : AppTest
    {
        [Fact]
        public void DocumentsAreOpenedAndMarkedRead()
        {
            StartLoggedIn();
            // The unread dot shows on the Documents button before any document has been opened.
            Assert.True(Phone.WaitForText("image DocumentsUnreadDot"));
            Phone.Tap("Documents");
            Assert.True(Phone.WaitForText("] Store Visit Checklist"));
            Assert.Equal(2, Phone.Screen().Split('\n').Count(l => l.StartsWith("[tap ButtonBackground] ")) - 1);
            Phone.Tap("Program Guide");
            // Opening the guide loads its PDF address into the web view and saves a read flag
            // under documentRead plus the document's id.
            Assert.EndsWith("/geonew/documents/Jalvavia/program-guide.pdf", Phone.Find<WebView>("webView").Source is UrlWebViewSource url ? url.Url : "");
            Assert.Equal("true", Property("documentReadguide-2026"));
            Phone.Tap("Home");
            Phone.Tap("Documents");
            Assert.True(Phone.WaitForText("] Store Visit Checklist"));
            Phone.Tap("Store Visit Checklist");
            // Two back taps leave the checklist and then the list; once both documents are read,
            // the unread dot is gone.
            Phone.Tap("backarrow.png");
            Phone.Tap("backarrow.png");
            Assert.True(Phone.WaitFor(() => !Phone.Screen().Contains("DocumentsUnreadDot")));
            Phone.Tap("Documents");
            Assert.True(Phone.WaitForText("] This Store's Product Offering"));
            // This entry opens no document but switches the inner page to Products, which may take
            // a moment, hence the wait.
            Phone.Tap("This Store's Product Offering");
            Assert.True(Phone.WaitFor(() => MainPage.main.currentInnerPageType == MainPage.PageType.Products));
        }

        [Fact]
        public void ProductsListSpecialistsAndOpenDetails()
        {
            StartLoggedIn();
            OpenAfterSettings(2);
            Assert.True(Phone.WaitForText("] Windows-S"));
            string screen = Phone.Screen();
            // Each specialist's name must appear above its products, checked by comparing
            // positions in the screen text.
            Assert.True(screen.IndexOf("Statewide Remodeling Inc (Baths)") < screen.IndexOf("Bath Liners-S"));
            Assert.True(screen.IndexOf("Power- Austin (Exterior)") < screen.IndexOf("Windows-S"));
            Phone.Tap("Bath Liners-S");
            Assert.True(Phone.WaitForText("label SpecialistLabel: Specialist: Statewide Remodeling Inc (Baths)"));
            Assert.Contains("Acrylic liners fitted", Phone.Screen());
            // Link out hands the specialist's address to the phone, and the test reads it from
            // OpenedUris.
            Phone.Tap("Link out");
            Assert.Equal("https://statewide.example/baths", Phone.OpenedUris.Last().ToString());
            Phone.Tap("backarrow.png");
            Assert.Contains("] Walk-in Bath", Phone.Screen());
            Phone.Tap("Home");
            Assert.Equal(MainPage.PageType.None, MainPage.main.currentInnerPageType);

            // A store with no product data shows a message instead of a list, and back still
            // returns to no inner page.
            Properties["clubnumber"] = "6188";
            OpenAfterSettings(2);
            Phone.Settle(1);
            Assert.Contains("The product offering for this store is not available.", Phone.Screen());
            Phone.Tap("backarrow.png");
            Assert.Equal(MainPage.PageType.None, MainPage.main.currentInnerPageType);
        }

        [Fact]
        public void CheckInCachesTheStoresCorrectedProductNames()
        {
            Environment.SetEnvironmentVariable("MELLENIX_GPS", "30.3921,-97.7271,12");
            StartLoggedIn();
            Phone.Tap("Check In");
            // The wait covers the write made after checking in; the store's product names are
            // saved in corrected form, comma-joined, with the store number they belong to.
            Assert.True(Phone.WaitFor(() => Property("productDataString") != null));
            Assert.Equal("Bath Liners,Walk-In Tubs,Windows", Property("productDataString"));
            Assert.Equal("4720", Property("productDataStringForClub"));
        }

        /// <summary>
        /// Writes an 800 by 600 JPEG of one solid blue, red 40, into DataFolder and returns its
        /// path, so the photo test has a known image to check pixels against after upload.
        /// </summary>
        string Camera()
        {
            string path = Path.Combine(DataFolder, "camera.jpg");
            using var bitmap = new SKBitmap(800, 600);
            bitmap.Erase(new SKColor(40, 90, 160));
            using var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 90);
            Directory.CreateDirectory(DataFolder);
            File.WriteAllBytes(path, data.ToArray());
            return path;
        }

        [Fact]
        public void PhotoIsStampedUploadedAndReported()
        {
            Environment.SetEnvironmentVariable("MELLENIX_CAMERA", Camera());
            SetRemote("requestTakePhoto", "Front");
            StartLoggedIn();
            // Record count taken before any upload, so the check after success can expect exactly
            // one more.
            int reports = Records("/geoappphotosubmitted.php");
            // With the server down the upload fails, the page closes by itself within three
            // seconds, and lastPhotoTakenDay stays 0, so the photo is still owed.
            Backend.Down = true;
            OpenAfterSettings(8);
            Phone.Tap("Take Photo");
            Assert.True(Phone.WaitForText("label SubmitStatusLabel: The photo could not be sent."), Phone.Screen());
            Assert.True(Phone.WaitFor(() => MainPage.main.currentInnerPageType == MainPage.PageType.None, 3));
            Assert.Equal("0", Property("lastPhotoTakenDay"));

            Backend.Down = false;
            Phone.Settle();
            OpenAfterSettings(8);
            Assert.Contains("front of the home services display", Phone.Screen());
            Phone.Tap("Take Photo");
            Assert.True(Phone.WaitForText("label SubmitStatusLabel: Done"), Phone.Screen());
            // The spinner is fetched before the page closes; afterwards its rotation must not
            // change over 0.2 seconds, showing the animation stopped.
            var spinner = Phone.Find<Controls.LoadingIndicator>("loadingIndicator").FindByName<Image>("RotatingIndicator");
            Assert.True(Phone.WaitFor(() => MainPage.main.currentInnerPageType == MainPage.PageType.None, 3));
            double rotation = spinner.Rotation;
            Phone.Settle(0.2);
            Assert.Equal(rotation, spinner.Rotation);
            Assert.Equal(reports + 1, Records("/geoappphotosubmitted.php"));
            // The newest upload for store 4720 is decoded: the bottom-left pixel must be near
            // white from the stamped band, while a pixel at the right keeps the source blue.
            string picture = Directory.GetFiles(Path.Combine(Backend.DataFolder, "pictures", "4720"), "Display Front *.jpg").OrderBy(File.GetLastWriteTime).Last();
            using SKBitmap sent = SKBitmap.Decode(picture);
            Assert.True(sent.GetPixel(3, 597).Red > 240, "white band at the bottom left");
            Assert.True(sent.GetPixel(790, 590).Red < 100, "photo beside the band");
            // Only a successful upload records today's day of year as the last photo day.
            Assert.Equal(DateTime.Today.DayOfYear.ToString(), Property("lastPhotoTakenDay"));
        }

        [Fact]
        public void PhotoWithoutCameraOrPermissionAndCancel()
        {
            SetRemote("requestTakePhoto", "Back");
            StartLoggedIn();
            OpenAfterSettings(8);
            Phone.Tap("Take Photo");
            // With no camera image supplied, the request fails with a message and the page closes
            // once it is dismissed.
            Assert.True(Phone.WaitForText("No camera available."));
            Phone.Answer("OK");
            Assert.Equal(MainPage.PageType.None, MainPage.main.currentInnerPageType);

            // A denied camera permission shows its own message and still records today as done,
            // unlike the missing camera case.
            CrossPermissions.Current.Answer = PermissionStatus.Denied;
            Properties["lastPhotoTakenDay"] = "0";
            OpenAfterSettings(8);
            Phone.Tap("Take Photo");
            Assert.True(Phone.WaitForText("doesn't have permission to access the camera"));
            Phone.Answer("OK");
            Assert.Equal(DateTime.Today.DayOfYear.ToString(), Property("lastPhotoTakenDay"));

            SetRemote("requestTakePhoto", "Front");
            CrossPermissions.Current.Answer = PermissionStatus.Granted;
            // After a restart with the other side requested, a missing camera leaves the day at 0,
            // and Cancel leaves it unchanged too.
            StartLoggedIn();
            OpenAfterSettings(8);
            Phone.Tap("Take Photo");
            Assert.True(Phone.WaitForText("No camera available."));
            Phone.Answer("OK");
            Assert.Equal("0", Property("lastPhotoTakenDay"));
            OpenAfterSettings(8);
            Phone.Tap("Cancel");
            Assert.Equal("0", Property("lastPhotoTakenDay"));
            Assert.Equal(MainPage.PageType.None, MainPage.main.currentInnerPageType);
        }

        [Fact]
        public void TimeCorrectionIsSentOrMailed()
        {
            Environment.SetEnvironmentVariable("MELLENIX_GPS", "30.3921,-97.7271,12");
            StartLoggedIn();
            Phone.Tap("Check In");
            Assert.True(Phone.WaitForText("[button CheckInButton] Check Out"));
            Phone.Tap("Correct check-in time");
            // Picking 00:05 is saved in twelve-hour form, 12:05am.
            Phone.SetTime("timePicker", new TimeSpan(0, 5, 0));
            Phone.Tap("Submit");
            Assert.True(Phone.WaitForText("label SubmitStatusLabel: Done"));
            Assert.Equal("12:05am", Property("lastCheckInTime"));

            // A store with no check-in today makes Submit refuse with a message that names that
            // store.
            Properties["clubnumber"] = "4736";
            Phone.Settle(1.2);
            Phone.Tap("Correct check-in time");
            Phone.Tap("Submit");
            Assert.True(Phone.WaitForText("No check-in today at store 4736"));
            Phone.Answer("Okay");

            string mail = Path.Combine(DataFolder, "mail");
            // With the server unreachable the correction is written as a mail file holding the
            // store number and the local time in twelve-hour form.
            Backend.Unreachable = true;
            Phone.SetTime("timePicker", new TimeSpan(6, 5, 0));
            Phone.Tap("Submit");
            Assert.True(Phone.WaitForText("An error occurred while submitting"));
            Phone.Answer("Okay");
            string sent = File.ReadAllText(Directory.GetFiles(mail).Single());
            Assert.Contains("To: support@reports-portal.example", sent);
            Assert.Contains("Correction for Club#4736", sent);
            Assert.Contains("Local Time: 6:05am", sent);
        }

        [Fact]
        public void SettingsShowsTheStoreAndSendsTheLog()
        {
            // StartLoggedIn takes extra Properties pairs; store 1234 is shown as None selected on
            // the settings page.
            StartLoggedIn(("clubnumber", "1234"), ("debugLog", "line one\n"));
            Phone.Tap("Settings");
            Assert.Contains("Current store number: None selected", Phone.Screen());
            int sent = Records("/geonew/geoappsubmitlog.php");
            // A successful send adds one server record, empties debugLog and hides the Send log
            // button.
            Phone.Tap("Send log");
            Assert.True(Phone.WaitForText("The log has been sent."));
            Phone.Answer("Okay");
            Assert.Equal(sent + 1, Records("/geonew/geoappsubmitlog.php"));
            Assert.Equal("", Property("debugLog"));
            Assert.DoesNotContain("Send log", Phone.Screen());
            Phone.Tap("Done");

            Properties["debugLog"] = "line two\n";
            Phone.Tap("Settings");
            // A failed send reports code S96 and, after Continue, mails the unsent log text
            // instead.
            Backend.Down = true;
            Phone.Tap("Send log");
            Assert.True(Phone.WaitForText("Sorry, sending the log failed. (S96) Error:(C)"));
            Phone.Answer("Continue");
            Assert.Contains("line two", File.ReadAllText(Directory.GetFiles(Path.Combine(DataFolder, "mail")).Single()));

            Backend.Down = false;
            Phone.Tap("Done");
            Phone.Tap("Settings");
            // Set new fence reopens setup with addFenceFromSettings set.
            Phone.Tap("Set new fence");
            Assert.True(Phone.WaitFor(() => MainPage.main.currentInnerPageType == MainPage.PageType.Setup));
            Assert.True(SetupPage.addFenceFromSettings);
        }

        [Fact]
        public void PromiseIsAgreedAndGpsPageCloses()
        {
            // With the remote flag on, the promise page opens at start; agreeing saves today's day
            // of year and closes it.
            SetRemote("showPromotorPromise", true);
            StartLoggedIn();
            Assert.Equal(MainPage.PageType.PromoterPromise, MainPage.main.currentInnerPageType);
            Phone.Tap("Agree");
            Assert.Equal(DateTime.Today.DayOfYear.ToString(), Property("lastPromotorPromiseAnsweredDay"));
            Assert.Equal(MainPage.PageType.None, MainPage.main.currentInnerPageType);

            Phone.Tap("GPS");
            Assert.Equal(MainPage.PageType.GPS, MainPage.main.currentInnerPageType);
            Phone.Tap("backarrow.png");
            Assert.Equal(MainPage.PageType.None, MainPage.main.currentInnerPageType);
        }
    }
}
