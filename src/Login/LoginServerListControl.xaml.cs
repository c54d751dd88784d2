/*
 * Shows the saved login servers in a popup list and reports the clicked one through a
 * DelegateInsertServer callback. The constructor fills the list once from LocalManager, and
 * SetLoginServerList can be called again to rebuild it. On selection, the list index is looked up
 * in a newly fetched GetLoginServerList result, so the view's order must match the stored order. A
 * selection, Cancel or a background click hides the control and clears the selection.
 */
using MailBiz.Manager.Util;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MailBiz.Login
{
    /// <summary>
    /// LoginServerListControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LoginServerListControl : UserControl
    {
        private DelegateInsertServer _delegateInsertServer;

        public LoginServerListControl()
        {
            InitializeComponent();

            serverListView.Cursor = Cursors.Hand;
            cancelButton.Cursor = Cursors.Hand;

            background.MouseDown += Background_MouseDown;

            cancelButton.Click += CancelButton_Click;

            serverListView.SelectionChanged += ServerListView_SelectionChanged;

            serverListTitle.Content = Properties.Resources.RESOURCE_LOGIN_SERVER_INFORMATION;
            cancelButton.Content = Properties.Resources.RESOURCE_CANCEL;

            SetLoginServerList();

            LocalManager localManager = LocalManager.GetInstance();
            FontFamily = localManager.GetFont();
        }

        public void SetDelegateInsertServer(DelegateInsertServer delegateInsertServer)
        {
            _delegateInsertServer = delegateInsertServer;
        }

        private void ServerListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index is used against a newly fetched list, so it is only correct if the view
            // was built from the same order. The bounds check covers -1 and a list that has since
            // shrunk.
            int selectedIndex = serverListView.SelectedIndex;

            LocalManager localManager = LocalManager.GetInstance();
            List<LoginServerInforamtion> serverList = localManager.GetLoginServerList();
            if (selectedIndex >= 0 && selectedIndex < serverList.Count)
            {
                LoginServerInforamtion serverInformation = serverList[selectedIndex];
                _delegateInsertServer?.Invoke(serverInformation);
            }
            // UnselectAll in HiddenControl raises SelectionChanged again with index -1. That
            // second pass fails the bounds check, invokes nothing, and just hides again.
            HiddenControl();
        }

        public void SetLoginServerList()
        {
            LocalManager localManager = LocalManager.GetInstance();
            List<LoginServerInforamtion> serverList = localManager.GetLoginServerList();
            // A null list is treated as empty, so the view ends up cleared.
            if (serverList == null)
            {
                serverList = new List<LoginServerInforamtion>();
            }

            serverListView.Items.Clear();

            foreach (LoginServerInforamtion server in serverList)
            {
                // Each server becomes its own LoginServerListViewItem control, added in list order
                // so that view indexes match list indexes.
                serverListView.Items.Add(new LoginServerListViewItem(server.name, server.address));
            }
            serverListView.Items.Refresh();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            HiddenControl();
        }

        private void Background_MouseDown(object sender, MouseButtonEventArgs e)
        {
            HiddenControl();
        }

        private void HiddenControl()
        {
            serverListView.UnselectAll();
            Visibility = Visibility.Hidden;
        }
    }
}
