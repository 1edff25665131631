/*
 * Keeps the flat list of table-of-contents elements. It finds the element that follows a given one
 * and updates lock status from premium features. Nothing works until UpdateTOCElementData supplies
 * the list. Lookups then return null, and lock updates do nothing.
 */
using System.Collections.Generic;
using Beltato;

public class TOCDataService {
    List<DefaultTOCElementData> _listTOCElementData;

    public void UpdateTOCElementData(List<DefaultTOCElementData> p_listTOCElementData) {
        _listTOCElementData = p_listTOCElementData;
    }

    /// <summary>
    /// Expects p_contentID to name a child whose parent is in the list. The next element is the
    /// sibling with the smallest numOrder above the current one. If none exists, it is the
    /// lowest-ordered child of the top-level element (parent_id 0) with the smallest numOrder above
    /// the parent's. For example, with siblings ordered 1, 2 and 3, element 2 gives 3, while
    /// element 3 gives the first child of the next parent. It returns null at the end.
    /// </summary>
    public DefaultTOCElementData GetNextTocElementDataFromID(int p_contentID) {
        if (_listTOCElementData == null) {
            return null;
        }
        DefaultTOCElementData currentElementData = _listTOCElementData.Find(__data => __data.tocVO.id == p_contentID);
        DefaultTOCElementData currentParent = _listTOCElementData.Find(
            __parent => __parent.tocVO.id == currentElementData.tocVO.parent_id);
        // find right blocks that have smallest numOrder among the elements of the same parent
        List<BaseTOCElementData> siblingsOfCurrent = currentParent.listChildren.FindAll(__sib => __sib.tocVO.numOrder > currentElementData.tocVO.numOrder);
        DefaultTOCElementData nextElementData = GetMinNumOrder(siblingsOfCurrent);
        //if there's no right siblings of child element, find the right siblings of parent element
        if (nextElementData == null) {
            List<DefaultTOCElementData> siblingsOfCurrentParent = _listTOCElementData.FindAll(
                __parent => __parent.tocVO.parent_id == 0 && __parent.tocVO.numOrder > currentParent.tocVO.numOrder);

            DefaultTOCElementData nextParent = GetMinNumOrder(siblingsOfCurrentParent.ConvertAll(x => (BaseTOCElementData)x));
            if (nextParent != null) {
                siblingsOfCurrent = nextParent.listChildren;
                nextElementData = GetMinNumOrder(siblingsOfCurrent);
            }
        }
        return nextElementData;
    }

    /// <summary>
    /// A linear scan in which the first of equal minimums wins. It returns null for a null or empty
    /// list, or when the minimum is not a DefaultTOCElementData.
    /// </summary>
    public DefaultTOCElementData GetMinNumOrder(List<BaseTOCElementData> p_list) {
        if (p_list != null && p_list.Count > 0) {
            BaseTOCElementData result = p_list[0];
            for (int i = 1; i < p_list.Count; i++) {
                if (p_list[i].tocVO.numOrder < result.tocVO.numOrder) {
                    result = p_list[i];
                }
            }
            return result as DefaultTOCElementData;
        }
        return null;
    }


    /// <summary>
    /// Returns true when a next element exists and passes that element back through p_tocElement.
    /// </summary>
    public bool GetNextTocElementDataFromID(int p_tocId, out DefaultTOCElementData p_tocElement) {
        p_tocElement = GetNextTocElementDataFromID(p_tocId);
        return p_tocElement != null;
    }

    /// <summary>
    /// True only when a next element exists and is not locked.
    /// </summary>
    public bool IsNextTOCElementAvailable(int p_contentID) {
        DefaultTOCElementData tocElementData;
        if (GetNextTocElementDataFromID(p_contentID, out tocElementData) && !tocElementData.isLocked) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Each parent is locked when its premium feature is not enabled, and its children get the same
    /// value. Children whose parent is not in the list keep their status.
    /// </summary>
    public void UpdateTOCElementsLockStatus() {
        if (_listTOCElementData == null)
            return;

        for (int i = 0; i < _listTOCElementData.Count; i++) {

            if (_listTOCElementData[i].isParent) {
                bool value = !BeltatoBackend.instance.InAppPurchaseManager.IsPremiumFeatureEnabled(_listTOCElementData[i].tocVO.feature);
                _listTOCElementData[i].UpdateLockedStatus(value);
                List<DefaultTOCElementData> foundChildren = _listTOCElementData.FindAll(
                    tocElem => tocElem.isChild && tocElem.parent.contentID == _listTOCElementData[i].contentID);

                foreach (var child in foundChildren) {
                    child.UpdateLockedStatus(value);
                }
            }
        }

    }

}
