/*
 * Builds a WPF report page for one batch of blood-pressure readings and, when a messenger token
 * arrives, exports the readings that are not excluded as a PDF, an Excel workbook or an HL7 FHIR
 * XML bundle. Reload must run before any export, because it sets the patient, the thresholds, the
 * options, the physician, the footer info and the per-limb averages that the later steps read. The
 * FHIR helpers build Practitioner, Patient, Device and Observation resources and pass each other's
 * generated URN ids through static fields, so the order of their calls matters.
 * Template-replacement and chart helpers turn Class_AverageBox.Group values into report text and
 * images.
 */
using static BriveLix.ConnectionHelper;
using GalaSoft.MvvmLight.Messaging;
using Hl7.Fhir.Model;
using Hl7.Fhir.Rest;
using Hl7.Fhir.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using BriveLix.Lang;
using BriveLix.Models.DataBase;
using BriveLix.Models.Enums;
using BriveLix.Models.Report;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using BriveLix.Services;
using BriveLix.ViewModels.Converter;
using static BriveLix.Views.Customization;

namespace BriveLix.Pages
{
    public partial class Report_Type4 : Page, IReportPage, INotifyPropertyChanged
    {
        #region Vaiablies
        /// <summary>
        /// Maps template placeholder keys to their replacement text, with keys matched
        /// case-insensitively. DicInit and DicInitForTitle fill it, and the workbook export passes
        /// it to the template text updater.
        /// </summary>
        private readonly Dictionary<string, string> dictionary = new Dictionary<string, string>
            (StringComparer.OrdinalIgnoreCase);
        #endregion

