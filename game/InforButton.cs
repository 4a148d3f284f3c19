/*
 * Clicking hides this object and clears its text; the object must have both a Button and a Text.
 */
using UnityEngine;
using UnityEngine.UI;
public class InforButton : MonoBehaviour 
{
    // Use this for initialization
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(delegate()
        {
            this.gameObject.SetActive(false);
            GetComponent<Text>().text = string.Empty;
        });
    }
}
