/*
 * Carries three bindable values for a platform renderer to read: a thumb image name, a thumb
 * colour and a background colour. Each CLR property only wraps GetValue and SetValue on its
 * BindableProperty, so values set through XAML bindings or styles and values set in code reach the
 * same store.
 */
using Xamarin.Forms;

namespace CustomSliderDemo
{
    /// <summary>
    /// A Switch whose thumb image and colours the platform renderer applies.
    /// </summary>
    public class CustomSwitch : Switch
    {
        /// <summary>
        /// Defaults to null, so no thumb image is named unless one is set; both colours below
        /// default to Color.Default.
        /// </summary>
        public static readonly BindableProperty SwitchThumbImageProperty =
            BindableProperty.Create(nameof(SwitchThumbImage), typeof(string), typeof(CustomSwitch), default(string));

        public static readonly BindableProperty SwitchThumbColorProperty =
            BindableProperty.Create(nameof(SwitchThumbColor), typeof(Color), typeof(CustomSwitch), Color.Default);

        public static readonly BindableProperty SwitchBGColorProperty =
            BindableProperty.Create(nameof(SwitchBGColor), typeof(Color), typeof(CustomSwitch), Color.Default);

        public string SwitchThumbImage
        {
            get { return (string)GetValue(SwitchThumbImageProperty); }
            set { SetValue(SwitchThumbImageProperty, value); }
        }

        public Color SwitchThumbColor
        {
            get { return (Color)GetValue(SwitchThumbColorProperty); }
            set { SetValue(SwitchThumbColorProperty, value); }
        }

        public Color SwitchBGColor
        {
            get { return (Color)GetValue(SwitchBGColorProperty); }
            set { SetValue(SwitchBGColorProperty, value); }
        }
    }
}
