using UnityEngine;

/// <summary>
/// Keeps the targets under its object, gives the first visible one, and tells the engine on the
/// same object when a target appears (FoundTarget) and when none is left (LostTarget).
/// </summary>
public class ZalraVikTargetManager : MonoBehaviour
{
    private ZalraVikTarget[] targets = new ZalraVikTarget[0];
    private bool targetSeen;

    void Start()
    {
        FindTargets();
    }

    public void FindTargets()
    {
        targets = GetComponentsInChildren<ZalraVikTarget>(true);
    }

    public ZalraVikTarget GetVisibleTarget()
    {
        foreach (ZalraVikTarget target in targets)
        {
            if (target != null && target.Visible)
            {
                return target;
            }
        }
        return null;
    }

    void LateUpdate()
    {
        bool seen = GetVisibleTarget() != null;
        if (seen != targetSeen)
        {
            targetSeen = seen;
            SendMessage(seen ? "FoundTarget" : "LostTarget", SendMessageOptions.DontRequireReceiver);
        }
    }
}
