/*
 * Shows a modal message window whose text is held in the Message dependency property; the static
 * Show builds and opens one on the application dispatcher, and the button handler closes it.
 */
using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SolviRel
{
    /// <summary>
    /// MessageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MessageWindow : MetroWindow
    {
        /// <summary>
        /// Defaults to an empty string, so a window built with the parameterless constructor has no
        /// text.
        /// </summary>
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(MessageWindow), new PropertyMetadata(string.Empty));

        public MessageWindow()
        {
            InitializeComponent();
        }

        public MessageWindow(string message)
        {
            InitializeComponent();
            this.Message = message;
        }


        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public static void Show(string message)
        {
            // Dispatcher.Invoke blocks the caller until the dialog closes, so any thread may call
            // this.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                var window = new MessageWindow(message);
                window.ShowDialog();
            }));
        }
    }
}
