// Stand-in for Syncfusion.XForms.Buttons.SfRadioButton and SfRadioGroupKey: checking one radio button unchecks
// the others of its group.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SfRadioGroupKey
    {
        internal readonly List<WeakReference<SfRadioButton>> Buttons = new List<WeakReference<SfRadioButton>>();
    }

    public class SfRadioButton : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SfRadioButton));
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool?), typeof(SfRadioButton), false, BindingMode.TwoWay, propertyChanged: OnIsCheckedChanged);
        public static readonly BindableProperty GroupKeyProperty = BindableProperty.Create(nameof(GroupKey), typeof(SfRadioGroupKey), typeof(SfRadioButton), propertyChanged: OnGroupKeyChanged);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public SfRadioGroupKey GroupKey { get => (SfRadioGroupKey)GetValue(GroupKeyProperty); set => SetValue(GroupKeyProperty, value); }
        /// <summary>
        /// TextColor and FontSize are plain properties here and cannot take a binding, where
        /// SfRadioButton makes them bindable.
        /// </summary>
        public Color TextColor { get; set; }
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get; set; }

        private static void OnGroupKeyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (newValue as SfRadioGroupKey)?.Buttons.Add(new WeakReference<SfRadioButton>((SfRadioButton)bindable));
        }

        private static void OnIsCheckedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var button = (SfRadioButton)bindable;
            if (!((bool?)newValue ?? false) || button.GroupKey == null)
                return;
            foreach (var reference in button.GroupKey.Buttons)
                if (reference.TryGetTarget(out var other) && other != button)
                    other.IsChecked = false;
        }
    }
}
