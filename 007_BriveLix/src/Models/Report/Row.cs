using BriveLix.Models.Attributes;

namespace BriveLix.Models.Report
{
	/// <summary>
	/// One report table line; values are object so a cell can hold a number or text, and each
	/// Localize key names the column header.
	/// </summary>
	public class Row
	{
		public Row()
		{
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
		
		/// <summary>
		/// Index of the measurement cycle this row belongs to.
		/// </summary>
		[Localize("IndexOfCycle")]
		public object 	IndexOfCycle     { get; set; }
		
		[Localize("CODE")]
		public string 	CODE 		     { get; set; }
	}
}
