/*
 * Holds the choices a measurement dialog binds to: which limbs carry a cuff, how many readings to
 * take, countdown and interval picks, posture and exclusion flags, and a rendered cuff-placement
 * picture for the chosen limbs. The four limb checkbox properties read and write bits of a single
 * BodyPart value, Part, and keep it to at most one leg, never drop the last arm, and a single arm
 * whenever a leg is added. Checking a leg disables and resets the count, countdown and interval
 * options through legChanged. The two commands hand control to the rest of the application through
 * the default messenger.
 */
using PropertyChanged;
using System;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using BriveLix.Models.Enums;
using Svg;
using System.IO;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace BriveLix.ViewModels
{
    public class OfficeIMeasureViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Settings are reloaded first; Part then starts at its default and setting
        /// leftArmIsChecked adds LeftArm, as no leg is checked yet, so the dialog opens with the
        /// left arm selected. The measure message carries this instance so its receiver can read
        /// every choice; the cancel message carries nothing.
        /// </summary>
        public OfficeIMeasureViewModel()
        {
            App.SettingsReload();

            leftArmIsChecked = true;

            measureCommand = new RelayCommand(() => Messenger.Default.EventInvoke(MessengerToken.OfficeIMeasureViewMeasure, this), true);
            cancelCommand = new RelayCommand(() => Messenger.Default.EventInvoke(MessengerToken.OfficeIMeasureViewClose), true);
        }

        /// <summary>
        /// Computed on every read, so each read loads and re-renders the SVG again; nothing is
        /// cached.
        /// </summary>
        public BitmapImage imageSource => imageSourceGet();
        private BitmapImage imageSourceGet()
        {
            Console.WriteLine("draw image");
            byte[] txt = null;
            // Any Part value not listed here, such as the default or a leg without an arm, leaves
            // txt null and the getter returns null.
            switch (Part)
            {
                case BodyPart.LeftArm:
                    txt = Properties.Resources.Cuff_LeftArm;
                    break;
                case BodyPart.RightArm:
                    txt = Properties.Resources.Cuff_RightArm;
                    break;
                case BodyPart.BothArm:
                    txt = Properties.Resources.Cuff_LeftArm_RightArm;
                    break;
                case BodyPart.LeftArm_LeftLeg:
                    txt = Properties.Resources.Cuff_LeftArm_LeftLeg;
                    break;
                case BodyPart.LeftArm_RightLeg:
                    txt = Properties.Resources.Cuff_LeftArm_RightLeg;
                    break;
                case BodyPart.RightArm_LeftLeg:
                    txt = Properties.Resources.Cuff_RightArm_LeftLeg;
                    break;
                case BodyPart.RightArm_RightLeg:
                    txt = Properties.Resources.Cuff_RightArm_RightLeg;
                    break;
                default:
                    break;
            }

            if (txt != null)
            {
                // The resource bytes are parsed as an SVG document, drawn to a bitmap and
                // converted to an image source.
                using (var ms = new MemoryStream(txt))
                {
                    var svgDocument = SvgDocument.Open<SvgDocument>(ms);
                    var bitmap = svgDocument.Draw();
                    return PrivateFunction.BitmapToImageSource(bitmap);
                }
            }
            return null;
        }
        public Option Options => ConnectionHelper.GetOptions();
        /// <summary>
        /// Default of 3 readings, chosen from the 1 to 6 offered by measureCountSource.
        /// </summary>
        public int measureCount { get; set; } = 3;
        public int[] measureCountSource => new int[] { 1, 2, 3, 4, 5, 6 };
        /// <summary>
        /// Index into countdownSource rather than a number of seconds; index 0 selects 15.
        /// </summary>
        public int countdownIndex { get; set; } = 0;
        public int[] countdownSource => new int[] { 15, 30, 45, 60, 300 };
        /// <summary>
        /// Index into intervalSource; index 0 selects 15.
        /// </summary>
        public int intervalIndex { get; set; } = 0;
        public int[] intervalSource => new int[] { 15, 30, 45, 60, 300 };
        public int postureIndex { get; set; } = 1;
        public bool firstExclude { get; set; } = false;

        private bool _measureCountIsEnable = true;
        public bool measureCountIsEnable
        {
            get => _measureCountIsEnable;
            set
            {
                if (value == _measureCountIsEnable) return;
                _measureCountIsEnable = value;
                // Disabling forces 2 readings, not the default 3, and re-enabling leaves that 2 in
                // place.
                if (!value) measureCount = 2;
            }
        }
        private bool _countdownIsEnable = true;
        public bool countdownIsEnable
        {
            get => _countdownIsEnable;
            set
            {
                if (value == _countdownIsEnable) return;
                _countdownIsEnable = value;
                if (!value) countdownIndex = 0;
            }
        }
        private bool _intervalIsEnable = true;
        public bool intervalIsEnable
        {
            get => _intervalIsEnable;
            set
            {
                if (value == _intervalIsEnable) return;
                _intervalIsEnable = value;
                if (!value) intervalIndex = 0;
            }
        }

        private BodyPart _Part { get; set; }
        public BodyPart Part
        {
            get => _Part;
            set
            {
                // Assigning the current value is a no-op.
                if (Part == value) return;
                _Part = value;
            }
        }



        public bool leftArmIsChecked
        {
            get => Part.HasFlag(BodyPart.LeftArm);
            set
            {
                if (leftArmIsChecked == value) return;
                if (value)
                {
                    // With a leg checked only one arm may be set, so the right arm is swapped out:
                    // LeftLeg | RightArm becomes LeftLeg | LeftArm.
                    if (rightLegIsChecked || leftLegIsChecked) Part = (Part & ~BodyPart.RightArm) | BodyPart.LeftArm;
                    else Part |= BodyPart.LeftArm;
                }
                else
                {
                    // Refuses to clear the last arm: with Part = LeftArm, setting this false
                    // returns and Part stays LeftArm.
                    if (!rightArmIsChecked && !value) return;
                    Part &= ~(BodyPart.LeftArm);
                }
            }
        }
        public bool rightArmIsChecked
        {
            get => Part.HasFlag(BodyPart.RightArm);
            set
            {
                if (rightArmIsChecked == value) return;
                if (value)
                {
                    // Mirror of the left-arm case: with a leg checked the left arm is swapped out
                    // for the right.
                    if (rightLegIsChecked || leftLegIsChecked) Part = (Part & ~BodyPart.LeftArm) | BodyPart.RightArm;
                    else Part |= BodyPart.RightArm;
                }
                else
                {
                    if (!leftArmIsChecked && !value) return;
                    Part &= ~(BodyPart.RightArm);
                }
            }
        }
        public bool leftLegIsChecked
        {
            get => Part.HasFlag(BodyPart.LeftLeg);
            set
            {
                if (leftLegIsChecked == value) return;
                if (value)
                {
                    // A leg is accepted only when both arms are not checked; otherwise the request
                    // is ignored and legChanged is skipped. The other leg is cleared, so RightLeg
                    // | LeftArm becomes LeftLeg | LeftArm.
                    if (!rightArmIsChecked || !leftArmIsChecked)
                        Part = (Part & ~BodyPart.RightLeg) | BodyPart.LeftLeg;
                    else return;
                }
                else
                {
                    Part &= ~(BodyPart.LeftLeg);
                }
                // Runs for both checking and unchecking; switching straight from one leg to the
                // other calls it with true again, which changes nothing since the enable setters
                // skip equal values.
                legChanged(value);
            }
        }
        public bool rightLegIsChecked
        {
            get => Part.HasFlag(BodyPart.RightLeg);
            set
            {
                if (rightLegIsChecked == value) return;
                if (value)
                {
                    if (!rightArmIsChecked || !leftArmIsChecked)
                        Part = (Part & ~BodyPart.LeftLeg) | BodyPart.RightLeg;
                    else return;
                }
                else
                {
                    Part &= ~(BodyPart.RightLeg);
                }
                legChanged(value);
            }
        }
        /// <summary>
        /// Checking a leg disables the three option groups, which resets measureCount to 2 and both
        /// indexes to 0; unchecking re-enables them without restoring earlier values.
        /// </summary>
        private void legChanged(bool value)
        {
            if (value)
            {
                measureCountIsEnable = false;
                countdownIsEnable = false;
                intervalIsEnable = false;
            }
            else
            {
                measureCountIsEnable = true;
                countdownIsEnable = true;
                intervalIsEnable = true;
            }
        }
        public bool repeatWhenErrorIsChecked { get; set; } = false;

        public ICommand measureCommand { get; set; }
        public ICommand cancelCommand { get; set; }
        /// <summary>
        /// Settable only inside this class, and the shown code leaves it false.
        /// </summary>
        public bool afibIsEnable { get; private set; } = false;
    }
}
