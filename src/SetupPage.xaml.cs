/*
 * Runs the first-run setup flow inside a content view. The user either logs in or types a name and
 * company, may pick a club through a sliding state-then-club chooser, and then the flow writes
 * settings into Application.Current.Properties and hands control back to MainPage.main. Screens
 * change by fading named XAML elements in and out and toggling their visibility. A single
 * isTransitioning flag serializes the animated steps, so a tap that arrives during a fade is
 * dropped. The club list is parsed once in the constructor into three parallel arrays, and every
 * completion path ends with CloseLeadView and SetOverlay(false) on the main page, most of them
 * after a three-second pause on SetupScreen4.
 */
using System;
using System.Linq;
using System.Timers;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using MelleNix.Controls;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Media;
using Plugin.Messaging;
using MelleNix;
using SkiaSharp;
using CustomSliderDemo;
using Xamarin.Forms.Xaml;


namespace MelleNix
{
    public partial class SetupPage : ContentView
    {
        /// <summary>
        /// Entries have the form "City, ST #number" and are separated by '/'. The constructor
        /// expects exactly one comma in each entry, directly before the state code, and exactly one
        /// '#' before the club number.
        /// </summary>
        String clubsString = "Addison, IL #6487/Aiken, SC #4879/Albuquerque, NM #4703/Albuquerque, NM #4938/Albuquerque, NM #6672/Alpharetta, GA #6646/Altoona, PA #6460/Amarillo, TX #7676/Anderson, SC #6463/Annapolis, MD #6357/Apopka, FL #6189/Apple Valley, MN #4736/Appleton, WI #6321/Arvada, CO #6630/Atlanta, GA #6643/Auburn Hills, MI #4778/Augusta, GA #8115/Aurora, CO #4816/Aurora, CO #6631/Austin, TX #4720/Austin, TX #6188/Austin, TX #6453/Austin, TX #8259/Avondale, AZ #4830/Bakersfield, CA #4819/Baltimore Rosedale, MD #6650/Bartlett, TN #6260/Baton Rouge, LA #6527/Battle Creek, MI #6429/Beaumont, TX #8275/Beavercreek, OH #6517/Bentonville, AR #4969/Bismarck, ND #4933/Bloomington, IN #6437/Bloomington, MN #4787/Bluffton, SC #6582/Bradenton, FL #8201/Brandon, FL #6403/Brooksville, FL #4818/Budd Lake, NJ #4744/Buford, GA #4780/Burleson, TX #8210/Butler, PA #4859/Calumet City, IL #6489/Canton, MI #6666/Cape Coral, FL #4857/Cape Girardeau, MO #6479/Castle Rock, CO #4853/Catonsville, MD #6651/Chandler, AZ #6213/Charlotte, NC #6540/Chattanooga, TN #8112/Chesapeake, VA #6368/Chesterfield, MO #6252/Chillicothe, OH #4963/Chino, CA #6610/Cicero, IL #6328/Cincinnati, OH #6450/Cincinnati, OH #6528/Cinnaminson, NJ #8145/Citrus Heights, CA #4799/Clarksburg, WV #8189/Clarksville, IN #4851/Clarksville, TN #6512/Clearwater, FL #6420/Cocoa, FL #4991/Colorado Springs, CO #6219/Columbia, SC #4872/Columbia, SC #6203/Columbia, SC #8283/Columbus, OH #6307/Comstock Park, MI #6359/Concord, CA #6612/Conroe, TX #6421/Conway, AR #4749/Cookeville, TN #4930/Coral Springs, FL #6637/Corona, CA #4709/Covington, LA #4874/Crystal Lake, IL #6339/Dallas, TX #6372/Dallas, TX #6376/Dallas, TX #6482/Dallas, TX #8242/Dallas, TX #8248/Dallas, TX #8282/Davenport, IA #8238/Dayton, OH #6380/Daytona Beach, FL #8138/Denham Springs, LA #4837/Denton, TX #4905/Denver, CO #4777/Denver, CO #6632/Deptford, NJ #6670/Des Moines, IA #6344/Des Plaines, IL #6464/Douglasville, GA #8211/Dover, DE #6330/Dublin, OH #6242/Dubuque, IA #4973/Duluth, GA #8166/Durham, NC #4831/Eagan, MN #4738/Easley, SC #4901/Eau Claire, WI #8185/Edison, NJ #6369/Edmond, OK #6267/El Monte, CA #6614/Elgin, IL #4942/Elmsford, NY #6674/Evanston, IL #6444/Evergreen Park, IL #6349/Fargo, ND #8172/Farmington, NM #6347/Fayetteville, AR #8209/Fishkill, NY #6356/Flagstaff, AZ #6604/Folsom, CA #6620/Fort Collins, CO #6633/Fort Myers, FL #8130/Fort Smith, AR #8134/Fort Wayne, IN #6313/Fort Worth, TX #4742/Fort Worth, TX #6244/Fountain Valley, CA #6615/Fountain, CO #8272/Franklin, TN #6249/Franklin, WI #8167/Frederick, MD #6652/Freehold, NJ #6671/Fresno, CA #4704/Fridley, MN #6310/Friendswood, TX #4702/Fullerton, CA #6616/Gainesville, FL #8155/Gaithersburg, MD #6653/Gardena, CA #6617/Garland, TX #4783/Gastonia, NC #6414/Gilbert, AZ #4829/Gilbert, AZ #6605/Glen Carbon, IL #4878/Glendale, AZ #4732/Glendora, CA #6240/Grand Blanc, MI #4944/Grand Prairie, TX #8269/Grapevine, TX #4795/Green Bay, WI #8149/Greensburg, PA #4847/Greenville, SC #8278/Greenwood, IN #6325/Gulfport, MS #8236/Gurnee, IL #8184/Hanover, PA #4855/Harker Heights, TX #6245/Harrisburg, PA #8175/Harvey, LA #8221/Hendersonville, TN #8257/Hermantown, MN #6320/Hickory, NC #6355/Hilliard, OH #6308/Hiram, GA #4802/Holland, MI #6417/Homewood, AL #8247/Hoover, AL #4724/Hot Springs, AR #4825/Houma, LA #6521/Houston, TX #4712/Houston, TX #4721/Houston, TX #4769/Houston, TX #8244/Houston, TX #8245/Houston, TX #8274/Houston, TX #8281/Hudson, NH #6352/Humble, TX #6367/Huntsville, AL #4776/Huntsville, AL #8107/Independence, MO #8293/Indianapolis, IN #6304/Indianapolis, IN #8168/Irving, TX #6265/Jackson, MI #6658/Jacksonville, FL #6363/Jacksonville, FL #8116/Jacksonville, FL #8253/Janesville, WI #4840/Jeffersontown, KY #8111/Kannapolis, NC #4797/Kansas City, KS #4870/Kansas City, MO #6247/Kansas City, MO #8207/Katy, TX #4764/Keller, TX #6781/Kenner, LA #8261/Kenosha, WI #6331/Kentwood, MI #6319/Kissimmee, FL #4782/Knoxville, TN #6572/Knoxville, TN #8256/Kokomo, IN #6424/La Habra, CA #4735/La Marque, TX #8190/Lady Lake, FL #4998/Lafayette, IN #8169/Lakeland, FL #4794/Lakeland, FL #6441/Langhorne, PA #6693/Lansing, MI #4781/Lansing, MI #8137/Las Cruces, NM #4784/Las Vegas, NV #4983/Las Vegas, NV #6257/Las Vegas, NV #6261/Las Vegas, NV #6382/Las Vegas, NV #8177/Laurel, MD #6434/Lawton, OK #8239/Lewisville, TX #6381/Lexington, KY #8188/Lincoln, NE #6413/Little Rock, AR #8104/Littleton, CO #6635/Lone Tree, CO #6634/Long Beach, CA #6613/Longmont, CO #4987/Louisville, KY #8276/Loveland, CO #8147/Lubbock, TX #8270/Macon, GA #8225/Madison Heights, MI #6659/Mansfield, TX #4911/Maple Grove, MN #6254/Maplewood, MO #6474/Marietta, GA #8203/Matthews, NC #8219/Mcdonough, GA #4804/Mckinney, TX #4906/Mechanicsburg, PA #4994/Medford, NY #6428/Melbourne, FL #8141/Memphis, TN #6256/Merrillville, IN #8174/Metairie, LA #4775/Miami, FL #6217/Midwest City, OK #8241/Milwaukee, WI #6324/Miramar, FL #8173/Mishawaka, IN #6315/Monroeville, PA #6677/Montgomery, IL #6388/Moore, OK #6779/Mooresville, NC #4917/Morrow, GA #8287/Murfreesboro, TN #6501/Murrieta, CA #4822/Muskegon, MI #6562/Naples, FL #6364/Nashville, TN #8294/New Port Richey, FL #6448/Newington, CT #6636/Norman, OK #4761/North Charleston, SC #8252/North Las Vegas, NV #4974/North Richland Hills, TX #8268/Northlake, IL #6358/Novi, MI #6657/O Fallon, IL #8285/Oakwood Village, OH #6302/Ocala, FL #6335/Oklahoma City, OK #7189/Oklahoma City, OK #8117/Oklahoma City, OK #8289/Omaha, NE #8146/Onalaska, WI #6436/Ontario, CA #6619/Ontario, OH #6407/Orlando, FL #4828/Orlando, FL #6212/Orlando, FL #6218/Orlando, FL #8290/Overland Park, KS #4707/Owasso, OK #6238/Owings Mills , MD #4766/Oxford, AL #4836/Oxnard, CA #6455/Paducah, KY #6449/Palm Desert, CA #6609/Palmdale, CA #4767/Papillion, NE #6181/Pearland, TX #4843/Peoria, IL #8128/Philadelphia, PA #6332/Phoenix, AZ #6606/Phoenix, AZ #6608/Pinellas Park, FL #6387/Pineville, NC #6348/Pittsburgh, PA #6575/Pittsburgh, PA #6678/Plano, TX #4743/Plano, TX #6255/Plano, TX #8299/Pleasantville, NJ #8144/Port Charlotte, FL #6445/Port St Lucie, FL #4972/Port St Lucie, FL #8150/Portage, MI #6661/Raymore, MO #8243/Reynoldsburg, OH #6326/Richmond, TX #6867/Riverside, CA #6378/Riverview, FL #4801/Rock Hill, SC #6236/Rockford, IL #8297/Roseville, CA #6621/Roseville, MI #6662/Roswell, NM #4961/Round Rock, TX #6259/Sacramento, CA #6622/Saint Charles, MO #8251/Saint Clairsville, OH #6556/Saint Cloud, MN #8183/Saint Joseph, MO #4920/Saint Louis, MO #4741/Saint Louis, MO #8182/Saint Louis, MO #8205/Salisbury, MD #6383/Salt Lake City, UT #6686/San Antonio, TX #4914/San Antonio, TX #4939/San Antonio, TX #6262/San Antonio, TX #8227/San Antonio, TX #8264/San Bernardino, CA #6624/San Diego, CA #6235/San Marcos, TX #4958/Sandusky, OH #4962/Sanford, FL #4785/Santa Clarita, CA #4824/Sarasota, FL #4772/Secaucus, NJ #4774/Severn, MD #4771/Shakopee, MN #6311/Sharpsburg, GA #4789/Sheffield Village, OH #6314/Shenandoah, TX #4713/Sherman, TX #6350/Sioux Falls, SD #8165/Slidell, LA #6220/Snellville, GA #4739/South Charleston, WV #6457/South Gate, CA #6626/South Jordan, UT #4718/Southaven, MS #4740/Southfield, MI #6454/Southgate, MI #6412/Spartanburg, SC #8142/Springdale, AR #4808/Springdale, OH #8132/St Petersburg, FL #4861/Stafford Meadows, TX #8246/Sterling, VA #4729/Sugar Land, TX #4763/Sunrise, FL #6341/Surprise, AZ #4955/Tampa, FL #6401/Tarentum, PA #4952/Temple, TX #6336/Thornton, CO #4745/Timonium, MD #6239/Tinley Park, IL #6485/Topeka, KS #8176/Torrance, CA #6628/Tucker, GA #6409/Tulsa, OK #4839/Tulsa, OK #6342/Tulsa, OK #8263/Utica, MI #6664/Vacaville, CA #6433/Vernon Hills, IL #6228/Vero Beach, FL #6520/Vienna, WV #6373/Virginia Beach, VA #4711/Wake Forest, NC #6976/Waldorf, MD #6655/Warren, OH #6327/Washington Township, OH #8136/Washington, PA #6251/Waukesha, WI #8164/Wausau, WI #6535/Wentzville, MO #4875/West Jordan, UT #4730/West Palm Beach, FL #8157/Westworth Village, TX #8277/White Bear Lake, MN #6309/Wichita Falls, TX #8224/Wichita, KS #6275/Wichita, KS #6418/Wichita, KS #8254/Williamstown, NJ #4722/Willow Grove, PA #6676/Woodbridge, VA #6371/Woodbury, MN #6312/Woodstock, GA #8158/York, PA #8161/Ypsilanti, MI #6667/Yuba City, CA #6405/Yuma, AZ #6205";
        /// <summary>
        /// clubsArray, clubStatesArray and clubNumbersArray are parallel: index n in all three
        /// describes the same club, and that index travels as the id argument from
        /// AddListButtonClub to ListItemSelectedClub.
        /// </summary>
        String[] clubsArray;
        String[] clubStatesArray;
        String[] clubNumbersArray;
        /// <summary>
        /// Holds the two-letter codes shown as state buttons. A club only appears under a state
        /// when its parsed code in clubStatesArray equals one of these codes exactly.
        /// </summary>
        String[] statesArray;
        /// <summary>
        /// Static, so one value is shared by every SetupPage instance. When true, SetupNext1 and
        /// SetupNext1D do not overwrite the saved name and company, and ClubYes leaves DemoMode
        /// untouched. The completion paths set it back to false.
        /// </summary>
        public static Boolean addFenceFromSettings;

