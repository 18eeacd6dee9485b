/*
 * Modal window that waits for one of two Messenger messages: a close message ends it with a false
 * DialogResult, while a measure message stores its payload and ends it with a true one. Both
 * handlers unregister themselves, so a later message can't reach the closed window.
 */
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BriveLix.Models.Enums;
using BriveLix.ViewModels;

namespace BriveLix.Views
{
    /// <summary>
    /// OfficeIMeasureView.xaml 的互動邏輯
    /// </summary>
    public partial class OfficeIMeasureView : Window
    {
        /// <summary>
        /// Read by the caller after ShowDialog returns true; it stays a fresh default instance
        /// unless a measure message replaces it.
        /// </summary>
        public OfficeIMeasureViewModel OfficeIMeasureViewModel = new OfficeIMeasureViewModel();
        public OfficeIMeasureView()
        {
            InitializeComponent();

            GalaSoft.MvvmLight.Messaging.Messenger.Default.EventRegister(this, MessengerToken.OfficeIMeasureViewClose, (message) =>
            {
                this.DialogResult = false;
                this.eventUnRegist();
            }, true);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.EventRegister(this, MessengerToken.OfficeIMeasureViewMeasure, (message) =>
            {
                // The cast throws InvalidCastException unless the payload is an
                // OfficeIMeasureViewModel.
                OfficeIMeasureViewModel = (OfficeIMeasureViewModel)message;
                this.DialogResult = true;
                this.eventUnRegist();
            }, true);
        }

        private void eventUnRegist()
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.UnEventRegister(this, MessengerToken.OfficeIMeasureViewClose);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.UnEventRegister(this, MessengerToken.OfficeIMeasureViewMeasure);
        }

        /// <summary>
        /// DragMove throws unless the left button is down, which this check ensures.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}
