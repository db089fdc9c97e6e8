/*
 * App Store variant of DefaultSocial whose shared instance is created lazily by IOSInstance. Every
 * later construction replaces it, so the newest object is the one returned.
 */
namespace Elrolix.API
{
    public class IOSAppStore : DefaultSocial
    {
        private static IOSAppStore iosInstance;

        public static IOSAppStore IOSInstance
        {
            get
            {
                if (iosInstance == null)
                {
                    iosInstance = new IOSAppStore();
                } 
                return iosInstance;
            }
        }


        public IOSAppStore()
        {
           iosInstance = this;
        }
    }
}
