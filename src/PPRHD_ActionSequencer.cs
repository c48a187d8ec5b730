/*
 * Runs a counted sequence as a coroutine. For each iteration index it dispatches the optional
 * action relay, then waits a random time between minDelay and maxDelay. After the last wait it
 * dispatches the optional completion relay.
 */
using System.Collections;
using Sigtrap.Relays;
using UnityEngine;

public class PPRHD_ActionSequencer : MonoBehaviour
{
    public int currentIterationIndex;

    public void DoActionsWithDelay(int numberOfActions, float minDelay, float maxDelay, Relay<int> actionEvent = null, Relay sequenceCompleteEvent = null)
    {
        StartCoroutine(DoActionsWithDelayCoroutine(numberOfActions, minDelay, maxDelay, actionEvent, sequenceCompleteEvent));
    }

    private IEnumerator DoActionsWithDelayCoroutine(int numberOfActions, float minDelay, float maxDelay, Relay<int> actionEvent = null, Relay sequenceCompleteEvent = null)
    {
        for (int i = 0; i < numberOfActions; i++)
        {
            currentIterationIndex = i;
            actionEvent?.Dispatch(currentIterationIndex);

            // The wait also follows the final action, so completion fires one random delay after
            // it.
            yield return new WaitForSeconds(Random.Range(minDelay, maxDelay));
        }
        sequenceCompleteEvent?.Dispatch();
    }
}
