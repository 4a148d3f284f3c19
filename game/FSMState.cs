/*
 * Base class for every recognition state. It holds the current result and the names of the states
 * to move to on success and on failure. Subclasses set the result in process and reset it in
 * resumeState, and the owning machine reads the result and both names to pick the next state.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public abstract class FSMState
{
    protected string mSuccessToStateName;
    protected string mFailToStateName;
    /// <summary>
    /// Set by subclasses. Success or Fail makes the owning machine switch states before the next
    /// process call.
    /// </summary>
    protected FSMState.FSMStateResult mResult;
    protected bool isAuto;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void setSuccessToStateName(string name)
    {
        this.mSuccessToStateName = name;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void setFailToStateName(string name)
    {
        this.mFailToStateName = name;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public FSMState.FSMStateResult getFSMStateResult()
    {
        return this.mResult;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string getSuccessToStateName()
    {
        return this.mSuccessToStateName;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string getFailToStateName()
    {
        return this.mFailToStateName;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void printState()
    {
        ZalraVikEngine.Log("printState:  " + this.getStateName());
    }

    public abstract string getStateName();

    public abstract bool process(Texture2D camera, bool hasReco, MonoBehaviour mono);

    public abstract void resumeState();

    public enum FSMStateResult
    {
        FSMStateBegin,
        FSMStateProcessing,
        FSMStateSuccess,
        FSMStateFail,
    }
}
