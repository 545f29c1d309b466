using Xamarin.Forms;

namespace Lorveza.Com.THS.Views
{
  public partial class CliniciansDashBoardPage : TabbedPage
  {
    /// <summary>
    /// Builds a fresh row view per call, bound by property name to the item's IsSet, IsVisible and
    /// Name.
    /// </summary>
    object LoadDataTemplate()
    {
      var stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.Center, Padding = new Thickness(0) };
      CheckBox checkBox = new CheckBox { Color = Color.DodgerBlue };
      checkBox.Margin = new Thickness(6, 0, 0, 0);
      checkBox.SetBinding(CheckBox.IsCheckedProperty, "IsSet");
      // Disabled so the box only reflects the bound IsSet value; a tap cannot flip it and write
      // back to the entry.
      checkBox.IsEnabled = false;
      checkBox.SetBinding(CheckBox.IsVisibleProperty, "IsVisible");
      Label name = new Label();
      // Top margin of 6 nudges the text down to line up with the checkbox.
      name.Margin = new Thickness(0, 6, 0, 0);
      name.SetBinding(Label.TextProperty, "Name");
      stackLayout.Children.Add(checkBox);
      stackLayout.Children.Add(name);
      return stackLayout;
    }
  }
}
