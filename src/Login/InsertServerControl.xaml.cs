/*
 * Collects a server name and address in a popup, checks them, and passes the result to a
 * registered DelegateInsertServer callback. The constructor sets up localized labels, a
 * 20-character name limit, Enter and Tab handling, and closing the popup by clicking the
 * background. OkButton_Click tidies both texts. It rejects an empty name, an empty address, or an
 * address that fails both the domain check and the IPv4 check; otherwise it invokes the callback
 * and hides. Cancel, background click and success all end in HiddenControl, which clears both
 * boxes.
 */
using MailBiz.JS;
using MailBiz.Manager.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Net;
using System.Text.RegularExpressions;
using System.Linq;
using MailBiz.Properties;
using MessageBoxImage = MailBiz.JS.MessageBoxImage;

namespace MailBiz.Login
{
    /// <summary>
    /// InsertServerControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class InsertServerControl : UserControl
    {
        /// <summary>
        /// Set through SetDelegateInsertServer. OkButton_Click skips the call when it is null, so
        /// the popup still closes without one.
        /// </summary>
        private DelegateInsertServer _delegateInsertServer;
        public InsertServerControl()
        {
            InitializeComponent();

            insertServerTitle.Content = Properties.Resources.RESOURCE_LOGIN_SERVER_INFORMATION_INSERT;
            okButton.Content = Properties.Resources.RESOURCE_OK;
            cancelButton.Content = Properties.Resources.RESOURCE_CANCEL;
            nameTextBox.Tag = Properties.Resources.RESOURCE_LOGIN_SERVER_NAME;
            addressTextBox.Tag = Properties.Resources.RESOURCE_LOGIN_SERVER_ADDRESS;

            okButton.Cursor = Cursors.Hand;
            cancelButton.Cursor = Cursors.Hand;

            okButton.Click += OkButton_Click;
            cancelButton.Click += CancelButton_Click;

            // MaxLength does not limit text assigned in code, so NameTextBox_TextChanged enforces
            // the same limit.
            nameTextBox.MaxLength = 20;
            nameTextBox.TextChanged += NameTextBox_TextChanged;

            nameTextBox.KeyDown += InputBox_KeyDown;
            addressTextBox.KeyDown += InputBox_KeyDown;

            nameTextBox.GotFocus += InputBox_GotFocus;
            addressTextBox.GotFocus += InputBox_GotFocus;

            background.MouseDown += InsertServerPopupGrid_MouseDown;
        }

        private void NameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox nameTextBox = (TextBox)sender;
            // Assigning Text here raises TextChanged again, but the shortened text is within the
            // limit, so this runs only once more. Example: 23 characters are cut to the first 20,
            // the caret moves to 20, and a warning is shown.
            if (nameTextBox.Text.Length > nameTextBox.MaxLength)
            {
                nameTextBox.Text = nameTextBox.Text.Substring(0, nameTextBox.MaxLength);
                nameTextBox.SelectionStart = nameTextBox.MaxLength;
                JSMessageBox.Show(Properties.Resources.RESOURCE_SERVER_NAME_LIMIT_MESSAGE, MessageBoxImage.Warning);
            }
        }

        public void SetDelegateInsertServer(DelegateInsertServer delegateInsertServer)
        {
            _delegateInsertServer = delegateInsertServer;
        }

