/*
 * A view that asks the user for one photo of a requested subject, stamps the photo with the club
 * number and date, uploads it, and then closes. The constructor reads
 * MainPage.main.remoteData.requestTakePhoto to choose the upload name, the frame image and the
 * instruction texts. TakePhotoClicked checks permissions, captures a rear-camera photo, draws a
 * white band with "Store: <club>  <date>" in the lower-left corner and writes an "_altered.jpg"
 * copy. It then calls UploadImage, which posts that copy as multipart form data and records the
 * day on success. UploadImage and CancelClicked both end by calling MainPage.main.CloseLeadView.
 */
using System;
using System.IO;
using Xamarin.Forms;
using System.Net.Http;
using System.Net.Http.Headers;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using Xamarin.Forms.Xaml;
using SkiaSharp;

namespace MelleNix
{
    public partial class PhotoPage : ContentView
    {
        private Image photoImage;

        /// <summary>
        /// photoPath is the camera's own file. newPhotoPath is the stamped copy that UploadImage
        /// reads, so it must be written before UploadImage runs.
        /// </summary>
        private String photoPath;
        private String newPhotoPath;
        /// <summary>
        /// Sent as the "Name" form field of the upload. The default case of the constructor's
        /// switch doesn't set it, so an unknown request still uploads as "Display Front".
        /// </summary>
        private string typeName = "Display Front";

        public PhotoPage()
        {
            InitializeComponent();
            // The page takes 85% of the screen height, for example 680 units on an 800-unit
            // screen, and the full screen width.
            ParentStackLayout.HeightRequest = MainPage.screenHeight * 0.85;
            ParentStackLayout.WidthRequest = MainPage.screenWidth;

            // On screens wider than MainPage.tabletWidth the instructions are limited to half the
            // page width, for example 600 on a 1200-wide page.
            if (Application.Current.MainPage.Width > MainPage.tabletWidth) {
                PhotoInstructionsContentParent.WidthRequest = Application.Current.MainPage.Width * 0.5;
            }

            // Matching is exact and case-sensitive. A null or unlisted request falls to the
            // default case, and each named case sets the upload name, the frame image and both
            // texts.
            switch (MainPage.main.remoteData.requestTakePhoto) {
                case "JalvaviaFront":
                    {
                        typeName = "Space from Front";
                        FrameImage.Source = "photoframejalvaviafront.png";
                        FrameText.Text = "In order to continue, we need an updated photo of the Jalvavia Space.";
                        FrameText2.Text = "Make sure the full space is in frame from the front / outside of the space.";
                        break;
                    }
                case "JalvaviaLeftWall":
                    {
                        typeName = "Space Left Wall";
                        FrameImage.Source = "photoframejalvavialeft.png";
                        FrameText.Text = "In order to continue, we need an updated photo of the Jalvavia Space's full Left wall.";
                        FrameText2.Text = "This should be the left-hand side when facing the space from the front / outside. Make sure full wall and any displays are in frame.";
                        break;
                        }
                case "JalvaviaRightWall":
                    {
                        typeName = "Space Right Wall";
                        FrameImage.Source = "photoframejalvaviaright.png";
                        FrameText.Text = "In order to continue, we need an updated photo of the Jalvavia Space's full Right wWall.";
                        FrameText2.Text = "This should be the right-hand side when facing the space from the front / outside. Make sure full wall and any displays are in frame.";
                        break;
                    }
                case "JalvaviaBackWall":
                    {
                        typeName = "Space Back Wall";
                        FrameImage.Source = "photoframejalvaviaback.png";
                        FrameText.Text = "In order to continue, we need an updated photo of the Jalvavia Space's full Back wall.";
                        FrameText2.Text = "Make sure full back wall and any displays are in frame.";
                        break;
                    }
                case "JalvaviaTable":
                    {
                        typeName = "Jalvavia Meeting Table";
                        FrameImage.Source = "photoframejalvaviatable.png";
                        FrameText.Text = "In order to continue, we need an updated photo of the Jalvavia Space's Meeting Table.";
                        FrameText2.Text = "Make sure full meeting table is in frame.";
                        break;
                    }
                case "Front":
                    {
                        typeName = "Display Front";
                        FrameImage.Source = "photoframedisplayfront.png";
                        FrameText.Text = "In order to continue, we need an updated photo of the front of the home services display. This helps us make sure the display is up-to-date.";
                        FrameText2.Text = "Make sure the full display (front) is in the frame. If your device does not support camera features, press Cancel.";
                        break;
                    }
                case "Back":
                    {
                        typeName = "Display Back";
                        FrameText.Text = "In order to continue, we need an updated photo of the back of the home services display, if possible. This helps us make sure the display is up-to-date.";
                        FrameText2.Text = "If your device does not support camera features or the back of the display is inaccessible, press Cancel.";
                        FrameImage.Source = "photoframedisplayback.png";
                        break;
                    }
                case "Left":
                    {
                        typeName = "Display Left Side";
                        FrameText.Text = "In order to continue, we need a photo of the left side of the home services display. This helps us make sure the display is up-to-date.";
                        FrameText2.Text = "Make sure to get the full side panel in frame. If your device does not support camera features, press Cancel.";
                        FrameImage.Source = "photoframedisplayleft.png";
                        break;
                    }
                case "Right":
                    {
                        typeName = "Display Right Side";
                        FrameText.Text = "In order to continue, we need a photo of the right side of the home services display. This helps us make sure the display is up-to-date.";
                        FrameText2.Text = "Make sure to get the full side panel in frame. If your device does not support camera features, press Cancel.";
                        FrameImage.Source = "photoframedisplayright.png";
                        break;
                    }
                case "Podium":
                    {
                        typeName = "Podium";
                        FrameText.Text = "In order to continue, we need a photo of the home services podium.";
                        FrameText2.Text = "Make sure to get the full podium in frame. If your device does not support camera features, press Cancel.";
                        FrameImage.Source = "photoframedisplaypodium.png";
                        break;
                    }
                // This request has a single instruction text, so the second label is cleared.
                case "Displays":
                    {
                        typeName = "Product Displays";
                        FrameText.Text = "In order to continue, we need a photo of any product displays available, such as HVAC, flooring, etc. If there are no product displays in this Club, press Cancel.";
                        FrameText2.Text = "";
                        FrameImage.Source = "photoframeproductdisplays.png";
                        break;
                    }
                // Shows the generic space texts with the front space frame, while typeName keeps
                // its "Display Front" initial value.
                default:
                    {
                        FrameText.Text = "In order to continue, we need an updated photo of the home services space.";
                        FrameText2.Text = "Make sure the full space is in the frame.";
                        FrameImage.Source = "photoframejalvaviafront.png";
                        break;
                    }
            }
        }

