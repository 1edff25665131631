/*
 * Holds one table row's state. Its name and color live directly in nameText and nameImage, and its
 * cells are kept in the order they are added, so GetObjectData(i) returns the cell for column i.
 * Highlight and alpha changes are pushed to the cells and to the name visuals.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Beltato;

namespace Beltato{
    public class TableObjectManager : MonoBehaviour
    {
    	public RectTransform securityTableObject;
        public BusinessObjectSerializedData serializedData;
        /// <summary>
        /// Cells in column order. ClearDataList empties only this list and leaves the cell objects
        /// in place.
        /// </summary>
        private List<GameObject> _objectsDataList = new List<GameObject>();
        public Text nameText;
        public Image nameImage;
        private bool _highlighted = false;

        public string tableObjectName
        {
            set { nameText.text = value; }
            get { return nameText.text; }
        }

        public Color color
        {
            set { nameImage.color = value; }
            get { return nameImage.color; }
        }

        public void AddObjectDataToList(GameObject p_newData)
        {
        	_objectsDataList.Add(p_newData);
        }

        public void ClearDataList()
        {
            _objectsDataList.Clear();
        }

        /// <summary>
        /// Throws when p_index is outside the range of cells added so far.
        /// </summary>
        public GameObject GetObjectData(int p_index)
        {
        	return _objectsDataList[p_index];
        }

        public bool highlighted
        {
            get { return _highlighted; }
        }

        /// <summary>
        /// Stores the state and copies it to every cell, keeping the row and its cells in step.
        /// </summary>
        public void SetHighlightState(bool p_state)
        {
            _highlighted = p_state;
            for (int i =0; i < _objectsDataList.Count; i++)
            {
                _objectsDataList[i].GetComponent<TableDataManager>().highlightState = _highlighted;
            }
        }

        public void SetAlpha(float p_alpha)
        {
            Color tempColor = nameText.color;
            tempColor.a = p_alpha;
            nameText.color = tempColor;
            tempColor = nameImage.color;
            tempColor.a = p_alpha;
            nameImage.color = tempColor;
            // An alpha of zero or below deactivates the whole row, and any positive alpha
            // reactivates it.
            if (p_alpha > 0.0f)
            {
                gameObject.SetActive(true);
            }
            else
            {
                gameObject.SetActive(false);
            }

        }

        public float GetAlpha()
        {
            return nameImage.color.a;
        }
    }
}
