using System.Collections.Generic;
using System.Net.Http;

namespace obroza.Classes
{
    /// <summary>
    /// Configuration file containing all constant values used in backend code.
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// Firebase API Key
        /// </summary>
        public const string FIREBASE_API_KEY = "YOUR_FIREBASE_API_KEY";

        /// <summary>
        /// Firebase URL
        /// </summary>
        public const string FIREBASE_URL = "https://workactive-db.example/";

        /// <summary>
        /// Backend API URL
        /// </summary>
        public static string BACKEND_API_URL = "https://workactive-api.example/api/";

        /// <summary>
        /// Hex color for goal lines in the app
        /// </summary>
        public const string GRAPH_GOAL_COLOR_HEX = "#208120";

        /// <summary>
        /// Hex color for session (data) lines in the app
        /// </summary>
        public const string GRAPH_SESSION_COLOR_HEX = "#47d647";

        /// <summary>
        /// Time for session cooldown in Minutes
        /// </summary>
        public const int SESSION_COOLDOWN_TIME_MINUTES = 30;

        /// <summary>
        /// Preset for beginner daily goal value
        /// </summary>
        public const int DAILY_GOAL_PRESET_BEGINNER = 3;

        /// <summary>
        /// Preset for intermediate daily goal value
        /// </summary>
        public const int DAILY_GOAL_PRESET_INTERMEDIATE = 4;

        /// <summary>
        /// Preset for serious daily goal value
        /// </summary>
        public const int DAILY_GOAL_PRESET_SERIOUS = 5;

        /// <summary>
        /// Terms of service per language
        /// </summary>
        public static Dictionary<string, string> TermsOfServiceURLs = new Dictionary<string, string>
        {
            // English
            { "en", "https://fitness-vendor.example/workactive-privacy-tc/" },
            // Japanese
            { "ja", "https://fitness-vendor.example/workactive-privacy-tc-jp/" }
        };

        /// <summary>
        /// Privacy policy per language
        /// </summary>
        public static Dictionary<string, string> PrivacyURLs = new Dictionary<string, string>
        {
            // English
            { "en", "https://fitness-vendor.example/workactive-privacy-tc/" },
            // Japanese
            { "ja", "https://fitness-vendor.example/workactive-privacy-tc-jp/" }
        };

        /// <summary>
        /// "more info" redirect per language
        /// </summary>
        public static Dictionary<string, string> MoreInfoURLs = new Dictionary<string, string>
        {
            // English
            { "en", "https://fitness-vendor.example/workactive-en" },
            // Japanese
            { "ja", "https://fitness-vendor.example/workactive" }
        };

        /// <summary>
        /// Language codes to native language strings for settings
        /// </summary>
        public static Dictionary<string, string> Languages = new Dictionary<string, string>
        {
            { "en", "English" },
            { "ja", "日本語" }
        };

        /// <summary>
        /// Barcode texts that identify each session type when scanned.
        /// </summary>
        public const string ENERGIZE_SESSION_BARCODE_STRING = "Energize";

        public const string RELAX_SESSION_BARCODE_STRING = "Relax";

        public const string STRETCH_SESSION_BARCODE_STRING = "Stretch";

        /// <summary>
        /// Participant type values for individual and team challenge entries.
        /// </summary>
        public const string INDIVIDUAL_PARTICIPANT_TYPE = "user";

        public const string TEAM_PARTICIPANT_TYPE = "team";
    }
}
