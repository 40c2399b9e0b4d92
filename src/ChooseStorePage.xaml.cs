/*
 * Lets the user pick a store in three steps: a list of states, then that state's cities, then a
 * confirmation view showing the store number and name. The state and city tree is deserialized
 * from XML fetched from the server, or from an embedded XML resource when the fetch returns
 * nothing or cannot be parsed. Handle_ItemTapped and BackButtonClicked share stepNumber (0 states,
 * 1 cities, 2 confirmation) and isTransitioningList, which ignores taps and back presses during
 * the 300 ms delay before each list change. A remembered store skips the lists entirely, and
 * DoneButtonClicked stores the choice and hands control back to MainPage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleNix
{
    public partial class ChooseStorePage : ContentView
    {
        /// <summary>
        /// Root of the state and city tree, replaced on every load; cities are read from it by
        /// index, so it must not change between a state tap and the following city tap.
        /// </summary>
        private List<StoreLocationState> storeLocationStates;
        private int stepNumber;
        private bool isTransitioningList;

        public System.Collections.ObjectModel.ObservableCollection<string> Items { get; set; }

        string storeName = "";
        /// <summary>
        /// Index into storeLocationStates of the tapped state, -1 until the first tap; it is kept
        /// because, once cities are shown, tap indexes refer to cities rather than states.
        /// </summary>
        int selectedStateItemIndex = -1;
        string selectedStateString = "";
        /// <summary>
        /// The value later written to the "clubnumber" property.
        /// </summary>
        string storeNumber = "";

        public ChooseStorePage()
        {
            InitializeComponent();

            ParentStackLayout.HeightRequest = MainPage.screenHeight * 0.85;
            ParentStackLayout.WidthRequest = MainPage.screenWidth;

            // On screens wider than the tablet threshold, the confirmation and loading panels take
            // half the page width instead of stretching across it.
            if (Application.Current.MainPage.Width > MainPage.tabletWidth)
            {
                StoreChosenViewContentParent.WidthRequest = Application.Current.MainPage.Width * 0.5;
                LoadingStoresContentParent.WidthRequest = Application.Current.MainPage.Width * 0.5;
            }

            // "0" and "" both mean no remembered store; the property must already exist, because
            // indexing a missing key throws. Otherwise the confirmation view is shown straight
            // away with its back button, and no list is loaded.
            if (Application.Current.Properties["rememberStoreNumber"].ToString() != "0" && Application.Current.Properties["rememberStoreNumber"].ToString() != "")
            {
                storeNumber = Application.Current.Properties["rememberStoreNumber"].ToString();
                LoadingStoresView.IsVisible = false;
                StoreListView.IsVisible = false;
                StoreChosenView.IsVisible = true;
                StoreChosenGoBackButton.IsVisible = true;
                StoreNumberLabel.Text = "Store # " + storeNumber;
                storeName = Application.Current.Properties["rememberStoreName"].ToString();
                StoreAddressLabel.Text = storeName;
            }
            else
            {
                PopulateListWithStates();
            }
        }

        async void PopulateListWithStates()
        {
            string postData = "";
            // An empty response is treated as a failed request and triggers the built-in list
            // below.
            string response = await MainPage.main.GetServerResponse(this, null, "https://shop.storefinder.example/geonew/generatestorelist.php", postData);
            bool useBuiltInList = false;

            if (response != "")
            {
                try
                {
                    XmlReader reader = XmlReader.Create(new StringReader(response));
                    XmlSerializer deserializer = new XmlSerializer(typeof(List<StoreLocationState>));
                    storeLocationStates = (List<StoreLocationState>)deserializer.Deserialize(reader);
                }
                catch (Exception ex)
                {
                    // Parse errors are only logged, and the data then comes from the embedded
                    // resource instead.
                    MainPage.main.AddDebugLog("ChooseStorePage exception: " + ex.Message);
                    useBuiltInList = true;
                }
            }
            else
            {
                useBuiltInList = true;
            }

            if (useBuiltInList)
            {
                MainPage.main.DisplayAlert("Alert", "Could not load updated store list, defaulting to built-in store list.", "Okay");
                // LoadResourceText is used only to locate the assembly that holds the embedded
                // XML.
                var assembly = typeof(LoadResourceText).GetTypeInfo().Assembly;
                Stream stream = assembly.GetManifestResourceStream("MelleNix.iOS.LibXmlResource.xml");
                // Each platform project embeds the file under its own name, so the iOS name is
                // tried first and the Android name second.
                if (stream == null)
                {
                    stream = assembly.GetManifestResourceStream("MelleNix.Android.LibXmlResource.xml");
                }

                using (var streamReader = new StreamReader(stream))
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(List<StoreLocationState>));
                    storeLocationStates = (List<StoreLocationState>)deserializer.Deserialize(streamReader);
                }
            }

            StoreListView.IsVisible = true;
            LoadingStoresView.IsVisible = false;

            StoreListView.ItemsSource = storeLocationStates;

            // Both the states and the cities bind their row text to the Name property, so the same
            // kind of template works for either list.
            StoreListView.ItemTemplate = new DataTemplate(() =>
            {
                TextCell textCell = new TextCell();
                textCell.SetBinding(TextCell.TextProperty, "Name");
                return textCell;
            });

            StoreListView.ItemsSource = storeLocationStates;
            StoreListView.SelectedItem = null;
        }

        /// <summary>
        /// Runs from the timer in Handle_ItemTapped with that method's state tap, so e.ItemIndex
        /// here is the index of a state.
        /// </summary>
        async void PopulateListWithCities(object sender, ItemTappedEventArgs e)
        {
			// A state with no cities keeps the state list on screen, so the step goes back to 0
			// and the next tap is read as a state again.
			if (storeLocationStates[e.ItemIndex].StoreLocationCities != null)
			{
				StoreListView.ItemsSource = storeLocationStates[e.ItemIndex].StoreLocationCities;

				StoreListView.ItemTemplate = new DataTemplate(() =>
				{
				    TextCell textCell = new TextCell();
				    textCell.SetBinding(TextCell.TextProperty, "Name");
				    return textCell;
				});
			}
			else
			{
				stepNumber = 0;
			}

			((ListView)sender).SelectedItem = null;
        }

        async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            System.Console.WriteLine("Handle_ItemTapped e.Item:" + e.Item + " isTransitioningList:" + isTransitioningList);
            if (e.Item == null)
                return;

            // The flag stays set until the 300 ms timer fires, so a second tap during the delay
            // cannot move the step forward twice.
            if(isTransitioningList)
            {
                return;
            }

            if(stepNumber == 0)
            {
                // The index and name are saved now because, once the list changes, later taps
                // index into cities.
                selectedStateItemIndex = e.ItemIndex;
                selectedStateString = storeLocationStates[e.ItemIndex].Name;
                isTransitioningList = true;
                Device.StartTimer(TimeSpan.FromMilliseconds(300), () =>
                {
                    isTransitioningList = false;
                    PopulateListWithCities(sender, e);
                    return false;
                });
                // This runs right after the timer is scheduled and before it fires, so a state
                // without cities still ends at 0 once the callback sets it back.
                stepNumber = 1;
            }
            else if(stepNumber == 1)
            {
                isTransitioningList = true;
                // Step 2 has no branch here, so taps are ignored while the confirmation view is
                // shown.
                stepNumber = 2;
                Device.StartTimer(TimeSpan.FromMilliseconds(300), () =>
                {
                    isTransitioningList = false;

                    // The city is looked up through the saved state index. For example, tapping
                    // state 3 and then city 2 gives storeNumber =
                    // storeLocationStates[3].StoreLocationCities[2].StoreNumber.
                    if(storeLocationStates[selectedStateItemIndex].StoreLocationCities != null && storeLocationStates[selectedStateItemIndex].StoreLocationCities[e.ItemIndex] != null)
                    {
                        StoreListView.IsVisible = false;
                        StoreChosenView.IsVisible = true;
                        storeNumber = storeLocationStates[selectedStateItemIndex].StoreLocationCities[e.ItemIndex].StoreNumber;
                        StoreNumberLabel.Text = "Store # " + storeNumber;

                        // The saved state name is appended, giving "City, State"; this string is
                        // what gets stored as rememberStoreName.
                        storeName = storeLocationStates[selectedStateItemIndex].StoreLocationCities[e.ItemIndex].Name + ", " + selectedStateString;
                        StoreAddressLabel.Text = storeName;
                    }
                    ((ListView)sender).SelectedItem = null;

                    return false;
                });
            }
        }

        
        async void BackButtonClicked(object sender, EventArgs args)
		{
			if(isTransitioningList)
			{
				return;
			}

            // At step 0 Back leaves the picker; at step 2 it simply shows the city list again,
            // which still holds the cities of the chosen state.
            if (stepNumber == 0)
            {
                MainPage.main.StoreSelectionWasCancelled();
            }
            else if(stepNumber == 1)
            {
                stepNumber = 0;
                // Going back from cities reloads states from the server rather than reusing
                // storeLocationStates; the city list is hidden behind the spinner meanwhile.
                LoadingStoresView.IsVisible = true;
                StoreListView.IsVisible = false;
                PopulateListWithStates();
            }
            else if(stepNumber == 2)
            {
                stepNumber = 1;
                StoreListView.IsVisible = true;
                StoreChosenView.IsVisible = false;
            }
        }

        async void DoneButtonClicked(object sender, EventArgs args)
        {
            // The chosen number is always stored as "clubnumber", whether or not the user asked to
            // remember it.
            Application.Current.Properties["clubnumber"] = storeNumber;
            if (RememberLocationSwitch.IsToggled == true)
            {
                Application.Current.Properties["rememberStoreName"] = storeName;
                Application.Current.Properties["rememberStoreNumber"] = storeNumber;

            }
            else
            {
                // Writing "0" makes the constructor treat the store as not remembered;
                // rememberStoreName is left unchanged.
                Application.Current.Properties["rememberStoreNumber"] = "0";
            }

            // The properties are saved to storage before MainPage is told that selection is
            // finished.
            await Application.Current.SavePropertiesAsync();

            MainPage.main.StoreSelectionDidComplete();
        }

        async void ChooseDifferentStoreClicked(object sender, EventArgs e)
        {
            // The back button is shown only for a remembered store, so it is hidden again before
            // the list is reloaded.
            StoreChosenGoBackButton.IsVisible = false;
            LoadingStoresView.IsVisible = true;
            StoreChosenView.IsVisible = false;
            StoreListView.IsVisible = false;
            PopulateListWithStates();
        }

        async void CancelButtonClicked(object sender, EventArgs args)
        {
            MainPage.main.StoreSelectionWasCancelled();
        }
    }

    /// <summary>
    /// XmlSerializer needs a public parameterless constructor, and the root element of the list is
    /// ArrayOfStoreLocationState by its default naming.
    /// </summary>
    public class StoreLocationState
    {
        public string Name { get; set; }
        public string StoreNumber { get; set; }

        /// <summary>
        /// Maps the nested city element to this array; without cities it stays null, which
        /// PopulateListWithCities and Handle_ItemTapped check for.
        /// </summary>
        [XmlArray("ArrayOfStoreLocationCity")]
        public StoreLocationCity[] StoreLocationCities { get; set; }

        public StoreLocationState()
        {

        }
    }

    public class StoreLocationCity
    {
        public string Name { get; set; }
        public string StoreNumber { get; set; }

        /// <summary>
        /// Streets are deserialized with the rest of the tree, but nothing on this page reads them.
        /// </summary>
        [XmlArray("ArrayOfStoreLocationStreet")]
        public StoreLocationStreet[] StoreLocationStreets { get; set; }

        public StoreLocationCity()
        {

        }
    }

    public class StoreLocationStreet
    {
        public string Name { get; set; }
        public string StoreNumber { get; set; }
    }

    /// <summary>
    /// Shows the text of an embedded resource under a bold heading; the picker above uses the type
    /// only to find its assembly.
    /// </summary>
    public class LoadResourceText : ContentPage
    {
        public LoadResourceText()
        {
            Label label = new Label { Text = "loading...", HeightRequest = 300 };
            var assembly = typeof(LoadResourceText).GetTypeInfo().Assembly;
            Stream stream = assembly.GetManifestResourceStream("WorkingWithFiles.LibTextResource.txt");

            string text = "";
            using (var reader = new System.IO.StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }
            label.Text = text;

            // Accomodate iPhone status bar.
            this.Padding = new Thickness(10, Device.RuntimePlatform == Device.iOS ? 20 : 0, 10, 5);

            var stackLayout = new StackLayout
            {
                Margin = new Thickness(20),
                VerticalOptions = LayoutOptions.StartAndExpand,
                Children =
                {
                    new Label
                    {
                        Text = "Embedded Resource Text File",
                        FontSize = Device.GetNamedSize (NamedSize.Medium, typeof(Label)),
                        FontAttributes = FontAttributes.Bold
                    },
                    label
                }
            };

            // Build the page.
            this.Content = stackLayout;
        }
    }
}
