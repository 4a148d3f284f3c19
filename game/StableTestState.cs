/*
 * Waits for the camera to hold still. It succeeds on the first frame where the plugin's motion
 * detector returns zero and otherwise keeps processing, and its process method never reports
 * failure.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class StableTestState : FSMState
{
    public string TAG = "StableTestState";

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override string getStateName()
    {
        return this.TAG;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool process(Texture2D cameraColorCloud, bool hasReco, MonoBehaviour mono)
    {
        if (mResult == FSMState.FSMStateResult.FSMStateBegin)
        {
            printState();
        }
        mResult = FSMState.FSMStateResult.FSMStateProcessing;

        if (ZalraVikPlugin.zalravikDetectMotion() == 0)
        {
            mResult = FSMState.FSMStateResult.FSMStateSuccess;
        }

        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void resumeState()
    {
        this.mResult = FSMState.FSMStateResult.FSMStateBegin;
        // Entering the state clears the motion detector, so motion seen before entry does not
        // count.
        ZalraVikPlugin.zalravikResetMotionDetector();
    }
}
