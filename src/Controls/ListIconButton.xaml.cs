/*
 * Defines a tappable list row with an icon, a label and an optional check image. The bindable Icon
 * and Text values are copied into child views whenever they change. A tap either toggles the check
 * state or, when the row is not checkable, runs OnClickCommand between two background color
 * transitions. Reset restores the idle state.
 */
using System;
using Xamarin.Forms;

namespace MelleNix.Controls
{
    public partial class ListIconButton : ContentView
    {
        public static readonly BindableProperty IconProperty =
            BindableProperty.Create(propertyName: nameof(Icon),
                returnType: typeof(string),
                declaringType: typeof(ListIconButton),
                defaultValue: default(string));

        public static readonly BindableProperty CheckableProperty =
            BindableProperty.Create(propertyName: nameof(Checkable),
                returnType: typeof(bool),
                declaringType: typeof(ListIconButton),
                defaultValue: false);

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(propertyName: nameof(Text),
                returnType: typeof(string),
                declaringType: typeof(ListIconButton),
                defaultValue: default(string));
        /// <summary>
        /// Executed with this control as its parameter on each non-checkable tap, with no null
        /// check, so it must be set before such a tap.
        /// </summary>
        public Command OnClickCommand;
        /// <summary>
        /// Toggled only on checkable taps; its value picks which check image is shown.
        /// </summary>
        public bool isChecked;
        /// <summary>
        /// Cleared for the whole highlight, command and unhighlight sequence, so taps that arrive
        /// during the awaits return early.
        /// </summary>
        private bool isEnabled = true;

        public ListIconButton()
        {
            InitializeComponent();
        }

        private async void HandleClick(object sender, EventArgs args)
        {
            //If checkable, toggle checkbox and don't call handler
            if (Checkable)
            {
                isChecked = !isChecked;

                if (isChecked)
                {
                    CheckBox.Source = "optionchecked.png";
                }
                else
                {
                    CheckBox.Source = "optionunchecked.png";
                }
            }
            //Else call handler for selection
            else
            {
                if (!isEnabled)
                    return;

                isEnabled = false;

                // Both resource values are read as strings and parsed with FromHex, so both theme
                // keys must hold hex colors; the callback writes each intermediate color to
                // ButtonBackground.
                await ButtonBackground.ColorTo(Color.FromHex(Application.Current.Resources["MainThemeWhiteBackground"].ToString()), Color.FromHex(Application.Current.Resources["ListItemSelectedColor"].ToString()), c => ButtonBackground.BackgroundColor = c, 500, null);

                // Runs only after the first transition has been awaited, so the highlight is in
                // place when the command starts.
                OnClickCommand.Execute(this);
                await ButtonBackground.ColorTo(Color.FromHex(Application.Current.Resources["ListItemSelectedColor"].ToString()), Color.FromHex(Application.Current.Resources["MainThemeWhiteBackground"].ToString()), c => ButtonBackground.BackgroundColor = c, 500, null);
                // Taps are accepted again only once the second transition has finished.
                isEnabled = true;
            }
        }
        public void Reset()
        {
            // Re-enables taps and sets the idle background at once, with no transition.
            isEnabled = true;
            ButtonBackground.BackgroundColor = Color.FromHex(Application.Current.Resources["MainThemeWhiteBackground"].ToString());
        }
        public void ClickEventDidComplete()
        {

        }

        public string Icon
        {
            get { return (string)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public bool Checkable
        {
            get { return (bool)GetValue(CheckableProperty); }
            set
            {
                SetValue(CheckableProperty, value);

                // Besides storing the value, this setter shows or hides the check image to match.
                CheckBox.IsVisible = value;
            }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Copies each changed bindable value into its child view, so a new Icon or Text shows
            // up immediately.
            if (propertyName == IconProperty.PropertyName)
            {
                IconImage.Source = Icon;
            }
            if (propertyName == TextProperty.PropertyName)
            {
                ButtonLabel.Text = Text;
            }
        }
    }
}
