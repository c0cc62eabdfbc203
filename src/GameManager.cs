/*
 * Runs one round of a puzzle where the player turns arrows on a grid bordered by colored boxes. It
 * builds the board, counts down, and then, each frame, drains pending score, spawns spheres from a
 * three-slot preview queue, fires a random event on a timer and turns the clicked arrow. State
 * moves from CountDown to Playing to GameOver, and only Playing does per-frame work. When Damage
 * reaches zero, the game-over sequence saves results and loads the result scene. Meanwhile
 * CheckRanking fetches a ranking for the current mode once, and CalcRank keeps estimating the
 * player's rank from it.
 */
using UnityEngine;
using System.Collections;
using LitJson;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// minSpeed is the floor for sphereSpeed, the starting sphereSpeed in FullSpeed mode, and the
    /// polling interval while waiting for the screen fade.
    /// </summary>
    const float minSpeed = 0.1f;
    const int maxHealth = 5;

    /// <summary>
    /// Values 1 through 6 are what the roulette in DoEvent cycles through; Default means no event
    /// is active.
    /// </summary>
    public enum Events {
        Default = 0,
        FastSpawn,
        FixArrowFive,
        ShuffleBoxes,
        TopBoxesLock,
        LeftBoxesLock,
        ShuffleArrows
    };

    private enum GameState {
        CountDown = 0,
        Playing,
        GameOver
    };

    public float blockSize = 10.0f;
    public float originX, originY, originZ, margin;
    public int fieldWidth = 6;
    public int fieldHeight = 6;
    /// <summary>
    /// Indexed [x, y]. The row y = fieldHeight - 1 (from x = 1) and the column x = 0 (below that
    /// row) hold boxes, every other cell holds an arrow, and field[0, fieldHeight - 1] stays null.
    /// </summary>
    private GameObject[,] field;
    public GameObject arrowPrefab;
    public GameObject[] boxPrefabs;
    public GameObject nextBoxPrefab;
    public GameObject[] spherePrefabs;
    public GameObject readyPrefab;
    public GameObject goPrefab;
    public GameObject gameOverPrefab;
    public GameObject targetEffectPrefab;
    public GameObject turnArrowEffectPrefab;
    public AudioClip rouletteClip;

    /// <summary>
    /// Countdown to the next sphere spawn, in seconds.
    /// </summary>
    private float currentTime;
    private float eventTimer;
    private float spawnSpan = 5.0f;
    private float timeSinceStart;
    private float eventSpan = 20.0f;
    private float shuffleDelay = 10.0f;
    /// <summary>
    /// Seconds between advancing the preview queue and refilling its last slot.
    /// </summary>
    private float sphereSpeed = 0.9f;
    private int score;
    /// <summary>
    /// Points from AddScore wait here until GamePlaying moves them into score a chunk per frame, so
    /// the shown score counts up.
    /// </summary>
    private int tempScore;
    private int health;
    /// <summary>
    /// 1000 is the value CalcRank uses for a score below every ranking entry, and it stays until
    /// the first estimate finishes.
    /// </summary>
    private int rank = 1000;
    private GameState state;
    private Events currentEvent;
    /// <summary>
    /// The three preview spheres in order, front first.
    /// </summary>
    private ArrayList nextSpheres = new ArrayList();
    /// <summary>
    /// Arrows fixed by the last FixArrowFive event, kept so DoneEvent can release them.
    /// </summary>
    private MoveArrow[] fixedArrows;
    /// <summary>
    /// True while a DoEvent run is in progress, so overlapping starts return at once.
    /// </summary>
    private bool isShuffle;
    private ScoreData[] rankingData;
    private GUIManager guiManager;
    private SoundManager soundManager;

    private string url = "http://scores.example/direction_arrows/secretScriptdir/getscore.php";

    /// <summary>
    /// Boxes per color, filled only in ThreeBoxes mode; a slot stays null when a color has fewer
    /// boxes than the array length.
    /// </summary>
    GameObject[] magentaBoxes;
    GameObject[] cyanBoxes;
    GameObject[] yellowBoxes;
    /// <summary>
    /// Index of the one unlocked box of each color in ThreeBoxes mode.
    /// </summary>
    private int openedMagenta, openedCyan, openedYellow;

    /// <summary>
    /// While Left Shift is held, the mouse buttons swap turning direction.
    /// </summary>
    private bool isReverse;

    void Awake() {
        Application.runInBackground = true;
        // The array must exist before Initialize fills it.
        field = new GameObject[fieldWidth, fieldHeight];
        Initialize();
        StartCoroutine("GameStart");
    }

    private void Initialize() {
        // Top-row boxes at x = 1 to fieldWidth - 1 take the box prefabs in turn, using index (i -
        // 1) modulo the prefab count.
        for(int i = 1; i < fieldWidth; i++) {
            field[i, fieldHeight - 1] = Instantiate(boxPrefabs[(i - 1) % boxPrefabs.Length],
                new Vector3(originX + i * (blockSize + margin), originY, originZ + (fieldHeight - 1) * (blockSize + margin)), boxPrefabs[0].transform.rotation) as GameObject;
        }
        // The left column continues the same sequence: with fieldWidth 6, j = 0 uses index 5
        // modulo the count.
        for(int j = 0; j < fieldHeight - 1; j++) {
            field[0, j] = Instantiate(boxPrefabs[(fieldWidth + j - 1) % boxPrefabs.Length],
                new Vector3(originX, originY, originZ + j * (blockSize + margin)), boxPrefabs[0].transform.rotation) as GameObject;
        }
        // Interior arrows get a random quarter turn of 0, 90 or 180 degrees, because the integer
        // Random.Range excludes its upper bound.
        for(int j = 1; j < fieldHeight - 1; j++) {
            for(int i = 1; i < fieldWidth - 1; i++) {
                field[i, j] = Instantiate(arrowPrefab, new Vector3(originX + i * (blockSize + margin), originY, originZ + j * (blockSize + margin)),
                    arrowPrefab.transform.rotation * Quaternion.Euler(0, Random.Range(0, 3) * 90, 0)) as GameObject;
            }
        }
        // Bottom-row arrows turn -90, 0 or 90 degrees.
        for(int i = 1; i < fieldWidth - 1; i++) {
            field[i, 0] = Instantiate(arrowPrefab, new Vector3(originX + i * (blockSize + margin), originY, originZ),
                arrowPrefab.transform.rotation * Quaternion.Euler(0, Random.Range(-1, 2) * 90, 0)) as GameObject;
        }
        // Right-column arrows turn -180, -90 or 0 degrees.
        for(int j = 1; j < fieldHeight - 1; j++) {
            field[fieldWidth - 1, j] = Instantiate(arrowPrefab, new Vector3(originX + (fieldWidth - 1) * (blockSize + margin), originY, originZ + j * (blockSize + margin)),
                arrowPrefab.transform.rotation * Quaternion.Euler(0, Random.Range(-2, 1) * 90, 0)) as GameObject;
        }
        // The bottom-right corner arrow turns -90 or 0 degrees.
        field[fieldWidth - 1, 0] = Instantiate(arrowPrefab, new Vector3(originX + (fieldWidth - 1) * (blockSize + margin), originY, originZ),
            arrowPrefab.transform.rotation * Quaternion.Euler(0, Random.Range(-1, 1) * 90, 0)) as GameObject;
        // The tag is set on the prefab before each Instantiate, so the first next-box copy carries
        // "arrow" and the other two carry "wait".
        nextBoxPrefab.tag = "arrow";
        Instantiate(nextBoxPrefab, new Vector3(originX + fieldWidth * (blockSize + margin), originY, originZ), Quaternion.Euler(0, 90, 0));
        nextBoxPrefab.tag = "wait";
        // Next boxes stand in a line right of the field at x slots fieldWidth, fieldWidth + 1 and
        // fieldWidth + 2, the same slots the preview spheres use.
        for(int i = 1; i < 3; i++) {
            Instantiate(nextBoxPrefab, new Vector3(originX + (fieldWidth + i) * (blockSize + margin), originY, originZ), Quaternion.Euler(0, 90, 0));
        }
        // The first event fires one full eventSpan after play starts.
        eventTimer = eventSpan;
        health = maxHealth;
        state = GameState.CountDown;
        // Fill the preview queue with three random spheres, one per next-box slot.
        for(int i = 0; i < 3; i++) {
            int n = Random.Range(0, spherePrefabs.Length);
            Object go = Instantiate(spherePrefabs[n], new Vector3(originX + (fieldWidth + i) * (blockSize + margin), spherePrefabs[n].transform.position.y, originZ), spherePrefabs[n].transform.rotation);
            nextSpheres.Add(go);
        }
        switch(TemporarySaveData.GetGameMode()) {
            case TemporarySaveData.GameMode.Standard:
                Debug.Log("standard");
                break;
            // FullSpeed starts spheres at minimum speed and halves the spawn interval.
            case TemporarySaveData.GameMode.FullSpeed:
                sphereSpeed = minSpeed;
                spawnSpan = 2.5f;
                break;
            case TemporarySaveData.GameMode.ThreeBoxes:
                InitThreeBoxes();
                break;
        }
        // Fetch the ranking now, so it can arrive before CalcRank starts after the countdown.
        StartCoroutine("CheckRanking");
    }

    private void InitThreeBoxes() {
        int m = 0, c = 0, y = 0;
        // n is the box count, (fieldWidth - 1) + (fieldHeight - 1), divided by the prefab count
        // and rounded up; a 6 by 6 field with 3 prefabs gives (9 + 3) / 3 = 4.
        int n = (fieldHeight + fieldWidth - 3 + boxPrefabs.Length) / boxPrefabs.Length;
        magentaBoxes = new GameObject[n];
        cyanBoxes = new GameObject[n];
        yellowBoxes = new GameObject[n];
        // Sort each top-row box by tag into its color list and lock it; a box with another tag is
        // locked but not listed.
        for(int i = 1; i < fieldWidth; i++) {
            switch(field[i, fieldHeight - 1].tag) {
                case "magenta":
                    magentaBoxes[m] = field[i, fieldHeight - 1];
                    m++;
                    break;
                case "cyan":
                    cyanBoxes[c] = field[i, fieldHeight - 1];
                    c++;
                    break;
                case "yellow":
                    yellowBoxes[y] = field[i, fieldHeight - 1];
                    y++;
                    break;
            }
            field[i, fieldHeight - 1].SendMessage("Lock");
        }
        Debug.Log(m);
        Debug.Log(c);
        Debug.Log(y);
        // The left column is added to the same lists after the top row, continuing the counters.
        for(int j = 0; j < fieldHeight - 1; j++) {
            switch(field[0, j].tag) {
                case "magenta":
                    magentaBoxes[m] = field[0, j];
                    m++;
                    break;
                case "cyan":
                    cyanBoxes[c] = field[0, j];
                    c++;
                    break;
                case "yellow":
                    yellowBoxes[y] = field[0, j];
                    y++;
                    break;
            }
            field[0, j].SendMessage("Lock");
        }
        // Open only the current box of each color; the indices start at 0.
        magentaBoxes[openedMagenta].SendMessage("UnLock");
        cyanBoxes[openedCyan].SendMessage("UnLock");
        yellowBoxes[openedYellow].SendMessage("UnLock");
    }

    IEnumerator GameStart() {
        yield return new WaitForSeconds(0.8f);
        GUITexture ready = (Instantiate(readyPrefab)).GetComponent(typeof(GUITexture)) as GUITexture;
        // Fade the ready image in over two seconds of frame time; WaitForSeconds(0) resumes on a
        // later frame.
        for(float t = 0; t < 2.0f; t += Time.deltaTime) {
            ready.color = new Color(0.5f, 0.5f, 0.5f, t);
            yield return new WaitForSeconds(0.00f);
        }
        Destroy(ready);
        GUITexture go = (Instantiate(goPrefab)).GetComponent(typeof(GUITexture)) as GUITexture;
        for(float t = 0.0f; t < 1.0f; t += Time.deltaTime) {
            go.color = new Color(0.5f, 0.5f, 0.5f, t);
            // Shrink from large: the divisor (t + 0.01) * 3 is 0.03 at t = 0 (about 33 times the
            // prefab scale), 1 near t = 0.32 and about 3 at the end.
            go.transform.localScale = goPrefab.transform.localScale / ((t + 0.01f) * 3);
            yield return new WaitForSeconds(0.00f);
        }
        go.color = Color.white;
        yield return new WaitForSeconds(0.05f);
        Destroy(go);
        // Play starts only here: timers and input stay idle until now, and rank estimation begins.
        state = GameState.Playing;
        StartCoroutine("CalcRank");
    }

    void Start() {
            // guiManager is used only once an event fires, after the countdown.
            guiManager = FindObjectOfType(typeof(GUIManager)) as GUIManager;
            soundManager = FindObjectOfType(typeof(SoundManager)) as SoundManager;
            soundManager.PlayBGM(SoundManager.KindOfMusic.Playing);
    }
	
	void Update () {
        // Only the Playing state does per-frame work; the countdown and game over run in
        // coroutines.
        switch(state) {
            case GameState.CountDown:
                break;
            case GameState.Playing:
                GamePlaying();
                break;
            case GameState.GameOver:
                break;
        }
	}

    private void GamePlaying() {
        // Drain pending points in steps chosen by size; for example, tempScore 25 moves 10, then
        // 10, then the last 5 over three frames.
        if(tempScore > 5000) {
            score += 1000;
            tempScore -= 1000;
        }
        else if(tempScore > 500) {
            score += 100;
            tempScore -= 100;
        }
        else if(tempScore > 10) {
            score += 10;
            tempScore -= 10;
        }
        else if(tempScore > 0) {
            score += tempScore;
            tempScore = 0;
        }
        // Counts only playing frames and is saved as the survival time.
        timeSinceStart += Time.deltaTime;
        // currentTime starts at 0, so the first sphere spawns on the second playing frame and then
        // every spawnSpan seconds.
        if(currentTime < 0) {
            StartCoroutine("SpawnSphere");
            currentTime = spawnSpan;
        }
        else {
            currentTime -= Time.deltaTime;
        }
        // When the timer would reach zero, it is pinned at 0 and DoEvent starts. It stays 0
        // through the roulette, so DoEvent is started again each frame and returns on isShuffle
        // until it resets eventTimer.
        if(eventTimer - Time.deltaTime > 0) {
            eventTimer -= Time.deltaTime;
        }
        else {
            eventTimer = 0;
            StartCoroutine("DoEvent");
        }
        if(Input.GetKey(KeyCode.LeftShift)) {
            isReverse = true;
        }
        else {
            isReverse = false;
        }
        // Turns happen on button release at the cursor. Without Shift, the left button turns left
        // and the right button turns right; with Shift held, they swap. Only hits tagged "arrow"
        // get the message.
        if((!isReverse && Input.GetKeyUp(KeyCode.Mouse0)) || (isReverse && Input.GetKeyUp(KeyCode.Mouse1))) {
            RaycastHit hit;
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            if(Physics.Raycast(ray, out hit)) {
                if(hit.transform.tag == "arrow") {
                    hit.transform.gameObject.SendMessage("TurnLeft");
                }
            }
        }
        else if((!isReverse && Input.GetKeyUp(KeyCode.Mouse1)) || (isReverse && Input.GetKey (KeyCode.LeftShift) && Input.GetKeyUp(KeyCode.Mouse0))) {
            RaycastHit hit;
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            if(Physics.Raycast(ray, out hit)) {
                if(hit.transform.tag == "arrow") {
                    hit.transform.gameObject.SendMessage("TurnRight");
                }
            }
        }
    }

    private IEnumerator DoEvent() {
        if(isShuffle)
            yield break;
        isShuffle = true;
        // Undo the previous event first, while currentEvent still names it.
        DoneEvent();
        // ran is 0 to 6, and 6 falls to Default, so one draw in seven brings no event.
        int ran = Random.Range(0, 7); // for Default
        // Roulette: each pass adds frame time plus 0.05 to t, waits 0.05 seconds, plays the clip
        // and shows a random event 1 to 6 through currentEvent.
        for(float t = 0; t < 3; t += Time.deltaTime + 0.05f) {
            audio.PlayOneShot(rouletteClip);
            currentEvent = (Events)Random.Range(1, 7);
            yield return new WaitForSeconds(0.05f);
        }
        // The roulette's last value is replaced; ran alone decides the outcome.
        switch(ran) {
            case 0:
                currentEvent = Events.FastSpawn;
                guiManager.StartCoroutine("ApplyEffect");
                FastSpawnEvent();
                break;
            case 1:
                currentEvent = Events.FixArrowFive;
                guiManager.StartCoroutine("ApplyEffect");
                FixArrowEvent(5);
                break;
            case 2:
                currentEvent = Events.ShuffleBoxes;
                guiManager.StartCoroutine("ApplyEffect");
                ShuffleBoxesEvent();
                break;
            case 3:
                currentEvent = Events.TopBoxesLock;
                guiManager.StartCoroutine("ApplyEffect");
                TopBoxesLockEvent();
                break;
            case 4:
                currentEvent = Events.LeftBoxesLock;
                guiManager.StartCoroutine("ApplyEffect");
                LeftBoxesLockEvent();
                break;
            case 5:
                currentEvent = Events.ShuffleArrows;
                guiManager.StartCoroutine("ApplyEffect");
                // Started as a coroutine because it waits shuffleDelay seconds before swapping.
                StartCoroutine("ShuffleArrowsEvent");
                break;
            default:
                currentEvent = Events.Default;
                break;
        }
        // The timer resets only after the roulette, so the next event comes eventSpan seconds
        // after this outcome.
        eventTimer = eventSpan;
        isShuffle = false;
        if(TemporarySaveData.GetGameMode() == TemporarySaveData.GameMode.FullSpeed) {
            // Each event makes the game harder. In FullSpeed it speeds up sphere motion by 0.02
            // down to minSpeed. In the other modes it shortens the spawn interval by 0.04 down to
            // 0.7 seconds, or half that while FastSpawn has halved it.
            sphereSpeed = (sphereSpeed - 0.02f < minSpeed) ? minSpeed : sphereSpeed - 0.02f;
        }
        else {
            // For example, starting from 5.0 seconds, 108 events bring spawnSpan to 0.7 seconds
            // when FastSpawn is not active.
            float minSpan = (currentEvent == Events.FastSpawn) ? 0.7f / 2 : 0.7f;
            spawnSpan = (spawnSpan - 0.04f < minSpan) ? minSpan : spawnSpan - 0.04f;
        }
    }

    private void DoneEvent() {
        switch(currentEvent) {
            case Events.FastSpawn:
                // Undoes FastSpawnEvent's halving by doubling the current value.
                spawnSpan *= 2;
                break;
            // Release the arrows fixed by the last FixArrowFive.
            case Events.FixArrowFive:
                for(int i = 0; i < fixedArrows.Length; i++) {
                    fixedArrows[i].DontFixArrow();
                }
                break;
            case Events.TopBoxesLock:
                // In ThreeBoxes mode, only the current box of each color is reopened, so the rest
                // stay locked.
                if(TemporarySaveData.GetGameMode() == TemporarySaveData.GameMode.ThreeBoxes) {
                    magentaBoxes[openedMagenta].SendMessage("UnLock");
                    cyanBoxes[openedCyan].SendMessage("UnLock");
                    yellowBoxes[openedYellow].SendMessage("UnLock");
                }
                else {
                    for(int i = 1; i < fieldWidth; i++) {
                        field[i, fieldHeight - 1].SendMessage("UnLock");
                    }
                }
                break;
            case Events.LeftBoxesLock:
                if(TemporarySaveData.GetGameMode() == TemporarySaveData.GameMode.ThreeBoxes) {
                    magentaBoxes[openedMagenta].SendMessage("UnLock");
                    cyanBoxes[openedCyan].SendMessage("UnLock");
                    yellowBoxes[openedYellow].SendMessage("UnLock");
                }
                else {
                    for(int j = 0; j < fieldHeight - 1; j++) {
                        field[0, j].SendMessage("UnLock");
                    }
                }
                break;
        }
        // currentEvent stays Default until DoEvent picks the next event.
        currentEvent = Events.Default;
    }

    private void FastSpawnEvent() {
        spawnSpan /= 2;
    }

    private void FixArrowEvent(int n) {
        System.Collections.Generic.List<MoveArrow> arrowCounters = new System.Collections.Generic.List<MoveArrow>();
        // Gather every arrow cell: x from 1 and y below the box row, (fieldWidth - 1) *
        // (fieldHeight - 1) = 25 cells on a 6 by 6 field.
        for(int j = 0; j < fieldHeight - 1; j++) {
            for(int i = 1; i < fieldWidth; i++) {
                arrowCounters.Add(field[i, j].GetComponent(typeof(MoveArrow)) as MoveArrow);
            }
        }
        // Sort by GetCounter, highest first, so the first n entries are fixed and kept for
        // DoneEvent.
        arrowCounters.Sort((arrow1, arrow2) => arrow2.GetCounter() - arrow1.GetCounter());
        fixedArrows = new MoveArrow[n];
        for(int i = 0; i < fixedArrows.Length; i++) {
            fixedArrows[i] = arrowCounters[i];
            fixedArrows[i].FixArrow();
        }
    }

    private void ShuffleBoxesEvent() {
        Vector3 temp;
        // Each top-row box swaps position with a random box in the same row, possibly itself, and
        // then the same is done for the left column. Only transforms move, so field slots and
        // color lists still refer to the same boxes at their new places.
        for(int i = 1; i < fieldWidth; i++) {
            int ran = Random.Range(1, fieldWidth);
            temp = field[i, fieldHeight - 1].transform.position;
            field[i, fieldHeight - 1].transform.position = field[ran, fieldHeight - 1].transform.position;
            field[ran, fieldHeight - 1].transform.position = temp;
        }
        for(int j = 0; j < fieldHeight - 1; j++) {
            int ran = Random.Range(0, fieldHeight - 1);
            temp = field[0, j].transform.position;
            field[0, j].transform.position = field[0, ran].transform.position;
            field[0, ran].transform.position = temp;
        }
    }

    private void TopBoxesLockEvent() {
        // DoneEvent's TopBoxesLock case undoes this lock.
        for(int i = 1; i < fieldWidth; i++) {
            field[i, fieldHeight - 1].SendMessage("Lock");
        }
    }

    private void LeftBoxesLockEvent() {
        // DoneEvent's LeftBoxesLock case undoes this lock.
        for(int i = 0; i < fieldHeight - 1; i++) {
            field[0, i].SendMessage("Lock");
        }
    }

    private IEnumerator ShuffleArrowsEvent() {
        System.Collections.Generic.List<GameObject> shuffleList = new System.Collections.Generic.List<GameObject>();
        System.Collections.Generic.List<GameObject> effectList = new System.Collections.Generic.List<GameObject>();
        // Bottom row: each arrow is picked with a chance of one in four, since only the result 3
        // passes. It is paired with a random arrow in the same row, and a pairing with itself is
        // dropped.
        for(int i = 1; i < fieldWidth - 1; i++) {
            if(Random.Range(0, 4) < 3) {
                continue;
            }
            int ran = Random.Range(1, fieldWidth - 1);
            if(i == ran) {
                continue;
            }
            // Markers and arrows are added in matching pairs, so entries i and i + 1 in both lists
            // belong together.
            effectList.Add(Instantiate(targetEffectPrefab, field[i, 0].transform.position, transform.rotation) as GameObject);
            effectList.Add(Instantiate(targetEffectPrefab, field[ran, 0].transform.position, transform.rotation) as GameObject);
            shuffleList.Add(field[i, 0]);
            shuffleList.Add(field[ran, 0]);
        }
        // right side
        for(int j = 1; j < fieldHeight - 1; j++) {
            if(Random.Range(0, 4) < 3) {
                continue;
            }
            int ran = Random.Range(1, fieldHeight - 1);
            if(j == ran) {
                continue;
            }
            effectList.Add(Instantiate(targetEffectPrefab, field[fieldWidth - 1, j].transform.position, transform.rotation) as GameObject);
            effectList.Add(Instantiate(targetEffectPrefab, field[fieldWidth - 1, ran].transform.position, transform.rotation) as GameObject);
            shuffleList.Add(field[fieldWidth - 1, j]);
            shuffleList.Add(field[fieldWidth - 1, ran]);
        }
        // other
        for(int j = 1; j < fieldHeight - 1; j++) {
            for(int i = 1; i < fieldWidth - 1; i++) {
                if(Random.Range(0, 4) < 3) {
                    continue;
                }
                int ranx = Random.Range(1, fieldWidth - 1);
                int rany = Random.Range(1, fieldHeight - 1);
                if(i == ranx && j == rany) {
                    continue;
                }
                effectList.Add(Instantiate(targetEffectPrefab, field[i, j].transform.position, transform.rotation) as GameObject);
                effectList.Add(Instantiate(targetEffectPrefab, field[ranx, rany].transform.position, transform.rotation) as GameObject);
                shuffleList.Add(field[i, j]);
                shuffleList.Add(field[ranx, rany]);
            }
        }
        // Markers show for shuffleDelay seconds before the swap.
        yield return new WaitForSeconds(shuffleDelay);

        // Swap each pair's positions, play turn effects at the new spots and remove the markers;
        // an arrow picked in two pairs moves twice.
        for(int i = 0; i < shuffleList.Count - 1; i += 2) {
            Vector3 temp = shuffleList[i].transform.position;
            shuffleList[i].transform.position = shuffleList[i + 1].transform.position;
            shuffleList[i + 1].transform.position = temp;
            Instantiate(turnArrowEffectPrefab, shuffleList[i].transform.position, shuffleList[i].transform.rotation);
            Instantiate(turnArrowEffectPrefab, shuffleList[i + 1].transform.position, shuffleList[i + 1].transform.rotation);
            Destroy(effectList[i]);
            Destroy(effectList[i + 1]);
        }
    }

    public Events GetCurrentEvent() {
        return currentEvent;
    }

    private IEnumerator SpawnSphere() {
        // Advance every preview sphere, then drop the front one from the queue, which no longer
        // tracks it.
        for(int i = 0; i < nextSpheres.Count; i++) {
            (nextSpheres[i] as GameObject).SendMessage("MoveToNext");
        }
        nextSpheres.RemoveAt(0);
        // After sphereSpeed seconds, refill the last slot at x = fieldWidth + 2 so the queue holds
        // three again.
        yield return new WaitForSeconds(sphereSpeed);
        int n = Random.Range(0, spherePrefabs.Length);
        Object go = Instantiate(spherePrefabs[n], new Vector3(originX + (fieldWidth + 2) * (blockSize + margin), spherePrefabs[n].transform.position.y, originZ), spherePrefabs[n].transform.rotation);
        nextSpheres.Add(go);
    }

    /// <summary>
    /// Returns null for field[0, fieldHeight - 1]; indices are not range-checked.
    /// </summary>
    public GameObject GetFieldElement(int x, int y) {
        return field[x, y];
    }

    public float GetBlockSize() {
        return blockSize;
    }

    public float GetMargin() {
        return margin;
    }

    public int GetFieldWidth() {
        return fieldWidth;
    }

    public int GetFieldHeight() {
        return fieldHeight;
    }

    public int GetScore() {
        return score;
    }

    /// <summary>
    /// Points reach score gradually through GamePlaying.
    /// </summary>
    public void AddScore(int s) {
        tempScore += s;
    }
    public int GetHealth() {
        return health;
    }

    public int GetMaxHealth() {
        return maxHealth;
    }

    /// <summary>
    /// Health never drops below 0; the hit that would reach 0 or less starts GameOver, which
    /// ignores repeated starts.
    /// </summary>
    public void Damage(int d) {
        if(health - d > 0) {
            health -= d;
        }
        else {
            health = 0;
            StartCoroutine("GameOver");
        }
    }

    private IEnumerator GameOver() {
        if(state == GameState.GameOver)
            yield break;
        state = GameState.GameOver;
        MoveSphere[] mss = FindObjectsOfType(typeof(MoveSphere)) as MoveSphere[];
        // Stop every sphere in the scene before the board falls.
        foreach(MoveSphere ms in mss) {
            ms.GameOver();
        }
        // Every field object except the empty corner gets a Rigidbody, so the board collapses
        // under physics.
        for(int i = 0; i < fieldWidth; i++) {
            for(int j = 0; j < fieldHeight; j++) {
                if(i != 0 || j != fieldHeight - 1) {
                    field[i, j].AddComponent("Rigidbody");
                }
            }
        }
        GUITexture over = (Instantiate(gameOverPrefab)).GetComponent(typeof(GUITexture)) as GUITexture;
        // Fade the banner in over 2 seconds, hold it for 1 second, then fade it out over 2
        // seconds.
        for(float t = 0; t < 2.0f; t += Time.deltaTime) {
            over.color = new Color(0.5f, 0.5f, 0.5f, t);
            yield return new WaitForSeconds(0.00f);
        }
        yield return new WaitForSeconds(1.0f);
        for(float t = 2.0f; t > 0; t -= Time.deltaTime) {
            over.color = new Color(0.5f, 0.5f, 0.5f, t);
            yield return new WaitForSeconds(0.00f);
        }
        Destroy(over);
        // Hand results to TemporarySaveData for the result scene, then update local bests.
        TemporarySaveData tsd = FindObjectOfType(typeof(TemporarySaveData)) as TemporarySaveData;
        tsd.SetScore(score);
        tsd.SetMaxCombo(ComboManager.GetMaxCombo());
        tsd.SetTime(timeSinceStart);
        LocalSave();
        soundManager.FadeOutBGM();
        DisplayEffects.SetFadeInOutTime(0.5f);
        DisplayEffects.FadeOut();
        // Poll every minSpeed seconds until the screen is fully black before loading.
        while(!DisplayEffects.IsBlack()) {
            yield return new WaitForSeconds(minSpeed);
        }
        yield return new WaitForSeconds(0.5f);
        Application.LoadLevel("result");
        DisplayEffects.FadeIn();
    }

    /// <summary>
    /// Each best is tracked on its own, so the stored bests can come from different games;
    /// PlayerPrefs returns 0 for a missing key, so the first positive value is written.
    /// </summary>
    private void LocalSave() {
        if(score > PlayerPrefs.GetInt("maxScore")) {
            PlayerPrefs.SetInt("maxScore", score);
        }
        if(ComboManager.GetMaxCombo() > PlayerPrefs.GetInt("maxCombo")) {
            PlayerPrefs.SetInt("maxCombo", ComboManager.GetMaxCombo());
        }
        if(timeSinceStart > PlayerPrefs.GetFloat("maxTime")) {
            PlayerPrefs.SetFloat("maxTime", timeSinceStart);
        }
        PlayerPrefs.Save();
    }

    public float GetSpeed() {
        return sphereSpeed;
    }

    public float GetEventTimer() {
        return eventTimer;
    }

    public int GetRank() {
        return rank;
    }

    /// <summary>
    /// Estimates the rank of a snapshot of the current score, then restarts itself so the estimate
    /// keeps following the score. Waits until CheckRanking has filled rankingData. The data must be
    /// sorted by score in descending order, index 0 highest.
    /// </summary>
    private IEnumerator CalcRank() {
        // s is a snapshot taken before waiting, and the search compares against it even if score
        // grows meanwhile.
        int l = 0, c, r = 0;
        int s = score;
        // Poll every second until CheckRanking has parsed a response.
        while(rankingData == null) {
            yield return new WaitForSeconds(1.00f);
        }
        c = rankingData.Length / 2;
        r = rankingData.Length;
        yield return new WaitForSeconds(0.01f);
        // At or above the top entry, or on an empty ranking, counts as rank 1.
        if(rankingData.Length == 0 || s >= rankingData[0].score) {
            rank = 1;
            StartCoroutine("CalcRank");
            yield break;
        }
        // A score below the last entry counts as rank 1000.
        if(s < rankingData[rankingData.Length - 1].score) {
            rank = 1000;
            StartCoroutine("CalcRank");
            yield break;
        }
        // Binary search keeps rankingData[l].score above s and r either at Length or at an entry
        // below s. For scores 900, 700, 500, 300, 100 and s = 600: c = 2, 600 > 500 sets r = 2 and
        // c = 1; 600 < 700 sets l = 1; then r - l = 1, so c = 2. Each step waits 0.01 seconds.
        while(l < r) {
            yield return new WaitForSeconds(0.01f);
            if(r - l == 1) {
                c = r;
                break;
            }
            if(s > rankingData[c].score) {
                r = c;
                c = l + (c - l) / 2;
                continue;
            }
            if(s < rankingData[c].score) {
                l = c;
                c = c + (r - c) / 2;
                continue;
            }
            break;
        }
        // The entry's own rank field is used, not its index.
        rank = rankingData[c].rank;
        // Restart to track the score as it changes.
        StartCoroutine("CalcRank");
    }

    /// <summary>
    /// Posts the mode name once per round and parses the response text as a JSON array of ScoreData
    /// with LitJson; rankingData stays null until then, which keeps CalcRank waiting.
    /// </summary>
    private IEnumerator CheckRanking() {
        WWWForm form = new WWWForm();
        switch(TemporarySaveData.GetGameMode()) {
            case TemporarySaveData.GameMode.Standard:
                form.AddField("mode", "standard");
                break;
            case TemporarySaveData.GameMode.FullSpeed:
                form.AddField("mode", "fullspeed");
                break;
            case TemporarySaveData.GameMode.ThreeBoxes:
                form.AddField("mode", "threeboxes");
                break;
        }
        WWW www = new WWW(url, form);
        yield return www;
        rankingData = JsonMapper.ToObject<ScoreData[]>(www.text);
    }

    /// <summary>
    /// In ThreeBoxes mode, closes this color's open box and opens the next one in its list,
    /// wrapping to 0 at the end or at a null slot. For example, with 4 slots and 3 boxes, index 2
    /// moves to 3, finds null and goes to 0. Other colors are ignored.
    /// </summary>
    public void LockNext(string color) {
        switch(color) {
            case "magenta":
                magentaBoxes[openedMagenta].SendMessage("Lock");
                openedMagenta = (openedMagenta + 1) % magentaBoxes.Length;
                if(magentaBoxes[openedMagenta] == null) openedMagenta = 0;
                magentaBoxes[openedMagenta].SendMessage("UnLock");
                break;
            case "cyan":
                cyanBoxes[openedCyan].SendMessage("Lock");
                openedCyan = (openedCyan + 1) % cyanBoxes.Length;
                if(cyanBoxes[openedCyan] == null) openedCyan = 0;
                cyanBoxes[openedCyan].SendMessage("UnLock");
                break;
            case "yellow":
                yellowBoxes[openedYellow].SendMessage("Lock");
                openedYellow = (openedYellow + 1) % yellowBoxes.Length;
                if(yellowBoxes[openedYellow] == null) openedYellow = 0;
                yellowBoxes[openedYellow].SendMessage("UnLock");
                break;
        }
    }
}
