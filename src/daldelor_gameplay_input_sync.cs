/*
 * On Start, records every Player-tagged object, keeps the first as player, and finds the pause
 * window and calls SetUpWindow on it.
 */
using UnityEngine;

public class daldelor_gameplay_input_sync : MonoBehaviour
{
    
    public GameObject[] player_list;
    public GameObject player;
    public bool additional_daldelor_input = false;
    PPRHD_UI_PauseGameWindow _pprhdUIPauseWindow;

    void Start()
    {
        
        player_list = GameObject.FindGameObjectsWithTag("Player");
        // Needs at least one active Player-tagged object; with none, indexing the empty array
        // throws.
        player = player_list[0];

        _pprhdUIPauseWindow = FindObjectOfType<PPRHD_UI_PauseGameWindow>();
        _pprhdUIPauseWindow.SetUpWindow();
    }
    

    void Update()
    {
        Input.GetKeyDown(KeyCode.Escape);

        Input.GetKeyDown(KeyCode.F1);
    }
}
