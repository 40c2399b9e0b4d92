/*
 * Fetches a document list from the server, shows it as a tappable list with read or unread
 * markers, and opens the chosen file in the PDF view. Read state is kept per document as a
 * "documentRead" property set to "true". DocumentsFunctions checks that state without building any
 * UI. DocumentsPage records each tapped file's address in a static field that PDFPage reads.
 */
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp;
using MelleNix.Controls;

namespace MelleNix
{
    public class DocumentFile
    {
        public string title { get; set; }
        public string filename { get; set; }
        public string fileUniqueID { get; set; }
    }

    /// <summary>
    /// Answers whether every listed document has been marked read, without building any UI.
    /// </summary>
    public class DocumentsFunctions
    {
        public async Task<bool> CheckForUnreadDocuments(object sender, EventArgs args)
        {
            try
            {
                Console.WriteLine("CheckForUnreadDocuments: https://files.homeportal.example/geonew/documents/" + CoreAppData.programString + "/documents.php");
                HttpResponseMessage response = await ConnectionHandler.PostAsync(this, null, "https://files.homeportal.example/geonew/documents/" + CoreAppData.programString + "/documents.php", "");
                // A null response skips the check, so the method falls through and returns true.
                if (response != null)
                {
                    string responseText = await response.Content.ReadAsStringAsync();
                    ObservableCollection<DocumentFile> loadedDocuments = JsonConvert.DeserializeObject<ObservableCollection<DocumentFile>>(responseText);

                    for(int i=0; i < loadedDocuments.Count; i++)
                    {
                        bool documentRead = false;
                        // A document counts as read only if its stored flag is exactly the string
                        // "true".
                        if (Application.Current.Properties.ContainsKey("documentRead" + loadedDocuments[i].fileUniqueID) && Application.Current.Properties["documentRead" + loadedDocuments[i].fileUniqueID].ToString() == "true")
                        {
                            documentRead = true;
                        }

                        if (documentRead == false)
                        {
                            // Stops at the first unread document.
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the method still returns true, the same as when everything
                // is read.
                MainPage.main.AddDebugLog("(Doc73)" + ex.Message);
            }
            return true;
        }
    }

    public partial class DocumentsPage : ContentView
    {
        /// <summary>
        /// Set before the PDF view opens, because PDFPage reads it in its constructor.
        /// </summary>
        public static string currentDocumentURL = "";
        ObservableCollection<DocumentFile> documents;

        public DocumentsPage()
        {
            InitializeComponent();

            ParentStackLayout.HeightRequest = MainPage.screenHeight * 0.85;
            ParentStackLayout.WidthRequest = MainPage.screenWidth;

            // This call is not awaited, so the constructor returns before the list is filled.
            GetDocumentsFromServer(this, null);
        }

        private async void GetDocumentsFromServer(object sender, EventArgs args)
        {
            try
            {
                Console.WriteLine("GetDocumentsFromServer: https://files.homeportal.example/geonew/documents/" + CoreAppData.programString + "/documents.php");
                HttpResponseMessage response = await ConnectionHandler.PostAsync(this, null, "https://files.homeportal.example/geonew/documents/" + CoreAppData.programString + "/documents.php", "");
                string responseText = await response.Content.ReadAsStringAsync();
                documents = JsonConvert.DeserializeObject<ObservableCollection<DocumentFile>>(responseText);

                for(int i = 0; i < documents.Count; i++)
                {
                    string icon = "unreaddot.png";
                    if (Application.Current.Properties.ContainsKey("documentRead" + documents[i].fileUniqueID) && Application.Current.Properties["documentRead" + documents[i].fileUniqueID].ToString() == "true")
                    {
                        icon = "readdot.png";
                    }

                    AddListButton(documents[i].title, icon, i);
                }
                
                // Adds a final entry with index -1, which DocumentSelected treats as a jump to the
                // products page.
                AddListButton("This Store's Product Offering", "producticondoors.png", -1);
            }
            catch (Exception ex)
            {
                MainPage.main.AddDebugLog("(Doc143)" + ex.Message);
            }
        }

        private void AddListButton(string title, string icon, int documentIndex)
        {
            ListIconButton listButton = new ListIconButton();
            listButton.Icon = icon;
            listButton.Text = title;
            listButton.Checkable = false;
            // The lambda captures this call's index and button, so each list entry opens its own
            // document and updates its own icon.
            listButton.OnClickCommand = new Command(() => { DocumentSelected(documentIndex, listButton); });
            DocumentsListView.Children.Add(listButton);

            HorizontalDivider divider = new HorizontalDivider();
            DocumentsListView.Children.Add(divider);
        }

        public void DocumentSelected(int documentIndex, ListIconButton button)
        {
            // Indexes 0 and up point into the documents list; -1 is the products entry.
            if (documentIndex > -1)
            {
                DocumentsPage.currentDocumentURL = "https://files.homeportal.example/geonew/documents/" + CoreAppData.programString + "/" + documents[documentIndex].filename;
                MainPage.main.OpenPDFView(this, null);
                button.Icon = "readdot.png";
                Application.Current.Properties["documentRead" + documents[documentIndex].fileUniqueID] = "true";
                // The save is not awaited.
                Application.Current.SavePropertiesAsync();
            }
            else
            {
                // The target page is set before the inner page closes so the close can navigate
                // there.
                MainPage.goToPage = (int)MainPage.PageType.Products;
                MainPage.main.CloseInnerPage(this, null);
            }
        }

        private async void BackButtonClicked(object sender, EventArgs args)
        {
            // Refreshes the unread state so reads made on this page are counted before it closes.
            MainPage.main.CheckForUnreadDocuments(this, null);
            MainPage.main.CloseInnerPage(sender, args);
        }
        private async void OpenLastDocument(object sender, EventArgs args)
        {
            // Reopens the viewer using whatever address currentDocumentURL last held.
            MainPage.main.OpenPDFView(sender, args);
        }
    }
}
