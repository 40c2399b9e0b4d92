/*
 * Shows the promoter promise as a content view sized from the screen dimensions kept on MainPage.
 * Pressing agree records today's day of year, saves the properties, then asks MainPage.main to
 * close the inner page.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media;
using Plugin.Messaging;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Application = Xamarin.Forms.Application;

namespace MelleNix
{
	public partial class PromoterPromisePage : ContentView
	{
		public PromoterPromisePage()
		{
			InitializeComponent();

				// The view takes 85% of the screen height and the full width; on screens wider
				// than tabletWidth, the content is limited to half the page width.
				ParentStackLayout.HeightRequest = MainPage.screenHeight * 0.85;
				ParentStackLayout.WidthRequest = MainPage.screenWidth;
				if (Application.Current.MainPage.Width > MainPage.tabletWidth)
				{
					Screen1ContentParent.WidthRequest = (Application.Current.MainPage.Width * 0.5);
				}
		}

        private async void AgreeClicked(object sender, EventArgs args)
        {
			var today = DateTime.Today;
			// Day of year with no year part, for example "32" on 1 February.
			var todayString = today.DayOfYear.ToString();
			Application.Current.Properties["lastPromotorPromiseAnsweredDay"] = todayString;
			// Awaited so the answer is saved before the page closes.
			await Application.Current.SavePropertiesAsync();

			MainPage.main.CloseInnerPage(sender, null);
        }
	}
}
