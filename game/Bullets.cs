/*
 * Flies a bullet forward at 15 units per second. A shot counts as a miss and is destroyed after 2
 * seconds or once its world z reaches 40. On a hit it plays the audio source two parents above the
 * hit object and scores. After three points it advances the level (3 wraps to 1) and calls
 * ResetPosition on the ConctrolTarget three parents up; otherwise it hides the hit target's
 * parent.
 */
using UnityEngine;

public class Bullets : MonoBehaviour {
    public float b_speed;

    void Start()
    {
        // Replaces any value set in the Inspector.
        b_speed = 15f;
        this.Invoke("Miss",2f);  //设置子弹回收时间为2秒
    }

    void Update()
    {
        transform.Translate(Vector3.forward * Time.deltaTime * b_speed);  // 子弹向前飞行

        if (transform.position.z >= 40f)   //设置子弹最远的飞行距离，超过最远距离被销毁
        {
            GameData.miss++;
            Destroy(this.gameObject);
        }
    }

    void OnCollisionEnter(Collision collisionInfo) //销毁子弹
    {
        collisionInfo.transform.parent.parent.GetComponent<AudioSource>().Play();
        GameData.score++;
        collisionInfo.gameObject.GetComponent<BoxCollider>().enabled = false;
        Destroy(this.gameObject);
        Debug.Log("f"+collisionInfo.gameObject.name);
        // ResetPosition sets score back to 0, so each level needs three fresh hits.
        if (GameData.score>=3)
        {
            GameData.level++;
            // For example, level 3 becomes 4 here and is set back to 1.
            if (GameData.level>3)
            {
                GameData.level = 1;
            }
            collisionInfo.transform.parent.parent.parent.GetComponent<ConctrolTarget>().ResetPosition(GameData.level);
        }
        else 
        {
            collisionInfo.transform.parent.gameObject.SetActive(false);
        }
        
    }

   /// <summary>
    /// 子弹超时回收，记为未命中
   /// </summary>
    void Miss()
    {
        GameData.miss++;
        Destroy(this.gameObject);
    }
}
