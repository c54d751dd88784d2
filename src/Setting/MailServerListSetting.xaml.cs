/*
 * Settings page that lists the mail servers held by LocalManager, each shown as a type label and
 * an address, and goes back to the previous page when OK is pressed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;

namespace MailBiz.Setting
{
    /// <summary>
    /// MailServerListSetting.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MailServerListSetting : Page
    {
        private List<Manager.Util.MailServerInformation> _servers;
        public MailServerListSetting()
        {
            InitializeComponent();

            Manager.Util.LocalManager localManager = Manager.Util.LocalManager.GetInstance();

            List<MailServerBindingClass> items = new List<MailServerBindingClass>();
            // If the list is null, the view is bound to an empty list.
            _servers = localManager.GetMailServerList();
            if (_servers != null)
            {
                foreach (Manager.Util.MailServerInformation serverInformation in _servers)
                {
                    items.Add(new MailServerBindingClass(serverInformation.GetServerType(), serverInformation.GetServer()));
                }
            }
            mailserverListView.ItemsSource = items;

            okButton.Content = Properties.Resources.RESOURCE_OK;
            okButton.Click += OkButton_Click;
            okButton.Cursor = Cursors.Hand;

            logoImage.Source = Manager.Util.UtilManager.GetBitmapImage("mailbiz2_logo_setting.png", "/Images/");

            FontFamily = localManager.GetFont();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Goes back in the page history, so this page must have been reached by navigation, as
            // Setting does.
            NavigationService.GoBack();
        }
    }

    public class MailServerBindingClass
    {
        public string serverType { get; set; }
        public string server { get; set; }

        /// <summary>
        /// Only the type "in" gets the incoming label, and every other value gets the outgoing
        /// label. A null type throws, because CompareTo is called on it.
        /// </summary>
        public MailServerBindingClass(string type, string server)
        {
            if (type.CompareTo("in") == 0)
            {
                serverType = Properties.Resources.RESOURCE_MAIL_SERVER_IN;
            }
            else
            {
                serverType = Properties.Resources.RESOURCE_MAIL_SERVER_OUT;
            }
            this.server = server;
        }
    }
}
