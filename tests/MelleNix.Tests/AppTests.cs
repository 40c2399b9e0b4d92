/*
 * Checks app-wide behavior. Theme and font resources are written at start, and the theme is read
 * again on resume. Notifications replace one another. The custom switch renderer applies colors
 * and a thumb image, and throws on a plain Switch.
 */
using System;
using Android.Graphics;
using CustomSliderDemo;
using CustomSliderDemo.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace MelleNix.Tests
{
    public class AppTests : AppTest
    {
        [Fact]
        public void StartWritesFontsAndThemeAndResumeReadsTheThemeAgain()
        {
            // MELLENIX_THEME picks the palette: Dark gives white "#FFF" text, Light gives
            // "#2A83BA".
            Environment.SetEnvironmentVariable("MELLENIX_THEME", "Dark");
            Start();
            Assert.Equal(14.0, Application.Current.Resources["SmallFont"]);
            Assert.Equal(22.0, Application.Current.Resources["LargeFont"]);
            Assert.Equal("#FFF", Application.Current.Resources["MainThemeBlueText"]);
            Assert.True(Phone.WaitForText("[entry UsernameField]"));

            // Changed before Resume so the next assertion shows resume rereads the variable.
            // OnStartUpdateType set on the App also reaches MainPage.
            Environment.SetEnvironmentVariable("MELLENIX_THEME", "Light");
            Phone.App.OnStartUpdateType = "minor";
            Phone.Resume();
            Assert.Equal("#2A83BA", Application.Current.Resources["MainThemeBlueText"]);
            Assert.Equal("minor", MainPage.main.OnStartUpdateType);
        }

        [Fact]
        public void NotificationsReplaceTheOneShownUnderTheSameId()
        {
            Start();
            Phone.App.ShowNotification("Checked in", "Store 4720");
            Phone.App.ShowNotification("Checked out", "Store 4720");
            var manager = (Android.App.NotificationManager)Android.App.Application.Context.GetSystemService("notification");
            // Two notifications were posted but only the later one is kept.
            Assert.Single(manager.Shown);
            Assert.Equal("Checked out", manager.Shown[0].Title);
            Assert.Equal(MelleNix.Droid.Resource.Drawable.icon, manager.Shown[0].SmallIcon);
        }

        [Fact]
        public void SwitchRendererTintsACustomSwitchAndRefusesAPlainOne()
        {
            Start();
            // Registers the ExportRenderer attributes so the handler lookup can map CustomSwitch
            // to MySwitchRendererd.
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            Type rendererType = Registrar.Registered.GetHandlerType(typeof(CustomSwitch));
            Assert.Equal(typeof(MySwitchRendererd), rendererType);

            var renderer = (MySwitchRendererd)Activator.CreateInstance(rendererType, Android.App.Application.Context);
            renderer.SetElement(new CustomSwitch { SwitchThumbColor = Xamarin.Forms.Color.Red, SwitchBGColor = Xamarin.Forms.Color.Blue });
            // Forms Red and Blue become opaque Android colors: (255,0,0,255) for the thumb and
            // (0,0,255,255) for the track, with the track using Multiply.
            Assert.Equal(new Android.Graphics.Color(255, 0, 0, 255), renderer.Control.ThumbDrawable.ColorFilter);
            Assert.Equal(new Android.Graphics.Color(0, 0, 255, 255), renderer.Control.TrackDrawable.ColorFilter);
            Assert.Equal(PorterDuff.Mode.Multiply, renderer.Control.TrackDrawable.FilterMode);

            var withImage = (MySwitchRendererd)Activator.CreateInstance(rendererType, Android.App.Application.Context);
            withImage.SetElement(new CustomSwitch { SwitchThumbImage = "icon.png" });
            // An image name in place of colors sets the thumb from the drawable resource icon.
            Assert.Equal(MelleNix.Droid.Resource.Drawable.icon, withImage.Control.ThumbResource);

            var plain = (MySwitchRendererd)Activator.CreateInstance(rendererType, Android.App.Application.Context);
            // The renderer accepts only CustomSwitch elements.
            Assert.Throws<InvalidCastException>(() => plain.SetElement(new Switch()));
        }
    }
}
