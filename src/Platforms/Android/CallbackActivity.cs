/*
 * Declares an empty Android activity that other apps and the system can launch.
 */
using Android.App;
using Android.Content.PM;

namespace valtevik
{
    /// <summary>
    /// Matches view intents whose URI uses this scheme; single-top reuses an instance already on
    /// top.
    /// </summary>
    [IntentFilter(new[] { Android.Content.Intent.ActionView }, 
   DataScheme = "com.veldenia.customermobileapp")]
    [Activity(LaunchMode = Android.Content.PM.LaunchMode.SingleTop, Exported = true)]
    public class CallbackActivity : Android.App.Activity
    {
    }
}
