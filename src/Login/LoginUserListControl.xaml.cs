/*
 * Shows the saved login IDs as a clickable list and hands the chosen ID and password back through
 * a delegate set by SetDelegateInsertUser. The constructor fills the list once via SetUserList.
 * The selection handler later re-reads LocalManager's list and uses the selected position as an
 * index into it, so both must see the same order. Cancel, a background click and any selection all
 * end by hiding the control.
 */
using MailBiz.Manager.Util;
using MailBiz.Properties;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MailBiz.Login
{
    /// <summary>
    /// LoginUserListControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LoginUserListControl : UserControl
    {
        /// <summary>
        /// Callback that receives the chosen user ID and password; while it is null, a selection
        /// only hides the control.
        /// </summary>
        private DelegateInsertUser _delegateInsertUser;

        /// <summary>
        ///     사용자 로그인 리스트 생성자
        /// </summary>
        public LoginUserListControl()
        {
            InitializeComponent();

            // 커서 설정 
            loginUserListView.Cursor = Cursors.Hand;
            cancelButton.Cursor = Cursors.Hand;

            // 이벤트 등록
            background.MouseDown += Background_MouseDown;
            cancelButton.Click += CancelButton_Click;
            loginUserListView.SelectionChanged += LoginUserListView_SelectionChanged;

            userListTitle.Content = MailBiz.Properties.Resources.RESOURCE_LOGIN_INFORMATION_LIST;
            cancelButton.Content = MailBiz.Properties.Resources.RESOURCE_CANCEL;

            try
            {
                // An AesException while building the list is only logged, so the constructor still
                // finishes and the control still gets its font.
                SetUserList();
            }
            catch (AesException aesException)
            {
                UtilManager.WriteLog("LoginUserListControl :: AesException :: " + aesException.Message);
            }

            LocalManager localManager = LocalManager.GetInstance();
            FontFamily = localManager.GetFont();
        }

        /// <summary>
        ///     로그인 사용자 리스트
        /// </summary>
        private void LoginUserListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int selectedIndex = loginUserListView.SelectedIndex;

            LocalManager localManager = LocalManager.GetInstance();
            List<UserInformation> userInformationList = localManager.GetLoginUserList();
            // The index is checked against a freshly fetched list because it may differ from the
            // one shown. HiddenControl's UnselectAll raises this handler again with index -1,
            // which fails this check, so that second pass only hides the control again.
            if (selectedIndex >= 0 && selectedIndex < userInformationList.Count)
            {
                UserInformation userInformation = userInformationList[selectedIndex];
                _delegateInsertUser?.Invoke(userInformation.GetUserId(), userInformation.GetPassword());
            }

            // 사용자 로그인 리스트 화면 숨김
            HiddenControl();
        }

        /// <summary>
        ///     사용자 로그인 리스트 설정
        /// </summary>
        public void SetUserList()
        {
            LocalManager localManager = LocalManager.GetInstance();
            List<UserInformation> userInformationList = localManager.GetLoginUserList();
            if (userInformationList == null)
            {
                userInformationList = new List<UserInformation>();
            }

            // 사용자 ListView 초기화
            loginUserListView.Items.Clear();

            // One item per saved user, in list order, so an item's position equals its index in
            // GetLoginUserList.
            foreach (UserInformation userInformation in userInformationList)
            {
                loginUserListView.Items.Add(new LoginUserListViewItem(userInformation.GetUserId()));
            }

            loginUserListView.Items.Refresh();
        }

        /// <summary>
        ///     사용자 정보 추가 델리케이트 설정
        /// </summary>
        public void SetDelegateInsertUser(DelegateInsertUser insertUser)
        {
            _delegateInsertUser = insertUser;
        }

        #region 버튼들

        /// <summary>
        ///     사용자 로그인 리스트 취소 버튼
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            HiddenControl();
        }

        #endregion

        #region 마우스 이벤트

        /// <summary>
        ///     사용자 로그인 리스트 배경 클릭 시, 사용자 리스트 화면 숨김 처리
        /// </summary>
        private void Background_MouseDown(object sender, MouseButtonEventArgs e)
        {
            HiddenControl();
        }

        #endregion

        /// <summary>
        ///     사용자 로그인 리스트 숨김 처리
        /// </summary>
        private void HiddenControl()
        {
            // Clearing the selection lets the same user be picked again next time, since choosing
            // an already selected item raises no SelectionChanged.
            loginUserListView.UnselectAll();
            Visibility = Visibility.Hidden;
        }
    }
}
