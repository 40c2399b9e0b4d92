/*
 * A WebView subclass that adds a bindable string property named "Uri", defaulting to null, which
 * bindings or XAML can set; the property only stores the value.
 */
using System;
using Xamarin.Forms;

namespace MelleNix
{
    public class CustomWebView : WebView
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(
            "Uri",
            typeof(string),
            typeof(CustomWebView),
            default(string));

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        public CustomWebView()
        {
        }
    }
}
