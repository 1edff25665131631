/*
 * Plots each displayed leaderboard member as a pooled business object on a pooled SimpleView
 * chart. The axes are risk/return or beta/alpha, chosen from the current toggle. Activate builds
 * the objects and the view, applies rank mode at once, then tweens the chart's min/max scaling to
 * centre on the player. ShowAllGroups and FinishRefresh rebuild the objects in place while a view
 * exists, and Deactivate returns everything to the pools. Initialize must run first, since it
 * creates the tween services the other methods use.
 */
using System;
using System.Collections.Generic;
using Beltato.Optimization.Render;
using Beltato.Static;
using UnityEngine;
using UnityEngine.UI;
using Albeza.TweenService;

namespace Beltato
{
	public class LeaderboardsSpatialView : LeaderboardsView
	{
		#region Fields

		[Header("UI Components")]
		[SerializeField]
		private Image _dimmedBackground;
		/// <summary>
		/// Raised only by the private Handle methods below, which relay the SimpleView's selector
		/// events and pass no data.
		/// </summary>
		public Action onSimpleBusinessObjectSelectorStartOpen;
		public Action onSimpleBusinessObjectSelectorFinishOpen;
		public Action onSimpleBusinessObjectSelectorStartClose;
		public Action onSimpleBusinessObjectSelectorFinishClose;
		/// <summary>
		/// Initialize subscribes HandlerBackToHubButtonClick, so invoking this from outside starts
		/// the slide-out tween.
		/// </summary>
		public Action onBackToHubButtonClick;
		/// <summary>
		/// Initialize subscribes HandlerToggleValueChanged, which only stores the toggle; the axes
		/// change at the next rebuild.
		/// </summary>
		public Action<LeaderboardsToggleValueType> onToggleValueChanged;

		[Header("Find Me Button")]
		[SerializeField]
		private float _findMeDuration = 0.75f;

		/// <summary>
		/// Each animation has its own service, so Deactivate can cancel the scroll and slide tweens
		/// without touching the rank animations.
		/// </summary>
		private ITweenService _3DSpatialViewSlideTweenService;
		private ITweenService _scrollTweenService;
		private ITweenService _percentileAnimationTweenService;
		private ITweenService _usernameAnimationTweenService;

		private SimpleView _simpleView;
		/// <summary>
		/// Object whose member email matches the logged-in user; null when the player is not among
		/// those shown, which makes FindPlayer do nothing.
		/// </summary>
		private LeaderboardsPageBusinessObject _playerBusinessObject;
		/// <summary>
		/// Owns every spawned object, the player's included. It stays null until the first build,
		/// and RecalculateBusinessObjectsData checks for that.
		/// </summary>
		private List<SimpleBusinessObject> _listLeaderboardsPageBusinessObject;

		/// <summary>
		/// Chooses the axis pair in InitializeSimpleView, CreateBusinessObjects and FindPlayer, so
		/// all three must see the same value for a build.
		/// </summary>
		private LeaderboardsToggleValueType _currentToggle;

		#endregion


		public void Initialize()
		{
			_3DSpatialViewSlideTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

			_scrollTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
			_percentileAnimationTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
			_usernameAnimationTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

			// While this object is inactive in the hierarchy,
			// CreateSimpleCardAndSortLeaderboardsMemberList builds nothing, so it must be active
			// by the time that runs.
			gameObject.SetActive(false);

			onBackToHubButtonClick += HandlerBackToHubButtonClick;
			onToggleValueChanged += HandlerToggleValueChanged;
		}

		/// <summary>
		/// Forwards the per-frame update to the spawned view; does nothing when none is spawned.
		/// </summary>
		public void AUpdate()
		{
			_simpleView?.OnUpdate();
		}

		public override void Activate(LeaderboardsPageArgs p_leaderboardsPageArgs)
		{
			base.Activate(p_leaderboardsPageArgs);
			CameraManager.instance.SetAnimationToEndFrame(CameraManager.instance.GetAnimationForAspectRatio(CameraAnimations.camera_time_out));

			// With no view spawned (Deactivate nulls it), the rebuild inside ShowAllGroups returns
			// early and only the base handling applies; the next line does the actual build.
			ShowAllGroups(_allGroupsIsOn);
			CreateSimpleCardAndSortLeaderboardsMemberList();
			// Immediate mode takes the SetPercentileMode branch, so freshly spawned objects show
			// the right mode without animating.
			ActivateRank(p_leaderboardsPageArgs.percentileIsOn, true);
			_simpleView.EnableSimpleCardInputEvents(true);
			FindPlayer();
		}

