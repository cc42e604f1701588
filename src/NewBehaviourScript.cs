/*
 * Animates a sprocket-and-chain loop and sends one serial command when this object comes within
 * 0.1 units of either cube. Start opens the serial port, starts a background reader thread, finds
 * the second sprocket and the 90 link objects by name, and works out the loop geometry. Each
 * Update moves the chain distance forward and turns this object. It then places every link along a
 * loop of two arcs and two straights, aims each link at its neighbour, and turns the second
 * sprocket. Once Write succeeds, writed_ stops the chain from moving and blocks any further
 * writes.
 */
using System;
using System.IO.Ports;
using System.Threading;
using UnityEngine;

public class NewBehaviourScript : MonoBehaviour
{
    [SerializeField] private GameObject cubeL;
    [SerializeField] private GameObject cubeR;

    public delegate void SerialDataReceivedEventHandler(string message);

    /// <summary>
    /// Raised from Update on the main thread, not from the reader thread, with the last line read.
    /// </summary>
    public event SerialDataReceivedEventHandler OnDataReceived;

    public string portName = "COM5"; // Set the correct port for your setup
    public int baudRate = 9600;
    public string commtext = "2510"; // Text to be written

    private SerialPort serialPort_;
    private Thread thread_;
    private bool isRunning_;
    /// <summary>
    /// Set after a successful Write. From then on the chain stops moving, link positions stop
    /// following this object's current position, and no further command is sent.
    /// </summary>
    private bool writed_;

    private Vector3 targetRotation;
    private Vector3 chainRotation;
    private Vector3 targetPosition;
    private Vector3 chainPositon;
    private Vector3 chainPositon2;

    private string message_;
    private bool isNewMessageReceived_;

    private float angle_def = 1000f;//PBT20-1_c1–>確認

    private float r1 = 22.905001f / 1000f; //m
    private float r2 = 60.7f / 1000f; //m
    private float l1 = 292.4f / 1000f; //m
    private float l2 = 289.947f / 1000f; //m
    /// <summary>
    /// Wrap angle in degrees: the chain covers 2*theta on the first sprocket of radius r1 and
    /// 360-2*theta on the second of radius r2.
    /// </summary>
    private float theta = 82.5731f; // degree
                                    // 2l2+2r1θ+2r2(π-θ)=チェーン長さ (m)
    private float theta1;
    private float theta2;

    private int teeth1 = 15;
    private int teeth2 = 40;

    private float chain_pitch = 9.525f / 1000f;
    private float chain_speed;
    private float chain_dist;
    private float chain_length;

    private float pos1up_x;
    private float pos1up_y;
    private float pos2up_x;
    private float pos2up_y;
    private float l2_check;
    private float chain_dist1;

    //上側sprocket2
    private GameObject sprocket2;
    /// <summary>
    /// Slots 1 to 90 hold the links; slot 0 stays empty so link numbers match indices.
    /// </summary>
    private GameObject[] chain = new GameObject[91];
    private GameObject pbt20in_0;
    private GameObject pbt20in_1;
    private GameObject pbt20in_2;
    private GameObject pbt20in_3;

