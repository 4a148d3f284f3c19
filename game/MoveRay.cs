/*
 * Moves the ray downward at 400 units per second and sets it back to its starting position
 * whenever it drops to world height 0 or below, and each time it is enabled.
 */
using UnityEngine;

public class MoveRay : MonoBehaviour {

    private float speed;
    private Vector3 startPosition;
	// Use this for initialization
	void Awake () 
    {
        speed = 400f;
        // Awake runs before OnEnable, so the start position is saved before the first reset uses
        // it.
        startPosition = this.transform.localPosition;
	}
	
	// Update is called once per frame
	void Update () 
    {
        transform.Translate(-Vector3.up * Time.deltaTime * speed);
        if (transform.position.y <= 0)
        {
            FirstPosition();
        }
	}
    void OnEnable()
    {
        FirstPosition();
    }

    void FirstPosition()
    {
        this.transform.localPosition = startPosition;
    }
}
