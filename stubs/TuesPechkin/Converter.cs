// Stand-in for TuesPechkin (not served by any registry): the converter and the toolset and
// deployment objects it is built from. The original loads the wkhtmltox library from the
// deployment; here the toolset runs the wkhtmltopdf program, whose path is WKHTMLTOPDF_PATH or
// "wkhtmltopdf" on the PATH.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace TuesPechkin
{
    public interface IDeployment
    {
        /// <summary>The folder the converter's working files go to.</summary>
        string Path { get; }
    }

    public class TempFolderDeployment : IDeployment
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TuesPechkin");
    }

    public class WinAnyCPUEmbeddedDeployment : IDeployment
    {
        private readonly IDeployment physical;

        /// <summary>
        /// Only hands on the wrapped deployment's folder, where the TuesPechkin class also unpacks
        /// its embedded wkhtmltox library files there before use; this class unpacks nothing.
        /// </summary>
        public WinAnyCPUEmbeddedDeployment(IDeployment physical)
        {
            this.physical = physical;
        }

        public string Path => physical.Path;
    }

    public class PdfToolset
    {
        public PdfToolset(IDeployment deployment)
        {
            Deployment = deployment;
        }

        public IDeployment Deployment { get; }

        public byte[] Convert(IDocument document)
        {
            string folder = Path.Combine(Deployment.Path, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                int count = 0;
                string HtmlFile(string html)
                {
                    string file = Path.Combine(folder, $"page{++count}.html");
                    File.WriteAllText(file, html);
                    return file;
                }
                string output = Path.Combine(folder, "out.pdf");
                var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("WKHTMLTOPDF_PATH") ?? "wkhtmltopdf")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true
                };
                start.ArgumentList.Add("--quiet");
                foreach (string argument in document.Arguments(HtmlFile)) start.ArgumentList.Add(argument);
                start.ArgumentList.Add(output);
                using (var process = Process.Start(start))
                {
                    process.StandardOutput.ReadToEndAsync();
                    string errors = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    if (!File.Exists(output))
                        throw new InvalidOperationException($"wkhtmltopdf exited with {process.ExitCode}: {errors}");
                }
                return File.ReadAllBytes(output);
            }
            finally
            {
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }
    }

    public interface IConverter
    {
        byte[] Convert(IDocument document);
    }

    public class StandardConverter : IConverter
    {
        public StandardConverter(PdfToolset toolset)
        {
            Toolset = toolset;
        }

        public PdfToolset Toolset { get; }

        public byte[] Convert(IDocument document) => Toolset.Convert(document);
    }
}
