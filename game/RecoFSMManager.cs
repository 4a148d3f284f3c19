/*
 * Builds and starts the recognition machine. Local recognition goes to tracking on success and to
 * cloud recognition on failure. Cloud recognition returns to the stability test either way. The
 * stability test leads into local recognition once it succeeds. Tracking falls back to local
 * recognition when it fails.
 */
using System.Runtime.CompilerServices;

public class RecoFSMManager
{
    public RecoFSM fsm;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void initFSM()
    {
        this.fsm = new RecoFSM();
        var stableTestState = new StableTestState();
        var localRecoState = new LocalRecoState();
        var cloudRecoState = new CloudRecoState();
        var trackingState = new TrackingState();
        stableTestState.setFailToStateName(stableTestState.getStateName());
        stableTestState.setSuccessToStateName(localRecoState.getStateName());
        localRecoState.setFailToStateName(cloudRecoState.getStateName());
        localRecoState.setSuccessToStateName(trackingState.getStateName());
        cloudRecoState.setSuccessToStateName(stableTestState.getStateName());
        cloudRecoState.setFailToStateName(stableTestState.getStateName());
        trackingState.setSuccessToStateName(trackingState.getStateName());
        trackingState.setFailToStateName(localRecoState.getStateName());
        this.fsm.addState(stableTestState);
        this.fsm.addState(localRecoState);
        this.fsm.addState(cloudRecoState);
        this.fsm.addState(trackingState);
        this.fsm.setInit(localRecoState);
        // Called last, after every state is registered, because transitions look up their targets
        // by name in the map.
        this.fsm.startFSM();
    }
}
