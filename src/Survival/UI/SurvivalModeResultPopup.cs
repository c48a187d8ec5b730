/*
 * On Open, fills two result views from the profile's last and best results for the current mode
 * type, then opens the window. The restart and main-menu handlers pass the request on to the
 * global game service.
 */
using Progress;
using UI.Base;
using UnityEngine;
using Zenject;

namespace Survival.UI
{
    public class SurvivalModeResultPopup : BaseWindow<SurvivalModeResultPopup>
    {
        [Inject] private IGameGlobal _gameGlobal;
        [Inject] private IGameProfile _gameProfile;
        [Inject] private ISurvivalMode _survivalMode;

        [SerializeField] private SurvivalModeResultView _currentResultView;
        [SerializeField] private SurvivalModeResultView _bestResultView;

        public override bool CanBeClosedByPressedBack => false;

        public override SurvivalModeResultPopup Open(params object[] args)
        {
            var type = _survivalMode.Type;
            var lastResult = _gameProfile.GetLastSurvivalResult(type);
            var bestResult = _gameProfile.GetBestSurvivalResult(type);
            // The best view is flagged as a new record when the stored best compares equal to the
            // last result under ==.
            var newRecord = bestResult == lastResult;

            _currentResultView.Show(lastResult, type, false);
            _bestResultView.Show(bestResult, type, newRecord);

            return base.Open(args);
        }

        public void OnPressedRestart()
        {
            _gameGlobal.RestartLevel();
        }

        public void OnPressedMainMenu()
        {
            _gameGlobal.GoToMainMenu();
        }
    }
}
