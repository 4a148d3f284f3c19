using UnityEngine;

public class DestroyGameObject : MonoBehaviour {

	// Use this for initialization
	void Start () 
	{
		// Invoke finds the method by its string name, so renaming DestoryObj breaks this without
		// an error.
		Invoke("DestoryObj",2f);
	}
	
	   void DestoryObj()
    {
    	Destroy(this.gameObject);
    }
	
}
