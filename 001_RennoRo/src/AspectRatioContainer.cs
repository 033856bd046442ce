using Xamarin.Forms;

namespace RennoRo
{
    /// <summary>
    /// Holds one child at a fixed height-to-width ratio: its height is its width times
    /// AspectRatio.
    /// </summary>
    public class AspectRatioContainer : Xamarin.Forms.ContentView
    {
        public static readonly BindableProperty AspectRatioProperty =
            BindableProperty.Create(nameof(AspectRatio), typeof(double), typeof(AspectRatioContainer), 1.0);

        public double AspectRatio
        {
            get { return (double)GetValue(AspectRatioProperty); }
            set { SetValue(AspectRatioProperty, value); }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(widthConstraint, widthConstraint * AspectRatio));
        }
    }
}
