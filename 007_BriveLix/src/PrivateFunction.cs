/*
 * Static helpers for the UI and reports: gender labels, image merging and conversion for WPF,
 * MD5-verified file copies, work-area sizes in device-independent units, random patient ids, and
 * value-to-text formatting that hides sentinel values. CopyFile relies on GetMD5 to judge success,
 * and the ValueToString extensions forward to Report.ValueToString so both share one default
 * sentinel list. Report also offers to open a path in Explorer and reads text from an Excel range.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;                                                          
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Diagnostics;
 
namespace BriveLix
{
	public static class PrivateFunction
	{
        /// <summary>
        /// Windows API call returning the user's default locale identifier.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public  static extern uint GetUserDefaultLCID();

        /// <summary>
        /// 0 and 1 give localized labels; 2 returns the fixed text "Other" unlocalized, and any
        /// other number falls back to the male label.
        /// </summary>
        public static string GenderToSex(int Gender)
		{
			switch(Gender)
			{
				case 0:
					return LocalizeHelper.GetLocalizedValue<string>("Male");
				case 1:
					return LocalizeHelper.GetLocalizedValue<string>("Female");
				case 2:
					return "Other";
                default:
					return LocalizeHelper.GetLocalizedValue<string>("Male");
            }
		}

		/// <summary>
		/// Describes the running process, not the OS: pointers are 8 bytes only in a 64-bit
		/// process.
		/// </summary>
		public static bool Is64Bit
		{
			get
			{
				if( IntPtr.Size == 8 )
				{			
					return true;
				} 
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Draws source2 over source1 with alpha blending on a new ARGB canvas sized to source1, so
		/// parts of source2 beyond that size are cut off; the caller owns the result.
		/// </summary>
		public static System.Drawing.Image Overlap(System.Drawing.Image source1, System.Drawing.Image source2)
		{
			Bitmap mergedImage = new Bitmap(source1.Width, source1.Height, PixelFormat.Format32bppArgb);
			Graphics graphics = Graphics.FromImage(mergedImage);                                                                           
			graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
			graphics.DrawImage(source1, 0, 0);
			graphics.DrawImage(source2, 0, 0);
			return mergedImage;
		}
         
		/// <summary>
		/// Returns the digest as 32 uppercase hex characters with BitConverter's dashes removed;
		/// ReadWrite sharing lets it read a file another process still has open for writing.
		/// </summary>
		public static string GetMD5(string filepath)
		{
			var file        = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			var md5         = new MD5CryptoServiceProvider();
			var retVal      = md5.ComputeHash(file);
			file.Close();
			return BitConverter.ToString(retVal).Replace("-",""); 
		}

		/// <summary>
		/// Tries up to five overwriting copies and counts one as done only when both MD5 digests
		/// match. Copy errors are swallowed so the next attempt runs, but hashing sits outside the
		/// try, so an error there, such as a target never created, leaves as an exception.
		/// </summary>
		public static bool CopyFile(string srcfilepath,string targetfilepath)
		{
			int i = 0;
			while(i < 5)
			{
				try
				{
					File.Copy(srcfilepath, targetfilepath, true);
				}
				catch{}
				 
				string scrMd5 = PrivateFunction.GetMD5(srcfilepath);
				string tarMd5 = PrivateFunction.GetMD5(targetfilepath);
				if(scrMd5 == tarMd5)
				{                                                                                                          
					return true;
				}
				++i;
			}
			return false;
		}

		public static BitmapImage BitmapToImageSource(this System.Drawing.Bitmap bitmap)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
				// Rewinds to 0 so decoding starts at the PNG header written just above.
				stream.Position = 0;
				BitmapImage result = new BitmapImage();
				result.BeginInit();
				// 根据 http://msdn.microsoft.com/en-us/library/system.windows.media.imaging.bitmapimage.streamsource.aspx documentation:
				// Note that for optimal performance, use the UriSource or StreamSource (CacheOption = BitmapCacheOption.OnLoad)
				// properties with the BitmapImage class and do not set the Source property, or cache in OnDemand.

				result.StreamSource = stream;  
				// OnLoad makes EndInit read the whole stream, so the using block can dispose it
				// before the image is used.
				result.CacheOption = BitmapCacheOption.OnLoad;
				result.EndInit();
				return result;
			}
		}

		/// <summary>
		/// Keeps positions: "A,X" with only A in App.CodeNote gives A's note, ", " and an empty
		/// entry. Listing ", " before "," lets Split take the space with the comma, so keys have no
		/// leading space; null or empty input gives "".
		/// </summary>
		public static string GetNoteFromCode(this string Code)
		{
			return string.IsNullOrEmpty(Code) ? "" : string.Join(", ", Code.Split(new string[] { ", ", ",", }, StringSplitOptions.None).ToList().Select(x => App.CodeNote.ContainsKey(x) ? App.CodeNote[x] : ""));
		}

		/// <summary>
		/// Reads SystemParameters' private DpiX and Dpi by reflection and scales the primary work
		/// area, which excludes the taskbar, to 96-per-inch units: 1920 pixels at 144 dpi give
		/// 1280.
		/// </summary>
		public static System.Windows.Size GetScreenSize()
		{
			var dpiXProperty = typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static);
			var dpiYProperty = typeof(SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static);              
			var dpiX = (int)dpiXProperty.GetValue(null, null);
			var dpiY = (int)dpiYProperty.GetValue(null, null);
			
			var workArea = SystemParameters.WorkArea;
			return new System.Windows.Size(workArea.Width * 96d / dpiX, workArea.Height * 96d / dpiY);
		}

        /// <summary>
        /// Same scaling for one screen with integer arithmetic, so 1366 pixels at 120 dpi give
        /// 1092, not 1092.8. The check rejects indexes past the end; a negative index fails at the
        /// array access. The DPI used is the system value.
        /// </summary>
        public static System.Windows.Size GetScreenSize(Int32 ScreenIndex)
        {
			if(ScreenIndex + 1 > System.Windows.Forms.Screen.AllScreens.Length) throw new ArgumentException("ScreenIndex");
			var screen = System.Windows.Forms.Screen.AllScreens[ScreenIndex];
            var dpiXProperty = typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static);
            var dpiYProperty = typeof(SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static);
            var dpiX = (int)dpiXProperty.GetValue(null, null);
            var dpiY = (int)dpiYProperty.GetValue(null, null);

			var workArea = System.Windows.Forms.Screen.AllScreens[ScreenIndex].WorkingArea; 
            return new System.Windows.Size(workArea.Width * 96 / dpiX, workArea.Height * 96 / dpiY);
        }

        /// <summary>
        /// Builds "@" plus ten characters, each a cryptographically random byte reduced modulo the
        /// 62-character alphabet, giving 11 characters; uniqueness is not checked here.
        /// </summary>
        public static string GeneratePatientTableUserUUID()
        {
            string ret;
            int length = 10;
            string ValidChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789abcdefghijklmnopqrstuvwxyz";
            char[] chars = new char[length];
            byte[] data = new byte[length];

            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(data);
            }
            for (int i = 0; i < length; i++)
            {
                int x = data[i] % ValidChars.Length;
                Console.WriteLine($"{x}");
                chars[i] = ValidChars[x];
            }

            string id = new string(chars);
            ret = "@" + id;
            return ret;
        }

        /// <summary>Report.ValueToString called on the value.</summary>
        public static String ValueToString(this double value, string format = "", double[] Except = null, string NewString = "") => Report.ValueToString(value, format, Except, NewString);
        /// <summary>
        /// An int widens to double, so the same default sentinels apply and 0 returns NewString.
        /// </summary>
        public static String ValueToString(this int value, string format = "", double[] Except = null, string NewString = "") => Report.ValueToString(value, format, Except, NewString);

        #region Report

        public static class Report
		{
			#region [.Value To String.]
			/// <summary>
			/// Returns NewString when value equals any Except entry, else the value formatted in
			/// the current culture; a caller's Except replaces the defaults. Equals treats NaN as
			/// equal to NaN, which == does not, so the NaN entry works: 0.0 gives "" by default,
			/// 12.34 with "F1" gives 12.3.
			/// </summary>
			public static String ValueToString(double value,string format = "", double[] Except = null, string NewString = "")//如果沒有指示會使用預設值來判斷是否顯示無
			{
				format = format ?? "";
				Except = Except ?? new[] { int.MinValue // 0x80000000
							, -float.MaxValue //-340282346638528900000000000000000000000
							, Double.NaN
							, Double.MinValue
							, (Double)0
							, Double.PositiveInfinity    
							, Double.NegativeInfinity, 
				};
                foreach(var ex in Except)
				{
					if(value.Equals(ex)) return NewString;
				}
                
				return value.ToString(format);
			}
			#endregion

			#region [.AskOpenfolder.]
			/// <summary>
			/// On Yes, starts explorer.exe from the parent of the system folder with filepath as
			/// its argument, so Explorer opens that path.
			/// </summary>
			public static void AskOpenfolder(string filepath)
			{
				if(BriveLix.Windows.MessageBox.Show(LocalizeHelper.GetLocalizedValue<String>("OpenfileQ"), LocalizeHelper.GetLocalizedValue<String>("Generatingreport"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
				{
					string explorerPath = System.IO.Path.Combine(System.IO.Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.System)).FullName, "explorer.exe");
					Process.Start(explorerPath, filepath);
				}
			}
			#endregion

			#region [.GetRangeText.]
			/// <summary>
			/// A string value is returned as is; a multi-cell range gives an object[,] and its
			/// top-left value is used. Other values go through ToString, and an empty cell returns
			/// null.
			/// </summary>
			public static string GetRangeText(OfficeOpenXml.ExcelRangeBase range)
			{
				object obj = range.Value;
				string data = obj as String;
				if (string.IsNullOrEmpty(data))
				{
					Object[,] cache = obj as Object[,];
					if (cache != null && cache.GetLength(0) > 0 && cache.GetLength(1) > 0) obj = cache[0,0];
				}
				if (string.IsNullOrEmpty(data) && obj != null) data = obj.ToString();
				return data;
			}
			#endregion
        }
        #endregion


    }
      
}
