using System.Windows;
using System.Windows.Controls;

namespace MailBiz.Login
{
    /// <summary>
    /// The attached ShowPlaceHolder flag is true while the password is empty. Styles can trigger on
    /// it to draw the PlaceHolder text.
    /// </summary>
    internal class PasswordBoxStyle
    {
        // 플레이스 홀더 문장
        public static string PlaceHolder { get; set; } = "Password";

        /// <summary>
        /// 플레이스 홀더 표시 여부를 확인합니다.
        /// </summary>
        public static bool GetShowPlaceHolder(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShowPlaceHolderProperty);
        }

        /// <summary>
        /// 플레이스 홀더 표시 여부를 확인합니다.
        /// </summary>
        public static readonly DependencyProperty ShowPlaceHolderProperty = DependencyProperty.RegisterAttached("ShowPlaceHolder", typeof(bool), typeof(PasswordBoxStyle), new UIPropertyMetadata(false));

        /// <summary>
        /// 플레이스 홀더를 설정합니다.
        /// </summary>
        public static void SetPlaceHolder(PasswordBox passwordBox, string placeHolder)
        {
            // PlaceHolder is static, so the last text set here is shared by every password box.
            PlaceHolder = placeHolder;
            // The flag is set right away so a box that starts empty shows the placeholder before
            // any typing.
            CheckShowPlaceHolder(passwordBox);
            passwordBox.PasswordChanged += PasswordBox_PasswordChanged;
        }

        /// <summary>
        /// 패스워드가 변경되었을 때 플레이스 홀더 표시 여부를 확인합니다.
        /// </summary>
        private static void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            CheckShowPlaceHolder(passwordBox);
        }

        /// <summary>
        /// 플레이스 홀더 표시 여부를 체크합니다.
        /// </summary>
        private static void CheckShowPlaceHolder(PasswordBox passwordBox)
        {
            // The flag is true only for an empty password, so a single character is enough to hide
            // the placeholder.
            passwordBox.SetValue(ShowPlaceHolderProperty, passwordBox.Password == string.Empty);
        }
    }
}
