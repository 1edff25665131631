/*
 * Maps a screen position to what lies under it by testing one collision layer per camera, front to
 * back. Initialize must run before Raycast. It gives each camera either a UI layer, built from the
 * canvases bound to it, or a 3D physics layer using its culling mask, then orders the layers by
 * camera depth. Raycast stops at the first layer that reports a hit, and a UI hit sets
 * IsRaycastOverUI and returns false.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// An abstraction of a Physics Raycast result on a 3d collision object.
/// </summary>
public struct ScreenRaycastData
{
    /// <summary>
    /// Selects which of the two hit fields below holds the result; the other stays at its default.
    /// </summary>
    public bool Is2D;
    public RaycastHit Hit3D;
    public RaycastHit2D Hit2D;

    /// <summary>
    /// Reads the collider from the field Is2D selects and returns null when it has none, as with a
    /// miss or a default struct.
    /// </summary>
    public GameObject GameObject
    {
        get
        {
            if (Is2D)
            {
                if (Hit2D.collider)
                    return Hit2D.collider.gameObject;
                else
                    return null;
            }
            else
            {
                if (Hit3D.collider)
                    return Hit3D.collider.gameObject;
                else
                    return null;
            }
        }
    }
}

public interface ICollisionLayer
{
    ScreenRaycaster.CollisionLayerType GetLayerType();
    bool RaycastLayer(Vector2 p_screenPos, out ScreenRaycastData p_hitData);
}

public class CollisionLayer3D : ICollisionLayer
{
    public LayerMask _layerMask;
    private Camera _camera;
    private float _rayThickness;

    public CollisionLayer3D(Camera p_camera, LayerMask p_layer, float p_rayThickness = 0f)
    {
        _camera = p_camera;
        _layerMask = p_layer;
        _rayThickness = p_rayThickness;
    }

    public ScreenRaycaster.CollisionLayerType GetLayerType()
    {
        return ScreenRaycaster.CollisionLayerType.LAYER_3D;
    }

    public bool RaycastLayer(Vector2 p_screenPos, out ScreenRaycastData p_hitData)
    {
        Ray ray = _camera.ScreenPointToRay(p_screenPos);

        bool isCollision = false;
        p_hitData = new ScreenRaycastData();
        p_hitData.Is2D = false;

        // A positive thickness sweeps a sphere of half that width, so 0.2 gives radius 0.1; zero
        // or less casts a plain ray, both of unlimited length.
        if (_rayThickness > 0f)
        {
            isCollision = Physics.SphereCast(ray, 0.5f * _rayThickness, out p_hitData.Hit3D, float.PositiveInfinity, _layerMask);
        }
        else
        {
            isCollision = Physics.Raycast(ray, out p_hitData.Hit3D, float.PositiveInfinity, _layerMask);
        }

        return isCollision;
    }
}

public class CollisionLayerUI : ICollisionLayer
{
    public List<GraphicRaycaster> _raycasterList;

    public CollisionLayerUI(List<GraphicRaycaster> p_raycaster)
    {
        _raycasterList = p_raycaster;
    }

    public ScreenRaycaster.CollisionLayerType GetLayerType()
    {
        return ScreenRaycaster.CollisionLayerType.LAYER_UI;
    }

    public bool RaycastLayer(Vector2 p_screenPos, out ScreenRaycastData p_hitData)
    {
        List<RaycastResult> aResults = new List<RaycastResult>();

        // One pointer on the current EventSystem is shared by every raycaster, and their results
        // are merged into one list.
        var pointer = new PointerEventData(EventSystem.current);
        pointer.position = p_screenPos;

        foreach (var raycaster in _raycasterList)
        {
            List<RaycastResult> raycastResult = new List<RaycastResult>();
            raycaster.Raycast(pointer, raycastResult);
            aResults.AddRange(raycastResult);
        }

        // UI hits carry no collider data, so the struct stays default and its GameObject is null;
        // only the returned boolean matters.
        p_hitData = new ScreenRaycastData();

        return aResults != null && aResults.Count > 0;
    }
}

/// <summary>
/// Helper method to compute the screen raycast for FingerGestures.
/// </summary>
[AddComponentMenu("FingerGestures/Components/Screen Raycaster")]
public class ScreenRaycaster : MonoBehaviour
{
    public enum CollisionLayerType
    {
        LAYER_3D,
        LAYER_2D,
        LAYER_UI
    }

    public List<Camera> _cameras;
    public float RayThickness;
    public bool VisualizeRaycasts = true;

    public bool UsePhysics2D = true;

    private Camera _mainCam;
    private List<ICollisionLayer> _collisionLayers;
    public static bool IsRaycastOverUI { private set; get; }

    /// <summary>
    /// A camera with at least one canvas whose worldCamera is that camera gets only a UI layer and
    /// no 3D layer.
    /// </summary>
    public void Initialize(List<Canvas> p_sceneCanvas)
    {
        _mainCam = Camera.main;

        List<KeyValuePair<float, ICollisionLayer>> __collisionLayers = new List<KeyValuePair<float, ICollisionLayer>>();
        foreach (var __cam in _cameras)
        {
            List<Canvas> __WorldSpaceCanvas = p_sceneCanvas.Where((__canvas) =>
                __canvas.worldCamera == __cam).ToList();

            if (__WorldSpaceCanvas.Count > 0)
            {
                // Canvases without a GraphicRaycaster are dropped, so the list can end up empty
                // and that layer then never hits.
                List<GraphicRaycaster> __RaycastUi = __WorldSpaceCanvas.Select(__c => __c.GetComponent<GraphicRaycaster>()).Where(__r => __r != null).ToList();
                // Cameras that share a depth each keep their own layer.
                __collisionLayers.Add(new KeyValuePair<float, ICollisionLayer>(__cam.depth, new CollisionLayerUI(__RaycastUi)));
            }
            else
                __collisionLayers.Add(new KeyValuePair<float, ICollisionLayer>(__cam.depth, new CollisionLayer3D(__cam, __cam.cullingMask, 0)));
        }

        // Sorting descending by depth puts the highest-depth, frontmost camera first.
        _collisionLayers = __collisionLayers.OrderByDescending(x => x.Key).Select(x => x.Value).ToList();
    }

    public bool Raycast(Vector2 screenPos, out ScreenRaycastData hitData)
    {
        IsRaycastOverUI = false;
        hitData = new ScreenRaycastData();

        // Without a usable main camera nothing is tested, even though each layer casts through its
        // own camera.
        if (!_mainCam || !_mainCam.enabled || !_mainCam.gameObject.activeInHierarchy)
            return false;

        foreach (var cam in _collisionLayers)
        {
            // Example: a depth 1 camera with canvases and a depth 0 scene camera. A touch on a
            // button stops at the UI layer and returns false, while a touch elsewhere falls
            // through to the 3D layer and returns true.
            if (cam.RaycastLayer(screenPos, out hitData))
            {
                IsRaycastOverUI = cam.GetLayerType() == CollisionLayerType.LAYER_UI;
                return !IsRaycastOverUI;
            }
        }

        // No hit: hitData holds the last layer's miss result, or the default when there are no
        // layers.
        return false;
    }
}
