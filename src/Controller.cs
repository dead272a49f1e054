/*
 * Runs a timed loop in which the player's live peon is recorded while every earlier run replays
 * beside it. Start waits for the map, spawns the live peon tagged "main" and loads each saved
 * .peon file as a replay. Each fixed step moves the live peon from input, stores its pose and
 * advances every replay by one pose. When the timer expires or SetEnd was called, Reset saves the
 * live run, rewinds all replays and spawns a new live peon; only the SetEnd path scores.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class Controller : MonoBehaviour
{
    public GameObject MAP;
    public float TIMER = 60;
    public Text TIMER_TEXT;
    public Text SCORE_TEXT;
    public GameObject ARROW;

    [Space(10)]
    [Header("Mouvement parameters")]
    public float MOUVEMENT_SPEAD = 10;
    public float ROTATION_SPEAD = 50;
    public float JUMP = 4;

    [Space(10)]
    [Header("Camera parameters")]
    public float CAMERA_DISTANCE = 10;
    public float CAMERA_ANGLE = 15;
    public float CAMERA_ANGLE_SPEED = 50;
    public float CAMERA_ANGLE_CLAMP_UP = 50;
    public float CAMERA_ANGLE_CLAMP_DOWN = -10;

    [Space(10)]
    [Header("Peon Prefab")]
    public GameObject PEON_TEMPLATE;

    [Space(10)]
    private bool END = false;
    private float TIME;
    private float SCORE;
    private float JUMP_TIMESTAMP;
    private float MIN_JUMP_INTERVAL = 0.25f;
    private PeonController CURRENT_PEON;
    private List<PeonController> PEONS;
    private IEnumerator Start()
    {
        Cursor.visible = false;
        TIME = TIMER;
        PEONS = new List<PeonController>();
        // Spawning waits for the map because start points come from MapGenerator; PEONS exists
        // before this yield because FixedUpdate iterates it meanwhile.
        yield return new WaitUntil(() => MAP.GetComponent<MapGenerator>().isReady());
        // create first peon
        CURRENT_PEON = createPeon();
        CURRENT_PEON.transform.gameObject.tag = "main";
        // create the others
        var folderPath = System.IO.Path.Combine(Application.persistentDataPath, "saved-peons");
        // Created first, since Directory.GetFiles throws if folderPath does not exist.
        System.IO.Directory.CreateDirectory(folderPath);
        var paths = System.IO.Directory.GetFiles(folderPath, "*.peon");
        foreach (var path in paths)
        {
            loadPeon(path);
        }
    }
    void Update()
    {
        
    }
    void FixedUpdate()
    {
        TIME -= Time.fixedDeltaTime;
        // END is cleared here, so one trigger entry scores one point and restarts the round.
        if(TIME <= 0 || END) {
            if (END)
            {
                SCORE += 1;
                END = false;
            }
            TIME = TIMER;
            Reset();
        }

        TIMER_TEXT.text = TIME.ToString("0.00");
        SCORE_TEXT.text = SCORE.ToString("000");
        // Stays null until Start's wait ends, so no input is recorded before the map is ready.
        if(CURRENT_PEON != null)
        {
            PeonController.PartitionInput playerInput = PlayGetNextInput(Time.fixedDeltaTime);
            CURRENT_PEON.SaveInput(playerInput);
        }
        foreach (var peon in PEONS.ToArray())
        {
            peon.PlayInput();
        }
    }
    public void Reset() {
        // store state
        CURRENT_PEON.transform.gameObject.tag = "replay";
        // savePeon adds the finished peon to PEONS, so the loop below also rewinds it and it
        // replays its own run next round.
        savePeon(CURRENT_PEON);
        foreach (var peon in PEONS.ToArray())
        {
            peon.ResetInput();
        }
        CURRENT_PEON = createPeon();
        CURRENT_PEON.transform.gameObject.tag = "main";
    }

    private PeonController createPeon()
    {
        GameObject instance = Instantiate(PEON_TEMPLATE, MAP.GetComponent<MapGenerator>().GetNewStartingPoint(), Quaternion.identity, transform);
        return instance.GetComponent<PeonController>();
    }

    private void savePeon(PeonController pc)
    {
        PEONS.Add(pc);
        // A fresh GUID name gives each run its own file, and Start loads all of them as replays on
        // the next launch.
        var path = System.IO.Path.Combine(Application.persistentDataPath, "saved-peons", System.Guid.NewGuid() + ".peon");
        File.WriteAllText(path, JsonUtility.ToJson(pc.DATA));
    }
    private void loadPeon(string path)
    {
        PeonWrapper data = JsonUtility.FromJson<PeonWrapper>(File.ReadAllText(path));
        GameObject instance = Instantiate(PEON_TEMPLATE, data.ORIGIN.position, data.ORIGIN.rotation, transform);
        PeonController peon = instance.GetComponent<PeonController>();
        // Set after Instantiate so the loaded run replaces the empty wrapper Awake creates during
        // spawning.
        peon.DATA = data;
        instance.tag = "replay";
        PEONS.Add(peon);
    }

    private PeonController.PartitionInput PlayGetNextInput(float dt)
    {
        if ((Time.time - JUMP_TIMESTAMP >= MIN_JUMP_INTERVAL) && CURRENT_PEON.isGrounded && Input.GetKey(KeyCode.Space))
        {
            JUMP_TIMESTAMP = Time.time;
            CURRENT_PEON.GetComponent<Rigidbody>().AddForce(Vector3.up * JUMP, ForceMode.Impulse);
        }

        // get current rotation of vision
        Quaternion rotation = CURRENT_PEON.transform.rotation;
        float ROTATION = Input.GetAxis("Mouse X") * ROTATION_SPEAD * dt;
        CURRENT_PEON.transform.Rotate(new Vector3(0f, ROTATION, 0f));

        Vector3 PreviousPos = CURRENT_PEON.transform.position;
        // Moves the transform directly along the peon's own forward and right axes, scaled by dt
        // so speed is per second.
        Vector3 move = CURRENT_PEON.transform.forward * Input.GetAxis("Vertical") * MOUVEMENT_SPEAD * dt;
        Vector3 moveR = CURRENT_PEON.transform.right * Input.GetAxis("Horizontal") * MOUVEMENT_SPEAD * dt;
        CURRENT_PEON.transform.position += move + moveR;

        // The camera is put back behind the peon every step before rotating, so CAMERA_ANGLE acts
        // as an absolute pitch instead of adding up.
        GetComponentInChildren<Camera>().transform.position = CURRENT_PEON.transform.position - CURRENT_PEON.transform.forward * CAMERA_DISTANCE;
        CAMERA_ANGLE += Input.GetAxis("Mouse Y") * CAMERA_ANGLE_SPEED * dt;
        // Clamps between CAMERA_ANGLE_CLAMP_DOWN and CAMERA_ANGLE_CLAMP_UP; with the defaults 55
        // becomes 50.
        CAMERA_ANGLE = CAMERA_ANGLE < CAMERA_ANGLE_CLAMP_DOWN ? CAMERA_ANGLE_CLAMP_DOWN : (CAMERA_ANGLE < CAMERA_ANGLE_CLAMP_UP) ? CAMERA_ANGLE : CAMERA_ANGLE_CLAMP_UP;
        GetComponentInChildren<Camera>().transform.RotateAround(CURRENT_PEON.transform.position, CURRENT_PEON.transform.right, CAMERA_ANGLE);
        GetComponentInChildren<Camera>().transform.LookAt(CURRENT_PEON.transform);

        // rotate & move arrow
        ARROW.transform.position = CURRENT_PEON.transform.position + CURRENT_PEON.transform.up * 3;
        // The -90 degree yaw is reapplied after each LookAt, so it does not accumulate.
        ARROW.transform.LookAt(MAP.GetComponent<MapGenerator>().CREATED_CITY.GetComponent<CityGenerator>().SCHOOL.transform);
        ARROW.transform.Rotate(new Vector3(0, -90, 0));

        CURRENT_PEON.Animate(PreviousPos, CURRENT_PEON.transform.position);

        // The recorded pose is taken after this step's move and turn; a jump impulse only shows in
        // poses after physics runs.
        return new PeonController.PartitionInput(CURRENT_PEON.transform.position, CURRENT_PEON.transform.rotation);
    }

    public void SetEnd() { END = true; }
}
