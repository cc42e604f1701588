/*
 * Runs a ring-course flight game as a single per-frame state machine held in the integer stage.
 * Start caches the scene objects and sets stage 19, and each Update reads keys or UI scrollbars
 * (or the device accelerometer), turns them into target bank and pitch angles, and moves the
 * flying object sd and its three cameras. After the opening camera pass (stages 19 to 21) and the
 * help screen (stage 0), the player clears 15 rings in order (stages 1 and 2). The run then ends
 * in time up (3), a crash (8) or a goal; the goal plays a landing and rocket launch sequence (4 to
 * 7). Every path back to play goes through ReStart, and the UI button handlers only flip flags or
 * modes that Update reads on the next frame.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro; //TextMeshProを使うのに必要.
/// <summary>
/// The Inspector must fill every serialized field here; Start and Update use most of them without a
/// null check, and a missing reference throws the first time it is touched.
/// </summary>
public class cartmove : MonoBehaviour
{
    [SerializeField]
    GameObject car_wheelback, car_wheelfoward;

    [SerializeField]
    GameObject SportCar, car_Needle;

    [SerializeField]
    GameObject cart_wheelback, cart_wheelfoward;

    [SerializeField]
    GameObject cart, cart_Needle;

    [SerializeField]
    GameObject GenerationBatt_Inv_right, GenerationBatt_Inv_left;
    [SerializeField]
    GameObject GenerationInv_Mot_right, GenerationInv_Mot_left;
    [SerializeField]
    TextMeshProUGUI rpm_disp;
    int time_msec, mod100, ms100;
    string line;
    [SerializeField]
    TextMeshProUGUI fps_disp;
    [SerializeField]
    TextMeshProUGUI SEC_disp;
    [SerializeField]
    TextMeshProUGUI SEC_best_disp;

    [SerializeField]
    TextMeshProUGUI start_disp;
    [SerializeField]
    GameObject panel_start;
    [SerializeField]
    TMP_Dropdown dropdownPort;
    [SerializeField]
    GameObject sd;
    [SerializeField]
    TextMeshProUGUI TextComm;
    [SerializeField]
    TextMeshProUGUI Text_Err;

    [SerializeField]
    GameObject scrollbar, scrollbar_speed, scrollbar_rot;
    [SerializeField]
    GameObject camera_fw, camera_bk, camera_roof;
    [SerializeField]
    Material mat_green, mat_white;
    /// <summary>
    /// Filled in Start from scene objects named ring1 to ring15, so index i holds the ring named
    /// ring(i+1).
    /// </summary>
    GameObject[] ring = new GameObject[15];
    [SerializeField]
    GameObject cam_target, cam_target2;
    [SerializeField]
    GameObject jet;

    [SerializeField]
    GameObject TypeButton;
 
    [SerializeField]
    GameObject CubeLanding;
    [SerializeField]
    GameObject rocket;
    [SerializeField]
    GameObject cameraLaunch, cameraLaunch2, cameraLaunch3, cameraRocket;

    [SerializeField]
    GameObject PanelSoundOnOff;
    [SerializeField]
    Toggle ToggleSound; 
    [SerializeField]
    GameObject imageHelp;

    [SerializeField]
    GameObject HelpClose;

    [SerializeField]
    GameObject cameraStart, cameraStart2;

    int TypeNumber = 1, Genereation_inv = 1, Genereation_Batt = 1;
    /// <summary>
    /// cameraRigAngle is the smoothed Euler rotation of sd in degrees; its y component is the
    /// heading used for movement and camera placement.
    /// </summary>
    Vector3 cameraRigAngle, ringAngle, ring_normal, ring_sd_dist, cart_position, angle_befor_land, angle;
    Vector3[] ringPos = new Vector3[15];
    Vector3 rocket_pos, rocket_org_pos, camera_roof_land_pos, camera_rocket_org_pos;
    Vector3 cameraStartOrgPos;
    Quaternion camera_roof_land_rot, camera_roof_Org_rot;
    /// <summary>
    /// alt_min is the floor for alt_current, so the craft cannot sink below it while flying;
    /// ReStart sets it to 0 and stage 0 raises it to 6.
    /// </summary>
    float ring_product, alt_min, fps, sd_speed, alt_current;
    int ViewNumber;
    float trial_sec, key_time, soundRingSec;
    /// <summary>
    /// One flag per ring in ringPos order; stage 2 counts the course as finished only when all 15
    /// are true.
    /// </summary>
    bool[] ring_finish = new bool[15];
    int select_operation = 2;  //2:mouse 1: sensor
    bool ring_fwd, ring_fwd_pre;
    /// <summary>
    /// Index of the only ring that can be cleared next, which forces rings to be flown in order; 15
    /// means every ring is done.
    /// </summary>
    int nextRing;
    Quaternion ring_rotation;
    Vector3 camAngleOrg, sdPosOrg, sdPos, camRoofPos, camFwPos, camBkPos;
    Vector3 GoalPos;
    /// <summary>
    /// Game phase: 19, 20 and 21 are the opening, 0 is the help screen, 1 is the approach to the
    /// first ring, 2 is the timed trial, 3 is time up, 4 to 7 are landing, countdown, launch and
    /// restart, and 8 is a crash.
    /// </summary>
    int i, stage;
    float fps_timeSum, bestTime;
    string result;
    string path;
    Vector3 camera_roofPos, camera_openingPos;
    Vector3 direction_roof2;
    /// <summary>
    /// Set to 1 by HelpCloseClick and read in stages 19 and 0 to move the game on; it is cleared
    /// again whenever it is used.
    /// </summary>
    int helpclose;
    [SerializeField]
    TextMeshProUGUI CollisionDetect;
    [SerializeField]
    GameObject AudioSourceJet;
    [SerializeField]
    GameObject AudioSourceJet2;
    [SerializeField]
    GameObject AudioSourceJet3;
    [SerializeField]
    GameObject AudioSourceJet4;
    [SerializeField]
    GameObject audioRingClear;
    [SerializeField]
    GameObject audioShock;
    [SerializeField]
    GameObject audioBubuu;
    [SerializeField]
    GameObject audioSuzume;
    int sound_on;
    Vector3 camAngleAdjust;
    // Start is called before the first frame update
    void Start()
    {
        // Replaces the Inspector reference with the first Toggle found on that object or its
        // children, so the reference may point at a child object.
        ToggleSound = ToggleSound.GetComponentInChildren<Toggle>();
        path = Application.dataPath + "\\score.csv";
        sound_on = 0;
        audioSuzume.SetActive(false);
        SEC_disp.text = trial_sec.ToString("F1") + "sec";
        helpclose = 0;
        camera_roof_Org_rot = camera_roof.transform.rotation;
        CollisionDetect.text = "0";
        cameraStartOrgPos = cameraStart.transform.position;
     

        imageHelp.SetActive(true);
        PanelSoundOnOff.SetActive(true);
        HelpClose.SetActive(true);

        angle = Vector3.zero;
        key_time = 0.0f;

        jet.SetActive(false);

        // GameObject.Find only returns active objects, so all 15 rings must be active when the
        // scene starts; otherwise ring[i] is null and the position read throws.
        for (i = 0; i < 15; i++)
        {
            ring[i] = GameObject.Find("ring" + (i + 1));
            ringPos[i] = ring[i].transform.position;
            ring_finish[i] = false;
        }
        trial_sec = 0.0f;
        select_operation = 2;

        // The game starts in the opening phase, not at stage 0, so the first help close leads into
        // the camera pass before play begins.
        stage = 19;
        alt_current = 0.0f;
        camAngleOrg = sd.transform.eulerAngles;
        sdPosOrg = sd.transform.position;
        sdPos = sd.transform.position;
        sd_speed = 0.0f;
        cart_position = sd.transform.position;
        rocket_org_pos = rocket.transform.position;
        nextRing = 0;
        // bestTime starts at 120 s, above the 90 s time limit, so the first goal always becomes
        // the best time shown.
        result = "120";
        bestTime = 120f;
        SEC_best_disp.text = "";

    }
    void Update()
    {
        // key_time counts how long any key has been held, but only in stages 1 to 19; in any other
        // stage, or on release, it drops back to 0.
        if (Input.anyKey && stage > 0 && stage < 20)
        {
            key_time += Time.deltaTime;
        }
        else
        {
            key_time = 0.0f;
        }
        // Keyboard steering only moves the UI scrollbars, so keys and mouse share one set of
        // values, and the angle code further down reads only the scrollbars.
        if (stage > 0 && stage < 20)
        {
            if (Input.GetKeyDown(KeyCode.UpArrow)) {
                float tmp_speed = scrollbar_speed.gameObject.GetComponent<Scrollbar>().value;
                // Six steps of 1/6 span the whole speed bar; with the mapping below, each step
                // changes angle.z by about 3.33 degrees and the forward speed by 10 units per
                // second.
                tmp_speed += 1/6.0f;
                if (tmp_speed > 1.0) {
                    tmp_speed = 1.0f;
                }
                scrollbar_speed.gameObject.GetComponent<Scrollbar>().value = tmp_speed;
            }
            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                float tmp_speed = scrollbar_speed.gameObject.GetComponent<Scrollbar>().value;
                tmp_speed -= 1 / 6.0f;
                if (tmp_speed < 0.0)
                {
                    tmp_speed = 0.0f;
                }
                scrollbar_speed.gameObject.GetComponent<Scrollbar>().value = tmp_speed;
            }
            if (Input.GetKeyDown(KeyCode.Q))
            {
                float tmp_alt = scrollbar.gameObject.GetComponent<Scrollbar>().value;
                // Altitude uses finer steps of 1/24; with the 200-unit range used below, each
                // press moves the target altitude by about 8.3 units.
                tmp_alt += 1.0f/24.0f ;
                if (tmp_alt > 1.0)
                {
                    tmp_alt = 1.0f;
                }
                scrollbar.gameObject.GetComponent<Scrollbar>().value = tmp_alt;
            }
            if (Input.GetKeyDown(KeyCode.Z))
            {
                float tmp_alt = scrollbar.gameObject.GetComponent<Scrollbar>().value;
                tmp_alt -= 1.0f / 24.0f;
                if (tmp_alt < 0.0)
                {
                    tmp_alt = 0.0f;
                }
                scrollbar.gameObject.GetComponent<Scrollbar>().value = tmp_alt;
            }
            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                float tmp_rot = scrollbar_rot.gameObject.GetComponent<Scrollbar>().value;
                tmp_rot += 1 / 6.0f;
                if (tmp_rot > 1.0)
                {
                    tmp_rot = 1.0f;
                }
                scrollbar_rot.gameObject.GetComponent<Scrollbar>().value = tmp_rot;
            }
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                float tmp_rot = scrollbar_rot.gameObject.GetComponent<Scrollbar>().value;
                tmp_rot -= 1 / 6.0f;
                if (tmp_rot < 0.0)
                {
                    tmp_rot = 0.0f;
                }
                scrollbar_rot.gameObject.GetComponent<Scrollbar>().value = tmp_rot;
            }
            if (Input.GetKeyDown(KeyCode.A))
            {
                // Centering both bars at 0.5 gives angle.x = 0 and angle.z = 0, which means no
                // turning and zero speed.
                scrollbar_rot.gameObject.GetComponent<Scrollbar>().value = 0.5f;
                scrollbar_speed.gameObject.GetComponent<Scrollbar>().value = 0.5f;
            }

        }
        // Help-screen phase: the jet sounds stay off until the help is closed, which starts stage
        // 1 with the jet visible.
        if (stage == 0)
        {
            imageHelp.SetActive(true);
            HelpClose.SetActive(true);          
            AudioSourceJet.SetActive(false);
            AudioSourceJet2.SetActive(false);
            AudioSourceJet3.SetActive(false);
            AudioSourceJet4.SetActive(false);
            // With an altitude floor of 6 the craft stays above the ground level it started at
            // while waiting.
            alt_min = 6;
            if (helpclose == 1)
            {
                helpclose = 0;
                stage = 1;
                jet.SetActive(true);
                Debug.Log("stage = " + stage);
                imageHelp.SetActive(false);
                HelpClose.SetActive(false);
                if (ToggleSound.isOn)
                {
                    AudioSourceJet.SetActive(true);
                }
                audioRingClear.SetActive(false);
            }
        }

        if (stage == 1)
        {
            // trial_sec here only times the approach; after 2 s the second jet sound joins in if
            // sound is on.
            trial_sec += Time.deltaTime;
            if (2 < trial_sec)
            {
                if (ToggleSound.isOn)
                {
                    AudioSourceJet2.SetActive(true);
                }
            }
            ring_sd_dist = ringPos[0] - sdPos;
            // Squared distance is compared with 100, so the ring counts as passed within 10 units
            // of its centre; for example, an offset of (6, 0, 7) gives 85 and clears it.
            if (ring_sd_dist.x * ring_sd_dist.x + ring_sd_dist.y * ring_sd_dist.y + ring_sd_dist.z * ring_sd_dist.z < 100.0f)
            {
                nextRing = 0;
                ring_finish[nextRing] = true;
                ring[nextRing].GetComponent<MeshRenderer> ().material = mat_green;
                alt_min = 6.0f;
                // Ring 0 clears here and starts the timed run, so stage 2 begins by looking for
                // ring 1 and the trial clock restarts from zero.
                nextRing = 1;

                stage = 2;
                soundRingSec = 0.0f;
                if (ToggleSound.isOn)
                {
                    audioRingClear.SetActive(true);
                }
                Debug.Log("stage = " + stage);
                trial_sec = 0.0f;
                start_disp.text = "TRIAL START!!";
                panel_start.gameObject.SetActive(true);
                // Ring 0 keeps its flag, and every other ring is cleared in case flags are left
                // over from an earlier run.
                for (i = 1; i < 15; i++)
                {
                    ring_finish[i] = false;
                }
            }
            // A crash is detected when the CollisionDetect label reads "1"; ReStart writes "0"
            // back to it.
            if (CollisionDetect.text == "1")
            {
                panel_start.gameObject.SetActive(true);
                start_disp.text = "Crash!!   Game Over";
                stage = 8;
                trial_sec = 0.0f;
                if (ToggleSound.isOn)
                {
                    audioShock.SetActive(true);
                }
                AudioSourceJet.SetActive(false);
                AudioSourceJet2.SetActive(false);
            }

        }
        if (stage == 2)
        {
            trial_sec += Time.deltaTime;
            soundRingSec += Time.deltaTime;
            // The ring-clear sound is switched off one second after the last clear. Holding the
            // counter at 2 keeps it past the threshold until the next clear resets it to 0.
            if (soundRingSec > 1.0)
            {
                soundRingSec = 2.0f;
                audioRingClear.SetActive(false);
            }
            SEC_disp.text = trial_sec.ToString("F1") + "sec";
            // The "TRIAL START!!" banner set in stage 1 stays up for the first 3 s of the timed
            // run.
            if (trial_sec > 3.0)
            {
                start_disp.text = "";
                panel_start.gameObject.SetActive(false);
            }
            // The course counts as complete only when all 15 flags are true; a single false flag
            // keeps ring_fin false.
            bool ring_fin = true;
            for (i = 0; i < 15; i++)
            {
                if (ring_finish[i] == false)
                {
                    ring_fin = false;
                }
            }
            Debug.Log("CollisionDetect.text =" + CollisionDetect.text);
            if (CollisionDetect.text == "1")
            {
                panel_start.gameObject.SetActive(true);
                start_disp.text = "Crash!!   Game Over";
                stage = 8;
                trial_sec = 0.0f;
                if (ToggleSound.isOn)
                {
                    audioShock.SetActive(true);
                }
                AudioSourceJet.SetActive(false);
                AudioSourceJet2.SetActive(false);
            }
            if (ring_fin)
            {
                panel_start.gameObject.SetActive(true);
                start_disp.text = "GOAL!!";
                // The craft position, rig angles and roof camera pose at the moment of the goal
                // are saved, because stage 4 blends from them to the landing pad.
                GoalPos = sdPos;
                angle_befor_land = cameraRigAngle;
                camera_roof_land_pos = camera_roof.transform.position;
                camera_roof_land_rot = camera_roof.transform.rotation;
                stage = 4;
                if (trial_sec < bestTime)
                {
                    bestTime = trial_sec;
                    SEC_best_disp.text = bestTime.ToString("F1") + "sec";
                }
                trial_sec = 0.0f;
            }
            // The limit is 90 s. A goal in the same frame has already reset trial_sec to 0, so
            // that case does not also trigger time up.
            if (trial_sec > 90)
            {
                panel_start.gameObject.SetActive(true);
                start_disp.text = "TIME UP";
                if (ToggleSound.isOn)
                {
                    audioBubuu.SetActive(true);
                }
                stage = 3;
                trial_sec = 0.0f;
            }

            // Only ringPos[nextRing] is tested, so flying through a later ring out of order does
            // nothing. The same 10-unit radius as stage 1 applies.
            if (nextRing < 15)
            {

                ring_sd_dist = ringPos[nextRing] - sdPos;
                if (ring_sd_dist.x * ring_sd_dist.x + ring_sd_dist.y * ring_sd_dist.y + ring_sd_dist.z * ring_sd_dist.z < 100.0f)
                {
                    ring_finish[nextRing] = true;
                    ring[nextRing].GetComponent<MeshRenderer>().material = mat_green;
                    nextRing++;
                    Debug.Log("ring_finish =" + ring_finish);
                    if (ToggleSound.isOn)
                    {
                        audioRingClear.SetActive(true);
                    }
                    soundRingSec = 0.0f;
                }
            }
        }
        // After 5 s on the time-up banner the game restarts. ReStart sets stage 0, so this runs
        // once.
        if (stage == 3)
        {
            trial_sec += Time.deltaTime;
            if (trial_sec > 5.0f)
            {
                ReStart();
                audioBubuu.SetActive(false);
            }
        }
        if (stage == 4)
        {
            trial_sec += Time.deltaTime;
            // Two seconds into the landing all rings are hidden; ReStart makes them visible again.
            if (2.0 < trial_sec)
            {
                for (i = 0; i < 15; i++)
                {
                    ring[i].gameObject.SetActive(false);
                }
            }
            // The landing blend below runs over 5 s; at 5 s the craft sits on CubeLanding and the
            // countdown starts.
            if (trial_sec > 5.0f)
            {
                trial_sec = 0.0f;
                stage = 5;
                AudioSourceJet.SetActive(false);
                AudioSourceJet2.SetActive(false);
            }
        }
        if (stage == 5)
        {
            trial_sec += Time.deltaTime;
            // The shown number is 5 minus the whole seconds elapsed: at 0.4 s it reads 5, and at
            // 4.9 s it reads 1.
            int counter = 5 - (int)Math.Truncate(trial_sec);
            start_disp.text = "Count down!"+ counter;
            if (trial_sec > 5)
            {
                trial_sec = 0.0f;
                // The rocket start position and camera position are taken when the countdown ends,
                // so the launch climbs from wherever the rocket is at that moment.
                rocket_pos = rocket.transform.position;
                camera_rocket_org_pos = cameraRocket.transform.position;
                stage = 6;
                if (ToggleSound.isOn)
                {
                    AudioSourceJet.SetActive(true);
                }
            }
        }
        if (stage == 6)
        {
            if (ToggleSound.isOn)
            {
                AudioSourceJet2.SetActive(true);
            }
            if (ToggleSound.isOn)
            {
                AudioSourceJet3.SetActive(true);
            }
            trial_sec += Time.deltaTime;
            if (2.0f < trial_sec) { 
                if(ToggleSound.isOn)
                {
                    AudioSourceJet4.SetActive(true);
                }
            }
            start_disp.text = "Launch!!";
            // Vertical speed grows as 3 times the elapsed seconds, so the height gained is about
            // 1.5·t²; after 10 s that is roughly 150 units, and after 25 s roughly 940.
            rocket_pos.y += Time.deltaTime * trial_sec * 3.0f;
            rocket.transform.position = rocket_pos;
            if (trial_sec > 15.0f)
            {
                start_disp.text = "";
                panel_start.gameObject.SetActive(false);
            }
            // The launch lasts 25 s, and the banner clears at 15 s; stage 7 then calls ReStart
            // once, since ReStart sets stage 0.
            if (trial_sec > 25.0f)
            {
                trial_sec = 0.0f;
                stage = 7;
            }
        }
        if (stage == 7)
        {
            ReStart();
        }
        // The crash banner stays 5 s before the reset, and the shock sound is stopped after
        // ReStart.
        if (stage == 8)
        {
            trial_sec += Time.deltaTime;
            if (trial_sec > 5)
            {
                trial_sec = 0.0f;
                ReStart();
                audioShock.SetActive(false);
            }
        }
        if (select_operation == 1)
        {
            // In sensor mode each tilt angle is the arcsine of one accelerometer axis in degrees;
            // the clamp keeps the input inside the arcsine domain of -1 to 1.
            angle.x = Mathf.Asin(Mathf.Clamp(Input.acceleration.x, -1, 1)) * Mathf.Rad2Deg;
            angle.y = Mathf.Asin(Mathf.Clamp(Input.acceleration.y, -1, 1)) * Mathf.Rad2Deg;
            angle.z = Mathf.Asin(Mathf.Clamp(Input.acceleration.z, -1, 1)) * Mathf.Rad2Deg;
        }
        else
        {
            // The rotation bar maps 0 to 1 onto -30 to +30 degrees of bank. The speed bar maps 0
            // to 1 onto +10 to -10 degrees of pitch, so a full bar gives -10.
            angle.x = scrollbar_rot.gameObject.GetComponent<Scrollbar>().value * 60f - 30f;
             angle.y = 0.0f;
             angle.z = -scrollbar_speed.gameObject.GetComponent<Scrollbar>().value * 20f + 10f;
        }
        // These clamps matter only for sensor input, since the scrollbar mapping already stays
        // inside ±30 and ±10.
        if (angle.x > 30f)
        {
            angle.x = 30f;
        }
        if (angle.x < -30f)
        {
            angle.x = -30f;
        }
        if (angle.z > 10f)
        {
            angle.z = 10f;
        }
        if (angle.z < -10f)
        {
            angle.z = -10f;
        }
        // The rig angles are steered only while flying (stage 0 to 3) and in the closing part of
        // the opening (stage 21); in the landing and launch stages they are set directly instead.
        if (stage < 4 || stage == 21)
        {
            // Pitch and roll approach their targets with a 0.2 s time constant; for example, at 60
            // fps each frame closes about 8% of the remaining gap.
            cameraRigAngle.x += (camAngleOrg.x - angle.z - cameraRigAngle.x) * Time.deltaTime / 0.2f;
            cameraRigAngle.z += (camAngleOrg.z - angle.x - cameraRigAngle.z) * Time.deltaTime / 0.2f;
            // Heading integrates bank: the yaw rate in degrees per second equals angle.x, so full
            // bank of 30 degrees turns 30 degrees per second.
            cameraRigAngle.y += (angle.x / 5.0f) * Time.deltaTime / 0.2f;
        }

        if (stage == 0)
        {
            sd.transform.eulerAngles = new Vector3(cameraRigAngle.x, cameraRigAngle.y, cameraRigAngle.z);
        }
        else
        {
            if (stage < 4 || stage == 21)
            {
                // This adds a 2-degree circular wobble with a 4 s period on top of the steered
                // angles during flight. Stage 0 above applies the angles without it.
                camAngleAdjust.x = 2.0f * (float)Math.Sin((trial_sec % 4.0) * 2.0 * 3.1416 / 4.0);
                camAngleAdjust.z = 2.0f * (float)Math.Cos((trial_sec % 4.0) * 2.0 * 3.1416 / 4.0);
                sd.transform.eulerAngles = new Vector3(cameraRigAngle.x + camAngleAdjust.x, cameraRigAngle.y, cameraRigAngle.z + camAngleAdjust.z);
            }
        }
        if (stage == 4)
        {
            // Linear blend of the saved goal angles to level over 5 s; at trial_sec = 2.5 each
            // angle is half its value at the goal.
            cameraRigAngle.x = angle_befor_land.x + ((0.0f - angle_befor_land.x) * trial_sec / 5.0f);
            cameraRigAngle.y = angle_befor_land.y + ((0.0f - angle_befor_land.y) * trial_sec / 5.0f);
            cameraRigAngle.z = angle_befor_land.z + ((0.0f - angle_befor_land.z) * trial_sec / 5.0f);
            sd.transform.eulerAngles = new Vector3(cameraRigAngle.x, cameraRigAngle.y, cameraRigAngle.z);
        }

        DateTime now = DateTime.Now;
        time_msec = now.Millisecond;
        mod100 = time_msec % 100;
        ms100 = time_msec / 100;

        // Forward speed is three times the nose-down pitch: the speed bar at 1 gives angle.z = -10
        // and 30 units per second, 0.5 gives 0, and 0 gives -30, which moves the craft backwards.
        sd_speed = -angle.z * 3.0f;
        fps = 1.0f / Time.deltaTime;
        fps_timeSum += Time.deltaTime;
        // The label updates once a second and shows the rate of that one frame, not an average
        // over the second.
        if (1.0 < fps_timeSum)
        {
            fps_timeSum = 0.0f;
            fps_disp.text = fps.ToString("F1");
        }

        // Heading 0 moves along +z and heading 90 along +x; for example, at speed 30 and heading
        // 90, x grows by 30 units per second.
        if (stage < 4)
        {
            sdPos.z += Time.deltaTime * sd_speed * Mathf.Cos(cameraRigAngle.y * Mathf.PI / 180.0f);
            sdPos.x += Time.deltaTime * sd_speed * Mathf.Sin(cameraRigAngle.y * Mathf.PI / 180.0f);
            // Altitude eases toward 200 times the altitude bar with a 1 s time constant and is
            // then held at or above alt_min.
            alt_current += (((scrollbar.gameObject.GetComponent<Scrollbar>().value * 200.0f) - alt_current) * Time.deltaTime / 1.0f);
            if (alt_current < alt_min)
            {
                alt_current = alt_min;
            }
            sdPos.y = alt_current + sdPosOrg.y;

        }
        if (stage == 4)
        {
            // Straight-line blend from the goal position to CubeLanding over 5 s, in step with the
            // angle blend above.
            sdPos.x = GoalPos.x + ((CubeLanding.transform.position.x - GoalPos.x) * trial_sec / 5.0f);
            sdPos.y = GoalPos.y + ((CubeLanding.transform.position.y - GoalPos.y) * trial_sec / 5.0f);
            sdPos.z = GoalPos.z + ((CubeLanding.transform.position.z - GoalPos.z) * trial_sec / 5.0f);
        }
        if (stage == 5)
        {
            sdPos = CubeLanding.transform.position;
        }
        if (stage == 6)
        {
            sdPos = CubeLanding.transform.position;
        }
        // Every stage writes sdPos to sd here. Changes to sdPos made later in this Update, such as
        // in stage 20, appear on the next frame.
        sd.transform.position = sdPos;

        if (stage < 4)
        {
            // The roof camera trails 50 units behind along the heading and 6 units up.
            camRoofPos.x = sdPos.x - 50 * Mathf.Sin(cameraRigAngle.y * Mathf.PI / 180.0f);
            camRoofPos.y = sdPos.y + 6.0f;
            camRoofPos.z = sdPos.z - 50 * Mathf.Cos(cameraRigAngle.y * Mathf.PI / 180.0f);
            camera_roof.transform.position = camRoofPos;

            // The back camera sits 20 units away, rotated 60 degrees from the trailing direction,
            // and 3 units up.
            camBkPos.x = sdPos.x - 20 * Mathf.Sin((cameraRigAngle.y - 60) * Mathf.PI / 180.0f);
            camBkPos.y = sdPos.y + 3.0f;
            camBkPos.z = sdPos.z - 20 * Mathf.Cos((cameraRigAngle.y - 60) * Mathf.PI / 180.0f);
            camera_bk.transform.position = camBkPos;

            // The forward camera sits 25 units ahead, 30 degrees off the heading, and 2 units
            // below.
            camFwPos.x = sdPos.x + 25 * Mathf.Sin((cameraRigAngle.y - 30) * Mathf.PI / 180.0f);
            camFwPos.y = sdPos.y - 2.0f;
            camFwPos.z = sdPos.z + 25 * Mathf.Cos((cameraRigAngle.y - 30) * Mathf.PI / 180.0f);
            camera_fw.transform.position = camFwPos;
        }

        // These aim vectors are taken before the stage 4 to 6 camera moves below, so in those
        // stages the cameras look along directions measured from their positions earlier in the
        // frame.
        Vector3 direction_fw = (sd.transform.position - camera_fw.transform.position);
        Vector3 direction_bk = (sd.transform.position - camera_bk.transform.position);
        Vector3 direction_roof = (cam_target.transform.position - camera_roof.transform.position);

        if (stage == 4)
        {
            // The roof camera slides linearly from its goal-time position to cameraLaunch3 over
            // the 5 s landing.
            camera_roof.transform.position = camera_roof_land_pos + ((cameraLaunch3.transform.position - camera_roof_land_pos) * trial_sec / 5.0f);
            camera_bk.transform.position = cameraLaunch2.transform.position;
            camera_fw.transform.position = cameraLaunch.transform.position;

            camera_roof.transform.rotation = Quaternion.LookRotation(direction_roof);
        }
        if (stage == 5)
        {
            camera_roof.transform.position = cameraLaunch3.transform.position;
            camera_bk.transform.position = cameraLaunch2.transform.position;
            camera_fw.transform.position = cameraLaunch.transform.position;

            camera_roof.transform.rotation = Quaternion.LookRotation(direction_roof);
        }
        if (stage == 6)
        {
            // For the first 12 s of the launch the cameras stay at the pad. After that the roof
            // camera follows the cameraRocket object and keeps aiming at cam_target.
            if (trial_sec < 12.0f)
            {
                camera_roof.transform.position = cameraLaunch3.transform.position;
                camera_bk.transform.position = cameraLaunch2.transform.position;
                camera_fw.transform.position = cameraLaunch.transform.position;
            }
            else
            {
                camera_roof.transform.position = cameraRocket.transform.position;
                camera_bk.transform.position = cameraLaunch2.transform.position;
                camera_fw.transform.position = cameraLaunch.transform.position;
                camera_roof.transform.rotation = Quaternion.LookRotation(direction_roof);
            }
        }

        // During the opening the ambient sound follows the toggle on every frame until the help
        // panel is closed.
        if (stage == 19)
        {
            if (ToggleSound.isOn)
            {
                audioSuzume.SetActive(true);
            }
            else
            {
                audioSuzume.SetActive(false);
            }
            if (helpclose == 1)
            {
                PanelSoundOnOff.SetActive(false);
                imageHelp.SetActive(false);
                HelpClose.SetActive(false);

                stage = 20;
            }
        }
        if (stage == 20)
        {
            trial_sec += Time.deltaTime;
            // The opening camera drifts from its start position at 1 unit per second along x and
            // -1.5 along z, keeping its height. Both branches move it the same way.
            camera_roofPos.y = cameraStartOrgPos.y;
            if (trial_sec < 5.0f)
            {

                camera_roofPos.z = cameraStartOrgPos.z - trial_sec * 1.5f;
                camera_roofPos.x = cameraStartOrgPos.x + trial_sec * 1.0f;
            }
            else
            {
                camera_roofPos.z = cameraStartOrgPos.z - trial_sec * 1.5f;
                camera_roofPos.x = cameraStartOrgPos.x + trial_sec * 1.0f;
                // After 5 s the altitude floor eases toward 6 with a 1 s time constant. alt_min
                // starts at 0 in Start, so the craft rises from its start height while the jet
                // turns on.
                alt_min += (6.0f - alt_min) * Time.deltaTime;
                sdPos.y = alt_min + sdPosOrg.y;
                jet.SetActive(true);
                if (ToggleSound.isOn)
                {
                    AudioSourceJet.SetActive(true);
                }
                audioSuzume.SetActive(false);

            }
            camera_roof.transform.position = camera_roofPos;
            direction_roof2 = (cam_target2.transform.position - camera_roof.transform.position);
            camera_roof.transform.rotation = Quaternion.LookRotation(direction_roof2);
            if (trial_sec > 8.0f)
            {
                trial_sec = 0.0f;
                stage = 21;
                // The camera position at the end of the drift is stored, so stage 21 can blend
                // from it.
                camera_openingPos = camera_roof.transform.position;
            }
        }
        if (stage == 21)
        {
            trial_sec += Time.deltaTime;
            camRoofPos.x = sdPos.x - 50 * Mathf.Sin(cameraRigAngle.y * Mathf.PI / 180.0f);
            camRoofPos.y = sdPos.y + 6.0f;
            camRoofPos.z = sdPos.z - 50 * Mathf.Cos(cameraRigAngle.y * Mathf.PI / 180.0f);
            // Linear blend over 3 s from the end of the opening pass to the normal trailing
            // position, which is recomputed each frame as the rig angles change.
            camera_roofPos = camera_openingPos + ((camRoofPos - camera_openingPos) * trial_sec / 3.0f);
            camera_roof.transform.position = camera_roofPos;
            direction_roof2 = (cam_target2.transform.position - camera_roof.transform.position);
            camera_roof.transform.rotation = Quaternion.LookRotation(direction_roof2);
            if (trial_sec > 3.0f)
            {
                trial_sec = 0.0f;
                // The opening ends at the help screen with helpclose cleared, so the player must
                // close the help a second time to start flying.
                stage = 0;
                helpclose = 0;
            }
        }

        camera_fw.transform.rotation = Quaternion.LookRotation(direction_fw);
        camera_bk.transform.rotation = Quaternion.LookRotation(direction_bk);
        // While flying, this aim at cam_target replaces any roof rotation set earlier in the
        // frame.
        if (stage < 4)
        {
            camera_roof.transform.rotation = Quaternion.LookRotation(direction_roof);
        }
        ring_fwd_pre = ring_fwd;
    }
    /// <summary>
    /// Switches between sensor mode (1) and scrollbar mode (2). The steering bars are hidden in
    /// sensor mode because their values are not read there.
    /// </summary>
    public void TypeClick()
    {
         if (select_operation == 1)
        {
            select_operation = 2;
            scrollbar_speed.gameObject.SetActive(true);
            scrollbar_rot.gameObject.SetActive(true);
        }
        else
        {
            select_operation = 1;
            scrollbar_speed.gameObject.SetActive(false);
            scrollbar_rot.gameObject.SetActive(false);
        }

    }
    public void ExitClick()
    {
        Application.Quit();
    }
    public void HelpClick()
    {
        Debug.LogWarning("HelpClick ");
        imageHelp.SetActive(true);
        HelpClose.SetActive(true);
    }
    /// <summary>
    /// Hides the help image and sets the flag that stage 19 or stage 0 uses to move on; in other
    /// stages the flag waits until one of those stages reads it.
    /// </summary>
    public void HelpCloseClick()
    {
        Debug.LogWarning("HelpCloseClick " );
        imageHelp.SetActive(false);
        HelpClose.SetActive(false);

        helpclose = 1;
    }
    /// <summary>
    /// Can be pressed at any stage; it drops straight into the help screen of stage 0 with a fresh
    /// course.
    /// </summary>
    public void ResetClick() {
        ReStart();
    }
    /// <summary>
    /// Puts the course back to its start: every sound except the first jet stops, rings are white,
    /// unfinished and visible, and sd is back at its cached start pose. It also forces scrollbar
    /// mode and sets stage 0, where the help screen waits for HelpCloseClick.
    /// </summary>
    void ReStart() {
        if (ToggleSound.isOn)
        {
            AudioSourceJet.SetActive(true);
        } 
        AudioSourceJet2.SetActive(false);
        AudioSourceJet3.SetActive(false);
        AudioSourceJet4.SetActive(false);
        audioShock.SetActive(false);
        audioBubuu.SetActive(false);
        audioSuzume.SetActive(false);
        helpclose = 0;
        CollisionDetect.text = "0";
        imageHelp.SetActive(false);
        HelpClose.SetActive(false);
        select_operation = 2;
        scrollbar_speed.gameObject.SetActive(true);
        scrollbar_rot.gameObject.SetActive(true);

        // sdPosOrg and camAngleOrg are the pose cached in Start, so each restart begins from the
        // same place and heading.
        sdPos = sdPosOrg;
        sd.transform.position = sdPosOrg;
        sd.transform.eulerAngles = camAngleOrg;
        cameraRigAngle = camAngleOrg;
        jet.SetActive(false);
        for (i = 0; i < 15; i++)
        {
            ring_finish[i] = false;
            ring[i].GetComponent<MeshRenderer>().material = mat_white;
        }
        trial_sec = 0.0f;
        SEC_disp.text = trial_sec.ToString("F1") + "sec";
        select_operation = 2;

        stage = 0;
        alt_current = 0.0f;
        // Centred steering bars mean no turn and zero speed, and an altitude bar at 0 targets the
        // floor that stage 0 then sets to 6.
        scrollbar_rot.gameObject.GetComponent<Scrollbar>().value = 0.5f;
        scrollbar_speed.gameObject.GetComponent<Scrollbar>().value = 0.5f;
        scrollbar.gameObject.GetComponent<Scrollbar>().value = 0.0f;
        sd_speed = 0.0f;
        alt_min = 0.0f;
        panel_start.gameObject.SetActive(false);
        start_disp.text = "";
        // The rocket goes back to the position cached in Start, undoing the climb from stage 6.
        rocket_pos.x = rocket_org_pos.x;
        rocket_pos.y = rocket_org_pos.y;
        rocket_pos.z = rocket_org_pos.z;
        rocket.transform.position = rocket_pos;
        nextRing = 0;
        for (i = 0; i < 15; i++)
        {
            ring[i].gameObject.SetActive(true);
        }
    }

}
