// Stand-in for TuesPechkin (not served by any registry): a document to convert and its settings,
// each setting kept as the wkhtmltopdf command-line option that carries it.
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Globalization;

namespace TuesPechkin
{
    public interface IDocument
    {
        /// <summary>The wkhtmltopdf arguments one by one: global options, then one "page" object per page.</summary>
        IEnumerable<string> Arguments(Func<string, string> htmlFile);
    }

    public class HtmlToPdfDocument : IDocument
    {
        public GlobalSettings GlobalSettings { get; set; } = new GlobalSettings();
        public List<ObjectSettings> Objects { get; set; } = new List<ObjectSettings>();

        public IEnumerable<string> Arguments(Func<string, string> htmlFile)
        {
            var arguments = new List<string>(GlobalSettings.Arguments());
            foreach (var page in Objects) arguments.AddRange(page.Arguments(htmlFile));
            return arguments;
        }
    }

    /// <summary>
    /// Only centimeters here, where TuesPechkin also offers inches and millimeters.
    /// </summary>
    public enum Unit
    {
        Centimeters
    }

    public class MarginSettings
    {
        public double Top { get; set; }
        public double Bottom { get; set; }
        public double Left { get; set; }
        public double Right { get; set; }
        public Unit Unit { get; set; }

        /// <summary>
        /// Unit is not read: every margin is written in centimeters, so 1.5 gives "1.5cm".
        /// </summary>
        internal string Length(double value) => value.ToString(CultureInfo.InvariantCulture) + "cm";
    }

    /// <summary>A paper size as width and height with their units, e.g. "210mm".</summary>
    public class PechkinPaperSize
    {
        /// <summary>
        /// Only A4 has a size here, so converting any other PaperKind throws NotSupportedException,
        /// while TuesPechkin maps the common paper kinds to their sizes.
        /// </summary>
        private static readonly Dictionary<PaperKind, (string Width, string Height)> sizes = new Dictionary<PaperKind, (string, string)>
        {
            [PaperKind.A4] = ("210mm", "297mm")
        };

        public PechkinPaperSize(string width, string height)
        {
            Width = width;
            Height = height;
        }

        public string Width { get; }
        public string Height { get; }

        public static implicit operator PechkinPaperSize(PaperKind kind) =>
            sizes.TryGetValue(kind, out var size) ? new PechkinPaperSize(size.Width, size.Height)
                : throw new NotSupportedException("Paper size " + kind + " has no known dimensions");
    }

    public class GlobalSettings
    {
        public enum DocumentColorMode
        {
            Color
        }

        public int? DPI { get; set; }
        public int? ImageDPI { get; set; }
        public bool? ProduceOutline { get; set; }
        /// <summary>
        /// ColorMode is stored but Arguments never turns it into an option, so it has no effect on
        /// the output here.
        /// </summary>
        public DocumentColorMode? ColorMode { get; set; }
        public string DocumentTitle { get; set; }
        public PechkinPaperSize PaperSize { get; set; }
        public MarginSettings Margins { get; set; } = new MarginSettings();

        internal IEnumerable<string> Arguments()
        {
            if (DPI != null) { yield return "--dpi"; yield return DPI.ToString(); }
            if (ImageDPI != null) { yield return "--image-dpi"; yield return ImageDPI.ToString(); }
            if (ProduceOutline != null) yield return ProduceOutline.Value ? "--outline" : "--no-outline";
            if (DocumentTitle != null) { yield return "--title"; yield return DocumentTitle; }
            if (PaperSize != null) foreach (var argument in new[] { "--page-width", PaperSize.Width, "--page-height", PaperSize.Height }) yield return argument;
            foreach (var argument in new[] { "--margin-top", Margins.Length(Margins.Top), "--margin-bottom", Margins.Length(Margins.Bottom),
                "--margin-left", Margins.Length(Margins.Left), "--margin-right", Margins.Length(Margins.Right) }) yield return argument;
        }
    }

    public class LoadSettings
    {
        public double? ZoomFactor { get; set; }
    }

    public class HeaderSettings
    {
        /// <summary>A file or URL whose HTML is the header of every page.</summary>
        public string HtmlUrl { get; set; }
        public string CenterText { get; set; }

        internal virtual IEnumerable<string> Arguments(string side)
        {
            if (HtmlUrl != null) { yield return $"--{side}-html"; yield return HtmlUrl; }
            if (CenterText != null) { yield return $"--{side}-center"; yield return CenterText; }
        }
    }

    public class FooterSettings : HeaderSettings
    {
    }

    /// <summary>One page object: HTML text with its load, header and footer settings.</summary>
    public class ObjectSettings
    {
        public string HtmlText { get; set; }
        public LoadSettings LoadSettings { get; set; } = new LoadSettings();
        public HeaderSettings HeaderSettings { get; set; } = new HeaderSettings();
        public FooterSettings FooterSettings { get; set; } = new FooterSettings();

        internal IEnumerable<string> Arguments(Func<string, string> htmlFile)
        {
            yield return "page";
            yield return htmlFile(HtmlText ?? "");
            if (LoadSettings?.ZoomFactor != null) { yield return "--zoom"; yield return LoadSettings.ZoomFactor.Value.ToString(CultureInfo.InvariantCulture); }
            if (HeaderSettings != null) foreach (var argument in HeaderSettings.Arguments("header")) yield return argument;
            if (FooterSettings != null) foreach (var argument in FooterSettings.Arguments("footer")) yield return argument;
        }
    }
}
