using UnityEngine;

public class TargetEffect : MonoBehaviour {

	Vector3 beginSize;
	float currentScale;
	float speed = 10f;

	// Use this for initialization
	void Start () {
		beginSize = transform.localScale;
	}
	
	// Update is called once per frame
	void Update () {
		// Scale swings between 1.0 and 1.25 of start size, period 2π/10 ≈ 0.63 s.
		currentScale = 0.125f * Mathf.Sin (Time.time * speed) + 1.125f;

		transform.localScale = beginSize * currentScale;

	}

}
