/*
 * A WebView with a bindable "Uri" string and one string callback. RegisterAction stores the
 * callback and replaces any earlier one, InvokeAction passes data to it, and Cleanup drops it.
 */
using System;
using Xamarin.Forms;

namespace MelleNix
{
    public class HybridWebView : WebView
    {
        private Action<string> action;

        public static readonly BindableProperty UriProperty = BindableProperty.Create(
            "Uri",
            typeof(string),
            typeof(HybridWebView),
            default(string));

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        public HybridWebView()
        {
        }

        public void RegisterAction(Action<string> callback)
        {
            action = callback;
        }

        public void Cleanup()
        {
            action = null;
        }

        public void InvokeAction(string data)
        {
            // Calls made before registration, after Cleanup, or with null data are ignored instead
            // of throwing.
            if (action == null || data == null)
            {
                return;
            }
            action.Invoke(data);
        }
    }
}
