// Stand-in for the Xamarin.Forms.FirebaseWrapper package: the project settings a provider is
// built from. The stand-in sign-in service needs no API key.
namespace Xamarin.Forms.FirebaseWrapper
{
    public class FirebaseConfig
    {
        public FirebaseConfig(string apiKey)
        {
        }
    }
}
