/*
 * Shows one server's name and address as a list row with a hover effect. Entering the grid swaps
 * in the ic_setting_server.png icon and darker label colors. Leaving restores the off icon and
 * lighter colors.
 */
using MailBiz.Manager.Util;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;

namespace MailBiz.Login
{
    /// <summary>
    /// LoginServerListViewItem.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LoginServerListViewItem : UserControl
    {
        public LoginServerListViewItem(string name, string address)
        {
            InitializeComponent();

            nameLabel.Content = name;
            addressLabel.Content = address;

            serverGrid.MouseEnter += ServerGrid_MouseEnter;
            serverGrid.MouseLeave += ServerGrid_MouseLeave;
        }

        private void ServerGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            // This icon and these colors are the resting look. The Enter and Leave handlers must
            // stay paired so the row returns to it after every hover.
            serverImage.Source = UtilManager.GetBitmapImage("ic_setting_server_off.png", "/Images/");
            nameLabel.Foreground = UtilManager.GetSolidColorBrushFromHex("#444444");
            addressLabel.Foreground = UtilManager.GetSolidColorBrushFromHex("#666666");
        }

        private void ServerGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            serverImage.Source = UtilManager.GetBitmapImage("ic_setting_server.png", "/Images/");
            nameLabel.Foreground = UtilManager.GetSolidColorBrushFromHex("#000000");
            addressLabel.Foreground = UtilManager.GetSolidColorBrushFromHex("#444444");
        }
    }
}
