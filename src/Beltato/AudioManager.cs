/*
 * Plays the game's sound effects and background music through the Albeza sound layers from one
 * lazily created component that survives scene loads. Most effect methods load their clip from
 * Resources on the first call, cache it in a field, and play it once as a 2D sound on the HUD_FX
 * layer. A few effect methods keep the returned SoundNode or a short timer so that repeats which
 * overlap are dropped or restarted. Three continuous sounds share one volume tween on GAMEPLAY_FX,
 * and StopContinuousSound fades that whole layer; the next continuous sound restores the layer's
 * saved volume. Background music is picked by a strategy key, and in one overload also by mode and
 * level. It plays on the AMBIENCE layer, and every fade of that layer goes through
 * _tweenNoduleVolume.
 */
using UnityEngine;
using Albeza;

namespace Beltato
{
	public class AudioManager : MonoBehaviour, IAudioManager
	{
		/// <summary>
		/// Target AMBIENCE layer volume for background fade-ins. TurnDownBackgroundVolume fades to
		/// a quarter of it, so 1.0 becomes 0.25. Being a public field, Unity serializes it and lets
		/// it be set per instance.
		/// </summary>
		public float _BGVolume = 1.0f;
		/// <summary>
		/// Node volume passed to most effect plays and the end value of the continuous-sound
		/// fade-ins. Background clips are also started with this node volume, and their loudness is
		/// then shaped by the AMBIENCE layer tween.
		/// </summary>
		public float _SFXVolume = 0.4f;

		/// <summary>
		/// These fields hold nodes returned by Play2DSound for sounds that must later be cancelled,
		/// faded or checked for still playing. Some of them are reset to null by an
		/// onFinishedPlaying handler, and that reset lets the next call play again.
		/// </summary>
		private SoundNode _logoSoundNode;
		private SoundNode _hubSoundNode;
		private SoundNode _gameBGSoundNode;
		private SoundNode _tapMenuItemSoundNode;
		private SoundNode _tapMenuItemCloseSoundNode;
		private SoundNode _scalingPinchSoundNode;
		private SoundNode _scalingSpreadSoundNode;
		private SoundNode _fastScrollSoundNode;
		private SoundNode _swipeLeftSoundNode;
		private SoundNode _pressSoundNode;
		private SoundNode _incorrectSoundNode;
		private SoundNode _selectSoundNode;
		private SoundNode _graphMovementSoundNode;
		private SoundNode _graphShowSoundNode;
		private SoundNode _formRotateSoundNode;
		/// <summary>
		/// Clip cache. Each field stays null until its Play method first loads it from Resources
		/// and is reused after that. Resources.Load returns null for a missing path, so that method
		/// then tries to load it again on the next call.
		/// </summary>
		private AudioClip _hubAudioClip = null;
		private AudioClip _gameBGAudioClip1 = null;
		private AudioClip _gameBGAudioClip2 = null;
		private AudioClip _tapObjectAudioClip = null;
		private AudioClip _tapButtonAudioClip = null;
		private AudioClip _gameSelectAudioClip = null;
		private AudioClip _tapMenuItemAudioClip = null;
		private AudioClip _tapMenuItemCloseAudioClip = null;
		private AudioClip _completedLevelAudioClip = null;
		private AudioClip _dragDropAudioClip = null;
		private AudioClip _scrollAudioClip = null;
		private AudioClip _fastScrollAudioClip = null;
		private AudioClip _pinchFastAudioClip = null;
		private AudioClip _pinchAudioClip = null;
		private AudioClip _sandboxChangeAudioClip = null;
		private AudioClip _spreadAudioClip = null;
		private AudioClip _swipeRightAudioClip = null;
		private AudioClip _zoomInAudioClip = null;
		private AudioClip _zoomOutAudioClip = null;
		private AudioClip _popSoundAudioClip = null;
		private AudioClip _incorretAudioClip = null;
		private AudioClip _alertAudioClip = null;
		private AudioClip _hintAudioClip = null;
		private AudioClip _saveAudioClip = null;
		private AudioClip _graphMovementAudioClip = null;
		private AudioClip _graphShowAudioClip = null;
		private AudioClip _miscSelectionAudioClip = null;
		private AudioClip _hubRotateAudioClip = null;
		private AudioClip _formRotateAudioClip = null;
		private AudioClip _openTileAudioClip = null;
		private AudioClip _closeTileAudioClip = null;
		private AudioClip _tocOpenAudioClip = null;
		private AudioClip _tocCloseAudioClip = null;
		private AudioClip _waitLogoAudioClip = null;
		private AudioClip _levelBeginAudioClip = null;
		private AudioClip _pickUpObjectAudioClip = null;
		private AudioClip _shrinkingObjectAudioClip = null;
		private AudioClip _groupSelectAudioClip = null;
		private AudioClip _groupDeSelectAudioClip = null;
		private AudioClip _ascentMarketAudioClip = null;
		private AudioClip _descentMarketAudioClip = null;
		private AudioClip _dropOnAxisAudioClip = null;
		private AudioClip _legoAppearAudioClip = null;
		private AudioClip _legoDisappearAudioClip = null;
		/// <summary>
		/// Together with the mode and level below, this records the last background request, and
		/// PlayBackground compares against it to decide whether to reload clips.
		/// </summary>
		private string _lastBackgroundMusicPlayed;
		private ModeType _lastBackgroundMusicPlayedMode;
		private int _lastBackgroundMusicPlayedLevel;
		/// <summary>
		/// Mirrors only the last MuteAllSounds or UnmuteAllSounds call. It is never read back from
		/// AudioListener.
		/// </summary>
		private bool _isMuted = false;
		/// <summary>
		/// The one tween that drives the AMBIENCE layer volume. Every background fade cancels it
		/// first, so two fades never write the layer at once and the last call wins.
		/// </summary>
		private TweenNode _tweenNoduleVolume;
		/// <summary>
		/// Non-null for 0.2 s after a scroll sound starts. While it is set, PlayScroll does
		/// nothing.
		/// </summary>
		private TimerNode _scrollAudioRepeatTimer;
		/// <summary>
		/// Shared by PlayOpenTile and PlayCloseTile. A close requested within 0.04 s of an open is
		/// dropped, and so is an open requested within 0.04 s of a close.
		/// </summary>
		private TimerNode _openCloseTileAudioRepeatTimer;