        /// <summary>
        /// Enter submits only when both boxes have text. Otherwise it focuses the first empty box,
        /// checking the name box first.
        /// </summary>
        private void InputBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (nameTextBox.Text.Length == 0)
                {
                    nameTextBox.Focus();
                }
                else if (addressTextBox.Text.Length == 0)
                {
                    addressTextBox.Focus();
                }
                else
                {
                    // Passes null event args, which OkButton_Click never reads.
                    OkButton_Click(sender, null);
                }
            }
            else if (e.Key == Key.Tab)
            {
                // Marking Tab as handled stops the default focus movement, so Tab only moves
                // between the two boxes.
                if (sender.Equals(nameTextBox))
                {
                    addressTextBox.Focus();
                }
                else if (sender.Equals(addressTextBox))
                {
                    nameTextBox.Focus();
                }
                e.Handled = true;
            }
        }

        private void InputBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                // Puts the caret after the existing text instead of selecting it.
                textBox.Select(textBox.Text.Length, 0);
            }
        }

        /// <summary>
        /// A click on the background discards the input, just as Cancel does.
        /// </summary>
        private void InsertServerPopupGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            HiddenControl();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            HiddenControl();
        }

        private bool CheckURL(string url)
        {
            return IsValidDomain(url) || IsValidIPAddress(url);
        }

        private bool IsValidIPAddress(string ipAddress)
        {
            // IPAddress.TryParse also accepts short forms such as "10.1", read as 10.0.0.1. The
            // address family, byte count and a period count of exactly 3 on the typed text are
            // checked so that only full dotted-quad input is accepted.
            if (IPAddress.TryParse(ipAddress, out IPAddress ip))
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    byte[] ipBytes = ip.GetAddressBytes();
                    if (ipBytes.Length == 4)
                    {
                        int periodCount = CountOccurrences(ipAddress, '.');
                        // 온점의 개수가 3이 아니거나, 숫자만 있을 경우는 IP 주소로 산정하지 않음
                        if (periodCount == 3 && !IsNumericOnly(ipAddress))
                        {
                            if (IsValidIPv4Components(ipBytes))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        private bool IsNumericOnly(string str)
        {
            foreach (char c in str)
            {
                if (!char.IsDigit(c)) // 문자열에 숫자가 아닌 문자가 포함된 경우
                {
                    return false;
                }
            }
            return true;
        }

        private int CountOccurrences(string haystack, char needle)
        {
            int count = 0;
            int index = haystack.IndexOf(needle);
            while (index != -1)
            {
                count++;
                index = haystack.IndexOf(needle, index + 1);
            }
            return count;
        }

        private bool IsValidIPv4Components(byte[] bytes)
        {
            foreach (byte b in bytes)
            {
                if (b > 255)
                {
                    return false;
                }
            }
            return true;
        }

        private bool IsValidDomain(string domain)
        {
            // Needs at least one label of letters, digits or hyphens ending in a dot, then a final
            // label of 2 to 6 letters. A port, path, scheme or underscore is not allowed, so
            // "host:8080" is rejected.
            string pattern = @"^(www\.)?([a-zA-Z0-9-]+\.){1,}[a-zA-Z]{2,6}$";
            Regex regex = new Regex(pattern);
            return regex.IsMatch(domain);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            string serverName = UtilManager.ConvertString(nameTextBox.Text);
            string serverAddress = UtilManager.ConvertString(addressTextBox.Text);
            // The name is trimmed only at its ends, but every space in the address is removed,
            // including inner ones. For example, " my host.net " becomes "myhost.net".
            serverName = serverName.Trim();
            serverAddress = serverAddress.Replace(" ", "");

            // Writes the tidied values back, so after a failed check the user sees the text that
            // was tested.
            nameTextBox.Text = serverName;
            addressTextBox.Text = serverAddress;

            // Checks stop at the first failure, which shows a warning and focuses the box at fault
            // while the popup stays open.
            if (serverName.Length == 0)
            {
                JSMessageBox.Show(Properties.Resources.RESOURCE_LOGIN_SERVER_NAME_INSERT_MESSAGE, MessageBoxImage.Warning);
                nameTextBox.Focus();
            }
            else if (serverAddress.Length == 0)
            {
                JSMessageBox.Show(Properties.Resources.RESOURCE_LOGIN_SERVER_ADDRESS_INSERT_MESSAGE, MessageBoxImage.Warning);
                addressTextBox.Focus();
            }
            else if (CheckURL(serverAddress) == false)
            {
                JSMessageBox.Show(Properties.Resources.RESOURCE_LOGIN_SERVER_ADDRESS_URL_FORMAT_FAILED_MESSAGE, MessageBoxImage.Warning);
                addressTextBox.Focus();
            }
            else
            {
                // The callback gets the local strings, so clearing the boxes in HiddenControl
                // afterwards does not change what was passed.
                _delegateInsertServer?.Invoke(new LoginServerInforamtion(serverName, serverAddress));
                HiddenControl();
            }
        }

        /// <summary>
        /// Hides the control rather than removing it, so setting Visibility again reopens it with
        /// empty boxes.
        /// </summary>
        private void HiddenControl()
        {
            nameTextBox.Text = string.Empty;
            addressTextBox.Text = string.Empty;
            Visibility = Visibility.Hidden;
        }
    }
}