        /// <summary>
        /// KeyboardOpened stores the scroll offset and view that were current before it moved the
        /// form, and KeyboardClosed scrolls back to them.
        /// </summary>
        double lastScrollPosition = 0;
        ScrollView lastScrollView = null;

        /// <summary>
        /// Remembers the last pressed state and club buttons so their highlight can be reset when
        /// another one is pressed.
        /// </summary>
        ListIconButton currentlyPressedButtonState = null;
        ListIconButton currentlyPressedButtonClub = null;
        /// <summary>
        /// Filled by ListItemSelectedClub and written to the properties by ClubYes.
        /// </summary>
        string selectedClub = "";
        string selectedClubNumber = "";
        string selectedClubState = "";

        /// <summary>
        /// Chooser panel position: 0 is the state list, 1 the club list, 2 the confirmation.
        /// TabsParent is shifted left by this many screen widths, and BackButtonClicked reads it to
        /// decide where to go.
        /// </summary>
        int sliderPage = 0;
        /// <summary>
        /// Set while a fade or slide runs. Each guarded handler returns at once while it is true,
        /// and every guarded handler that finishes its animation clears it again.
        /// </summary>
        Boolean isTransitioning = false;
        int checkedInStatus = 0;
        Boolean checkInActivelySearching = false;
        /// <summary>
        /// Zero means the check-in spinner is off. Any other value means a spinner has been
        /// started; see SetCheckInLoadingCircle.
        /// </summary>
        int checkInLoadingCircleStatus = 0;
        /// <summary>
        /// Records which screen opened the demo screen (2 or 3), so that DemoBack knows which
        /// screen to show again.
        /// </summary>
        int demoScreenReturn = 0;

