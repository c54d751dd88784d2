/*
 * Renders one saved user ID as a list row and swaps its icon and text colour while the pointer is
 * over the row.
 */
using MailBiz.Manager.Util;
using System.Windows.Controls;
using System.Windows.Input;

namespace MailBiz.Login
{
    /// <summary>
    /// LoginUserListViewItem.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LoginUserListViewItem : UserControl
    {
        #region 생성자
        
        /// <summary>
        ///     사용자 로그인 리스트 - 사용자 ID 생성자
        /// </summary>
        public LoginUserListViewItem(string userId)
        {
            InitializeComponent();

            userLabel.Content = userId;

            // 마우스 오버 스타일 설정
            userGrid.MouseEnter += UserGrid_MouseEnter;
            // The handlers are attached to userGrid rather than the control, so hover is tracked
            // over the grid's area.
            userGrid.MouseLeave += UserGrid_MouseLeave;
        }

        #endregion 
        
        #region 마우스 오버 스타일

        /// <summary>
        /// Restores the resting look: the off icon and grey #444444 text.
        /// </summary>
        private void UserGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            userImage.Source = UtilManager.GetBitmapImage("ic_id_off.png", "/Images/");
            userLabel.Foreground = UtilManager.GetSolidColorBrushFromHex("#444444");
        }

        /// <summary>
        /// Hover look: the active icon and black #000000 text, undone by UserGrid_MouseLeave.
        /// </summary>
        private void UserGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            userImage.Source = UtilManager.GetBitmapImage("ic_id.png", "/Images/");
            userLabel.Foreground = UtilManager.GetSolidColorBrushFromHex("#000000");
        }

        #endregion
    }
}
