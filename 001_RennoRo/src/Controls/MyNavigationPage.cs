/*
 * Sets the navigation bar colours from application resources and, each time a page is popped, runs
 * that page's cleanup hook if it implements ICleanupPage, then clears its binding context and
 * toolbar items.
 */
using Xamarin.Forms;

using RennoRo.Interface;

namespace RennoRo.Controls
{
    public class MyNavigationPage : NavigationPage
    {
        public MyNavigationPage(Page root) : base(root)
        {
            Init();
        }

        public MyNavigationPage()
        {
            Init();
        }

        void Init()
        {
            // Each cast throws if the resource key is missing or its value is not a Color.
            BarBackgroundColor = (Color)Application.Current.Resources["NavigationBarColor"];
            BarTextColor = (Color)Application.Current.Resources["NavigationBarTextColor"];

            // Both constructors call Init, so each instance subscribes this handler once.
            Popped += (sender, e) =>
            {
                if (e.Page is ICleanupPage)
                {
                    ((ICleanupPage)e.Page).Cleanup();
                }
                if (e.Page != null)
                {
                    e.Page.BindingContext = null;

                    if (e.Page.ToolbarItems != null)
                    {
                        e.Page.ToolbarItems.Clear();
                    }
                }
            };
        }
    }
}
