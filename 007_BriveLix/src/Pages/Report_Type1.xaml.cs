/*
 * Declares part of a WPF page class that implements IReportPage and INotifyPropertyChanged,
 * holding an item collection, a patient record, awake and asleep time values, integer counters and
 * flags as fields.
 */
using Flier.Toolbox.Text;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using LiveCharts;
using LiveCharts.Wpf;
using Microsoft.Win32;
using OfficeOpenXml;
using OfficeOpenXml.Drawing.Chart;
using OfficeOpenXml.Style;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using BriveLix.Models;
using BriveLix.Models.DataBase;
using BriveLix.Models.Enums;
using static BriveLix.Views.Customization;
using BriveLix.Views;
using Image = System.Windows.Controls.Image;

namespace BriveLix.Pages
{
    public partial class Report_Type1 : Page, IReportPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Typed as IEnumerable&lt;object&gt;, so items carry no element type here and must be cast
        /// before use.
        /// </summary>
        private IEnumerable<object> collection;

        private BriveLix.Models.DataBase.Patient patient;

        private int _AwakeTime;

        private int _AsleepTime;

        private int ItemCount_FirstPage_OneRow;
        private int Doc_NoCBP_Column;
        private int Doc_CBP_Column;
        /// <summary>
        /// Readonly, so it can be assigned only in a field initializer or a constructor of this
        /// class.
        /// </summary>
        private readonly Variable Variable;
        private bool IsO35Sch;
        /// <summary>
        /// Public field rather than property, so setting it raises no PropertyChanged notification.
        /// </summary>
        public bool Period5Exist;
    }
}
