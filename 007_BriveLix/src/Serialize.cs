/*
 * The settings document stored as JSON: JsonSettings is the root, each section has its own class,
 * and constructors or initializers hold the defaults. FromJson and ToJson share
 * Converter.Settings, so a file written by one reads back with the other. Because every section
 * already exists before reading, Newtonsoft fills those objects, and keys missing from the JSON
 * keep their defaults instead of becoming null.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BriveLix
{
    public class JsonSettings
    {
        [JsonProperty("General")]
        public General General
        {
            get;
            set;
        } = new General();

        [JsonProperty("Report")]
        public Report Report 
        {
            get; 
            set; 
        } = new Report();

        [JsonProperty("Default")]
        public Default Default
        {
            get;
            set;
        } = new Default();

        [JsonProperty("AnalyzerVersionForTeam")]
        public AnalyzerVersionForTeam AnalyzerVersionForTeam
        {
            get;
            set;
        } = new AnalyzerVersionForTeam();

        /// <summary>
        /// Starts empty, not null.
        /// </summary>
        [JsonProperty("SkipedVersion")]
        public string SkipedVersion 
        {
            get;
            set;
        } = "";

        [JsonProperty("Test")]       
        public Test Test
        {
            get;
            set;
        } = new Test();

        [JsonProperty("BLETest")]
        public BLETest BLETest
		{
            get;
            set;
        } = new BLETest();

        /// <summary>
        /// Uses the shared converter settings; an explicit JSON null for a section replaces its
        /// default with null, and malformed JSON throws from Newtonsoft.
        /// </summary>
        public static JsonSettings FromJson(string json) => JsonConvert.DeserializeObject<JsonSettings>(json, Converter.Settings);
	}

    

	/// <summary>
	/// No constructor default, so UpdateChecker reads false when its key is absent.
	/// </summary>
	public class Test
	{
		[JsonProperty("UpdateChecker")]
		public bool UpdateChecker { get; set; }
    }

   public class BLETest
	{
		public BLETest()
		{

		}
        /// <summary>
        /// The JSON key BLETestMAC differs from the property name, so renaming either breaks
        /// existing files.
        /// </summary>
        [JsonProperty("BLETestMAC")]
        public ulong BLEMAC { get; set; }

        [JsonProperty("HasBLE")]
        public int  HasBLE { get; set; }
    }
     

	/// <summary>
	/// Sets every string but DeviceSerialNumber to empty and the protocol version to 0;
	/// DeviceSerialNumber stays null until JSON supplies it.
	/// </summary>
	public class AnalyzerVersionForTeam
	{
		public AnalyzerVersionForTeam()
		{
			AnalyzerVersion					= "";
			DeviceName						= "";
			DeviceID						= "";
			DeviceFWVersion					= "";
			DeviceFwProtocolVersion			= 0;
            LastConnectedDeviceFunctionsEnabled = "";
        }

        [JsonProperty("AnalyzerVersion")]
        public string AnalyzerVersion { get; set; }

        [JsonProperty("DeviceName")]
        public string DeviceName { get; set; }

        [JsonProperty("DeviceID")]
        public string DeviceID { get; set; }

        [JsonProperty("DeviceFWVersion")]
        public string DeviceFWVersion { get; set; }

        [JsonProperty("DeviceFwProtocolVersion")]
        public int DeviceFwProtocolVersion { get; set; }

        [JsonProperty("DeviceSerialNumber")]
        public string DeviceSerialNumber { get; set; }

		[JsonProperty("LastConnectedDeviceFunctionsEnabled")]                       
        public string LastConnectedDeviceFunctionsEnabled { get; set; }
    }

	/// <summary>
	/// DateFormat and TimeFormat are the patterns the DateTimeOffset formatters in Extension apply;
	/// Lang starts as en_US and DisableGPU as true.
	/// </summary>
	public class General
	{
		public General()
		{
			DateFormat = "yyyy-MM-dd";
			TimeFormat = "HH:mm:ss";
			Lang       = "en_US";
			DisableGPU = true;
		}

		[JsonProperty("DateFormat"  )] public string DateFormat { get; set; }
		[JsonProperty("TimeFormat"  )] public string TimeFormat { get; set; }
		[JsonProperty("Lang"        )] public string Lang       { get; set; }
		[JsonProperty("DisableGPU"  )] public bool   DisableGPU { get; set; }
	}

	/// <summary>
	/// A settings section, separate from PrivateFunction.Report, which holds report helpers; inside
	/// PrivateFunction the name Report means the nested helper class.
	/// </summary>
	public class Report
	{
		public Report()
		{
            HideErrorMessage    = false;
			HideAFIB			= false;
			HideOPP				= true;
			HideMAP				= false;
            HideOPPOffice       = true;
            HideMAPOffice       = false;
            EnlargedPDF         = false; 
			Hospital			= "Hospital";
			LogoPath			= "";
            CustomizeFolderPathjs = "";
        }

        [JsonProperty("HideErrorMessage")   ] public bool HideErrorMessage    { get; set; }
		[JsonProperty("HideAFIB"			)] public bool HideAFIB			  { get; set; }
		[JsonProperty("HideOPP"				)] public bool HideOPP			  { get; set; }
		[JsonProperty("HideMAP"				)] public bool HideMAP			  { get; set; }
        [JsonProperty("EnlargedPDF"			)] public bool EnlargedPDF        { get; set; }
        [JsonProperty("HideOPPOffice"       )] public bool HideOPPOffice      { get; set; }
        [JsonProperty("HideMAPOffice"       )] public bool HideMAPOffice      { get; set; }
		[JsonProperty("Hospital"			)] public string  Hospital		  { get; set; }
		[JsonProperty("LogoPath"			)] public string  LogoPath		  { get; set; }
        [JsonProperty("CustomizeFolderPathjs")] public string CustomizeFolderPathjs { get; set; }
    }

    /// <summary>
    /// Both program sections exist through initialized backing fields, so deserialization fills
    /// them rather than replacing them.
    /// </summary>
    public class Default
    {
        [JsonProperty("Program_ABPM")] public Program_ABPM Program_ABPM { get => _Program_ABPM; set => _Program_ABPM = value; }

        [JsonProperty("Program_Office")] public Program_Office Program_Office { get => _Program_Office; set => _Program_Office = value; }
        private Program_ABPM _Program_ABPM = new Program_ABPM();
        private Program_Office _Program_Office = new Program_Office();
    }

    /// <summary>
    /// Constructor values are what a missing key leaves in place; DefaultValue attributes only
    /// affect Newtonsoft when DefaultValueHandling is changed, which the shared settings do not do.
    /// </summary>
    public class Program_ABPM
    {
        public Program_ABPM()
        {
            AwakeTime = 6;
            AsleepTime = 22;
            Interval_Day = 30;
            Interval_DayC = 30;
            CBPM_Day = false;
            Interval_Night = 60;
            Interval_NightC = 60;
            CBPM_Night = false;
            SetHighestManual = -180;
            HideBP = true;
            SilentMode = true;
        }
        [JsonProperty("AwakeTime")]
        public int AwakeTime { get; set; }

        [JsonProperty("AsleepTime"),DefaultValue(false)]
        public int AsleepTime { get; set; }

        [JsonProperty("Interval_Day"),DefaultValue("30")]
        public int Interval_Day { get; set; }
        
        [JsonProperty("Interval_DayC"),DefaultValue("30")]
        public int Interval_DayC { get; set; }
        
        [JsonProperty("CBPM_Day"),DefaultValue("False")]
        public bool CBPM_Day { get; set; }
      
        [JsonProperty("Interval_Night"), DefaultValue("30")]
        public int Interval_Night { get; set; }

        [JsonProperty("Interval_NightC"), DefaultValue("30")]
        public int Interval_NightC { get; set; }

        [JsonProperty("CBPM_Night"), DefaultValue("False")] 
        public bool CBPM_Night { get; set; }

        [JsonProperty("SetHighestManual"), DefaultValue("180")]
        public int SetHighestManual { get; set; }

        [JsonProperty("HideBP"), DefaultValue("False")]
        public bool HideBP { get; set; }

        [JsonProperty("SilentMode"), DefaultValue("False")]
        public bool SilentMode { get; set; }
    }

    /// <summary>
    /// ChildMode is a string, so "-0" is stored and read back as text, not as a number.
    /// </summary>
    public class Program_Office
    {
        public Program_Office()
        {
            NumberOfMeasurements            = 5;
            CountDownTime_BeforeMeasurements= 3;
            IntervalTime_BetweenMeasurements= 3;
            DiscardMeasurement              = 0;
            ChildMode                       = "-0";
            HideBPReading                   = true;
            CBPEnable                       = true;
            Averagewithoutfirstdata = false;
        }


        [JsonProperty("NumberOfMeasurements")]
        public int NumberOfMeasurements { get; set; }

        [JsonProperty("CountDownTime_BeforeMeasurements")]
        public int CountDownTime_BeforeMeasurements { get; set; }

        [JsonProperty("IntervalTime_BetweenMeasurements")]
        public int IntervalTime_BetweenMeasurements { get; set; }

        [JsonProperty("DiscardMeasurement")]
        public int DiscardMeasurement { get; set; }

        [JsonProperty("ChildMode")]
        public string ChildMode { get; set; }

        [JsonProperty("HideBPReading")]
        public bool HideBPReading { get; set; }

        [JsonProperty("CBPEnable"), DefaultValue("False")]
        public bool CBPEnable { get; set; }

        [JsonProperty("Averagewithoutfirstdata"), DefaultValue("False")]
        public Boolean Averagewithoutfirstdata
        { get; set; }
    }

    /// <summary>
    /// Writes indented JSON with the same settings FromJson reads with.
    /// </summary>
    public static class Serialize
    {
        public static string ToJson(this JsonSettings self) => JsonConvert.SerializeObject(self, Formatting.Indented, Converter.Settings);
    }

    internal class Converter
    {
        /// <summary>
        /// Keys such as $type are not read as metadata, date-like strings stay strings instead of
        /// becoming DateTime, and DateTime text without an offset is taken as UTC by
        /// IsoDateTimeConverter.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters =
            {
                new IsoDateTimeConverter { DateTimeStyles = DateTimeStyles.AssumeUniversal }
            },
        };
    }
}
