/*
 * Builds and drives a sortable table UI. Pooled column title objects are laid out left to right on
 * dataGroupsPanel, and pooled row objects are stacked downward on tableObjectsPanel. Each row gets
 * one data cell per existing column, looked up by that column's key. Clicking a row toggles a
 * single-row highlight. Dropping a dragged column title onto the yAxis target reorders the rows by
 * that column, largest first, and SortList then repositions every row and CanvasSizeRepost refits
 * the scrolling panel. AInitialize must run before any title drag, and columns must be added
 * before the rows that should show them.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Beltato;
using Beltato.Static;
using Beltato.Optimization.Render;
using System;
using Albeza;
using Albeza.TweenService;
using UnityEngine.EventSystems;

namespace Beltato{
    public class TableManager : MonoBehaviour
    {
        public GameObject dataGroupTittlePrefab;
        public GameObject securityTableLinePrefab;
        public GameObject securityTableDataPrefab;
        public GameObject dataGroupsPanel;
        public GameObject tableObjectsPanel;
        public RectTransform viewPanelRectTransform;
        public ScrollRect rightScrollRect;
        public ScrollRect leftScrollRect;
        public event Action onDisableInput;
        public event Action onEnableInput;
        /// <summary>
        /// X of the first column. Titles and cells both place column i at this value plus a
        /// per-column width times i.
        /// </summary>
        private const float _leftPosition = 146.5f;
        private const float _canvasSizeY = 10.03f;
        private List<SecurityTableData> _listSecurityData = new List<SecurityTableData>();
        /// <summary>
        /// Rows in display order. Sorting replaces this list with a reordered one, and SortList
        /// derives each row's y position from its index here, so list order is on-screen order.
        /// </summary>
        private List<GameObject> _listSecurityTableLine = new List<GameObject>();
        private List<GameObject> _listDataGroupTitleObject = new List<GameObject>();
        /// <summary>
        /// Every cell spawned for any row, kept so ReScaleAll can reset their scale.
        /// </summary>
        private List<GameObject> _listSecurityDataGameObject = new List<GameObject>();
        public RectTransform yAxis;
        /// <summary>
        /// Drives the yAxis fade-in started on drag. It is kept apart from _tweenService so a drop
        /// can cancel the fade-in without touching the fade-out.
        /// </summary>
        private ITweenService _boxFadeTweenService;
        private ITweenService _tweenService;
        /// <summary>
        /// Set once a title drag has started. A drop uses it to fade out from the yAxis's current
        /// alpha instead of from 1.
        /// </summary>
        private bool _ranBoxFade = false;

        public List<SecurityTableData> listSecurityData
        {
            get { return _listSecurityData; }
        }

        public List<GameObject> listSecurityTableLine
        {
            get { return _listSecurityTableLine; }
        }

        public List<GameObject> listDataGroupTitleObject
        {
            get { return _listDataGroupTitleObject; }
        }

        public List<GameObject> listSecurityDataGameObject
        {
            get { return _listSecurityDataGameObject; }
        }

        #region initialize

        /// <summary>
        /// A function for initialization.
        /// </summary>
        public void AInitialize()
        {
            // Both tween services are used by the title drag handlers, so this must run before any
            // title is dragged.
            _boxFadeTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            _tweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
        }

        /// <summary>
        /// Turns both scroll views on only when there are more than 18 rows, and sizes
        /// tableObjectsPanel from the counted rows. The bottom offset is the prefab row height
        /// times the count, minus p_pos and the view panel's y. Example: 20 rows of height 50 with
        /// p_pos 0 and view y 0 give a count of 2 and an offsetMin.y of -100. With 10 rows,
        /// scrolling is off and the count stays 10, giving -500.
        /// </summary>
        public void CanvasSizeRepost(float p_pos)
        {
            tableObjectsPanel.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;

            // Uses the prefab's height rather than a spawned row's, so rows are taken to share
            // that height.
            float tableObjectSize = securityTableLinePrefab.GetComponent<RectTransform>().sizeDelta.y;
            int listCount = _listSecurityTableLine.Count;
            if (listCount > 18)
            {
                rightScrollRect.enabled = true;
                leftScrollRect.enabled = true;
                listCount -= 18;
            }
            else
            {
                rightScrollRect.enabled = false;
                leftScrollRect.enabled = false;
            }
            tableObjectsPanel.GetComponent<RectTransform>().offsetMin = new Vector2(0, 0);
            // Pins the panel's top edge at minus the view panel's y before the bottom edge is set
            // below.
            tableObjectsPanel.GetComponent<RectTransform>().offsetMax = new Vector2(0, -viewPanelRectTransform.anchoredPosition3D.y);
            
            tableObjectsPanel.GetComponent<RectTransform>().offsetMin = new Vector2(0, -(tableObjectSize * listCount - p_pos - viewPanelRectTransform.anchoredPosition3D.y));
        }
        #endregion

        #region add

        public void AddNewData(SecurityTableData p_securityData)
        {
            _listSecurityData.Add(p_securityData);
        }

        public int GetSecurityTableDataListSize()
        {
            return _listSecurityData.Count;
        }

        public int GetDataGroupListSize()
        {
            return _listDataGroupTitleObject.Count;
        }

        /// <summary>
        /// Adds a column title whose x comes from how many titles exist already, so titles sit in
        /// creation order. With a title width of 125, the third title (index 2) lands at 146.5 +
        /// 250 = 396.5.
        /// </summary>
        public void NewDataGroup(string p_name, string p_key, int p_dataIndex)
        {
            int lastIndex = _listDataGroupTitleObject.Count;

            GameObject dataTag;
            dataTag = PoolManager.Instance.Spawn(PoolManager.PoolType.TABLE_TAG_TITTLE);


            dataTag.transform.SetParent(dataGroupsPanel.transform);

            dataTag.GetComponent<DataGroupManager>().dataTagNameString = p_name;
            dataTag.GetComponent<DataGroupManager>().dataKey = p_key;
            RectTransform dataTagRectTransform = dataTag.GetComponent<RectTransform>();
            float xSize = dataTagRectTransform.sizeDelta.x;
            dataTagRectTransform.anchoredPosition3D = new Vector3(_leftPosition + xSize * lastIndex, 0.0f, -1.0f);
            // p_dataIndex comes back as the index on drop, and SortListByInfo uses it to pick each
            // row's cell. Cells are indexed by title position.
            dataTag.GetComponent<DataGroupManager>().index = p_dataIndex;
            // The title's drag events route to the Drag region handlers, which run the yAxis fade
            // and the sort.
            dataTag.GetComponent<DataGroupManager>().onStartDrag += HandleStartTittleDrag;
            dataTag.GetComponent<DataGroupManager>().onUpdateDrag += HandleUpdateTittleDrag;
            dataTag.GetComponent<DataGroupManager>().onDrop += HandleDropTittleDrag;

            _listDataGroupTitleObject.Add(dataTag);
        }

        /// <summary>
        /// Adds a row whose cells cover only the titles that exist at this moment, one per title in
        /// title order, so GetObjectData(i) on the row returns the cell under title i. Titles added
        /// later get no cell in existing rows.
        /// </summary>
        public void NewTableObject(SecurityTableData p_securityData, BusinessObjectSerializedData p_businessObjectData)
        {
            int lastLineIndex = _listSecurityTableLine.Count;
            int lastDataIndex = _listDataGroupTitleObject.Count;

            GameObject securityLine = PoolManager.Instance.Spawn(PoolManager.PoolType.TABLE_LINE);
            securityLine.transform.SetParent(tableObjectsPanel.transform);

            RectTransform rectTransform = securityLine.GetComponent<RectTransform>();
            float ySize = securityLine.GetComponent<RectTransform>().sizeDelta.y;
            // Row n goes to y = -height * (n + 1), so with height 40 the first row sits at -40.
            // The fixed x matches the one SortList uses.
            rectTransform.anchoredPosition3D = new Vector3(-664.9485f, -ySize * (lastLineIndex + 1), -1.0f);
            securityLine.GetComponent<TableObjectManager>().tableObjectName = p_securityData.securityTableDataName;
            securityLine.GetComponent<TableObjectManager>().color = p_securityData.objectColor;
            securityLine.GetComponent<TableObjectManager>().serializedData = p_businessObjectData;
            for (int i = 0; i < lastDataIndex; i++)
            {

                // Each cell's text is the value p_securityData returns for that title's key.
                securityLine.GetComponent<TableObjectManager>().AddObjectDataToList(NewTableObjectData(p_securityData.GetData(_listDataGroupTitleObject[i].GetComponent<DataGroupManager>().dataKey), i, securityLine.transform, _listDataGroupTitleObject[i].GetComponent<DataGroupManager>().dataKey));
            }

            // The listener does not capture its row. HighlightLine finds the clicked row through
            // the EventSystem's current selection.
            securityLine.GetComponent<Button>().onClick.AddListener(() => { HighlightLine(); });

            _listSecurityTableLine.Add(securityLine);
        }

        /// <summary>
        /// Spawns one cell under a row and records it in _listSecurityDataGameObject for
        /// ReScaleAll.
        /// </summary>
        private GameObject NewTableObjectData(string p_data, int p_index, Transform p_parent, string p_key)
        {
            GameObject dataTag = PoolManager.Instance.Spawn(PoolManager.PoolType.TABLE_TAG_DATA);
            _listSecurityDataGameObject.Add(dataTag);

            dataTag.transform.SetParent(p_parent);

            // Cell width is fixed at 125 while titles use their own width, so cells line up under
            // titles only when a title is 125 wide.
            float dataXSize = 125.0f;
            dataTag.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(_leftPosition + dataXSize * p_index, 0, -1);
            dataTag.GetComponent<TableDataManager>().tagGroup = p_key;
            dataTag.GetComponent<TableDataManager>().data = p_data;

            return dataTag;
        }
        #endregion

        /// <summary>
        /// Toggles the highlight of the selected row. Clicking a highlighted row clears every row.
        /// Clicking any other row clears every row and then highlights that row alone. Nothing
        /// happens when no object is selected.
        /// </summary>
        public void HighlightLine()
        {
            GameObject highlightedObject = EventSystem.current.currentSelectedGameObject;
            if (highlightedObject != null)
            {
                if (highlightedObject.GetComponent<TableObjectManager>().highlighted)
                {
                    for (int i = 0; i < _listSecurityTableLine.Count; i++)
                    {
                        _listSecurityTableLine[i].GetComponent<TableObjectManager>().SetHighlightState(false);
                    }
                    return;
                }
                else
                {
                    for (int i = 0; i < _listSecurityTableLine.Count; i++)
                    {
                        _listSecurityTableLine[i].GetComponent<TableObjectManager>().SetHighlightState(false);
                    }

                    highlightedObject.GetComponent<TableObjectManager>().SetHighlightState(true);
                }
            }


        }

        /// <summary>
        /// Clears every highlight, sets each row's Button to the value, and does the same for the
        /// first ScrollRect found on this object or its children.
        /// </summary>
        public bool Interaction
        {
            set
            {
                for (int i = 0; i < _listSecurityTableLine.Count; i++)
                {
                    _listSecurityTableLine[i].GetComponent<TableObjectManager>().SetHighlightState(false);
                    _listSecurityTableLine[i].GetComponent<Button>().enabled = value;
                }
                GetComponentInChildren<ScrollRect>().enabled = value;
            }
        }

        #region sort
        /// <summary>
        /// Orders rows by their displayed name using List.Sort's default string comparison. It
        /// rebuilds the row list by matching each sorted name to the first row with that name, then
        /// repositions through SortList. The attribute also lists it in the component's Inspector
        /// context menu.
        /// </summary>
        [ContextMenu("DebugMethod")]
        public void SortListByName()
        {
            List<string> stringList = new List<string>();
            List<GameObject> localGameObjectList = new List<GameObject>();

            for (int i = 0; i < _listSecurityTableLine.Count; i++)
            {
                stringList.Add(_listSecurityTableLine[i].GetComponent<TableObjectManager>().tableObjectName);
            }

            stringList.Sort();

            for (int i = 0; i < stringList.Count; i++)
            {
                for (int j = 0; j < stringList.Count; j++)
                {
                    if (stringList[i] == _listSecurityTableLine[j].GetComponent<TableObjectManager>().tableObjectName)
                    {
                        localGameObjectList.Add(_listSecurityTableLine[j]);
                        break;
                    }
                }
            }

            _listSecurityTableLine = localGameObjectList;
            SortList();

        }

        /// <summary>
        /// Orders rows by the numeric value in cell p_infoIndex, largest first, with empty cells
        /// last in their previous order. Keys are collected and sorted ascending, then walked from
        /// the end, and each key is matched to an unused row whose parsed value equals it, scanning
        /// rows from the last. Example: cells 3, empty and 7 give keys [3, -9999, 7], sorted to
        /// [-9999, 3, 7]. Key 7 picks row 2, key 3 picks row 0, and empty row 1 is appended last.
        /// </summary>
        public void SortListByInfo(int p_infoIndex)
        {
            float[] floatList = new float[_listSecurityTableLine.Count];
            // Holds each row's index and is overwritten with -1 once the row is placed. Only the
            // -1 marker is ever tested.
            List<int> tempIntList = new List<int>();
            List<GameObject> localGameObjectList = new List<GameObject>();

            for (int i = 0; i < floatList.Length; i++)
            {
                // Empty cells get -9999 so they sort to the low end. The matching pass skips empty
                // cells, so only the final loop places them.
                if (_listSecurityTableLine[i].GetComponent<TableObjectManager>().GetObjectData(p_infoIndex).GetComponent<TableDataManager>().data == string.Empty)
                {
                    floatList[i] = -9999;
                }

                if (_listSecurityTableLine[i].GetComponent<TableObjectManager>().GetObjectData(p_infoIndex).GetComponent<TableDataManager>().data != string.Empty)
                {
                    string tableTag = _listSecurityTableLine[i].GetComponent<TableObjectManager>().GetObjectData(p_infoIndex).GetComponent<TableDataManager>().tagGroup;
                    // Shares and GainLoss% cells are keyed by their realShareValue and
                    // realGainLossValue strings rather than their displayed text.
                    if (tableTag == "Shares")
                    {
                        floatList[i] = float.Parse(_listSecurityTableLine[i].GetComponent<TableObjectManager>().GetObjectData(p_infoIndex).GetComponent<TableDataManager>().realShareValue);//numbers
                    }
                    else if (tableTag == "GainLoss%")
                    {
                        floatList[i] = float.Parse(_listSecurityTableLine[i].GetComponent<TableObjectManager>().GetObjectData(p_infoIndex).GetComponent<TableDataManager>().realGainLossValue);
                    }
                    else
                    {
                        string valueString = _listSecurityTableLine[i].GetComponent<TableObjectManager>().GetObjectData(p_infoIndex).GetComponent<TableDataManager>().data;
                        if (valueString.Contains(BeltatoBackend.instance.UserManager.GetCurrencySymbol()))
                        {
                            // Trim removes any of the characters B and the currency symbol from
                            // both ends, not the substring. With a symbol of $, both B$12.5 and
                            // 12.5$ become 12.5.
                            string stringToRemove = "B" + BeltatoBackend.instance.UserManager.GetCurrencySymbol();
                            valueString = valueString.Trim(stringToRemove.ToCharArray());
                        }
                        // float.Parse uses the current culture and throws on text that is still
                        // not a number after trimming.
                        floatList[i] = float.Parse(valueString);
                    }
                }

                tempIntList.Add(i);
            }

            Array.Sort(floatList);

            // Walking the sorted keys from the end gives descending order. The parsing below
            // repeats the first loop's rules, so each key equals the key of the row it came from.
            for (int i = floatList.Length - 1; i >= 0; i--)
            {
                for (int o = floatList.Length - 1; o >= 0; o--)
                {
                    if (_listSecurityTableLine[o].GetComponent<TableObjectManager>().GetObjectData(p_infoIndex).GetComponent<TableDataManager>().data != string.Empty && tempIntList[o] != -1)
                    {
                        string tableTag = _listSecurityTableLine[o].GetComponent<TableObjectManager>().GetObjectData(p_infoIndex).GetComponent<TableDataManager>().tagGroup;
                        if (tableTag == "Shares")
                        {
                            if (floatList[i] == float.Parse(_listSecurityTableLine[o].GetComponent<TableObjectManager>().GetObjectData(p_infoIndex).GetComponent<TableDataManager>().realShareValue))
                            {
                                localGameObjectList.Add(_listSecurityTableLine[o]);
                                // Marking the row as used makes rows with equal values take
                                // successive keys instead of the same row twice.
                                tempIntList[o] = -1;
                                break;
                            }
                        }
                        else if (tableTag == "GainLoss%")
                        {
                            if (floatList[i] == float.Parse(_listSecurityTableLine[o].GetComponent<TableObjectManager>().GetObjectData(p_infoIndex).GetComponent<TableDataManager>().realGainLossValue))
                            {
                                localGameObjectList.Add(_listSecurityTableLine[o]);
                                tempIntList[o] = -1;
                                break;
                            }
                        }
                        else
                        {
                            string valueString = _listSecurityTableLine[o].GetComponent<TableObjectManager>().GetObjectData(p_infoIndex).GetComponent<TableDataManager>().data;
                            if (valueString.Contains(BeltatoBackend.instance.UserManager.GetCurrencySymbol()))
                            {
                                string stringToRemove = "B" + BeltatoBackend.instance.UserManager.GetCurrencySymbol();
                                valueString = valueString.Trim(stringToRemove.ToCharArray());
                            }
                            if (floatList[i] == float.Parse(valueString))
                            {
                                localGameObjectList.Add(_listSecurityTableLine[o]);
                                tempIntList[o] = -1;
                                break;
                            }
                        }
                    }
                }
            }

            // Rows not placed above, such as those with empty cells, are appended in their
            // previous order.
            for (int i = 0; i < tempIntList.Count; i++)
            {
                if (tempIntList[i] != -1)
                {
                    localGameObjectList.Add(_listSecurityTableLine[i]);
                }
            }



            _listSecurityTableLine = localGameObjectList;
            SortList();
            CanvasSizeRepost(0);


        }

        /// <summary>
        /// Places each row from its list index with the same x and spacing as NewTableObject, at z
        /// -0.5, then refits the panel.
        /// </summary>
        public void SortList()
        {
            for (int i = 0; i < _listSecurityTableLine.Count; i++)
            {
                float yPos = _listSecurityTableLine[i].GetComponent<RectTransform>().sizeDelta.y;
                _listSecurityTableLine[i].GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-664.9485f, -yPos * (i + 1), -0.5f);
            }

            CanvasSizeRepost(0);
        }

        #endregion

        #region Drag
        /// <summary>
        /// Starts a title drag. Title input stays locked and onDisableInput stays raised until the
        /// drop's timer runs. The yAxis target is shown and its alpha is faded in.
        /// </summary>
        private void HandleStartTittleDrag()
        {
            DisableInputs();

            yAxis.gameObject.SetActive(true);
            _ranBoxFade = true;
            _boxFadeTweenService.StartNewTween(0.0f, 1.0f, 1.0f, EaseType.CUBIC_OUT, (float p_alpha) =>
            {
                // Each tween step copies the current color and replaces only its alpha, so the
                // white or yellow tint set during the drag stays while the fade runs.
                Color tempColor = yAxis.gameObject.GetComponent<Image>().color;
                tempColor.a = p_alpha;
                yAxis.gameObject.GetComponent<Image>().color = tempColor;
            });
        }

        private void HandleUpdateTittleDrag(Vector2 p_dropPosition)
        {
            // Color.white and Color.yellow carry an alpha of 1, replacing whatever alpha the
            // fade-in had reached. The pointer test uses Camera.main.
            if (RectTransformUtility.RectangleContainsScreenPoint(yAxis, p_dropPosition, Camera.main))
            {
                yAxis.gameObject.GetComponent<Image>().color = Color.white;
            }
            else
            {
                yAxis.gameObject.GetComponent<Image>().color = Color.yellow;
            }


        }

        /// <summary>
        /// Ends a title drag. A drop inside yAxis plays the title's fade animation and sorts rows
        /// by the title's index; otherwise the title animates back. Either way, yAxis fades out.
        /// </summary>
        private void HandleDropTittleDrag(Vector2 p_dropPosition, GameObject p_tag, int p_index)
        {
            if (RectTransformUtility.RectangleContainsScreenPoint(yAxis, p_dropPosition, Camera.main))
            {
                p_tag.GetComponent<DataGroupManager>().TittleFadeAnimation();
                SortListByInfo(p_index);
            }
            else
            {
                p_tag.GetComponent<DataGroupManager>().TittleBackAnimation();
            }

            // Cancelling the fade-in and starting from its current alpha avoids a jump when the
            // drop comes before the fade-in ends.
            if (_ranBoxFade)
            {
                _boxFadeTweenService.CancelTween();
                _tweenService.StartNewTween(yAxis.GetComponent<Image>().color.a, 0.0f, 0.5f, EaseType.CUBIC_OUT, (float p_alpha) =>
                {
                    Color tempColor = yAxis.gameObject.GetComponent<Image>().color;
                    tempColor.a = p_alpha;
                    yAxis.gameObject.GetComponent<Image>().color = tempColor;
                });
            }
            else
            {
                _tweenService.StartNewTween(1.0f, 0.0f, 0.5f, EaseType.CUBIC_OUT, (float p_alpha) =>
                {
                    Color tempColor = yAxis.gameObject.GetComponent<Image>().color;
                    tempColor.a = p_alpha;
                    yAxis.gameObject.GetComponent<Image>().color = tempColor;
                });
            }
            // Input is restored only here, after a 1.2 s wait that is longer than the 0.5 given to
            // the fade-out, so yAxis is hidden only after that fade.
            Timer.WaitSeconds(1.2f, () =>
            {
                yAxis.gameObject.SetActive(false);
                EnableInputs();
            });
        }
        #endregion

        /// <summary>
        /// SetParent with one argument keeps world scale, so objects parented under a scaled canvas
        /// can end up with a local scale other than one. This resets titles, rows and cells to one.
        /// </summary>
        public void ReScaleAll()
        {
            for (int i = 0; i < _listDataGroupTitleObject.Count; i++)
            {
                _listDataGroupTitleObject[i].transform.localScale = Vector3.one;
            }
            for (int i = 0; i < _listSecurityTableLine.Count; i++)
            {
                _listSecurityTableLine[i].transform.localScale = Vector3.one;
            }
            for (int i = 0; i < _listSecurityDataGameObject.Count; i++)
            {
                _listSecurityDataGameObject[i].transform.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// Locks only the title objects and then raises onDisableInput. EnableInputs reverses both.
        /// </summary>
        public void DisableInputs()
        {
            for (int i = 0; i < _listDataGroupTitleObject.Count; i++)
            {
                _listDataGroupTitleObject[i].GetComponent<DataGroupManager>().interactable = false;
            }
            if (onDisableInput != null)
            {
                onDisableInput();
            }
        }
        public void EnableInputs()
        {
            for (int i = 0; i < _listDataGroupTitleObject.Count; i++)
            {
                _listDataGroupTitleObject[i].GetComponent<DataGroupManager>().interactable = true;
            }
            if (onEnableInput != null)
            {
                onEnableInput();
            }
        }

        /// <summary>
        /// While one scroll view is selected, the other is turned off. Which one is chosen by
        /// whether the selected view's name contains Right or Left. OnDeselectScroller turns both
        /// back on.
        /// </summary>
        public void OnSelectScroller(ScrollRect p_scroller)
        {
            if(p_scroller.name.Contains("Right"))
            {
                leftScrollRect.enabled = false;
            }
            else if(p_scroller.name.Contains("Left"))
            {
                rightScrollRect.enabled = false;
            }
        }

        public void OnDeselectScroller()
        {
            rightScrollRect.enabled = true;
            leftScrollRect.enabled = true;
        }
    }
}