        /// <summary>
        /// Sizes the content for the current device, sets the entry keyboards, and parses the club
        /// and state lists. A failure in any of these steps is reported in an alert, and the page
        /// is kept.
        /// </summary>
        public SetupPage()
        {
            System.Console.WriteLine("***SetupPage " + Xamarin.Forms.Application.Current.MainPage.Width);
            InitializeComponent();

            // On devices wider than MainPage.tabletWidth, the centred content blocks are limited
            // to half the page width. For example, a 1000-unit-wide page gives 500-unit blocks.
            if (Xamarin.Forms.Application.Current.MainPage.Width > MainPage.tabletWidth)
            {
                LoginFirstPageContentParent.WidthRequest = Xamarin.Forms.Application.Current.MainPage.Width * 0.5;
                SetNamePageContentParent.WidthRequest = Xamarin.Forms.Application.Current.MainPage.Width * 0.5;
                NoUsernameOverlayContentParent.WidthRequest = Xamarin.Forms.Application.Current.MainPage.Width * 0.5;
                LoginOverlayContentParent.WidthRequest = Xamarin.Forms.Application.Current.MainPage.Width * 0.5;
                SetupScreen4ContentParent.WidthRequest = Xamarin.Forms.Application.Current.MainPage.Width * 0.5;
            }


            try
            {
                // The layout takes 85% of the screen height and the full screen width.
                ParentStackLayout.HeightRequest = MainPage.screenHeight * 0.85;
                ParentStackLayout.WidthRequest = MainPage.screenWidth;

                System.Console.WriteLine("***SetupPage 2");

                // Name and company get word capitalization and suggestions.
                Keyboard keyboard = Keyboard.Create(KeyboardFlags.Suggestions | KeyboardFlags.CapitalizeWord);
                NameField.Keyboard = keyboard;
                CompanyField.Keyboard = keyboard;

                // The username keyboard has no flags, so typed login names are not
                // auto-capitalized or auto-corrected.
                Keyboard usernameKeyboard = Keyboard.Create(KeyboardFlags.None);
                UsernameField.Keyboard = usernameKeyboard;

                System.Console.WriteLine("***SetupPage 3");

                // Example of the parse: "Addison, IL #6487" splits at the comma into " IL #6487".
                // That piece splits at '#' into " IL " and "6487". Whitespace is then stripped,
                // giving state "IL" and number "6487" at the same index n. An entry without a
                // comma throws here, and the catch below reports it.
                clubsArray = clubsString.Split('/');
                clubStatesArray = new string[clubsArray.Length];
                clubNumbersArray = new string[clubsArray.Length];
                for (int n = 0; n < clubsArray.Length; n++)
                {
                    String[] info = clubsArray[n].Split(',')[1].Split('#');
                    // All whitespace is removed, so the entry "Owings Mills , MD #4766" still
                    // yields "MD".
                    String state = new string(info[0].Where(c => !Char.IsWhiteSpace(c)).ToArray());
                    clubNumbersArray[n] = info[1];
                    clubStatesArray[n] = state;
                }
                System.Console.WriteLine("***SetupPage 4");

                // The state buttons are built from this list, in this order.
                String statesString = "AL,AR,AZ,CA,CO,CT,DE,FL,GA,IA,IL,IN,KS,KY,LA,MA,MD,ME,MI,MN,MO,MS,MT,NC,ND,NE,NH,NJ,NM,NV,NY,OH,OK,OR,PA,RI,SC,SD,TN,TX,UT,VA,VT,WA,WI,WV,WY";
                statesArray = statesString.Split(',');
            }
            catch (Exception ex) { MainPage.main.DisplayAlert("Error", "There was an error while loading setup. " + ex.Message, "Continue"); }
        }

