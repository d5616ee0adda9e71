/*
 * Finds the event named by EventName on the attached view's runtime type and hooks OnEvent to it
 * with a delegate built by reflection. Raising that event then runs Command whenever CanExecute
 * allows. The behavior takes the view's BindingContext on attach and again on every change, so a
 * Command binding resolves against the page's view model. Detaching removes both handlers.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZENVIVIO.RetailPDA.Behaviours
{
    // runs a command when the control raises the named event (e.g. an entry's Completed)
    public class EventToCommandBehavior : Behavior<View>
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create("EventName", typeof(string), typeof(EventToCommandBehavior), null);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(EventToCommandBehavior), null);

        private View associatedObject;
        private EventInfo eventInfo;
        private Delegate eventHandler;

        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            associatedObject = bindable;
            bindable.BindingContextChanged += OnBindingContextChanged;
            BindingContext = bindable.BindingContext;
            // EventName is read only here, so it must be set before attaching, and later changes
            // have no effect. An unknown name throws instead of doing nothing.
            eventInfo = bindable.GetType().GetRuntimeEvent(EventName);
            if (eventInfo == null)
                throw new ArgumentException("EventToCommandBehavior: no event " + EventName + " on " + bindable.GetType().Name);
            // OnEvent takes (object, EventArgs), so it binds to any handler whose arguments derive
            // from EventArgs, e.g. Completed or TextChanged. GetDeclaredMethod finds it even
            // though it is private.
            eventHandler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent)));
            eventInfo.AddEventHandler(bindable, eventHandler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            eventInfo?.RemoveEventHandler(bindable, eventHandler);
            bindable.BindingContextChanged -= OnBindingContextChanged;
            associatedObject = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = associatedObject.BindingContext;
        }

        private void OnEvent(object sender, EventArgs eventArgs)
        {
            // The event's arguments are dropped; both CanExecute and Execute are always given
            // null.
            if (Command != null && Command.CanExecute(null))
                Command.Execute(null);
        }
    }
}
