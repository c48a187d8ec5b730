/*
 * Plays a video clip as a full window. It routes the clip's sound through an AudioSource and
 * pauses or stops the music, mutes game sounds and shows subtitles. It also moves itself, and the
 * subtitles if they share its parent, to the top of the sibling order. Holding the skip key and
 * reaching the end of the clip both go through Stop. Stop fades the whole screen and runs Close at
 * the midpoint of that fade. Close puts the sibling order back, stops the video and restores the
 * mute state. Then it either calls Victory for an end-of-level cinematic or resumes the music.
 */
using Controls;
using Controls.UI;
using DG.Tweening;
using DALDELOR.Scripts;
using StateMachine.States;
using System;
using UI.Base;
using UnityEngine;
using UnityEngine.Video;
using Zenject;
using UnityTimer;
using Timer = UnityTimer.Timer;

namespace UI
{
	public class CinematicUI : BaseWindow<CinematicUI>
	{
		[Inject] private IInput _input;
		[Inject] private IGameSounds _gameSounds;
		[Inject] private Video.Subtitles _subtitles;
		[Inject] private FadePanelWholeGame _fadePanelWholeGame;
		[Inject] private Options.IGameOptions _gameOptions;

		private AudioSource _audioSource;
		private VideoPlayer _videoPlayer;
		private int _siblingIndex = -1;
		private int _subtitlesSiblingIndex = -1;

		/// <summary>
		/// Unity's overloaded bool test treats a destroyed component as false, so a stale reference
		/// is looked up again as well as a missing one.
		/// </summary>
		public VideoPlayer VideoPlayer =>
			!_videoPlayer
				? _videoPlayer = GetComponent<VideoPlayer>()
				: _videoPlayer;

		public override bool CanBeClosedByPressedBack => false;
		public override Type StateToRun => typeof(CinematicState);
		public bool IsLevelEnd { get; private set; }

		protected override void Construct()
		{
			base.Construct();

			GetComponentInChildren<HoldKeyView>(true)
				.SetOnComplete(Stop);

			// Both ways of ending the video call Stop, so every exit gets the fade, not just an
			// abrupt Close.
			VideoPlayer.loopPointReached += _ => { Stop(); };
		}

		public void PlayCinematic(
			AudioSource audioSource,
			VideoClip video,
			bool endLevel = false)
		{
			// Runs first because it fills _audioSource from the children when that field is empty.
			// The volume is set only on that child source, so a source passed by the caller keeps
			// its own volume. Example: CinematicVolume 80 and MasterVolume 50 give 0.8 × 0.5 =
			// 0.4.
			SetAudioSourceVolume(true);

			AudioSource tmp = null;

			if (audioSource)
			{
				tmp = audioSource;
			}
			else
			{
				tmp = _audioSource;
			}

			if (video && PPRHD_Game.Instance)
			{
				// Lore is unlocked by the clip's asset name. A name not listed here unlocks
				// nothing and still plays.
				switch (video.name)
				{
					case "PPRHD_Cinem_Intro":
						PPRHD_Game.Instance.UnlockLore("lore_node_cinematic_PPRHD_Cinem_Intro");
						break;

					case "PPRHD_Cinem_Final":
						PPRHD_Game.Instance.UnlockLore("lore_node_cinematic_PPRHD_Cinem_Final");
						break;

					case "PPRHD_Cinem_Interlude_3":
						PPRHD_Game.Instance.UnlockLore("lore_node_cinematic_PPRHD_Cinem_Interlude_3");
						break;

					case "PPRHD_Cinem_Interlude_5":
						PPRHD_Game.Instance.UnlockLore("lore_node_cinematic_PPRHD_Cinem_Interlude_5");
						break;

					case "PPRHD_Cinem_lvl_5_logs_lore":
						PPRHD_Game.Instance.UnlockLore("lore_node_cinematic_PPRHD_Cinem_lvl_5_logs_lore");
						break;

					case "PPRHD_Cinem_lvl_6_start":
						PPRHD_Game.Instance.UnlockLore("lore_node_cinematic_PPRHD_Cinem_lvl_6_start");
						break;

					case "PPRHD_Release_Credits":
						PPRHD_Game.Instance.UnlockLore("lore_node_cinematic_PPRHD_Release_Credits");
						break;
				}
			}

			VideoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
			VideoPlayer.SetTargetAudioSource(0, tmp);
			VideoPlayer.clip = video;

			// Kept so that Close, which may run much later after the fade, knows whether to call
			// Victory or resume the music.
			IsLevelEnd = endLevel;

			if (endLevel)
			{
				_gameSounds.StopAll();
				GameMusic.Instance.Stop();
			}
			else
			{
				GameMusic.Instance.Pause();
			}

			_gameSounds.Mute(true);
			VideoPlayer.Play();
			_subtitles.Show(VideoPlayer);

			// Only the first open saves the sibling indices. If a second clip played while the
			// window was open, the saved positions would otherwise be overwritten with the top
			// slot.
			if (!IsOpened)
			{
				BringToFront();
			}

			base.Open();
		}

		private void BringToFront()
		{
			_siblingIndex = transform.GetSiblingIndex();
			transform.SetAsLastSibling();

			// Sibling indices only mean something within one parent, so the subtitles are moved
			// only when they sit beside this window.
			if (_subtitles && _subtitles.transform.parent == transform.parent)
			{
				_subtitlesSiblingIndex = _subtitles.transform.GetSiblingIndex();
				_subtitles.transform.SetAsLastSibling();
			}
		}

		private void RestoreSiblingOrder()
		{
			if (_subtitlesSiblingIndex >= 0
				&& _subtitles
				&& _subtitles.transform.parent == transform.parent)
			{
				_subtitles.transform.SetSiblingIndex(_subtitlesSiblingIndex);
			}

			if (_siblingIndex >= 0)
			{
				transform.SetSiblingIndex(_siblingIndex);
			}

			// Setting both to -1 marks that nothing is saved, so a second Close leaves the
			// hierarchy alone.
			_siblingIndex = -1;
			_subtitlesSiblingIndex = -1;
		}

		private void SetAudioSourceVolume(bool forCinematic)
		{
			if (_audioSource is null)
			{
				_audioSource = GetComponentInChildren<AudioSource>(true);
			}

			var volume = forCinematic ? _gameOptions.CinematicVolume / 100f : 1f;

			volume *= _gameOptions.MasterVolume / 100f;

			_audioSource.volume = volume;
		}

		public override void Close()
		{
			base.Close();
			RestoreSiblingOrder();

			VideoPlayer.Stop();
			VideoPlayer.clip = null;
			_gameSounds.RestorePreviousMuteState();

			if (IsLevelEnd)
			{
				// The input is disabled 0.05 s later in real time, so timeScale does not delay it,
				// and the timer is tied to this component's lifetime.
				Timer.Register(0.05f, () => { _input.DisableInput(); }, useRealTime: true, autoDestroyOwner: this);

				PPRHD_Game.Instance.Victory();
			}
			else
			{
				GameMusic.Instance.Resume();
			}
		}

		public void Stop()
		{
			// Fades in over 0.2 s, runs Close while the screen is covered, then fades out over 3
			// s.
			_fadePanelWholeGame.FadeInOut(() => { Close(); }, null, 0.2f, 3f);
		}
	}
}