		private static AudioManager _instance;

		/// <summary>
		/// Shared by the three continuous-sound methods and StopContinuousSound. Each of them
		/// cancels it before starting its own tween, so only one fade writes a volume at a time.
		/// </summary>
		private TweenNode _continuousSoundVolumeTween;
		/// <summary>
		/// GAMEPLAY_FX layer volume saved by the first StopContinuousSound of a fade-out. It stays
		/// null when there is nothing to restore.
		/// </summary>
		private float? _continuousSoundLayerVolume;

		/// <summary>
		/// Lazy singleton. The first access creates a GameObject that carries this component.
		/// Because Unity's == null is also true for destroyed objects, a destroyed instance gets
		/// recreated. No other code in this class sets _instance, so a component added to a scene
		/// by hand is not the one returned here.
		/// </summary>
		public static AudioManager instance
		{
			get
			{
				if (_instance == null)
				{
					GameObject go = new GameObject("AudioManager", typeof(AudioManager));
					_instance = go.GetComponent<AudioManager>();
					// Unity applies DontDestroyOnLoad to the component's root GameObject, so the
					// cached clips and nodes survive scene changes.
					DontDestroyOnLoad(_instance);
				}

				return _instance;
			}
		}

		/// <summary>
		/// This is the pattern most effect methods below follow. The clip is loaded once, then
		/// played without looping, and the node is discarded, so rapid calls stack overlapping
		/// copies of the sound.
		/// </summary>
		public void PlayHubRotate()
		{
			if( _hubRotateAudioClip == null)
			{
				_hubRotateAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_ui_rotate_b");
			}
			Albeza.Sound.Play2DSound(_hubRotateAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
		}

		public void PlayTOCOpen()
		{
			if( _tocOpenAudioClip == null)
			{
				_tocOpenAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_maximize_toc");
			}
			Albeza.Sound.Play2DSound(_tocOpenAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
		}

		public void PlayTOCClose()
		{
			if( _tocCloseAudioClip == null)
			{
				_tocCloseAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_minimize_toc");
			}
			Albeza.Sound.Play2DSound(_tocCloseAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
		}

		public void PlayGameSelect()
		{
			if( _gameSelectAudioClip == null)
			{
				_gameSelectAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_object_selection");
			}
			// Passes a fixed node volume of 8.0 instead of _SFXVolume, so changing _SFXVolume does
			// not affect this sound.
			Albeza.Sound.Play2DSound(_gameSelectAudioClip, false, 8.0f, SoundLayerType.HUD_FX);
		}

		public void PlayButton()
		{
			if( _tapButtonAudioClip == null)
			{
				_tapButtonAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_button_new");
			}
			Albeza.Sound.Play2DSound(_tapButtonAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
		}

		public void PlayMenuItem()
		{
			if( _tapMenuItemAudioClip == null)
			{
				_tapMenuItemAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_button_1");
			}
			Albeza.Sound.Play2DSound(_tapMenuItemAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
		}

		public void PlayMenuItemClose()
		{
			if(_tapMenuItemCloseAudioClip == null)
			{
				_tapMenuItemCloseAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_button_1");
			}
			Albeza.Sound.Play2DSound(_tapMenuItemCloseAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
		}

		public void PlayWaitLogo()
		{
			if (_waitLogoAudioClip == null)
			{
				_waitLogoAudioClip = (AudioClip) Resources.Load("Audio/sfx/sfx_logo_wait");
			}

			Albeza.Sound.Play2DSound(_waitLogoAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
		}

		/// <summary>
		/// Plays only when no form-rotate sound is tracked. The onFinishedPlaying handler clears
		/// the field, so calls made while the sound is playing are ignored rather than stacked.
		/// </summary>
		public void PlayFormRotate()
		{
			if ( _formRotateAudioClip == null)
			{
				_formRotateAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_rotate_form");
			}
			if(_formRotateSoundNode == null)
			{
				_formRotateSoundNode = Albeza.Sound.Play2DSound(_formRotateAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
				_formRotateSoundNode.onFinishedPlaying += () =>
				{
					_formRotateSoundNode = null;
				};
			}
		}

		/// <summary>
		/// Shares the _zoomOutAudioClip cache with PlayZoomOut, so whichever of the two runs first
		/// loads the clip for both.
		/// </summary>
		public void PlayShowGraph()
		{
			if(_zoomOutAudioClip == null)
			{
				_zoomOutAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_zoom_out");
			}
			Albeza.Sound.Play2DSound(_zoomOutAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
		}

		/// <summary>
		/// Throttles scroll sounds to at most one per 0.2 s window. For example, calls at 0, 0.1
		/// and 0.25 s play at 0 and 0.25 only, because the call at 0.1 finds the timer still set.
		/// </summary>
		public void PlayScroll()
		{
			if(_scrollAudioClip == null)
			{
				_scrollAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_scroll_time");
			}
			if (_scrollAudioRepeatTimer == null)
			{
				Albeza.Sound.Play2DSound(_scrollAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);

				// The timer callback clears the field, which reopens the window. Without it,
				// PlayScroll would play only once.
				_scrollAudioRepeatTimer = Timer.WaitSeconds(0.2f, () =>
				{
					_scrollAudioRepeatTimer = null;
				});
			}
		}

		public void PlayFastPinch()
		{
			if(_pinchFastAudioClip == null)
			{
				_pinchFastAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_scaling_in");
			}
			Albeza.Sound.Play2DSound(_pinchFastAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
		}

		public void PlaySandboxChange()
		{
			if(_sandboxChangeAudioClip == null)
			{
				_sandboxChangeAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_press_hold_sandbox");
			}
			Albeza.Sound.Play2DSound(_sandboxChangeAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
		}

		public void PlaySwipe()
		{
			if( _swipeRightAudioClip == null)
			{
				_swipeRightAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_enter_choice_screen");
			}
			Albeza.Sound.Play2DSound(_swipeRightAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
		}

		public void PlaySwipeLow()
		{
			if( _swipeRightAudioClip == null)
			{
				_swipeRightAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_enter_choice_screen");
			}
			Albeza.Sound.Play2DSound(_swipeRightAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
		}

		public void PlayZoomIn()
		{
			if (_zoomInAudioClip == null)
			{
				_zoomInAudioClip = (AudioClip) Resources.Load("Audio/sfx/sfx_zoom_in");
			}

			Albeza.Sound.Play2DSound(_zoomInAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
		}

		public void PlayZoomOut()
		{
			if (_zoomOutAudioClip == null)
			{
				_zoomOutAudioClip = (AudioClip) Resources.Load("Audio/sfx/sfx_zoom_out");
			}

			Albeza.Sound.Play2DSound(_zoomOutAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
		}

		/// <summary>
		/// Uses the same throttle as PlayScroll with a 0.04 s window that it shares with
		/// PlayCloseTile. For example, an open at 0 s followed by a close at 0.02 s plays only the
		/// open sound.
		/// </summary>
		public void PlayOpenTile()
		{
			if (_openTileAudioClip == null)
			{
				_openTileAudioClip = (AudioClip) Resources.Load("Audio/sfx/sfx_tiles_appear");
			}

			if (_openCloseTileAudioRepeatTimer == null)
			{
				Albeza.Sound.Play2DSound(_openTileAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);

				_openCloseTileAudioRepeatTimer = Timer.WaitSeconds(0.04f, () =>
				{
					_openCloseTileAudioRepeatTimer = null;
				});
			}
		}

		public void PlayCloseTile()
		{
			if(_closeTileAudioClip == null)
			{
				_closeTileAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_tiles_disappear");
			}

			if (_openCloseTileAudioRepeatTimer == null)
			{
				Albeza.Sound.Play2DSound(_closeTileAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);

				_openCloseTileAudioRepeatTimer = Timer.WaitSeconds(0.04f, () =>
				{
					_openCloseTileAudioRepeatTimer = null;
				});
			}
		}

		public void PlayTap()
		{
			if(_tapObjectAudioClip == null)
			{
				_tapObjectAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_tap_asset_1");
			}
			Albeza.Sound.Play2DSound(_tapObjectAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
		}

		public void PlaySaveCorrect()
		{
			if(_saveAudioClip == null)
			{
				_saveAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_tap_menu_icon");
			}
			Albeza.Sound.Play2DSound(_saveAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
		}

		/// <summary>
		/// Always plays, even over a sound already tracked in _incorrectSoundNode, and then
		/// replaces the tracked node with its own.
		/// </summary>
		public void PlayIncorrectMove()
		{
			if(_incorretAudioClip == null)
			{
				_incorretAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_notification_error_2");
			}
			_incorrectSoundNode = Albeza.Sound.Play2DSound(_incorretAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
			_incorrectSoundNode.onFinishedPlaying += () =>
			{
				_incorrectSoundNode = null;
			};
		}

		/// <summary>
		/// Unlike PlayIncorrectMove, this stays silent while any node is tracked in
		/// _incorrectSoundNode. The incorrect, alert and hint sounds all set that field, so an
		/// error message never overlaps any of them.
		/// </summary>
		public void PlayErrorMessage()
		{
			if(_incorretAudioClip == null)
			{
				_incorretAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_notification_error_2");
			}

			if(_incorrectSoundNode == null)
			{
				_incorrectSoundNode = Albeza.Sound.Play2DSound(_incorretAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
				_incorrectSoundNode.onFinishedPlaying += () =>
				{
					_incorrectSoundNode = null;
				};
			}
		}

		/// <summary>
		/// Alert and hint, in the method below, store their node in _incorrectSoundNode.
		/// PlayErrorMessage therefore also stays quiet while either of them is playing.
		/// </summary>
		public void PlayAlertMessage()
		{
			if (_alertAudioClip == null)
			{
				_alertAudioClip = (AudioClip) Resources.Load("Audio/sfx/sfx_notification_alert");
			}

			_incorrectSoundNode = Albeza.Sound.Play2DSound(_alertAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
			_incorrectSoundNode.onFinishedPlaying += () =>
			{
				_incorrectSoundNode = null;
			};
		}

		public void PlayHint()
		{
			if (_hintAudioClip == null)
			{
				_hintAudioClip = (AudioClip) Resources.Load("Audio/sfx/sfx_notification");
			}

			_incorrectSoundNode = Albeza.Sound.Play2DSound(_hintAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
			_incorrectSoundNode.onFinishedPlaying += () =>
			{
				_incorrectSoundNode = null;
			};
		}

		/// <summary>
		/// Cancels the previous select node before starting a new one, so rapid calls restart the
		/// sound instead of layering it.
		/// </summary>
		public void PlayCorrect()
		{
			if(_miscSelectionAudioClip == null)
			{
				_miscSelectionAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_misc_select_1");
			}
			if(_selectSoundNode != null)
			{
				_selectSoundNode.Cancel();
			}
			_selectSoundNode = Albeza.Sound.Play2DSound(_miscSelectionAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
		}

		public void PlayLevelBegin()
		{
			if(_levelBeginAudioClip == null)
			{
				_levelBeginAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_Play_game");
			}
			Albeza.Sound.Play2DSound(_levelBeginAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
		}

		public void PlayCompletedLevel()
		{
			if(_completedLevelAudioClip == null)
			{
				_completedLevelAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_level_complete");
			}
			Albeza.Sound.Play2DSound(_completedLevelAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
		}

		public void PlayPop()
		{
			if(_popSoundAudioClip == null)
			{
				_popSoundAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_escape_card");
			}
			Albeza.Sound.Play2DSound(_popSoundAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
		}

		public void PlayDragDrop()
		{
			if(_dragDropAudioClip == null)
			{
				_dragDropAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_putdown_object");
			}
			Albeza.Sound.Play2DSound(_dragDropAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);		}

		public void PlayLegoAppear()
		{
			if (_legoAppearAudioClip == null)
			{
				_legoAppearAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_lego_appear");
			}

			Albeza.Sound.Play2DSound(_legoAppearAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
		}

		public void PlayLegoDisappear()
		{
			if (_legoDisappearAudioClip == null)
			{
				_legoDisappearAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_lego_disappear");
			}

			Albeza.Sound.Play2DSound(_legoDisappearAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
		}

		/// <summary>
		/// The node starts at volume 0 on GAMEPLAY_FX and then fades linearly to _SFXVolume over 2
		/// s. Only the earlier node of this same kind is cancelled. A pinch or spread sound that is
		/// already playing keeps going at whatever volume its cancelled tween had reached.
		/// </summary>
		public void PlayGraphMovementContinuousSound()
		{
			if(_graphMovementAudioClip == null)
			{
				_graphMovementAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_scaling_out");
			}
			if(_graphMovementSoundNode != null)
			{
				_graphMovementSoundNode.Cancel();
			}
			_graphMovementSoundNode = Albeza.Sound.Play2DSound(_graphMovementAudioClip, false, 0.0f, SoundLayerType.GAMEPLAY_FX);
			// Must run before the fade-in. After StopContinuousSound has faded the layer to 0, the
			// new node would stay inaudible without it. For example, with the layer at 0.8, Stop
			// saves 0.8 and fades the layer to 0. This call sets the layer back to 0.8 at once,
			// and the node then fades from 0 to 0.4.
			RestoreContinuousSoundLayerVolume();
			if (_continuousSoundVolumeTween != null)
			{
				_continuousSoundVolumeTween.Cancel();
			}
			// Cancelling first stops a running layer fade-out or an older node fade-in from
			// writing over this one.
			_continuousSoundVolumeTween = Albeza.Tween.FloatTo(0.0f, _SFXVolume, 2.0f, EaseType.LINEAR, (float p_value) =>
			{
				 _graphMovementSoundNode.volume = p_value;
			});
		}

		/// <summary>
		/// Same sequence as PlayGraphMovementContinuousSound, with its own node and the scaling-in
		/// clip.
		/// </summary>
		public void PlayScalingPinchContinuousSound()
		{
			if(_pinchAudioClip == null)
			{
				_pinchAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_scaling_in");
			}

			if(_scalingPinchSoundNode != null)
			{
				_scalingPinchSoundNode.Cancel();
			}

			_scalingPinchSoundNode = Albeza.Sound.Play2DSound(_pinchAudioClip, false, 0.0f, SoundLayerType.GAMEPLAY_FX);
			RestoreContinuousSoundLayerVolume();

			if (_continuousSoundVolumeTween != null)
			{
				_continuousSoundVolumeTween.Cancel();
			}

			_continuousSoundVolumeTween = Albeza.Tween.FloatTo(0.0f, _SFXVolume, 2.0f, EaseType.LINEAR, (float p_value) =>
			{
				_scalingPinchSoundNode.volume = p_value;
			});
		}

		/// <summary>
		/// Same sequence again, with its own node and clip field. It loads the same resource path
		/// as the graph-movement sound.
		/// </summary>
		public void PlayScalingSpreadContinuousSound()
		{
			if(_spreadAudioClip == null)
			{
				_spreadAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_scaling_out");
			}
			if(_scalingSpreadSoundNode != null)
			{
				_scalingSpreadSoundNode.Cancel();
			}
			_scalingSpreadSoundNode = Albeza.Sound.Play2DSound(_spreadAudioClip, false, 0.0f, SoundLayerType.GAMEPLAY_FX);
			RestoreContinuousSoundLayerVolume();
			if (_continuousSoundVolumeTween != null)
			{
				_continuousSoundVolumeTween.Cancel();
			}
			_continuousSoundVolumeTween = Albeza.Tween.FloatTo(0.0f, _SFXVolume, 2.0f, EaseType.LINEAR, (float p_value) =>
			{
				_scalingSpreadSoundNode.volume = p_value;
			});
		}

		/// <summary>
		/// Fades the whole GAMEPLAY_FX layer, not a single node, from its current volume to 0 over
		/// 2 s. Nodes keep playing, muted by the layer. The fade-in methods restore the layer
		/// volume this fade started from, then fade their own node in.
		/// </summary>
		public void StopContinuousSound()
		{
			// This may cancel a node fade-in that is still running. The node is left at the volume
			// it had reached, and the layer fade below then silences it.
			if(_continuousSoundVolumeTween != null)
			{
				_continuousSoundVolumeTween.Cancel();
			}
			// The volume is saved only when nothing is already saved. If Stop is called twice, the
			// second call sees 0.8 already kept and does not overwrite it with a partly faded
			// value such as 0.3.
			if (!_continuousSoundLayerVolume.HasValue)
			{
				_continuousSoundLayerVolume = Albeza.Sound.GetLayerVolume(SoundLayerType.GAMEPLAY_FX);
			}
			_continuousSoundVolumeTween = Albeza.Tween.FloatTo(Albeza.Sound.GetLayerVolume(SoundLayerType.GAMEPLAY_FX), 0.0f, 2.0f, EaseType.LINEAR, (float p_value) =>
			{
				Albeza.Sound.SetLayerVolume(SoundLayerType.GAMEPLAY_FX, p_value);
			});
		}

		/// <summary>
		/// One-shot restore. Clearing the saved value makes later restores do nothing and lets the
		/// next StopContinuousSound capture the layer volume afresh.
		/// </summary>
		private void RestoreContinuousSoundLayerVolume()
		{
			if (_continuousSoundLayerVolume.HasValue)
			{
				Albeza.Sound.SetLayerVolume(SoundLayerType.GAMEPLAY_FX, _continuousSoundLayerVolume.Value);
				_continuousSoundLayerVolume = null;
			}
		}

		public void PlayPickUpObject()
		{
			if(_pickUpObjectAudioClip == null)
			{
				_pickUpObjectAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_pickup_object");
			}
			Albeza.Sound.Play2DSound(_pickUpObjectAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
		}

		public void PlayShrinkingObject()
		{
			if(_shrinkingObjectAudioClip == null)
			{
				_shrinkingObjectAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_shrinking_object");
			}
			Albeza.Sound.Play2DSound(_shrinkingObjectAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
		}

		public void PlayGroupSelect()
		{
			if(_groupSelectAudioClip == null)
			{
				_groupSelectAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_object_selection_slider");
			}
			Albeza.Sound.Play2DSound(_groupSelectAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
		}

		public void PlayGroupDeSelect()
		{
			if(_groupDeSelectAudioClip == null)
			{
				_groupDeSelectAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_object_deselection");
			}
			Albeza.Sound.Play2DSound(_groupDeSelectAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
		}

		public void PlayAscenMarket()
		{
			if(_ascentMarketAudioClip == null)
			{
				_ascentMarketAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_ascent");
			}
			Albeza.Sound.Play2DSound(_ascentMarketAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);	}

		public void PlayDescenMarket()
		{
			if(_descentMarketAudioClip == null)
			{
				_descentMarketAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_descent");
			}
			Albeza.Sound.Play2DSound(_descentMarketAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
		}

		public void PlayDropObjectOnAxis()
		{
			if(_dropOnAxisAudioClip == null)
			{
				_dropOnAxisAudioClip = (AudioClip)Resources.Load("Audio/sfx/sfx_pickup_axis");
			}

			Albeza.Sound.Play2DSound(_dropOnAxisAudioClip, false, _SFXVolume, SoundLayerType.HUD_FX);
		}

		/// <summary>
		/// Reloads the clip when none is loaded, when a reload is forced, or when the key differs
		/// from the last one. A key that matches no case keeps the clip loaded before and plays it
		/// again. Whether or not anything was reloaded, the old node is cancelled and the looping
		/// clip restarts, so p_startFromBeginning only forces the reload.
		/// </summary>
		public void PlayBackground(string p_strategy, bool p_startFromBeginning)
		{
			AlbezaDebug.Log(DebugTagType.AUDIO_MANAGER, "PlayBackground: " + p_strategy + " | " + p_startFromBeginning);

			if (_gameBGAudioClip1 == null || p_startFromBeginning || _lastBackgroundMusicPlayed != p_strategy)
			{
				switch (p_strategy)
				{
					case "login":
						_gameBGAudioClip1 = (AudioClip)Resources.Load("Audio/bg/bg_login");
						break;
					case "hub":
						string hubPath = "Audio/bg/bg_pairs_simulate";
						_gameBGAudioClip1 = (AudioClip) Resources.Load(hubPath);
						break;
					case "explorer":
						_gameBGAudioClip1 = (AudioClip) Resources.Load("Audio/bg/bg_adhoc_apply");
						break;
					case "adHoc":
						_gameBGAudioClip1 = (AudioClip) Resources.Load("Audio/bg/bg_adhoc_apply");
						break;
				}

				if (_gameBGSoundNode != null)
				{
					_gameBGSoundNode.Cancel();
				}

				_lastBackgroundMusicPlayed = p_strategy;
				// Clears mode and level, so a later call to the four-argument overload always
				// finds its comparison changed and reloads.
				_lastBackgroundMusicPlayedMode = ModeType.NONE;
				_lastBackgroundMusicPlayedLevel = 0;
			}

			if (_gameBGAudioClip1 != null)
			{
				if (_tweenNoduleVolume != null)
				{
					_tweenNoduleVolume.Cancel();
				}

				// Starts from the current layer volume rather than 0, so a fade that was
				// interrupted continues without a jump. It reaches _BGVolume after 0.55 s with
				// cubic-out easing.
				float startVolume = Albeza.Sound.GetLayerVolume(SoundLayerType.AMBIENCE);

				if (_gameBGSoundNode != null)
				{
					_gameBGSoundNode.Cancel();
				}

				_tweenNoduleVolume = Albeza.Tween.FloatTo(startVolume, _BGVolume, 0.55f, EaseType.CUBIC_OUT, (float p_value) =>
															{
																Albeza.Sound.SetLayerVolume(SoundLayerType.AMBIENCE, p_value);
															});

				_gameBGSoundNode = Albeza.Sound.Play2DSound(_gameBGAudioClip1, true, _SFXVolume, SoundLayerType.AMBIENCE);	
			}
			else
			{
				Debug.Log("Audio File Load error");
			}
		}

		/// <summary>
		/// A call with exactly a string and a bool binds to the two-argument overload, because C#
		/// prefers a candidate that needs no default arguments. A call with one argument, or one
		/// that passes a mode, comes here.
		/// </summary>
		public void PlayBackground(string p_strategy, bool p_startFromBeginning = true, ModeType p_mode = ModeType.SIMULATE, int p_level = 0)
		{
			AlbezaDebug.Log(DebugTagType.AUDIO_MANAGER, "PlayBackground: " + p_strategy + " | fromStart: " + p_startFromBeginning + " | Mode: " + p_mode + " | Level: " + p_level);

			// Single-clip tracks leave _gameBGAudioClip2 null, so for them this condition is
			// always true and they reload on every call. Two-clip tracks reload only when forced
			// or when the strategy, mode or level changes.
			if ((_gameBGAudioClip1 == null || _gameBGAudioClip2 == null) || p_startFromBeginning || (_lastBackgroundMusicPlayed != p_strategy || _lastBackgroundMusicPlayedMode != p_mode || _lastBackgroundMusicPlayedLevel != p_level))
			{
				string balanceAudioClipPath;
				string loopAudioClipPath;

				// Cleared before the switch, so every track that sets no second clip plays its
				// first clip looped.
				_gameBGAudioClip2 = null;

				switch (p_strategy)
				{
					// In LEARN mode the level is appended to the path, so level 3 loads
					// "Audio/bg/bg_momentum_l3". In modes other than LEARN and SIMULATE the second
					// assignment is the one that holds, and the shared adhoc track is loaded.
					case "momentum":
						if (p_mode == ModeType.LEARN)
						{
							loopAudioClipPath = "Audio/bg/bg_momentum_l" + p_level;
						}
						else if (p_mode == ModeType.SIMULATE)
						{
							loopAudioClipPath = "Audio/bg/bg_momentum_simulate";
						}
						else
						{
							loopAudioClipPath = "Audio/bg/bg_momentum_apply";
							loopAudioClipPath = "Audio/bg/bg_adhoc_apply";
						}

						_gameBGAudioClip1 = (AudioClip) Resources.Load(loopAudioClipPath);


						break;
					// LEARN uses two clips. For level 2, bg_pairs_l2 plays once and is followed by
					// bg_pairs_l2_loop looping.
					case "pairsTrading":
						if (p_mode == ModeType.LEARN)
						{
							balanceAudioClipPath = "Audio/bg/bg_pairs_l" + p_level;
							loopAudioClipPath = "Audio/bg/bg_pairs_l" + p_level + "_loop";

							_gameBGAudioClip1 = (AudioClip)Resources.Load(balanceAudioClipPath);
							_gameBGAudioClip2 = (AudioClip)Resources.Load(loopAudioClipPath);
						}
						else if (p_mode == ModeType.SIMULATE)
						{
							loopAudioClipPath = "Audio/bg/bg_pairs_simulate";
							_gameBGAudioClip1 = (AudioClip)Resources.Load(loopAudioClipPath);
						}
						else
						{
							loopAudioClipPath = "Audio/bg/bg_adhoc_apply";
							_gameBGAudioClip1 = (AudioClip)Resources.Load(loopAudioClipPath);
						}

						break;
					case "value":
						if (p_mode == ModeType.LEARN)
						{
							loopAudioClipPath = "Audio/bg/bg_value_l" + p_level;
						}
						else if (p_mode == ModeType.SIMULATE)
						{
							loopAudioClipPath = "Audio/bg/bg_value_simulate";
						}
						else
						{
							loopAudioClipPath = "Audio/bg/bg_adhoc_apply";
						}

						_gameBGAudioClip1 = (AudioClip) Resources.Load(loopAudioClipPath);

						break;
					// Only level 2 of LEARN has two clips. The first is the level-begin effect
					// clip from the sfx folder, followed by bg_accrual_l2_loop looping. Any other
					// level loads a single clip that loops.
					case "accrual":
						if (p_mode == ModeType.LEARN)
						{
							loopAudioClipPath = "Audio/bg/bg_accrual_l" + p_level;

							if(p_level == 2)
							{
								balanceAudioClipPath = "Audio/sfx/sfx_Play_game";
								loopAudioClipPath = loopAudioClipPath + "_loop";

								_gameBGAudioClip1 = (AudioClip)Resources.Load(balanceAudioClipPath);
								_gameBGAudioClip2 = (AudioClip)Resources.Load(loopAudioClipPath);
							}
							else
							{
								_gameBGAudioClip1 = (AudioClip)Resources.Load(loopAudioClipPath);
							}

						}
						else if (p_mode == ModeType.SIMULATE)
						{
							loopAudioClipPath = "Audio/bg/bg_accrual_simulate";
							_gameBGAudioClip1 = (AudioClip)Resources.Load(loopAudioClipPath);
						}
						else
						{
							loopAudioClipPath = "Audio/bg/bg_adhoc_apply";
							_gameBGAudioClip1 = (AudioClip)Resources.Load(loopAudioClipPath);
						}
						break;
					case "fscore":
						if (p_mode == ModeType.LEARN)
						{
							loopAudioClipPath = "Audio/bg/bg_fscore_l" + p_level;
						}
						else if (p_mode == ModeType.SIMULATE)
						{
							loopAudioClipPath = "Audio/bg/bg_fscore_simulate";
						}
						else
						{
							loopAudioClipPath = "Audio/bg/bg_adhoc_apply";
						}

						_gameBGAudioClip1 = (AudioClip) Resources.Load(loopAudioClipPath);

						break;
				}

				// Only the reference is dropped here; this method does not call Cancel on the old
				// node. The fields that follow record the request the next call will compare
				// against.
				_gameBGSoundNode = null;
				_lastBackgroundMusicPlayed = p_strategy;
				_lastBackgroundMusicPlayedMode = p_mode;
				_lastBackgroundMusicPlayedLevel = p_level;
			}

			// A new node is started on every call that has a clip, even when nothing was reloaded.
			if (_gameBGAudioClip1 != null)
			{
				if (_tweenNoduleVolume != null)
				{
					_tweenNoduleVolume.Cancel();
				}

				_tweenNoduleVolume = Albeza.Tween.FloatTo(Albeza.Sound.GetLayerVolume(SoundLayerType.AMBIENCE), _BGVolume, 0.55f, EaseType.CUBIC_OUT, (float p_value) =>
															{
																Albeza.Sound.SetLayerVolume(SoundLayerType.AMBIENCE, p_value);
															});

				BaseSound.StopAllSounds();

				bool loop = true;
				// With a second clip present, the first clip plays once and the second takes over
				// as the loop.
				if(_gameBGAudioClip2 != null)
				{
					loop = false;
				}

				_gameBGSoundNode = Albeza.Sound.Play2DSound(_gameBGAudioClip1, loop, _SFXVolume, SoundLayerType.AMBIENCE);
				// The handler reads _gameBGSoundNode and _gameBGAudioClip2 when it runs, not when
				// it subscribes. A later PlayBackground call that changed either field therefore
				// changes what this handler cancels or starts.
				_gameBGSoundNode.onFinishedPlaying += () => {
					_gameBGSoundNode.Cancel();
					if(_gameBGAudioClip2 != null)
					{
						_gameBGSoundNode = Albeza.Sound.Play2DSound(_gameBGAudioClip2, true, _SFXVolume, SoundLayerType.AMBIENCE);
					}
				};
			}
			else
			{
				Debug.Log("Audio File Load error");
			}
		}

		/// <summary>
		/// Fades the AMBIENCE layer from its current volume up to _BGVolume over 1 s with cubic-out
		/// easing. Cancelling first lets this call take over from any background fade already
		/// running.
		/// </summary>
		public void TurnUpBackgroundVolume()
		{
			AlbezaDebug.Log(DebugTagType.AUDIO_MANAGER, "TurnUpBackgroundVolume");

			if (_tweenNoduleVolume != null)
			{
				_tweenNoduleVolume.Cancel();
			}

			float startVolume = Albeza.Sound.GetLayerVolume(SoundLayerType.AMBIENCE);

			_tweenNoduleVolume = Albeza.Tween.FloatTo(startVolume, _BGVolume, 1.0f, EaseType.CUBIC_OUT, (float p_value) =>
			{
				Albeza.Sound.SetLayerVolume(SoundLayerType.AMBIENCE, p_value);
			});

		}

		/// <summary>
		/// Same fade, but down to a quarter of _BGVolume, so 1.0 becomes 0.25.
		/// </summary>
		public void TurnDownBackgroundVolume()
		{
			AlbezaDebug.Log(DebugTagType.AUDIO_MANAGER, "TurnDownBackgroundVolume");

			if (_tweenNoduleVolume != null)
			{
				_tweenNoduleVolume.Cancel();
			}

			float startVolume = Albeza.Sound.GetLayerVolume(SoundLayerType.AMBIENCE);
			float endVolume = _BGVolume / 4.0f;

			_tweenNoduleVolume = Albeza.Tween.FloatTo(startVolume, endVolume, 1.0f, EaseType.CUBIC_OUT, (float p_value) =>
			{
				Albeza.Sound.SetLayerVolume(SoundLayerType.AMBIENCE, p_value);
			});
		}

		/// <summary>
		/// Fades the AMBIENCE layer to 0 over 0.55 s and then pauses the node. The layer is left at
		/// 0, and the next PlayBackground fades it back up from there. When no clip or node exists,
		/// this method only cancels the running fade.
		/// </summary>
		public void StopPlayBackground()
		{
			AlbezaDebug.Log(DebugTagType.AUDIO_MANAGER, "StopPlayBackground");
			if (_tweenNoduleVolume != null)
			{
				_tweenNoduleVolume.Cancel();
			}

			if (_gameBGAudioClip1 != null && _gameBGSoundNode != null)
			{
				_tweenNoduleVolume = Albeza.Tween.FloatTo(Albeza.Sound.GetLayerVolume(SoundLayerType.AMBIENCE), 0.0f, 0.55f, EaseType.CUBIC_OUT, (float p_value) =>
				{
					Albeza.Sound.SetLayerVolume(SoundLayerType.AMBIENCE, p_value);
				});

				// Pauses whichever node the field holds when the fade finishes, which may not be
				// the node that was playing when the fade started.
				_tweenNoduleVolume.onFinish += () =>
				{
					_gameBGSoundNode.Pause();
				};
			}
		}

		/// <summary>
		/// Muting sets Unity's global AudioListener volume, so it covers every layer without
		/// touching the layer volumes. UnmuteAllSounds sets the listener to 1.0 whatever it was
		/// before muting.
		/// </summary>
		public void MuteAllSounds()
		{
			_isMuted = true;
			AudioListener.volume = 0.0f;
		}
		public void UnmuteAllSounds()
		{
			_isMuted = false;
			AudioListener.volume = 1.0f;
		}

		/// <summary>
		/// Returns the cached flag. A change made to AudioListener.volume elsewhere is not
		/// reflected here.
		/// </summary>
		public bool GetIsMuted()
		{
			return _isMuted;
		}
	}
}