        /// <summary>
        /// Runs only on Android screens 700 units tall or less; elsewhere the method returns at
        /// once. It climbs two, three or four parents from the entry until it finds a view whose
        /// ClassId is "OuterEntryFrame". That row's grandparent must be a ScrollView. The view is
        /// then scrolled so the row sits 50 units below its top; for example, a row at Y = 400 is
        /// scrolled to 350.
        /// </summary>
        async void KeyboardOpened(object sender, EventArgs args)
        {
            if (Device.RuntimePlatform != "Android" || MainPage.screenHeight > 700)
                return;
            Entry entry = sender as Entry;
            if (entry == null)
                return;
            View entryRow = null;
            if (entry.Parent.Parent.ClassId == "OuterEntryFrame")
            {
                entryRow = entry.Parent.Parent as View;
            }
            else if (entry.Parent.Parent.Parent.ClassId == "OuterEntryFrame")
            {
                entryRow = entry.Parent.Parent.Parent as View;
            }
            else if (entry.Parent.Parent.Parent.Parent.ClassId == "OuterEntryFrame")
            {
                entryRow = entry.Parent.Parent.Parent.Parent as View;
            }

            if (entryRow == null)
                return;
            ScrollView scrollView = entryRow.Parent.Parent as ScrollView;
            if (scrollView == null)
                return;

            // The previous offset is kept so that KeyboardClosed can put the form back where it
            // was.
            lastScrollPosition = scrollView.ScrollY;
            lastScrollView = scrollView;
            scrollView.ScrollToAsync(0, entryRow.Y - 50, true);
        }

        /// <summary>
        /// Uses the same platform and height test as KeyboardOpened, so it only restores a scroll
        /// that KeyboardOpened could have made. If no scroll view was ever recorded, it does
        /// nothing.
        /// </summary>
        async void KeyboardClosed(object sender, EventArgs args)
        {
            if (Device.RuntimePlatform != "Android" || MainPage.screenHeight > 700)
                return;
            if (lastScrollView != null)
                lastScrollView.ScrollToAsync(0, lastScrollPosition, true);
        }

        async void AddClubStates()
        {
            // Both the log-in and the name step add the states, so the list is emptied first.
            LeadsProductListView.Children.Clear();
            foreach (String state in statesArray)
            {
                AddListButtonState(state, "whitespacer.jpg");
            }
        }

        /// <summary>
        /// Adds one tappable state button followed by a divider. The command captures this title
        /// and this button, so a tap selects exactly that state.
        /// </summary>
        async void AddListButtonState(String title, String icon)
        {
            ListIconButton stateButton = new ListIconButton();
            stateButton.Icon = icon;
            stateButton.Text = title;
            Command OpenCommand = new Command(() =>
            {
                ListItemSelectedState(title, stateButton);
            });
            stateButton.OnClickCommand = OpenCommand;
            LeadsProductListView.Children.Add(stateButton);
            HorizontalDivider divider = new HorizontalDivider();
            LeadsProductListView.Children.Add(divider);
        }

        /// <summary>
        /// Adds a club button and a divider to the club list. The id is the club's index in the
        /// parallel arrays, and the command passes it on so the number and state can be looked up
        /// later.
        /// </summary>
        async void AddListButtonClub(String title, int id, String icon)
        {
            ListIconButton clubButton = new ListIconButton();
            clubButton.Icon = icon;
            clubButton.Text = title;
            Command OpenCommand = new Command(() =>
            {
                ListItemSelectedClub(title, id, clubButton);
            });
            clubButton.OnClickCommand = OpenCommand;
            ClubsListView.Children.Add(clubButton);
            HorizontalDivider divider = new HorizontalDivider();
            ClubsListView.Children.Add(divider);
        }


        /// <summary>
        /// Resets the previously pressed club button and records this one before the transition
        /// check. The highlight therefore moves even while a slide is running, but the selection
        /// itself is ignored until the slide ends.
        /// </summary>
        async void ListItemSelectedClub(String Text, int id, ListIconButton button)
        {
            if (currentlyPressedButtonClub != null)
                currentlyPressedButtonClub.Reset();
            currentlyPressedButtonClub = button;
            if (isTransitioning) return;
            isTransitioning = true;
            SelectedClubLabel.Text = Text;
            //super hacky way to get selected club associated with club list
            selectedClub = Text;
            // id indexes the parallel arrays. For example, the entry "Aiken, SC #4879" at index 1
            // gives number "4879" and state "SC".
            selectedClubNumber = clubNumbersArray[id];
            selectedClubState = clubStatesArray[id];
            sliderPage = 2;
            // Slides to the third panel, two screen widths to the left, over 500 ms.
            await TabsParent.TranslateTo(-MainPage.screenWidth * 2, 0, 500, Easing.SinInOut);
            isTransitioning = false;
        }

        /// <summary>
        /// Rebuilds the club list from scratch, so clubs from a state picked earlier do not stay in
        /// it. Every club whose parsed state equals the tapped code is added in string order; for
        /// example, "IA" yields three buttons. If no club has that state, the list is left empty,
        /// and the chooser still slides to panel 1.
        /// </summary>
        async void ListItemSelectedState(String Text, ListIconButton button)
        {
            if (currentlyPressedButtonState != null)
                currentlyPressedButtonState.Reset();
            currentlyPressedButtonState = button;
            if (isTransitioning) return;
            isTransitioning = true;
            ClubsListView.Children.Clear();
            for (int n = 0; n < clubStatesArray.Length; n++)
            {
                if (clubStatesArray[n] == Text)
                    AddListButtonClub(clubsArray[n], n, "whitespacer.jpg");
            }
            sliderPage = 1;
            // Shows the club panel, one screen width to the left.
            await TabsParent.TranslateTo(-MainPage.screenWidth, 0, 500, Easing.SinInOut);
            isTransitioning = false;
        }