        #region Properties
        List<Models.DataBase.Data> datas = new List<Models.DataBase.Data>();
        /// <summary>
        /// Holds the readings the page works on after Reload has dropped the excluded ones. The
        /// setter compares by reference, so adding to or removing from the same list raises no
        /// change notice; assign a new list to refresh bindings.
        /// </summary>
        public List<Models.DataBase.Data> Datas
        {
            get => datas;
            set
            {
                if (Equals(Datas, value)) return;
                datas = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set only in Reload, from the first reading passed in; any method that reads it before
        /// Reload has run throws.
        /// </summary>
        private Models.DataBase.Patient patient;
        /// <summary>
        /// Starts as an empty object, but Reload replaces it with a database lookup that can return
        /// null. DicInit catches the resulting NullReferenceException, and the FHIR export
        /// substitutes an empty Physician.
        /// </summary>
        private Physician Physician = new Physician();
        /// <summary>
        /// Device code taken from Reload's first extra argument; it decides whether
        /// Customization.EnableButton is on.
        /// </summary>
        private DeviceEnum Device;

        Option options = new Option();
        /// <summary>
        /// Flag set that Reload combines with Or over every reading passed in; it decides which
        /// column groups (CBP, AFIB, leg tables) the workbook contains.
        /// </summary>
        public Option Options
        {
            get => options;
            set
            {
                if (options == value) return;
                options = value;
                OnPropertyChanged();
            }
        }



        Class_AverageBox averageBox = new Class_AverageBox();
        /// <summary>
        /// Per-limb averages rebuilt by CalcAverage; the workbook appends each limb's average as
        /// the last row of that limb's table.
        /// </summary>
        public Class_AverageBox AverageBox
        {
            get => averageBox;
            set
            {
                if (Equals(AverageBox, value)) return;
                averageBox = value;
                OnPropertyChanged();
            }
        }


        // Customized report : logo folder
        Property customization;
        /// <summary>
        /// Carries the messenger tokens, the hospital, logo, physician and patient labels, and the
        /// output folder that SaveData writes into settings.
        /// </summary>
        public Property Customization
        {
            get => customization;
            set
            {
                if (Equals(Customization, value)) return;
                customization = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Choices for the systolic threshold, 95 to 150 in steps of 5; the chosen value ends up in
        /// SYS.
        /// </summary>
        List<int> sYSList_ItemSource = new List<int>(new int[] { 95, 100, 105, 110, 115, 120, 125, 130, 135, 140, 145, 150 });
        public List<int> SYSList_ItemSource
        {
            get => sYSList_ItemSource;
            set
            {
                if (Equals(SYSList_ItemSource, value)) return;
                sYSList_ItemSource = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Choices for the diastolic threshold, 55 to 90 in steps of 5; the chosen value ends up in
        /// DIA.
        /// </summary>
        List<int> dIAList_ItemSource = new List<int>(new int[] { 55, 60, 65, 70, 75, 80, 85, 90 });
        public List<int> DIAList_ItemSource
        {
            get => dIAList_ItemSource;
            set
            {
                if (Equals(DIAList_ItemSource, value)) return;
                dIAList_ItemSource = value;
                OnPropertyChanged();
            }
        }

        private int sYS;
        /// <summary>
        /// Systolic threshold: in the workbook, SYS cells at or above it are shown bold and red.
        /// Reload sets it from the patient, using 140 when the patient's stored value is 0, and
        /// SaveData writes it back to the patient.
        /// </summary>
        public int SYS
        {
            get => sYS;
            set
            {
                if (sYS == value) return;
                sYS = value;
                OnPropertyChanged();
            }
        }

        private int dIA;
        /// <summary>
        /// Diastolic threshold, used the same way as SYS; it falls back to 90 when the patient's
        /// stored value is 0.
        /// </summary>
        public int DIA
        {
            get => dIA;
            set
            {
                if (dIA == value) return;
                dIA = value;
                OnPropertyChanged();
            }
        }

        private bool hideError_IsChecked;
        /// <summary>
        /// SaveData copies this into HideErrorMessage. When it is set, the workbook drops readings
        /// with SYS of 0 or below unless their Condition is 5.
        /// </summary>
        public bool HideError_IsChecked
        {
            get => hideError_IsChecked;
            set
            {
                if (hideError_IsChecked == value) return;
                hideError_IsChecked = value;
                OnPropertyChanged();
            }
        }

        private bool hideAFIB_IsChecked;
        /// <summary>
        /// When true, the AFIB columns are removed from workbook tables. Reload forces it to true
        /// when no reading carries the AFIB option.
        /// </summary>
        public bool HideAFIB_IsChecked
        {
            get => hideAFIB_IsChecked;
            set
            {
                if (hideAFIB_IsChecked == value) return;
                hideAFIB_IsChecked = value;
                OnPropertyChanged();
            }
        }

        private bool hideAFIB_IsEnable;
        /// <summary>
        /// True only when the combined options include AFIB; only then does the user's choice on
        /// hiding the AFIB column count.
        /// </summary>
        public bool HideAFIB_IsEnable
        {
            get => hideAFIB_IsEnable;
            set
            {
                if (hideAFIB_IsEnable == value) return;
                hideAFIB_IsEnable = value;
                OnPropertyChanged();
            }
        }


        private bool hideOPP_Vascular;
        /// <summary>
        /// When true, the OPP column is deleted from workbook tables. OPP is filled from each
        /// reading's MAP field. The value is loaded from HideOPPOffice and saved back to it.
        /// </summary>
        public bool HideOPP_Vascular
        {
            get => hideOPP_Vascular;
            set
            {
                if (hideOPP_Vascular == value) return;
                hideOPP_Vascular = value;
                OnPropertyChanged();
            }
        }
        private bool hideMAP_Vascular;
        /// <summary>
        /// When true, the MAP column is deleted from workbook tables. MAP is filled from
        /// MAPbySWformula. The value is loaded from HideMAPOffice and saved back to it.
        /// </summary>
        public bool HideMAP_Vascular
        {
            get => hideMAP_Vascular;
            set
            {
                if (hideMAP_Vascular == value) return;
                hideMAP_Vascular = value;
                OnPropertyChanged();
            }
        }

        #endregion

        public Report_Type4()
        {
            InitializeComponent();
            // Setting the page as its own DataContext makes the XAML bindings resolve against the
            // properties above.
            this.DataContext = this;
            Init();
        }
        private void Init()
        {
            // A new Property object is created first, because the three registrations below read
            // its tokens and CustomPathOnText reads its folder.
            Customization = new Property();

            // The exports are started by messages sent on these tokens, not by direct calls from
            // this page.
            Extension.EventRegister(Messenger.Default, this, Customization.GeneratePDFToken, _ => GeneratePDF(), true);
            Extension.EventRegister(Messenger.Default, this, Customization.GenerateXLSXToken, _ => GenerateXLSX(), true);
            Extension.EventRegister(Messenger.Default, this, Customization.GenerateHL7Token, _ => GenerateHL7FHIR(), true);


            // Customization is new at this point, so its folder is empty; this fills it with the
            // saved custom path or with the default Report folder under App.BasePath.
            CustomPathOnText();
        }
        // FHIRのProgram
        private void FHIRProgram()
        {

        }


        #region HL7Fhir Test

        /// <summary>
        /// URN of the last practitioner built. PatientTest reads it for the general practitioner
        /// reference, so PractitionerTest must run before PatientTest.
        /// </summary>
        static string PractitionerUUID = "";
        /// <summary>
        /// Builds a FHIR Practitioner from a database Physician and stores a new URN in
        /// PractitionerUUID for its bundle entry. The physician's ID fills both the name text and
        /// the identifier. Email and phone become two contact points.
        /// </summary>
        private static Hl7.Fhir.Model.Practitioner PractitionerTest(Physician dbPhysician)
        {
            Hl7.Fhir.Model.Practitioner practitioner = new Hl7.Fhir.Model.Practitioner()
            {
                Name = new List<HumanName>()
                    {   //name 1，對立的醫生全名
				        new HumanName()
                        {
                            Text = dbPhysician.ID
                        }
                    },
                Telecom = new List<ContactPoint>()
                    {   //contact 1，對應醫生的E-mail
				        new ContactPoint()
                        {
                            System = ContactPoint.ContactPointSystem.Email,
                            Value = dbPhysician.Email
                        },  //contact 2，對應醫生的phone
				        new ContactPoint()
                        {
                            System = ContactPoint.ContactPointSystem.Phone,
                            Value = dbPhysician.Phone
                        }
                    },
                //identifier 1
                Identifier = new List<Identifier>()
                    {
                        new Identifier()
                        {
                            Value = dbPhysician.ID  //Physican ID
                        }}
            };
            // The "urn:uuid:" prefix lets the id serve both as a bundle entry fullUrl and as a
            // reference target inside the same bundle.
            PractitionerUUID = "urn:uuid:" + GenerateUUID();
            return practitioner;
        }

        /// <summary>
        /// URN of the last patient built; every observation factory uses it as its Subject
        /// reference.
        /// </summary>
        static string PatUUID = "";
        /// <summary>
        /// Builds a FHIR Patient from the database record's name and ID and stores its own new URN
        /// in PatUUID. Gender is Female only when the stored gender's text is exactly "Female";
        /// every other value becomes Male. The patient is linked to the practitioner through the
        /// current PractitionerUUID.
        /// </summary>
        private static Hl7.Fhir.Model.Patient PatientTest(Models.DataBase.Patient patientde)
        {
            Hl7.Fhir.Model.Patient patient = new Hl7.Fhir.Model.Patient()
            {
                //name 1 ，病患全名
                Name = new List<HumanName>()
                    {
                        new HumanName()
                        {
                         Text = patientde.Name
                        }
                    },
                //identifier 1
                Identifier = new List<Identifier>()
                    {
                        new Identifier()
                        {
                            // The identifier system is the RFC 3986 URI namespace.
                            System = "urn:ietf:rfc:3986",
                            Value = patientde.ID
                        }}
            };
            //gendar
            if (patientde.Gender.ToString().Equals("Female"))
            { patient.Gender = AdministrativeGender.Female; }
            else { patient.Gender = AdministrativeGender.Male; }
            
            

            //birthdate
            DateTimeOffset offset = DateTimeOffset.FromUnixTimeSeconds(patientde.DOB);
            // DOB holds Unix seconds and is converted to local time before formatting, so the
            // written birth date depends on the machine's time zone. For example, DOB 0 gives
            // 1970-01-01 in zones at or east of UTC and 1969-12-31 west of it.
            offset = offset.ToLocalTime();
            DateTime dob = offset.DateTime;

            // Invariant culture keeps the yyyy-MM-dd form independent of the user's locale, which
            // is the form a FHIR date needs.
            patient.BirthDate = dob.ToString("yyyy-MM-dd",
                            System.Globalization.CultureInfo.InvariantCulture);

            //指定醫生資料
            patient.GeneralPractitioner = new List<ResourceReference>()
                    {
                        new ResourceReference()
                        {
                            // Points at the practitioner by its bundle URN; the Display text is
                            // only a label.
                            Reference = PractitionerUUID,
                            Type="Practitioner",
                            Display = "Practitioner /" + PractitionerUUID
                        }
                    };

            // Stored after the patient is built, so only observations created after this call see
            // the new value.
            PatUUID = "urn:uuid:" + GenerateUUID();

            return patient;
        }

        /// <summary>
        /// URN of the last device built; every observation's Device reference uses it.
        /// </summary>
        static string DeviceUUID = "";
        /// <summary>
        /// Builds the single FHIR Device for the measuring unit from fixed values: a SNOMED type
        /// code, a user-friendly name, the manufacturer and a web contact. It stores a new URN in
        /// DeviceUUID.
        /// </summary>
        private static Hl7.Fhir.Model.Device DeviceTest()
        {
            Hl7.Fhir.Model.Device device = new Hl7.Fhir.Model.Device();

            CodeableConcept deviceType = new CodeableConcept()
            {
                Coding = new List<Coding>()
                {
                    new Coding()
                    {
                        System = "http://snomed.info/sct",
                        Code = "258057004",
                        Display = "Non-invasive blood pressure monitor"
                    }
                }
            };
            device.Type = deviceType;
            device.DeviceName.Add(new Hl7.Fhir.Model.Device.DeviceNameComponent() { Name = "TalleTix Office Vascular", Type = DeviceNameType.UserFriendlyName });
            device.Manufacturer = "Vallerix";
            device.Contact = new List<ContactPoint>()
            {
                new ContactPoint()
                {
                    System = ContactPoint.ContactPointSystem.Url,
                    Value = "https://www.vallerix.example/"
                }
            };
            DeviceUUID = "urn:uuid:" + GenerateUUID();
            return device;
        }

        /// <summary>
        /// URN of the last blood-pressure observation built. Callers must read it right after each
        /// call, before the next ObservationBPTest call overwrites it.
        /// </summary>
        static string ObsvBPUUID = "";
        /// <summary>
        /// Builds one vital-signs blood-pressure panel for a reading: SYS, DIA, MAP and PP become
        /// mmHg components, and the reading's Unix-second Date becomes the effective time. It also
        /// adds an AF note and a SNOMED body site for the four limbs. It references the current
        /// PatUUID and DeviceUUID, so PatientTest and DeviceTest must already have run.
        /// </summary>
        private static Hl7.Fhir.Model.Observation ObservationBPTest
            (int SYS, int DIA, int MAP, int PP, int Afib, long Date, BodyPart BodyPart)
        {
            Hl7.Fhir.Model.Observation observation = new Observation()
            {
                Category = new List<CodeableConcept>()
                {
                    new CodeableConcept()
                    {
                        Coding =new List<Coding>()
                        {
                            new Coding()
                            {
                                System = "http://terminology.hl7.org/CodeSystem/observation-category",
                                Code = "vital-signs",
                                Display ="Vital Signs"
                            }
                        },
                        Text = "Vital Signs"
                    }
                },
                Code = new CodeableConcept()
                {
                    Coding = new List<Coding>()
                    {
                        new Coding()
                        {
                            System ="http://loinc.org",
                            Code = "85354-9",
                            Display= "Blood pressure panel with all children optional"
                        }
                    }
                },
                Status = ObservationStatus.Registered,
                Subject = new ResourceReference()
                {
                    Reference = PatUUID,
                    Display = "Patient/" + PatUUID
                },
                Device = new ResourceReference()
                {
                    Reference = DeviceUUID,
                    Type = "Device",
                    Display = "Device/" + DeviceUUID
                },
                BodySite = new CodeableConcept()
            };

            // Only the value 1 adds the AF note; any other Afib value adds nothing.
            if (Afib== 1)
            {
                observation.Note.Add(new Annotation()
                {
                    Text = "Device-detected atrial fibrillation (AF)"
                });

            }

            // A part other than the four limbs leaves BodySite as the empty CodeableConcept set
            // above.
            switch (BodyPart)
            {
                case BodyPart.LeftArm:
                    observation.BodySite.Add("http://snomed.info/sct", "368208006", "Left arm");
                    break;
                case BodyPart.RightArm:
                    observation.BodySite.Add("http://snomed.info/sct", "368209003", "Right arm");
                    break;
                case BodyPart.LeftLeg:
                    observation.BodySite.Add("http://snomed.info/sct", "48979004", "Left  leg");
                    break;

                case BodyPart.RightLeg:
                    observation.BodySite.Add("http://snomed.info/sct", "32696007", "Right leg");
                    break;
                default:

                    break;
            }
            //"status": "final"
            observation.Status = ObservationStatus.Final;

            //effective
            DateTimeOffset offset = DateTimeOffset.FromUnixTimeSeconds(Date);
            // The effective string is written without an offset, so it reads as the local
            // wall-clock time of the machine doing the export.
            offset = offset.ToLocalTime();
            DateTime dob = offset.DateTime;

            observation.Effective = new FhirDateTime()
            {
                //把秒轉成日期
                Value = dob.ToString("yyyy-MM-ddTHH:mm:ss",
                System.Globalization.CultureInfo.InvariantCulture)
            };


            //component
            //SYS
            {
                // Each component pairs a code with a Quantity; the braces keep the locals of each
                // component apart.
                Observation.ComponentComponent componentSYS = new Observation.ComponentComponent();
                CodeableConcept codeableConceptSYS = new CodeableConcept();
                componentSYS.Code = codeableConceptSYS;
                //SYS 資料
                Coding SYSCoding = new Coding()
                {
                    System = "http://loinc.org",
                    Code = "8480-6", //MANDATORY
                    Display = "Systolic blood pressure"
                };
                componentSYS.Code.Coding.Add(SYSCoding);  //新增到component.code
                                                          //SYS 值
                Quantity quantitySYS = new Quantity();
                quantitySYS.Unit = "mmHg";
                // The int converts implicitly to the decimal that Quantity.Value holds.
                quantitySYS.Value = SYS;
                componentSYS.Value = quantitySYS; //新增到component.value。
                observation.Component.Add(componentSYS); //新增component                
            }

            //DIA
            {
                Observation.ComponentComponent componentDIA = new Observation.ComponentComponent();
                CodeableConcept codeableConceptDIA = new CodeableConcept();
                componentDIA.Code = codeableConceptDIA;
                //DIA 資料
                Coding DIACoding = new Coding()
                {
                    System = "http://loinc.org",
                    Code = "8462-4",
                    Display = "Diastolic blood pressure"
                };
                componentDIA.Code.Coding.Add(DIACoding);
                //DIA 值
                Quantity quantityDIA = new Quantity();
                quantityDIA.Unit = "mmHg";
                quantityDIA.Value = DIA;
                componentDIA.Value = quantityDIA;
                observation.Component.Add(componentDIA);
            }

            //MAP
            {
                Observation.ComponentComponent componentMAP = new Observation.ComponentComponent();

                CodeableConcept codeableConceptMAP = new CodeableConcept();
                componentMAP.Code = codeableConceptMAP;
                //MAP 資料
                Coding MAPCoding = new Coding()
                {
                    System = "http://loinc.org",
                    Code = "8478-0",
                    Display = "Mean Arterial Blood Pressure"
                };
                componentMAP.Code.Coding.Add(MAPCoding);
                //MAP 值
                Quantity quantityMAP = new Quantity();
                quantityMAP.Unit = "mmHg";
                quantityMAP.Value = MAP;
                componentMAP.Value = quantityMAP;
                observation.Component.Add(componentMAP);

            }
            //PP
            {
                Observation.ComponentComponent componentPP = new Observation.ComponentComponent();

                CodeableConcept codeableConceptPP = new CodeableConcept();
                componentPP.Code = codeableConceptPP;
                //PP 資料
                Coding PPCoding = new Coding()
                {
                    System = "http://snomed.info/sct",
                    Code = "87179004",
                    Display = "Arterial pulse pressure"
                };
                componentPP.Code.Coding.Add(PPCoding);
                //PP 值
                Quantity quantityPP = new Quantity();
                quantityPP.Unit = "mmHg";
                quantityPP.Value = PP;
                componentPP.Value = quantityPP;
                observation.Component.Add(componentPP);
            }

            ObsvBPUUID = "urn:uuid:" + GenerateUUID();

            return observation;
        }

        /// <summary>
        /// URN of the last ABI observation built; it is read right after the call that builds it.
        /// </summary>
        static string ObsvABIUUID = "";
        /// <summary>
        /// Hold the URNs of the two BP observations of a pair; the caller copies ObsvBPUUID into
        /// them between its two ObservationBPTest calls.
        /// </summary>
        static string ObsvBPUUID01 = "";
        static string ObsvBPUUID02 = "";
        /// <summary>
        /// Builds an ankle-brachial index observation with a single unitless ABI component. Its
        /// DerivedFrom lists the two BP observations by the URNs passed in, shown by body-part
        /// name. Inside this method the parameters ObsvBPUUID01 and ObsvBPUUID02 hide the static
        /// fields of the same names.
        /// </summary>
        private static Hl7.Fhir.Model.Observation ObservationABI
            (double ABI, long Date, BodyPart BodyPart01, BodyPart BodyPart02,
            string ObsvBPUUID01, string ObsvBPUUID02)
        {
            Hl7.Fhir.Model.Observation observation = new Observation()
            {
                Category = new List<CodeableConcept>()
                {
                    new CodeableConcept()
                    {
                        Coding =new List<Coding>()
                        {
                            new Coding()
                            {
                                System = "http://terminology.hl7.org/CodeSystem/observation-category",
                                Code = "vital-signs",
                                Display ="Vital Signs"
                            }
                        },
                        Text = "Vital Signs"
                    }
                },
                Code = new CodeableConcept()
                {
                    Coding = new List<Coding>()
                    {
                        new Coding()
                        {
                            System ="http://loinc.org",
                            Code = "77197-2",
                            Display= "Noninvasive arteriosclerosis studies panel"
                        }
                    }

                },
                Status = ObservationStatus.Registered,
                Subject = new ResourceReference()
                {
                    Reference = PatUUID,
                    Display = "Patient/" + PatUUID
                },
                Device = new ResourceReference()
                {
                    Reference = DeviceUUID,
                    Type = "Device",
                    Display = "Device/" + DeviceUUID
                },
                //「包含於...」應該指向左右手狀TR的UUID
                DerivedFrom = new List<ResourceReference>()
                {
                    new ResourceReference()
                    {
                        Reference = ObsvBPUUID01, Display = BodyPart01.ToString()
                    },
                    new ResourceReference()
                    {
                        Reference = ObsvBPUUID02, Display = BodyPart02.ToString()
                    }
                }
            };



            //"status": "final"
            observation.Status = ObservationStatus.Final;

            //effective
            DateTimeOffset offset = DateTimeOffset.FromUnixTimeSeconds(Date);
            offset = offset.ToLocalTime();
            DateTime dob = offset.DateTime;

            observation.Effective = new FhirDateTime()
            {
                //把秒轉成日期
                Value = dob.ToString("yyyy-MM-ddTHH:mm:ss",
                System.Globalization.CultureInfo.InvariantCulture)
            };


            //component
            //ABI
            {
                Observation.ComponentComponent componentSYS = new Observation.ComponentComponent();
                CodeableConcept codeableConceptABI = new CodeableConcept();
                componentSYS.Code = codeableConceptABI;
                //ABI 資料
                Coding ABICoding01 = new Coding()
                {
                    System = "http://loinc.org",
                    Code = "77194-9", // MANDATORY
                    Display = "Ankle-brachial index"
                };

                componentSYS.Code.Coding.Add(ABICoding01);  //新增到component.code
                codeableConceptABI.Text = "ABI";
                //ABI 值
                Quantity quantityABI = new Quantity();
                // The double is cast because Quantity.Value is a decimal.
                quantityABI.Value = (decimal)ABI;
                componentSYS.Value = quantityABI; //新增到component.value。
                observation.Component.Add(componentSYS); //新增component
            }

            ObsvABIUUID = "urn:uuid:" + GenerateUUID();
            
            return observation;
        }

        static string ObsvHRUUID = "";
        /// <summary>
        /// Builds a vital-signs heart-rate observation in beats per minute, with UCUM as the unit
        /// system. It is linked to the current patient and device URNs and timed from Unix seconds,
        /// in the same way as the BP observation.
        /// </summary>
        private static Hl7.Fhir.Model.Observation ObservationHRTest(int heartRate, long Date)
        {
            Hl7.Fhir.Model.Observation observation = new Observation()
            {
                Value = new Quantity(heartRate, "beats/minute", "http://unitsofmeasure.org"),
                Code = new CodeableConcept()
                {
                    Coding = new List<Coding>()
                    {
                        new Coding()
                        {
                            System = "http://loinc.org",
                            Code = "8867-4",
                            Display = "Heart rate"
                        }
                    }
                },
                Category = new List<CodeableConcept>()
                {
                    new CodeableConcept()
                    {
                        Coding =new List<Coding>()
                        {
                            new Coding()
                            {
                                System = "http://terminology.hl7.org/CodeSystem/observation-category",
                                Code = "vital-signs",
                                Display ="Vital Signs"
                            }
                        },
                        Text = "Vital Signs"                        
                    }
                },
                Status = ObservationStatus.Registered,
                Subject = new ResourceReference()
                {
                    Reference = PatUUID,
                    Display = "Patient/" + PatUUID
                },
                Device = new ResourceReference()
                {
                    Reference = DeviceUUID,
                    Type = "Device",
                    Display = "Device/" + DeviceUUID
                },
            };

           //"status": "final"
            observation.Status = ObservationStatus.Final;

            //測量時間
            DateTimeOffset offset = DateTimeOffset.FromUnixTimeSeconds(Date);
            offset = offset.ToLocalTime();
            DateTime dob = offset.DateTime;
            observation.Effective = new FhirDateTime()
            {
                Value = dob.ToString("yyyy-MM-ddTHH:mm:ss",
                System.Globalization.CultureInfo.InvariantCulture)
            };

            ObsvHRUUID = "urn:uuid:" + GenerateUUID();

            return observation;
        }
        /// <summary>
        /// Writes all readings as one FHIR collection bundle to a fixed XML file. Practitioner,
        /// patient and device are built first, in that order, because each later factory reads the
        /// URN stored by the one before. The readings are then walked in list order: two neighbours
        /// with the same Date and IndexOfCycle form a pair, and all others stand alone. The method
        /// does not sort, so readings that belong together must already sit next to each other.
        /// </summary>
        internal static void WriteResourceBundleCollection(List<Models.DataBase.Data> Datas,
            Models.DataBase.Patient modePatient, Physician Physician)
        {
            Bundle bundleFHIR = new Bundle();
            bundleFHIR.Type = Bundle.BundleType.Collection; //"collection"

            Practitioner practitioner = PractitionerTest(Physician);
            Hl7.Fhir.Model.Patient patient = PatientTest(modePatient);
            Hl7.Fhir.Model.Device observationDevice = DeviceTest();

            // Each entry is keyed by the URN its factory just stored, so every AddResourceEntry
            // must come after its factory call.
            bundleFHIR.AddResourceEntry(patient, PatUUID);
            bundleFHIR.AddResourceEntry(practitioner, PractitionerUUID);
            bundleFHIR.AddResourceEntry(observationDevice, DeviceUUID);

            int DatasCout = Datas.Count();
            for (int i = 0; i < DatasCout; i++)
            {
                // The last reading has no neighbour to compare with, so it is written alone and
                // the loop ends; this also covers a one-reading list. For example, with three
                // readings where the first two pair, i runs 0 then 2, and reading 2 is handled
                // here.
                if (i+1 >= DatasCout)
                {
                    // Arguments are evaluated left to right, so ObservationBPTest sets ObsvBPUUID
                    // before the second argument reads it, and each entry gets its own
                    // observation's URN.
                    bundleFHIR.AddResourceEntry(ObservationBPTest(Datas[i].SYS, Datas[i].DIA, Datas[i].MAP, Datas[i].PP,
                        Datas[i].AFIB, Datas[i].Date, Datas[i].Part)
                        , ObsvBPUUID);
                    bundleFHIR.AddResourceEntry(ObservationHRTest(Datas[i].HR, Datas[i].Date), ObsvHRUUID);
                    break; // 当到达列表的最后一个元素时，结束循环
                }

                // Equal Date and equal IndexOfCycle mark two limbs measured together in the same
                // cycle.
                if (Datas[i].Date.Equals(Datas[i + 1].Date) && Datas[i].IndexOfCycle.Equals(Datas[i + 1].IndexOfCycle)) // 如果测量时间相同
                {
                    double preABI = Datas[i].ABI;
                    double nextABI = Datas[i + 1].ABI;

                    bool HaveABI = false;
                    bool EqualABI = false;

                    // An ABI observation is made only when both ABIs are positive and exactly
                    // equal. For example, 1.05 with 1.05 qualifies, while 1.05 with 0, or 1.05
                    // with 1.06, does not.
                    if (preABI > 0 && nextABI > 0)
                    {
                        HaveABI = true;
                    }
                    else
                    {
                        HaveABI = false;
                    }

                    if (preABI.Equals(nextABI))
                    {
                        EqualABI = true;
                    }
                    else
                    {
                        EqualABI = false;
                    }
                    if (HaveABI && EqualABI)
                    {
                        Observation observationBP01 = ObservationBPTest(Datas[i].SYS, Datas[i].DIA, Datas[i].MAP, Datas[i].PP,
                            Datas[i].AFIB, Datas[i].Date, Datas[i].Part);

                        // Copied before the second ObservationBPTest call overwrites ObsvBPUUID.
                        ObsvBPUUID01 = ObsvBPUUID;

                        Observation observationBP02 = ObservationBPTest(Datas[i + 1].SYS, Datas[i + 1].DIA, Datas[i + 1].MAP, Datas[i + 1].PP,
                            Datas[i + 1].AFIB, Datas[i + 1].Date, Datas[i + 1].Part);

                        ObsvBPUUID02 = ObsvBPUUID;

                        // The ABI entry is added before the two BP entries it derives from, and it
                        // takes the first reading's ABI and date.
                        bundleFHIR.AddResourceEntry(ObservationABI(Datas[i].ABI, Datas[i].Date,
                            Datas[i].Part, Datas[i + 1].Part, ObsvBPUUID01, ObsvBPUUID02), ObsvABIUUID);

                        bundleFHIR.AddResourceEntry(observationBP01, ObsvBPUUID01);
                        bundleFHIR.AddResourceEntry(observationBP02, ObsvBPUUID02);

                        // A pair yields one heart-rate observation, taken from the first reading;
                        // the i++ below then skips the second reading.
                        bundleFHIR.AddResourceEntry(ObservationHRTest(Datas[i].HR, Datas[i].Date), ObsvHRUUID);

                        //排除已经加入串列的资料，排除已经处理的数据
                        i++;
                    }
                    else
                    {
                        // A pair without a shared ABI still writes both BP observations, but only
                        // the first reading's heart rate, and the i++ below skips the second
                        // reading.
                        bundleFHIR.AddResourceEntry(ObservationBPTest(Datas[i].SYS, Datas[i].DIA, Datas[i].MAP, Datas[i].PP,
                        Datas[i].AFIB, Datas[i].Date, Datas[i].Part)
                        , ObsvBPUUID);
                        bundleFHIR.AddResourceEntry(ObservationBPTest(Datas[i + 1].SYS, Datas[i + 1].DIA, Datas[i + 1].MAP, Datas[i + 1].PP,
                            Datas[i + 1].AFIB, Datas[i + 1].Date, Datas[i + 1].Part)
                            , ObsvBPUUID);
                        bundleFHIR.AddResourceEntry(ObservationHRTest(Datas[i].HR, Datas[i].Date), ObsvHRUUID);
                        i++;
                    }
                }
                else // 如果測量時間不同
                {
                    // An unpaired reading yields one BP observation and one heart-rate
                    // observation.
                    bundleFHIR.AddResourceEntry(ObservationBPTest(Datas[i].SYS, Datas[i].DIA, Datas[i].MAP, Datas[i].PP,
                    Datas[i].AFIB, Datas[i].Date, Datas[i].Part)
                    , ObsvBPUUID);
                    bundleFHIR.AddResourceEntry(ObservationHRTest(Datas[i].HR, Datas[i].Date), ObsvHRUUID);
                }
            }

            //將生成的內容序列化轉換為 xml 檔
            FhirXmlSerializer serializer = new FhirXmlSerializer();
            // SummaryType.False serializes the full resources; XMLparser then re-indents the text
            // before it is loaded and saved.
            string XMLre = XMLparser(serializer.SerializeToString(bundleFHIR, SummaryType.False));
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(XMLre);
            // The target directory is created when it is missing. An existing file is
            // overwritten. GenerateHL7FHIR opens
            // the same path, so change the two together.
            Directory.CreateDirectory("C:\\vallerix");
            xmlDoc.Save("C:\\vallerix\\BundleResourceCollectionVascular.xml");
        }
        //生成 UUID
        private static string GenerateUUID()
        {
            // NewGuid's ToString gives the 36-character lowercase hyphenated form, so each URN is
            // "urn:uuid:" followed by that text.
            Guid newGuid = Guid.NewGuid();
            string uuid = newGuid.ToString();
            return uuid;
        }
        #endregion
        #region XmlParser
        /// <summary>
        /// Reformats an XML string by parsing it into an XElement and writing it back indented,
        /// without an XML declaration. Text that is not well-formed XML makes XElement.Parse throw.
        /// </summary>
        private static string XMLparser(string xml)
        {
            StringBuilder stringBuilder = null;

            System.Xml.Linq.XElement xElement = System.Xml.Linq.XElement.Parse(xml);

            //XmlWriterSettings 設置多個格式
            XmlWriterSettings settings = new XmlWriterSettings()
            {
                //省略XML宣告
                OmitXmlDeclaration = true,
                //是否換行
                Indent = true,
                //第一行屬性就換行
                NewLineOnAttributes = false
            };

            if (stringBuilder == null) stringBuilder = new StringBuilder();

            using (XmlWriter Writer = XmlWriter.Create(stringBuilder, settings))
            {
                xElement.Save(Writer);
            }

            return Convert.ToString(stringBuilder);
        }
        #endregion

        #region GeneratePDF
        private void AddOrUpdate(string key, string newValue)
        {
            // Leaves the key mapped to newValue whether or not it already existed; the lookup
            // ignores case through the dictionary's comparer.
            if (dictionary.TryGetValue(key, out var _)) dictionary[key] = newValue;
            else dictionary.Add(key, newValue);
        }
        /// <summary>
        /// Fills the template placeholders from the patient, the report settings, the first reading
        /// and the physician. It throws unless Reload has set the patient and Datas holds at least
        /// one reading.
        /// </summary>
        private void DicInit()
        {
            AddOrUpdate("{@Patient ID@}", patient.ID);
            AddOrUpdate("{@Patient ID@}", patient.ID);

            AddOrUpdate("{@Hospital@}", App.Settings.Report.Hospital);
            AddOrUpdate("{@Logo@}", App.Settings.Report.LogoPath);
            // Writes "d-none" as the logo's class when the logo file is missing, so the template
            // can hide the image; when the file exists the class is empty.
            AddOrUpdate("{@Class_Logo@}", File.Exists(App.Settings.Report.LogoPath) ? "" : "d-none");

            AddOrUpdate("{@Name@}", patient.Name);
            AddOrUpdate("{@Sex@}", patient.Gender.ToLocString());
            AddOrUpdate("{@Age@}", patient.Age.ToString());
            AddOrUpdate("{@Day of Birth@}", DateTimeOffset.FromUnixTimeSeconds(patient.DOB).GetFormatedDateString());
            // -62135596800 is DateTimeOffset.MinValue in Unix seconds
            AddOrUpdate("{@Measurement date@}",
                DateTimeOffset.FromUnixTimeSeconds(Datas[0].Date == -62135596800L ?
                Datas[0].UpdateTime : Datas[0].Date).GetFormatedDateString());

            // Physician can be null after Reload's lookup, and reading its members then throws
            // NullReferenceException; the catch writes a single space instead. Each field has its
            // own try, so one failure does not skip the fields after it.
            try
            {
                AddOrUpdate("{@Physician@}", Physician.ID);
            }
            catch (NullReferenceException)
            {
                AddOrUpdate("{@Physician@}", " ");
            }
            try
            {
                AddOrUpdate("{@Email@}", Physician.Email);
            }
            catch (NullReferenceException)
            {
                AddOrUpdate("{@Email@}", " ");
            }
            try
            {
                AddOrUpdate("{@Phone@}", Physician.Phone);
            }
            catch (NullReferenceException)
            {
                AddOrUpdate("{@Phone@}", " ");
            }
        }

        // unknown patient info
        private void DicInitForTitle(bool result)
        {
            // With result false, every patient field shows "--", while the hospital, logo and
            // measurement date are still filled.
            AddOrUpdate("{@Patient ID@}", result ? patient.ID : "--");
            AddOrUpdate("{@Patient ID@}", result ? patient.ID : "--");
            AddOrUpdate("{@Hospital@}", App.Settings.Report.Hospital);
            AddOrUpdate("{@Logo@}", App.Settings.Report.LogoPath);
            AddOrUpdate("{@Class_Logo@}", File.Exists(App.Settings.Report.LogoPath) ? "" : "d-none");

            AddOrUpdate("{@Name@}", result ? patient.Name : "--");
            AddOrUpdate("{@Sex@}", result ? patient.Gender.ToLocString() : "--");
            AddOrUpdate("{@Age@}", result ? patient.Age.ToString() : "--");
            AddOrUpdate("{@Day of Birth@}", result ? DateTimeOffset.FromUnixTimeSeconds(patient.DOB).GetFormatedDateString() : "--");
            // Unlike DicInit, this uses Datas[0].Date directly, with no UpdateTime fallback.
            AddOrUpdate("{@Measurement date@}", DateTimeOffset.FromUnixTimeSeconds(Datas[0].Date).GetFormatedDateString());

            try
            {
                // With result false the ternary never reads Physician, so the catch matters only
                // when result is true and Physician is null.
                AddOrUpdate("{@Physician@}", result ? Physician.ID : "--");
            }
            catch (NullReferenceException)
            {
                AddOrUpdate("{@Physician@}", " ");
            }
            try
            {
                AddOrUpdate("{@Email@}", result ? Physician.Email : "--");
            }
            catch (NullReferenceException)
            {
                AddOrUpdate("{@Email@}", " ");
            }
            try
            {
                AddOrUpdate("{@Phone@}", result ? Physician.Phone : "--");
            }
            catch (NullReferenceException)
            {
                AddOrUpdate("{@Phone@}", " ");
            }
        }

        /// <summary>
        /// Expands placeholder header rows in an HTML template. TableHeader1 and TableHeader2 are
        /// empty self-closing rows that are replaced whole. For TableHeader3 and TableHeader4 only
        /// the opening tag is matched, so the new cells go in right after it and the template's own
        /// closing tag ends the row. The inserted cells carry {!…!} tokens and {@…_Class@} tokens
        /// that this method does not fill.
        /// </summary>
        private string ReplaceTHead(string str)
        {
            return str.Replace(@"<tr class=""TableHeader1"" />",
@"<tr><td>{!Date!}</td><td>{!Time!}</td><td>{!SYS!}</td><td>{!DIA!}</td><td class=""{@OPP_Class@}"">{!OPP!}</td><td class=""{@MAP_Class@}"">{!MAP!}</td><td>{!PP!}</td><td class=""{@CBP_Class@}"">{!cSYS!}</td><td class=""{@CBP_Class@}"">{!cDIA!}</td><td class=""{@CBP_Class@}"">{!cPP!}</td><td>{!HR!}</td></tr>")
.Replace(@"<tr class=""TableHeader2"" />",
@"<tr><td/ ><td /><td>{!SYS!}</td><td>{!DIA!}</td><td class=""{@OPP_Class@}"">{!OPP!}</td><td class=""{@MAP_Class@}"">{!MAP!}</td><td>{!PP!}</td><td class=""{@CBP_Class@}"">{!cSYS!}</td><td class=""{@CBP_Class@}"">{!cDIA!}</td><td class=""{@CBP_Class@}"">{!cPP!}</td><td>{!HR!}</td></tr>")
.Replace(@"<tr class=""TableHeader3"">", @"<tr class=""TableHeader3"">
       <!-- <td class=""text-center"">{##}</td>  !-->
        <td>{!Date!}</td>
        <td class=""text-center"">{!IndexOfCycle!}</td>
        <td>{!Time!}</td>
        <td class=""text-center"">{!SYS!}</td>
        <td class=""text-center"">{!DIA!}</td>
        <td class=""text-center {@OPP_Class@}"">{!OPP!}</td>
        <td class=""text-center {@MAP_Class@}"">{!MAP!}</td>
        <td class=""text-center"">{!PP!}</td>
        <td class=""text-center {@CBP_Class@}"">{!cSYS!}</td>
        <td class=""text-center {@CBP_Class@}"">{!cDIA!}</td>
        <td class=""text-center {@CBP_Class@}"">{!cPP!}</td>
        <td class=""text-center"">{!HR!}</td>
        <td class=""text-center"">{!Posture!}</td>
        <td class=""text-center {@AFIB_Class@}"">{!AFIB!}</td>
")
.Replace(@"<tr class=""TableHeader4"" style=""{@ABI_style@};"">", @"<tr class=""TableHeader4"" style=""{@ABI_style@};"">
        <!-- <td class=""text-center"">{##}</td> !-->
        <td>{!Date!}</td>
        <td class=""text-center"">{!IndexOfCycle!}</td>
        <td>{!Time!}</td>
        <td class=""text-center"">{!SYS!}</td>
        <td class=""text-center"">{!DIA!}</td>
        <td class=""text-center {@OPP_Class@}"">{!OPP!}</td>
        <td class=""text-center {@MAP_Class@}"">{!MAP!}</td>
        <td class=""text-center"">{!PP!}</td>
        <td class=""text-center {@CBP_Class@}"">{!cSYS!}</td>
        <td class=""text-center {@CBP_Class@}"">{!cDIA!}</td>
        <td class=""text-center {@CBP_Class@}"">{!cPP!}</td>
        <td class=""text-center"">{!HR!}</td>
        <td class=""text-center"">{!Posture!}</td>
        <td class=""text-center"">{!ABI!}</td>");
        }

        /// <summary>
        /// Fills the device name and message placeholders for four device codes; any other code
        /// returns the string unchanged, placeholders included.
        /// </summary>
        private string ReplaceDeviceInfo(string str, int device)
        {
            switch (device)
            {
                case (int)ConnectionHelper.DeviceEnum.TalleTixOffice_I_AFIB:
                case (int)ConnectionHelper.DeviceEnum.TalleTixOffice_I_ABI:
                case (int)ConnectionHelper.DeviceEnum.Office_II:
                case (int)ConnectionHelper.DeviceEnum.TalleTixOffice_Vasculr:
                    str = str.Replace("{@DeviceName@}", "TalleTix Office")
                    .Replace("{@DeviceMessage1@}", LocalizeHelper.GetLocalizedValue<string>("Hypertensionmanagement"))
                    .Replace("{@DeviceMessage2@}", "");
                    break;
            }
            return str;
        }
        /// <summary>
        /// Result of rendering a waveform chart: a Base64 image string plus a visibility flag. An
        /// empty string with false means no chart.
        /// </summary>
        public class ChartResult
        {
            public string Base64Image { get; set; }
            public bool IsVisible { get; set; }
        }
        /// <summary>
        /// Rebuilds AverageBox from Datas with one group per limb. Each value is the mean of that
        /// limb's readings whose value is positive, so zeros and negatives are left out. For
        /// example, left-arm SYS values of 120, 0 and 130 average to (120 + 130) / 2 = 125.
        /// DefaultIfEmpty makes a limb whose values are all non-positive average to 0.
        /// </summary>
        public void CalcAverage()
        {
            AverageBox = new Class_AverageBox();

            // These queries are deferred, so each Count and Select below enumerates Datas again.
            IEnumerable<Models.DataBase.Data> leftArmItems = Datas.Where(x => x.Part == BodyPart.LeftArm);
            IEnumerable<Models.DataBase.Data> rightArmItems = Datas.Where(x => x.Part == BodyPart.RightArm);
            IEnumerable<Models.DataBase.Data> leftLegItems = Datas.Where(x => x.Part == BodyPart.LeftLeg);
            IEnumerable<Models.DataBase.Data> rightLegItems = Datas.Where(x => x.Part == BodyPart.RightLeg);

            // A limb with no readings keeps the new group's defaults: all zero, with only Part
            // set.
            if (leftArmItems.Count() > 0)
            {
                AverageBox.LeftArm.SYS = leftArmItems.Select(x => x.SYS).Where(x => x > 0).DefaultIfEmpty().Average();
                AverageBox.LeftArm.DIA = leftArmItems.Select(x => x.DIA).Where(x => x > 0).DefaultIfEmpty().Average();
                // OPP is averaged from the reading's MAP field and MAP from MAPbySWformula, the
                // same mapping DataToGroup uses.
                AverageBox.LeftArm.OPP = leftArmItems.Select(x => x.MAP).Where(x => x > 0).DefaultIfEmpty().Average();
                AverageBox.LeftArm.MAP = leftArmItems.Select(x => x.MAPbySWformula).Where(x => x > 0).DefaultIfEmpty().Average();
                AverageBox.LeftArm.PP = leftArmItems.Select(x => x.PP).Where(x => x > 0).DefaultIfEmpty().Average();
                AverageBox.LeftArm.CSYS = leftArmItems.Select(x => x.CSYS).Where(x => x > 0).DefaultIfEmpty().Average();
                AverageBox.LeftArm.CDIA = leftArmItems.Select(x => x.CDIA).Where(x => x > 0).DefaultIfEmpty().Average();
                AverageBox.LeftArm.CPP = leftArmItems.Select(x => x.CPP).Where(x => x > 0).DefaultIfEmpty().Average();
                AverageBox.LeftArm.HR = leftArmItems.Select(x => x.HR).Where(x => x > 0).DefaultIfEmpty().Average();
            }
            if (rightArmItems.Count() > 0)
            {
                AverageBox.RightArm.SYS = rightArmItems.Select(x => x.SYS).Where(x => x > 0).DefaultIfEmpty().Average();
                AverageBox.RightArm.DIA = rightArmItems.Select(x => x.DIA).Where(x => x > 0).DefaultIfEmpty().Average();
                AverageBox.RightArm.OPP = rightArmItems.Select(x => x.MAP).Where(x => x > 0).DefaultIfEmpty().Average();
                AverageBox.RightArm.MAP = rightArmItems.Select(x => x.MAPbySWformula).Where(x => x > 0).DefaultIfEmpty().Average();
                AverageBox.RightArm.PP = rightArmItems.Select(x => x.PP).Where(x => x > 0).DefaultIfEmpty().Average();
                AverageBox.RightArm.CSYS = rightArmItems.Select(x => x.CSYS).Where(x => x > 0).DefaultIfEmpty().Average();
                AverageBox.RightArm.CDIA = rightArmItems.Select(x => x.CDIA).Where(x => x > 0).DefaultIfEmpty().Average();
                AverageBox.RightArm.CPP = rightArmItems.Select(x => x.CPP).Where(x => x > 0).DefaultIfEmpty().Average();
                AverageBox.RightArm.HR = rightArmItems.Select(x => x.HR).Where(x => x > 0).DefaultIfEmpty().Average();
            }
            if (leftLegItems.Count() > 0)
            {
                AverageBox.LeftLeg.SYS = leftLegItems.Select(x => x.SYS).Where(x => x > 0).DefaultIfEmpty().Average();
                AverageBox.LeftLeg.DIA = leftLegItems.Select(x => x.DIA).Where(x => x > 0).DefaultIfEmpty().Average();
                AverageBox.LeftLeg.OPP = leftLegItems.Select(x => x.MAP).Where(x => x > 0).DefaultIfEmpty().Average();
                AverageBox.LeftLeg.MAP = leftLegItems.Select(x => x.MAPbySWformula).Where(x => x > 0).DefaultIfEmpty().Average();
                AverageBox.LeftLeg.PP = leftLegItems.Select(x => x.PP).Where(x => x > 0).DefaultIfEmpty().Average();
                AverageBox.LeftLeg.CSYS = leftLegItems.Select(x => x.CSYS).Where(x => x > 0).DefaultIfEmpty().Average();
                AverageBox.LeftLeg.CDIA = leftLegItems.Select(x => x.CDIA).Where(x => x > 0).DefaultIfEmpty().Average();
                AverageBox.LeftLeg.CPP = leftLegItems.Select(x => x.CPP).Where(x => x > 0).DefaultIfEmpty().Average();
                AverageBox.LeftLeg.HR = leftLegItems.Select(x => x.HR).Where(x => x > 0).DefaultIfEmpty().Average();
            }
            if (rightLegItems.Count() > 0)
            {
                AverageBox.RightLeg.SYS = rightLegItems.Select(x => x.SYS).Where(x => x > 0).DefaultIfEmpty().Average();
                AverageBox.RightLeg.DIA = rightLegItems.Select(x => x.DIA).Where(x => x > 0).DefaultIfEmpty().Average();
                AverageBox.RightLeg.OPP = rightLegItems.Select(x => x.MAP).Where(x => x > 0).DefaultIfEmpty().Average();
                AverageBox.RightLeg.MAP = rightLegItems.Select(x => x.MAPbySWformula).Where(x => x > 0).DefaultIfEmpty().Average();
                AverageBox.RightLeg.PP = rightLegItems.Select(x => x.PP).Where(x => x > 0).DefaultIfEmpty().Average();
                AverageBox.RightLeg.CSYS = rightLegItems.Select(x => x.CSYS).Where(x => x > 0).DefaultIfEmpty().Average();
                AverageBox.RightLeg.CDIA = rightLegItems.Select(x => x.CDIA).Where(x => x > 0).DefaultIfEmpty().Average();
                AverageBox.RightLeg.CPP = rightLegItems.Select(x => x.CPP).Where(x => x > 0).DefaultIfEmpty().Average();
                AverageBox.RightLeg.HR = rightLegItems.Select(x => x.HR).Where(x => x > 0).DefaultIfEmpty().Average();
            }
        }

        /// <summary>
        /// Returns the latest reading of a limb that has SYS above 0, as a Group.
        /// </summary>
        public Class_AverageBox.Group GetLastMeasure(BodyPart part)
        {
            // Sorted by Date, then ID; Last() is the latest valid reading.
            IOrderedEnumerable<Models.DataBase.Data> datas = Datas.Where(x => x.Part == part).Where(x => x.SYS > 0).OrderBy(x => x.Date).ThenBy(x => x.ID);

            // With no such reading, the result is an empty Group: all zero, Part left at its
            // default and the date at MinValue.
            if (datas.Count() == 0) return new Class_AverageBox.Group();

            Models.DataBase.Data group = datas.Last();
            return DataToGroup(group);
        }
        /// <summary>
        /// Returns every reading of the limb as a Group, including those with SYS of 0, sorted by
        /// Date and then ID.
        /// </summary>
        public IEnumerable<Class_AverageBox.Group> GetMeasureList(BodyPart part)
        {
            IOrderedEnumerable<Models.DataBase.Data> datas = Datas.Where(x => x.Part == part).OrderBy(x => x.Date).ThenBy(x => x.ID);


            if (datas.Count() == 0) return new List<Class_AverageBox.Group>();
            // The Select is deferred, so DataToGroup runs again each time the result is
            // enumerated.
            return datas.Select(x => DataToGroup(x));
        }

        /// <summary>
        /// Copies one reading into a Group, renaming two fields: Group.OPP takes the reading's MAP
        /// and Group.MAP takes MAPbySWformula. A null PVPWave becomes an empty list, and Date is
        /// read as Unix seconds.
        /// </summary>
        private Class_AverageBox.Group DataToGroup(Models.DataBase.Data data)
        {
            return new Class_AverageBox.Group()
            {
                SYS = data.SYS,
                DIA = data.DIA,
                OPP = data.MAP,
                MAP = data.MAPbySWformula,
                PP = data.PP,
                HR = data.HR,
                CDIA = data.CDIA,
                CPP = data.CPP,
                CSYS = data.CSYS,
                AFIB = data.AFIB,
                ABI = data.ABI,
                PWV = data.PWV,
                Part = data.Part,
                Posture = data.Posture,
                BPM = data.PVPWave ?? new List<PVPWave>(),
                DateTimeOffset = DateTimeOffset.FromUnixTimeSeconds(data.Date),
                IndexOfCycle = data.IndexOfCycle,
                Code = data.CODE
            };
        }

        /// <summary>
        /// Renders a group's pulse waveform as a Base64 PNG.
        /// </summary>
        private ChartResult MakeChart(BriveLix.Pages.Report_Type4.Class_AverageBox.Group group, double width, double height)
        {
            // Only a group with at least one wave and a Code without "E" gets a chart; any other
            // group gets an invisible, empty result.
            if (group.BPM?.Count > 0 && group.Code.Contains("E").Equals(false))
            {
                // Arms plot the first wave and legs the last; each point is cast to int, which
                // drops any fraction.
                if (group.Part.IsArm())
                {
                    var chartValues = new LiveCharts.ChartValues<int>(group.BPM.First().Points.Select(x => (int)x).ToList());
                    System.Console.WriteLine("MakeChart- chartvalues : " + group.Part.ToString() + "-" + string.Concat(chartValues.Select(x=>x.ToString())));
                    return new ChartResult()
                    {
                        Base64Image = Convert.ToBase64String(ImageHelper.ImageToByteArray(MakeChart("IsArm", chartValues, width, height))),
                        IsVisible = true
                    };
                }
                else
                {
                    var chartValues = new LiveCharts.ChartValues<int>(group.BPM.Last().Points.Select(x => (int)x).ToList());
                    System.Console.WriteLine("MakeChart- chartvalues : " + group.Part.ToString() + "-" + string.Concat(chartValues.Select(x => x.ToString())));
                    return new ChartResult()
                    {
                        Base64Image = Convert.ToBase64String(ImageHelper.ImageToByteArray(MakeChart("IsLeg", chartValues, width, height))),
                        IsVisible = true
                    };
                }
            }
            else
            {
                return new ChartResult()
                {
                    Base64Image = "",
                    IsVisible = false
                };
            }
        }
        /// <summary>
        /// Draws text centred and word-wrapped inside a black-bordered box. Width, height and the
        /// 12-point font are all scaled by DPI/72; for example, 100 by 50 at 600 DPI gives an 833
        /// by 416 pixel bitmap and a font size of 100. The returned bitmap is owned by the caller.
        /// </summary>
        private System.Drawing.Image MakeTextImage(int width, int height, string text, double DPI = 600)
        {
            Bitmap canvas = new Bitmap((int)(width * DPI / 72), (int)(height * DPI / 72));
            Graphics g = Graphics.FromImage(canvas);
            using (System.Drawing.Font font = new System.Drawing.Font("Arial", (int)(12 * DPI / 72), System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point))
            {
                System.Drawing.Rectangle rectangle = new System.Drawing.Rectangle(0, 0, (int)(width * DPI / 72), (int)(height * DPI / 72));
                System.Windows.Forms.TextFormatFlags flags = System.Windows.Forms.TextFormatFlags.HorizontalCenter |
                    System.Windows.Forms.TextFormatFlags.VerticalCenter |
                    System.Windows.Forms.TextFormatFlags.WordBreak;
                System.Windows.Forms.TextRenderer.DrawText(g, text, font, rectangle, System.Drawing.Color.Black, flags);
                g.DrawRectangle(System.Drawing.Pens.Black, rectangle);
            }

            return canvas;
        }
        /// <summary>
        /// Renders an int series as a line-chart image without ever showing it on screen. The chart
        /// sits in a Viewbox that is measured and arranged by hand, then updated. Its axes are then
        /// set and it is updated again before ImageHelper captures it at the given DPI.
        /// </summary>
        private System.Drawing.Image MakeChart(string BodyPart, LiveCharts.ChartValues<int> ChartValues_SYS, double width, double height, double DPI = 600)
        {
            System.Windows.Media.Brush brush;
            // "IsLeg" gives red; "IsArm" and any other string give blue.
            switch (BodyPart)
            {
                default:
                case "IsArm":
                    brush = System.Windows.Media.Brushes.Blue;
                    break;
                case "IsLeg":
                    brush = System.Windows.Media.Brushes.Red;
                    break;
            }
            var seriesCollection = new LiveCharts.SeriesCollection();
            seriesCollection.Add(new LiveCharts.Wpf.LineSeries()
            {
                Values = ChartValues_SYS,
                Fill = System.Windows.Media.Brushes.Transparent,
                Stroke = brush,
                LineSmoothness = 0,
                PointGeometrySize = 0,
                StrokeThickness = 1
            });

            var cartesianChart = new LiveCharts.Wpf.CartesianChart()
            {
                DisableAnimations = true,
                LegendLocation = LiveCharts.LegendLocation.None,
                Width = width,
                Height = height,
                Background = System.Windows.Media.Brushes.White
            };
            cartesianChart.Series = seriesCollection;
            System.Windows.Controls.Viewbox viewbox = new System.Windows.Controls.Viewbox
            {
                Child = cartesianChart
            };
            // Nothing else gives this off-screen element a size, so layout is run by hand before
            // the first Update.
            viewbox.Measure(cartesianChart.RenderSize);
            viewbox.Arrange(new System.Windows.Rect(new System.Windows.Point(0, 0), cartesianChart.RenderSize));
            cartesianChart.Update(true, true);
            // The X axis runs from index 0 to the last point, and the single separator step of
            // Count-1 labels only its two ends, "0 s" and "10 s". For example, 500 points are
            // labelled at 0 and 499.
            cartesianChart.AxisX[0].MinValue = 0;
            cartesianChart.AxisX[0].MaxValue = ChartValues_SYS.Count - 1;
            cartesianChart.AxisX[0].Separator = new LiveCharts.Wpf.Separator { Step = ChartValues_SYS.Count - 1, IsEnabled = false };
            cartesianChart.AxisX[0].LabelFormatter = val =>
                Math.Abs(val - 0) < 0.01
                ? "0 s"
                : (Math.Abs(val - (ChartValues_SYS.Count - 1)) < 0.01
                    ? "10 s"
                    : ""
                    );
            // Every Y label is a full-width space, so no numbers appear on the vertical axis.
            cartesianChart.AxisY[0].LabelFormatter = val => "　";
            // The second Update applies the axis limits and formatters set after the first one,
            // before the image is captured.
            cartesianChart.Update(true, true);
            viewbox.UpdateLayout();
            System.Drawing.Image bitmap = ImageHelper.FrameworkElementToImage(
                cartesianChart, ImageHelper.ImageEncode.PNG, cartesianChart.Width, cartesianChart.Height, DPI, DPI);

            return bitmap;
        }
        private string ReplaceWithGroup(string Template, Class_AverageBox.Group AverageBox_Group, string Tag = "", string DateEntry = "")
        {
            return Template.
                Replace("{@Part@}", Tag + EnumLocalizeTypeConverter.ConvertTo(AverageBox_Group.Part)).
                Replace("{@Date@}", AverageBox_Group.DateTimeOffset == DateTimeOffset.MinValue ? "" : AverageBox_Group.DateTimeOffset.GetFormatedDateString()).
                Replace("{@Time@}", AverageBox_Group.DateTimeOffset == DateTimeOffset.MinValue ? "" : AverageBox_Group.DateTimeOffset.GetFormatedTimeString()).
                Replace("{@SYS@}", PrivateFunction.Report.ValueToString(AverageBox_Group.SYS, "0", null, "-")).
                Replace("{@DIA@}", PrivateFunction.Report.ValueToString(AverageBox_Group.DIA, "0", null, "-")).
                Replace("{@OPP@}", PrivateFunction.Report.ValueToString(AverageBox_Group.OPP, "0", null, "-")).
                Replace("{@MAP@}", PrivateFunction.Report.ValueToString(AverageBox_Group.MAP, "0", null, "-")).
                Replace("{@PP@}", PrivateFunction.Report.ValueToString(AverageBox_Group.PP, "0", null, "-")).
                Replace("{@HR@}", PrivateFunction.Report.ValueToString(AverageBox_Group.HR, "0", null, "-")).
                Replace("{@CSYS@}", PrivateFunction.Report.ValueToString(AverageBox_Group.CSYS, "0", null, "-")).
                Replace("{@CDIA@}", PrivateFunction.Report.ValueToString(AverageBox_Group.CDIA, "0", null, "-")).
                Replace("{@CPP@}", PrivateFunction.Report.ValueToString(AverageBox_Group.CPP, "0", null, "-")).
                Replace("{@ABI@}", PrivateFunction.Report.ValueToString(AverageBox_Group.ABI, "0.00", null, "-")).
                Replace("{@cSYS@}", PrivateFunction.Report.ValueToString(AverageBox_Group.CSYS, "0", null, "-")).
                Replace("{@cDIA@}", PrivateFunction.Report.ValueToString(AverageBox_Group.CDIA, "0", null, "-")).
                Replace("{@cPP@}", PrivateFunction.Report.ValueToString(AverageBox_Group.CPP, "0", null, "-")).
                Replace("{@Posture@}", EnumLocalizeTypeConverter.ConvertTo(AverageBox_Group.Posture)).
                Replace("{@AFIB@}", AverageBox_Group.AFIB == 1 ? "★" : "-").
                Replace("{@IndexOfCycle@}", PrivateFunction.Report.ValueToString(AverageBox_Group.IndexOfCycle, "0", null, "-")).
                Replace("{@#33@}", " ");
        }
        /// <summary>
        /// Renders the template once per group and joins the results in order.
        /// </summary>
        private string ReplaceListWithGroups(string Template, IEnumerable<Class_AverageBox.Group> AverageBox_Group)
        {
            StringBuilder stringBuilder = new StringBuilder();
            AverageBox_Group.ToList().ForEach(x =>
            {
                // The localized average label is passed as DateEntry.
                string TemplateDone = ReplaceWithGroup(Template, x, "", LocalizeHelper.GetLocalizedValue<string>("SevenDay_Average"));

                // Part's numeric value decides which cell is hidden: 4 and above hides the AFIB
                // cell, below 4 hides the ABI cell.
                if ((int)x.Part >= 4)
                {
                    TemplateDone = TemplateDone.Replace("{@AFIB_Class@}", "d-none");
                }
                else
                {
                    TemplateDone = TemplateDone.Replace("{@ABI_Class@}", "d-none");
                }
                // The danger classes are applied last, after the cell-hiding step.
                TemplateDone = RenderColor_List(TemplateDone, x);
                stringBuilder.Append(TemplateDone);
            });
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Marks values with "text-danger" against the patient's stored thresholds, not the page's
        /// SYS and DIA: SYS at or above patient.SYS, DIA at or above patient.DIA, and any ABI other
        /// than 0 that is at most 0.9. For example, ABI 0.85 is marked, while 0.95 and 0 are not. A
        /// placeholder whose test fails is left in the string.
        /// </summary>
        private string RenderColor_List(string str, BriveLix.Pages.Report_Type4.Class_AverageBox.Group AverageBox_Group)
        {
            //TD_class = "text-danger" SYS:0 text-danger DIA:0 text-danger ABI:0 text-danger
            if (AverageBox_Group.SYS >= patient.SYS) str = str.Replace("{@SYS_Class@}", "text-danger");
            if (AverageBox_Group.DIA >= patient.DIA) str = str.Replace("{@DIA_Class@}", "text-danger");
            if ((AverageBox_Group.ABI != 0) && AverageBox_Group.ABI <= 0.9) str = str.Replace("{@ABI_Class@}", "text-danger");
            return str;
        }

        private void Cobobox_SelectedChange(object sender, SelectionChangedEventArgs e)
        {
            // Marking the routed event handled stops it from bubbling up to parent elements.
            e.Handled = true;
        }
        #endregion
        /// <summary>
        /// Loads a new batch of readings. Additional[0] must be a DeviceEnum or an int device code,
        /// otherwise an ArgumentException is thrown. Inside this method the name Datas means the
        /// parameter, so patient, Options and the footer info come from the full list, excluded
        /// readings included. The list must not be empty.
        /// </summary>
        public void Reload(List<Models.DataBase.Data> Datas, params object[] Additional)
        {
            if (Additional.Length == 0 || !(Additional[0] is DeviceEnum || Additional[0] is int)) throw new ArgumentException($"{nameof(Additional)}[0] should be {typeof(DeviceEnum)}");
            Device = (DeviceEnum)Additional[0];

            // EnableButton is true only for this one device code.
            if (Device.Equals(ConnectionHelper.DeviceEnum.TalleTixOffice_Vasculr))
            {
                Customization.EnableButton = true;
            }
            else
            {
                Customization.EnableButton = false;
            }

            // The exclusion flag of each reading is written back to its database row inside one
            // transaction. First throws when an ID has no stored row.
            App.DataBase.CN.RunInTransaction(() => Datas.ForEach(x =>
            {
                Models.DataBase.Data sel = App.DataBase.CN.Table<Models.DataBase.Data>().First(y => y.ID == x.ID);
                sel.Exclude = x.Exclude;
                App.DataBase.CN.InsertOrReplace(sel);
            }));

            // Only readings that are not excluded reach the property that the averages and exports
            // use.
            this.Datas = Datas.Where(x => x.Exclude == false).ToList();



            // The patient comes from the first reading of the full list, even if that reading is
            // excluded.
            patient = Datas[0].Patient;

            // A stored 0 means no threshold, so 140 and 90 are used instead.
            SYS = patient.SYS == 0 ? 140 : patient.SYS;
            DIA = patient.DIA == 0 ? 90 : patient.DIA;

            // Settings are reloaded before the HideAFIB, HideOPPOffice and HideMAPOffice values
            // below are read.
            App.SettingsReload();

            // Or combines every reading's Option flags, so an option present on any one reading is
            // on.
            Options = (Option)Datas.Or(x => x.Option);
            HideAFIB_IsEnable = Options.HasFlag(Option.AFIB);
            // Without AFIB data the box is forced to checked; otherwise it follows the saved
            // setting.
            HideAFIB_IsChecked = !HideAFIB_IsEnable || App.Settings.Report.HideAFIB;

            HideOPP_Vascular = App.Settings.Report.HideOPPOffice;
            HideMAP_Vascular = App.Settings.Report.HideMAPOffice;


            // FirstOrDefault leaves Physician null when no row matches patient.Physician, and
            // Customization.Physician then gets null through ?.
            Physician = App.DataBase.CN.Table<Physician>()
                .Where(x => x.ID == patient.Physician).FirstOrDefault();
            Customization.Physician = Physician?.ID;
            Customization.PatientID = patient.ID;
            Customization.CentreHospital = App.Settings.Report.Hospital;
            Customization.CustomizedLogo = App.Settings.Report.LogoPath;
            // The footer's device fields come from the last reading of the full list.
            pdfFooterSupport.PdfTitle_DeviceID = Datas.Last().DeviceID;
            pdfFooterSupport.PdfTitle_DeviceFW = Datas.Last().DeviceFwVersion;
            pdfFooterSupport.PdfTitle_DeviceSN = Datas.Last().DeviceSN;
            pdfFooterSupport.Options = Datas.Last().Option;

            DefinePdfTitleDeviceMode();
            CustomPathOnText();
            // CalcAverage must come after this.Datas has been replaced, because it averages the
            // filtered list.
            CalcAverage();
        }
        #region On/Off對應的函數
        /// <summary>
        /// Device and option details for the report footer, filled in by Reload.
        /// </summary>
        private PdfFooterSupportInfo pdfFooterSupport = new PdfFooterSupportInfo();
        /// <summary>
        /// Sets the footer model fields from the last kept reading's device code, for three device
        /// codes. Any other code, or an empty list, leaves the earlier values in place. The
        /// dictionary indexers throw when a code or a model has no entry.
        /// </summary>
        private void DefinePdfTitleDeviceMode()
        {
            if (Datas.Count() > 0)
            {
                int deviceId = Datas.Last().Device;
                switch (deviceId)
                {
                    case (int)ConnectionHelper.DeviceEnum.TalleTixOffice_I_ABI: pdfFooterSupport.PdfTitle_DeviceModel = ConnectionHelper.PDFDeviceDictionary[deviceId];
                        pdfFooterSupport.PdfTitle_DeviceModelName = ConnectionHelper.PDFDeviceModelNumDictionary[pdfFooterSupport.PdfTitle_DeviceModel];
                        break;
                    case (int)ConnectionHelper.DeviceEnum.TalleTixOffice_I_AFIB: pdfFooterSupport.PdfTitle_DeviceModel = ConnectionHelper.PDFDeviceDictionary[deviceId];
                        pdfFooterSupport.PdfTitle_DeviceModelName = ConnectionHelper.PDFDeviceModelNumDictionary[pdfFooterSupport.PdfTitle_DeviceModel];
                        break;
                    case (int)ConnectionHelper.DeviceEnum.TalleTixOffice_Vasculr: pdfFooterSupport.PdfTitle_DeviceModel = ConnectionHelper.PDFDeviceDictionary[deviceId];
                        pdfFooterSupport.PdfTitle_DeviceModelName = ConnectionHelper.PDFDeviceModelNumDictionary[pdfFooterSupport.PdfTitle_DeviceModel];
                        break;
                }
            }
        }
        /// <summary>
        /// Keeps the output folder in step between Customization and settings. If Customization has
        /// no folder, it takes the saved path, or App.BasePath\Report when nothing is saved. If a
        /// folder is already set, that folder is copied into settings, and SaveData later persists
        /// it.
        /// </summary>
        private void CustomPathOnText()
        {
            string defaultPath = System.IO.Path.Combine(App.BasePath, "Report");
            string customizeFolderPathjs = App.Settings.Report.CustomizeFolderPathjs;

            if (string.IsNullOrEmpty(Customization.Customizedfolder))
            {
                if (string.IsNullOrEmpty(customizeFolderPathjs))
                {
                    Customization.Customizedfolder = defaultPath;

                }
                else
                {
                    Customization.Customizedfolder = customizeFolderPathjs;
                }
            }
            else
            {
                App.Settings.Report.CustomizeFolderPathjs = Customization.Customizedfolder;
            }

        }
        #endregion

        /// <summary>
        /// Writes the Excel report. SaveData runs first, so the HideErrorMessage value read by the
        /// row filter is the one just chosen. When no reading has SYS above 0, only a message is
        /// shown and no file is written.
        /// </summary>
        private void GenerateXLSX()
        {
            SaveData();

            if (Datas.Count(x => x.SYS > 0) == 0)
            {
                BriveLix.Windows.MessageBox.Show(LocalizeHelper.GetLocalizedValue<string>("Novaliddata"));
            }
            else
            {
                this.Cursor = Cursors.Wait;

                Assembly assembly = Assembly.GetEntryAssembly();
                // The template is an embedded resource named after the entry assembly, with spaces
                // turned into underscores, plus ".ExcelTemplate.Template.xlsx"; a name that does
                // not match gives a null stream.
                Stream stream = assembly.GetManifestResourceStream(assembly.GetName().Name.Replace(" ", "_") + ".ExcelTemplate.Template.xlsx");

                // Must run before UpdateTemplateText, which replaces placeholders with the
                // dictionary this fills.
                DicInit();

                string filename = BriveLix.Services.Report.Tools.GenerateFileName((DeviceEnum)Datas.First().Device, FileFormat.xlsx, patient);
                // Creates or overwrites the output file, and the template stream is loaded into
                // the package written to it.
                using (FileStream template = new FileStream(filename, FileMode.Create))
                using (ExcelPackage package = new ExcelPackage(template, stream))
                {
                    BriveLix.Services.Report.Tools.UpdateTemplateText(package, dictionary);

                    // The template must contain a sheet named "Report".
                    ExcelWorksheet report = package.Workbook.Worksheets["Report"];

                    // Scratch sheets: each table is loaded at A1 here, its columns are deleted by
                    // header name, then it is copied to Report and the sheet is cleared. Both
                    // sheets are deleted before saving.
                    ExcelWorksheet Temp_Arm = package.Workbook.Worksheets.Add("Temp_Arm");
                    ExcelWorksheet Temp_Leg = package.Workbook.Worksheets.Add("Temp_Leg");

                    //除掉已經被排除的紀錄
                    IEnumerable<Models.DataBase.Data> data = Datas.Where(x => !(App.Settings.Report.HideErrorMessage && x.SYS <= 0) || x.Condition == 5);

                    // Per-limb lists from the filtered readings; readings with Condition 5 are
                    // kept even when errors are hidden.
                    List<Models.DataBase.Data> rightArm = data.Where(x => x.Part == BodyPart.RightArm).ToList();
                    List<Models.DataBase.Data> leftArm = data.Where(x => x.Part == BodyPart.LeftArm).ToList();
                    List<Models.DataBase.Data> rightLeg = data.Where(x => x.Part == BodyPart.RightLeg).ToList();
                    List<Models.DataBase.Data> leftLeg = data.Where(x => x.Part == BodyPart.LeftLeg).ToList();

                    //Calc offset through component's size
                    int rightArmRows = 8;
                    // Each limb block takes a title row, a header row, its readings and an average
                    // row, followed by one blank row. For example, 3 right-arm readings put the
                    // title on row 8, the header on 9, the readings on 10–12 and the average on 13
                    // (rightArmEndRows), so the left-arm title lands on row 15.
                    int rightArmEndRows = rightArmRows + rightArm.Count + 2;
                    int leftArmRows = rightArmEndRows + 2;
                    int leftArmEndRows = leftArmRows + leftArm.Count + 2;
                    int rightLegRows = leftArmEndRows + 2;
                    int rightLegEndRows = rightLegRows + rightLeg.Count + 2;
                    int leftLegRows = rightLegEndRows + 2;
                    int leftLegEndRows = leftLegRows + leftLeg.Count + 2;

                    report.Cells[rightArmRows, 1].Value = Localize.RightArm;
                    report.Cells[rightArmRows, 1].Style.Font.Bold = true;
                    report.Cells[leftArmRows, 1].Value = Localize.LeftArm;
                    report.Cells[leftArmRows, 1].Style.Font.Bold = true;

                    // Leg titles and tables are written only when some reading has the ABI option.
                    if (Options.HasABI())
                    {
                        report.Cells[rightLegRows, 1].Value = Localize.RightLeg;
                        report.Cells[rightLegRows, 1].Style.Font.Bold = true;
                        report.Cells[leftLegRows, 1].Value = Localize.LeftLeg;
                        report.Cells[leftLegRows, 1].Style.Font.Bold = true;
                    }
                    #region Copy DataTable to spreadsheet

                    ExcelRangeBase DataTableRange;

                    #region Right Arm
                    // Passing true makes LoadFromCollection write a header row from Row's members;
                    // the limb's average row is appended after the readings.
                    DataTableRange = Temp_Arm.Cells[1, 1].LoadFromCollection<Models.Report.Row>(
                        rightArm.Select(x => new Models.Report.Row(x))
                        .Concat(new List<Models.Report.Row>() { AverageBox.RightArm.ToData() }), true);
                    HideColumns_DataTable(Temp_Arm);
                    // Arm tables always lose the ABI and PWV columns; leg tables keep them.
                    HidABI_PWV_from_DataTable(Temp_Arm);
                    // Columns are deleted before CopyTo because the copy takes the range in its
                    // current shape.
                    var range = DataTableRange.CopyTo(report.Cells[rightArmRows + 1, 1]);
                    DataTableFormat(report, range);
                    // Clearing lets the next table start again at A1 on an empty sheet.
                    Temp_Arm.Cells.Clear();
                    #endregion

                    #region Left Arm
                    DataTableRange = Temp_Arm.Cells[1, 1].LoadFromCollection<Models.Report.Row>(
                        leftArm.Select(x => new Models.Report.Row(x))
                        .Concat(new List<Models.Report.Row>() { AverageBox.LeftArm.ToData() }), true);
                    HideColumns_DataTable(Temp_Arm);
                    HidABI_PWV_from_DataTable(Temp_Arm);
                    range = DataTableRange.CopyTo(report.Cells[leftArmRows + 1, 1]);
                    DataTableFormat(report, range);
                    Temp_Arm.Cells.Clear();
                    #endregion

                    if (Options.HasABI())
                    {
                        #region Right Leg

                        DataTableRange = Temp_Leg.Cells[1, 1].LoadFromCollection<Models.Report.Row>(
                            rightLeg.Select(x => new Models.Report.Row(x))
                            .Concat(new List<Models.Report.Row>() { AverageBox.RightLeg.ToData() }), true);
                        HideColumns_DataTable(Temp_Leg);
                        HidLegColumns_DataTable(Temp_Leg);
                        range = DataTableRange.CopyTo(report.Cells[rightLegRows + 1, 1]);
                        DataTableFormat(report, range);
                        Temp_Leg.Cells.Clear();

                        #endregion

                        #region Left Leg

                        DataTableRange = Temp_Leg.Cells[1, 1].LoadFromCollection<Models.Report.Row>(
                            leftLeg.Select(x => new Models.Report.Row(x))
                            .Concat(new List<Models.Report.Row>() { AverageBox.LeftLeg.ToData() }), true);
                        HideColumns_DataTable(Temp_Leg);
                        HidLegColumns_DataTable(Temp_Leg);
                        range = DataTableRange.CopyTo(report.Cells[leftLegRows + 1, 1]);
                        DataTableFormat(report, range);
                        Temp_Leg.Cells.Clear();

                        #endregion
                    }
                    #endregion
                    #region Post Process
                    package.Workbook.Worksheets.Delete(Temp_Arm);
                    package.Workbook.Worksheets.Delete(Temp_Leg);

                    //Format
                    ExcelRange ReportAllCells = report.Cells[$"{rightArmRows}:{leftLegEndRows}"];
                    // Styles every row from the right-arm title down to the left-leg end row, even
                    // when the leg tables were not written.
                    ReportAllCells.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    ReportAllCells.Style.Font.Name = "Microsoft JhengHei";
                    // AutoFitColumns sizes each column of the sheet's used range to its contents.
                    report.Cells[report.Dimension.Address].AutoFitColumns();

                    report.View.PageLayoutView = false;

                    package.Save();

                    #endregion
                }
                this.Cursor = null;
                // The cursor is reset before the user is asked whether to open the folder.
                PrivateFunction.Report.AskOpenfolder(filename);
            }
        }

        //HL7FHIR
        private async void GenerateHL7FHIR()
        {

            // Replaces the page's Datas with only the readings that have SYS above 0, which raises
            // PropertyChanged and also affects later exports. Because the method is async void,
            // callers cannot await it or catch its exceptions.
            Datas = Datas.Where(x => x.SYS > 0).ToList();

            if (Datas.Count(x => x.SYS > 0) == 0)
            {
                System.Windows.MessageBox.Show(LocalizeHelper.GetLocalizedValue<string>("Novaliddata"));
                return;
            }
            // Physician ?? new Physician() passes an empty object when the lookup found none, so
            // PractitionerTest reads null members instead of throwing.
            WriteResourceBundleCollection(Datas, patient, Physician ?? new Physician());
            // The delay hands control back to the caller before the open-folder prompt.
            await System.Threading.Tasks.Task.Delay(20);
            // Must match the path that WriteResourceBundleCollection saves to.
            string filepath = @"C:\vallerix\BundleResourceCollectionVascular.xml";            
            PrivateFunction.Report.AskOpenfolder(filepath); //打開檔案路徑
        }

        /// <summary>
        /// Persists the page's choices: the thresholds go into the patient row, and the report
        /// toggles, hospital, logo and folder go into settings, which are then saved. The AFIB
        /// choice is saved only when the data has the AFIB option, so a box that Reload forced on
        /// does not overwrite the stored preference.
        /// </summary>
        private void SaveData()
        {
            patient.SYS = SYS;
            patient.DIA = DIA;
            App.DataBase.CN.InsertOrReplace(patient);
            if (Options.HasFlag(Option.AFIB))
            {
                App.Settings.Report.HideAFIB = HideAFIB_IsChecked;
            }

            //個別紀錄是否要顯示
            App.Settings.Report.HideOPPOffice = HideOPP_Vascular;
            App.Settings.Report.HideMAPOffice = HideMAP_Vascular;


            App.Settings.Report.HideErrorMessage = HideError_IsChecked;
            App.Settings.Report.Hospital = Customization.CentreHospital;
            App.Settings.Report.LogoPath = Customization.CustomizedLogo;
            App.Settings.Report.CustomizeFolderPathjs = Customization.Customizedfolder;  //資料夾路徑
            App.SettingsSave();
        }
       
        #region For tablet

        /// <summary>
        /// Deletes optional columns from a scratch table by header name. CBP columns go when the
        /// options lack CBP, and AFIB goes when the options lack AFIB or the user hides it. OPP and
        /// MAP follow their own toggles.
        /// </summary>
        private void HideColumns_DataTable(ExcelWorksheet worksheet)
        {
            if (!Extension.HasCBP(Options))
            {
                HidCBP_DataTable(worksheet);
            }
            if (!Options.HasAFIB() || HideAFIB_IsChecked)
            {
                HidAFIB_DataTable(worksheet);
            }
            if (HideOPP_Vascular)
            {
                HideOPP_Vascular_DataTable(worksheet);
            }
            if (HideMAP_Vascular)
            {
                HideVMAP_Vascular_DataTable(worksheet);
            }
        }
        /// <summary>
        /// Each column is found in row 1 by its localized header text. A deletion shifts later
        /// columns left, so looking up by name keeps each later delete on the right column.
        /// </summary>
        internal static void HidCBP_DataTable(ExcelWorksheet worksheet)
        {
            worksheet.DeleteColumn(EpplusExtensions.GetColumnNumByName(worksheet, Localize.cSYS, 1));
            worksheet.DeleteColumn(EpplusExtensions.GetColumnNumByName(worksheet, Localize.cDIA, 1));
            worksheet.DeleteColumn(EpplusExtensions.GetColumnNumByName(worksheet, Localize.cPP, 1));
        }
        internal static void HidAFIB_DataTable(ExcelWorksheet worksheet)
        {
            worksheet.DeleteColumn(EpplusExtensions.GetColumnNumByName(worksheet, Localize.AFIB, 1));
        }
        internal static void HideOPP_Vascular_DataTable(ExcelWorksheet worksheet)
        {
            worksheet.DeleteColumn(EpplusExtensions.GetColumnNumByName(worksheet, Localize.OPP, 1));
        }
        internal static void HideVMAP_Vascular_DataTable(ExcelWorksheet worksheet)
        {
            worksheet.DeleteColumn(EpplusExtensions.GetColumnNumByName(worksheet, Localize.MAP, 1));
        }
        internal static void HidABI_PWV_from_DataTable(ExcelWorksheet worksheet)
        {
            worksheet.DeleteColumn(EpplusExtensions.GetColumnNumByName(worksheet, Localize.ABI, 1));
            worksheet.DeleteColumn(EpplusExtensions.GetColumnNumByName(worksheet, Localize.PWV, 1));
        }
        internal static void HidLegColumns_DataTable(ExcelWorksheet worksheet)
        {
        }
        #endregion

        /// <summary>
        /// Formats one copied table in the Report sheet. range is the tuple returned by CopyTo;
        /// Item3 serves as a row, and Item2 to Item4 as that row's column span, which gets the "#"
        /// format.
        /// </summary>
        private void DataTableFormat(ExcelWorksheet worksheet, System.ValueTuple<int, int, int, int> range)
        {
            //Cell formatting
            worksheet.Cells[range.Item3, range.Item2, range.Item3, range.Item4].Style.Numberformat.Format = "#";
            // Date and Time take the general settings' formats. ABI and PWV are formatted only
            // when those columns still exist, since arm tables have them deleted.
            worksheet.GetColumnByName(Localize.Date, range).Style.Numberformat.Format = App.Settings.General.DateFormat;
            worksheet.GetColumnByName(Localize.Time, range).Style.Numberformat.Format = App.Settings.General.TimeFormat;
            ExcelRange column = worksheet.GetColumnByName(Localize.ABI, range);
            if (column != null) column.Style.Numberformat.Format = "0.##";
            column = worksheet.GetColumnByName(Localize.PWV, range);
            if (column != null) column.Style.Numberformat.Format = "#";

            //Cell coercion
            foreach (ExcelRangeBase item in worksheet.GetColumnByName(Localize.SYS, range))
            {
                // Makes an SYS cell bold and red when its int or double value is at or above the
                // page's SYS threshold. Header text, nulls and other types fall to default and are
                // skipped. For example, with SYS at 140, both 145 and 140.0 turn red, while 139
                // does not.
                switch (item.Value)
                {
                    case int i:
                        if (i < SYS) continue;
                        break;
                    case double d:
                        if (d < SYS) continue;
                        break;
                    default:
                        continue;
                }
                item.Style.Font.Bold = true;
                item.Style.Font.Color.SetColor(System.Drawing.Color.Red);
            }
            foreach (ExcelRangeBase item in worksheet.GetColumnByName(Localize.DIA, range))
            {
                // Same rule for DIA cells, checked against the page's DIA threshold.
                switch (item.Value)
                {
                    case int i:
                        if (i < DIA) continue;
                        break;
                    case double d:
                        if (d < DIA) continue;
                        break;
                    default:
                        continue;
                }
                item.Style.Font.Bold = true;
                item.Style.Font.Color.SetColor(System.Drawing.Color.Red);
            }
        }

        #region INotifyPropertyChanged
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the name of the calling property.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        #endregion Members

        #region Class_AverageBox
        /// <summary>
        /// Holds one Group per limb. Each group is created already tagged with its Part, so ToData
        /// and ReplaceWithGroup name the right limb even when no reading fell on it.
        /// </summary>
        public class Class_AverageBox : INotifyPropertyChanged
        {
            Group right_Arm = new Group() { Part = BodyPart.RightArm };
            public Group RightArm
            {
                get => right_Arm;
                set
                {
                    if (Equals(RightArm, value)) return;
                    right_Arm = value;
                    OnPropertyChanged();
                }
            }

            Group left_Arm = new Group() { Part = BodyPart.LeftArm };
            public Group LeftArm
            {
                get => left_Arm;
                set
                {
                    if (Equals(LeftArm, value)) return;
                    left_Arm = value;
                    OnPropertyChanged();
                }
            }


            Group right_Leg = new Group() { Part = BodyPart.RightLeg };
            public Group RightLeg
            {
                get => right_Leg;
                set
                {
                    if (Equals(RightLeg, value)) return;
                    right_Leg = value;
                    OnPropertyChanged();
                }
            }

            Group left_Leg = new Group() { Part = BodyPart.LeftLeg };
            public Group LeftLeg
            {
                get => left_Leg;
                set
                {
                    if (Equals(LeftLeg, value)) return;
                    left_Leg = value;
                    OnPropertyChanged();
                }
            }
            /// <summary>
            /// One row of values: either a limb average or a single reading copied by DataToGroup.
            /// Only DateTimeOffset raises change notices; the other members are plain
            /// auto-properties.
            /// </summary>
            public class Group : INotifyPropertyChanged
            {
                /// <summary>
                /// MinValue marks a group with no single reading, such as an average, and
                /// ReplaceWithGroup then prints no date or time.
                /// </summary>
                private DateTimeOffset dateTimeOffset = DateTimeOffset.MinValue;
                public double SYS { get; set; }
                public double DIA { get; set; }
                public double MAP { get; set; }
                public double OPP { get; set; }
                public double PP { get; set; }
                public double CSYS { get; set; }
                public double CDIA { get; set; }
                public double CPP { get; set; }
                public double HR { get; set; }
                public double ABI { get; set; }
                public double PWV { get; set; }
                public int AFIB { get; set; }
                public Posture Posture { get; set; }
                /// <summary>
                /// Null in a new Group; DataToGroup always sets a list, and MakeChart reads it with
                /// ?. so null yields no chart.
                /// </summary>
                public List<PVPWave> BPM { get; set; }
                public BodyPart Part { get; set; }
                public DateTimeOffset DateTimeOffset
                {
                    get => dateTimeOffset;
                    set
                    {
                        if (dateTimeOffset == value) return;
                        dateTimeOffset = value;
                        OnPropertyChanged();
                    }
                }
                public int IndexOfCycle { get; set; } = 0;
                public string CategoryColumn1 { get; set; }
                public string Code { get; set; }
                public string Note { get; set; }
                /// <summary>
                /// Turns a group into the average row of a workbook table. The Date cell gets the
                /// localized average label, and zero values become null so their cells stay blank.
                /// Time, ABI, PWV and IndexOfCycle are always empty, and AFIB 1 becomes a star.
                /// </summary>
                public Row ToData()
                {
                    return new Row()
                    {
                        Date = Localize.SevenDay_Average,
                        Time = null,
                        SYS = SYS == 0 ? null : (object)SYS,
                        DIA = DIA == 0 ? null : (object)DIA,
                        HR = HR == 0 ? null : (object)HR,
                        PP = PP == 0 ? null : (object)PP,
                        OPP = OPP == 0 ? null : (object)OPP,
                        MAP = MAP == 0 ? null : (object)MAP,
                        cSYS = CSYS == 0 ? null : (object)CSYS,
                        cDIA = CDIA == 0 ? null : (object)CDIA,
                        cPP = CPP == 0 ? null : (object)CPP,
                        ABI = null,
                        PWV = null,
                        AFIB = AFIB == 1 ? "★" : null,
                        Posture = EnumLocalizeTypeConverter.ConvertTo(Posture),
                        IndexOfCycle = null,
                        CODE = ""
                    };
                }

                public event PropertyChangedEventHandler PropertyChanged;

                protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

            }
            #region INotifyPropertyChanged
           
            public event PropertyChangedEventHandler PropertyChanged;

            protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            #endregion Members
        }
        #endregion
    }

}
