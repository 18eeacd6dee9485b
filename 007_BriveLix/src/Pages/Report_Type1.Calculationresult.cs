/*
 * Declares two data holders nested in the report page class, with no methods and no logic of their
 * own. Calculationresult is a public partial class of get/set auto-properties, grouped by period
 * (Awake, Asleep, 24h) and by measure. AverageBox is a smaller class of ten doubles. Every member
 * starts at zero until other code assigns it. Nothing here validates values or keeps related
 * properties consistent with one another.
 */
using OfficeOpenXml;
using System.ComponentModel;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using BriveLix.Models.DataBase;
using BriveLix.Models.Enums;
using BriveLix.Services;
using BriveLix.ViewModels;
using Svg;

using LiveCharts.Wpf;
using LiveCharts.Wpf.Charts.Base;
using LiveCharts.Defaults;
using TuesPechkin;
using System.Windows;

namespace BriveLix.Pages
{
    /// <summary>
    /// Report_Type1.xaml 的交互逻辑
    /// </summary>
    public partial class Report_Type1 : Page, INotifyPropertyChanged, IReportPage
    {

        public partial class Calculationresult
        {
            /// <summary>
            /// Spread values for the awake period are doubles, so an unassigned one reads 0.0 and
            /// looks the same as a computed zero.
            /// </summary>
            public double ABP_Awake_SYS_CV { get; set; }
            public double ABP_Awake_DIA_CV { get; set; }
            public double ABP_Awake_HR_CV { get; set; }
            public double ABP_Awake_cSYS_CV { get; set; }
            public double ABP_Awake_cDIA_CV { get; set; }
            public double ABP_Asleep_SYS { get; set; }
            public double ABP_Asleep_DIA { get; set; }
            public double ABP_Asleep_HR { get; set; }
            public double ABP_Asleep_MAP { get; set; }
            public double ABP_Asleep_OPP { get; set; }
            public double ABP_Asleep_PP { get; set; }
            public double ABP_Asleep_cSYS { get; set; }
            public double ABP_Asleep_cDIA { get; set; }
            public double ABP_Asleep_cPP { get; set; }
            /// <summary>
            /// The AFIB count is an int while the AFIBP value beside it is a float, so code that
            /// derives the float from int counts needs a floating-point operand: 3 / 20 as ints
            /// gives 0, while 3f / 20 gives 0.15.
            /// </summary>
            public int ABP_Asleep_AFIB { get; set; }
            public float ABP_Asleep_AFIBP { get; set; }
            public double ABP_Asleep_SYS_SD { get; set; }
            public double ABP_Asleep_DIA_SD { get; set; }
            public double ABP_Asleep_HR_SD { get; set; }
            public double ABP_Asleep_cSYS_SD { get; set; }
            public double ABP_Asleep_cDIA_SD { get; set; }
            public double ABP_Asleep_SYS_CV { get; set; }
            public double ABP_Asleep_DIA_CV { get; set; }
            public double ABP_Asleep_HR_CV { get; set; }
            public double ABP_Asleep_cSYS_CV { get; set; }
            public double ABP_Asleep_cDIA_CV { get; set; }

            /// <summary>
            /// These two values are float rather than double, so they keep about seven significant
            /// digits, fewer than the double SD and CV values above.
            /// </summary>
            public float Load_DayReadingsP { get; set; }
            public float Load_NightReadingsP { get; set; }



            /// <summary>
            /// Reading totals are plain ints with no link to one another; nothing stops the awake
            /// and asleep totals from summing to something other than the overall total.
            /// </summary>
            public int Readings_Total_Readings { get; set; }

            public int Readings_Awake_Total_Readings { get; set; }

            public int Readings_Asleep_Total_Readings { get; set; }

            public int Readings_Total_DayReadings { get; set; }

            public int Readings_Total_NightReadings { get; set; }

            public int Readings_Successful { get; set; }

            /// <summary>
            /// Each float here sits next to an int count with the same stem; storing both means the
            /// float is not recomputed from the counts when they change.
            /// </summary>
            public float Readings_SuccessfulP { get; set; }
            
            public float BPReadings_Awake_Readings_SuccessfulP { get; set; }
            public float BPReadings_Asleep_Readings_SuccessfulP { get; set; }

            public int Readings_Afib { get; set; }

            public float Readings_AfibP { get; set; }

            public int Readings_Awake_Afib { get; set; }

