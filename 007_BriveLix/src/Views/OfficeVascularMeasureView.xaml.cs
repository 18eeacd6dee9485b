/*
 * Modal window that returns a measurement setup: a close message ends it with a false
 * DialogResult, while a measure message stores its tuple payload and ends it with a true one. Each
 * handler unregisters both tokens, so only the first message counts and later ones can't touch the
 * closed window.
 */
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BriveLix.Models.Enums;
using BriveLix.ViewModels;
using WBP_Office_Vascular.Class;
using WBP_Office_Vascular.Enum;

namespace BriveLix.Views
{
    /// <summary>
    /// OfficeVascularMeasureView.xaml 的互動邏輯
    /// </summary>
    public partial class OfficeVascularMeasureView : Window
    {
        /// <summary>
        /// Read by the caller after ShowDialog returns true; until then it holds a null setting,
        /// LeftArm, Unknown posture and false.
        /// </summary>
        public (Setting_BPM, Enum_HistoryMode, Posture, bool) OfficeVascularMeasureViewModel = (null, Enum_HistoryMode.LeftArm, Posture.Unknown, false);
        public OfficeVascularMeasureView()
        {
            InitializeComponent();

            GalaSoft.MvvmLight.Messaging.Messenger.Default.EventRegister(this, MessengerToken.OfficeVascularMeasureViewClose, (message) =>
            {
                this.DialogResult = false;
                this.eventUnRegist();
            }, true);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.EventRegister(this, MessengerToken.OfficeVascularMeasureViewMeasure, (message) =>
            {
                // Unboxing needs the payload to be exactly this four-element tuple type, otherwise
                // InvalidCastException is thrown.
                OfficeVascularMeasureViewModel = ((Setting_BPM, Enum_HistoryMode, Posture, bool))message;
                this.DialogResult = true;
                this.eventUnRegist();
            }, true);
        }

        private void eventUnRegist()
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.UnEventRegister(this, MessengerToken.OfficeVascularMeasureViewClose);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.UnEventRegister(this, MessengerToken.OfficeVascularMeasureViewMeasure);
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
