using System;

namespace Beltato
{
    /// <summary>
    /// The build's environment and switches, and the address of the game's server. The address is
    /// a setting: the environment variable BELTATO_SERVER_URL (for example http://127.0.0.1:5080),
    /// read on every use.
    /// </summary>
    public static class EnvironmentVariables
    {
        public const string SERVER_URL_VARIABLE = "BELTATO_SERVER_URL";

        /// <summary>
        /// Used only while the setting is missing: the game-server stand-in's own default address.
        /// </summary>
        private const string DEFAULT_SERVER_URL = "http://127.0.0.1:5080";

        /// <summary>
        /// PROD until the server's version answer pins another one.
        /// </summary>
        public static EnvironmentType currentEnvironment { get; private set; } = EnvironmentType.PROD;

        /// <summary>
        /// The version gate against the server's versions (configs/getAllVersions).
        /// </summary>
        public static bool VersionVerificationEnabled = true;

        /// <summary>
        /// Tester tools, off in a release build: the compete date-selection panel and the panel
        /// that forces request errors.
        /// </summary>
        public static bool CompeteSelectionPanelActivated = false;
        public static bool ConnectionTestInterface = false;

        /// <summary>
        /// The server's base URL, without a trailing slash.
        /// </summary>
        public static string serverURL
        {
            get
            {
                string __url = Environment.GetEnvironmentVariable(SERVER_URL_VARIABLE);
                return (string.IsNullOrWhiteSpace(__url) ? DEFAULT_SERVER_URL : __url.Trim()).TrimEnd('/');
            }
        }

        public static void ForceSetCurrentEnvironment(EnvironmentType p_environmentType)
        {
            currentEnvironment = p_environmentType;
        }
    }
}