		/// <summary>
		/// Cancels the scroll and slide tweens before despawning, because their step callbacks read
		/// _simpleView.
		/// </summary>
		public void Deactivate()
		{
			gameObject.SetActive(false);
			_simpleView.EnableSimpleCardInputEvents(false);
			_scrollTweenService.CancelTween();
			_3DSpatialViewSlideTweenService.CancelTween();
			DespawnSimpleView();
		}

		/// <summary>
		/// The animated path first toggles texts and hides username panels when percentile turns
		/// on. It then tweens each shape's size for 0.25 s. When percentile turns off, the
		/// completion callback shows the username panels and grows them over 0.15 s.
		/// </summary>
		public override void ActivateRank(bool p_isPercentileOn, bool p_imediatly = false)
		{
			base.ActivateRank(p_isPercentileOn, p_imediatly);

			if (!p_imediatly)
			{
				_usernameAnimationTweenService.CancelTween();

				// The casts hold because CreateBusinessObjects fills the list only from the
				// LEADERBOARDS_PAGE_BO pool.
				for (int i = 0; i < _listLeaderboardsPageBusinessObject.Count; i++)
				{
					(_listLeaderboardsPageBusinessObject[i] as LeaderboardsPageBusinessObject).SetActiveTextAndDivider(p_isPercentileOn);

					if (p_isPercentileOn)
					{
						(_listLeaderboardsPageBusinessObject[i] as LeaderboardsPageBusinessObject).SetActiveUserNamePanel(false);
						(_listLeaderboardsPageBusinessObject[i] as LeaderboardsPageBusinessObject).SetActiveUserNamePanelText(false);
					}
				}

				_percentileAnimationTweenService.StartNewTween(0f, 1f, 0.25f, EaseType.LINEAR,
					(float progress) =>
					{
						for (int i = 0; i < _listLeaderboardsPageBusinessObject.Count; i++)
						{
							// Blends shapeRendererLocalScaleSizeX, read at each step, toward 0.8
							// (percentile) or 0.25. E.g. 0.25 at progress 0.5 with percentile on
							// gives 0.25*0.5 + 0.8*0.5 = 0.525.
							float availableSpace = (_listLeaderboardsPageBusinessObject[i] as LeaderboardsPageBusinessObject).shapeRendererLocalScaleSizeX * (1f - progress) + (p_isPercentileOn ? 0.8f : 0.25f) * progress;
							(_listLeaderboardsPageBusinessObject[i] as LeaderboardsPageBusinessObject).SetShapeRendererSize(availableSpace);
						}
					}, () =>
					{
						// Turning percentile on ends here; the panels were already hidden before
						// the tween.
						if (!p_isPercentileOn)
						{
							for (int i = 0; i < _listLeaderboardsPageBusinessObject.Count; i++)
							{
								(_listLeaderboardsPageBusinessObject[i] as LeaderboardsPageBusinessObject).SetActiveUserNamePanelText(!p_isPercentileOn);
								(_listLeaderboardsPageBusinessObject[i] as LeaderboardsPageBusinessObject).SetActiveUserNamePanel(true);
							}

							_usernameAnimationTweenService.StartNewTween(0f, 1f, 0.15f, EaseType.LINEAR,
								(float progress) =>
								{
									for (int i = 0; i < _listLeaderboardsPageBusinessObject.Count; i++)
									{
										(_listLeaderboardsPageBusinessObject[i] as LeaderboardsPageBusinessObject).SetBackgroundAnchorLocalSizeX((_listLeaderboardsPageBusinessObject[i] as LeaderboardsPageBusinessObject).UserNameWidth * progress);
										(_listLeaderboardsPageBusinessObject[i] as LeaderboardsPageBusinessObject).TypeNamePanelTextByProgress(progress);
									}
								},
								() =>
								{
									// Sets the exact final width and text, so the end state does
									// not depend on the last progress value the tween delivered.
									for (int i = 0; i < _listLeaderboardsPageBusinessObject.Count; i++)
									{
										(_listLeaderboardsPageBusinessObject[i] as LeaderboardsPageBusinessObject).SetBackgroundAnchorLocalSizeX((_listLeaderboardsPageBusinessObject[i] as LeaderboardsPageBusinessObject).UserNameWidth);
										(_listLeaderboardsPageBusinessObject[i] as LeaderboardsPageBusinessObject).TypeNamePanelTextByProgress(1f);
									}
								});
						}
					});
			}
			else
			{
				for (int i = 0; i < _listLeaderboardsPageBusinessObject.Count; i++)
				{
					(_listLeaderboardsPageBusinessObject[i] as LeaderboardsPageBusinessObject).SetPercentileMode(p_isPercentileOn, p_imediatly);
				}
			}

			// Set on every object in both paths straight away, before any animation has finished.
			for (int i = 0; i < _listLeaderboardsPageBusinessObject.Count; i++)
			{
				(_listLeaderboardsPageBusinessObject[i] as LeaderboardsPageBusinessObject).IsPercentileModeOn = p_isPercentileOn;
			}
		}