        /// <summary>
        /// Moves the chooser back one step. From the state list (page 0) it leaves the chooser and
        /// fades SetupScreen3 back in. From the club list or the confirmation it slides one panel
        /// to the right and updates sliderPage first.
        /// </summary>
        async void BackButtonClicked(object sender, System.EventArgs args)
        {
            if (currentlyPressedButtonState != null)
                currentlyPressedButtonState.Reset();
            if (isTransitioning) return;

            isTransitioning = true;
            if (sliderPage == 0)
            {
                await ClubNumberList.FadeTo(0, 250, Easing.Linear);
                ClubNumberList.IsVisible = false;
                SetupScreen3.IsVisible = true;
                await SetupScreen3.FadeTo(100, 250, Easing.Linear);
                isTransitioning = false;
            }
            else if (sliderPage == 1)
            {
                sliderPage = 0;
                await TabsParent.TranslateTo(0, 0, 500, Easing.SinInOut);
                isTransitioning = false;
            }
            else if (sliderPage == 2)
            {
                sliderPage = 1;
                await TabsParent.TranslateTo(-MainPage.screenWidth, 0, 500, Easing.SinInOut);
                isTransitioning = false;
            }
        }

        /// <summary>
        /// Finishes setup from the login branch without a name or club. It hides the login layers,
        /// saves placeholder club values ("1234" and "None"), clears the name and company, marks
        /// setup as complete, and fades in SetupScreen4.
        /// </summary>
        async void LoginNextButtonClicked(object sender, System.EventArgs args)
        {
            if (isTransitioning) return;
            isTransitioning = true;
            LoginFirstPage.IsVisible = false;
            NoUsernameOverlay.IsVisible = false;
            await LoginOverlay.FadeTo(0, 250, Easing.Linear);
            LoginOverlay.IsVisible = false;
            // These property writes are persisted by the SavePropertiesAsync call below.
            Application.Current.Properties["clubnumber"] = "1234";
            Application.Current.Properties["clubstate"] = "None";
            Application.Current.Properties["clubname"] = "None";
            Application.Current.Properties["submitFence"] = "false";
            Application.Current.Properties["SetupComplete"] = "true";
            MainPage.main.isSettingUp = false;
            Application.Current.Properties["DemoMode"] = "false";
            Application.Current.Properties["username"] = "";
            Application.Current.Properties["username0"] = "";
            Application.Current.Properties["companyname"] = "";
            Application.Current.Properties["companyname0"] = "";
            Application.Current.SavePropertiesAsync();
            MainPage.main.submitFence = false;
            await SetupScreen1.FadeTo(0, 250, Easing.Linear);
            SetupScreen1.IsVisible = false;
            SetupScreen4.IsVisible = true;
            await SetupScreen4.FadeTo(100, 250, Easing.Linear);
            isTransitioning = false;
            // Fires once after three seconds, because the callback returns false. If another
            // transition is running at that moment, the finishing step is skipped and not retried.
            // Unlike the name path, this one also calls LoginDidComplete on the main page.
            Device.StartTimer(TimeSpan.FromSeconds(3), () =>
            {
                if (isTransitioning)
                    return false;
                isTransitioning = true;
                addFenceFromSettings = false;
                MainPage.main.demoMode = false;
                MainPage.main.LoginDidComplete();
                MainPage.main.CloseLeadView(this, null);
                MainPage.main.SetOverlay(false);
                return false;
            });

        }

        /// <summary>
        /// Same completion as LoginNextButtonClicked, but it saves the typed name and company. The
        /// properties are written before the transition check, so they are saved even when a
        /// running transition blocks the screen change.
        /// </summary>
        async void SetNameNextButtonClicked(object sender, System.EventArgs args)
        {
            Application.Current.Properties["clubnumber"] = "1234";
            Application.Current.Properties["clubstate"] = "None";
            Application.Current.Properties["clubname"] = "None";
            Application.Current.Properties["submitFence"] = "false";
            Application.Current.Properties["SetupComplete"] = "true";
            MainPage.main.isSettingUp = false;
            Application.Current.Properties["DemoMode"] = "false";
            Application.Current.Properties["username"] = NameField.Text;
            Application.Current.Properties["username0"] = NameField.Text;
            Application.Current.Properties["companyname"] = CompanyField.Text;
            Application.Current.Properties["companyname0"] = CompanyField.Text;
            Application.Current.SavePropertiesAsync();
            MainPage.main.submitFence = false;
            if (isTransitioning) return;
            isTransitioning = true;
            await SetupScreen1.FadeTo(0, 250, Easing.Linear);
            SetupScreen1.IsVisible = false;
            SetupScreen4.IsVisible = true;
            await SetupScreen4.FadeTo(100, 250, Easing.Linear);
            isTransitioning = false;
            // Single-shot three-second timer that closes the setup view. This path does not call
            // LoginDidComplete.
            Device.StartTimer(TimeSpan.FromSeconds(3), () =>
            {
                if (isTransitioning)
                    return false;
                isTransitioning = true;
                addFenceFromSettings = false;
                MainPage.main.demoMode = false;
                MainPage.main.CloseLeadView(this, null);
                MainPage.main.SetOverlay(false);
                return false;
            });
        }

        /// <summary>
        /// The switch shows the password in plain text while it is on and masks it again when it is
        /// turned off.
        /// </summary>
        async void ShowPasswordToggled(object sender, System.EventArgs args)
        {
            if (showPasswordSwitch.IsToggled)
                PasswordField.IsPassword = false;
            else
                PasswordField.IsPassword = true;
        }

        /// <summary>
        /// Forwards the tap to the main page's support handler, with the same sender and arguments.
        /// </summary>
        async void SetupCallMHR(object sender, System.EventArgs args)
        {
            MainPage.main.OnCallRENVOLORSupportTapped(sender, args);
        }