            public float Readings_Awake_AfibP { get; set; }

            public int Readings_Asleep_Afib { get; set; }

            public float Readings_Asleep_AfibP { get; set; }



            /// <summary>
            /// A second count, count and float trio per period, beside the Readings_ properties.
            /// The two sets are independent properties and are never synchronised here. The
            /// misspelled names are used as they stand.
            /// </summary>
            public int Datas_AllMeasuerment { get; set; }
            public int BPReadings_Awake_Datas_AllMeasuerment { get; set; }
            public int BPReadings_Asleep_Datas_AllMeasuerment { get; set; }
            public int AllSusccessfulAmount { get; set; }
            public int BPReadings_Awake_AllSusccessfulAmount { get; set; }
            public int BPReadings_Asleep_AllSusccessfulAmount { get; set; }
            public float SuccessfulRate { get; set; }
            public float BPReadings_Awake_SuccessfulRate { get; set; }
            public float BPReadings_Asleep_SuccessfulRate { get; set; }

            /// 白袍高血壓
            public int WCW_Readings_SYS { get; set; }
            /// <summary>
            /// WCW values are ints, so assigning a double reading needs an explicit cast, which
            /// truncates toward zero (139.8 becomes 139) rather than rounding.
            /// </summary>
            public int WCW_1st_hr_Max_SYS { get; set; }

            public int WCW_Readings_DIA { get; set; }

            public int WCW_Readings_HR { get; set; }
            public int WCW_1st_hr_Max_DIA { get; set; }

            public int WCW_1st_hr_Max_HR { get; set; }


            /// <summary>
            /// Maxima cover three periods times five measures, giving fifteen int properties, all
            /// of which start at 0.
            /// </summary>
            public int BP_Maxium_24h_SYS { get; set; }

            public int BP_Maxium_Awake_SYS { get; set; }

            public int BP_Maxium_Asleep_SYS { get; set; }

            public int BP_Maxium_24h_DIA { get; set; }

            public int BP_Maxium_Awake_DIA { get; set; }

            public int BP_Maxium_Asleep_DIA { get; set; }

            public int BP_Maxium_24h_HR { get; set; }

            public int BP_Maxium_Awake_HR { get; set; }

            public int BP_Maxium_Asleep_HR { get; set; }

            public int BP_Maxium_24h_cSYS { get; set; }

            public int BP_Maxium_Awake_cSYS { get; set; }

            public int BP_Maxium_Asleep_cSYS { get; set; }

            public int BP_Maxium_24h_cDIA { get; set; }

            public int BP_Maxium_Awake_cDIA { get; set; }

            public int BP_Maxium_Asleep_cDIA { get; set; }

            /// <summary>
            /// Minima mirror the fifteen maxima. Because the default is 0, a minimum that was never
            /// assigned reads lower than any real reading.
            /// </summary>
            public int BP_Minimum_24h_SYS { get; set; }

            public int BP_Minimum_Awake_SYS { get; set; }

            public int BP_Minimum_Asleep_SYS { get; set; }

            public int BP_Minimum_24h_DIA { get; set; }

            public int BP_Minimum_Awake_DIA { get; set; }

            public int BP_Minimum_Asleep_DIA { get; set; }

            public int BP_Minimum_24h_HR { get; set; }

            public int BP_Minimum_Awake_HR { get; set; }

            public int BP_Minimum_Asleep_HR { get; set; }

            public int BP_Minimum_24h_cSYS { get; set; }

            public int BP_Minimum_Awake_cSYS { get; set; }

            public int BP_Minimum_Asleep_cSYS { get; set; }

            public int BP_Minimum_24h_cDIA { get; set; }

            public int BP_Minimum_Awake_cDIA { get; set; }

            public int BP_Minimum_Asleep_cDIA { get; set; }
        }

        /// <summary>
        /// With no access modifier, this nested class is private, so only code inside Report_Type1
        /// can use it. Its AFIB is a double, unlike the int AFIB counts in Calculationresult.
        /// </summary>
        class AverageBox
        {
            public double SYS { get; set; }
            public double DIA { get; set; }
            public double HR { get; set; }
            public double MAP { get; set; }
            public double OPP { get; set; }
            public double PP { get; set; }
            public double AFIB { get; set; }
            public double CSYS { get; set; }
            public double CDIA { get; set; }
            public double CPP { get; set; }
        }
    }
}
