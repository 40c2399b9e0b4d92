/*
 * Customizes how the CustomSwitch control looks on Android. When a CustomSwitch is first attached
 * and the device runs JellyBean or later, the thumb either shows a drawable resource named by
 * SwitchThumbImage or is tinted with SwitchThumbColor. The track is then tinted with
 * SwitchBGColor. Both tints use a Multiply color filter, so they darken the stock drawables rather
 * than replace them.
 */
#region

using Android.Content;
using Android.Graphics;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Switch = Android.Widget.Switch;

#endregion

[assembly: ExportRenderer(typeof(CustomSliderDemo.CustomSwitch), typeof(CustomSliderDemo.Droid.MySwitchRendererd))]
namespace CustomSliderDemo.Droid
{
    public class MySwitchRendererd : SwitchRenderer
    {
        public MySwitchRendererd(Context context)
            : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Switch> e)
        {
            base.OnElementChanged(e);
            // Styling runs only on the first attach of a new element; swapping one element for
            // another skips it.
            if (e.OldElement != null || e.NewElement == null)
                return;

            // The cast holds because the assembly attribute registers this renderer only for
            // CustomSwitch.
            var view = (CustomSwitch)Element;

            if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBean)
            {
                if (!string.IsNullOrEmpty(view.SwitchThumbImage))
                {
                    UpdateSwitchThumbImage(view);
                }
                else
                {
                    Control.ThumbDrawable.SetColorFilter(view.SwitchThumbColor.ToAndroid(), PorterDuff.Mode.Multiply);
                }
                Control.TrackDrawable.SetColorFilter(view.SwitchBGColor.ToAndroid(), PorterDuff.Mode.Multiply);
           }
        }

        void UpdateSwitchThumbImage(CustomSwitch view)
        {
            if (!string.IsNullOrEmpty(view.SwitchThumbImage))
            {
                // Strips the extensions so that "thumb.png" becomes "thumb", which is the resource
                // field name; the stripped name is written back to the view.
                view.SwitchThumbImage = view.SwitchThumbImage.Replace(".jpg", "").Replace(".png", "");

                // Finds the drawable id by reflection on the generated resource class; a name with
                // no matching field makes GetField return null, so GetValue then throws.
                int thumbResource = (int)typeof(MelleNix.Droid.Resource.Drawable).GetField(view.SwitchThumbImage).GetValue(null);
                Control.SetThumbResource(thumbResource);
            }
        }
    }
}
