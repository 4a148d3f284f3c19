/*
 * Places an object at its parent target's tracked pose each frame and reports tracking changes to
 * itself and its children by broadcast messages. The target comes from the nearest parent
 * component and is cached, and the manager comes from a static engine field. While tracked,
 * LateUpdate sends OnTargetFound once, then sets position and rotation and sends OnTargetTracked.
 * After tracking is lost it waits remainVisibleSeconds before sending OnTargetLost.
 */
using UnityEngine;

public class ZalraVikBaseObjectMonoBehaviour : MonoBehaviour
{
    private ZalraVikTarget _target;

    private bool visible; //当前显示标志
    private float timeTrackingLost;//离上次丢失跟踪经历的时间
    /// <summary>
    /// With 0.5, tracking lost at t=10.0 delays OnTargetLost until the first frame at t&gt;=10.5.
    /// </summary>
    private float remainVisibleSeconds = 0.5f;//丢失跟踪时，经历的时间少于remainVisibleSeconds时，强行显示，否则设置为不显示
    private bool visibleOrRemain;//visible为真时，或者丢失跟踪时间不超过一定时长时，置为true


    public virtual ZalraVikTarget GetTarget()
    {
        if (_target == null)
        {
            // A null result is not cached, so the parent search repeats on each call until a
            // target exists.
            _target = gameObject.GetComponentInParent<ZalraVikTarget>();
        }

        return _target;
    }

    /// <summary>
    /// Gets the hi ARTarget manager.
    /// </summary>
    /// <returns>The hi ARTarget manager.</returns>
    public virtual ZalraVikTargetManager GetZalraVikTargetManager()
    {
        return ZalraVikEngine._zalravikTargetManager;
    }

    ZalraVikTargetManager _zalravikTargetManager;

    void Start()
    {
        //仅在游戏运行时，才根据设置显示指定显示标志。
        if (Application.isPlaying)
        {
            /*
             * Hide Child objects... 
             */
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(false);
            }
        }
        else
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(true);
            }
        }
    }

    // Update is called once per frame
    void LateUpdate()
    {
        // The scale is reset before the play-mode check, so this also runs in the editor.
        transform.localScale = Vector3.one;

        if (!Application.isPlaying)
        {
            return;
        }

        var zalravikTargetManager = GetZalraVikTargetManager();
        if (zalravikTargetManager == null)
        {
            // These early exits clear both flags without sending OnTargetLost.
            visibleOrRemain = visible = false;
            return;
        }

        var target = GetTarget();
        if (target == null)
        {
            visibleOrRemain = visible = false;
            return;
        }

        float now = Time.realtimeSinceStartup;

        /*
         * find visible target...
         */
        ZalraVikTarget visibleTarget = zalravikTargetManager.GetVisibleTarget();
        bool visibleTargetFound = visibleTarget != null;

        /*
         * visible by status...
         */
        visibleTargetFound = visibleTargetFound && target.Visible;
        // Both checks must pass: the manager must report some visible target, which need not be
        // this one, and this target must be visible.
        if (visibleTargetFound)
        {
            if (!visible)
            {
                //广播对象被跟踪到的消息
                gameObject.BroadcastMessage("OnTargetFound", target.NFTDataName, SendMessageOptions.DontRequireReceiver);
                //显示对象
                visibleOrRemain = visible = true;
            }

            /*
             * set transform matrix to object transform...
             */
            var nftMatrix = zalravikTargetManager.transform.localToWorldMatrix * target.TransformationMatrix;
            float scale = 1.0f / target.NFTShowRatio;//scale the nft to 1;

            //set position...
            transform.position = MathFunctions.PositionFromMatrix(nftMatrix);
            // Only the position is scaled, by 1/NFTShowRatio: with a ratio of 2, (4,0,6) becomes
            // (2,0,3).
            transform.position *= scale;

            //set rotate...
            transform.rotation = MathFunctions.QuaternionFromMatrix(nftMatrix);

            //广播对象跟踪到的消息
            gameObject.BroadcastMessage("OnTargetTracked", target.NFTDataName, SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            if (visible)
            {
                // The loss time is recorded only on the visible-to-lost transition, so the timer
                // counts from the first lost frame.
                visible = false;
                //记录丢失跟踪开始的时刻
                timeTrackingLost = now;
            }

            // this timer if mainly here to prevent target "flickering"
            if (visibleOrRemain && (now - timeTrackingLost) >= remainVisibleSeconds)
            {
                // Clearing the flag sends OnTargetLost only once per loss.
                visibleOrRemain = false;
                gameObject.BroadcastMessage("OnTargetLost", target.NFTDataName, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
