using UnityEngine;

/// <summary>
/// Puts a UFO at its spawn point and flies it toward its parent, the turret, at UFOspeed.
/// </summary>
public class UFOEnemyMove : MonoBehaviour
{
    public float UFOspeed;
    public GameObject position;

    void Start()
    {
        transform.position = position.transform.position;
    }

    void Update()
    {
        Vector3 toTurret = transform.parent.position - transform.position;
        float step = UFOspeed * Time.deltaTime;
        transform.position = toTurret.magnitude <= step ? transform.parent.position : transform.position + toTurret.normalized * step;
    }
}
