/*
 * Drives a set of named states one frame at a time. Each process call either moves to the next
 * state, when the current one has finished, or passes the frame to the current state. States are
 * looked up by name in a Hashtable filled by addState. startFSM must come after setInit, since it
 * resets and enters the initial state.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;

public class RecoFSM
{
    private FSMState mInitialFsmState;
    public FSMState mFsmState;
    private Hashtable mStateMap = new Hashtable();
    private bool mIsRunning;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void setInit(FSMState pState)
    {
        this.mInitialFsmState = pState;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void addState(FSMState pState)
    {
        // Hashtable.Add throws if two states share a name.
        this.mStateMap.Add(pState.getStateName(), pState);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void startFSM()
    {
        this.mIsRunning = true;
        if (this.mFsmState != null)
        {
            this.mFsmState.resumeState();
        }

        this.mFsmState = this.mInitialFsmState;
        this.mFsmState.resumeState();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool process(Texture2D cameraColorCloud, bool isReco, MonoBehaviour mono, bool useCloud)
    {
        if (this.mIsRunning)
        {
            // A transition uses up the call: the new state is reset and gets no frame until the
            // next call.
            FSMState.FSMStateResult fsmStateResult = this.mFsmState.getFSMStateResult();
            string key;
            if (fsmStateResult == FSMState.FSMStateResult.FSMStateSuccess)
            {
                key = this.mFsmState.getSuccessToStateName();
                this.mFsmState = (FSMState) this.mStateMap[key];
                this.mFsmState.resumeState();
                return true;
            }
            else if (fsmStateResult == FSMState.FSMStateResult.FSMStateFail)
            {
                key = this.mFsmState.getFailToStateName();
                // When cloud use is off, a failure bound for CloudRecoState goes to
                // StableTestState instead.
                if ("CloudRecoState".Equals(key) && !useCloud)
                {
                    key = "StableTestState";
                }

                this.mFsmState = (FSMState) this.mStateMap[key];
                this.mFsmState.resumeState();
                return true;
            }

            return this.mFsmState.process(cameraColorCloud, isReco, mono);
        }
        // Returns false until startFSM has run.
        return false;
    }
}
