/*
 * Displays the document whose address is in DocumentsPage.currentDocumentURL in a web view, with a
 * back button and a loading label.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp;
using MelleNix.Controls;

namespace MelleNix
{
    public partial class PDFPage : ContentView
    {
        public PDFPage()
        {
            InitializeComponent();
            // On Android the file address is appended to an embedded viewer service address; other
            // platforms load the file address directly.
            if (Device.RuntimePlatform == "Android")
            {
                webView.Source = "https://docs.google.com/gview?embedded=true&url="+ DocumentsPage.currentDocumentURL;
            }
            else
            {
                webView.Source = DocumentsPage.currentDocumentURL;
            }
        }

        private async void BackButtonClicked(object sender, EventArgs args)
        {
            MainPage.main.ClosePDFPage(sender, args);
        }

        /// <summary>
        /// The title shows "Loading..." while navigation is under way and is cleared when it ends.
        /// </summary>
        private async void WebOnNavigating(object sender, EventArgs args)
        {
            TitleLabel.Text = "Loading...";
        }

        private async void WebOnEndNavigating(object sender, EventArgs args)
        {
            TitleLabel.Text = "";
        }
    }
}
