/*
 * Sets the localization container in Awake. Start then shows text1 for up to 6.4 seconds and text2
 * for up to 3.2, and either wait can be skipped by key. Next it makes sure a loading screen exists
 * and opens it, initializes the Zenject project context, and loads build scene 1 asynchronously.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;
using Extensions;
using Localization;
using TMPro;
using UI;
public class Preloader : MonoBehaviour
{
    [SerializeField] private LoadingScreen _loadingScreenPrefab;
    [SerializeField] private LocalizationContainer _localizationContainer;
    public TextMeshProUGUI text1;
    public TextMeshProUGUI text2;

    private bool _skipRequested;

    private void Awake()
    {
        LocalizationService.SetLocalizationContainer(_localizationContainer);
    }

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(0.5f);
        // The first text stays at least 0.5 seconds and at most 6.9 seconds in total.
        yield return StartCoroutine(WaitOrSkip(6.4f));

        text1.gameObject.SetActive(false);
        text2.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.1f);
        yield return StartCoroutine(WaitOrSkip(3.2f));

        text2.gameObject.SetActive(false);

        if (LoadingScreen.Instance == null)
        {
            // Copy creates the loading screen only when no instance exists yet.
            _loadingScreenPrefab.Copy(null, true);
        }
        LoadingScreen.Instance.Open();

        yield return new WaitForSeconds(0.5f);
        // The project context is initialized before the scene load starts.
        ProjectContext.Instance.EnsureIsInitialized();
        SceneManager.LoadSceneAsync(1);
    }

    private IEnumerator WaitOrSkip(float waitTime)
    {
        float timer = 0f;
        _skipRequested = false;

        // Time.deltaTime is scaled time, so a time scale of zero would stall the wait until a
        // listed key or button is pressed.
        while (timer < waitTime)
        {
            if (Input.GetKeyDown(KeyCode.Space) ||
                Input.GetKeyDown(KeyCode.Escape) ||
                Input.GetKeyDown(KeyCode.Return) ||
                Input.GetKeyDown(KeyCode.JoystickButton0) ||
                Input.GetKeyDown(KeyCode.JoystickButton1) ||
                Input.GetKeyDown(KeyCode.JoystickButton2) ||
                Input.GetKeyDown(KeyCode.JoystickButton3))
            {
                _skipRequested = true;
                break;
            }

            timer += Time.deltaTime;
            yield return null;
        }
    }
}