        /// <summary>
        /// Runs the capture flow: permissions, camera check, capture, stamping, then upload. A
        /// cancelled capture or a stamping error leaves the page open.
        /// </summary>
        private async void TakePhotoClicked(object sender, EventArgs args)
        {

            Console.WriteLine("1");
            // Both permissions are checked first. If either one isn't granted, both are requested
            // again, camera first, and the request results replace the checked statuses.
            PermissionStatus cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
            Console.WriteLine("2");
            PermissionStatus storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
            Console.WriteLine("3");
            if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
            {
                Console.WriteLine("4");
                cameraStatus = await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();
                storageStatus = await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
            }
            Console.WriteLine("5");
                Console.WriteLine("7");
                // The flow continues only when both statuses are Granted after any request.
                // Otherwise the else branch shows the alert and cancels.
                if (cameraStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
                {
                Console.WriteLine("8");
                    // today is used later for the stamped date. The day is recorded only once the
                    // photo is uploaded (UploadImage), so a request without a photo comes back.
                    DateTime today = DateTime.Today;

                    // Without a usable camera the user is alerted, and then CancelClicked runs,
                    // which may record the day and always closes the view.
                    if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                    {
                        await MainPage.main.DisplayAlert("No Camera", "No camera available.", "OK");
                        CancelClicked(sender, args);
                        return;
                    }

                    // The photo is limited to 2000 pixels on its longest side, uses JPEG quality
                    // 75, opens the rear camera, and is stored under the "MHR" directory but not
                    // in the album.
                    var photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        Directory = "MHR",
                        SaveToAlbum = false,
                        CompressionQuality = 75,
                        CustomPhotoSize = 50,
                        PhotoSize = PhotoSize.MaxWidthHeight,
                        MaxWidthHeight = 2000,
                        DefaultCamera = CameraDevice.Rear,
                        RotateImage = true
                    });

                    // A null result, as when the user backs out of the camera, skips everything
                    // below and leaves the page open with nothing uploaded.
                    if (photo != null)
                    {
                        photoPath = photo.Path;
                        // The last four characters are taken to be the extension. For example,
                        // "/x/IMG_1.jpg" becomes "/x/IMG_1_altered.jpg".
                        newPhotoPath = photoPath.Substring(0, photoPath.Length - 4) + "_altered.jpg";
                        try
                        {
                            SKBitmap image = null;

                            // The stream is already rotated for display. If it is null, image
                            // stays null, and the Width read below throws into the catch.
                            using (Stream stream = photo.GetStreamWithImageRotatedForExternalStorage())
                            {
                                if (stream != null)
                                {
                                    image = SKBitmap.Decode(stream);
                                }
                            }
                            int width = image.Width;
                            int height = image.Height;


                            // create the paint strokes
                            using (SKPaint paint = new SKPaint
                            {
                                TextSize = 42.0f,
                                IsAntialias = true
                            })
                            {
                                string dateText = today.ToShortDateString();
                                // A missing "clubnumber" property throws here, and the catch below
                                // handles it.
                                string storeNumber = Application.Current.Properties["clubnumber"].ToString();
                                string stampText = "Store: " + storeNumber + "  " + dateText;

                                // Calculate the text size, we need to measure it later to generate the correct rectangle.
                                SKRect rect = new SKRect();
                                // MeasureText fills rect with the text's bounds at the 42-point
                                // size, and these bounds size the white band.
                                paint.MeasureText(stampText, ref rect);
                                // The band is the text height plus 20 pixels of padding. For
                                // example, 30-pixel-tall text gives a 50-pixel band.
                                int bandHeight = (int)rect.Height + 20;




                                using (SKPaint whitePaint = new SKPaint
                                {
                                    Color = new SKColor(255, 255, 255, 255),
                                    Style = SKPaintStyle.Fill
                                })
                                using (SKCanvas canvasrect = new SKCanvas(image))
                                {

                                    // The band spans from the left edge across the text width plus
                                    // 40 pixels and sits at the bottom. On a 1500-pixel-tall image
                                    // with a 50-pixel band, it starts at y = 1450.
                                    canvasrect.DrawRect(0, height - bandHeight, rect.Width + 40, bandHeight, whitePaint);
                                }


                                // draw the text
                                using (SKCanvas canvas = new SKCanvas(image))
                                {

                                    // The text is drawn after the band so it sits on top of it.
                                    // The baseline is 10 pixels above the bottom edge and the text
                                    // starts 10 pixels from the left, which keeps it inside the
                                    // band.
                                    canvas.DrawText(stampText, 10, height - 10, paint);

                                }
                            }

                            // obtain the image and encode it as a JPEG
                            using (SKImage img = SKImage.FromBitmap(image))
                            using (SKData encoded = img.Encode(SKEncodedImageFormat.Jpeg, 80))
                            {

                                // save the data to a stream
                                using (FileStream fileStream = new FileStream(newPhotoPath, FileMode.Create, FileAccess.ReadWrite))
                                {
                                    encoded.SaveTo(fileStream);
                                }


                            }
                            image.Dispose();

                            // UploadImage is async void and isn't awaited, so this method returns
                            // while the upload continues.
                            UploadImage(sender, args);

                        }
                        catch (Exception e)
                        {
                            // Errors are only logged with the "(Photo332)" tag. No message is
                            // shown, and the page stays open.
                            Console.WriteLine("Error: " + e.Message);
                            MainPage.main.AddDebugLog("(Photo332)" + e.Message);
                        }                     

                    }

            }
            else
            { //permissions denied
                // Reached when a permission is still not granted after the request. The user is
                // told to enable the camera, and then CancelClicked decides whether the day is
                // recorded.
                await MainPage.main.DisplayAlert("No Camera", "The app doesn't have permission to access the camera. To take a photo, enable the camera permission for this app in your phone's Settings app.", "OK");
                CancelClicked(sender, args);
            }
        }

