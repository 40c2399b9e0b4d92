// Stand-in for the Xamarin.Forms Android platform types that MySwitchRendererd uses: the
// ExportRenderer attribute, the switch renderer (SetElement creates the native switch and raises
// OnElementChanged, as the platform does) and the colour conversion.
using System;
using Android.Content;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class SwitchRenderer
    {
        public SwitchRenderer(Context context) { Context = context; }

        public Context Context { get; }
        public Switch Element { get; private set; }
        public global::Android.Widget.Switch Control { get; private set; }

        public void SetElement(Switch element)
        {
            Switch old = Element;
            Element = element;
            OnElementChanged(new ElementChangedEventArgs<Switch>(old, element));
        }

        /// <summary>
        /// Only creates the native switch. The Xamarin.Forms renderer also sets the native checked
        /// state from the element and listens for its changes, which this stub does not.
        /// </summary>
        protected virtual void OnElementChanged(ElementChangedEventArgs<Switch> e)
        {
            if (e.NewElement != null && Control == null)
                Control = new global::Android.Widget.Switch(Context);
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color color) =>
            new global::Android.Graphics.Color((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
    }
}