        /// <summary>
        /// Enables the first Next button only when both the name and the company differ from the
        /// empty string, and paints it with the theme colour. Otherwise the button is disabled and
        /// shown in silver. The early return covers change events that arrive before NameField is
        /// set.
        /// </summary>
        void NameAndCompanyChanged(object sender, System.EventArgs args)
        {
            if (NameField == null)
                return;
            if (NameField.Text != "" && CompanyField.Text != "")
            {
                // The theme resource is stored as a hex string, so it is converted with
                // Color.FromHex.
                SetupNext1Button.BackgroundColor = Color.FromHex(Application.Current.Resources["MainThemeBlueBackground"].ToString());
                SetupNext1Button.IsEnabled = true;
            }
            else
            {
                SetupNext1Button.BackgroundColor = Color.Silver;
                SetupNext1Button.IsEnabled = false;
            }
        }
        /// <summary>
        /// Saves the name and company (unless setup was opened from settings), fades from
        /// SetupScreen1 to SetupScreen2, and then fills the state list.
        /// </summary>
        async void SetupNext1(object sender, System.EventArgs args)
        {
            if (isTransitioning) return;
            isTransitioning = true;
            if (!addFenceFromSettings)
            {
                Application.Current.Properties["username"] = NameField.Text;
                Application.Current.Properties["companyname"] = CompanyField.Text;
                Application.Current.Properties["username0"] = NameField.Text;
                Application.Current.Properties["companyname0"] = CompanyField.Text;
                Application.Current.SavePropertiesAsync();
            }
            await SetupScreen1.FadeTo(0, 250, Easing.Linear);
            SetupScreen1.IsVisible = false;
            SetupScreen2.IsVisible = true;
            // Opacity is reset to 0 first so the fade-in starts from invisible, even if the screen
            // was shown before.
            SetupScreen2.Opacity = 0;
            await SetupScreen2.FadeTo(100, 250, Easing.Linear);
            isTransitioning = false;
            AddClubStates();
        }

        async void PrivacyPolicyClicked(object sender, System.EventArgs args)
        {
            // Opens the privacy policy through the main page's handler, passing this view as the
            // sender.
            MainPage.main.PrivacyPolicyClicked(this,null);
        }

        /// <summary>
        /// Shows the overlay offered to users who have no login.
        /// </summary>
        async void SetupNoLogin(object sender, System.EventArgs args)
        {
            NoUsernameOverlay.IsVisible = true;
        }

        /// <summary>
        /// Closes both the login overlay and the no-username overlay, returning to the first login
        /// page.
        /// </summary>
        async void SetupBack1C(object sender, System.EventArgs args)
        {
            LoginOverlay.IsVisible = false;
            NoUsernameOverlay.IsVisible = false;
        }

        /// <summary>
        /// Logs in with the typed username and password and shows the result on LoginOverlay with a
        /// spinner. The remoteData flags select which of two checks run; if both flags are set,
        /// both run one after the other. The result decides which of three buttons reappears:
        /// continue on success, back on a not-found answer, and retry on other errors.
        /// </summary>
        async void SetupNext1B(object sender, System.EventArgs args)
        {
            if (isTransitioning) return;
            isTransitioning = true;

            // The username as typed is stored, while loginusername0 below stores the name actually
            // used for the check.
            Application.Current.Properties["loginusername"] = UsernameField.Text;

            String userField = UsernameField.Text;
            String password = PasswordField.Text;
            // Two fixed usernames are swapped for a demo account whose password comes from
            // remoteData.
            if (UsernameField.Text == "Apple" || UsernameField.Text == "Google")
            {

                userField = "demo.reviewer@mail.example";
                password = MainPage.main.remoteData.demoAccountPassword;
            }

            Application.Current.Properties["loginusername0"] = userField;
            Application.Current.SavePropertiesAsync();
            // The result buttons are all hidden until an outcome is known, so the user cannot act
            // while the check runs.
            SubmitLeadIcon.Source = "checkinbuttoncircledark.png";
            SetupNext1ButtonC.IsVisible = false;
            SetupBack1ButtonC.IsVisible = false;
            SetupRetry1ButtonC.IsVisible = false;
            LoginStatus.Text = "Logging in...";
            LoginOverlay.IsVisible = true;
            SubmitLoginLoadingCircle.IsVisible = true;

            // Every 5 ms the spinner turns 6 degrees and wraps past 360; for example, 357 becomes
            // 3. The timer stops on the first tick after LoginOverlay is hidden.
            Device.StartTimer(TimeSpan.FromMilliseconds(5), () =>
             {
                 double rotation = SubmitLoginLoadingCircle.Rotation;
                 rotation += 6;
                 if (rotation > 360)
                     rotation -= 360;
                 SubmitLoginLoadingCircle.Rotation = rotation;
                 return LoginOverlay.IsVisible;
             });

            await LoginOverlay.FadeTo(100, 250, Easing.Linear);

            String output = "";
            if (MainPage.main.remoteData.useLANRINIAAuthentification)
            {
                // AuthenticateServer reports failure as the string "Error"; any other result is
                // treated as success.
                String result = await MainPage.main.AuthenticateServer(userField, password);
                SubmitLoginLoadingCircle.IsVisible = false;
                if (result != "Error")
                {
                    // The password is kept in secure storage only when "remember" is on. Otherwise
                    // an empty value is stored and the flag is set to "false".
                    if (rememberPasswordSwitch.IsToggled)
                    {
                        SecureStorage.SetAsync("loginpassword0", PasswordField.Text ?? "");
                        Application.Current.Properties["loginsavepassword0"] = "true";
                    }
                    else
                    {
                        SecureStorage.SetAsync("loginpassword0", "");
                        Application.Current.Properties["loginsavepassword0"] = "false";
                    }
                    // Only this check sets CurrentUser to "1".
                    Application.Current.Properties["CurrentUser"] = "1";
                    Application.Current.SavePropertiesAsync();
                    LoginStatus.Text = "Log in complete";
                    SubmitLeadIcon.Source = "checkinbuttoncheckeddark.png";
                    SetupNext1ButtonC.IsVisible = true;
                }
                else
                {
                    LoginStatus.Text = "Log in username or password not found.";
                    SubmitLeadIcon.Source = "checkinbuttoncrossdark.png";
                    SetupBack1ButtonC.IsVisible = true;
                }
            }
            if (MainPage.main.remoteData.useRENVOLORAuthentification)
            {
                String serverURL = "https://shop.example/geoapplogin.php";
                // This request sends the username and password exactly as typed, escaped for the
                // query string, not the substituted demo values.
                String parameters = "user=" + MainPage.main.userid + "&loginusername=" + Uri.EscapeDataString(UsernameField.Text ?? "") + "&loginpassword=" + Uri.EscapeDataString(PasswordField.Text ?? "") + "&appversion=" + MainPage.main.appVersion + "&platform=" + Device.RuntimePlatform;
                try
                {
                    output = await MainPage.main.GetServerResponse(this, null, serverURL, parameters);
                }
                catch (Exception e1)
                {
                    // Any exception is turned into "error", which takes the single-part branch
                    // below and shows the 8A message.
                    output = "error";
                }
                SubmitLoginLoadingCircle.IsVisible = false;
                if (output != "")
                {
                    // The response is split on "/x/". For example, "complete/x/123" gives two
                    // parts and counts as success. A multi-part reply that does not start with
                    // "complete" is a technical error.
                    String[] outputParts = output.Split(new string[] { "/x/" }, StringSplitOptions.None);
                    if (outputParts.Length > 1)
                    {
                        if (outputParts[0] == "complete")
                        {
                            if (rememberPasswordSwitch.IsToggled)
                            {
                                SecureStorage.SetAsync("loginpassword0", PasswordField.Text);
                                Application.Current.Properties["loginsavepassword0"] = "true";
                            }
                            else
                            {
                                SecureStorage.SetAsync("loginpassword0", "");
                                Application.Current.Properties["loginsavepassword0"] = "false";
                            }
                            Application.Current.SavePropertiesAsync();
                            LoginStatus.Text = "Log in complete";
                            SubmitLeadIcon.Source = "checkinbuttoncheckeddark.png";
                            SetupNext1ButtonC.IsVisible = true;
                        }
                        else
                        {
                            LoginStatus.Text = "A technical error has occurred (Could not reach server 8A)";
                            SubmitLeadIcon.Source = "checkinbuttoncrossdark.png";
                            SetupRetry1ButtonC.IsVisible = true;
                        }
                    }
                    else
                    {
                        // A single-part reply of "notfound" means bad credentials. Any other
                        // single part, including "error", is shown as error 8A.
                        if (output == "notfound")
                        {
                            LoginStatus.Text = "Log in username or password not found.";
                            SubmitLeadIcon.Source = "checkinbuttoncrossdark.png";
                            SetupBack1ButtonC.IsVisible = true;
                        }
                        else
                        {
                            LoginStatus.Text = "A technical error has occurred (Could not reach server 8A)";
                            SubmitLeadIcon.Source = "checkinbuttoncrossdark.png";
                            SetupRetry1ButtonC.IsVisible = true;
                        }
                    }
                }
                else
                {
                    // An empty reply is shown as error 8B and offers a retry.
                    LoginStatus.Text = "A technical error has occurred (Could not reach server 8B)";
                    SubmitLeadIcon.Source = "checkinbuttoncrossdark.png";
                    SetupRetry1ButtonC.IsVisible = true;
                }
            }
            // Released after both checks finish. The overlay stays open, showing whichever result
            // button was made visible.
            isTransitioning = false;
        }

