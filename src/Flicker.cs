using UnityEngine;
using System.Collections;

/// <summary>
/// Sets the target active or inactive at random intervals for as long as this component runs.
/// </summary>
public class Flicker : MonoBehaviour
{
    // ------------------------------- PARAMETERS -------------------------------
    [Header("Target Settings")]
    [Tooltip("The GameObject to enable/disable. If left blank, the script will control its own GameObject.")]
    [SerializeField] private GameObject _targetObject;

    [Header("Probability Settings")]
    [Range(0f, 1f)]
    [Tooltip("Probability (0 to 1) that the object will be ENABLED at each toggle step. Otherwise it will be DISABLED.")]
    [SerializeField] private float _probabilityToEnable = 0.5f;

    [Header("Timing Settings")]
    [Tooltip("Minimum time (in seconds) to wait before choosing the next state.")]
    [SerializeField] private float _minInterval = 1.0f;

    [Tooltip("Maximum time (in seconds) to wait before choosing the next state.")]
    [SerializeField] private float _maxInterval = 5.0f;



    // ------------------------------- MONOBEHAVIOUR -------------------------------

    private void Awake()
    {
        // If no target object has been assigned, default to the GameObject this script is attached to.
        if (_targetObject == null)
        {
            // When the target is this GameObject, turning it off calls OnDisable and stops the
            // routine, so nothing turns it back on.
            _targetObject = gameObject;
        }
    }

    private void OnEnable()
    {
        // Start toggling as soon as the script becomes active.
        StartCoroutine(ToggleRoutine());
    }

    private void OnDisable()
    {
        // Make sure we stop the coroutine when disabled to avoid repeated starts on re-enable.
        StopAllCoroutines();
    }

    // ------------------------------- COROUTINE -------------------------------

    private IEnumerator ToggleRoutine()
    {
        while (true)
        {
            // Wait a random amount of time before deciding the next state (enable or disable).
            float waitTime = Random.Range(_minInterval, _maxInterval);
            yield return new WaitForSeconds(waitTime);

            // Decide the next state based on the probability.
            if (Random.value < _probabilityToEnable)
            {
                _targetObject.SetActive(true);
            }
            else
            {
                _targetObject.SetActive(false);
            }
        }
    }
}
