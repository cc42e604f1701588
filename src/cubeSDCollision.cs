using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// On any trigger entry, logs the other object's name, sets coll to 1 and shows "1" in the label;
/// nothing resets it.
/// </summary>
public class cubeSDCollision : MonoBehaviour
{

    [SerializeField] TextMeshProUGUI CollisionDetect;

    private int coll;
    void Start()
    {
        Debug.Log("cubeSDCollision ");
    }
    void OnTriggerEnter(Collider other)
    {
        Debug.Log("Trigger内に入りました: " + other.gameObject.name);
        coll = 1;
        CollisionDetect.text = "1";
    }
}
