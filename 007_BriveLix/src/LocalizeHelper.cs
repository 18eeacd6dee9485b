/*
 * Looks up WPFLocalizeExtension resources by prefixing a fixed assembly and dictionary to the key
 * after stripping its spaces.
 */
using System;               
using System.Windows;
using WPFLocalizeExtension.Engine;
using WPFLocalizeExtension.Extensions;

namespace BriveLix
{
	public static class LocalizeHelper
	{
		public static T GetLocalizedValue<T>(string key)
		{
			return LocExtension.GetLocalizedValue<T>("TalleTix Analyzer:Localize:" + key.Replace(" ", ""));
			
		}
	}
}
