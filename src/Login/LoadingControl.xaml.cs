/*
 * Shows a loading overlay with a cancel button and a percentage label that starts hidden.
 * ShowLoading and HiddenLoading change visibility and the _isShow flag, which GetIsShow returns.
 * ShowLoading also resets _isCanceled. The cancel button sets _isCanceled and invokes the
 * registered DelegateCancelLoading with the message from SetCancelMessage. After a cancel,
 * SetDownloadProgress ignores updates until ShowLoading runs again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MailBiz.Login
{
    /// <summary>
    /// LoadingControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LoadingControl : UserControl
    {
        private DelegateCancelLoading _delegateCancelLoading;
        private string _cancelMessage;
        /// <summary>
        /// Set by the cancel button and cleared only in ShowLoading. While it is true, progress
        /// updates are dropped, so a late report cannot redisplay the label.
        /// </summary>
        private bool _isCanceled;
        private bool _isShow;

        public LoadingControl()
        {
            InitializeComponent();

            progressLabel.Visibility = Visibility.Hidden;

            cancelButton.Click += (object sender, RoutedEventArgs e) =>
            {
                _isCanceled = true;
                _delegateCancelLoading?.Invoke(_cancelMessage);
            };

            cancelButton.Cursor = Cursors.Hand;
        }

        public void ShowLoading()
        {
            Visibility = Visibility.Visible;
            progressLabel.Visibility = Visibility.Hidden;
            _isCanceled = false;
            _isShow = true;
        }

        public void HiddenLoading()
        {
            Visibility = Visibility.Hidden;
            progressLabel.Visibility = Visibility.Hidden;
            _isShow = false;
        }

        public bool GetIsShow()
        {
            return _isShow;
        }

        public void SetDelegateCancelLoading(DelegateCancelLoading cancelLoading)
        {
            _delegateCancelLoading = cancelLoading;
        }

        public void SetCancelMessage(string message)
        {
            _cancelMessage = message;
        }

        public void SetDownloadProgress(long received, long total)
        {
            if (!_isCanceled)
            {
                // Example: received 512 of total 2048 gives 25, and the label reads 25.00 %. The
                // label is made visible only once progress is above zero.
                float progress = (float)received / (float)total * 100.0f;
                progressLabel.Content = string.Format("{0: 0.00} %", progress);
                if (progress > 0.0f)
                {
                    if (progressLabel.Visibility == Visibility.Hidden)
                    {
                        progressLabel.Visibility = Visibility.Visible;
                    }
                }

                // The label hides once received equals total, but the overlay stays until
                // HiddenLoading is called.
                if (received == total)
                {
                    progressLabel.Visibility = Visibility.Hidden;
                }
            }
        }
    }
}
