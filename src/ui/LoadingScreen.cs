/*
 * Full-screen loading overlay kept alive across scene loads and reachable through the static
 * Instance. Open shows it and, when given the name of a gameplay scene, plays the level title and
 * a typewriter intro story, then shows a tip; for any other argument it hides the title and story
 * at once. IsFinishedBeautifulStuff turns true when that intro has been fully typed, or straight
 * away when no intro is played, so callers can wait for it. ShowContinue swaps the loading text
 * for a hold-key prompt and reports completion, and Close hides the screen, optionally through the
 * whole-game fade panel.
 */
using System;
using Controls.UI;
using Cysharp.Threading.Tasks;
using Extensions;
using Febucci.UI;
using Installers.Base;
using Localization;
using Scenes;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI
{
	/// <summary> Загрузочный экран полностью закрывающий геймплей, который включается при загрузках других сцен </summary>
	public class LoadingScreen : BaseBehaviour, ILoadingScreen, IBindable
	{
		private readonly ReactiveProperty<bool> _isFinishedBeautifulStuff = new ReactiveProperty<bool>(false);
		public IReadOnlyReactiveProperty<bool> IsFinishedBeautifulStuff => _isFinishedBeautifulStuff;

		[Inject] private ISceneManager _sceneManager;
		[Inject] private IFadePanelWholeGame _fadePanelWholeGame;
		[Inject] private Controls.IInput _input;
		
		[SerializeField] private TMP_Text _levelName;
		[SerializeField] private TMP_Text _levelIntroStory;
		[SerializeField] private GameObject _loadingText;

		private TextAnimator_TMP _levelIntroStoryAnimator;
		private TypewriterByCharacter _levelIntroStoryTypewriter;
		private HoldKeyView _holdKeyView;
		private LoadingTipsView _tipsView;
		private DiContainer _diContainer;

		[Inject]
		private void Construct(DiContainer diContainer)
		{
			_diContainer = diContainer;
		}
		
		public static ILoadingScreen Instance {get; private set;}

		public bool IsOpened => gameObject && gameObject.activeSelf;

		private void Awake()
		{
			Instance = this;
			// Passes the component to DontDestroyOnLoad, which keeps its whole root object across
			// scene changes; Instance is cleared again in OnDestroy.
			DontDestroyOnLoad(this);
				
			this.Cache(out _holdKeyView);
			_holdKeyView.Hide();

			this.Cache(out _tipsView);
			_tipsView.Hide();

			_levelIntroStoryAnimator = _levelIntroStory.GetComponent<TextAnimator_TMP>();
			_levelIntroStoryTypewriter = _levelIntroStory.GetComponent<TypewriterByCharacter>();
			// Starts hidden: the object is active during Awake, so Close deactivates it.
			Close();
		}

		public void Open(params object[] args)
		{
			// Forces every child layout group to rebuild now so sizes are correct before the
			// screen is shown.
			foreach (var contentSizeFitter in GetComponentsInChildren<LayoutGroup>())
				LayoutRebuilder.ForceRebuildLayoutImmediate(contentSizeFitter.GetComponent<RectTransform>());
			
			// Reset on every Open, so observers wait again even if the screen was already open.
			_isFinishedBeautifulStuff.Value = false;

			if (!gameObject)
				return;
			
			// Views are reset only on the first Open; a repeated Open while visible keeps them and
			// only reruns the title logic.
			if (!IsOpened)
			{
				gameObject.Activate();
				_loadingText.Activate();
				_holdKeyView.Hide();
				_tipsView.Hide();
				_fadePanelWholeGame?.Close();	
			}

			// The level name comes from the arguments; without a scene manager the gameplay check
			// yields false and the intro is skipped.
			if (args.TryGetArgument(out string levelName) && !levelName.IsNullOrEmpty())
			{
				if (_sceneManager?.IsGameplayScene(levelName) ?? false)
				{
					OnLoadingOpened(levelName).Forget();
					return;
				}
			}
			
			_levelName.Deactivate();
			_levelIntroStory.Deactivate();
			_isFinishedBeautifulStuff.Value = true;
		}

		private async UniTask OnLoadingOpened(string levelName)
		{
			// The token is cancelled when this object is destroyed; the awaits below then throw
			// OperationCanceledException, which is caught at the end.
			var ct = this.GetCancellationTokenOnDestroy();
			try
			{

				if (ct.IsCancellationRequested)
					return;
				
				if (!_levelName || !_levelIntroStory || !_levelIntroStoryAnimator || !_levelIntroStoryTypewriter)
					return;

				var levelLocalizationKey = SceneManager.GetLocalizationKey(levelName);
				var title = _levelName.Activate();
				title.text = LocalizationService.Localized(levelLocalizationKey);
				_levelIntroStory.Activate();
				var introStoryText = LocalizationService.Localized($"{levelLocalizationKey}_intro_story");
				_levelIntroStoryAnimator.SetTextToSource("");
				_levelIntroStoryAnimator.SetText(introStoryText, true);

				// Passes true for ignoreTimeScale, so the delay runs even when time is scaled to
				// zero.
				await UniTask.WaitForSeconds(1.0f, true, cancellationToken: ct);
				if (ct.IsCancellationRequested || !_levelIntroStoryTypewriter)
					return;
				
				// Short stories type slower: up to 35 characters wait 0.2 s per normal character
				// (about 7 s for 35), longer ones 0.06 s (about 6 s for 100).
				_levelIntroStoryTypewriter.waitForNormalChars = introStoryText.Length <= 35 ? 0.2f : 0.06f;
				_levelIntroStoryTypewriter.StartShowingText(true);
				await _levelIntroStoryTypewriter.onTextShowed.ToUniTask(ct);
				
				// Raised as soon as the whole story is shown, before the extra pause for the tip.
				_isFinishedBeautifulStuff.Value = true;
				
				await UniTask.WaitForSeconds(2.2f, true, cancellationToken: ct);
				if (ct.IsCancellationRequested)
					return;
				
				// A tip is shown only if none is showing and input was injected.
				if (_tipsView && !_tipsView.isActiveAndEnabled && _input != null)
					TryShowTip();
			}
			catch (OperationCanceledException) { }
		}

		private void TryShowTip()
		{
			// The screen may have been closed during the wait.
			if (!IsOpened)
				return;

			_tipsView.ShowNewTip();
		}


		public void Close(bool useFade = false)
		{
			// Does nothing when the screen is already hidden.
			if(!IsOpened)
				return;
			// With a fade, DoClose is handed to the fade panel as its callback instead of running
			// here.
			if(useFade)
				_fadePanelWholeGame.FadeInOut(DoClose, durationIn: 0.5f, durationOut: 3f);
			else
				DoClose();
			return;

			void DoClose()
			{
				if(gameObject)
					gameObject.Deactivate();
				if(_holdKeyView)
					_holdKeyView.Hide();
			}
		}

		public void ShowContinue(Action onComplete, bool closeOnComplete = false)
		{
			_loadingText.Deactivate();
			// Without a hold-key view, completion runs at once.
			if (!_holdKeyView)
			{
				OnHoldKeyEnded();
				return;
			}
			_holdKeyView.Show(OnHoldKeyEnded);
			return;

			void OnHoldKeyEnded()
			{
				// onComplete runs before the optional Close.
				onComplete?.Invoke();
				if (closeOnComplete)
					Close();
			}
		}

		public void TryInject(DiContainer container)
		{
			// Skips objects already injected, since Construct stores the container.
			if (_diContainer != null)
				return;
			
			container.InjectGameObject(gameObject);
		}

		private void OnDestroy()
		{
			Instance = null;
		}
	}
}