        /// <summary>
        /// Shows the overlay, posts the stamped file, and after success notifies a second endpoint.
        /// It then shows "Done", or that the photo could not be sent, and closes the view after one
        /// second.
        /// </summary>
        private async void UploadImage(object sender, EventArgs args)
        {
            // The overlay and status are shown before any network work, so they cover the page for
            // the whole upload.
            submissionOverlay.IsVisible = true;
            submissionStatus.IsVisible = true;
            // Stays false unless the picture post returns 200, and it decides which message is
            // shown at the end.
            bool sent = false;

            String url;
            // For example, club "1812" gives LANRINIABaseURL + "Store/1812/LeaseSchedule/Picture".
            url = CoreAppData.LANRINIABaseURL + "Store/" + Application.Current.Properties["clubnumber"].ToString() + "/LeaseSchedule/Picture";

            // The ElroTo program (club-based) uses the Club/ServiceSchedule route, and every other program
            // uses Store/LeaseSchedule.
            if(CoreAppData.appCurrentProgram == CoreAppData.appProgramType.ElroTo)
            {
                url = CoreAppData.LANRINIABaseURL + "Club/" + Application.Current.Properties["clubnumber"].ToString() + "/ServiceSchedule/Picture";
            }

            try
            {
                // Reads the stamped copy, not the camera original. A missing file throws into the
                // catch, and the failure message is shown.
                var imageBytes = File.ReadAllBytes(newPhotoPath);

                // The HttpClient lives on MainPage.main and is created here only if no other code
                // has created it. Later requests reuse it, together with its no-cache header.
                if (MainPage.main.sharedClient == null)
                {
                    MainPage.main.sharedClient = new HttpClient();
                    MainPage.main.sharedClient.BaseAddress = new Uri("localhost:8080");
                    MainPage.main.sharedClient.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue
                    {
                        NoCache = true

                    };
                }

                // Default headers stay on the shared client between requests, so client-id headers
                // are removed first and the Add below doesn't pile up values.
                MainPage.main.sharedClient.DefaultRequestHeaders.Remove("Clientid");
                MainPage.main.sharedClient.DefaultRequestHeaders.Remove("ClientSecret");
                MainPage.main.sharedClient.DefaultRequestHeaders.Remove("ClientId");

                // Quotes are stripped from the token, so "\"abc\"" becomes abc. The result is
                // written back, so later users of the token see it without quotes. A null token
                // throws into the catch.
                MainPage.main.apiToken = MainPage.main.apiToken.Replace("\"", "");

                MainPage.main.sharedClient.DefaultRequestHeaders.Add("ClientId", CoreAppData.currentClientId);
                MainPage.main.sharedClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", MainPage.main.apiToken);
                
                // The Accept list is cleared before adding, so repeated uploads don't accumulate
                // media types.
                MainPage.main.sharedClient.DefaultRequestHeaders.Accept.Clear();
                MainPage.main.sharedClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("multipart/form-data"));

                var formContent = new MultipartFormDataContent();
                var imageContent = new ByteArrayContent(imageBytes);
                var typeForm = new StringContent(typeName);

                // The image goes in the "ImageFile" part with a fixed file name, and the "Name"
                // part carries typeName, which the constructor chose.
                formContent.Add(imageContent, "ImageFile", "filename.jpg");
                formContent.Add(typeForm, "Name");
                
                // A 10-second fallback closes the view while the photo page is still open, so the page
                // doesn't stay stuck if the post is slow. Returning false makes it run once.
                Device.StartTimer(TimeSpan.FromSeconds(10), () =>
                {
                    // The view is closed only if the photo page is still the inner page, because
                    // the one-second close below may already have run.
                    if (MainPage.main.isInInnerPage == (int)MainPage.PageType.Photo)
                    {
                        MainPage.main.CloseLeadView(this, null);
                    }
                    return false;
                });



                    // Any non-200 status, including other 2xx codes, is treated as a failure and
                    // logged.
                    var result = await MainPage.main.sharedClient.PostAsync(url, formContent);
                    // Blocks until the response body has been read.
                    var resulttext = result.Content.ReadAsStringAsync().Result;
                    if (result.StatusCode == System.Net.HttpStatusCode.OK)
                    {
	                    // The day of the year is stored, not the full date, so this value repeats
	                    // from one year to the next.
	                    Application.Current.Properties["lastPhotoTakenDay"] = DateTime.Today.DayOfYear.ToString();
	                    // Saving makes the recorded day survive an app restart.
	                    await Application.Current.SavePropertiesAsync();
	                    // sent is set before the notification post. An error while building or
	                    // sending the notification is caught, but the view still shows "Done".
	                    sent = true;

	                    // Values are URL-encoded, so an '&' or '=' inside a stored property stays in
	                    // its form field. A missing property key throws, which is caught below.
	                    String submissionWithPhoto = "user=" + MainPage.main.userid + "&username=" + Uri.EscapeDataString(Application.Current.Properties["username"].ToString()) +
                            "&companyname=" + Uri.EscapeDataString(Application.Current.Properties["companyname"].ToString()) +
                            "&clubnumber=" + Application.Current.Properties["clubnumber"].ToString() +
                            "&clubname=" + Uri.EscapeDataString(Application.Current.Properties["clubname"].ToString()) + "&appversion=" + MainPage.main.appVersion + 
	                            "&platform=" + Device.RuntimePlatform.ToString() + "&loginusername=" + Uri.EscapeDataString(Application.Current.Properties["loginusername"].ToString());

	                    // A second, form-encoded post goes to a fixed address and is awaited
	                    // before the method moves on.
	                    await MainPage.main.GetServerResponse(this, null, "https://app.example/geoappphotosubmitted.php", submissionWithPhoto);

                    }
                    else
                    {
	                    // Logs the status name, for example "(Photo210) NotFound".
	                    MainPage.main.AddDebugLog("(Photo210) " + result.StatusCode.ToString());
                    }
            }
            catch (System.Exception)
            {
                // The exception's details are discarded, and only the tag is logged.
                MainPage.main.AddDebugLog("(Photo235) Exception");
            }

