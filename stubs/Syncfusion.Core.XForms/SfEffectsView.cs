// Stand-in for Syncfusion.XForms.EffectsView.SfEffectsView: a ContentView whose TouchUp and LongPressed commands and
// AnimationCompleted event fire when the device taps or long-presses it.
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.XForms.EffectsView
{
    [Flags]
    public enum SfEffects
    {
        None = 0,
        Ripple = 1,
        BoundedRipple = 2,
        Highlight = 4,
        Selection = 8,
        Scale = 16
    }

    public class SfEffectsView : ContentView
    {
        /// <summary>
        /// The effect properties only hold their values here: no ripple, highlight, selection or
        /// scale is ever drawn.
        /// </summary>
        public static readonly BindableProperty TouchDownEffectsProperty = BindableProperty.Create(nameof(TouchDownEffects), typeof(SfEffects), typeof(SfEffectsView), SfEffects.Ripple);
        public static readonly BindableProperty LongPressEffectsProperty = BindableProperty.Create(nameof(LongPressEffects), typeof(SfEffects), typeof(SfEffectsView), SfEffects.None);
        public static readonly BindableProperty TouchUpCommandProperty = BindableProperty.Create(nameof(TouchUpCommand), typeof(ICommand), typeof(SfEffectsView));
        public static readonly BindableProperty TouchUpCommandParameterProperty = BindableProperty.Create(nameof(TouchUpCommandParameter), typeof(object), typeof(SfEffectsView));
        public static readonly BindableProperty LongPressedCommandProperty = BindableProperty.Create(nameof(LongPressedCommand), typeof(ICommand), typeof(SfEffectsView));
        public static readonly BindableProperty LongPressedCommandParameterProperty = BindableProperty.Create(nameof(LongPressedCommandParameter), typeof(object), typeof(SfEffectsView));
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(SfEffectsView), false);
        public static readonly BindableProperty RippleAnimationDurationProperty = BindableProperty.Create(nameof(RippleAnimationDuration), typeof(double), typeof(SfEffectsView), 0d);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(Thickness), typeof(SfEffectsView), default(Thickness));

        public event EventHandler AnimationCompleted;

        public SfEffects TouchDownEffects { get => (SfEffects)GetValue(TouchDownEffectsProperty); set => SetValue(TouchDownEffectsProperty, value); }
        public SfEffects LongPressEffects { get => (SfEffects)GetValue(LongPressEffectsProperty); set => SetValue(LongPressEffectsProperty, value); }
        public ICommand TouchUpCommand { get => (ICommand)GetValue(TouchUpCommandProperty); set => SetValue(TouchUpCommandProperty, value); }
        public object TouchUpCommandParameter { get => GetValue(TouchUpCommandParameterProperty); set => SetValue(TouchUpCommandParameterProperty, value); }
        public ICommand LongPressedCommand { get => (ICommand)GetValue(LongPressedCommandProperty); set => SetValue(LongPressedCommandProperty, value); }
        public object LongPressedCommandParameter { get => GetValue(LongPressedCommandParameterProperty); set => SetValue(LongPressedCommandParameterProperty, value); }
        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }
        public double RippleAnimationDuration { get => (double)GetValue(RippleAnimationDurationProperty); set => SetValue(RippleAnimationDurationProperty, value); }
        public Thickness CornerRadius { get => (Thickness)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }

        /// <summary>The device's tap: the touch-up command runs, then the effect's animation completes.</summary>
        public void SendTapped()
        {
            if (TouchUpCommand?.CanExecute(TouchUpCommandParameter) == true)
                TouchUpCommand.Execute(TouchUpCommandParameter);
            // With nothing drawn, AnimationCompleted is raised as soon as the command has run,
            // where SfEffectsView raises it when its animation ends.
            AnimationCompleted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The device's long press, ended by the finger lifting (the touch-up).</summary>
        public void SendLongPressed()
        {
            if (LongPressedCommand?.CanExecute(LongPressedCommandParameter) == true)
                LongPressedCommand.Execute(LongPressedCommandParameter);
            if (TouchUpCommand?.CanExecute(TouchUpCommandParameter) == true)
                TouchUpCommand.Execute(TouchUpCommandParameter);
        }
    }
}
