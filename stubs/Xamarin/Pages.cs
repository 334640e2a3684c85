// Stand-in for Xamarin.Forms (not the real package): application, pages, navigation, dialogs and the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public enum OSAppTheme { Unspecified, Light, Dark }

    public class Application : Element
    {
        Page mainPage;

        public Application() { Current = this; }

        public static Application Current { get; set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
        /// <summary>
        /// This is always Light here, whereas Xamarin.Forms reports the theme the device is set to.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public override IEnumerable<Element> ChildElements => One(mainPage);

        public Page MainPage
        {
            get => mainPage;
            set
            {
                if (mainPage != value)
                {
                    mainPage?.SendDisappearing();
                    Adopt(ref mainPage, value);
                    value?.SendAppearing();
                }
            }
        }

        protected virtual void OnStart() { }

        protected virtual void OnSleep() { }

        protected virtual void OnResume() { }
    }

    public class Page : VisualElement
    {
        internal bool Shown;

        public string Title { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// This is null for a page that is neither a NavigationPage nor the direct child of one. In
        /// Xamarin.Forms every page has a non-null navigation object.
        /// </summary>
        public INavigation Navigation => this as NavigationPage ?? Parent as NavigationPage;

        protected virtual void OnAppearing() { }

        protected virtual void OnDisappearing() { }

        internal virtual void SendAppearing()
        {
            if (!Shown)
            {
                Shown = true;
                OnAppearing();
            }
        }

        internal virtual void SendDisappearing()
        {
            if (Shown)
            {
                Shown = false;
                OnDisappearing();
            }
        }

        public bool SendBackButtonPressed() => OnBackButtonPressed();

        protected virtual bool OnBackButtonPressed() => false;

        public Task DisplayAlert(string title, string message, string cancel) => PageDialog.Show(this, title, message, null, cancel, false);

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            return (await PageDialog.Show(this, title, message, accept, cancel, false)).Item1;
        }

        /// <summary>
        /// The placeholder, maxLength, keyboard and initialValue arguments are ignored here, while
        /// Xamarin.Forms shows them in the prompt.
        /// </summary>
        public async Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel",
            string placeholder = null, int maxLength = -1, Keyboard keyboard = null, string initialValue = "")
        {
            return (await PageDialog.Show(this, title, message, accept, cancel, true)).Item2;
        }
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        View content;

        public View Content { get => content; set => Adopt(ref content, value); }
        public override IEnumerable<Element> ChildElements => One(content);
    }

    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }

        void InsertPageBefore(Page page, Page before);

        Task<Page> PopAsync();

        Task PopToRootAsync();

        Task PushAsync(Page page);

        Task PushAsync(Page page, bool animated);
    }

    public class NavigationPage : Page, INavigation
    {
        readonly List<Page> stack = new List<Page>();

        public NavigationPage(Page root) { PushAsync(root); }

        public Color BarBackgroundColor { get => Get<Color>(); set => Set(value); }
        public Color BarTextColor { get => Get<Color>(); set => Set(value); }
        public Page CurrentPage => stack.LastOrDefault();
        public override IEnumerable<Element> ChildElements => One(CurrentPage);
        IReadOnlyList<Page> INavigation.NavigationStack => stack.ToList();

        public Task PushAsync(Page page)
        {
            var top = CurrentPage;
            stack.Add(page);
            page.Parent = this;
            return Show(top);
        }

        public Task PushAsync(Page page, bool animated) => PushAsync(page);

        public Task<Page> PopAsync()
        {
            var top = CurrentPage;
            if (stack.Count < 2)
            {
                return Task.FromResult<Page>(null);
            }
            stack.RemoveAt(stack.Count - 1);
            top.Parent = null;
            Show(top);
            return Task.FromResult(top);
        }

        public Task PopToRootAsync()
        {
            var top = CurrentPage;
            foreach (var page in stack.Skip(1))
            {
                page.Parent = null;
            }
            stack.RemoveRange(1, stack.Count - 1);
            return Show(top);
        }

        void INavigation.InsertPageBefore(Page page, Page before)
        {
            stack.Insert(stack.IndexOf(before), page);
            page.Parent = this;
        }

        Task Show(Page old)
        {
            if (Shown && old != CurrentPage)
            {
                old?.SendDisappearing();
                CurrentPage.SendAppearing();
            }
            return Task.CompletedTask;
        }

        internal override void SendAppearing()
        {
            base.SendAppearing();
            CurrentPage?.SendAppearing();
        }

        internal override void SendDisappearing()
        {
            CurrentPage?.SendDisappearing();
            base.SendDisappearing();
        }

        /// <summary>
        /// The current page is not asked first here. Xamarin.Forms calls its SendBackButtonPressed
        /// before popping.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (stack.Count < 2)
            {
                return false;
            }
            PopAsync();
            return true;
        }
    }

    // An open alert or prompt (hook): the phone answers it.
    public sealed class PageDialog
    {
        readonly TaskCompletionSource<(bool, string)> answer = new TaskCompletionSource<(bool, string)>(TaskCreationOptions.RunContinuationsAsynchronously);

        public static IList<PageDialog> Open { get; } = new List<PageDialog>();
        public Page Page { get; private set; }
        public string Title { get; private set; }
        public string Message { get; private set; }
        public string Accept { get; private set; }
        public string Cancel { get; private set; }
        public bool IsPrompt { get; private set; }

        internal static Task<(bool, string)> Show(Page page, string title, string message, string accept, string cancel, bool prompt)
        {
            var dialog = new PageDialog { Page = page, Title = title, Message = message, Accept = accept, Cancel = cancel, IsPrompt = prompt };
            lock (Open)
            {
                Open.Add(dialog);
            }
            return dialog.answer.Task;
        }

        public void Answer(bool accept, string text = null)
        {
            lock (Open)
            {
                Open.Remove(this);
            }
            answer.TrySetResult((accept, accept ? text : null));
        }
    }

    public static class Device
    {
        public const string Android = "Android";
        public const string iOS = "iOS";
        public const string UWP = "UWP";

        /// <summary>
        /// The platform is settable here and defaults to Android, whereas in Xamarin.Forms it
        /// reports the running platform.
        /// </summary>
        public static string RuntimePlatform { get; set; } = Android;

        // (hook) The phone's main thread; null runs actions at once.
        public static SynchronizationContext MainThread { get; set; }

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (MainThread == null)
            {
                action();
            }
            else
            {
                MainThread.Post(_ => action(), null);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class DependencyAttribute : Attribute
    {
        /// <summary>
        /// The type is dropped here. In Xamarin.Forms this attribute registers it for
        /// DependencyService.
        /// </summary>
        public DependencyAttribute(Type implementorType) { }
    }
}
