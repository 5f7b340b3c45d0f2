// Stand-in for Telerik's RadImageEditorToolbar and its items: a row of Buttons. A
// CommandToolbarItem raises Tapped; the transforms item is disabled (no image renderer here).
using System;
using Xamarin.Forms;

namespace Telerik.XamarinForms.ImageEditor
{
    public class RadImageEditorToolbar : StackLayout
    {
        public RadImageEditorToolbar()
        {
            Orientation = StackOrientation.Horizontal;
        }

        public RadImageEditor ImageEditor { get; set; }

        public bool AutoGenerateItems { get; set; }

        public bool IsMultiLine { get; set; }
    }

    public class CommandToolbarItem : Button
    {
        public CommandToolbarItem()
        {
            Clicked += (s, e) => Tapped?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler Tapped;
    }

    public class TransformsToolbarItem : Button
    {
        public TransformsToolbarItem()
        {
            Text = "Transforms";
            IsEnabled = false;
        }
    }
}
