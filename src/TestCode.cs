/*
 * Sets an ArticulationBody's X drive target to 90 at start, then flips the target's sign on each
 * Space press.
 */
using UnityEngine;

public class TestCode : MonoBehaviour
{
    private ArticulationBody articulationBody;
    private void Awake()
    {
        articulationBody = GetComponent<ArticulationBody>();
    }

    void Start()
    {
        // ArticulationDrive is a struct, so the changed copy must be assigned back to take effect.
        ArticulationDrive drive = articulationBody.xDrive;
        drive.target = 90f;
        articulationBody.xDrive = drive;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            ArticulationDrive drive = articulationBody.xDrive;
            drive.target = -drive.target;
            articulationBody.xDrive = drive;
        }
    }
}