        /// <summary>
        /// Continue button after a successful login. It hides the login layers, fades in
        /// SetNamePage from zero opacity, and fills the state list.
        /// </summary>
        async void SetupNext1C(object sender, System.EventArgs args)
        {
            if (isTransitioning) return;
            isTransitioning = true;
            LoginFirstPage.IsVisible = false;
            NoUsernameOverlay.IsVisible = false;
            await LoginOverlay.FadeTo(0, 250, Easing.Linear);
            LoginOverlay.IsVisible = false;
            SetNamePage.IsVisible = true;
            SetNamePage.Opacity = 0;
            await SetNamePage.FadeTo(100, 250, Easing.Linear);
            isTransitioning = false;
            AddClubStates();
        }

        /// <summary>
        /// Same as SetupNext1, but SetupScreen1 fades out before the name and company are saved.
        /// </summary>
        async void SetupNext1D(object sender, System.EventArgs args)
        {
            if (isTransitioning) return;
            isTransitioning = true;
            await SetupScreen1.FadeTo(0, 250, Easing.Linear);
            SetupScreen1.IsVisible = false;
            if (!addFenceFromSettings)
            {
                Application.Current.Properties["username"] = NameField.Text;
                Application.Current.Properties["companyname"] = CompanyField.Text;
                Application.Current.Properties["username0"] = NameField.Text;
                Application.Current.Properties["companyname0"] = CompanyField.Text;
                Application.Current.SavePropertiesAsync();
            }
            SetupScreen2.IsVisible = true;
            SetupScreen2.Opacity = 0;
            await SetupScreen2.FadeTo(100, 250, Easing.Linear);
            isTransitioning = false;
            AddClubStates();
        }

        async void SkipButtonClicked(object sender, System.EventArgs args)
        {
        }

        /// <summary>
        /// Returns from SetupScreen2 to SetupScreen1.
        /// </summary>
        async void SetupBack2(object sender, System.EventArgs args)
        {
            if (isTransitioning) return;
            isTransitioning = true;
            await SetupScreen2.FadeTo(0, 250, Easing.Linear);
            SetupScreen2.IsVisible = false;
            SetupScreen1.IsVisible = true;
            await SetupScreen1.FadeTo(100, 250, Easing.Linear);
            isTransitioning = false;
        }
        async void SetupNext2(object sender, System.EventArgs args)
        {
        }

        /// <summary>
        /// Leaves SetupScreen3 for the club chooser, at whatever sliderPage it was left on.
        /// </summary>
        async void SetupNext3(object sender, System.EventArgs args)
        {
            if (isTransitioning) return;
            isTransitioning = true;
            await SetupScreen3.FadeTo(0, 250, Easing.Linear);
            SetupScreen3.IsVisible = false;
            ClubNumberList.IsVisible = true;
            await ClubNumberList.FadeTo(100, 250, Easing.Linear);
            isTransitioning = false;
        }

        /// <summary>
        /// Like SetupNext3, it reopens the club chooser from SetupScreen3.
        /// </summary>
        async void SetupBack3(object sender, System.EventArgs args)
        {
            if (isTransitioning) return;
            isTransitioning = true;
            await SetupScreen3.FadeTo(0, 250, Easing.Linear);
            SetupScreen3.IsVisible = false;
            // SetupScreen2 stays shown under this screen; its chooser is what comes back.
            ClubNumberList.IsVisible = true;
            await ClubNumberList.FadeTo(100, 250, Easing.Linear);
            isTransitioning = false;
        }

