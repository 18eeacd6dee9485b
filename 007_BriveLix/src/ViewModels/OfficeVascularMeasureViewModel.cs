/*
 * View model for the vascular measurement setup dialog. When a device is connected, it loads the
 * device's stored blood pressure settings and exposes them as notifying properties. On Measure it
 * sends a new Setting_BPM, with the chosen body part, posture and repeat flag, through the
 * MvvmLight messenger; Cancel sends a close message with no payload. Body part selection is one
 * flags value, Part, from which the four limb check boxes and the cuff picture are derived.
 * Setters compare before storing and raise PropertyChanged by the name taken from a lambda.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Svg;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WBP_Office_Vascular;
using WBP_Office_Vascular.Class;
using WBP_Office_Vascular.Enum;
using WBP_Office_Vascular.SendMessage;


namespace BriveLix.ViewModels
{
    using Enums = BriveLix.Models.Enums;

    public class OfficeVascularMeasureViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Settings are reloaded first, the left arm starts selected, and device settings are read
        /// last. The commands read fields only when they run, so values loaded afterwards are the
        /// ones that get sent.
        /// </summary>
        public OfficeVascularMeasureViewModel()
        {
            App.SettingsReload();
            leftArmIsChecked = true;
            // The settings are built from current values when the command runs.
            // SW_AVG_no_include_first is set only above two readings and SW_AFib only above one,
            // so 3 readings set both, 2 set only AFib and 1 sets neither. Child mode sends the
            // chosen pressure, or 0 when unchecked, and the silent switch is always set. Interval
            // and rest values are looked up by index; for example, interval index 2 sends 60.
            measureCommand = new RelayCommand(() => Messenger.Default.EventInvoke(MessengerToken.OfficeVascularMeasureViewMeasure,
                (new Setting_BPM
                {
                    AutoMeasureNumber = measureCount,
                    SW_AVG_no_include_first = (measureCount > 2),
                    Height = height,
                    HI_infPressure = (Enum_HI_infPressure)(childModeIsChecked ? childMode : 0),
                    IntervalTime = intervalSource[intervalIndex],
                    RestTime = countdownSource[countdownIndex],
                    SW_CBP = cbpIsChecked,
                    SW_hide = bpReadingHide,
                    SW_SEL_silent = true,
                    SW_AFib = (measureCount > 1),
                    SW_AMPM = ampm,
                    SW_Kpa = kpa,
                },
                Part.ToHistoryMode(), (Enums.Posture)postureIndex, repeatWhenErrorIsChecked)), true);
            cancelCommand = new RelayCommand(() => Messenger.Default.EventInvoke(MessengerToken.OfficeVascularMeasureViewClose, null), true);
            settingLoad();
        }

        /// <summary>
        /// Copies the device's stored settings into the properties through their setters, so bound
        /// controls update. It does nothing without a connected device or when the read reports
        /// failure.
        /// </summary>
        private void settingLoad()
        {
            // The null-conditional check also covers a missing Vascular object.
            if (ConnectionHelper.Vascular?.Connected != true) return;
            var re = ConnectionHelper.Vascular.SendMessage(ToCommand.settingRead_BPM());
            if (re.Item1)
            {
                var set = re.Item2.Data as Setting_BPM;
                height = set.Height;
                measureCount = set.AutoMeasureNumber;
                cbpIsChecked = set.SW_CBP;
                // IndexOf gives -1 when the stored time is not one of the listed values; the first
                // entry is then selected.
                intervalIndex = Math.Max(0, intervalSource.ToList().IndexOf(set.IntervalTime));

                // A stored pressure of zero means child mode is off. The selector then presets the
                // _180 member, so turning child mode on later starts from that value instead of 0.
                childModeIsChecked = (int)set.HI_infPressure != 0;
                if ((uint)set.HI_infPressure == 0)
                    childMode = (int)Enum_HI_infPressure._180;
                else
                    childMode = (int)set.HI_infPressure;


                // Same fallback as the interval: a stored rest time of 45, which is not in the
                // list, selects index 0, which is 15.
                countdownIndex = Math.Max(0, Array.IndexOf(countdownSource, set.RestTime));
                measureCount = set.AutoMeasureNumber;
                bpReadingHide = set.SW_hide;
                firstExclude = set.SW_AVG_no_include_first;
                afibIsEnable = set.SW_AFib;
                ampm = set.SW_AMPM;
                kpa = set.SW_Kpa;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Enums.BodyPart _partValue;

        /// <summary>
        /// Recomputed on every read, not cached: each PropertyChanged for it makes WPF re-read the
        /// getter, which renders the SVG again.
        /// </summary>
        public BitmapImage imageSource => imageSourceGet();
        private BitmapImage imageSourceGet()
        {
            System.Console.WriteLine("draw image");

            byte[] svgByte = null;
            // Only the seven listed combinations have a picture; any other Part value leaves
            // svgByte null, so the getter returns null.
            switch (Part)
            {
                case Enums.BodyPart.LeftArm:
                    svgByte = Properties.Resources.Cuff_LeftArm;
                    break;
                case Enums.BodyPart.RightArm:
                    svgByte = Properties.Resources.Cuff_RightArm;
                    break;
                case Enums.BodyPart.BothArm:
                    svgByte = Properties.Resources.Cuff_LeftArm_RightArm;
                    break;
                case Enums.BodyPart.LeftArm_LeftLeg:
                    svgByte = Properties.Resources.Cuff_LeftArm_LeftLeg;
                    break;
                case Enums.BodyPart.LeftArm_RightLeg:
                    svgByte = Properties.Resources.Cuff_LeftArm_RightLeg;
                    break;
                case Enums.BodyPart.RightArm_LeftLeg:
                    svgByte = Properties.Resources.Cuff_RightArm_LeftLeg;
                    break;
                case Enums.BodyPart.RightArm_RightLeg:
                    svgByte = Properties.Resources.Cuff_RightArm_RightLeg;
                    break;
            }
            if (svgByte == null) return null;
            // The SVG is parsed from the resource bytes, drawn to a System.Drawing bitmap and
            // turned into a WPF image; the stream is disposed once drawing is done.
            using (MemoryStream stream = new MemoryStream(svgByte))
            {
                SvgDocument svgDocument = Svg.SvgDocument.Open<SvgDocument>(stream);
                System.Drawing.Bitmap btp = svgDocument.Draw();
                return btp.BitmapToImageSource();
            }
        }

        /// <summary>
        /// Queried from ConnectionHelper on every read; heightEnabled depends on it.
        /// </summary>
        public Enums.Option Options => ConnectionHelper.GetOptions();

        public int measureCount
        {
            set
            {
                if (measureCount == value) return;
                _measureCount = value;
                Raise(() => measureCount);
            }
            get => _measureCount;
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int _measureCount;
        /// <summary>
        /// Choices for measureCount, which holds the chosen value itself rather than an index.
        /// </summary>
        public int[] measureCountSource => new[] { 1, 2, 3, 4, 5, 6 };

        /// <summary>
        /// Index into countdownSource. The sent rest time is countdownSource[countdownIndex], so
        /// the index must stay between 0 and 6.
        /// </summary>
        public int countdownIndex
        {
            set
            {
                if (countdownIndex == value) return;
                _countdownIndex = value;
                Raise(() => countdownIndex);
            }
            get => _countdownIndex;
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _countdownIndex;
        /// <summary>
        /// A new array is created on each read; the interval and countdown lists hold the same
        /// seven values.
        /// </summary>
        public int[] countdownSource => new[] { 15, 30, 60, 120, 180, 240, 300 };

        /// <summary>
        /// Index into intervalSource, with the same range rule as countdownIndex.
        /// </summary>
        public int intervalIndex
        {
            set
            {
                if (intervalIndex == value) return;
                _intervalIndex = value;
                Raise(() => intervalIndex);
            }
            get => _intervalIndex;
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _intervalIndex;
        public int[] intervalSource => new[] { 15, 30, 60, 120, 180, 240, 300 };

        /// <summary>
        /// Cast straight to Posture when measuring; it starts at 1.
        /// </summary>
        public int postureIndex
        {
            set
            {
                if (postureIndex == value) return;
                _postureIndex = value;
                Raise(() => postureIndex);
            }
            get => _postureIndex;
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int _postureIndex = 1;

        /// <summary>
        /// When unchecked, the command sends pressure 0, whatever childMode holds.
        /// </summary>
        public bool childModeIsChecked
        {
            set
            {
                if (childModeIsChecked == value) return;
                _childModeIsChecked = value;
                Raise(() => childModeIsChecked);
            }
            get => _childModeIsChecked;
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool _childModeIsChecked;

        /// <summary>
        /// Holds a pressure value from childModeSource, not an index, and is cast to the pressure
        /// enum when sent.
        /// </summary>
        public int childMode
        {
            set
            {
                if (childMode == value) return;
                _childMode = value;
                Raise(() => childMode);
            }
            get => _childMode;
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int _childMode;
        public int[] childModeSource => new[] { 160, 180, 200, 220, 240 };

        public bool bpReadingHide
        {
            set
            {
                if (bpReadingHide == value) return;
                _bpReadingHide = value;
                Raise(() => bpReadingHide);
            }
            get => _bpReadingHide;
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool _bpReadingHide = false;

        public bool cbpIsChecked
        {
            set
            {
                if (cbpIsChecked == value) return;
                _cbpIsChecked = value;
                Raise(() => cbpIsChecked);
            }
            get => _cbpIsChecked;
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool _cbpIsChecked;

        public bool firstExclude
        {
            set
            {
                if (firstExclude == value) return;
                _firstExclude = value;
                Raise(() => firstExclude);
            }
            get => _firstExclude;
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool _firstExclude = false;


        /// <summary>
        /// Turning this off also forces measureCount to 2, after the enabled state has been
        /// announced.
        /// </summary>
        public bool measureCountIsEnable
        {
            set
            {
                if (_measureCountIsEnable == value) return;
                _measureCountIsEnable = value;
                Raise(() => measureCountIsEnable);
                if (value == false) measureCount = 2;
            }
            get => _measureCountIsEnable;
        }
        private bool _measureCountIsEnable = true;

        public bool countdownIsEnable
        {
            set
            {
                if (_countdownIsEnable == value) return;
                _countdownIsEnable = value;
                Raise(() => countdownIsEnable);
            }
            get => _countdownIsEnable;
        }
        private bool _countdownIsEnable = true;
        public bool intervalIsEnable
        {
            set
            {
                if (_intervalIsEnable == value) return;
                _intervalIsEnable = value;
                Raise(() => intervalIsEnable);
            }
            get => _intervalIsEnable;
        }
        private bool _intervalIsEnable = true;


        /// <summary>
        /// The getter recomputes the value from the device options on each read: it is enabled when
        /// PWV or CBP is present. A value set through the setter therefore lasts only until the
        /// next read, though the setter still raises the change so bindings re-read.
        /// </summary>
        public bool heightEnabled
        {
            get
            {
                if (Options.HasPWV() || Options.HasCBP())
                {
                    _heightEnabled = true;
                }
                else
                {
                    _heightEnabled = false;
                }
                return _heightEnabled;
            }
            set
            {
                if (_heightEnabled == value) return;
                _heightEnabled = value;
                Raise(() => heightEnabled);
            }
        }
        private bool _heightEnabled = true;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int _heightValue = 170;
        /// <summary>
        /// Private setter that raises the change for both height and _height; the public height
        /// setter does the clamping.
        /// </summary>
        private int _height
        {
            set
            {
                if (_heightValue == value) return;
                _heightValue = value;
                Raise(() => height);
                Raise(() => _height);
            }
            get => _heightValue;
        }
        /// <summary>
        /// The value is clamped to 120..210 after storing. Setting 250 stores 250 and then 210,
        /// raising the change at each step; setting 100 ends at 120.
        /// </summary>
        public int height
        {
            get => _height;
            set
            {
                if (height == value) return;
                _height = value;
                if (_height > 210) _height = 210;
                if (_height < 120) _height = 120;
                Raise(() => height);
            }
        }

        /// <summary>
        /// Changing Part also notifies the image and the four limb check boxes, since all of them
        /// are computed from it.
        /// </summary>
        private Enums.BodyPart _Part
        {
            set
            {
                if (_partValue == value) return;
                _partValue = value;
                Raise(() => Part);
                Raise(() => imageSource);
                Raise(() => leftArmIsChecked);
                Raise(() => rightArmIsChecked);
                Raise(() => leftLegIsChecked);
                Raise(() => rightLegIsChecked);
                Raise(() => _Part);
            }
            get => _partValue;
        }
        public Enums.BodyPart Part
        {
            get => _Part;
            set
            {
                if (Part == value) return;
                _Part = value;
                Raise(() => imageSource);
                Raise(() => leftArmIsChecked);
                Raise(() => rightArmIsChecked);
                Raise(() => leftLegIsChecked);
                Raise(() => rightLegIsChecked);
                Raise(() => Part);
            }
        }
        /// <summary>
        /// Checking the left arm while a leg is selected swaps out the right arm, since only one
        /// arm may go with a leg; with no leg, the left arm is added, so both arms can be selected.
        /// Unchecking is honoured only when the right arm stays checked. A refused change is still
        /// raised, which makes the check box re-read the getter and show the old state.
        /// </summary>
        public bool leftArmIsChecked
        {
            get => Part.HasFlag(Enums.BodyPart.LeftArm);
            set
            {
                if (leftArmIsChecked == value) return;
                if (value == true)
                {
                    if (rightLegIsChecked || leftLegIsChecked)
                        Part = (Part & ~Enums.BodyPart.RightArm) | Enums.BodyPart.LeftArm;
                    else
                        Part = Part | Enums.BodyPart.LeftArm;
                }
                else if (value == false && rightArmIsChecked == true)
                {
                    Part = Part & ~Enums.BodyPart.LeftArm;
                }

                Raise(() => leftArmIsChecked);
            }
        }

        /// <summary>
        /// Mirror of leftArmIsChecked: a selected leg swaps out the left arm, and unchecking
        /// requires the left arm to stay checked.
        /// </summary>
        public bool rightArmIsChecked
        {
            get => Part.HasFlag(Enums.BodyPart.RightArm);
            set
            {
                if (rightArmIsChecked == value) return;
                if (value == true)
                {
                    if (rightLegIsChecked || leftLegIsChecked)
                        Part = (Part & ~Enums.BodyPart.LeftArm) | Enums.BodyPart.RightArm;
                    else
                        Part = Part | Enums.BodyPart.RightArm;
                }
                else if (value == false && leftArmIsChecked == true)
                {
                    Part = Part & ~Enums.BodyPart.RightArm;
                }

                Raise(() => rightArmIsChecked);
            }
        }
        /// <summary>
        /// Checking a leg replaces the other leg, so at most one leg is chosen, and the check is
        /// refused while both arms are checked; for example, LeftArm|RightLeg becomes
        /// LeftArm|LeftLeg. Unchecking always clears it, and the final raise resyncs the check box
        /// after a refusal.
        /// </summary>
        public bool leftLegIsChecked
        {
            get => Part.HasFlag(Enums.BodyPart.LeftLeg);
            set
            {
                if (leftLegIsChecked == value) return;
                if (value == true)
                {
                    if (!(rightArmIsChecked && leftArmIsChecked))
                        Part = (Part & ~Enums.BodyPart.RightLeg) | Enums.BodyPart.LeftLeg;
                }
                else
                {
                    Part = Part & ~Enums.BodyPart.LeftLeg;
                }
                Raise(() => leftLegIsChecked);
            }
        }
        /// <summary>
        /// Mirror of leftLegIsChecked with the legs exchanged.
        /// </summary>
        public bool rightLegIsChecked
        {
            get => Part.HasFlag(Enums.BodyPart.RightLeg);
            set
            {
                if (rightLegIsChecked == value) return;
                if (value == true)
                {
                    if (!(rightArmIsChecked && leftArmIsChecked))
                        Part = (Part & ~Enums.BodyPart.LeftLeg) | Enums.BodyPart.RightLeg;
                }
                else
                {
                    Part = Part & ~Enums.BodyPart.RightLeg;
                }
                Raise(() => rightLegIsChecked);
            }
        }

        /// <summary>
        /// Passed as the last argument of the measure message, next to the settings object.
        /// </summary>
        public bool repeatWhenErrorIsChecked
        {
            set
            {
                if (repeatWhenErrorIsChecked == value) return;
                _repeatWhenErrorIsChecked = value;
                Raise(() => repeatWhenErrorIsChecked);
            }
            get => _repeatWhenErrorIsChecked;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool _repeatWhenErrorIsChecked = false;



        public ICommand measureCommand
        {
            set
            {
                if (System.Object.Equals(measureCommand, value)) return;
                _measureCommand = value;
                Raise(() => measureCommand);
            }
            get => _measureCommand;
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private ICommand _measureCommand;
        public ICommand cancelCommand
        {
            set
            {
                if (System.Object.Equals(cancelCommand, value)) return;
                _cancelCommand = value;
                Raise(() => cancelCommand);
            }
            get => _cancelCommand;
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private ICommand _cancelCommand;

        /// <summary>
        /// Only settingLoad sets this, from the device's AFib switch; the measure command derives
        /// that switch from measureCount instead.
        /// </summary>
        public bool afibIsEnable
        {
            private set
            {
                if (afibIsEnable == value) return;
                _afibIsEnable = value;
                Raise(() => afibIsEnable);
            }
            get => _afibIsEnable;
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool _afibIsEnable;

        /// <summary>
        /// Set only from the device and sent back unchanged in the measure settings.
        /// </summary>
        public WBP_Office_Vascular.Enum.Enum_AMPM ampm
        {
            get => _ampm;
            private set
            {
                if (_ampm == value) return;
                _ampm = value;
                Raise(() => ampm);
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private WBP_Office_Vascular.Enum.Enum_AMPM _ampm;

        /// <summary>
        /// Like ampm, it is read from the device and returned as is.
        /// </summary>
        public Enum_PressureUnit kpa
        {
            get => _kpa;
            private set
            {
                if (_kpa == value) return;
                _kpa = value;
                Raise(() => kpa);
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Enum_PressureUnit _kpa;

        /// <summary>
        /// NonSerialized on the backing field keeps subscribers out of any serialization of this
        /// object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Takes the property name from a lambda such as () =&gt; height; the body must be a member
        /// access, or the cast throws.
        /// </summary>
        protected void Raise<T>(Expression<Func<T>> property)
        {
            var name = ((MemberExpression)property.Body).Member.Name;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