    private void Start()
    {
        Open();
        Debug.LogWarning("start");
        sprocket2 = GameObject.Find("rp-315 - 20240416");
        Debug.LogWarning("sprocket2=" + sprocket2.name);

        chain_speed = 100f / 1000f;
        chain_dist = 0;
        // With the values above this comes to about 0.852 m (0.580 from the straights, 0.066 and
        // 0.206 from the arcs), just under 90 pitches of 0.009525 m.
        chain_length = 2 * l2 + 2 * r1 * theta * 3.1416f / 180f + 2 * r2 * (180 - theta) * 3.1416f / 180; //m
        Debug.LogWarning("chain_length" + chain_length.ToString());
        pos1up_x = -r1 * Mathf.Cos(theta * 3.1416f / 180);
        pos1up_y = r1 * Mathf.Sin(theta * 3.1416f / 180);
        pos2up_x = l1 - r2 * Mathf.Cos(theta * 3.1416f / 180);
        pos2up_y = r2 * Mathf.Sin(theta * 3.1416f / 180);
        // Distance between the two computed upper tangent points, logged next to l2 so the two can
        // be compared.
        l2_check = Mathf.Sqrt((pos1up_x - pos2up_x) * (pos1up_x - pos2up_x) + (pos1up_y - pos2up_y) * (pos1up_y - pos2up_y));
        Debug.LogWarning("l2_check=" + l2_check.ToString());
        Debug.LogWarning("l2 =" + l2.ToString());

        // Odd slots take the c2 links and even slots the c1 links, so the two kinds alternate
        // round the loop.
        for (int i = 1; i <= 45; i++)
        {
            Debug.LogWarning("i" + i.ToString());
            chain[(i - 1) * 2 + 1] = GameObject.Find("CHE35-U_c2_" + i.ToString());
            chain[(i - 1) * 2 + 2] = GameObject.Find("CHE35-U_c1_" + i.ToString());
        }

        // Distance at which the final straight begins: the end of the first arc plus the upper
        // straight plus the second arc, about 0.565 m.
        chain_dist1 = r1 * (theta + 90) * 3.1416f / 180 + l2 + r2 * (360 - theta * 2) * 3.1416f / 180;
    }
    private void Open()
    {
        serialPort_ = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.One);
        serialPort_.Open();
        isRunning_ = true;
        // ReadLine blocks, so reading runs on a background thread that does not keep the process
        // alive.
        thread_ = new Thread(Read);
        thread_.IsBackground = true;
        thread_.Start();
    }
    private void Read()
    {
        while (isRunning_)
        {
            // Read failures are only logged, as write failures are.
            try
            {
                // Handed to Update through message_ and the flag; a line that arrives before
                // Update takes the previous one overwrites it.
                message_ = serialPort_.ReadLine();
                isNewMessageReceived_ = true;
            }
            catch (Exception e)
            {
                Debug.LogWarning(e.Message);
            }
        }
    }
    private void OnDestroy()
    {
        // The reader loop leaves at its next check of this flag.
        isRunning_ = false;
        serialPort_?.Close();
    }
    // Update is called once per frame
    void Update()
    {
        if (isNewMessageReceived_)
        {
            OnDataReceived?.Invoke(message_);
            isNewMessageReceived_ = false;
        }
        float distanceL = Vector3.Distance(transform.position, cubeL.transform.position);
        float distanceR = Vector3.Distance(transform.position, cubeR.transform.position);

        // 0.1 is a world-space distance from this object's position to either cube's position.
        if (distanceL < 0.1 || distanceR < 0.1)
        {
            // Triggerを引いたとき
            if (!writed_)
            {
                Write(commtext);
            }
        }

        // Moves the chain at chain_speed, 0.1 m/s, so one lap of about 0.852 m takes about 8.5 s;
        // the wrap below keeps chain_dist in [0, chain_length).
        if (!writed_)
        {
            chain_dist += chain_speed * Time.deltaTime;
        }
        if (chain_dist >= chain_length)
        {
            chain_dist -= chain_length;
        }
        // Arc length over r1, in degrees, is the first sprocket's turn: 0.1 m gives 0.1/0.022905
        // rad, about 250 degrees.
        theta1 = 180f / 3.1416f * chain_dist / r1;

        targetRotation = transform.eulerAngles;
        targetRotation.z = theta1;
        transform.eulerAngles = targetRotation;

        for (int i = 1; i <= 90; i++)
        { //chain[i]のローテーション座標
            if (!writed_)
            {
                // After the write this keeps the last position taken, so the links stay put even
                // if this object moves.
                targetPosition = transform.position;
            }
            // Each link trails the drive by i pitches, wrapped into the loop, which starts where the
            // first arc does.
            float dist_chain = chain_dist - (i * chain_pitch);
            if (dist_chain >= chain_length)
            {
                dist_chain -= chain_length;
            }
            // Lifts the value into [start of first arc, that start plus chain_length). For
            // example, link 1 at chain_dist 0 starts at -0.0095 and becomes about 0.843, which
            // falls on the final straight.
            while (dist_chain < r1 * (90 - theta) * 3.1416f / 180)
            {
                dist_chain += chain_length;
            }
            // First arc: the angle from the +y axis is the arc length over r1, placing the link on
            // a circle of radius r1 about this object, with z offset by -0.002.
            if ((r1 * (90 - theta) * 3.1416f / 180 <= dist_chain) && (r1 * (theta + 90) * 3.1416f / 180 > dist_chain))
            {
                float TH1 = 180f / 3.1416f * dist_chain / r1;
                chainPositon.x = targetPosition.x + (float)Math.Sin(TH1 * 3.1416f / 180f) * r1;
                chainPositon.y = targetPosition.y + (float)Math.Cos(TH1 * 3.1416f / 180f) * r1;
                chainPositon.z = targetPosition.z - 0.002f;

                chain[i].transform.position = chainPositon;
            }

            if ((r1 * (theta + 90) * 3.1416f / 180 <= dist_chain) && ((r1 * (theta + 90) * 3.1416f / 180) + l2 > dist_chain))
            {
                // Upper straight: moves from the first tangent point toward the second in
                // proportion to the distance past the arc end, divided by l2.
                chainPositon.x = targetPosition.x + (r1 * (theta + 90) * 3.1416f / 180 - dist_chain) / l2 * (pos2up_x - pos1up_x) - pos1up_x;
                chainPositon.y = targetPosition.y + (r1 * (theta + 90) * 3.1416f / 180 - dist_chain) / l2 * (pos2up_y - pos1up_y) - pos1up_y;
                chainPositon.z = targetPosition.z - 0.002f;

                chain[i].transform.position = chainPositon;
            }

            if (((r1 * (theta + 90) * 3.1416f / 180) + l2 <= dist_chain) && ((r1 * (theta + 90) * 3.1416f / 180) + l2 + r2 * (360 - theta * 2) * 3.1416f / 180 > dist_chain))
            {
                // Second arc: the angle is measured from the start of that arc and shifted by
                // 90-theta, on a circle of radius r2 centred l1 to the -x side.
                float TH2 = 180f / 3.1416f * (dist_chain - ((r1 * (theta + 90) * 3.1416f / 180) + l2)) / r2 - (90 - theta);
                chainPositon.x = targetPosition.x - l1 - (float)Math.Sin(TH2 * 3.1416f / 180f) * r2;
                chainPositon.y = targetPosition.y - (float)Math.Cos(TH2 * 3.1416f / 180f) * r2;
                chainPositon.z = targetPosition.z - 0.002f;

                chain[i].transform.position = chainPositon;
            }

            if ((chain_dist1 <= dist_chain) && (chain_length + r1 * (90 - theta) * 3.1416f / 180 > dist_chain))
            {
                // Final straight, from chain_dist1 back to the start of the first arc,
                // interpolated between the tangent points in the same way.
                chainPositon.x = targetPosition.x - (-chain_dist1 + dist_chain) / l2 * (-pos2up_x + pos1up_x) - pos2up_x;
                chainPositon.y = targetPosition.y + (-chain_dist1 + dist_chain) / l2 * (-pos2up_y + pos1up_y) + pos2up_y;
                chainPositon.z = targetPosition.z - 0.002f;

                chain[i].transform.position = chainPositon;
            }
        }

        for (int i = 1; i <= 90; i++)
        { //チェーンのローテーション
            chainPositon = chain[i].transform.position;
            // Link 90 points at link 1, which closes the loop.
            if (i < 90)
            {
                chainPositon2 = chain[i + 1].transform.position;
            }
            else
            {
                chainPositon2 = chain[1].transform.position;
            }

            // Each link's z angle is the direction from the next link to itself, in degrees; the x
            // and y angles are cleared.
            chainRotation.z = Mathf.Atan2(chainPositon.y - chainPositon2.y, chainPositon.x - chainPositon2.x) * (180 / 3.1416f);
            chainRotation.y = 0;
            chainRotation.x = 0;
            chain[i].transform.eulerAngles = chainRotation;
        }

        // Turns the second sprocket the other way from the first as chain_dist grows: the distance
        // over r2 in degrees, plus 90+theta and half a tooth angle, 360/40/2 = 4.5 degrees.
        theta2 = 180f / 3.1416f * (chain_dist1 - chain_dist) / r2 + 90f + theta + 360f / teeth2 / 2f;

        // The second sprocket turns with the chain at its own angle, theta2.
        targetRotation = sprocket2.transform.eulerAngles;
        targetRotation.z = theta2;

        sprocket2.transform.eulerAngles = targetRotation;
    }
    public void Write(string message)
    {
        // Write failures are only logged; writed_ is set once the text has gone out.
        try
        {
            serialPort_.Write(message);
            // Set only when Write returns without throwing, so a failed write is tried again on
            // later frames while this object is still near a cube.
            writed_ = true;
            Debug.LogWarning("write");
        }
        catch (Exception e)
        {
            Debug.LogWarning(e.Message);
        }
    }
}
