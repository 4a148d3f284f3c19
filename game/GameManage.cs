/*
 * Runs one round of the UFO shooting game. Start sets up the scene and begins spawning enemies,
 * CreatEnemy keeps spawning on a timer, and Update fires shots on clicks and counts bullets.
 * NextLevel advances the level and resets the counters. Shared progress is kept in the static
 * GameData, and GameObjManger supplies the camera and UI objects.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using ZalraVik;
public class GameManage : MonoBehaviour {
    /// <summary>
    /// Enemy prefabs in level order; GameData.level minus one indexes this array.
    /// </summary>
    private GameObject[] enemy;//敌人种类
    private GameObject[] pos;//生成位置

	// Use this for initialization
	void Start () 
	{
		
		// Cloud recognition stays off while a round is running; the CXSM button turns it back on.
		GameObject.Find("ZalraVikCamera").transform.GetComponent<ZalraVikEngineMonoBehaviour>().useCloudRecognition = false;
		GameObjManger.ray.SetActive(false);
		GameData.manageObj = this.gameObject;
		GameObjManger.camera.transform.eulerAngles = new Vector3(0f, 0f, -90f);
		GameObjManger.informationtext.SetActive(true);

        //数据清除
        GameData.ClearData();

        //添加生成敌人的位置
        GameObject posParent = transform.FindChild("Pos").gameObject;
        // Spawn points are read from the children of "Pos" and a random one is used for each new
        // enemy.
        pos = new GameObject[posParent.transform.childCount];
        for (int i = 0; i < posParent.transform.childCount; i++)
        {
            pos[i] = posParent.transform.GetChild(i).gameObject;
        }

        // Three prefabs, so only levels 1 to 3 have an enemy, a spawn delay and a speed.
        enemy = new GameObject[3]{
            Resources.Load("UFOenemy_1") as GameObject,
            Resources.Load("UFOenemy_2") as GameObject,
            Resources.Load("UFOenemy_3") as GameObject,
        };

        // The first call starts a chain of Invoke calls that keeps spawning enemies.
        CreatEnemy();
	}
	//下一关
	public void NextLevel()
	{
		StartCoroutine (NL ());
	}
	//NL协程
	public IEnumerator NL()
	{
		GameObjManger.informationtext.GetComponent<Text> ().text="本关通过，即将进入下一关";
		GameObjManger.informationtext.GetComponent<Button> ().enabled=false;
		// The two-second wait leaves the pass message on screen before the counters are reset.
		yield return new WaitForSeconds (2f);
		GameData.NextLevel = true;
		if (GameData.NextLevel) {
			GameData.level = GameData.level+1;
			GameData.score=0;
			GameData.miss=0;
			GameData.b_count=0;
			GameData.enemyCount=0;
			Debug.Log("关卡"+GameData.level);
			GameData.NextLevel=false;
			GameObjManger.informationtext.GetComponent<Text> ().text="关卡："+GameData.level+"得分："+GameData.score +"子弹数："+(GameData.maxb_count-GameData.b_count);
		}


	}

    //创建敌人
    public void CreatEnemy()
    {
        
            // The count goes up before the check, so with maxEnemyCount 10 calls 1 to 10 spawn and
            // the eleventh returns without scheduling another call, which ends the chain.
            GameData.enemyCount += 1;
        if (GameData.enemyCount > GameData.maxEnemyCount)
        {
            return;
        }
            // The next call is scheduled first, with the delay taken from creatEnemyTime for the
            // current level.
            Invoke("CreatEnemy",GameData.creatEnemyTime[GameData.level-1] );
            GameObject childEnemy =GameObject.Instantiate<GameObject>(enemy[GameData.level - 1]);
            childEnemy.name = enemy[GameData.level-1].name;
            childEnemy.transform.parent = this.transform;
       //设置UFO的位置和飞行速度
            childEnemy.AddComponent<UFOEnemyMove>();
            
            childEnemy.GetComponent<UFOEnemyMove>().UFOspeed = GameData.UFOspeed[GameData.level-1];
        //随机生成UFO
            int posIndex = new System.Random().Next(0,pos.Length);
            // Next(0, pos.Length) gives an index from 0 to pos.Length minus 1.
            childEnemy.GetComponent<UFOEnemyMove>().position = pos[posIndex];
    }
    void Update()
    {
        //鼠标按到任何位置炮口往该位置旋转
        if (Input.GetMouseButtonDown(0))
        {
            //如果通关了，每能发射子弹
            if (GameData.win||GameData.fail)
            {
                // When the round is won or lost, clicks do nothing.
                return;
            }
            else
            {
                //播放声音
                this.gameObject.GetComponent<AudioSource>().Play();
                // Each click uses one bullet. With maxb_count 10 the eleventh click pushes the
                // count past the limit, so it is set back to 10, the round is failed and the info
                // button becomes clickable so the player can try again.
                GameData.b_count++;
                if (GameData.b_count > GameData.maxb_count)
                {
                    GameData.b_count = GameData.maxb_count;
                    GameObjManger.informationtext.GetComponent<Text>().text = "很遗憾闯关失败，点击重玩";
					GameObjManger.informationtext.GetComponent<Button> ().enabled=true;
                    GameData.fail=true;
                }
                else
                {
                    //设置信息板
                    GameObjManger.informationtext.GetComponent<Text>().text = "关卡："+GameData.level +"得分："+GameData.score + "子弹数：" + (GameData.maxb_count - GameData.b_count);
					GameObjManger.informationtext.GetComponent<Button> ().enabled=false;
                    //获取鼠标坐标
                    Vector3 point = new Vector3(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height, 6);
                    //主摄像机的视口坐标转为世界坐标
                    Vector3 pos = GameObjManger.camera.transform.GetComponent<Camera>().ViewportToWorldPoint(point);
                    //改变枪炮口位置
                    this.transform.FindChild("Gun/launcher_head").transform.LookAt(pos);
                    //新建射线
                    Ray ray = GameObjManger.camera.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
                    // The ray goes from the camera through the clicked screen point. A bullet is
                    // spawned only when it hits no collider.
                    RaycastHit hit;

                    //如果射线撞到任何东西
                    if (Physics.Raycast(ray, out hit))
                    {
                        //如果打到敌人则取消子弹不发出去
                        if (hit.collider.gameObject.tag == "Enemy")
                            
                        {
                            return;
                        }
                    }
                    else
                    {
                        CreatBullent();
                    }

                }
            }
        }
    }

    //创建子弹方法
    public void CreatBullent()
    {
        // The bullet is parented to the first child of launcher_head and given that child's
        // rotation and a local position of zero, so it starts at the muzzle and points the way the
        // gun faces.
        GameObject childBullent = Instantiate(Resources.Load("bullent") as GameObject);
        childBullent.transform.parent = this.transform.FindChild("Gun/launcher_head").GetChild(0);
        //添加子弹组件
        childBullent.AddComponent<BullentManage>();
        childBullent.GetComponent<BullentManage>().bullentSpeed = GameData.bullentSpeed;
        //子弹方向和父级中心2子弹发射位置相同
        childBullent.transform.rotation = childBullent.transform.parent.rotation;
        //子弹初始化位置为炮口
        childBullent.transform.localPosition = Vector3.zero;
    }
}
