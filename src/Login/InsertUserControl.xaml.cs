/*
 * Collects a user ID and password in a popup and passes them to a registered DelegateInsertUser
 * callback. The password is kept in two controls, a masked PasswordBox and a plain TextBox.
 * _isShowPassword decides which one is visible and holds the current value. ShowPasswordBox copies
 * the text from the control being hidden into the one being shown. Enter, Tab, OK and the
 * show-password button all check that flag. Cancel, background click and success all end in
 * HiddenControl, which switches back to masked mode and clears every input.
 */
using MailBiz.JS;
using MailBiz.Manager.Util;
using MailBiz.Properties;
using System.Drawing;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MessageBoxImage = MailBiz.JS.MessageBoxImage;

namespace MailBiz.Login
{
    /// <summary>
    /// InsertUserControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class InsertUserControl : UserControl
    {
        private DelegateInsertUser _delegateInsertUser;
        /// <summary>
        /// True while the plain TextBox is shown. The password typed in that mode exists only in
        /// userPasswordBoxText until ShowPasswordBox copies it back.
        /// </summary>
        private bool _isShowPassword;

        public InsertUserControl()
        {
            InitializeComponent();

            okButton.Cursor = Cursors.Hand;
            cancelButton.Cursor = Cursors.Hand;
            showPasswordButton.Cursor = Cursors.Hand;

            userIdTextBox.Cursor = Cursors.IBeam;
            userPasswordBox.Cursor = Cursors.IBeam;
            userPasswordBoxText.Cursor = Cursors.IBeam;

            okButton.Click += OkButton_Click;
            cancelButton.Click += CancelButton_Click;
            showPasswordButton.Click += ShowPasswordButton_Click;

            background.MouseDown += InsertUserPopupGrid_MouseDown;

            userIdTextBox.KeyDown += InputBox_KeyDown;
            userPasswordBox.KeyDown += InputBox_KeyDown;
            userPasswordBoxText.KeyDown += InputBox_KeyDown;

            userIdTextBox.GotFocus += InputBox_GotFocus;
            userPasswordBox.GotFocus += InputBox_GotFocus;
            userPasswordBoxText.GotFocus += InputBox_GotFocus;

            insertLoginTitle.Content = Properties.Resources.RESOURCE_LOGIN_INFORMATION;
            userIdTextBox.Tag = Properties.Resources.RESOURCE_USER_ID;
            PasswordBoxStyle.SetPlaceHolder(userPasswordBox, Properties.Resources.RESOURCE_PASSWORD);
            userPasswordBoxText.Tag = Properties.Resources.RESOURCE_PASSWORD;
            okButton.Content = Properties.Resources.RESOURCE_OK;
            cancelButton.Content = Properties.Resources.RESOURCE_CANCEL;
            _isShowPassword = false;
            // Called once at startup so that the visible controls and the button icon match the
            // false flag: only the PasswordBox is visible and the button shows the off icon.
            ShowPasswordBox(_isShowPassword);
            LocalManager localManager = LocalManager.GetInstance();
            FontFamily = localManager.GetFont();
        }

        private void InputBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (userIdTextBox.Text.Length == 0)
                {
                    userIdTextBox.Focus();
                }
                else if (userPasswordBox.Password.Length == 0 && _isShowPassword == false)
                {
                    userPasswordBox.Focus();
                }
                else if (userPasswordBoxText.Text.Length == 0 && _isShowPassword == true)
                {
                    userPasswordBoxText.Focus();
                }
                else
                {
                    OkButton_Click(sender, null);
                }
            }
            else if (e.Key == Key.Tab)
            {
                // From the ID box, Tab goes to whichever password control is visible. From either
                // password control, it goes back to the ID box.
                if (sender.Equals(userIdTextBox))
                {
                    if (_isShowPassword == true)
                    {
                        userPasswordBoxText.Focus();
                    }
                    else
                    {
                        userPasswordBox.Focus();
                    }
                }
                else if (sender.Equals(userPasswordBox) || sender.Equals(userPasswordBoxText))
                {
                    userIdTextBox.Focus();
                }
                e.Handled = true;
            }
        }

        private void InputBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                textBox.Select(textBox.Text.Length, 0);
            }
            else
            {
                PasswordBox passwordBox = sender as PasswordBox;
                if (passwordBox != null)
                {
                    // PasswordBox has no public way to place the caret, so its non-public
                    // Select(start, length) is called through reflection. The arguments are
                    // (password length, 0), which puts the caret at the end.
                    passwordBox.GetType().GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic).
                        Invoke(passwordBox, new object[] { passwordBox.Password.Length, 0 });
                }
            }
        }

        public void SetDelegateInsertUser(DelegateInsertUser insertUser)
        {
            _delegateInsertUser = insertUser;
        }

        private void InsertUserPopupGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            HiddenControl();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            HiddenControl();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            string userId = UtilManager.ConvertString(userIdTextBox.Text);
            string userPassword = UtilManager.ConvertString(userPasswordBox.Password);
            // In shown mode, the TextBox holds the current password and the PasswordBox may be out
            // of date, so the TextBox value replaces the one read above.
            if (_isShowPassword)
            {
                userPassword = userPasswordBoxText.Text;
            }

            // Checks stop at the first failure. The two empty-password branches show the same
            // warning and differ only in which visible control gets focus.
            if (userId.Length == 0)
            {
                JSMessageBox.Show(Properties.Resources.RESOURCE_USER_ID_INSERT_MESSAGE, MessageBoxImage.Warning);
                userIdTextBox.Focus();
            }
            else if (userPassword.Length == 0 && _isShowPassword == false)
            {
                JSMessageBox.Show(Properties.Resources.RESOURCE_PASSWORD_INSERT_MESSAGE, MessageBoxImage.Warning);
                userPasswordBox.Focus();
            }
            else if (userPassword.Length == 0)
            {
                JSMessageBox.Show(Properties.Resources.RESOURCE_PASSWORD_INSERT_MESSAGE, MessageBoxImage.Warning);
                userPasswordBoxText.Focus();
            }
            else
            {
                if (_delegateInsertUser != null)
                {
                    // Receives the ID and password strings. HiddenControl then clears the controls
                    // but not these local values.
                    _delegateInsertUser(userId, userPassword);
                }
                HiddenControl();
            }
        }

        private void ShowPasswordButton_Click(object sender, RoutedEventArgs e)
        {
            // Flips the mode and focuses the control that is now visible. Its GotFocus handler
            // then puts the caret at the end.
            _isShowPassword = !_isShowPassword;
            ShowPasswordBox(_isShowPassword);
            if (_isShowPassword == true)
            {
                userPasswordBoxText.Focus();
            }
            else
            {
                userPasswordBox.Focus();
            }
        }

        private void ShowPasswordBox(bool isShow)
        {
            if (isShow)
            {
                // Text is copied before visibility changes, so switching keeps what was typed. For
                // example, "abc" typed in the masked box appears as "abc" in the text box.
                userPasswordBoxText.Text = userPasswordBox.Password;
                userPasswordBoxText.Visibility = Visibility.Visible;
                userPasswordBox.Visibility = Visibility.Hidden;
                showPasswordButton.Background = UtilManager.GetBrushFromImageName("ic_show_pw_on.png", 0.35);
            }
            else
            {
                userPasswordBox.Password = userPasswordBoxText.Text;
                userPasswordBoxText.Visibility = Visibility.Hidden;
                userPasswordBox.Visibility = Visibility.Visible;
                showPasswordButton.Background = UtilManager.GetBrushFromImageName("ic_show_pw_off.png", 0.35);
            }
        }

        private void HiddenControl()
        {
            // Switches back to masked mode first. That copies the text into the PasswordBox, which
            // is then cleared along with the other inputs.
            _isShowPassword = false;
            ShowPasswordBox(_isShowPassword);

            userIdTextBox.Text = string.Empty;
            userPasswordBox.Password = string.Empty;
            userPasswordBoxText.Text = string.Empty;
            Visibility = Visibility.Hidden;
        }
    }
}
