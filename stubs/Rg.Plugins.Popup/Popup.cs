// Stand-in for Rg.Plugins.Popup: PopupNavigation.Instance keeps the popup stack; a popup appears
// when pushed and disappears when popped, and the device shows the top one.
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Enums
{
    /// <summary>
    /// PushAsync and PopAsync ignore animate, never run the page's Animation, and return an already
    /// completed task, whereas Rg.Plugins.Popup plays the animation before its task completes.
    /// Unlike the library, PopAsync on an empty stack does nothing.
    /// </summary>
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom,
    }
}

namespace Rg.Plugins.Popup.Animations
{
    using Rg.Plugins.Popup.Enums;

    public interface IPopupAnimation
    {
    }

    public class ScaleAnimation : IPopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }

        public MoveAnimationOptions PositionOut { get; set; }

        public double ScaleIn { get; set; } = 0.8;

        public double ScaleOut { get; set; } = 0.8;

        public uint DurationIn { get; set; } = 200;

        public uint DurationOut { get; set; } = 200;

        public Easing EasingIn { get; set; } = Easing.Linear;

        public Easing EasingOut { get; set; } = Easing.Linear;

        public bool HasBackgroundAnimation { get; set; } = true;
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public IPopupAnimation Animation { get; set; } = new ScaleAnimation();

        protected virtual void OnAppearingAnimationEnd()
        {
        }

        protected virtual void OnDisappearingAnimationBegin()
        {
        }

        protected virtual bool OnBackgroundClicked() => true;

        /// <summary>
        /// Back closes the popup unless the popup handles it.
        /// </summary>
        protected override bool OnBackButtonPressed() => false;

        internal void Mostra()
        {
            SendAppearing();
            OnAppearingAnimationEnd();
        }

        internal void Nascondi()
        {
            OnDisappearingAnimationBegin();
            SendDisappearing();
        }
    }
}

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);
    }

    public class PopupNavigation : IPopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigation();

        readonly List<PopupPage> stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack => stack;

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            page.Parent = Application.Current;
            stack.Add(page);
            page.Mostra();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            if (stack.Count > 0)
            {
                var page = stack[stack.Count - 1];
                stack.RemoveAt(stack.Count - 1);
                page.Nascondi();
                page.Parent = null;
            }
            return Task.CompletedTask;
        }
    }
}
