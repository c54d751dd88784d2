/*
 * Shows three toggles read from LocalManager on load; each click flips a private copy, writes it
 * back to LocalManager at once and redraws its checkbox image. Only the tunnelling toggle tells
 * anyone else, through the delegate from SetDelegateUseTunnering. OK just goes back, so there is
 * no separate save step.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MailBiz.Manager.Util;

namespace MailBiz.Setting
{
    /// <summary>
    /// EnvironmentSetting.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class EnvironmentSetting : Page
    {
        /// <summary>
        /// Optional: if it is never set, toggling tunnelling still saves the value but triggers
        /// nothing.
        /// </summary>
        private DelegateUseTunnering _delegateUseTunnering;

        /// <summary>
        /// Copies of the stored flags, read once in the constructor. Each handler negates its copy
        /// before storing it, so copy, stored value and image match as long as nothing else changes
        /// LocalManager while the page is open.
        /// </summary>
        private bool _autoExecute;
        private bool _autoLogin;
        private bool _useTunnering;

        public EnvironmentSetting()
        {
            InitializeComponent();

            LocalManager localManager = LocalManager.GetInstance();

            autoExecuteLabel.Content = Properties.Resources.RESOURCE_AUTO_EXECUTE_LABEL;
            autoLoginLabel.Content = Properties.Resources.RESOURCE_AUTO_LOGIN_LABEL;
            useTunneringLabel.Content = Properties.Resources.RESOURCE_USE_TUNNERING_LABEL;
            okButton.Content = Properties.Resources.RESOURCE_OK;

            _autoExecute = localManager.GetAutoExecute();
            _autoLogin = localManager.GetAutoLogin();
            _useTunnering = localManager.GetUseTunnering();
            UtilManager.SetCheckBoxImage(autoExecuteCheckBoxImage, _autoExecute);
            UtilManager.SetCheckBoxImage(autoLoginCheckBoxImage, _autoLogin);
            UtilManager.SetCheckBoxImage(useTunneringCheckBoxImage, _useTunnering);

            autoExecuteGrid.Cursor = Cursors.Hand;
            autoLoginGrid.Cursor = Cursors.Hand;
            useTunneringGrid.Cursor = Cursors.Hand;
            okButton.Cursor = Cursors.Hand;

            autoExecuteGrid.MouseUp += AutoExecuteGrid_MouseUp;
            autoLoginGrid.MouseUp += AutoLoginGrid_MouseUp;
            useTunneringGrid.MouseUp += UseTunneringGrid_MouseUp;
            okButton.Click += OkButton_Click;

            FontFamily = localManager.GetFont();
        }

        public void SetDelegateUseTunnering(DelegateUseTunnering delegateUseTunnering)
        {
            _delegateUseTunnering = delegateUseTunnering;
        }

        private void AutoExecuteGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _autoExecute = !_autoExecute;
            LocalManager.GetInstance().SetAutoExecute(_autoExecute);
            UtilManager.SetCheckBoxImage(autoExecuteCheckBoxImage, _autoExecute);
        }

        private void AutoLoginGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _autoLogin = !_autoLogin;
            LocalManager.GetInstance().SetAutoLogin(_autoLogin);
            UtilManager.SetCheckBoxImage(autoLoginCheckBoxImage, _autoLogin);
        }

        private void UseTunneringGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _useTunnering = !_useTunnering;
            // Stored before the delegate runs, so a handler that reads LocalManager sees the new
            // value.
            LocalManager.GetInstance().SetUseTunnering(_useTunnering);
            UtilManager.SetCheckBoxImage(useTunneringCheckBoxImage, _useTunnering);
            _delegateUseTunnering?.Invoke(_useTunnering);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // GoBack needs a back entry in the navigation history; without one it throws
            // InvalidOperationException.
            NavigationService.GoBack();
        }
    }
}
