/*
 * Turns an arrow in 90-degree steps about its vertical axis, choosing the step from raycasts, and
 * counts its turns. Each turn plays effects, retags the object and locks further turns until the
 * iTween rotation finishes and calls TurnUnLock. FixArrow blocks turning until DontFixArrow runs.
 */
using UnityEngine;

public class MoveArrow : MonoBehaviour {

	/// <summary>
	/// Set when a rotation starts and cleared only by TurnUnLock; while set, turn requests are
	/// ignored.
	/// </summary>
	bool turnLock;
	int counter;
	/// <summary>
	/// Limits counter to one increment per turn, since each turn clears it.
	/// </summary>
	bool counted;
	bool isFixed;

	public Material fixedMaterial;
	public Material normalMaterial;

	public GameObject effectPrefab;
	public Material turnMaterial;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void TurnLeft(){

		//	処理中はreturn
		if(turnLock || isFixed)
			return;

		//	前と右にオブジェクトがあるか判断
		RaycastHit hit;
		Ray right = new Ray( transform.position, transform.right );
		Ray forward = new Ray ( transform.position, transform.forward );

		// Inverted in the raycasts, so only layer 8 is skipped and any other collider within 100
		// units counts as a hit.
		int mask = 1 << 8;

		// A hit on the right gives a 90-degree turn, else a forward hit gives 180, else 270; for
		// example y = 30 with a right hit rotates to -60.
		if(Physics.Raycast(right, out hit, 100, ~mask)){
			Instantiate (effectPrefab, transform.position, transform.rotation);
			renderer.material = turnMaterial;
			tag = "movingArrow";
			audio.PlayOneShot (audio.clip);
			//	90度旋回
			iTween.RotateTo(gameObject, iTween.Hash("y", transform.rotation.eulerAngles.y - 90, "time", 0.1f, "oncomplete", "TurnUnLock"));
		}
		else if(Physics.Raycast(forward, out hit, 100, ~mask)){
			Instantiate (effectPrefab, transform.position, transform.rotation);
			renderer.material = turnMaterial;
			tag = "movingArrow";
			audio.PlayOneShot (audio.clip);
			//	180度旋回
			iTween.RotateTo(gameObject, iTween.Hash("y", transform.rotation.eulerAngles.y - 180, "time", 0.1f, "oncomplete", "TurnUnLock"));
		}else{
			Instantiate (effectPrefab, transform.position, transform.rotation);
			renderer.material = turnMaterial;
			tag = "movingArrow";
			audio.PlayOneShot (audio.clip);
			//	270度旋回
			iTween.RotateTo(gameObject, iTween.Hash("y", transform.rotation.eulerAngles.y - 270, "time", 0.1f, "oncomplete", "TurnUnLock"));
		}

		// Lets the next AccessCount add one for this turn.
		counted = false;
		//	処理中を強制的にする
		turnLock = true;
	}

	void TurnRight(){
		
		//	処理中はreturn
		if(turnLock || isFixed)
			return;
		
		//	左と前にオブジェクトがあるか判断
		RaycastHit hit;
		Ray left = new Ray( transform.position, -transform.right );
		Ray forward = new Ray ( transform.position, transform.forward );

		int mask = 1 << 8;

		// Mirrors TurnLeft with the left ray checked first and the angle added to y.
		if(Physics.Raycast(left, out hit, 100, ~mask)){
			Instantiate (effectPrefab, transform.position, transform.rotation);
			renderer.material = turnMaterial;
			tag = "movingArrow";
			audio.PlayOneShot (audio.clip);
			//	90度旋回
			iTween.RotateTo(gameObject, iTween.Hash("y", transform.rotation.eulerAngles.y + 90, "time", 0.1f, "oncomplete", "TurnUnLock"));
		}
		else if(Physics.Raycast(forward, out hit, 100, ~mask)){
			Instantiate (effectPrefab, transform.position, transform.rotation);
			renderer.material = turnMaterial;
			tag = "movingArrow";
			audio.PlayOneShot (audio.clip);
			//	180度旋回
			iTween.RotateTo(gameObject, iTween.Hash("y", transform.rotation.eulerAngles.y + 180, "time", 0.1f, "oncomplete", "TurnUnLock"));
		}else{
			Instantiate (effectPrefab, transform.position, transform.rotation);
			renderer.material = turnMaterial;
			tag = "movingArrow";
			audio.PlayOneShot (audio.clip);
			//	270度旋回
			iTween.RotateTo(gameObject, iTween.Hash("y", transform.rotation.eulerAngles.y + 270, "time", 0.1f, "oncomplete", "TurnUnLock"));
		}

		counted = false;
		//	処理中を強制的にする
		turnLock = true;
	}

	/// <summary>
	/// Called by iTween's oncomplete after 0.1 s; the material is left alone when fixed so
	/// fixedMaterial stays visible.
	/// </summary>
	void TurnUnLock(){
		turnLock = false;
		tag = "arrow";
		if(!isFixed)
		renderer.material = normalMaterial;
	}

	public void AccessCount(){
		if(!counted){
			counter++;
			counted = true;
		}
	}

	public int GetCounter(){
		return counter;
	}

	public void FixArrow(){
		isFixed = true;
		renderer.material = fixedMaterial;
	}

	public void DontFixArrow(){
		isFixed = false;
		renderer.material = normalMaterial;
	}
}
