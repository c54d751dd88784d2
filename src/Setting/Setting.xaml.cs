/*
 * Main settings page. A three-entry menu opens the environment, login-server and mail-server
 * pages, and the header shows the user name and email from LocalManager. The logout, tunnelling
 * and deleted-servers callbacks are set from outside. The page runs the logout callback itself and
 * hands the other two to the child pages it creates, so they must be set before a menu entry is
 * chosen.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace MailBiz.Setting
{
    /// <summary>
    /// Setting.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class Setting : Page
    {
        private DelegateLogout _delegateLogout;
        private DelegateUseTunnering _delegateUseTunnering;
        private DelegateDeletedServers _delegateDeletedServers;
        

        public Setting()
        {
            InitializeComponent();

            Manager.Util.LocalManager localManager = Manager.Util.LocalManager.GetInstance();

            // The order of these entries fixes the indexes 0 to 2 that
            // SettingListView_SelectionChanged switches on.
            List<SettingMenuListBindingClass> items = new List<SettingMenuListBindingClass>();
            items.Add(new SettingMenuListBindingClass(Properties.Resources.RESOURCE_SETTING, "ic_setting.png"));
            items.Add(new SettingMenuListBindingClass(Properties.Resources.RESOURCE_LOGIN_SERVER_INFORMATION, "ic_setting_server.png"));
            items.Add(new SettingMenuListBindingClass(Properties.Resources.RESOURCE_MAIL_SERVER_LIST, "ic_setting_info.png"));

            settingListView.ItemsSource = items;
            settingListView.Cursor = Cursors.Hand;

            logoImage.Source = Manager.Util.UtilManager.GetBitmapImage("mailbiz2_logo_setting.png", "/Images/");
            userImage.Source = Manager.Util.UtilManager.GetBitmapImage("img_user.png", "/Images/");
            FontFamily = localManager.GetFont();

            settingListView.SelectionChanged += SettingListView_SelectionChanged;
            logoutButton.Click += LogoutButton_Click;

            logoutButton.Content = Properties.Resources.RESOURCE_LOGOUT;

            userNameLabel.Content = localManager.GetUserName();
            userEmailLabel.Content = localManager.GetUserEmail();

            seperator4.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Opens the page for the chosen entry, then clears the selection so the same entry can be
        /// picked again. Clearing raises this event again with index -1, which matches no case.
        /// </summary>
        private void SettingListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListView listView = sender as ListView;
            if (listView != null)
            {
                switch (listView.SelectedIndex)
                {
                    case 0:
                        EnvironmentSetting();
                        break;
                    case 1:
                        LoginServerListInformation();
                        break;
                    case 2:
                        MailServerInformation();
                        break;
                }

                settingListView.UnselectAll();
            }
        }

        public void SetDelegateUseTunnering(DelegateUseTunnering delegateUseTunnering)
        {
            _delegateUseTunnering = delegateUseTunnering;
        }

        private void LogoutButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when no logout callback has been set.
            if (_delegateLogout != null)
            {
                _delegateLogout();
            }
        }

        public void SetDelegateLogout(DelegateLogout logout)
        {
            _delegateLogout = logout;
        }

        public void SetDelegateDeletedServers(DelegateDeletedServers delegateDeletedServers)
        {
            _delegateDeletedServers = delegateDeletedServers;
        }

        private void EnvironmentSetting()
        {
            EnvironmentSetting environmentSetting = new EnvironmentSetting();
            // The callback is read when the page is created, so it must be set before this point.
            environmentSetting.SetDelegateUseTunnering(_delegateUseTunnering);
            NavigationService.Navigate(environmentSetting);
        }

        private void MailServerInformation()
        {
            MailServerListSetting mailServerListSetting = new MailServerListSetting();
            NavigationService.Navigate(mailServerListSetting);
        }

        private void LoginServerListInformation()
        {
            LoginServerListSetting loginServerListSetting = new LoginServerListSetting();
            // The callback is read when the page is created, so it must be set before this point.
            loginServerListSetting.SetDelegateDeletedServers(_delegateDeletedServers);
            NavigationService.Navigate(loginServerListSetting);
        }
    }

    /// <summary>
    /// Menu row that holds its label and icon. The icon is loaded from the Images folder when the
    /// row is built.
    /// </summary>
    public class SettingMenuListBindingClass
    {
        public string menuName { get; set; }
        public System.Windows.Media.Imaging.BitmapImage image { get; set; }

        public SettingMenuListBindingClass(string menu, string imageName)
        {
            menuName = menu;
            image = Manager.Util.UtilManager.GetBitmapImage(imageName, "/Images/");
        }
    }
}
