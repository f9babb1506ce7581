// Stand-in for Xamarin.CommunityToolkit's Expander: while expanded it shows the content made from its template.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public class Expander : ContentView
    {
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((Expander)bindable).Arrange());

        private DataTemplate contentTemplate;

        public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }
        /// <summary>
        /// Stored only: the stub swaps content at once, without the toolkit's expand and collapse
        /// animations.
        /// </summary>
        public uint ExpandAnimationLength { get; set; }
        public uint CollapseAnimationLength { get; set; }

        public DataTemplate ContentTemplate
        {
            get => contentTemplate;
            set { contentTemplate = value; Arrange(); }
        }

        private void Arrange() => Content = IsExpanded ? contentTemplate?.CreateContent() as View : null;
    }
}
