/*
 * Holds fixed settings and shared enums: delay values, a local user key, an identifier prefix,
 * lists of base URLs for content, API and analytics endpoints, payment callback addresses per
 * environment, and enums for sync mode, device and store platform, auth status, environment and
 * purchase filtering. Nothing here keeps state: every member is const, static readonly or an enum.
 */
namespace Elrolix
{
    public static class Constants
    {
        /// <summary>
        /// The non-urgent delay is five times the plain one (100 against 20), in whatever unit the
        /// callers count.
        /// </summary>
        public const    int STORAGE_DELAY = 20;
        public const    int STORAGE_DELAY_NOT_URGENT = 100;
        public const    int CACHE_SAVE_DELAY = 5; // if time since last save bigger than CACHE_SAVE_DELAY - we save data to file from cache
        public const string LOCAL_USER = "LocalUser";
        public const string IXVOTRA_ID_PREFIX = "ixvotraId";
        
        public static class GeneralConstants
        {
            public const string ADMINKA_API_URL = "https://editor-api.example";
            public const string ADMINKA_GENERATOR = "https://generator.example";

            public const int VERSION = 3;
            /// <summary>
            /// Arrays cannot be const, so these are static readonly; that fixes only the field's
            /// reference, so a write into an element changes it for every reader. Each list holds
            /// two base URLs, each ending in a slash.
            /// </summary>
            public static readonly string[] CDN_URLS = { 
                "https://cdn-1.example/", 
                "https://cdn-2.example/", 
            };
            public static readonly string[] API_URLS = { 
                "https://api-1.example/", 
                "https://api-2.example/", 
            };
            public static readonly string[] ANAL_URLS = { 
                "https://analytics-1.example/", 
                "https://analytics-2.example/" 
            };

            public const string PLUGIN_VERSION = "3.2";
        }
        
        public class NutakuConstants
        {
            public const string PaymentCallbackDev = "https://webhooks.example/v1/nutaku/confirmation/dev";
            public const string PaymentCallbackStage = "https://webhooks.example/v1/nutaku/confirmation/stage";
            public const string PaymentCallbackProd = "https://webhooks.example/v1/nutaku/confirmation/prod";
        }
        
        /// <summary>
        /// Chooses where profile data is kept: on the device only, on the server only, or both.
        /// </summary>
        public enum DataSynchType
        {
            OnlyLocal, 
            OnlyCloud,
            LocalAndCloud
        }
        
        // https://support.unity3d.com/hc/en-us/articles/208596956-Unity-Analytics-Reference-Field-Description
        public enum DevicePlatform
        {
            /// <summary>
            /// Codes are fixed numbers with gaps (nothing is 3 or 9), so casting an unlisted
            /// integer gives an unnamed value rather than Unknown.
            /// </summary>
            Unknown = -1,
            OSXPlayer = 1,
            WindowsPlayer = 2,
            IPhonePlayer = 8,
            Android = 11,
            LinuxPlayer = 13,
            WebGLPlayer = 17,
            WSAPlayerX86 = 18,
            WSAPlayerX64 = 19,
            WSAPlayerARM = 20,
            PS4 = 25,
            XboxOne = 27,
            tvOS = 31,
            Switch = 32,
            Stadia = 34,
            GameCoreXboxSeries = 36,
            GameCoreXboxOne = 37,
            PS5 = 38,
            EmbeddedLinuxArm64 = 39,
            EmbeddedLinuxArm32 = 40,
            EmbeddedLinuxX64 = 41,
            EmbeddedLinuxX86 = 42,
            LinuxServer = 43,
            WindowsServer = 44,
            OSXServer = 45,
            QNXArm32 = 46,
            QNXArm64 = 47,
            QNXX64 = 48,
            QNXX86 = 49,
            VisionOS = 50,
        }
        
        /// <summary>
        /// Starts at 1, so default(AuthStatus) is an unnamed 0.
        /// </summary>
        public enum AuthStatus
        {
            Created = 1,
            Linked = 2,
            Loaded = 3,
        }

        public enum Platform
        {
            /// <summary>
            /// Unknown is 1 here, not -1 as in DevicePlatform, and no member is 0, so
            /// default(Platform) is an unnamed value rather than Unknown.
            /// </summary>
            Unknown = 1,
            Facebook = 4,
            FbInstant = 6,
            AndroidGooglePlay = 7,
            IosAppStore   = 8,
            NutakuPCBrowser = 9,
            NutakuSPBrowser = 10,
            NutakuAndroid = 11,
            NutakuClientGames = 12,
            AmazonStore = 14,
            Yoomoney = 15,
            MicrosoftStore = 16,
            Erolabs = 20,
            Steam = 30,
            WebGL = 40,
            NutakuIOS = 41
        }
        
        public enum Environment
        {
            /// <summary>
            /// Development is 0, so it is the value of an uninitialized Environment.
            /// </summary>
            Development,
            Stage,
            Production,
        }
        
        public enum PurchaseStatusFilter
        {
            /// <summary>
            /// All is 0, so an unset filter matches every status.
            /// </summary>
            All,
            Pending,
            Completed,
            Claimed
        }
    }

    public enum UpdateType
    {
        None,
        FullUpdate,
    }
}
