/*
 * Shows every child of this recognition target when it is found and hides them all when it is
 * lost, so its content is visible only while the target is tracked.
 */
using UnityEngine;
using ZalraVik;

public class GarrarioMonoBehaviour : ZalraVikBaseObjectMonoBehaviour
{
    void OnTargetFound(string targetId)
    {

        for (int i = 0; i < this.transform.childCount; i++)
        {
            this.transform.GetChild(i).gameObject.SetActive(true);
        }
    }

    void OnTargetTracked(string targetId)
    {
        

    }

    void OnTargetLost(string targetId)
    {
        for (int i = 0; i < this.transform.childCount; i++)
        {
            this.transform.GetChild(i).gameObject.SetActive(false);
        }
    }


}
