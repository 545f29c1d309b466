// Stand-in for the Xamarin.Forms.Maps renderer package, which is not served here: only the members this app calls, no native map.
namespace Xamarin
{
    public static class FormsMaps
    {
        public static bool IsInitialized { get; private set; }

        // On Android the caller passes its Activity and Bundle.
        public static void Init(object activity, object bundle)
        {
            IsInitialized = true;
        }
    }
}
