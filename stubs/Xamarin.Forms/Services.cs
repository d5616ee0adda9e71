// Part of the stand-in for Xamarin.Forms: Device, commands, MessagingCenter, DependencyService, animations.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        public const string UWP = "UWP";

        /// <summary>
        /// Fixed at Android and Phone whatever the host, while Xamarin.Forms reports the platform
        /// and device the app actually runs on.
        /// </summary>
        public static string RuntimePlatform => Android;
        public static TargetIdiom Idiom => TargetIdiom.Phone;

        // Posts to the main thread captured by the Application's constructor; runs inline when there is none.
        public static void BeginInvokeOnMainThread(Action action)
        {
            var context = Application.MainContext;
            if (context == null) action();
            else context.Post(_ => action(), null);
        }

        public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement?.GetType());

        /// <summary>
        /// Returns fixed sizes on every platform, while Xamarin.Forms asks the platform, so real
        /// sizes differ by device.
        /// </summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return targetElementType == typeof(Entry) ? 18 : 14;
            }
        }
    }

    public class Command : ICommand
    {
        readonly Action<object> _execute;
        readonly Func<object, bool> _canExecute;

        public Command(Action<object> execute) { _execute = execute ?? throw new ArgumentNullException(nameof(execute)); }
        public Command(Action execute) : this(execute == null ? null : (Action<object>)(_ => execute())) { }
        public Command(Action<object> execute, Func<object, bool> canExecute) : this(execute)
        {
            _canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute));
        }
        public Command(Action execute, Func<bool> canExecute)
            : this(execute == null ? null : (Action<object>)(_ => execute()), canExecute == null ? null : (Func<object, bool>)(_ => canExecute())) { }

        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;
        public void Execute(object parameter) => _execute(parameter);
        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class Command<T> : Command
    {
        /// <summary>
        /// A null execute shows up only when the command runs, and a parameter of the wrong type
        /// throws InvalidCastException. Xamarin.Forms throws ArgumentNullException here and skips
        /// parameters that are not valid for T.
        /// </summary>
        public Command(Action<T> execute) : base(o => execute(Cast(o))) { }
        public Command(Action<T> execute, Func<T, bool> canExecute) : base(o => execute(Cast(o)), o => canExecute(Cast(o))) { }
        static T Cast(object o) => o == null ? default(T) : (T)o;
    }

    public static class MessagingCenter
    {
        sealed class Subscription
        {
            public object Subscriber, Source;
            public string Message;
            public Type SenderType;
            public Delegate Callback;
        }

        /// <summary>
        /// Holds subscribers by strong reference, so a subscriber that never unsubscribes stays
        /// alive and keeps receiving messages. Xamarin.Forms holds them weakly.
        /// </summary>
        static readonly List<Subscription> s_subs = new List<Subscription>();

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            lock (s_subs) s_subs.Add(new Subscription { Subscriber = subscriber, Message = message, SenderType = typeof(TSender), Callback = callback, Source = source });
        }

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
        {
            lock (s_subs) s_subs.RemoveAll(s => s.Subscriber == subscriber && s.Message == message && s.SenderType == typeof(TSender));
        }

        public static void Send<TSender>(TSender sender, string message) where TSender : class
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));
            List<Subscription> targets;
            lock (s_subs) targets = s_subs.Where(s => s.Message == message && s.SenderType == typeof(TSender) && (s.Source == null || s.Source == sender)).ToList();
            foreach (Subscription s in targets)
            {
                bool live;
                lock (s_subs) live = s_subs.Contains(s);
                if (live) ((Action<TSender>)s.Callback)(sender);
            }
        }

        internal static void Clear() { lock (s_subs) s_subs.Clear(); }
    }

    public enum DependencyFetchTarget { GlobalInstance, NewInstance }

    public static class DependencyService
    {
        static readonly List<Type> s_types = new List<Type>();
        static readonly Dictionary<Type, Type> s_implementations = new Dictionary<Type, Type>();
        static readonly Dictionary<Type, object> s_instances = new Dictionary<Type, object>();

        public static void Register<T>() where T : class
        {
            lock (s_types) if (!s_types.Contains(typeof(T))) s_types.Add(typeof(T));
        }

        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            lock (s_types) { s_implementations[typeof(T)] = typeof(TImpl); s_instances.Remove(typeof(T)); }
        }

        /// <summary>
        /// Sees only types passed to Register, while Xamarin.Forms also scans assemblies for
        /// [assembly: Dependency] attributes.
        /// </summary>
        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            lock (s_types)
            {
                if (!s_implementations.TryGetValue(typeof(T), out Type impl))
                    impl = s_types.FirstOrDefault(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface);
                if (impl == null) return null;
                if (fetchTarget == DependencyFetchTarget.NewInstance) return (T)Activator.CreateInstance(impl);
                if (!s_instances.TryGetValue(typeof(T), out object instance)) s_instances[typeof(T)] = instance = Activator.CreateInstance(impl);
                return (T)instance;
            }
        }

        internal static void Clear()
        {
            lock (s_types) { s_types.Clear(); s_implementations.Clear(); s_instances.Clear(); }
        }
    }

    /// <summary>
    /// ScaleTo leaves the view's Scale unchanged, while in Xamarin.Forms the view ends at the
    /// target scale.
    /// </summary>
    public static class ViewExtensions
    {
        // No animation headlessly: done at once (false = not cancelled).
        public static Task<bool> ScaleTo(this VisualElement view, double scale, uint length = 250, Easing easing = null) => Task.FromResult(false);
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public interface IConfigPlatform { }
    public sealed class iOS : IConfigPlatform { }

    public interface IPlatformElementConfiguration<out TPlatform, out TElement> where TPlatform : IConfigPlatform where TElement : Element
    {
        TElement Element { get; }
    }

    internal sealed class PlatformElementConfiguration<TPlatform, TElement> : IPlatformElementConfiguration<TPlatform, TElement>
        where TPlatform : IConfigPlatform where TElement : Element
    {
        public PlatformElementConfiguration(TElement element) { Element = element; }
        public TElement Element { get; }
    }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    using FormsPage = Xamarin.Forms.Page;

    public enum UpdateMode { Immediately, WhenFinished }

    public static class Page
    {
        public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.Create("UseSafeArea", typeof(bool), typeof(Page), false);
        public static IPlatformElementConfiguration<iOS, FormsPage> SetUseSafeArea(this IPlatformElementConfiguration<iOS, FormsPage> config, bool value)
        {
            config.Element.SetValue(UseSafeAreaProperty, value);
            return config;
        }
    }

    public static class Picker
    {
        public static readonly BindableProperty UpdateModeProperty = BindableProperty.Create("UpdateMode", typeof(UpdateMode), typeof(Picker), UpdateMode.Immediately);
    }
}

namespace Xamarin.Forms.PlatformConfiguration.AndroidSpecific
{
    // The app imports this namespace without using anything from it.
    public static class TabbedPage { }
}
