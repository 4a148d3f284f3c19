/*
 * Places and moves three target groups for each level. Start parents this object under
 * modleTarget, sets level 1 of 3 and calls ResetPosition, which Bullets also calls on a level
 * change. ResetPosition shows the groups, turns their colliders back on, zeroes score and misses,
 * and sets start positions and speeds. Update then moves the groups according to GameData.level.
 */
using UnityEngine;

public class ConctrolTarget : MonoBehaviour {
    public GameObject mid;
    public GameObject right;
    public GameObject left;

    /// <summary>
    /// Speeds in units per second. In level 2 all three groups share t_speed; in level 3 each field
    /// drives one group.
    /// </summary>
    float t_speed;
    float t_speed2;
    float t_speed3;
    public GameObject player;
    public GameObject text;
    void Awake()
    {
      // Awake runs before OnEnable on the same object, so text is already set when OnEnable uses
      // it.
      text= GameObject.Find("Canvas").transform.FindChild("Text").gameObject;
    }
	void Start () {
        // Done before ResetPosition so that the local positions set there are relative to the new
        // parent.
        transform.parent = GameObject.Find("ZalraVikCamera/modleTarget").gameObject.transform;   //目标物体挂载到识别标靶物体身上
        GameData.level = 1;  //设置级别
        GameData.levelCount = 3;  //设置级别数量
        ResetPosition(GameData.level);  //重设目标机位置
	}
    void OnEnable()
    {
        text.SetActive(true);
    }

    //设置目标位置
    public void ResetPosition(int _level)
    {
        left.SetActive(true);
        right.SetActive(true);
        mid.SetActive(true);
        Debug.Log(_level+"ss");
        GameData.score = 0;
        GameData.miss = 0;
        // Each group's first child carries the collider that Bullets turns off on a hit.
        left.transform.GetChild(0).gameObject.GetComponent<BoxCollider>().enabled = true;
        mid.transform.GetChild(0).gameObject.GetComponent<BoxCollider>().enabled = true;
        right.transform.GetChild(0).gameObject.GetComponent<BoxCollider>().enabled = true;
        switch(_level)
        {
            // Level 1 is a still row, three units apart, at depth 30.
            case 1:
                t_speed = 0;
                left.transform.localPosition=new Vector3(-3f,-1.2f,30f);
                mid.transform.localPosition = new Vector3(0f, -1.2f, 30f);
                right.transform.localPosition = new Vector3(3f, -1.2f, 30f);
                break;
            // Level 2 starts the row off to the left, and Update slides it right until mid reaches
            // world x 0.
            case 2:
                t_speed = 5f;
                left.transform.rotation = Quaternion.identity;
                left.transform.localPosition = new Vector3(-17f, -1.2f, 30f);
                mid.transform.localPosition = new Vector3(-20f, -1.2f, 30f);
                right.transform.localPosition = new Vector3(-23f, -1.2f, 30f);
                break;
            // Level 3 starts 10 units up with only the left group falling; the other two wait at
            // speed zero.
            case 3:
                t_speed = 5f;
                t_speed2 = t_speed3 = 0;
                left.transform.localPosition = new Vector3(-3, 10f, 30f);
                mid.transform.localPosition = new Vector3(0, 10f, 30f);
                right.transform.localPosition = new Vector3(3f, 10f, 30f);
                break;
        }
    }

    void Update()
    {
        switch (GameData.level)
        {
            case 1:
                break;
            case 2:
                mid.transform.Translate(Vector3.right*Time.deltaTime*t_speed);
                left.transform.Translate(Vector3.right * Time.deltaTime * t_speed);
                right.transform.Translate(Vector3.right * Time.deltaTime * t_speed);
                // This test uses world x, while the start positions were set locally.
                if (mid.transform.position.x>=0)
                {
                    t_speed = 0;
                }
                break;
            case 3:
                left.transform.Translate(Vector3.down * Time.deltaTime * t_speed);
                mid.transform.Translate(Vector3.down*Time.deltaTime*t_speed2);
                right.transform.Translate(Vector3.down * Time.deltaTime * t_speed3);
                // The groups drop in turn: when left reaches y -1.2 it stops and mid starts, then
                // right, so from 10 each fall takes about 2.24 s at 5 units per second.
                if (left.transform.position.y<=-1.2f)
                {
                    t_speed = 0;
                    t_speed2 = 5f;
                    if (mid.transform.position.y<=-1.2f)
                    {
                        t_speed2 = 0;
                        t_speed3 = 5f;
                        if (right.transform.position.y<=-1.2f)
                        {
                            t_speed3 = 0;
                        }
                    }
                }
                break;
        }
    }
}
