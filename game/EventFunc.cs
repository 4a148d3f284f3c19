/*
 * Quits the application when called, for example from a UI button.
 */
using UnityEngine;

public class EventFunc : MonoBehaviour
{
    public void ExitApp()
    {
        Application.Quit();
    }
}
