/*
 * Contract for reading the app's version and build numbers as strings.
 */
namespace Ellatia.MoldingModule.App.Services
{
    public interface IAppVersionAndBuild
    {
        string GetVersionNumber();
        string GetBuildNumber();
    }
}
