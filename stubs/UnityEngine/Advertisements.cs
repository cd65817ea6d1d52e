// Stand-in for the ad service: no ad is ever ready unless a test's own call sets the state and the result.
using System;

namespace UnityEngine.Advertisements
{
    public enum PlacementState { Ready, NotAvailable, Disabled, Waiting, NoFill }

    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        static PlacementState state = PlacementState.NotAvailable;
        static ShowResult result = ShowResult.Failed;

        public static void Initialize(string gameId, bool testMode) { }

        public static bool IsReady(string placementId) { return state == PlacementState.Ready; }

        public static PlacementState GetPlacementState(string placementId) { return state; }

        public static void Show(string placementId, ShowOptions options)
        {
            options.resultCallback(IsReady(placementId) ? result : ShowResult.Failed);
        }

        /// <summary>Stand-in only, for a test's own call: the placements' state and what Show reports.</summary>
        public static void SetForTest(PlacementState placementState, ShowResult showResult)
        {
            state = placementState;
            result = showResult;
        }
    }
}
