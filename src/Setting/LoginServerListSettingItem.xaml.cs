/*
 * Shows one login server as a row with a name and an address. A disabled row is drawn in the
 * login-server colour, and SetSelect switches both labels between a highlight colour and the
 * default colour. GetName and GetAddress return the values the row was built with.
 */
using System.Windows;
using System.Windows.Controls;

namespace MailBiz.Setting
{
    /// <summary>
    /// LoginServerListSettingItem.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LoginServerListSettingItem : UserControl
    {
        private bool _isSelected;
        private string _name;
        private string _address;

        /// <summary>
        /// When enable is false, the row is disabled and drawn in the login-server colour. A new
        /// row always starts unselected.
        /// </summary>
        public LoginServerListSettingItem(string name, string address, bool enable = true)
        {
            InitializeComponent();
            nameLabel.Content = name;
            addressLabel.Content = address;
            this.IsEnabled = enable;
            SetLoginServer(!enable);

            _name = name;
            _address = address;
            _isSelected = false;
            this.Background = Manager.Util.UtilManager.GetSolidColorBrushFromHex("#FFFFFFFF");
        }

        private void SetLoginServer(bool isLoginServer)
        {
            if (isLoginServer)
            {
                nameLabel.Foreground = Manager.Util.UtilManager.GetSolidColorBrushFromHex("#FFAAA5A5");
                addressLabel.Foreground = Manager.Util.UtilManager.GetSolidColorBrushFromHex("#FFAAA5A5");
            }
            else
            {
                nameLabel.Foreground = Manager.Util.UtilManager.GetSolidColorBrushFromHex("#444444");
                addressLabel.Foreground = Manager.Util.UtilManager.GetSolidColorBrushFromHex("#444444");
            }
        }

        public string GetName()
        {
            return _name;
        }

        public string GetAddress()
        {
            return _address;
        }

        /// <summary>
        /// Deselecting returns both labels to the default colour, even on a row drawn in the
        /// login-server colour, because SetSelect does not check that state.
        /// </summary>
        public void SetSelect(bool isSelect)
        {
            _isSelected = isSelect;
            if (_isSelected)
            {
                nameLabel.Foreground = Manager.Util.UtilManager.GetSolidColorBrushFromHex("#FFFF4444");
                addressLabel.Foreground = Manager.Util.UtilManager.GetSolidColorBrushFromHex("#FFFF4444");
            }
            else
            {
                nameLabel.Foreground = Manager.Util.UtilManager.GetSolidColorBrushFromHex("#444444");
                addressLabel.Foreground = Manager.Util.UtilManager.GetSolidColorBrushFromHex("#444444");
            }
        }
    }
}
