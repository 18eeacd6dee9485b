/*
 * Holds the patient, physician, hospital, logo and output-folder values that the XAML binds to,
 * and exposes commands that each publish a message through the default Messenger on a Guid token
 * belonging to this object. The Property constructor builds every command and then registers its
 * own handlers for the image, open-folder and choose-folder tokens, so those three commands loop
 * back into this same object. The PDF, XLSX, HL7 and FHIR tokens get no handler here, so a
 * listener must register using the matching token property. Setters raise change notifications
 * only when the value really changes.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using PropertyChanged;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using BriveLix.Models;
using BriveLix.ViewModels;
using static BriveLix.Views.Customization;

namespace BriveLix.Views
{
    /// <summary>
    /// Customization.xaml 的互動邏輯
    /// </summary>
    public partial class Customization : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Customization()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bindable state for the control: plain string values plus commands, with change
        /// notification raised through ViewModelBase.RaisePropertyChanged.
        /// </summary>
        public class Property : ViewModelBase
        {
            /// <summary>
            /// Backing fields for the public properties below; the command fields are written only
            /// through private setters called from the constructor.
            /// </summary>
            private string PatientIDjs;
            private string Physicianjs;
            private string CentreHospitaljs;
            private string CustomizedLogojs;
            private string Customizedfolderjs;
            private ICommand GeneratePDFCommandjs;
            private ICommand GenerateXLSXCommandjs;
            private ICommand SelectImageCommandjs;
            private ICommand OpenFolderCommandjs;
            private ICommand CustomizePathCommandjs;
            private ICommand GenerateHL7Commandjs;
            private ICommand OpenFhirCommandjs;

            /// <summary>
            /// Each token is a new Guid for every Property instance, so two instances never share a
            /// channel: a command only reaches handlers registered with the same instance's token.
            /// </summary>
            public Guid GeneratePDFToken { get; } = Guid.NewGuid();
            public Guid GenerateXLSXToken { get; } = Guid.NewGuid();
            public Guid SelectImageToken { get; } = Guid.NewGuid();
            public Guid OpenFolderToken { get; } = Guid.NewGuid();
            public Guid CustomizeFolderToken { get; } = Guid.NewGuid();
            public Guid GenerateHL7Token { get; } = Guid.NewGuid();
            public Guid OpenFhirToken { get; } = Guid.NewGuid();
            public Property()
            {
                // Publishes with a null payload; no handler here reads the message argument, the
                // token alone selects the action.
                GeneratePDFCommand = new RelayCommand(() =>
                {
                    Messenger.Default.EventInvoke(GeneratePDFToken, null);
                });

                GenerateXLSXCommand = new RelayCommand(() =>
                {
                    Messenger.Default.EventInvoke(GenerateXLSXToken, null);
                });

                OpenFolderCommand = new RelayCommand(() =>
                {
                    Messenger.Default.EventInvoke(OpenFolderToken, null);
                });

                SelectImageCommand = new RelayCommand(() =>
                {
                    Messenger.Default.EventInvoke(SelectImageToken, null);
                });

                CustomizePathCommand = new RelayCommand(() =>
                {
                    Messenger.Default.EventInvoke(CustomizeFolderToken, null);
                });

                GenerateHL7Command = new RelayCommand(() =>
                {
                    Messenger.Default.EventInvoke(GenerateHL7Token, null);
                });

                OpenFhirCommand = new RelayCommand(() =>
                {
                    Messenger.Default.EventInvoke(OpenFhirToken, null);
                });

                // Registered with this instance's own token, so executing SelectImageCommand opens
                // the file dialog here and writes the chosen path into CustomizedLogo.
                Messenger.Default.EventRegister(this, SelectImageToken, (message) =>
                {
                    OpenFileDialog openFileDialog = new OpenFileDialog()
                    {
                        Filter = "Picture File (*.jepg;*.jpg;*.png;*.bmp;*.gif)|*.jepg;*.jpg;*.png;*.bmp;*.gif",
                        RestoreDirectory = true
                    };

                    // Cancelling leaves CustomizedLogo unchanged; the existence check also keeps a
                    // path that is no longer on disk from being stored.
                    if (openFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        if (File.Exists(openFileDialog.FileName))
                        {
                            CustomizedLogo = openFileDialog.FileName;
                        }
                    }
                }, true);

                Messenger.Default.EventRegister(this, OpenFolderToken, (message) =>
                {
                    // The configured custom folder decides which of the two branches below opens
                    // the patient's folder.
                    string defaultPath = App.Settings.Report.CustomizeFolderPathjs;
                    // With no custom folder set, falls back to App.BasePath\Report\PatientID; for
                    // example base C:\App and patient P01 give C:\App\Report\P01.
                    if (string.IsNullOrEmpty(defaultPath))
                    {
                        // Explorer's location is derived from the parent of the System folder, for
                        // example C:\Windows\System32 gives C:\Windows\explorer.exe.
                        string pa = Path.Combine(Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.System)).FullName, "explorer.exe");
                        // Path.Combine throws ArgumentNullException if PatientID is null, so
                        // PatientID must be set before this command runs.
                        string w = Path.Combine(Path.Combine(App.BasePath, "Report"), PatientID);
                        // CreateDirectory does nothing if the folder already exists, and makes
                        // sure explorer is handed a folder that is there.
                        Directory.CreateDirectory(w);
                        // Wrapping the path in quotes keeps a path containing spaces as a single
                        // argument to explorer.
                        Process.Start(pa, "\"" + w + "\"");
                    }
                    else
                    {
                        string pa = Path.Combine(Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.System)).FullName, "explorer.exe");
                        // Unlike the fallback branch, the patient subfolder under the custom path
                        // is not created before explorer starts.
                        string w = Path.Combine(App.Settings.Report.CustomizeFolderPathjs, PatientID);
                        Process.Start(pa, "\"" + w + "\"");
                    }
                }, true);

                Messenger.Default.EventRegister(this, CustomizeFolderToken, (message) =>
                {
                    FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
                    // The dialog starts at the configured folder; the choice is kept only in
                    // Customizedfolder and is not written back to App.Settings here.
                    folderBrowserDialog.SelectedPath = App.Settings.Report.CustomizeFolderPathjs;
                    // Cancelling leaves Customizedfolder unchanged.
                    if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                    {
                        string SelectPath = folderBrowserDialog.SelectedPath;
                        if (string.IsNullOrEmpty(SelectPath))
                        {
                            folderBrowserDialog.SelectedPath = App.BasePath;
                            Customizedfolder = SelectPath;
                        }
                        else
                        {
                            Customizedfolder = SelectPath;
                        }
                    }
                }, true);
            }

            /// <summary>
            /// Also used by the open-folder handler as the name of the per-patient subfolder.
            /// </summary>
            public string PatientID
            {
                get => PatientIDjs;
                set
                {
                    // Ordinal comparison treats two nulls as equal, so assigning the current
                    // value, including null to null, raises no PropertyChanged.
                    if (string.Equals(PatientIDjs, value, StringComparison.Ordinal))
                        return;

                    PatientIDjs = value;
                    RaisePropertyChanged(nameof(PatientID));
                }
            }

            public string Physician
            {
                get => Physicianjs;
                set
                {
                    if (string.Equals(Physicianjs, value, StringComparison.Ordinal))
                        return;

                    Physicianjs = value;
                    RaisePropertyChanged(nameof(Physician));
                }
            }

            public string CentreHospital
            {
                get => CentreHospitaljs;
                set
                {
                    if (string.Equals(CentreHospitaljs, value, StringComparison.Ordinal))
                        return;

                    CentreHospitaljs = value;
                    RaisePropertyChanged(nameof(CentreHospital));
                }
            }

            public string CustomizedLogo
            {
                get => CustomizedLogojs;
                set
                {
                    if (string.Equals(CustomizedLogojs, value, StringComparison.Ordinal))
                        return;

                    CustomizedLogojs = value;
                    RaisePropertyChanged(nameof(CustomizedLogo));
                }
            }

            public string Customizedfolder
            {
                get => Customizedfolderjs;
                set
                {
                    if (string.Equals(Customizedfolderjs, value, StringComparison.Ordinal))
                        return;

                    Customizedfolderjs = value;
                    RaisePropertyChanged(nameof(Customizedfolder));
                }
            }

            /// <summary>
            /// Private setter: only the constructor assigns the commands, each once, so bindings
            /// see one notification per command.
            /// </summary>
            public ICommand GeneratePDFCommand
            {
                get => GeneratePDFCommandjs;
                private set
                {
                    if (Equals(GeneratePDFCommandjs, value))
                        return;

                    GeneratePDFCommandjs = value;
                    RaisePropertyChanged(nameof(GeneratePDFCommand));
                }
            }

            public ICommand GenerateXLSXCommand
            {
                get => GenerateXLSXCommandjs;
                private set
                {
                    if (Equals(GenerateXLSXCommandjs, value))
                        return;

                    GenerateXLSXCommandjs = value;
                    RaisePropertyChanged(nameof(GenerateXLSXCommand));
                }
            }

            public ICommand SelectImageCommand
            {
                get => SelectImageCommandjs;
                private set
                {
                    if (Equals(SelectImageCommandjs, value))
                        return;

                    SelectImageCommandjs = value;
                    RaisePropertyChanged(nameof(SelectImageCommand));
                }
            }

            public ICommand OpenFolderCommand
            {
                get => OpenFolderCommandjs;
                private set
                {
                    if (Equals(OpenFolderCommandjs, value))
                        return;

                    OpenFolderCommandjs = value;
                    RaisePropertyChanged(nameof(OpenFolderCommand));
                }
            }

            public ICommand CustomizePathCommand
            {
                get => CustomizePathCommandjs;
                private set
                {
                    if (Equals(CustomizePathCommandjs, value))
                        return;

                    CustomizePathCommandjs = value;
                    RaisePropertyChanged(nameof(CustomizePathCommand));
                }
            }

            public ICommand GenerateHL7Command
            {
                get => GenerateHL7Commandjs;
                private set
                {
                    if (Equals(GenerateHL7Commandjs, value))
                        return;

                    GenerateHL7Commandjs = value;
                    RaisePropertyChanged(nameof(GenerateHL7Command));
                }
            }

            public ICommand OpenFhirCommand
            {
                get => OpenFhirCommandjs;
                private set
                {
                    if (Equals(OpenFhirCommandjs, value))
                        return;

                    OpenFhirCommandjs = value;
                    RaisePropertyChanged(nameof(OpenFhirCommand));
                }
            }

            /// <summary>
            /// Starts false, and nothing in this class changes it, so the bound buttons stay
            /// disabled until another piece of code sets EnableButton.
            /// </summary>
            bool visvalue = false;
            public bool EnableButton
            {
                get
                {
                    return visvalue;
                }
                set
                {
                    if (visvalue == value)
                        return;

                    visvalue = value;
                    RaisePropertyChanged(nameof(EnableButton));
                }
            }
        }
    }


}
