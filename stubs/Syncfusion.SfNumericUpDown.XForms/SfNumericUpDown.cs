// Stand-in for Syncfusion.SfNumericUpDown.XForms.SfNumericUpDown: a view holding a number that the device types.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfNumericUpDown.XForms
{
    public enum SpinButtonAlignment { Right, Left, Both }

    public enum Parsers { Double, Decimal }

    /// <summary>
    /// No spin buttons or text entry exist here; the number changes only through Value.
    /// </summary>
    public class SfNumericUpDown : View
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(object), typeof(SfNumericUpDown), 0d, BindingMode.TwoWay);

        public event EventHandler Completed;

        public object Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public SpinButtonAlignment SpinButtonAlignment { get; set; }
        public Parsers ParsingMode { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public bool SelectAllOnFocus { get; set; }

        /// <summary>The device's return key after typing.</summary>
        public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
    }
}
