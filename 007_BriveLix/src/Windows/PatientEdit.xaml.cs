/*
 * Runs two WPF dialogs. PatientEdit creates or edits a patient record and the physician it points
 * to, writing both to App.DataBase.CN. Its constructors load every physician and every existing
 * patient ID once. Typing handlers filter input and flag duplicate IDs against that list, and
 * Button_OK_Click checks the fields again, fills in defaults and inserts or replaces the rows.
 * ProgramDevice picks a device-specific programming page, shows it in Frame_Program, and moves the
 * window once the page has loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using PropertyChanged;
using BriveLix.Models.DataBase;
using BriveLix.Models.Enums;

namespace BriveLix.Windows
{
    /// <summary>
    /// Interaction logic for Window_PatientEdit.xaml
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public partial class PatientEdit
    {
        /// <summary>
        /// Stays -1 unless the Patient constructor copies patient.Index into it.
        /// </summary>
        private readonly int index = -1;
        /// <summary>
        /// Both the string and the Patient constructors set this to false, so only the
        /// parameterless constructor leaves it true.
        /// </summary>
        private readonly bool IsNewMode = true;
        /// <summary>
        /// When set, Button_OK_Click changes this same object and saves it with InsertOrReplace;
        /// otherwise a new Patient is built and saved with Insert.
        /// </summary>
        private readonly Patient _patient;       //沒有帶 Patient_ID 時為 null

        private bool idChangedFlag = false;

        /// <summary>
        /// Builds a WPF XmlLanguage from the app's current culture name so bound controls can
        /// format values in that culture.
        /// </summary>
        public System.Windows.Markup.XmlLanguage cultureInfo_Current => System.Windows.Markup.XmlLanguage.GetLanguage(App.CultureInfo_Current.ToString());

        //インスタンスが生成されたときは、現在から遡る30年前の日付を表示する。
        public string PatientID { get; set; }
        public string PatientName { get; set; }
        public string PhysicianID { get; set; }
        public bool PatientID_Enable { get; set; } = true;
        public string PhysicianName { get; set; }
        public string PhysicianEmail { get; set; }
        public string PhysicianPhone { get; set; }
        /// <summary>
        /// Also the date that is converted to Unix seconds for Patient.DOB on save.
        /// </summary>
        public DateTime Date { get; set; } = DateTime.Now.AddYears(-30);   //生年月日
        public string DateText { get; set; }
        /// <summary>
        /// While true, TextBox_PatientID_TextChanged skips its duplicate-ID warning. The first edit
        /// that reaches another branch sets it back to false.
        /// </summary>
        private bool HasValue { get; set; }
        private string oriPatientID { get; set; }

        /// <summary>
        /// Physician IDs as strings, exposed through Items; Button_Click removes entries from it
        /// when a physician is deleted.
        /// </summary>
        private readonly ObservableCollection<string> _items = new ObservableCollection<string>();

        /// <summary>
        /// Physicians loaded once at construction. ComboBox_SelectionChanged looks up name, email
        /// and phone here, so rows added later are not seen.
        /// </summary>
        readonly List<Physician> list;
        /// <summary>
        /// IDs of all patients at construction time; both the live duplicate check and
        /// Button_OK_Click test against this list.
        /// </summary>
        readonly List<string> patientIdList;
        /// <summary>
        /// Constructor for a new patient: no original ID, and the ID-in-use tip starts hidden.
        /// </summary>
        public PatientEdit()
        {
            App.SettingsReload();

            InitializeComponent();
            DataContext = this;

            list = App.DataBase.CN.Table<Physician>().ToList();
            list.ForEach(x => _items.Add(x.ID.ToString()));

            patientIdList = new List<string>();
            var datas = App.DataBase.CN.Table<Patient>().ToList();
            datas.ForEach(x =>
            {
                patientIdList.Add(x.ID);
            });

            HasValue = false;
            IDTip.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Prefills only the ID. _patient stays null, so saving still goes through Insert.
        /// </summary>
        public PatientEdit(string PatientID)
        {
            App.SettingsReload();

            InitializeComponent();
            DataContext = this;

            list = App.DataBase.CN.Table<Physician>().ToList();
            list.ForEach(x => _items.Add(x.ID.ToString()));

            this.PatientID = PatientID;
            oriPatientID = PatientID;

            IsNewMode = false;

            idChangedFlag = false;

            patientIdList = new List<string>();
            //取得所有 Patient 目前有 ID
            var datas = App.DataBase.CN.Table<Patient>().ToList();
            datas.ForEach(x =>
            {
                patientIdList.Add(x.ID);
            });
        }

        /// <summary>
        /// Constructor for an existing patient: copies ID, name, physician, birth date and gender
        /// into the bound properties and radio buttons.
        /// </summary>
        public PatientEdit(Patient patient)
        {
            App.SettingsReload();

            InitializeComponent();
            _patient = patient;
            DataContext = this;

            list = App.DataBase.CN.Table<Physician>().ToList();
            list.ForEach(x => _items.Add(x.ID.ToString()));

            index = patient.Index;
            PatientID = patient.ID;
            PatientName = patient.Name;
            oriPatientID = patient.ID;

            patientIdList = new List<string>();

            HasValue = true;

            idChangedFlag = false;

            IDTip.Visibility = System.Windows.Visibility.Hidden;

            //取得所有 Patient 目前有 ID
            var datas = App.DataBase.CN.Table<Patient>().ToList();
            datas.ForEach(x =>
            {
                patientIdList.Add(x.ID);
            });

            PhysicianID = patient.Physician;
            // DOB holds Unix seconds, converted here to local time, which mirrors how
            // Button_OK_Click stores it.
            Date = DateTimeOffset.FromUnixTimeSeconds(patient.DOB).ToLocalTime().DateTime;
            // For any other value no radio button is checked, and Button_OK_Click would then save
            // Gender.Other.
            switch (patient.Gender)
            {
                case Gender.Male:
                    Sex_Male.IsChecked = true;
                    break;
                case Gender.Female:
                    Sex_Female.IsChecked = true;
                    break;
                case Gender.Other:
                    Sex_Other.IsChecked = true;
                    break;
                default:
                    break;
            }
        }

        private void FormLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        public System.Collections.IEnumerable Items => _items;

        /// <summary>
        /// After a Yes answer, deletes the physician whose ID matches PhysicianID. Only the key is
        /// set on the object passed to Delete. The ID is then removed from the combo list and the
        /// field is cleared. It never reads sender or e, so Button_OK_Click can call it with nulls.
        /// </summary>
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (MessageBox.Show(this, LocalizeHelper.GetLocalizedValue<string>("RemovePhysician").ToString(),
                LocalizeHelper.GetLocalizedValue<string>("Alert").ToString(),
                System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
            {
                var Physician = new Physician() { ID = PhysicianID };
                App.DataBase.CN.Delete(Physician);
                _items.Remove(PhysicianID);
                PhysicianID = "";
            }
        }

        /// <summary>
        /// Lets the user drag the window by holding the left button anywhere on it.
        /// </summary>
        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Strips disallowed characters from the ID box and then shows or hides the ID-in-use tip,
        /// enabling or disabling the OK button to match.
        /// </summary>
        private void TextBox_PatientID_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            var txtPatientID = (sender as System.Windows.Controls.TextBox);

            // Matches every run of characters other than ASCII letters, digits, hyphen and space,
            // so they are removed.
            Regex regex = new Regex(@"[^a-zA-Z0-9- ]+");

            // Unhooked while Text is reassigned, so the assignment does not run this handler
            // again.
            txtPatientID.TextChanged -= TextBox_PatientID_TextChanged;
            int cursorPositionAtSelectionStart = txtPatientID.SelectionStart;

            int lengthBeforeRegexFiltering = txtPatientID.Text.Length;

            txtPatientID.Text = regex.Replace(txtPatientID.Text, "");
            // Moves the caret left by the number of removed characters. Example: typing '#' into
            // "AB" gives "AB#" with the caret at 3; the length drops from 3 to 2, so the caret
            // goes to 3-1=2.
            txtPatientID.SelectionStart = Math.Max(cursorPositionAtSelectionStart - (lengthBeforeRegexFiltering - txtPatientID.Text.Length), 0);
            txtPatientID.TextChanged += TextBox_PatientID_TextChanged;

            // The original ID of the record being edited is never treated as a duplicate.
            if (txtPatientID.Text.Equals(oriPatientID))
            {
                txtPatientID.TextChanged -= TextBox_PatientID_TextChanged;

                IDTip.Visibility = System.Windows.Visibility.Hidden;
                Patient_OK_Button.IsEnabled = true;

                HasValue = false;

                idChangedFlag = true;
                txtPatientID.TextChanged += TextBox_PatientID_TextChanged;
            }
            else if (patientIdList.Contains(txtPatientID.Text) && HasValue.Equals(false))
            {
                // The ID belongs to another patient, so saving is blocked until the text changes.
                IDTip.Visibility = System.Windows.Visibility.Visible;
                Patient_OK_Button.IsEnabled = false;
            }
            else
            {
                txtPatientID.TextChanged -= TextBox_PatientID_TextChanged;

                IDTip.Visibility = System.Windows.Visibility.Hidden;
                Patient_OK_Button.IsEnabled = true;

                HasValue = false;

                idChangedFlag = true;
                txtPatientID.TextChanged += TextBox_PatientID_TextChanged;
            }
        }

        //日付変更時
        private void Date_SelectedDateChange(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Rebuilds the displayed birth-date text whenever the picker selection changes.
            DateText = new DateTimeOffset(Date).GetFormatedDateString(); //要 import  ClassLibrary_Extensions (Flier.Toolbox.Text.dll)
        }

        /// <summary>
        /// Checks the fields in order (delete marker, ID and name, physician, existing ID,
        /// duplicate), then saves the physician and the patient and closes. Any failed check shows
        /// a message and returns without writing anything.
        /// </summary>
        private void Button_OK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (PhysicianEmail == "-delete-" && PhysicianEmail == "-delete-")
            {
                // An email of "-delete-" deletes the selected physician instead of saving.
                Button_Click(null, null);
                return;
            }

            // Whitespace-only values count as missing.
            if (string.IsNullOrWhiteSpace(PatientID) || string.IsNullOrWhiteSpace(PatientName))
            {
                MessageBox.Show(this, LocalizeHelper.GetLocalizedValue<string>("PatientIDandNamecantbenull").ToString());
                return;
            }

            if (string.IsNullOrWhiteSpace(ComboBox_Physician.Text))
            {
                MessageBox.Show(this, LocalizeHelper.GetLocalizedValue<string>("PhysicianIDcantbenull").ToString());
                return;
            }
            if (!IsNewMode && App.DataBase.CN.Table<Patient>().Where(x => x.ID == PatientID).Count() > 0)
            {
                MessageBox.Show(this, string.Format(LocalizeHelper.GetLocalizedValue<string>("PatientID0isexist").ToString(), PatientID));
                return;
            }
            // The typed combo text wins over the bound PhysicianID, so a physician ID that is not
            // in the list can be entered.
            PhysicianID = ComboBox_Physician.Text;

            string selectTrim = PatientID.Trim();
            string physicianIDTrim = PhysicianID.Trim();

            // The ID is trimmed before this comparison, so an untrimmed original would not match
            // here.
            if (selectTrim.Equals(oriPatientID))
            {
                IDTip.Visibility = System.Windows.Visibility.Hidden;
                Patient_OK_Button.IsEnabled = true;
            }
            else if (patientIdList.Contains(selectTrim))
            {
                // Repeats the live duplicate check at save time, using the trimmed ID.
                MessageBox.Show(this, string.Format(LocalizeHelper.GetLocalizedValue<string>("PatientEdit_ID_InUse_Tooltip").ToString()));
                IDTip.Visibility = System.Windows.Visibility.Visible;
                Patient_OK_Button.IsEnabled = false;
                return;
            }

            // Age is whole years from the elapsed ticks turned into a DateTime, minus one.
            // Example: born 30.5 years ago gives year 31, so age 30. A future date gives a
            // negative age.
            var patient = _patient ?? new Patient();

            //パーソンの年齢計算
            patient.Age = DateTime.Now.Ticks < Date.Ticks ? (new DateTime(Date.Ticks - DateTime.Now.Ticks).Year - 1) * -1 : new DateTime(DateTime.Now.Ticks - Date.Ticks).Year - 1;
            patient.DOB = new DateTimeOffset(Date).ToUnixTimeSeconds();
            patient.Gender = Sex_Male.IsChecked == true ? Gender.Male : Sex_Female.IsChecked == true ? Gender.Female : Gender.Other;
            patient.ID = selectTrim;
            patient.Name = PatientName;
            patient.Physician = physicianIDTrim;
            // Threshold defaults are applied only where the stored value is zero or empty, so
            // values already on an edited patient are kept.
            patient.DaySYS = patient.DaySYS == 0 ? 135 : patient.DaySYS;
            patient.NightSYS = patient.NightSYS == 0 ? 120 : patient.NightSYS;
            patient.DayDIA = patient.DayDIA == 0 ? 85 : patient.DayDIA;
            patient.NightDIA = patient.NightDIA == 0 ? 70 : patient.NightDIA;
            patient.Threshold_24Hour = string.IsNullOrEmpty(patient.Threshold_24Hour) ? "130,80" : patient.Threshold_24Hour;
            if (string.IsNullOrEmpty(patient.Spare2))
            {
                // A generated UUID is stored in Spare2 once and kept on later saves; ProgramDevice
                // sends it to the device in place of IDs longer than 11 characters.
                patient.Spare2 = PrivateFunction.GeneratePatientTableUserUUID();
                Console.WriteLine(patient.Spare2);
            }

            // Upserts the physician by trimmed ID: inserts a new row or overwrites name, email and
            // phone on the existing one.
            var defaultPhysician = App.DataBase.CN.Table<Physician>().Where(x => x.ID == physicianIDTrim).ToList();
            if (defaultPhysician.Count() == 0)
            {
                // defaultPhysicianのIDには今入力中のPhysicianのIDを入れる。
                // defaultPhysicianのNAME,EMAILも入力中の名前、Emailを保存する。
                App.DataBase.CN.Insert(new Physician() { ID = physicianIDTrim, Name = PhysicianName, Email = PhysicianEmail, Phone = PhysicianPhone });
            }
            else
            {
                // ID に登録済みの場合はAlertメッセージ表出なしで新しい値で登録する
                defaultPhysician.FirstOrDefault().Name = PhysicianName;
                defaultPhysician.FirstOrDefault().Email = PhysicianEmail;
                defaultPhysician.FirstOrDefault().Phone = PhysicianPhone;
                App.DataBase.CN.Update(defaultPhysician.FirstOrDefault());
            }

            // A record built from the string or parameterless constructor is inserted; an edited
            // Patient object replaces its row.
            if (_patient == null)
                App.DataBase.CN.Insert(patient);
            else
                App.DataBase.CN.InsertOrReplace(patient);

            Close();
        }

        private void Button_Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Filters the combo text with the same pattern as the ID box, then refills the physician
        /// details from the cached list.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Regex regex = new Regex(@"[^a-zA-Z0-9- ]+");
            var comboBox = sender as System.Windows.Controls.ComboBox;
            comboBox.Text = regex.Replace(comboBox.Text, "");
            //从医生的名单中找出是否有匹配的doctorID,有则替换PhysicianName,Email,Phone
            var physician = list.Where(x => x.ID == PhysicianID).FirstOrDefault();
            // The lookup uses the bound PhysicianID, and when nothing matches all three detail
            // fields are blanked.
            PhysicianName = physician == null ? "" : physician.Name;
            PhysicianEmail = physician == null ? "" : physician.Email;
            PhysicianPhone = physician == null ? "" : physician.Phone;
        }
    }

    /// <summary>
    /// 指定 Program Device 設定的 Dialog 視窗
    /// </summary>
    public partial class ProgramDevice
    {
        /// <summary>
        /// The shared state passed in; it is set only after the page is built and hooked up.
        /// </summary>
        public Variable Variable { get; }

        /// <summary>
        /// Stays an empty Page for devices that have no programming page, so the frame still gets
        /// content.
        /// </summary>
        readonly System.Windows.Controls.Page page = new System.Windows.Controls.Page();
        /// <summary>
        /// Chooses the page from the device type and, for some devices, the protocol or firmware
        /// version. The selected patient's ID or UUID is passed to that page.
        /// </summary>
        public ProgramDevice(ConnectionHelper.DeviceEnum device, Variable variable)
        {
            InitializeComponent();
            // Device 決定 Program 
            switch (device)
            {
                case ConnectionHelper.DeviceEnum.TalleTixO3_II:
                    int SaveProtocolIDValue = variable.SaveProtocolID;
                    // Protocol IDs of 1005 and above get the five-schedule page, which also
                    // receives both ABPM objects.
                    if (SaveProtocolIDValue >= 1005)
                    {
                        page = new Pages.Program_FiveSchedule_ABPM(this, variable.PatientSelected.ID, variable.O3_1G_ABPM_Obj, variable.O3_2G_ABPM_Obj);
                    }
                    else
                    {
                        page = new Pages.Program_ABPM(this, variable.PatientSelected.ID);
                    }
                    break;
                case ConnectionHelper.DeviceEnum.TalleTixO3_I:
                    // The WH033/034/035 and WH03A/03B/03C firmware versions use the five-schedule
                    // page. Other O3_I versions use the single ABPM page.
                    if (ConnectionHelper.ZENRANIX_I.ZENRANIX_I_Ver == ZENRANIX_I.Enum.ZENRANIX_I_Ver.WH033
                        || ConnectionHelper.ZENRANIX_I.ZENRANIX_I_Ver == ZENRANIX_I.Enum.ZENRANIX_I_Ver.WH034
                        || ConnectionHelper.ZENRANIX_I.ZENRANIX_I_Ver == ZENRANIX_I.Enum.ZENRANIX_I_Ver.WH035
                        || ConnectionHelper.ZENRANIX_I.ZENRANIX_I_Ver == ZENRANIX_I.Enum.ZENRANIX_I_Ver.WH03A
                        || ConnectionHelper.ZENRANIX_I.ZENRANIX_I_Ver == ZENRANIX_I.Enum.ZENRANIX_I_Ver.WH03B
                        || ConnectionHelper.ZENRANIX_I.ZENRANIX_I_Ver == ZENRANIX_I.Enum.ZENRANIX_I_Ver.WH03C)
                    page = new Pages.Program_FiveSchedule_ABPM(this, variable.PatientSelected.ID, variable.O3_1G_ABPM_Obj, variable.O3_2G_ABPM_Obj);
                    else
                    {
                        // IDs longer than 11 characters are replaced by the patient's Spare2 UUID.
                        if (variable.PatientSelected.ID.Length > 11) //2022/08/18 判断病人ID是不是超过11位
                        {
                            page = new Pages.Program_ABPM(this, variable.PatientSelected.Spare2);
                        }
                        else
                        {
                            page = new Pages.Program_ABPM(this, variable.PatientSelected.ID);
                        }
                    }
                    break;
                case ConnectionHelper.DeviceEnum.Office_II:
                    page = new Pages.Program_Office(this);
                    break;
                // These cases leave the empty default page in place.
                case ConnectionHelper.DeviceEnum.TalleTixOffice_Vasculr:
                    break;
                case ConnectionHelper.DeviceEnum.TalleTixHome:
                    break;
                default:
                    break;
            }

            // Shows the chosen page inside the window's frame.
            Frame_Program.Content = page;

            // Subscribed after the page is assigned, so the handler is attached to the page that
            // is actually shown.
            page.Loaded += Page_Loaded;
            // Raising WindowClose closes this window.
            WindowClose += (sender, e) => { Close(); };

            Variable = variable;
        }

        protected event EventHandler WindowClose;

        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Shifts the window left and up by half the page's rendered size, which is only known
            // after the page has loaded.
            Left -= page.ActualWidth / 2d;
            Top -= page.ActualHeight / 2d;
        }

        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}
