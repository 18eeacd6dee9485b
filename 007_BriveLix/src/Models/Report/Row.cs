/*
 * One line of the report's measurement table. Every column carries a Localize key for its header
 * and is typed as object, so a cell can hold a number, a string or null. The Data constructor
 * copies one stored reading into the row. It formats the Unix-seconds date into separate date and
 * time strings, marks atrial fibrillation with a star and localizes the posture.
 */
using BriveLix.Models.Attributes;

namespace BriveLix.Models.Report
{
	public class Row
	{
		/// <summary>
		/// Leaves every column null.
		/// </summary>
		public Row()
		{
		}

		/// <summary>
		/// One reading as a table line, with the columns as the report's DataToGroup fills them
		/// (OPP from the device MAP, MAP from the formula MAP); zero values stay empty.
		/// </summary>
		public Row(DataBase.Data data)
		{
			// FromUnixTimeSeconds yields a UTC offset; any local conversion happens inside the
			// formatting extensions.
			var dateTime = System.DateTimeOffset.FromUnixTimeSeconds(data.Date);
			Date = dateTime.GetFormatedDateString();
			Time = dateTime.GetFormatedTimeString();
			// The cast to object lets both ternary branches share a type, so zero becomes null and
			// a real value stays boxed.
			SYS = data.SYS == 0 ? null : (object)data.SYS;
			DIA = data.DIA == 0 ? null : (object)data.DIA;
			OPP = data.MAP == 0 ? null : (object)data.MAP;
			MAP = data.MAPbySWformula == 0 ? null : (object)data.MAPbySWformula;
			PP = data.PP == 0 ? null : (object)data.PP;
			HR = data.HR == 0 ? null : (object)data.HR;
			cSYS = data.CSYS == 0 ? null : (object)data.CSYS;
			cDIA = data.CDIA == 0 ? null : (object)data.CDIA;
			cPP = data.CPP == 0 ? null : (object)data.CPP;
			ABI = data.ABI == 0 ? null : (object)data.ABI;
			PWV = data.PWV == 0 ? null : (object)data.PWV;
			// Only the value 1 gets the star; 0 or any other value leaves the cell null.
			AFIB = data.AFIB == 1 ? "★" : null;
			Posture = ViewModels.Converter.EnumLocalizeTypeConverter.ConvertTo(data.Posture);
			// Copied as-is; unlike the measurements, a zero here is not blanked.
			IndexOfCycle = data.IndexOfCycle;
			CODE = data.CODE;
		}

		[Localize("Date")]
		public object 	Date 		    { get; set; }
		
		[Localize("Time")]
		public object 	Time 		     { get; set; }
		
		[Localize("SYS")]
		public object 	SYS 		     { get; set; }
		
		[Localize("DIA")]
		public object 	DIA 		     { get; set; }
		
		[Localize("OPP")]
		public object 	OPP 		     { get; set; }
		
		[Localize("MAP")]
		public object 	MAP 		     { get; set; }
		
		[Localize("PP")]
		public object 	PP 				 { get; set; }
		
		[Localize("HR")]
		public object 	HR 				 { get; set; }
		
		[Localize("cSYS")]
		public object 	cSYS 			 { get; set; }
		
		[Localize("cDIA")]
		public object 	cDIA 		     { get; set; }
		
		[Localize("cPP")]
		public object 	cPP 		     { get; set; }
		
		[Localize("ABI")]
		public object 	ABI 		     { get; set; }
		
		[Localize("PWV")]
		public object 	PWV 		     { get; set; }
		
		[Localize("AFIB")]
		public string 	AFIB 		     { get; set; }
		
		[Localize("Posture")]
		public string 	Posture 	     { get; set; }
		
		[Localize("IndexOfCycle")]
		public object 	IndexOfCycle     { get; set; }
		
		[Localize("CODE")]
		public string 	CODE 		     { get; set; }
	}
}
