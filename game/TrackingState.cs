/*
 * Holds while recognition continues. It fails as soon as a frame the plugin accepts arrives
 * without recognition. It never reports success, so the machine stays here until that failure.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class TrackingState : FSMState
{
    public string TAG = "TrackingState";

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override string getStateName()
    {
        return this.TAG;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool process(Texture2D cameraColorCloud, bool hasReco, MonoBehaviour mono)
    {
        switch (mResult)
        {
            case FSMStateResult.FSMStateBegin:
                printState();
                break;
        }
        mResult = FSMState.FSMStateResult.FSMStateProcessing;
        
        // A rejected frame returns false before hasReco is checked, so tracking is not lost on
        // that frame.
        if(!ZalraVikPlugin.zalravikProcessFrame())
        {
            return false;
        } 
        if(!hasReco)
        {
            mResult = FSMState.FSMStateResult.FSMStateFail;
        }

        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void resumeState()
    {
        this.mResult = FSMState.FSMStateResult.FSMStateBegin;
    }
}
