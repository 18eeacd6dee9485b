/*
 * Fills the placeholders of an HTML footer template. These are the analyzer version from the app
 * settings and the device model, serial number and model number, each shown as "--" when missing.
 * It also fills a type label that comes from two steps. FilterOption reduces the Options value to
 * one name. ShowTypeResult then maps that name to a label that depends on the device model. The
 * device properties and Options must be set before ReplaceFooterInfo is called.
 */
using System;
using System.Linq;
using BriveLix.Models.Enums;

namespace BriveLix.Models.Report
{
    class PdfFooterSupportInfo
    {
        public PdfFooterSupportInfo()
        {
        }
        
        public string PdfTitle_DeviceFW { get; set; }

        public string PdfTitle_DeviceID { get; set; }

        public string PdfTitle_DeviceSN { get; set; }

        public string PdfTitle_DeviceModel { get; set; }

        public string PdfTitle_DeviceModelName { get; set; }

        public Option Options { get; set; }

        public string ReplaceFooterInfo(string htmlFooter)
        {
            htmlFooter = htmlFooter.Replace("{@AnalyzerVersion@}", App.Settings.AnalyzerVersionForTeam.AnalyzerVersion);
            // The double negation is the same test as the serial line: the model shows only when
            // non-empty and not "NAF".
            htmlFooter = htmlFooter.Replace("{@Device model@}", !(!string.IsNullOrEmpty(PdfTitle_DeviceModel) && !PdfTitle_DeviceModel.Equals("NAF")) ? "--" : PdfTitle_DeviceModel);
            htmlFooter = htmlFooter.Replace("{@Serial number@}", (!string.IsNullOrEmpty(PdfTitle_DeviceSN) && !PdfTitle_DeviceSN.Equals("NAF")) ? PdfTitle_DeviceSN : "--");
            // Unlike model and serial, the model name is not checked against "NAF".
            htmlFooter = htmlFooter.Replace("{@DeviceModelNumber@}", string.IsNullOrEmpty(PdfTitle_DeviceModelName) ? "--" : PdfTitle_DeviceModelName);
            var FilterOptionResult = FilterOption(Options);
            var showTypeResult = ShowTypeResult(FilterOptionResult, PdfTitle_DeviceModel);
            htmlFooter = htmlFooter.Replace("{@Type@}", string.IsNullOrEmpty(showTypeResult) ? "--" : showTypeResult);

            return htmlFooter;
        }

        /// <summary>
        /// Spaces are stripped so a combined enum text such as "ABI, AFIB" becomes "ABI,AFIB"
        /// before splitting.
        /// </summary>
        private string FilterOption(Option optionInput)
        {
            var enumToString = optionInput.ToString().Replace(" ",string.Empty);

            // Substring tests, so any name containing "ABI" or "AFIB" counts.
            var ABIAndAFIB = enumToString.Contains("ABI") && enumToString.Contains("AFIB");
            var splitCount = enumToString.Split(',').Length;
            // ABI with AFIB and no third name yields "ABI". Otherwise the case-sensitive,
            // alphabetically last name wins: "CBP,PWV" gives "PWV", and "ABI,AFIB,CBP" gives
            // "CBP".
            var returnResult =
                (ABIAndAFIB && splitCount < 3) ? "ABI" :
                    enumToString.Split(',').OrderBy(o => o, StringComparer.Create(new System.Globalization.CultureInfo("en"), false)).Last();
            Console.WriteLine("FilterOption01_ " + returnResult);
            return returnResult;
        }

        private string ShowTypeResult(string filterOptionResult, string deviceModel)
        {
            string resultStringType;

            // Exact, untrimmed match against "NAF"; the footer shows "--" for an absent or "NAF"
            // model.
            if (string.IsNullOrEmpty(deviceModel) || deviceModel.Equals("NAF"))
            {
                resultStringType = "--";
                Console.WriteLine("ShowTypeResult_" + deviceModel);
            }
            else if (deviceModel.Trim().Equals("Office Vascular") || deviceModel.Trim().Equals("O3 2G") || deviceModel.Trim().Equals("Office 2G"))
            {
                switch (filterOptionResult)
                {
                    case "PWV":
                        resultStringType = filterOptionResult;
                        break;
                    case "CBP":
                        resultStringType = filterOptionResult;
                        break;
                    case "ABI":
                        resultStringType = filterOptionResult;
                        break;
                    case "AFIB":
                        // This comparison is not trimmed, so " Office Vascular" with a leading
                        // space keeps "AFIB".
                        resultStringType = deviceModel.Equals("Office Vascular") ?  "Advanced" : filterOptionResult; //改為display Advanced AFIB SD002-452
                        break;
                    // An Options value with no names set is shown as "Advanced".
                    case "None":
                        resultStringType = "Advanced";
                        break;
                    // Any other name, e.g. a numeric enum text, falls back to "--".
                    default:
                        resultStringType = "--";
                        break;
                }
            }
            else
            {
                resultStringType = "--";
            }
            return resultStringType;
        }
    }

}
