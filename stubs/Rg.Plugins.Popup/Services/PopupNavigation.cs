// Stand-in for the Rg.Plugins.Popup package: the popup stack, as a phone shows it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    /// <summary>
    /// The open popups, bottom first. Push sends Appearing, pop sends Disappearing; the work is
    /// done on the main thread whichever thread asks for it.
    /// </summary>
    public class PopupNavigation
    {
        private readonly List<PopupPage> popupStack = new List<PopupPage>();

        public static PopupNavigation Instance { get; } = new PopupNavigation();

        public IReadOnlyList<PopupPage> PopupStack => popupStack.AsReadOnly();

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));

            return OnMainThread(() =>
            {
                if (popupStack.Contains(page))
                    throw new InvalidOperationException("The popup is already open.");

                // Parented to the application so that its resources and DisplayActionSheet work.
                page.Parent = Application.Current;
                popupStack.Add(page);
                ((IPageController)page).SendAppearing();
            });
        }

        public Task PopAsync(bool animate = true)
        {
            return OnMainThread(() =>
            {
                if (popupStack.Count == 0)
                    throw new InvalidOperationException("No popup is open.");
                PopTop();
            });
        }

        public Task PopAllAsync(bool animate = true)
        {
            return OnMainThread(() =>
            {
                while (popupStack.Count > 0)
                    PopTop();
            });
        }

        /// <summary>
        /// Not in the package: the phone host's process end, which drops the popups without
        /// sending them Disappearing.
        /// </summary>
        public void Clear()
        {
            popupStack.Clear();
        }

        private void PopTop()
        {
            PopupPage page = popupStack[popupStack.Count - 1];
            popupStack.RemoveAt(popupStack.Count - 1);
            ((IPageController)page).SendDisappearing();
            page.Parent = null;
        }

        private static Task OnMainThread(Action action)
        {
            var done = new TaskCompletionSource<bool>();
            void Run()
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            }

            if (Device.IsInvokeRequired)
                Device.BeginInvokeOnMainThread(Run);
            else
                Run();
            return done.Task;
        }
    }
}
