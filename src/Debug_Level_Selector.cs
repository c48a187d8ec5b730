using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

public class Debug_Level_Selector : PprhdImguiBaseWindow
{
    [Inject] private IGameGlobal _gameGlobal;
    
    private string[] _scenes;
    private void Start()
    {
        // Scenes are listed in build index order by name (the file name of the scene path), as LoadLevel takes them.
        var _no = SceneManager.sceneCountInBuildSettings;
        var _sceneNames = new string[_no];
        for (var i = 0; i < _no; i++)
        {
            var pathToScene = SceneUtility.GetScenePathByBuildIndex(i);
            _sceneNames[i] = System.IO.Path.GetFileNameWithoutExtension(pathToScene);
        }
         
        this._scenes = _sceneNames;
    }

    protected override void ShowIMGUIStuff()
    {
        base.ShowIMGUIStuff();
        var yOffset = 0; // To position each button below the previous one
        foreach (var s in _scenes)
        {
            // Buttons are 360 by 20 pixels, stacked with no gap; the fifth sits at y = 80.
            if (GUI.Button(new Rect( 0, yOffset, 360, 20), s))
            {
                _gameGlobal.LoadLevel(s, 0);
            }
 
            yOffset += 20; // Move next button down 20 pixels
        }
    }
}
