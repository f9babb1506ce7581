/*
 * Pairs a field name with an integer order value; the class holds data only.
 */
using Syncfusion.SfListView.XForms;
using SQLite;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace MobileInventory.Views
{
    public class ItemFieldOrder
    {
        public string FieldName {get;set;}
        public int Order {get;set;}
    }
}
