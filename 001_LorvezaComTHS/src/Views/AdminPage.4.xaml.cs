namespace Lorveza.Com.THS.Views {
	using Models;
	using Lorveza.Com.THS.Services;
	using Lorveza.Com.THS.ViewModels;
	using System;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AdminPage : TabbedPage {

		public void ContextMenu_Clicked(object sender, System.EventArgs e) {
			var mi = (MenuItem)sender;
			var member = mi.CommandParameter as Member;

			// Dispatch relies on the menu item's display text matching these literals exactly;
			// renaming the XAML text silently falls through to default.
			switch (mi.Text) {
				case "location":
					var memberDetailService = (IMemberDetailService)App.ServiceProvider.GetService(typeof(IMemberDetailService));
					// CommandParameter may not be a Member, so the cast can yield null and the
					// service is left untouched.
					if (member != null) {
						memberDetailService.SetMember(member);
					}
					break;
				case "edit":
					break;
				case "delete":
					break;
				default:
					break;
			}
		}
	}
}
