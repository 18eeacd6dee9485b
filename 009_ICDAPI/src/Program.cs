/*
 * Starts the web API by printing a console banner, installing a console-only bootstrap Serilog
 * logger and then building and running a generic host with Kestrel and the Startup class. The
 * host's Serilog setup comes from configuration, after any File sink path is rewritten to include
 * a short prefix of the WEBSITE_INSTANCE_ID environment variable. If building or running the host
 * throws, the exception goes to a crash file whose location depends on that variable and the OS.
 * It is then logged as fatal and rethrown, and the static logger is flushed on every exit path.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Serilog;

namespace ICDAPI
{
    public class Program
    {
        static void Main(string[] args)
        {
           
            ASCIIArtMessageToConsole();

               
            // Until the host applies its own Serilog settings, startup messages go only to the
            // console at Verbose and above, with sources under Microsoft raised to Information.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Override("Microsoft", Serilog.Events.LogEventLevel.Information)
                .Enrich.FromLogContext()
                .WriteTo.Console(Serilog.Events.LogEventLevel.Verbose)
                .CreateBootstrapLogger();

            try
            {
                CreateWebHostBuilder(args).Build().Run();
            }
            catch (Exception ex)
            {
               
                // Crash file location: with no instance ID it is crash.log in the temp folder.
                // With an ID it is /home/data/crash-<id>.log on Linux and
                // d:\home\LogFiles\crash-<id>.log elsewhere, so an ID of abc on Linux gives
                // /home/data/crash-abc.log.
                var instanceId = Environment.GetEnvironmentVariable("WEBSITE_INSTANCE_ID");
                String logFileName = null;

                if (string.IsNullOrEmpty(instanceId))
                    logFileName = Path.GetTempPath() + "/crash.log";
                else if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Linux))
                    logFileName = "/home/data/crash-"+ instanceId+".log";
                else
                    logFileName = "d:\\home\\LogFiles\\crash-" + instanceId + ".log";

                Console.WriteLine("Application crash!. Crash log file name:" + logFileName);
                StreamWriter writer = new StreamWriter(logFileName);
                // The time uses a 12-hour clock with no date and no separator before the message,
                // and the full exception text follows the message after a space.
                writer.WriteLine(DateTime.Now.ToString("hh:mm:ss") + ex.Message + ' ' + ex.ToString());
                writer.Flush();
                writer.Dispose();
                Log.Fatal(ex, "Unhandled exception");
                // Rethrowing keeps the original exception, so the process still fails after the
                // finally block has flushed the logger.
                throw;
            }
            finally
            {
                Log.CloseAndFlush();
            }
        }

        private static Microsoft.Extensions.Hosting.IHostBuilder CreateWebHostBuilder(string[] args) =>

                Microsoft.Extensions.Hosting.Host.CreateDefaultBuilder(args)
                .ConfigureAppConfiguration((builderContext, appConfiguration) =>
                {
                })
                     .UseSerilog((hostingContext, loggerConfiguration) =>
                     {
                         var instanceId = Environment.GetEnvironmentVariable("WEBSITE_INSTANCE_ID");
                         // Picks keys such as Serilog:WriteTo:0:Name whose value is File and maps
                         // each to its sibling Serilog:WriteTo:0:Args:path. Because the pattern
                         // allows a single digit, sinks at index 10 or higher are not matched.
                         var updateLogFilePath = hostingContext.Configuration.AsEnumerable()
                                     .Where(s => System.Text.RegularExpressions.Regex.Match(s.Key, @"Serilog:WriteTo:[0-9]:Name").Success)
                                      .Where(s => s.Value == "File")
                                      .Select(s => s.Key.Replace("Name", "Args:path"));

                         // When the variable is unset, the placeholder stays in the path
                         // unchanged. Otherwise it becomes at most the first 10 characters of the
                         // ID, so a 64-character ID contributes 10 characters.
                         if (instanceId != null)
                             foreach (var key in updateLogFilePath)
                                 hostingContext.Configuration[key] = hostingContext.Configuration[key].Replace("{WEBSITE_INSTANCE_ID}", instanceId.Substring(0, Math.Min(10, instanceId.Length)));

                         // This must come after the rewrite so that File sinks are created with
                         // the substituted path.
                         loggerConfiguration.ReadFrom.Configuration(hostingContext.Configuration);
                     },
                     writeToProviders: false,
                     preserveStaticLogger: false)
                     .ConfigureWebHostDefaults(webBuilder =>
                     {
                         webBuilder.ConfigureKestrel(serverOptions =>
                         {
                             // Lets request and response streams be read and written
                             // synchronously, which Kestrel rejects by default.
                             serverOptions.AllowSynchronousIO = true;
                         })
                           .UseStartup<Startup>()
                           .UseShutdownTimeout(TimeSpan.FromSeconds(30))
                           .SuppressStatusMessages(true);

                     })
                    .UseWindowsService()
                    .UseSystemd();        


        /// <summary>
        /// Writes a fixed banner framed by rule lines, with one line in blue before the console
        /// colors are reset.
        /// </summary>
        private static void ASCIIArtMessageToConsole()
        {
            Console.WriteLine();
            Console.WriteLine("____________________________________________________________________________");
            Console.WriteLine();
            Console.WriteLine("  ooooo   .oooooo.  oooooooooo.               .o.       ooooooooo.   ooooo  ");
            Console.WriteLine("   888   d8P    Y8b  888     Y8b             .888.       888    Y88.  888   ");
            Console.WriteLine("   888  888          888      888           .8 888.      888   .d88   888   ");
            Console.WriteLine("   888  888          888      888          .8   888.     888ooo88P    888   ");
            Console.WriteLine("   888  888          888      888  88888  .88ooo8888.    888          888   ");
            Console.WriteLine("   888   88b    ooo  888     d88         .8       888.   888          888   ");
            Console.WriteLine("  o888o   Y8bood8P  o888bood8P          o88o     o8888o o888o        o888o  ");
            Console.WriteLine();
            Console.ForegroundColor = ConsoleColor.Blue;
            Console.WriteLine("                        https://service.example/docs                        ");
            Console.ResetColor();
            Console.WriteLine("____________________________________________________________________________");
            Console.WriteLine();
        }

        /// <summary>
        /// Swaps the current console foreground and background colors.
        /// </summary>
        private static void RevConsoleColors()
        {
            var color = Console.ForegroundColor;
            Console.ForegroundColor = Console.BackgroundColor;
            Console.BackgroundColor = color;        
        }
    }
}
