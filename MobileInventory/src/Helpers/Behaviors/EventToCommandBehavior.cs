/*
 * Bridges a view event to an ICommand through reflection. Attaching looks up the event named
 * EventName on the view's runtime type, builds a delegate of that event's handler type that points
 * at OnEvent, and subscribes it. Detaching unsubscribes that same delegate. eventInfo and
 * eventHandler carry this state from attach to detach. When the event fires, OnEvent picks the
 * parameter and runs Command only if CanExecute allows it.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace MobileInventory.Helpers.Behaviors
{
    /// <summary>
    /// Runs Command when the view raises the event named EventName. The command gets
    /// CommandParameter, or the event's arguments when no parameter is set.
    /// </summary>
    public class EventToCommandBehavior : BehaviorBase<View>
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

        private Delegate eventHandler;
        private EventInfo eventInfo;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            // EventName must be set before the behavior is attached. An unknown name throws here,
            // before any handler is added.
            eventInfo = bindable.GetType().GetRuntimeEvent(EventName) ?? throw new ArgumentException($"EventToCommandBehavior: no event named '{EventName}'");
            // OnEvent's (object, object) signature binds to handler types such as
            // EventHandler<TextChangedEventArgs> through delegate contravariance, because their
            // parameters are reference types.
            eventHandler = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent)).CreateDelegate(eventInfo.EventHandlerType, this);
            eventInfo.AddEventHandler(bindable, eventHandler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            // If attaching threw, eventInfo was never assigned and is still null, so nothing is
            // removed.
            eventInfo?.RemoveEventHandler(bindable, eventHandler);
            base.OnDetachingFrom(bindable);
        }

        private void OnEvent(object sender, object eventArgs)
        {
            // Example: with no CommandParameter set, a TextChanged event passes its
            // TextChangedEventArgs to the command.
            var parameter = CommandParameter ?? eventArgs;
            // A null Command or a false CanExecute makes the event do nothing.
            if (Command?.CanExecute(parameter) == true)
                Command.Execute(parameter);
        }
    }
}
