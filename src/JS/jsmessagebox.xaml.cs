/*
 * Shows a modal, app-styled message box whose text is split into plain runs and clickable links,
 * and reports which button closed it. The static Show overloads move onto the UI thread through
 * the application dispatcher, build a JSMessageBox, and block in ShowDialog until Button_Click
 * stores a result and closes the window. The constructor fills in the text, caption and button
 * labels. SetButtons then hides the buttons a MessageBoxButton value doesn't use, and SetImage
 * picks an icon and restyles the box. Button labels live in static fields shared by every box, so
 * the Set...String methods affect only boxes built after they run.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using MailBiz.Manager.Util;
using MailBiz.Properties;

namespace MailBiz.JS
{
    /// <summary>
    /// Chooses the icon and information area in SetImage; None hides that area and keeps the
    /// default styling.
    /// </summary>
    public enum MessageBoxImage
    {
        Warning = 0,

        Question = 1,

        Information = 2,

        Error = 3,

        None = 4
    }

    /// <summary>
    /// Holds one URL found in the message and the index where it starts, so InsertTextblockMessage
    /// can cut the text around it.
    /// </summary>
    public class FindUrlString
    {
        public string _url { get; set; }
        public int _index { get; set; }

        public FindUrlString(string url, int index)
        {
            _url = url;
            _index = index;
        }
    }

    /// <summary>
    /// JSMessageBox.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class JSMessageBox : Window
    {
        /// <summary>
        /// The caption shown on every box is the running application's assembly name.
        /// </summary>
        static readonly string __captionString = Application.ResourceAssembly.GetName().Name;

        /// <summary>
        /// Button labels copied into each box by its constructor and changed through SetOkString
        /// and the other setters.
        /// </summary>
        static string __okButtonString = "OK";
        static string __cancelButtonString = "Cancel";
        static string __yesButtonString = "Yes";
        static string __noButtonString = "No";

        /// <summary>
        /// Starts as No and changes only in Button_Click, so a dialog closed any other way reports
        /// No.
        /// </summary>
        MessageBoxResult _result = MessageBoxResult.No;

        /// <summary>
        /// Builds the window with hand cursors only; no text, labels, button layout or image is
        /// set.
        /// </summary>
        private JSMessageBox()
        {
            InitializeComponent();

            this.okButton.Cursor = Cursors.Hand;
            this.cancelButton.Cursor = Cursors.Hand;
            this.yesButton.Cursor = Cursors.Hand;
            this.noButton.Cursor = Cursors.Hand;
        }
        
        private JSMessageBox(string message,
                             MessageBoxButton button = MessageBoxButton.OK,
                             MessageBoxImage image = MessageBoxImage.Information,
                             string informationMessage = null)
        {
            InitializeComponent();

            InsertTextblockMessage(this.messageTextBlock, message);
            this.messageTitle.Content = __captionString;

            this.okButton.Cursor = Cursors.Hand;
            this.cancelButton.Cursor = Cursors.Hand;
            this.yesButton.Cursor = Cursors.Hand;
            this.noButton.Cursor = Cursors.Hand;

            this.okButton.Content = __okButtonString;
            this.cancelButton.Content = __cancelButtonString;
            this.yesButton.Content = __yesButtonString;
            this.noButton.Content = __noButtonString;

            // A null information message falls back to the resource default that SetImage shows
            // with the icon.
            if (informationMessage == null)
            {
                informationMessage = MailBiz.Properties.Resources.RESOURCE_ALERT_INFO_INFORMATION;
            }

            SetButtons(button);
            SetImage(image, informationMessage);
        }

        private void InsertTextblockMessage(TextBlock textBlock, string message)
        {
            // Collects every URL match in order of position in the message.
            List<FindUrlString> urlIndex = new List<FindUrlString>();

            // Matches http, https or ftp links whose body holds at least one dot, stopping at a
            // space or any character outside the class.
            string urlPattern = @"(?:(?:https?|ftp):\/\/)[\w/\-?=%.]+\.[\w/\-?=%.]+";

            foreach (Match match in Regex.Matches(message, urlPattern))
            {
                if (match.Success)
                {
                    FindUrlString startLink = new FindUrlString(match.Value, match.Index);
                    urlIndex.Add(startLink);
                }
            }

            int startIndex = 0;

            while (startIndex < message.Length)
            {
                if (urlIndex.Count > 0)
                {
                    // Only the first remaining URL is used on each pass; removing it just before
                    // break keeps the enumeration from going on over a changed list.
                    foreach (FindUrlString x in urlIndex)
                    {
                        string stringPart = message.Substring(startIndex, x._index - startIndex);
                        textBlock.Inlines.Add(stringPart);
                        InsertHyperlink(textBlock, x._url);
                        // Moves past the link so the next slice starts right after it; a URL that
                        // ends the message ends the loop with no trailing empty run.
                        startIndex = x._index + x._url.Length;
                        urlIndex.Remove(x);
                        break;
                    }
                }
                else
                {
                    string stringPart = message.Substring(startIndex, message.Length - startIndex);
                    textBlock.Inlines.Add(stringPart);
                    startIndex = message.Length;
                }
            }
        }

        private void InsertHyperlink(TextBlock textBlock, string url)
        {
            Hyperlink link = new Hyperlink();
            Run run = new Run();
            run.Text = url;
            // The link target is the matched text itself, which the click handler then opens.
            link.NavigateUri = new Uri(run.Text);
            link.Inlines.Add(run);
            link.Click += new RoutedEventHandler(HyperLink_Click);

            textBlock.Inlines.Add(link);
        }

        private void HyperLink_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink link = sender as Hyperlink;
            // Opens the link's absolute URI with the operating system's default handler for it.
            System.Diagnostics.Process.Start(link.NavigateUri.AbsoluteUri);
        }

        private MessageBoxResult ShowMessageBox()
        {
            // ShowDialog blocks until the window closes, so _result is final when it is read.
            this.ShowDialog();

            return _result;
        }

        public static void SetOkString(string ok)
        {
            __okButtonString = ok;
        }

        public static void SetCancelString(string cancel)
        {
            __cancelButtonString = cancel;
        }

        public static void SetYesString(string yes)
        {
            __yesButtonString = yes;
        }

        public static void SetNoString(string no)
        {
            __noButtonString = no;
        }

        /// <summary>
        /// Shows an OK-only box with the default caption.
        /// </summary>
        public static MessageBoxResult Show(string message, MessageBoxImage image = MessageBoxImage.Warning)
        {
            return Show(message, MessageBoxButton.OK, image);
        }

        public static MessageBoxResult Show(string message,
                             MessageBoxButton button,
                             MessageBoxImage image = MessageBoxImage.Warning)
        {
            return Show(__captionString, message, button, image);
        }

        /// <summary>
        /// The title shown comes from __captionString in the constructor, not from caption.
        /// </summary>
        public static MessageBoxResult Show(string caption,
                                            string text,
                                            MessageBoxButton button,
                                            MessageBoxImage image,
                                            string informationMessage = null)
        {
            MessageBoxResult result = MessageBoxResult.No;

            // Invoke runs the lambda synchronously on the UI thread, so callers on other threads
            // can use Show. They still get the result, captured by the closure, after the dialog
            // closes.
            Application.Current.Dispatcher.Invoke(new Action(() => {

                JSMessageBox messageBox = new JSMessageBox(text, button, image, informationMessage);

                result = messageBox.ShowMessageBox();
            }));

            return result;
        }

        private void SetButtons(MessageBoxButton button)
        {
            // Hides the buttons the choice doesn't use and focuses OK, Cancel, No or Cancel in
            // turn; any other value leaves all four buttons visible with no focus set.
            switch (button)
            {
                case MessageBoxButton.OK:
                    this.cancelButton.Visibility = Visibility.Collapsed;
                    this.noButton.Visibility = Visibility.Collapsed;
                    this.yesButton.Visibility = Visibility.Collapsed;
                    this.okButton.Focus();
                    break;

                case MessageBoxButton.OKCancel:
                    this.noButton.Visibility = Visibility.Collapsed;
                    this.yesButton.Visibility = Visibility.Collapsed;
                    this.cancelButton.Focus();
                    break;

                case MessageBoxButton.YesNo:
                    this.okButton.Visibility = Visibility.Collapsed;
                    this.cancelButton.Visibility = Visibility.Collapsed;
                    this.noButton.Focus();
                    break;

                case MessageBoxButton.YesNoCancel:
                    this.okButton.Visibility = Visibility.Collapsed;
                    this.cancelButton.Focus();
                    break;

                default:
                    break;
            }
        }

        private void SetImage(MessageBoxImage image, string informationMessage)
        {
            // Each icon case also restyles the box through SetInformation; None only collapses the
            // information area.
            switch (image)
            {
                case MessageBoxImage.Warning:
                    SetInformation("ico_alert_warning.png", informationMessage);
                    break;

                case MessageBoxImage.Question:
                    SetInformation("ico_alert_question.png", informationMessage);
                    break;

                case MessageBoxImage.Information:
                    SetInformation("ico_alert_info.png", informationMessage);
                    break;

                case MessageBoxImage.Error:
                    SetInformation("ico_alert_error.png", informationMessage);
                    break;

                default:
                    this.InformationGrid.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Maps the clicked button to its result; any other sender gives None.
            MessageBoxResult result = MessageBoxResult.No;

            if (sender == this.okButton)
                result = MessageBoxResult.OK;
            else if (sender == this.yesButton)
                result = MessageBoxResult.Yes;
            else if (sender == this.noButton)
                result = MessageBoxResult.No;
            else if (sender == this.cancelButton)
                result = MessageBoxResult.Cancel;
            else
                result = MessageBoxResult.None;

            this._result = result;
            this.Close();
        }

        private void SetInformation(string imageName, string informationMessage)
        {
            // Loads the icon from the Images folder through UtilManager and sets the information
            // text as the image title.
            this.informationImage.Source = UtilManager.GetBitmapImage(imageName, "/Images/");
            this.informationImageTitle.Content = informationMessage;

            this.titleBar.Background = new SolidColorBrush(Colors.White);
            this.messageBoxBorder.BorderBrush = UtilManager.GetSolidColorBrushFromHex("#d8d8d8");

            // Thickness is a struct, so each margin is copied, edited and assigned back for the
            // change to take effect.
            Thickness margin = this.messageTextBlock.Margin;
            margin.Top = 0;
            this.messageTextBlock.Margin = margin;

            margin = this.informationImage.Margin;
            margin.Top = 5;
            this.informationImage.Margin = margin;

            margin = this.informationImageTitle.Margin;
            margin.Top = 40;
            this.informationImageTitle.Margin = margin;

            this.okButton.Foreground = UtilManager.GetSolidColorBrushFromHex("#444444");
            this.cancelButton.Foreground = UtilManager.GetSolidColorBrushFromHex("#444444");
            this.yesButton.Foreground = UtilManager.GetSolidColorBrushFromHex("#444444");
            this.noButton.Foreground = UtilManager.GetSolidColorBrushFromHex("#444444");
        }
    }
}
