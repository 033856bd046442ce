// Stand-in for Acr.UserDialogs: alerts, confirmations and action sheets go through the current
// page's DisplayAlert/DisplayActionSheet, so the device shows and answers them; toasts and the
// loading dialog print a line on the device's screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        Black,
    }

    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; set; }

        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(2.5);
    }

    public class ActionSheetOption
    {
        public string Text { get; set; }

        public Action Action { get; set; }
    }

    public class ActionSheetConfig
    {
        public string Title { get; set; }

        public bool UseBottomSheet { get; set; }

        public ActionSheetOption Cancel { get; set; }

        public IList<ActionSheetOption> Options { get; } = new List<ActionSheetOption>();

        public ActionSheetConfig SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public ActionSheetConfig SetUseBottomSheet(bool useBottomSheet)
        {
            UseBottomSheet = useBottomSheet;
            return this;
        }

        public ActionSheetConfig SetCancel(string text = null, Action action = null, string icon = null)
        {
            Cancel = new ActionSheetOption { Text = text ?? "Cancel", Action = action };
            return this;
        }

        public ActionSheetConfig Add(string text, Action action = null, string imageFilePath = null)
        {
            Options.Add(new ActionSheetOption { Text = text, Action = action });
            return this;
        }
    }

    public interface IProgressDialog : IDisposable
    {
    }

    public interface IUserDialogs
    {
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);

        IDisposable Toast(string title, TimeSpan? dismissTimer = null);

        IDisposable Toast(ToastConfig cfg);

        Task AlertAsync(string message, string title = null, string okText = null);

        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);

        IDisposable ActionSheet(ActionSheetConfig config);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new DeviceUserDialogs();

        class ProgressDialog : IProgressDialog
        {
            /// <summary>
            /// Dispose does nothing here, so disposing a loading dialog, toast or action sheet
            /// leaves nothing to close, whereas Acr.UserDialogs dismisses what it shows.
            /// </summary>
            public void Dispose()
            {
            }
        }

        class DeviceUserDialogs : IUserDialogs
        {
            static Page CurrentPage => Application.Current?.MainPage;

            /// <summary>
            /// Only the title is used: onCancel, cancelText and maskType are ignored, and the
            /// library's modal progress dialog becomes one printed line.
            /// </summary>
            public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
            {
                if (show)
                {
                    Console.WriteLine("[attendere] " + title);
                }
                return new ProgressDialog();
            }

            public IDisposable Toast(string title, TimeSpan? dismissTimer = null) => Toast(new ToastConfig(title));

            /// <summary>
            /// Duration and the dismiss timer are ignored, so the toast is one printed line rather
            /// than an overlay that hides itself after that time.
            /// </summary>
            public IDisposable Toast(ToastConfig cfg)
            {
                Console.WriteLine("[toast] " + cfg.Message);
                return new ProgressDialog();
            }

            public Task AlertAsync(string message, string title = null, string okText = null) =>
                CurrentPage.DisplayAlert(title, message, okText ?? "OK");

            public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null) =>
                CurrentPage.DisplayAlert(title, message, okText ?? "OK", cancelText ?? "Cancel");

            public IDisposable ActionSheet(ActionSheetConfig config)
            {
                var page = CurrentPage;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var scelta = await page.DisplayActionSheet(config.Title, config.Cancel?.Text, null, config.Options.Select(o => o.Text).ToArray());
                    var opzione = config.Options.FirstOrDefault(o => o.Text == scelta) ?? config.Cancel;
                    opzione?.Action?.Invoke();
                });
                return new ProgressDialog();
            }
        }
    }
}