		public override void ShowAllGroups(bool p_value)
		{
			base.ShowAllGroups(p_value);
			// Runs after base.ShowAllGroups, so the rebuild uses the member list as the base left
			// it.
			RecalculateBusinessObjectsData(_listLeaderboardMembersDisplayed);
		}

		public override void EnableInputs(bool p_value)
		{
			base.EnableInputs(p_value);
			_simpleView.EnableSimpleCardInputEvents(p_value);
			// The shield is the inverse of input, so enabling input lowers it.
			_simpleView.EnableInputShield(!p_value);
		}

		/// <summary>
		/// Same effect as onToggleValueChanged; the new axes appear only at the next rebuild.
		/// </summary>
		public void SetCurrentToggle(LeaderboardsToggleValueType p_leaderboardsToggleValueType)
		{
			_currentToggle = p_leaderboardsToggleValueType;
		}

		private void HandleOnSimpleBusinessObjectStartOpen()
		{
			onSimpleBusinessObjectSelectorStartOpen?.Invoke();
		}

		private void HandleOnSimpleBusinessObjectFinishOpen()
		{
			onSimpleBusinessObjectSelectorFinishOpen?.Invoke();
		}

		private void HandleOnSimpleBusinessObjectStartClose()
		{
			onSimpleBusinessObjectSelectorStartClose?.Invoke();
		}

		private void HandleOnSimpleBusinessObjectFinishClose()
		{
			onSimpleBusinessObjectSelectorFinishClose?.Invoke();
		}

		/// <summary>
		/// Reuses the current view if one exists, otherwise spawns one. It picks the axes,
		/// initializes the view with the current object list, refreshes the representation and then
		/// calls the callback synchronously.
		/// </summary>
		private void InitializeSimpleView(Action p_callbackFinish = null)
		{
			if (_simpleView == null)
			{
				_simpleView = PoolManager.Instance.Spawn<SimpleView>(PoolManager.PoolType.SIMPLE_VIEW);
			}

			Card.AxisValueType yAxisType;
			Card.AxisValueType xAxisType;

			switch (_currentToggle)
			{
				// These four toggles use risk/return axes; every other value falls to beta/alpha.
				case LeaderboardsToggleValueType.Returns:
				case LeaderboardsToggleValueType.TReynoldsA:
				case LeaderboardsToggleValueType.RReynoldsA:
				case LeaderboardsToggleValueType.Ralpha:
					{
						yAxisType = Card.AxisValueType.RISK;
						xAxisType = Card.AxisValueType.RETURN;
						break;
					}
				default:
					{
						yAxisType = Card.AxisValueType.BETA;
						xAxisType = Card.AxisValueType.ALPHA;
						break;
					}
			}

			_simpleView.gameObject.SetActive(true);
			_simpleView.Initialize(_listLeaderboardsPageBusinessObject, new Vector2(0f, 0.1510416f), new Vector2(0f, 0.1041667f), yAxisType, xAxisType);
			ListenSimpleViewEvents();
			_simpleView.GetSimpleCard().UpdateAllBusinessObjectsRepresentation();
			p_callbackFinish?.Invoke();
		}

