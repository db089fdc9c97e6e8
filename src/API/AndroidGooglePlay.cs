/*
 * Google Play variant of DefaultSocial with a lazily created shared instance. Every constructor
 * call overwrites that instance, so AndroidInstance returns the most recently built object.
 */
namespace Elrolix.API
{
    public class AndroidGooglePlay : DefaultSocial
    {
        private static AndroidGooglePlay androidInstance;

        public static AndroidGooglePlay AndroidInstance
        {
            get
            {
                if (androidInstance == null)
                {
                    androidInstance = new AndroidGooglePlay();
                } 
                return androidInstance;
            }
        }


        public AndroidGooglePlay()
        {
           androidInstance = this;
        }
    }
}
