// Part of the stand-in for Xamarin.Forms: pages, navigation and modal stacks, page lifecycle, the application.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration;

namespace Xamarin.Forms
{
    /// <summary>
    /// Imitates Xamarin.Forms pages, navigation and modal stacks, and the application object, all
    /// in memory with no platform renderer. Application recomputes which pages are on screen after
    /// pushes, pops and page swaps, and raises Appearing and Disappearing from that. A host reads
    /// queued alerts, answers them and sends the back key through the static classes of the
    /// Internals namespace.
    /// </summary>
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        void RemovePage(Page page);
    }

    // page.Navigation: Push/Pop act on the NavigationPage the element is in; modal operations on the app-wide modal stack.
    internal sealed class NavigationProxy : INavigation
    {
        readonly Element _owner;
        public NavigationProxy(Element owner) { _owner = owner; }

        NavigationPage Nav
        {
            get
            {
                for (Element e = _owner; e != null && !(e is Application); e = e.Parent)
                    if (e is NavigationPage n) return n;
                return null;
            }
        }

        bool Detached
        {
            get
            {
                Element e = _owner;
                while (e.Parent != null) e = e.Parent;
                return !(e is Application);
            }
        }

        NavigationPage RequireNav(string op) => Nav ?? throw new InvalidOperationException(
            $"{op} is not supported globally on Android, please use a NavigationPage.");

        static Application App => Application.Current ?? throw new InvalidOperationException("There is no Application.");

        public IReadOnlyList<Page> NavigationStack => Nav?.Stack.ToList() ?? new List<Page>();
        public IReadOnlyList<Page> ModalStack => Application.Current?.Modal.ToList() ?? new List<Page>();
        public Task PushAsync(Page page) => PushAsync(page, true);
        /// <summary>
        /// The animated flag is ignored, and the task is already complete on return, unlike
        /// Xamarin.Forms, where the push goes through the platform and the task completes once it
        /// has finished.
        /// </summary>
        public Task PushAsync(Page page, bool animated) { RequireNav("PushAsync").Push(page); return Task.CompletedTask; }
        public Task<Page> PopAsync() => PopAsync(true);
        // a page no longer on any stack (popped or removed) has nothing to pop, as in Forms
        public Task<Page> PopAsync(bool animated) => Task.FromResult(Detached ? null : RequireNav("PopAsync").Pop());
        public Task PushModalAsync(Page page) => PushModalAsync(page, true);
        /// <summary>
        /// As with PushAsync, the animated flag is ignored and the task completes at once, where
        /// Xamarin.Forms waits for the platform to show the modal page.
        /// </summary>
        public Task PushModalAsync(Page page, bool animated) { App.PushModal(page); return Task.CompletedTask; }
        public Task<Page> PopModalAsync() => PopModalAsync(true);
        public Task<Page> PopModalAsync(bool animated) => Task.FromResult(App.PopModal());
        public void RemovePage(Page page) => RequireNav("RemovePage").Remove(page);
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page), false);
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(Page), null);

        bool _appeared;

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;

        // Host-facing: the hardware back key reaches the page; true when the page (or a container) handled it.
        public bool SendBackButtonPressed() => OnBackButtonPressed();

        internal void SendAppearing()
        {
            if (_appeared) return;
            _appeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
        }

        internal void SendDisappearing()
        {
            if (!_appeared) return;
            _appeared = false;
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Unlike Xamarin.Forms, no native dialog is shown: the alert waits in the Dialogs pending
        /// list, and the task finishes only when a host calls Answer on it.
        /// </summary>
        public Task DisplayAlert(string title, string message, string cancel)
            => Dialogs.Show(this, title, message, null, cancel, null, null, false);

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
            => await Dialogs.Show(this, title, message, accept, cancel, null, null, false) == accept && accept != null;

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
            => Dialogs.Show(this, title, null, null, cancel, destruction, buttons, true);

        public IPlatformElementConfiguration<T, Page> On<T>() where T : IConfigPlatform => new PlatformElementConfiguration<T, Page>(this);
    }

    [ContentProperty(nameof(Content))]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) => { ((Element)b).RemoveLogical((Element)o); ((Element)b).AddLogical((Element)n); });
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);

        internal readonly List<Page> Stack = new List<Page>();

        public NavigationPage() { }
        public NavigationPage(Page root) { Push(root); }

        public Page CurrentPage => Stack.LastOrDefault();

        public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);

        internal void Push(Page page)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (page.Parent != null) throw new InvalidOperationException("Page must not already have a parent.");
            Stack.Add(page);
            AddLogical(page);
            OnPropertyChanged(nameof(CurrentPage));
            Application.Current?.UpdateVisiblePages();
        }

        internal Page Pop()
        {
            if (Stack.Count <= 1) return null;
            Page page = Stack[Stack.Count - 1];
            Stack.RemoveAt(Stack.Count - 1);
            RemoveLogical(page);
            OnPropertyChanged(nameof(CurrentPage));
            Application.Current?.UpdateVisiblePages();
            return page;
        }

        internal void Remove(Page page)
        {
            if (!Stack.Contains(page)) throw new ArgumentException("Page to remove must be contained on this Navigation Page");
            if (page == CurrentPage)
            {
                if (Stack.Count == 1) throw new InvalidOperationException("Cannot remove root page when it is also the currently displayed page.");
                Pop();
                return;
            }
            Stack.Remove(page);
            RemoveLogical(page);
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage?.SendBackButtonPressed() == true) return true;
            if (Stack.Count > 1) { Pop(); return true; }
            return false;
        }
    }

    public class MasterDetailPage : Page
    {
        // Host input: IsPresented=true opens the hamburger menu.
        public static readonly BindableProperty IsPresentedProperty = BindableProperty.Create(nameof(IsPresented), typeof(bool), typeof(MasterDetailPage), false, BindingMode.TwoWay);

        Page _master, _detail;

        public Page Master { get => _master; set => Swap(ref _master, value); }
        public Page Detail { get => _detail; set => Swap(ref _detail, value); }
        public bool IsPresented { get => (bool)GetValue(IsPresentedProperty); set => SetValue(IsPresentedProperty, value); }

        void Swap(ref Page field, Page value, [System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            if (field == value) return;
            RemoveLogical(field);
            field = value;
            AddLogical(value);
            OnPropertyChanged(name);
            Application.Current?.UpdateVisiblePages();
        }

        protected override bool OnBackButtonPressed()
        {
            if (IsPresented) { IsPresented = false; return true; }
            return Detail?.SendBackButtonPressed() == true;
        }
    }

    public class Application : Element
    {
        static Application s_current;
        internal static SynchronizationContext MainContext;
        internal readonly List<Page> Modal = new List<Page>();
        List<Page> _visible = new List<Page>();
        Page _mainPage;
        ResourceDictionary _resources;

        public Application()
        {
            s_current = this;
            MainContext = SynchronizationContext.Current;
            // Properties are copied from an in-process dictionary, unlike Xamarin.Forms, which
            // loads them from storage the platform keeps across runs of the app.
            lock (PropertyStore.Saved) Properties = new Dictionary<string, object>(PropertyStore.Saved);
        }

        public static Application Current { get => s_current; set => s_current = value; }

        public Page MainPage
        {
            get => _mainPage;
            set
            {
                if (_mainPage == value) return;
                foreach (Page p in Modal) p.Parent = null;
                Modal.Clear();
                if (_mainPage?.Parent == this) _mainPage.Parent = null;
                _mainPage = value;
                if (value != null) value.Parent = this;
                OnPropertyChanged();
                UpdateVisiblePages();
            }
        }

        public ResourceDictionary Resources { get => _resources ??= new ResourceDictionary(); set => _resources = value; }
        internal ResourceDictionary ResourcesIfAny => _resources;

        public IDictionary<string, object> Properties { get; }

        public Task SavePropertiesAsync()
        {
            // Writes only to that in-process dictionary, where Xamarin.Forms persists the
            // properties through the platform to storage.
            lock (PropertyStore.Saved)
            {
                PropertyStore.Saved.Clear();
                foreach (var kv in Properties) PropertyStore.Saved[kv.Key] = kv.Value;
            }
            return Task.CompletedTask;
        }

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }

        // Host-facing: the platform starts the application.
        public void SendStart() => OnStart();

        internal void PushModal(Page page)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            Modal.Add(page);
            page.Parent = this;
            UpdateVisiblePages();
        }

        internal Page PopModal()
        {
            if (Modal.Count == 0) throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            Page page = Modal[Modal.Count - 1];
            Modal.RemoveAt(Modal.Count - 1);
            if (page.Parent == this) page.Parent = null;
            UpdateVisiblePages();
            return page;
        }

        // Pages on screen: the top modal page or the main page, through MasterDetailPage (master and detail) and
        // NavigationPage (current page). Pages leaving that set disappear; pages entering it appear.
        internal void UpdateVisiblePages()
        {
            var now = new List<Page>();
            void Add(Page p)
            {
                if (p == null) return;
                now.Add(p);
                if (p is MasterDetailPage md) { Add(md.Master); Add(md.Detail); }
                else if (p is NavigationPage nav) Add(nav.CurrentPage);
            }
            Add(Modal.Count > 0 ? Modal[Modal.Count - 1] : _mainPage);
            List<Page> before = _visible;
            _visible = now;
            foreach (Page p in before)
                if (!_visible.Contains(p)) p.SendDisappearing();
            foreach (Page p in now)
                if (_visible.Contains(p)) p.SendAppearing();
        }
    }
}

