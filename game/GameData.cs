/*
 * Shared static settings and counters that the game scripts read and write. On Awake the server
 * address is read, a query URL is built, and a coroutine posts a form and parses the flat
 * key-value reply into dic. The parsed values then replace the default settings. ClearData resets
 * the per-game counters.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

/// <summary>
/// Static state and settings shared by all scripts. The defaults hold until the server response
/// overwrites them.
/// </summary>
public class GameData : MonoBehaviour{
    public static int level;     //设置级别
    public static int score;     //计算得分
    public static int miss;
    public static int b_count;
    public static int enemyCount;
    public static int bullentSpeed=20;
    public static int maxb_count=20;
    public static int maxEnemyCount=20;
    public static int levelCount=3;
    public static bool NextLevel = false;
    //判断关卡是否结束
    public static bool fail = false;   //判断游戏是否失败
    public static bool win = false;  //判断游戏是否胜利
    public static int levelScore = 5;
    /// <summary>
    /// After a successful load these arrays are replaced, not filled in, so code holding the old
    /// array reference keeps the defaults.
    /// </summary>
    public static float[] creatEnemyTime = new float[3] { 3f, 5f, 1f };
    public static float[] UFOspeed = new float[3] { 2f, 3f, 5f };
    public static GameObject manageObj;
    public static string hosturl;
    public  static Dictionary<string, string> dic = new Dictionary<string, string>();
    static string url;
    string urlname;
    //得到人物ID
    public static string targetId;
    public static GameObject ARGameObject;    


  

    void Awake()
    {
        //从外部传入服务器地址
        hosturl = Test.GetParameter("hostUrl");
        // Fixed id in the query. urlname is posted as the field "url".
        url = hosturl + "/braroto/app/gamer/queryGameData.json?id=10001";
        urlname = "UFO_Game";
        StartCoroutine(LoadGameData());
    }

    System.Collections.IEnumerator LoadGameData()
    {
       
        WWWForm form = new WWWForm();
        form.AddField("url", urlname);
        // Passing a form makes this request a POST.
        WWW request = new WWW(url,form);
        yield return request;
        // On error, the default settings above stay in force.
        if (request.error != null)
        {
            Debug.LogError("错误:" + request.error);
        }
        else
        {
             // dic is static and outlives this instance, so clearing it drops keys from any
             // earlier load.
             dic.Clear();
            string response = request.text;
            print("接收：" + response);
            //把传过来的数据处理
            string[] entries = response.Split(new char[3] { '{', '}', ',' });
            for (int a = 0; a < entries.Length; a++)
            {
                if (a != 0 && a != entries.Length - 1)
                {
                    Debug.Log(entries[a]);
                    // Splitting on quotes makes piece [1] the quoted text, so "a":"1" gives key a
                    // and value 1. A bare value such as 5 has no piece [1], and indexing it
                    // throws.
                    string[] keyValue = entries[a].Split(':');
                    // With a duplicate key, the first value wins.
                    if (!dic.ContainsKey(keyValue[0].Split('"')[1]))
                    {
                        dic.Add(keyValue[0].Split('"')[1], keyValue[1].Split('"')[1]);
                        Debug.Log(keyValue[0]+"==="+keyValue[1]);
                    }
                }
            }
         //子弹速度
            bullentSpeed = int.Parse(dic["bullentSpeed"]);
            //最大子弹数
          maxb_count=  int.Parse(dic["maxb_count"]);
          //玩家生命值
       maxEnemyCount=     int.Parse(dic["maxEnemyCount"]);
       //总共级别数
     levelCount=    int.Parse(dic["levelCount"]);
     //每个级别打靶数
    levelScore=     int.Parse(dic["levelScore"]);
    // Speeds and times may be fractional.
    float speed1 = float.Parse(dic["UFOspeed1"]);
    // A missing key throws KeyNotFoundException and ends the coroutine, and fields set before it
    // keep their new values.
    float speed2 = float.Parse(dic["UFOspeed2"]);
    float speed3 = float.Parse(dic["UFOspeed3"]);
    //靶子运动级别
    UFOspeed = new float[3] { speed1, speed2, speed3 };
 float time1 = float.Parse(dic["creatEnemyTime1"]);
    float time2 = float.Parse(dic["creatEnemyTime2"]);
    float time3 = float.Parse(dic["creatEnemyTime3"]);
    //Creat级别
    creatEnemyTime = new float[3] {time1,time2,time3};
    Debug.Log(bullentSpeed + "ff" + maxb_count + "ff" + maxEnemyCount);

        }
    }
    //清除数据
    public static void ClearData()
    {
        score = 0;
        miss = 0;
        b_count = 0;
        enemyCount = 0;
        // level restarts at 1 while the other counters go to zero.
        level = 1;
    }
}
