/*
 * Moves a bullet each frame and handles its hits on objects tagged Enemy. On such a hit it adds a
 * point, refreshes the status text and spawns the explosion prefab. If the score then equals
 * GameData.levelScore, it either shows the final message and sets GameData.win, or calls
 * GameManage.NextLevel. The shot and the enemy are then destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
public class BullentManage : MonoBehaviour {
    private GameManage gameManage;
    public float bullentSpeed;
    void Update()
    {
        // Moves along local negative z at bullentSpeed units per second, so the speed is
        // independent of frame rate.
        transform.Translate(-Vector3.forward*Time.deltaTime*bullentSpeed);
    }
    void OnCollisionEnter(Collision collision)
    {
         gameManage = GameData.manageObj.GetComponent<GameManage>();
        if (collision.transform.tag=="Enemy")
        {
            GameData.score++;
            // Shots left are shown as maxb_count minus b_count, e.g. 10 minus 3 fired shows 7.
            GameObjManger.informationtext.GetComponent<Text>().text = "关卡："+GameData.level+"得分：" + GameData.score+"子弹数："+(GameData.maxb_count-GameData.b_count); 
            GameObjManger.informationtext.GetComponent<Button>().enabled=false;
            InstantParticl();
            // This is an exact equality test, so only the hit that makes score equal levelScore
            // ends the level.
            if (GameData.score==GameData.levelScore)
            {
                if (GameData.level >= GameData.levelCount)
                {
                    // Turns back on the button that was disabled above, so the text becomes
                    // clickable only after the last level is cleared.
                    GameObjManger.informationtext.GetComponent<Button>().enabled = true;
                    GameObjManger.informationtext.GetComponent<Text>().text = "恭喜你通关全部关卡，点击重玩";
                    GameData.win = true;
                  
                }   
                else
                {
                    gameManage.NextLevel();
                }
            }
            Destroy(collision.gameObject);
            Destroy(this.gameObject);
        }
    }
    public void InstantParticl()
    {
        GameObject explosion = GameObject.Instantiate(GameObjManger.ufo_Particle);
        explosion.transform.position = transform.position;
    }
}
