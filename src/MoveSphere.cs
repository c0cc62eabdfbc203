/*
 * Drives one sphere across the tiles by chaining iTween moves, with each move's completion calling
 * MoveToNext again. MoveToNext raycasts down to find the tile under the sphere. An arrow sends the
 * sphere on to the tile it points at, and a moving arrow holds it until the arrow stops. A tile
 * tagged like the sphere counts as a success; any other tile, or touching anything but an arrow,
 * counts as a failure. Scoring, damage and effects run as coroutines on the GameManager.
 */
using UnityEngine;
using System.Collections;

public class MoveSphere : MonoBehaviour {
    private GameManager gm;
    private ComboManager cm;
    private Vector3 biasY = new Vector3(0,3,0);
    /// <summary>
    /// Set by GameOver; the next MoveToNext call then removes the sphere instead of moving it.
    /// </summary>
    private bool isGameOver = false;
    public GameObject destroyPrefab;
    public GameObject destroyBigPrefab;
    public GameObject destroyRainbowPrefab;
    public GameObject failPrefab;
    public GameObject justPrefab;

	// Use this for initialization
	void Start () {
        gm = FindObjectOfType(typeof(GameManager)) as GameManager;
        cm = FindObjectOfType(typeof(ComboManager)) as ComboManager;
    }
	
	// Update is called once per frame
	void Update () {
	}

    public void MoveToNext () {
        if (isGameOver) {
            Destroy(this.gameObject);
            return;
        }

        RaycastHit hit;
        Ray ray = new Ray (transform.position, -transform.up);

        // If nothing lies below the sphere, no branch runs and the chain of moves stops.
        if (Physics.Raycast(ray, out hit)) {
            if (hit.transform.tag == "arrow") {
                // 通過記録
                RaycastHit nextHit;
                // The next tile is the first collider along the arrow's -forward direction, and
                // the move takes GetSpeed() seconds.
                Ray nextRay = new Ray (hit.transform.position, -hit.transform.forward);
                if (Physics.Raycast(nextRay, out nextHit)) {
                    iTween.MoveTo (this.gameObject, iTween.Hash(
                        "position", nextHit.transform.position + biasY,
                        "time", gm.GetSpeed(),
                        "delay", 0.0f, 
                        "oncomplete", "MoveToNext",
                        "easetype", "linear"
                    ));
                }
                hit.transform.gameObject.SendMessage("AccessCount", SendMessageOptions.DontRequireReceiver);
            } else if (hit.transform.tag == "movingArrow") {
                StartCoroutine("WaitForRotation", hit.transform);
            } else if (hit.transform.tag == "wait") {
                RaycastHit waitHit;
                Ray waitRay = new Ray (hit.transform.position, -hit.transform.forward);
                if (Physics.Raycast(waitRay, out waitHit)) {
                    // This move has no oncomplete, so the chain stops on that tile until
                    // MoveToNext is called again.
                    iTween.MoveTo (this.gameObject, iTween.Hash (
                        "position", waitHit.transform.position + biasY,
                        "time", gm.GetSpeed(),
                        "delay", 0.0f,
                        "easetype", "linear"
                    ));
                }
            } else if (hit.transform.tag == this.transform.tag) {
                // The combo is updated before Success starts, so its effect choice sees the new
                // count; the failure branch starts Failure first.
                cm.CalcCombo(this.tag, true);
                gm.StartCoroutine(Success());
                if (TemporarySaveData.GetGameMode() == TemporarySaveData.GameMode.ThreeBoxes) {
                    gm.LockNext(this.tag);
                }
            } else {
                gm.StartCoroutine(Failure());
                cm.CalcCombo(this.tag, false);
            }
        }
    }

    IEnumerator WaitForRotation (Transform t) {
        gm.StartCoroutine(JustBonus());
        // Polls every frame until the arrow's tag changes, then looks at the tile under the sphere
        // again.
        while (t.tag == "movingArrow") {
            yield return new WaitForSeconds(0);
        }
        MoveToNext();
    }

    IEnumerator JustBonus () {
        GameObject go = Instantiate(justPrefab, this.transform.position, this.transform.rotation) as GameObject;
        yield return new WaitForSeconds (1.0f);
        Destroy(go);
        // The bonus is added after the one-second effect and rounded up, so a combo power of 1.234
        // gives 124 points.
        gm.AddScore(Mathf.CeilToInt(100 * cm.GetComboPower()));
    }

    void OnCollisionEnter (Collision collision) {
        if (collision.transform.tag != "arrow") {
            gm.StartCoroutine (Failure());
        }
    }

    IEnumerator Success () {
        gm.AddScore(Mathf.CeilToInt(100 * cm.GetComboPower()));
        // Destroying the object takes effect at the end of the frame, so the position is still
        // readable below. This runs on the GameManager, so it outlives the sphere.
        Destroy(this.gameObject);
        GameObject effect = destroyPrefab;
        int combo = ComboManager.GetCombo();
        // A combo above 10 picks the rainbow effect, 3 to 10 picks the big one, and anything lower
        // the plain one.
        if (combo > 10) {
            effect = destroyRainbowPrefab;
        } else if (combo > 2) {
            effect = destroyBigPrefab;
        }
        GameObject go = Instantiate(effect, this.transform.position, this.transform.rotation) as GameObject;
        yield return new WaitForSeconds (1.0f); 
        Destroy(go);
    }

    IEnumerator Failure () {
        Destroy(this.gameObject);
        GameObject go = Instantiate(failPrefab, this.transform.position, this.transform.rotation) as GameObject;
        gm.Damage(1);
        yield return new WaitForSeconds (1.0f);
        Destroy(go);
    }

    public void GameOver () {
        isGameOver = true;
    }
}
