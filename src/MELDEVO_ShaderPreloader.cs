/*
 * Shows MaterialCycler progress as a percentage every frame and, once the cycle completes, loads
 * the scene at the next build index.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MELDEVO_ShaderPreloader : MonoBehaviour {

    [SerializeField] private TextMeshProUGUI _progress;
    [SerializeField] private MaterialCycler _materialCycler;
    private void Start() {
    }

    private void Update() {
        _progress.SetText(_materialCycler.Progress.ToString("P"));
        
        if (_materialCycler.CycleComplete) {
            _progress.SetText("100%");
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
        }
    }
}
