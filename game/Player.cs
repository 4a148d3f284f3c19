/*
 * Counts a shot in GameData.b_count and spawns the bullet prefab at the child named bullent,
 * facing the way this object faces.
 */
using UnityEngine;
using UnityEngine.UI;
public class Player : MonoBehaviour {
    public GameObject bullet;
    public void SendBullet()   //射击
    {
        GameData.b_count++;
        GameObject newBullet = GameObject.Instantiate(bullet);
        newBullet.transform.position = transform.FindChild("bullent").gameObject.transform.position;  //改变初始位置点
        newBullet.transform.rotation = this.transform.rotation;
    
    }
}
