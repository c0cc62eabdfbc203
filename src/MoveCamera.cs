using UnityEngine;

public class MoveCamera : MonoBehaviour {

	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
        // Slow constant tumble on the x and z axes, three degrees per second each.
        transform.Rotate(Time.deltaTime*3.0f, 0, Time.deltaTime*3.0f);
	}
}