		/// <summary>
		/// Removing each handler before adding it keeps a single subscription when
		/// RecalculateBusinessObjectsData reinitializes the same view.
		/// </summary>
		private void ListenSimpleViewEvents()
		{
			_simpleView.onSimpleBusinessSelectorObjectStartOpen -= HandleOnSimpleBusinessObjectStartOpen;
			_simpleView.onSimpleBusinessSelectorObjectStartOpen += HandleOnSimpleBusinessObjectStartOpen;

			_simpleView.onSimpleBusinessSelectorObjectFinishOpen -= HandleOnSimpleBusinessObjectFinishOpen;
			_simpleView.onSimpleBusinessSelectorObjectFinishOpen += HandleOnSimpleBusinessObjectFinishOpen;

			_simpleView.onSimpleBusinessSelectorObjectStartClose -= HandleOnSimpleBusinessObjectStartClose;
			_simpleView.onSimpleBusinessSelectorObjectStartClose += HandleOnSimpleBusinessObjectStartClose;

			_simpleView.onSimpleBusinessObjectFinishClose -= HandleOnSimpleBusinessObjectFinishClose;
			_simpleView.onSimpleBusinessObjectFinishClose += HandleOnSimpleBusinessObjectFinishClose;

			// The tap handlers are also removed before being added, so each reinitialization of
			// the same SimpleView keeps a single tap handler.
			_simpleView.onTapSimpleBusinessObject -= HandleOnTapSimpleBusinessObjectEvent;
			_simpleView.onTapSimpleBusinessObject += HandleOnTapSimpleBusinessObjectEvent;
			_simpleView.onBusinessObjectSelectorSelectBusinessObject -= HandleOnSelectorSelectBusinessObject;
			_simpleView.onBusinessObjectSelectorSelectBusinessObject += HandleOnSelectorSelectBusinessObject;
		}

		/// <summary>
		/// For each performance entry, finds the displayed member with the same email and spawns a
		/// pooled object. It flags the player by comparing with the logged-in user's email, takes
		/// the two axis ranks, then colours, positions and appends the object.
		/// </summary>
		private void CreateBusinessObjects(List<UserPerformanceVO> p_listUserPerformanceVO)
		{
			for (int i = 0; i < p_listUserPerformanceVO.Count; i++)
			{
				LeaderboardMember leaderboardMember = _listLeaderboardMembersDisplayed.Find(x => x.Email == p_listUserPerformanceVO[i].userEmail);
				LeaderboardsPageBusinessObject leaderboardsPageBO = PoolManager.Instance.Spawn(PoolManager.PoolType.LEADERBOARDS_PAGE_BO).GetComponent<LeaderboardsPageBusinessObject>();

				bool isPlayer = leaderboardMember.Email == BeltatoBackend.instance.UserManager.User.email;

				if (isPlayer)
				{
					// If more than one entry matches the player, the last one is kept.
					_playerBusinessObject = leaderboardsPageBO;
				}

	            int xAxisrank = 0;
	            int yAxisrank = 0;

	            switch (_currentToggle)
	            {
	                case LeaderboardsToggleValueType.Returns:
	                case LeaderboardsToggleValueType.TReynoldsA:
					case LeaderboardsToggleValueType.RReynoldsA:
	                case LeaderboardsToggleValueType.Ralpha:
	                    {
							// A missing value key gives rank 0; the x rank is Risk and the y rank
							// is AveragePeriodicReturn, mirroring the risk/return axes.
							xAxisrank = Mathf.RoundToInt(leaderboardMember.dictLeaderboardsValues.ContainsKey(LeaderboardValue.Risk) ? leaderboardMember.dictLeaderboardsValues[LeaderboardValue.Risk].rank : 0);
							yAxisrank = Mathf.RoundToInt(leaderboardMember.dictLeaderboardsValues.ContainsKey(LeaderboardValue.AveragePeriodicReturn) ? leaderboardMember.dictLeaderboardsValues[LeaderboardValue.AveragePeriodicReturn].rank : 0);
							break;
	                    }
	                default:
	                    {
							// Other toggles rank x by Beta and y by Alpha, matching the beta/alpha
							// axes.
							xAxisrank = Mathf.RoundToInt(leaderboardMember.dictLeaderboardsValues.ContainsKey(LeaderboardValue.Beta) ? leaderboardMember.dictLeaderboardsValues[LeaderboardValue.Beta].rank : 0);
							yAxisrank = Mathf.RoundToInt(leaderboardMember.dictLeaderboardsValues.ContainsKey(LeaderboardValue.Alpha) ? leaderboardMember.dictLeaderboardsValues[LeaderboardValue.Alpha].rank : 0);
							break;
	                    }
	            }

				leaderboardsPageBO.AInitialize(leaderboardMember.Email, leaderboardMember.Name, p_listUserPerformanceVO[i], xAxisrank, yAxisrank);
				leaderboardsPageBO.SetShapeColor(LeaderboardsColors.GetLeaderboardPageBusinessObjectColor(isPlayer));

				Vector3 position = leaderboardsPageBO.transform.position;
				position.z = 0.9f;
				leaderboardsPageBO.transform.position = position;
				_listLeaderboardsPageBusinessObject.Add(leaderboardsPageBO);
			}
		}

