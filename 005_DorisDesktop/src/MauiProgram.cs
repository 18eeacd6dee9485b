/*
 * Configures the MAUI host with the toolkit, a font, the Blazor web view and the services. It
 * builds one DorisConfig from the saved language and dataset folder and registers it as a
 * singleton, which starts its background loading.
 */
using CommunityToolkit.Maui;
using DorisConfig;
using Microsoft.Extensions.DependencyInjection;
using OCT.Base;
using Radzen;

namespace DorisDesktop;
public static class MauiProgram
{
	public static string DEFAULT_ICD_VERSION = "2025-01-24"; 
	public static string DEFAULT_DORIS_VERSION = "1.1.0";


	public static MauiApp CreateMauiApp()
	{
		var builder = MauiApp.CreateBuilder();
		builder
			.UseMauiApp<App>()
			.UseMauiCommunityToolkit()
			.ConfigureFonts(fonts =>
			{
				fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
			});

		builder.Services.AddMauiBlazorWebView();
		builder.Services.AddBlazorWebViewDeveloperTools();
		builder.Services.AddSingleton<IFilePicker>(FilePicker.Default);

		var lang = Preferences.Default.Get<string>("language", "en");
		var language = Language.GetLanguage(lang);
		
		// An unknown saved language code falls back to English.
		if (language == null)
		{ 
			language = Language.EN;
		}

		// The saved dataset folder defaults to the user's documents folder when none is stored.
		var defaultDatasetFolder = Preferences.Default.Get<string?>("defaultDatasetFolder", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));


		var config = new DorisConfig(language, DEFAULT_ICD_VERSION, DEFAULT_DORIS_VERSION, defaultDatasetFolder);
		builder.Services.AddSingleton<IDorisConfig>(config);
		builder.Services.AddSingleton<DorisLocalDb.DbDeathCertificateProvider>();

		builder.Services.AddScoped<DialogService>();

		return builder.Build();
	}
}
