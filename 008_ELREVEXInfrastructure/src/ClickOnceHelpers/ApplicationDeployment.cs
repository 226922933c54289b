using System;

namespace ELREVEX.Infrastructure.ClickOnceHelpers
{
    /// <summary>
    /// The ClickOnce deployment of the running program, read from the ClickOnce_* environment
    /// variables the ClickOnce launcher sets for .NET applications. Outside a ClickOnce install
    /// both versions are 0.0.0.0.
    /// </summary>
    public class ApplicationDeployment
    {
        private static ApplicationDeployment _currentDeployment;

        private ApplicationDeployment()
        {
        }

        public static ApplicationDeployment CurrentDeployment => _currentDeployment ??= new ApplicationDeployment();

        public static bool IsNetworkDeployed => bool.TryParse(Environment.GetEnvironmentVariable("ClickOnce_IsNetworkDeployed"), out var deployed) && deployed;

        public Version CurrentVersion => ReadVersion("ClickOnce_CurrentVersion");

        public Version UpdatedVersion => ReadVersion("ClickOnce_UpdatedVersion");

        private static Version ReadVersion(string variable)
        {
            return Version.TryParse(Environment.GetEnvironmentVariable(variable), out var version) ? version : new Version(0, 0, 0, 0);
        }
    }
}
