/*
 * Shows WPF message boxes titled with SettingsStorage's CompileInfo.Title. Each method fixes or
 * defaults the icon and passes the buttons through.
 */
using System.Windows;

using IxbeZo.Data.Storage;

namespace IxbeZo.Messages
{
    public class ClsMessage
    {

        /// <summary>
        /// The icon defaults to a warning but can be changed. The other three methods fix their
        /// icon.
        /// </summary>
        public MessageBoxResult MyMessageBoxShow(string messageBoxText,
            MessageBoxButton button = MessageBoxButton.OK,
            MessageBoxImage icon = MessageBoxImage.Warning)
        {
            return MessageBox.Show(messageBoxText, SettingsStorage.Instance.CompileInfo.Title, button, icon);
        }

        public MessageBoxResult WarnningMessageBoxShow(string messageBoxText,
                MessageBoxButton button = MessageBoxButton.OK)
        {
            return MessageBox.Show(messageBoxText, SettingsStorage.Instance.CompileInfo.Title, button, MessageBoxImage.Warning);
        }

        public MessageBoxResult CallAttentionMessageBoxShow(string messageBoxText,
                             MessageBoxButton button = MessageBoxButton.OK)
        {
            return MessageBox.Show(messageBoxText, SettingsStorage.Instance.CompileInfo.Title, button, MessageBoxImage.Information);
        }
        public MessageBoxResult QuestionMessageBoxShow(string messageBoxText,
            MessageBoxButton button = MessageBoxButton.OK)
        {
            return MessageBox.Show(messageBoxText, SettingsStorage.Instance.CompileInfo.Title, button, MessageBoxImage.Question);
        }
    }
}