		/// <summary>
		/// Rebuilds the objects in place on the existing view. Immediate rank mode must follow
		/// creation because new objects start in their default state, and FindPlayer runs as the
		/// callback once the view is reinitialized.
		/// </summary>
		private void RecalculateBusinessObjectsData(List<LeaderboardMember> p_listLeaderboardsMember)
		{
			// Nothing is rebuilt before the first activation has created the objects or while no
			// SimpleView exists.
			if(_listLeaderboardsPageBusinessObject == null || _simpleView == null)
			{
				return;
			}

			DespawnBusinessObject();
			CreateBusinessObjects(CreateListUserPerformanceVO(p_listLeaderboardsMember));
			ActivateRank(_rankIsOn, true);

			InitializeSimpleView(FindPlayer);
		}

		private void HandleOnTapSimpleBusinessObject(LeaderboardsPageBusinessObject p_simpleBO)
		{
			LeaderboardMember leaderboardsMember = _listLeaderboardMembersDisplayed.Find(x => x.Email == p_simpleBO.GetBusinessObjectUserPerformanceVO().userEmail);
			// Raised with a null sender; leaderboardsMember is null if no displayed member has
			// that email.
			onRequestOpenLeaderboardsInfoCard?.Invoke(null, new RequestOpenLeaderboardsInfoCardEventArgs(leaderboardsMember));
		}

		private void HandleOnTapSimpleBusinessObjectEvent(SimpleBusinessObject p_simpleBO)
		{
			HandleOnTapSimpleBusinessObject((LeaderboardsPageBusinessObject) p_simpleBO);
		}

		private void HandleOnSelectorSelectBusinessObject(SimpleBusinessObject.SimpleBusinessObjectType p_simpleBOType, SimpleBusinessObject p_selectedSimpleBO, List<SimpleBusinessObject> p_listBusinessObjectInstances)
		{
			// The selector's object type and instance list are ignored; a selection is handled
			// like a tap.
			HandleOnTapSimpleBusinessObject((LeaderboardsPageBusinessObject) p_selectedSimpleBO);
		}

		/// <summary>
		/// Objects go back to the pool before the view is cleared and despawned. Nulling the field
		/// makes later builds spawn a new view.
		/// </summary>
		private void DespawnSimpleView()
		{
			DespawnBusinessObject();
			_simpleView.ClearSimpleView();
			PoolManager.Instance.Despawn(PoolManager.PoolType.SIMPLE_VIEW, _simpleView.gameObject);
			_simpleView = null;
		}

		/// <summary>
		/// The player object is removed from the list first so the loop below does not clear and
		/// despawn it a second time.
		/// </summary>
		private void DespawnBusinessObject()
		{
			if(_playerBusinessObject != null)
			{
				_playerBusinessObject.Clear();
				_listLeaderboardsPageBusinessObject.Remove(_playerBusinessObject);
				PoolManager.Instance.Despawn(PoolManager.PoolType.LEADERBOARDS_PAGE_BO, _playerBusinessObject.gameObject);
				_playerBusinessObject = null;
			}

			for (int i = 0; i < _listLeaderboardsPageBusinessObject.Count; i++)
			{
				_listLeaderboardsPageBusinessObject[i].Clear();
				PoolManager.Instance.Despawn(PoolManager.PoolType.LEADERBOARDS_PAGE_BO, _listLeaderboardsPageBusinessObject[i].gameObject);
			}

			_listLeaderboardsPageBusinessObject.Clear();
		}

