/*
 * A content view whose back button returns from page 1 to page 0, or otherwise broadcasts a
 * CloseLeadView message.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleNix
{
    public partial class GPSPage : ContentView
    {
        int currentPage;
        public GPSPage()
        {
            InitializeComponent();
        }

        async void BackButtonClicked(object sender, EventArgs args)
        {
            // Any value other than 1, including the starting 0, sends the close message instead.
            if (currentPage == 1)
            {
                currentPage = 0;
            }
            else
            {
                MessagingCenter.Send(MainPage.main, "CloseLeadView");
            }
        }       
    }
}