namespace Xamarin.Forms.Internals
{
    // Host-facing: what the user sees, and the platform's back key.
    public static class Platform
    {
        public static Page VisiblePage
        {
            get
            {
                Application app = Application.Current;
                if (app == null) return null;
                Page p = app.Modal.Count > 0 ? app.Modal[app.Modal.Count - 1] : app.MainPage;
                while (true)
                {
                    if (p is MasterDetailPage md) p = md.IsPresented ? md.Master : md.Detail;
                    else if (p is NavigationPage nav) p = nav.CurrentPage;
                    else return p;
                }
            }
        }

        // Android's back key: the top modal page (or the main page, whose containers pop their stack or close an
        // open master) gets it first; an unhandled back on a modal page pops it. False: nothing left, the app would close.
        public static bool GoBack()
        {
            Application app = Application.Current;
            if (app == null) return false;
            if (app.Modal.Count > 0)
            {
                if (!app.Modal[app.Modal.Count - 1].SendBackButtonPressed()) app.PopModal();
                return true;
            }
            return app.MainPage?.SendBackButtonPressed() == true;
        }

        // Clears the process-wide state between two runs of the app in one process (tests).
        public static void Reset()
        {
            Application.Current = null;
            Application.MainContext = null;
            VisualElement.ResetFocus();
            Dialogs.Clear();
            MessagingCenter.Clear();
            DependencyService.Clear();
        }
    }