		private void FindPlayer()
		{
			if (_playerBusinessObject == null)
			{
				return;
			}

			// Half the visible range. Keeping it while moving the centre scrolls without changing
			// the zoom.
			Vector2 extent = (_simpleView.GetSimpleCard().GetMaxScaling() - _simpleView.GetSimpleCard().GetMinScaling()) / 2f;
			Vector2 initialMinScale = _simpleView.GetSimpleCard().GetMinScaling();
			Vector2 initialMaxScale = _simpleView.GetSimpleCard().GetMaxScaling();
			Vector2 finalValue = new Vector2();

	        switch (_currentToggle)
	        {
	            case LeaderboardsToggleValueType.Returns:
	            case LeaderboardsToggleValueType.TReynoldsA:
	            case LeaderboardsToggleValueType.RReynoldsA:
	            case LeaderboardsToggleValueType.Ralpha:
	                {
						finalValue.x = _playerBusinessObject.GetBusinessObjectUserPerformanceVO().portfolioRisk;
						finalValue.y = _playerBusinessObject.GetBusinessObjectUserPerformanceVO().portfolioPeriodicReturn;
						break;
	                }
	            default:
	                {
						finalValue.x = _playerBusinessObject.GetBusinessObjectUserPerformanceVO().beta;
						finalValue.y = _playerBusinessObject.GetBusinessObjectUserPerformanceVO().alpha;
						break;
	                }
	        }

			// The player's values are scaled by 100 before being used as the scaling centre. E.g.
			// min (0,0), max (40,20) gives extent (20,10); risk 0.15 and return 0.05 give centre
			// (15,5), ending at min (-5,-5) and max (35,15).
			finalValue *= 100f;

			// No completion callback, so the card keeps the bounds of the last step; rulers are
			// redrawn with the same bounds each step.
			_scrollTweenService.StartNewTween(0f, 1f, _findMeDuration, EaseType.SINE_OUT, (float p_value) =>
				{
					Vector2 minScale = initialMinScale * (1 - p_value) + (finalValue - extent) * p_value;
					Vector2 maxScale = initialMaxScale * (1 - p_value) + (finalValue + extent) * p_value;
					_simpleView.GetSimpleCard().SetMinMaxScaling(minScale, maxScale);
					_simpleView.GetSimpleCard().UpdateAllBusinessObjectsRepresentation();
					_simpleView.GetRulers().UpdateRulers(minScale, maxScale, _simpleView.GetSimpleCard().GetXAxisValueType(), _simpleView.GetSimpleCard().GetYAxisValueType(), _simpleView.GetSimpleCard().GetCardSize());
				});
		}

		/// <summary>
		/// Always discards an existing view first. An inactive object then returns with nothing
		/// built; otherwise it starts a new list, resets the background, spawns the objects and the
		/// view, then calls the callback.
		/// </summary>
		private void CreateSimpleCardAndSortLeaderboardsMemberList(Action p_callbackFinish = null)
		{
			if (_simpleView != null)
			{
				DespawnSimpleView();
			}

			if (!gameObject.activeInHierarchy)
			{
				return;
			}

			_listLeaderboardsPageBusinessObject = new List<SimpleBusinessObject>();
			InitializeDimmedBackground();
			CreateBusinessObjects(CreateListUserPerformanceVO(_listLeaderboardMembersDisplayed));
			InitializeSimpleView();
			p_callbackFinish?.Invoke();
		}

		private void InitializeDimmedBackground()
		{
			// Transparent black, hidden, so the background starts invisible on every build.
			Color clear = Color.black;
			clear.a = 0f;
			_dimmedBackground.color = clear;
			_dimmedBackground.gameObject.SetActive(false);
		}

		private void HandlerBackToHubButtonClick()
		{
			// Clears the member list, then slides the view along x from 0 to 22 over 0.5 s at
			// height 0.3.
			getListLeaderboardsMembers()?.Clear();

			if (_simpleView != null)
			{
				_3DSpatialViewSlideTweenService.StartNewTween(0f, 1f, 0.5f, EaseType.LINEAR,
				(float p_value) =>
				{
					_simpleView.transform.position = new Vector3(p_value * 22, 0.3f, 0f);
				});
			}
		}

		private void HandlerToggleValueChanged(LeaderboardsToggleValueType p_toggleType)
		{
			_currentToggle = p_toggleType;
		}

		/// <summary>
		/// Without a view, this builds from scratch and centres on the player. With one,
		/// ShowAllGroups rebuilds in place, and that path also ends in FindPlayer.
		/// </summary>
		public override void FinishRefresh()
		{
			base.FinishRefresh();

			if (_simpleView == null)
			{
				CreateSimpleCardAndSortLeaderboardsMemberList(FindPlayer);
				return;
			}

			ShowAllGroups(_allGroupsIsOn);
		}
	}
}
