/*
 * Holds seven inspector-assigned GameObject references and publishes whichever instance last ran
 * Awake as the static Instance, which stays null before any Awake.
 */
using UnityEngine;

public class AI_types_manager : MonoBehaviour {
    private static AI_types_manager _instance;

    public GameObject rower;
    public GameObject gomunkul;
    public GameObject shooter;
    public GameObject big_guy;
    public GameObject stunner;
    public GameObject chaser;
    public GameObject armored_shooter;

    public static AI_types_manager Instance => _instance;

    private void Awake() {
        _instance = this;
    }
}