    // Host-facing: the application's saved properties (Application.Properties is filled from here, SavePropertiesAsync writes back).
    public static class PropertyStore
    {
        public static IDictionary<string, object> Saved { get; } = new Dictionary<string, object>();
    }

    // Host-facing: alerts and action sheets waiting for the user.
    public static class Dialogs
    {
        static readonly List<Dialog> s_pending = new List<Dialog>();

        public static IReadOnlyList<Dialog> Pending { get { lock (s_pending) return s_pending.ToArray(); } }

        public static event EventHandler Changed;

        internal static Task<string> Show(Page page, string title, string message, string accept, string cancel, string destruction, string[] buttons, bool sheet)
        {
            var all = sheet ? (buttons ?? new string[0]).Concat(new[] { destruction, cancel }) : new[] { accept, cancel };
            var d = new Dialog(page, title, message, accept, cancel, sheet, all.Where(b => b != null).ToArray());
            lock (s_pending) s_pending.Add(d);
            Changed?.Invoke(null, EventArgs.Empty);
            return d.Task;
        }

        internal static void Remove(Dialog d)
        {
            lock (s_pending) if (!s_pending.Remove(d)) return;
            Changed?.Invoke(null, EventArgs.Empty);
        }

        internal static void Clear()
        {
            lock (s_pending) s_pending.Clear();
        }
    }

    public sealed class Dialog
    {
        readonly TaskCompletionSource<string> _result = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);

        internal Dialog(Page page, string title, string message, string accept, string cancel, bool sheet, string[] buttons)
        {
            Page = page; Title = title; Message = message; Accept = accept; Cancel = cancel; IsActionSheet = sheet; Buttons = buttons;
        }

        public Page Page { get; }
        public string Title { get; }
        public string Message { get; }
        // Alert: accept then cancel. Action sheet: the buttons, destruction, cancel. Nulls left out.
        public string[] Buttons { get; }
        public string Accept { get; }
        public string Cancel { get; }
        public bool IsActionSheet { get; }
        internal Task<string> Task => _result.Task;

        // The user's answer: an alert's DisplayAlert gets true for the accept button; an action sheet gets the text.
        public void Answer(string button)
        {
            if (Buttons.Length > 0 && !Buttons.Contains(button))
                throw new ArgumentException($"'{button}' is not one of: {string.Join(", ", Buttons)}");
            if (_result.Task.IsCompleted) throw new InvalidOperationException("This dialog was already answered.");
            Dialogs.Remove(this);
            _result.TrySetResult(button);
        }
    }
}