        /// <summary>
        /// Confirms the chosen club. It saves the club number, state and name, turns on fence
        /// submission both in the properties and on the main page, and shows SetupScreen4. The
        /// properties are written before the transition check, so they are saved even if the screen
        /// change is skipped.
        /// </summary>
        async void ClubYes(object sender, System.EventArgs args)
        {
            Application.Current.Properties["clubnumber"] = selectedClubNumber;
            Application.Current.Properties["clubstate"] = selectedClubState;
            Application.Current.Properties["clubname"] = selectedClub;
            Application.Current.Properties["submitFence"] = "true";
            MainPage.main.submitFence = true;
            Application.Current.SavePropertiesAsync();
            if (isTransitioning) return;
            isTransitioning = true;
            await ClubNumberList.FadeTo(0, 250, Easing.Linear);
            ClubNumberList.IsVisible = false;
            SetupScreen4.IsVisible = true;
            await SetupScreen4.FadeTo(100, 250, Easing.Linear);
            isTransitioning = false;
            // After three seconds, setup is marked complete and saved, and the view closes. The
            // callback returns false, so it runs once, and it does nothing if a transition is
            // running when it fires.
            Device.StartTimer(TimeSpan.FromSeconds(3), () =>
            {
                if (isTransitioning)
                    return false;
                isTransitioning = true;
                if (!addFenceFromSettings)
                    Application.Current.Properties["DemoMode"] = "false";
                addFenceFromSettings = false;
                Application.Current.Properties["SetupComplete"] = "true";
                MainPage.main.isSettingUp = false;
                MainPage.main.demoMode = false;
                Application.Current.SavePropertiesAsync();
                MainPage.main.CloseLeadView(this, null);
                MainPage.main.SetOverlay(false);
                return false;
            });
        }

        /// <summary>
        /// Closes setup without saving a club. It marks setup complete and hides the overlay, and
        /// it leaves isTransitioning set, because the view is being closed.
        /// </summary>
        void SetupCancelButton1Clicked(object sender, System.EventArgs args)
        {
            if (isTransitioning) return;
            isTransitioning = true;
            addFenceFromSettings = false;
            Application.Current.Properties["SetupComplete"] = "true";
            MainPage.main.isSettingUp = false;
            MainPage.main.CloseLeadView(this, null);
            MainPage.main.SetOverlay(false);
        }

        /// <summary>
        /// A nonzero value starts the check-in spinner, and 0 stops it. While a spinner is active,
        /// further nonzero calls are ignored. A positive value starts a 15 ms timer that turns 12
        /// degrees per tick (354 becomes 6). When the status returns to 0, that timer hides the
        /// circle and re-centres the status label. A negative value shows the circle without
        /// starting the timer.
        /// </summary>
        public void SetCheckInLoadingCircle(int setting)
        {
            if (checkInLoadingCircleStatus != 0 && setting != 0)
                return;
            checkInLoadingCircleStatus = setting;
            if (checkInLoadingCircleStatus == 0)
                return;
            CheckedInIcon.Source = "checkinbuttoncircle.png";
            CheckInButtonLoadingCircle.IsVisible = true;
            if (setting > 0)
            {
                Device.StartTimer(TimeSpan.FromMilliseconds(15), () =>
                {
                    double rotation = CheckInButtonLoadingCircle.Rotation;
                    rotation += 12;
                    if (rotation > 360)
                        rotation -= 360;
                    CheckInButtonLoadingCircle.Rotation = rotation;
                    if (checkInLoadingCircleStatus == 0)
                    {
                        CheckInButtonLoadingCircle.IsVisible = false;
                        LabelCheckedInStatus.VerticalOptions = LayoutOptions.CenterAndExpand;
                        LabelCheckedInStatus.TranslationX = 5;
                        return false;
                    }
                    return true;
                });
            }
        }

        /// <summary>
        /// Opens the demo screen from SetupScreen2 and records 2, so that DemoBack returns there.
        /// </summary>
        async void SetupEnterDemoMode1(object sender, System.EventArgs args)
        {
            if (isTransitioning) return;
            isTransitioning = true;
            await SetupScreen2.FadeTo(0, 250, Easing.Linear);
            SetupScreen2.IsVisible = false;
            demoScreenReturn = 2;
            DemoModeScreen.IsVisible = true;
            await DemoModeScreen.FadeTo(100, 250, Easing.Linear);
            isTransitioning = false;
        }

        /// <summary>
        /// Opens the demo screen from SetupScreen3 and records 3 as the screen to return to.
        /// </summary>
        async void SetupEnterDemoMode2(object sender, System.EventArgs args)
        {
            if (isTransitioning) return;
            isTransitioning = true;
            await SetupScreen3.FadeTo(0, 250, Easing.Linear);
            SetupScreen3.IsVisible = false;
            demoScreenReturn = 3;
            DemoModeScreen.IsVisible = true;
            await DemoModeScreen.FadeTo(100, 250, Easing.Linear);
            isTransitioning = false;
        }

        /// <summary>
        /// Fades out the demo screen and shows the screen recorded in demoScreenReturn. With any
        /// value other than 2 or 3, no screen is shown again.
        /// </summary>
        async void DemoBack(object sender, System.EventArgs args)
        {
            if (isTransitioning) return;
            isTransitioning = true;
            await DemoModeScreen.FadeTo(0, 250, Easing.Linear);
            DemoModeScreen.IsVisible = false;
            if (demoScreenReturn == 2)
            {
                SetupScreen2.IsVisible = true;
                await SetupScreen2.FadeTo(100, 250, Easing.Linear);
            }
            else if (demoScreenReturn == 3)
            {
                SetupScreen3.IsVisible = true;
                await SetupScreen3.FadeTo(100, 250, Easing.Linear);
            }
            isTransitioning = false;
        }

        /// <summary>
        /// Finishes setup in demo mode. It sets DemoMode to "true" in the properties and on the
        /// main page, marks setup complete, saves, and closes the view at once with no timer.
        /// </summary>
        async void DemoDone(object sender, System.EventArgs args)
        {
            if (isTransitioning) return;
            isTransitioning = true;
            addFenceFromSettings = false;
            Application.Current.Properties["SetupComplete"] = "true";
            MainPage.main.isSettingUp = false;
            Application.Current.Properties["DemoMode"] = "true";
            MainPage.main.demoMode = true;
            Application.Current.SavePropertiesAsync();
            MainPage.main.CloseLeadView(this, null);
            MainPage.main.SetOverlay(false);
        }

        async void PlaceGeofenceButtonClicked(object sender, System.EventArgs args)
        {
        }
    }
}
