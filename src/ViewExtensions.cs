/*
 * Animates a color on any VisualElement by linearly blending the RGBA channels, passing each
 * frame's color to a callback and exposing completion as a Task. ColorTo and CancelAnimation share
 * the animation name "ColorTo", so cancelling stops only animations started through ColorTo.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace MelleNix
{
    public static class ViewExtensions
    {
        public static Task<bool> ColorTo(this VisualElement self, Color fromColor, Color toColor, Action<Color> callback, uint length = 250, Easing easing = null)
        {
            // t runs from 0 to 1 after easing; blending red from 0 to 1 gives 0.5 at t = 0.5.
            Func<double, Color> transform = (t) =>
                Color.FromRgba(fromColor.R + t * (toColor.R - fromColor.R),
                    fromColor.G + t * (toColor.G - fromColor.G),
                    fromColor.B + t * (toColor.B - fromColor.B),
                    fromColor.A + t * (toColor.A - fromColor.A));
            return ColorAnimation(self, "ColorTo", transform, callback, length, easing);
        }

        public static void CancelAnimation(this VisualElement self)
        {
            self.AbortAnimation("ColorTo");
        }

        static Task<bool> ColorAnimation(VisualElement element, string name, Func<double, Color> transform, Action<Color> callback, uint length, Easing easing)
        {
            easing = easing ?? Easing.Linear;
            var taskCompletionSource = new TaskCompletionSource<bool>();

            // Steps every 16 ms. The finished handler's flag is true when the animation was
            // aborted, so the Task result reports cancellation, not success.
            element.Animate<Color>(name, transform, callback, 16, length, easing, (v, c) => taskCompletionSource.SetResult(c));
            return taskCompletionSource.Task;
        }
    }
}
