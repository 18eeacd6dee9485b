/*
 * Code-behind for a page where the user picks cuff sites with four limb checkboxes and sets
 * countdown, interval and measurement time before starting a measurement. The checkbox handlers
 * block or undo clicks that would leave no arm, both arms with a leg, or two legs. Each change
 * recomputes the site as a bit sum, redraws the matching SVG picture, and enables or locks the two
 * combo boxes. On Measure, the selection and combo values are packed into Office_I_SpecialSettings
 * and handed to the ProgramDevice with DialogResult true; Cancel sets DialogResult false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Drawing;
using System.IO;
using System.ComponentModel;
using BriveLix.Moudle;
using Svg;

namespace BriveLix.Pages
{
    public partial class Measure_Office_I : Page, INotifyPropertyChanged
    {
        public class Office_I_SpecialSettings : ICloneable
        {
            public Enums.Enum_Office_Part Part;
            public int Interval { get; set; }
            public int CountDown { get; set; }

            public bool StopByAPP { get; set; } = false;
            public WBP_Office_I.Class.VersionAndSettings VersionAndSettings;
            /// <summary>
            /// MemberwiseClone copies every member shallowly, then VersionAndSettings is replaced
            /// by whatever its own Clone returns, so a null VersionAndSettings throws here.
            /// </summary>
            public object Clone()
            {
                var result = (Office_I_SpecialSettings)this.MemberwiseClone();
                result.VersionAndSettings = this.VersionAndSettings.Clone() as WBP_Office_I.Class.VersionAndSettings;
                return result;
            }
        }


        private Windows.ProgramDevice window;
        internal Enums.Enum_Office_Part Resoult;
        /// <summary>
        /// DataContext is the page itself so that XAML bindings resolve against its members; the
        /// first picture shown is the left-arm cuff.
        /// </summary>
        public Measure_Office_I(Windows.ProgramDevice window)
        {
            this.InitializeComponent();
            this.window = window;
            this.DataContext = this;
            App.SettingsReload();
            DrawPictureAndSetCombobox(Enums.Enum_Office_Part.LeftArm);
        }

        private void Button_Measure_Click(object sender, RoutedEventArgs e)
        {
            // Same bit sum as CalcPart: left arm 1, right arm 2, left leg 4, right leg 8.
            int buff = 0;
            buff += (CheckBox_LeftArm.IsChecked == true ? 1 : 0);
            buff += (CheckBox_RightArm.IsChecked == true ? 2 : 0);
            buff += (CheckBox_LeftLeg.IsChecked == true ? 4 : 0);
            buff += (CheckBox_RightLeg.IsChecked == true ? 8 : 0);
            // Countdown and interval are read from the selected items' Content, so an item must be
            // selected and its content must convert to an integer.
            Office_I_SpecialSettings temp1 = new Office_I_SpecialSettings()
            {
                Part = (Enums.Enum_Office_Part)buff,
                CountDown = System.Convert.ToInt32(((ComboBoxItem)Combobox_Countdown.SelectedItem).Content),
                Interval = System.Convert.ToInt32(((ComboBoxItem)Combobox_Interval.SelectedItem).Content),
            };
            // Result pairs the measurement-time choice, as the one-based position of the selected
            // item, with the settings.
            window.Result = (Combobox_MeasureTime.SelectedIndex + 1, temp1);
            window.DialogResult = true;
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            window.DialogResult = false;
        }

        /// <summary>
        /// This runs before the click toggles the box, and setting Handled cancels the toggle. It
        /// stops the only checked arm from being unchecked, and it stops leg clicks while both arms
        /// are checked.
        /// </summary>
        private void CheckBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            switch ((e.Source as CheckBox).Name)
            {
                case "CheckBox_LeftArm":
                    if (CheckBox_LeftArm.IsChecked == true && CheckBox_RightArm.IsChecked == false)
                        e.Handled = true;
                    break;
                case "CheckBox_RightArm":
                    if (CheckBox_LeftArm.IsChecked == false && CheckBox_RightArm.IsChecked == true)
                        e.Handled = true;
                    break;
                case "CheckBox_LeftLeg":
                    if (CheckBox_LeftArm.IsChecked == true && CheckBox_RightArm.IsChecked == true)
                        e.Handled = true;
                    break;
                case "CheckBox_RightLeg":
                    if (CheckBox_LeftArm.IsChecked == true && CheckBox_RightArm.IsChecked == true)
                        e.Handled = true;
                    break;
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can fire while InitializeComponent is still assigning the named boxes, so
            // the handler returns until all four exist.
            if (CheckBox_LeftArm == null ||  CheckBox_RightArm == null || CheckBox_LeftLeg == null || CheckBox_RightLeg == null)
                return;
            switch ((e.Source as CheckBox).Name)
            {
                // Checking an arm while a leg is checked drops the other arm, e.g. with LeftArm
                // and LeftLeg checked, clicking RightArm leaves RightArm and LeftLeg. Checking a
                // leg drops the other leg.
                case "CheckBox_LeftArm":
                    if (CheckBox_LeftLeg.IsChecked == true || CheckBox_RightLeg.IsChecked == true)
                        CheckBox_RightArm.IsChecked = false;
                    break;
                case "CheckBox_RightArm":
                    if (CheckBox_LeftLeg.IsChecked == true || CheckBox_RightLeg.IsChecked == true)
                        CheckBox_LeftArm.IsChecked = false;
                    break;
                case "CheckBox_LeftLeg":
                    CheckBox_RightLeg.IsChecked = false;
                    break;
                case "CheckBox_RightLeg":
                    CheckBox_LeftLeg.IsChecked = false;
                    break;
            }
            DrawPictureAndSetCombobox(CalcPart());
        }

        /// <summary>
        /// Encodes the current checkboxes as an Enum_Office_Part, e.g. left arm and right leg give
        /// 1 + 8 = 9, which is LeftArm_RightLeg. A sum with no named value, such as 0, is cast
        /// unchanged.
        /// </summary>
        private Enums.Enum_Office_Part CalcPart()
        {
            int buf = 0;
            buf += (CheckBox_LeftArm.IsChecked == true ? 1 : 0);
            buf += (CheckBox_RightArm.IsChecked == true ? 2 : 0);
            buf += (CheckBox_LeftLeg.IsChecked == true ? 4 : 0);
            buf += (CheckBox_RightLeg.IsChecked == true ? 8 : 0);
            return (Enums.Enum_Office_Part)buf;
        }

        private void DrawPictureAndSetCombobox(Enums.Enum_Office_Part part)
        {
            byte[] byteArray = null;
            // A part with no case, such as None, leaves byteArray null, and new MemoryStream(null)
            // below then throws ArgumentNullException.
            switch (part)
            {
                case Enums.Enum_Office_Part.LeftArm:
                    byteArray = Properties.Resources.Cuff_LeftArm;
                    break;
                case Enums.Enum_Office_Part.RightArm:
                    byteArray = Properties.Resources.Cuff_RightArm;
                    break;
                case Enums.Enum_Office_Part.BothArm:
                    byteArray = Properties.Resources.Cuff_LeftArm_RightArm;
                    break;
                case Enums.Enum_Office_Part.LeftArm_LeftLeg:
                    byteArray = Properties.Resources.Cuff_LeftArm_LeftLeg;
                    break;
                case Enums.Enum_Office_Part.LeftArm_RightLeg:
                    byteArray = Properties.Resources.Cuff_LeftArm_RightLeg;
                    break;
                case Enums.Enum_Office_Part.RightArm_LeftLeg:
                    byteArray = Properties.Resources.Cuff_RightArm_LeftLeg;
                    break;
                case Enums.Enum_Office_Part.RightArm_RightLeg:
                    byteArray = Properties.Resources.Cuff_RightArm_RightLeg;
                    break;
            }

            using (MemoryStream stream1 = new MemoryStream(byteArray))
            {
                // The SVG resource is rendered to a bitmap; Image here is the page's image
                // control, not System.Drawing.Image.
                var stream = SvgDocument.Open<SvgDocument>(stream1).Draw();
                Image.Source = PrivateFunction.BitmapToImageSource(stream);
            }

            // Values above 3 include a leg bit (4 or 8); for these, countdown and interval are
            // reset to their first item and locked.
            if ((int)part > 3)
            {
                Combobox_Countdown.SelectedIndex = 0;
                Combobox_Interval.SelectedIndex = 0;
                Combobox_Countdown.IsEnabled = false;
                Combobox_Interval.IsEnabled = false;
            }
            else
            {
                Combobox_Countdown.IsEnabled = true;
                Combobox_Interval.IsEnabled = true;
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking only redraws the picture and the combo state for the remaining
            // combination.
            DrawPictureAndSetCombobox(CalcPart());
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
