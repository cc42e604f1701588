using UnityEngine;


/// <summary>
/// Unityでカメラを操作する
/// </summary>
public class CameraScript : MonoBehaviour
{
    public float cameraRotateSpeed = 5.0f;
    private bool MouseClick;
    public Transform RotateTarget;
   

    // Start is called before the first frame update
    void Start()
    {
    }

    /// <summary>
    /// 毎フレーム呼ばれるUpdate関数
    /// </summary>
    void Update()
    {
        // The flag persists between the down and up frames, so orbiting continues while the button
        // is held.
        if (Input.GetMouseButtonDown(0))
        {
            MouseClick = true;
        }
        if (Input.GetMouseButtonUp(0))
        {
            MouseClick = false;
        }
        if (MouseClick == true)
        {
            // Only horizontal mouse motion orbits, about the target's up axis.
            transform.RotateAround(RotateTarget.position, RotateTarget.up, Input.GetAxis("Mouse X") * cameraRotateSpeed);
        }
    }
}
