/*
 * Waits for a local recognition. Each frame the plugin accepts counts toward a limit. It succeeds
 * as soon as hasReco is true and fails once the count passes the limit with no recognition.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class LocalRecoState : FSMState
{
    public string TAG = "LocalRecoState";
    private int LOCAL_RECO_NUM;
    private int recoNum;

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
                recoNum = 0;
                printState();
                break;
        }
        mResult = FSMState.FSMStateResult.FSMStateProcessing;

        // A frame the plugin rejects is not counted, and the method returns false with the result
        // left at Processing.
        if (!ZalraVikPlugin.zalravikProcessFrame())
        {
            return false;
        }

        ++recoNum;
        // Fails only after more than LOCAL_RECO_NUM accepted frames with no recognition and a
        // non-null texture, so with a limit of 3 the fourth such frame fails.
        if (recoNum > this.LOCAL_RECO_NUM && !hasReco && cameraColorCloud != null)
        {
            recoNum = 0;
            this.mResult = FSMState.FSMStateResult.FSMStateFail;
        }

        // Checked after the fail test, so a recognition on the same frame overrides that frame's
        // failure.
        if (hasReco)
        {
            recoNum = 0;
            this.mResult = FSMState.FSMStateResult.FSMStateSuccess;
        }

        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void resumeState()
    {
        this.mResult = FSMState.FSMStateResult.FSMStateBegin;
    }
}
