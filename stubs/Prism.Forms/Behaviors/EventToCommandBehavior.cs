// Stand-in for Prism.Behaviors.EventToCommandBehavior (Prism.Forms), written for MelroNex: the
// views set EventName and Command (e.g. a search bar's TextChanged to FiltroCommand).
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Prism.Behaviors
{
    /// <summary>
    /// Runs Command, with the event args as parameter, whenever the named event of the element
    /// it is attached to fires. It takes the element's BindingContext, so {Binding} reaches the
    /// view model.
    /// </summary>
    public class EventToCommandBehavior : Behavior<VisualElement>
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        private VisualElement _associatedObject;

        private EventInfo _eventInfo;

        private Delegate _handler;

        public string EventName { get; set; }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            _associatedObject = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnBindingContextChanged;

            _eventInfo = bindable.GetType().GetRuntimeEvent(EventName)
                ?? throw new ArgumentException($"{bindable.GetType().Name} has no event '{EventName}'.");
            var method = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEventRaised));
            _handler = method.CreateDelegate(_eventInfo.EventHandlerType, this);
            _eventInfo.AddEventHandler(bindable, _handler);
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            _eventInfo?.RemoveEventHandler(bindable, _handler);
            bindable.BindingContextChanged -= OnBindingContextChanged;
            _associatedObject = null;
            BindingContext = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = _associatedObject?.BindingContext;
        }

        private void OnEventRaised(object sender, EventArgs eventArgs)
        {
            var command = Command;
            if (command != null && command.CanExecute(eventArgs))
            {
                command.Execute(eventArgs);
            }
        }
    }
}
