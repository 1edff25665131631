/*
 * Provides a lazily created, scene-persistent popup manager: the first read of instance loads the
 * PopupManager prefab from Resources, keeps it across scene loads, points its Canvas at the UI
 * overlay camera (or the main camera when there is no CameraManager), and parents a
 * PremiumFeaturePopup under it.
 */
using UnityEngine;
using Beltato;

[RequireComponent(typeof(Canvas))]
public class PopupManager : MonoBehaviour {

    private static PopupManager _instance;

    private Canvas _canvas;

    #region ACCESSORS

    public static PopupManager instance {
        get { 
            return _instance == null ? _instance = Instantiate() : _instance;
        }
    }

    #endregion

    #region GETTERS

    public Canvas GetPopupCanvas() {
        return _canvas;
    }

    #endregion

    private static PopupManager Instantiate() {
        GameObject popupManagerPrefab = Resources.Load("Beltato/Static/PopupManager") as GameObject;
        GameObject popupInputBlockerPrefab = Resources.Load("Beltato/Static/PremiumFeaturesPopup") as GameObject;
        // These calls take arguments, so they resolve to Unity's Object.Instantiate overloads, not
        // this parameterless method.
        PopupManager popupManager = Instantiate(popupManagerPrefab, Vector3.zero, Quaternion.identity).GetComponent<PopupManager>();
        DontDestroyOnLoad(popupManager);

        popupManager._canvas = popupManager.GetComponent<Canvas>();
        popupManager._canvas.worldCamera = CameraManager.instance == null ? Camera.main : CameraManager.instance.cameraGameUIOverlay;

        popupManager.premiumFeaturePopup = Instantiate(popupInputBlockerPrefab, popupManager.transform).GetComponent<PremiumFeaturePopup>();
        
        return popupManager;
    }

    #region Features Popup

    public Beltato.PremiumFeaturePopup premiumFeaturePopup { get; private set; }

    #endregion
}
