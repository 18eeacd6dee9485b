// Stand-in for CommunityToolkit.Maui's app builder hook: the desktop calls it while building its MauiApp.
// The only toolkit feature the desktop uses, the folder picker, is static, so nothing needs registering.
namespace CommunityToolkit.Maui;

public static class AppBuilderExtensions
{
    public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
}
