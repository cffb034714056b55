/*
 * On Android, fetches and activates Firebase Remote Config. When that finishes, it copies the
 * carousel speed and advertisement JSON into FirebaseDefaultValues and raises the ad-data event.
 */
using Android.Gms.Tasks;
using Firebase.RemoteConfig;
using BelneNor.Data;

namespace BelneNor.Helpers
{
    public static class CarouselHelper
    {
        public static void FetchAndActivateCarouselInfo()
        {
            var firebaseConfig = FirebaseRemoteConfig.GetInstance(FirebaseDefaultValues.FirebaseApp);
            firebaseConfig.FetchAndActivate().AddOnCompleteListener(new Plugin.Firebase.Core.Platforms.Android.OnCompleteListener(new System.Action<global::Android.Gms.Tasks.Task>((task) => {
                int speedValue = (int)firebaseConfig.GetValue("Carousel_Speed").AsLong();
                // A speed of zero or below keeps the existing FirebaseDefaultValues.CarouselSpeed.
                if (speedValue > 0)
                {
                    FirebaseDefaultValues.CarouselSpeed = speedValue;
                }
                string adsDataValue = firebaseConfig.GetValue("Advertisement_Data").AsString();
                // An empty string keeps the stored advertisement JSON.
                if (adsDataValue != string.Empty)
                {
                    FirebaseDefaultValues.AdvertisementDataJson = adsDataValue;
                }
                // Raised after every completed fetch, even when neither value was updated.
                FirebaseDefaultValues.TriggerAdDataEvent();
            })));
        }
    }
}
