/*
 * Builds a scrollable stats table from user performance records and slides it in and out as a page
 * state. Initialize must run first. SetupData then copies the records, and SetupListStatsInfo
 * groups them into titled sections ordered by scenario and then sequence number, each filled with
 * pooled row objects. CreatePanel spawns a pooled header per section, stacks headers and rows
 * vertically and sizes the scroll content, after which a scroll listener is registered. On every
 * scroll CheckHeadersSnap pins the header that has passed the snap anchor, and DespawnTable
 * returns all pooled objects and empties the shared lists when the page is cleaned up.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Beltato.Optimization.Render;
using Beltato.Static;
using UnityEngine.UI;
using Albeza.TweenService;

namespace Beltato
{
	public class StatsPageTableView : StatsPageState
	{
		/// <summary>
		/// Raised with a section header's record list, its title text and its strategy whenever
		/// that header's spatial view button fires.
		/// </summary>
		public Action<List<UserPerformanceVO>, string, StrategyType> onButtonSpatialViewClick;

		[SerializeField] private Transform _headerSnapTransform;
		[SerializeField] private RectTransform _parentPanel;
		[SerializeField] private ScrollRect _panelMaskScrollRect;

		[Header("Game Mode Buttons Enabled Sprites")]
		[SerializeField] private Sprite _enabledSpriteLeft;
		[SerializeField] private Sprite _enabledSpriteRight;

		[Header("Game Mode Buttons Disabled Sprites")]
		[SerializeField] private Sprite _disabledSpriteLeft;
		[SerializeField] private Sprite _disabledSpriteRight;

		[Header("Game Mode Buttons Colors")]
		[SerializeField] private Color _lightBlue;

		/// <summary>
		/// Vertical pitch of one row in the table, used both to place rows under their header and
		/// to grow the total content height.
		/// </summary>
		private const float _offsetBetweenLines = 92f;

		private ILevelToModuleTranslator _levelToModuleTranslator;
		private RectTransform _rectTransform;
		private ITweenService _animationTweenService;
		/// <summary>
		/// A copy of the caller's list, so clearing it in DespawnTable leaves the caller's list
		/// untouched.
		/// </summary>
		private List<UserPerformanceVO> _listUserPerformanceVO;
		/// <summary>
		/// One entry per section: the section title paired with its row objects, kept in display
		/// order and parallel to the sort keys built in SetupListStatsInfo.
		/// </summary>
		private List<KeyValuePair<string, List<StatsPageInfoLine>>> _listStatsInfo;
		private List<StatsPageHeaderLine> _listHeaders;

		/// <summary>
		/// Alternating row background colours, written as 0–255 channel values divided down to
		/// Unity's 0–1 range.
		/// </summary>
		private Color _rowColor01 = new Color(37f / 255f, 42f / 255f, 54f / 255f, 255f / 255f);
		private Color _rowColor02 = new Color(31f / 255f, 35f / 255f, 45f / 255f, 255f / 255f);

		/// <summary>
		/// Height of the viewport (the parent of the content panel), compared against the content
		/// height to size the scroll area.
		/// </summary>
		private float _viewHeight;

		public override void Initialize()
		{
			_animationTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
			_rectTransform = GetComponent<RectTransform>();
			_levelToModuleTranslator = new LevelToModuleTranslator();
		}

		private void InitializePanelMaskScrollRectEvents()
		{
			// Removing before adding keeps a single subscription when SetupData runs more than
			// once.
			_panelMaskScrollRect.onValueChanged.RemoveListener(HandleScrollRectValueChange);
			_panelMaskScrollRect.onValueChanged.AddListener(HandleScrollRectValueChange);
		}

		private void HandleScrollRectValueChange(Vector2 p_value)
		{
			CheckHeadersSnap();
		}

		public override void Activate(bool p_immediately)
		{
			gameObject.SetActive(true);

			if (p_immediately)
			{
				_rectTransform.anchoredPosition = new Vector2(0, _rectTransform.anchoredPosition.y);
			}
			else
			{
				// The tween runs from 1 to 0, so x moves from one full width to the left back to 0
				// over half a second.
				_animationTweenService.StartNewTween(1, 0, 0.5f, EaseType.LINEAR, (p_value) => {
					_rectTransform.anchoredPosition = new Vector2(-_rectTransform.rect.width * p_value, _rectTransform.anchoredPosition.y);
				});
			}
		}

		public override void Deactivate(bool p_immediately)
		{
			if (p_immediately)
			{
				CleanAndDisable();
			}
			else
			{
				// Reverse slide from 0 to one width left, and only once it completes are the rows
				// despawned and the object disabled.
				_animationTweenService.StartNewTween(0, 1, 0.5f, EaseType.LINEAR, (p_value) => {
					_rectTransform.anchoredPosition = new Vector2(-_rectTransform.rect.width * p_value, _rectTransform.anchoredPosition.y);
				}, CleanAndDisable);
			}
		}

		private void CleanAndDisable()
		{
			// The service's tween is cancelled before the table is despawned and the object is
			// switched off.
			_animationTweenService.CancelTween();
			DespawnTable();
			gameObject.SetActive(false);
		}

		public void SetupData(ModeType p_mode, List<UserPerformanceVO> p_listUserPerformanceVO)
		{
			_listUserPerformanceVO = new List<UserPerformanceVO>(p_listUserPerformanceVO);

			_listStatsInfo = new List<KeyValuePair<string, List<StatsPageInfoLine>>>();

			_listHeaders = new List<StatsPageHeaderLine>();

			// Sections must exist before CreatePanel, which reads them to lay out headers and
			// rows.
			SetupListStatsInfo(p_mode, _listStatsInfo, _listUserPerformanceVO);

			CreatePanel(_listStatsInfo, _parentPanel);
			InitializePanelMaskScrollRectEvents();
		}

		private void SetupListStatsInfo(ModeType p_mode, List<KeyValuePair<string, List<StatsPageInfoLine>>> p_listStatsData, List<UserPerformanceVO> p_listUserPerformanceVO)
		{
			// Sort keys (scenario, sequence number) kept in ascending order and at the same
			// indices as _listStatsInfo, so an index found here is the section index there.
			var sortedUserPerformanceVO = new List<KeyValuePair<int, int>>();

			for (int i = 0; i < p_listUserPerformanceVO.Count; i++)
			{
				StrategyType strategy = (StrategyType)p_listUserPerformanceVO[i].scenario;
				int level = p_listUserPerformanceVO[i].level;
				// Stays -1 for records without a strategy outside COMPETE mode, so all such
				// records with the same scenario value fall into one section with an empty title.
				int __sequenceNumber = -1;
				string name = string.Empty;

				if (strategy != StrategyType.NONE)
				{
					switch (strategy)
					{
						case StrategyType.AD_HOC:
							name = "FREEFORM";
							break;
						case StrategyType.MOMENTUM:
							name = "MOMENTUM";
							break;
						case StrategyType.PAIRS_TRADING:
							name = "PAIRS TRADING";
							break;
						case StrategyType.VALUE_INVESTING:
							name = "VALUE INVESTING";
							break;
						case StrategyType.ACCRUAL:
							name = "ACCRUAL";
							break;
						// An unmapped strategy is logged and gets an empty title but still forms
						// its own section.
						default:
							AlbezaDebug.LogError(DebugTagType.STATS_PAGE, "Invalid Game Mode Type");
							break;
					}

					__sequenceNumber = level;

					if (p_mode == ModeType.COMPETE)
					{
						name += " - LESSON " + level;
					}
				}
				else if (p_mode == ModeType.COMPETE)
				{
					// Strategy-less records in COMPETE mode take their title, sequence and lesson
					// number from the level translator instead of the raw level.
					name = _levelToModuleTranslator.GetExperimentModuleNameByLevel(level).ToUpper();
					__sequenceNumber = _levelToModuleTranslator.GetExperimentModuleSequenceByLevel(level);
					name += " -\nLESSON " + _levelToModuleTranslator.GetExperimentModuleLabNumberByLevel(level);
				}

				// A section's title comes from the first record that created it, and later records
				// with the same key only add rows.
				int row = sortedUserPerformanceVO.FindIndex(x => x.Key == p_listUserPerformanceVO[i].scenario && x.Value == __sequenceNumber);

				if (row == -1)
				{
					// Index just past the last key with a smaller scenario, which is where this
					// scenario's block starts (0 if none).
					int grupo = sortedUserPerformanceVO.FindLastIndex(x => x.Key < p_listUserPerformanceVO[i].scenario);
					grupo++;

					// Inside the scenario's block, insert after the last key with a smaller
					// sequence. For example, with keys [(1,2),(1,5),(3,1)], a new (1,4) lands at
					// index 1 and a new (2,7) lands at index 2 (the block start).
					row = sortedUserPerformanceVO.FindLastIndex(x => x.Key == p_listUserPerformanceVO[i].scenario && x.Value < __sequenceNumber);

					if (row == -1)
					{
						row = grupo;
					}
					else
					{
						row++;
					}

					sortedUserPerformanceVO.Insert(row, new KeyValuePair<int, int>(p_listUserPerformanceVO[i].scenario, __sequenceNumber));
					_listStatsInfo.Insert(row, new KeyValuePair<string, List<StatsPageInfoLine>>(name, new List<StatsPageInfoLine>()));
				}

				// Each record gets one pooled row, so every section holds at least one row by the
				// time CreatePanel reads its first element.
				GameObject go = PoolManager.Instance.Spawn(PoolManager.PoolType.STATS_INFO, null, false, true);
				go.SetActive(true);
	
				StatsPageInfoLine line = go.GetComponent<StatsPageInfoLine>();
				line.userPerformanceVO = p_listUserPerformanceVO[i];
				line.SetUpTexts();

				_listStatsInfo[row].Value.Add(line);
			}
		}

		/// <summary>
		/// Heights accumulate as negative y: 46 above the first header, 138 before each later
		/// header, 92 per row and 46 at the bottom. Two sections of 3 and 2 rows give
		/// -46-276-138-184-46 = -690, that is, 690 units of content.
		/// </summary>
		private void CreatePanel(List<KeyValuePair<string, List<StatsPageInfoLine>>> p_listStatsData, RectTransform p_parentPanel)
		{
			int row = 0;
			float newRectHeight = 0;
			float totalHeigth = 0;

			foreach (var data in p_listStatsData)
			{
				GameObject go = PoolManager.Instance.Spawn(PoolManager.PoolType.STATS_HEAD, null, false, true);
				go.SetActive(true);

				go.transform.SetParent(p_parentPanel.transform);

				go.transform.localScale = Vector3.one;

				if (row > 0)
				{
					totalHeigth -= 138f;
				}
				else
				{
					totalHeigth -= 46f;
				}

				float yPos = totalHeigth;

				go.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0f, yPos, 0f);

				StatsPageHeaderLine header = go.GetComponent<StatsPageHeaderLine>();
				header.Initialize();
				// Taking the strategy from the first row is valid because sections are created
				// only when a row is about to be added.
				header.strategyType = (StrategyType)data.Value[0].userPerformanceVO.scenario;
				header.strategyText.text = data.Key;
				_listHeaders.Add(header);

				for (int i = 0; i < data.Value.Count; i++)
				{
					header.listUserPerformanceVO.Add(data.Value[i].userPerformanceVO);

					// Stripes restart with the first colour at the top of each section.
					if (i % 2 == 0)
					{
						data.Value[i].backgroungBox.color = _rowColor01;
					}
					else
					{
						data.Value[i].backgroungBox.color = _rowColor02;
					}

					data.Value[i].transform.SetParent(header.transform);
					data.Value[i].transform.localScale = Vector3.one;

					// Row y is relative to its header: half the header's height down, then one
					// pitch per row. Row 0 sits at -h/2-92 and row 1 at -h/2-184.
					float yInf = (-header.GetComponent<RectTransform>().rect.height / 2) - _offsetBetweenLines * i - _offsetBetweenLines;
					totalHeigth += -_offsetBetweenLines;

					data.Value[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0f, yInf, 0f);
				}
				// Each pass subscribes a new handler on the pooled header that forwards the click
				// through onButtonSpatialViewClick.
				header.onSpatialViewButtonClick += (p_listUserPerformanceVO, p_strategyText, p_strategy) => { HandleSpatialViewButtonClick(p_listUserPerformanceVO, p_strategyText, p_strategy); };
				row++;

			}

			totalHeigth -= 46;
			newRectHeight += totalHeigth * -1;
			// Viewport height is read from the panel's parent rect, not from the panel itself.
			_viewHeight = ((RectTransform)p_parentPanel.parent).rect.height;

			if (p_listStatsData.Count > 0)
			{
				// The panel's first child is hidden when sections exist and shown when there are
				// none. This relies on that child preceding the spawned headers, which SetParent
				// appends after it.
				p_parentPanel.transform.GetChild(0).gameObject.SetActive(false);

				// Only when content is taller than the viewport is the bottom edge pushed down by
				// the excess. For example, 690 of content in a 500 viewport gives offsetMin.y =
				// -190.
				if (newRectHeight - _viewHeight > 0)
				{
					p_parentPanel.offsetMax = new Vector2(0f, 0f);
					p_parentPanel.offsetMin = new Vector2(0f, -(newRectHeight - _viewHeight));
				}
				else
				{
					p_parentPanel.offsetMax = new Vector2(0f, 0f);
					p_parentPanel.offsetMin = new Vector2(0f, 0f);
				}
			}
			else
			{
				p_parentPanel.transform.GetChild(0).gameObject.SetActive(true);

				p_parentPanel.offsetMax = new Vector2(0f, 0f);
				p_parentPanel.offsetMin = new Vector2(0f, 0f);
			}

			CheckHeadersSnap();
		}

		public void DespawnTable()
		{
			for (int i = 0; i < _listHeaders.Count; i++)
			{
				_listHeaders[i].gameObject.SetActive(false);
				// A pinned header's inner transform may sit under the snap anchor, so it is moved
				// back before the header returns to the pool.
				_listHeaders[i].headersTransform.SetParent(_listHeaders[i].transform);

				PoolManager.Instance.Despawn(PoolManager.PoolType.STATS_HEAD, _listHeaders[i].gameObject);
			}

			foreach (var data in _listStatsInfo)
			{
				for (int i = 0; i < data.Value.Count; i++)
				{
					data.Value[i].gameObject.SetActive(false);

					PoolManager.Instance.Despawn(PoolManager.PoolType.STATS_INFO, data.Value[i].gameObject);
				}
			}

			_listHeaders.Clear();
			_listStatsInfo.Clear();
			_listUserPerformanceVO.Clear();
		}

		/// <summary>
		/// Headers run down the panel in list order, so those above the anchor form a prefix, and
		/// the loop keeps the last of them, the one currently passing the anchor.
		/// </summary>
		private void CheckHeadersSnap()
		{
			int snappedHeader = -1;
			for (int i = 0; i < _listHeaders.Count; i++)
            {
				// Every header's inner transform is first reset and returned to its own header
				// with default sorting, so at most one stays pinned afterwards.
				_listHeaders[i].headersTransform.localPosition = Vector3.zero;
				_listHeaders[i].headersTransform.localScale = Vector3.one;
				_listHeaders[i].headersTransform.sizeDelta = _listHeaders[i].GetComponent<RectTransform>().sizeDelta;

				if (_listHeaders[i].transform.localPosition.y + _parentPanel.transform.localPosition.y > _headerSnapTransform.localPosition.y)
				{
					snappedHeader = i;
				}

				_listHeaders[i].headersTransform.SetParent(_listHeaders[i].transform);
				_listHeaders[i].headersCanvas.sortingOrder = 2;
				_listHeaders[i].headersCanvas.overrideSorting = false;

			}

			if (snappedHeader != -1)
			{
				// The pinned header's inner transform moves under the snap anchor and sorts at 1,
				// below the order 2 given to the others.
				_listHeaders[snappedHeader].headersTransform.SetParent(_headerSnapTransform);
				_listHeaders[snappedHeader].headersCanvas.sortingOrder = 1;
				_listHeaders[snappedHeader].headersCanvas.overrideSorting = true;

				if (snappedHeader < _listHeaders.Count -1)
                {
					_listHeaders[snappedHeader].headersTransform.localPosition = Vector3.zero;

					int nextHeader = snappedHeader + 1;
					// When the next header comes within one header height of the anchor, its
					// override sorting at order 2 draws it over the pinned one as it pushes in.
					if(_listHeaders[nextHeader].transform.localPosition.y + _parentPanel.transform.localPosition.y > _headerSnapTransform.localPosition.y - _listHeaders[nextHeader].headersTransform.sizeDelta.y)
                    {
						_listHeaders[nextHeader].headersCanvas.overrideSorting = true;
					}
				}
			}
		}

		/// <summary>
		/// Forwards a header's click and does nothing if no handler is attached.
		/// </summary>
		private void HandleSpatialViewButtonClick(List<UserPerformanceVO> p_listUserPerformanceVO, string p_strategyText, StrategyType p_strategyType)
        {
			onButtonSpatialViewClick?.Invoke(p_listUserPerformanceVO, p_strategyText, p_strategyType);
        }
	}
}
