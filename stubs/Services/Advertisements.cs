// Stand-in for the ad service (UnityEngine.Advertisements): always supported, initialized and ready; Show ends on the next frame by calling the result callback with NextResult.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        // The result the next ads end with; a test may set another.
        public static ShowResult NextResult = ShowResult.Finished;

        private static Object showingOn;

        public static bool isSupported
        {
            get { return true; }
        }

        public static bool isInitialized
        {
            get { return true; }
        }

        // True from Show until its result is delivered (an engine reset ends it too).
        public static bool isShowing
        {
            get { return showingOn != null; }
        }

        public static bool IsReady(string placementId = null)
        {
            return true;
        }

        public static void Show(string placementId, ShowOptions options)
        {
            if (isShowing)
            {
                Debug.Log("Ad: already showing, " + placementId + " ignored");
                return;
            }
            Debug.Log("Ad: showing " + placementId);
            showingOn = ServiceLoop.Instance;
            ServiceLoop.Later(() =>
            {
                showingOn = null;
                ShowResult _result = NextResult;
                Debug.Log("Ad: " + placementId + " " + _result);
                if (options != null && options.resultCallback != null)
                {
                    options.resultCallback(_result);
                }
            });
        }
    }
}