            // Reached after both success and failure; "Done" is shown only when the photo was sent.
            if (sent)
            {
                // Shows the check mark together with "Done" only when the picture post returned
                // 200.
                loadingIndicator.ShowCheckMark();
                SubmitStatusLabel.Text = "Done";
            }
            else
            {
                SubmitStatusLabel.Text = "The photo could not be sent.";
            }

            // Closes the view one second after the message appears, on success and failure alike.
            // The returned false makes the timer fire once.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                MainPage.main.CloseLeadView(this, null);
                return false; // True = Repeat again, False = Stop the timer
            });
        }



        /// <summary>
        /// Records today's day-of-year only when remote data allows every photo to be cancelled, or
        /// when the request is "Back", "Displays" or "Podium". Other requests close without
        /// recording, so they come back.
        /// </summary>
        private async void CancelClicked(object sender, EventArgs args)
        {
            Console.WriteLine("CancelClicked");

            if (MainPage.main.remoteData.allowAllPhotosToBeCancelled == true || MainPage.main.remoteData.requestTakePhoto == "Back"
            || MainPage.main.remoteData.requestTakePhoto == "Displays" || MainPage.main.remoteData.requestTakePhoto == "Podium")
            {
                DateTime today;
                String lastday;

                today = DateTime.Today;
                // For example, February 1 gives "32".
                lastday = today.DayOfYear.ToString();
                // Save this to properties, this will override.
                Application.Current.Properties["lastPhotoTakenDay"] = lastday;
                await Application.Current.SavePropertiesAsync();
            }
            // Closes the view whether or not the day was recorded.
            MainPage.main.CloseLeadView(this, null);
        }
    }


}
