using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#nullable disable
namespace MobileInventory.Views
{
    [XamlFilePath("Views\\ConfigurationSQLQueryPage.xaml")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigurationSQLQueryPage : ContentPage
    {
    }
}
