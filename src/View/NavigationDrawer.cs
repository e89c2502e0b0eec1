/*
 * Watches the menu's SelectedPage. On each change it either sends the "Logout" message or replaces
 * Detail with a fresh page, and then closes the drawer.
 */
using Xamarin.Forms;

using Welritec.SCMS.Apps.ViewModel;

namespace Welritec.SCMS.Apps.View
{
    /// <summary>
    /// The signed-in main page: the menu, and the chosen page in the detail NavigationPage.
    /// </summary>
    public class NavigationDrawer : FlyoutPage
    {
        public NavigationDrawer()
        {
            var menu = new NavigationDrawerMaster();
            Flyout = menu;
            Detail = new NavigationPage(new SearchVoterView());
            menu.ViewModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(NavigationDrawerMasterViewModel.SelectedPage))
                    Open(menu.ViewModel.SelectedPage);
            };
        }

        void Open(NavigationDrawerMenuItem item)
        {
            if (item == null)
                return;
            // Id 0 is the logout entry; App handles the message.
            if (item.Id == 0)
                MessagingCenter.Send<object>(this, "Logout");
            else
                Detail = new NavigationPage((Page)System.Activator.CreateInstance(item.TargetType));
            IsPresented = false;
        }
    }
}
