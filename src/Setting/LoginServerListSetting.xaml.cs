/*
 * Lists the saved sign-in servers from LocalManager and deletes them one at a time.
 * SetLoginServerList rebuilds the whole list on load and after each delete, disabling the entry
 * whose address equals the last signed-in server's. A delete removes the server from LocalManager,
 * rebuilds the list, then reports that one server through the delegate set by
 * SetDelegateDeletedServers.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MailBiz.Manager.Util;

namespace MailBiz.Setting
{
    /// <summary>
    /// LoginServerListSetting.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LoginServerListSetting : Page
    {
        private DelegateDeletedServers _delegateDeletedServers;
        /// <summary>
        /// The highlighted item; the selection handler turns off its highlight before moving it to
        /// the new selection.
        /// </summary>
        private LoginServerListSettingItem _selectedItem;

        public LoginServerListSetting()
        {
            InitializeComponent();

            titleLabel.Content = Properties.Resources.RESOURCE_LOGIN_SERVER_INFORMATION;
            deleteButton.Content = Properties.Resources.RESOURCE_DELETE;
            okButton.Content = Properties.Resources.RESOURCE_OK;

            serverListView.Cursor = Cursors.Hand;
            deleteButton.Cursor = Cursors.Hand;
            okButton.Cursor = Cursors.Hand;

            serverListView.SelectionChanged += ServerListView_SelectionChanged;
            deleteButton.Click += DeleteButton_Click;
            okButton.Click += OkButton_Click;

            SetLoginServerList();

            FontFamily = LocalManager.GetInstance().GetFont();
        }

        public void SetDelegateDeletedServers(DelegateDeletedServers delegateDeletedServers)
        {
            _delegateDeletedServers = delegateDeletedServers;
        }

        /// <summary>
        /// The server in use (the last one signed in to) is shown greyed out, so it can't be deleted.
        /// </summary>
        private void SetLoginServerList()
        {
            LocalManager localManager = LocalManager.GetInstance();
            LoginServerInforamtion loginServer = localManager.GetLastLoginServerInformation();

            // Reset before the rebuild, since the old items are dropped and a reference held to
            // one of them would be stale.
            _selectedItem = null;
            serverListView.Items.Clear();

            foreach (LoginServerInforamtion server in localManager.GetLoginServerList())
            {
                // With no last server every entry is enabled; otherwise, with a last server at
                // address A, an entry at A is disabled and one at B is enabled.
                bool enable = loginServer == null || server.address.CompareTo(loginServer.address) != 0;
                serverListView.Items.Add(new LoginServerListSettingItem(server.name, server.address, enable));
            }
        }

        private void ServerListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _selectedItem?.SetSelect(false);
            _selectedItem = serverListView.SelectedItem as LoginServerListSettingItem;
            _selectedItem?.SetSelect(true);
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedItem != null)
            {
                // A new object is built from the item's name and address rather than taken from
                // LocalManager's list, and the delegate gets it wrapped in a one-entry list.
                LoginServerInforamtion server = new LoginServerInforamtion(_selectedItem.GetName(), _selectedItem.GetAddress());
                LocalManager.GetInstance().DeleteLoginServerInformation(server);
                SetLoginServerList();

                _delegateDeletedServers?.Invoke(new List<LoginServerInforamtion> { server });
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
    }
}
