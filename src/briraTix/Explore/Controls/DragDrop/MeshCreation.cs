using UnityEngine;

namespace briraTix.Explore.Controls.DragDrop
{
    /// <summary>
    /// Builds the meshes of the drag and drop controls.
    /// </summary>
    public static class MeshCreation
    {
        /// <summary>
        /// Width of the box's border, as a share of its shorter side.
        /// </summary>
        private const float BORDER_RATIO = 0.08f;

        /// <summary>
        /// A flat rectangular frame tinted p_color, created as a child of p_parent at its place.
        /// With p_fitToParent the frame takes the size of the parent's renderer; otherwise it is
        /// one local unit wide, the size of a unit mesh on the parent.
        /// </summary>
        public static GameObject NewSelectionBoxGameObject(Transform p_parent, Color p_color, bool p_fitToParent)
        {
            GameObject l_box = new GameObject("SelectionBox");
            l_box.transform.SetParent(p_parent, false);

            Vector2 l_size = Vector2.one;
            Renderer l_parentRenderer = p_parent.GetComponent<Renderer>();
            Vector3 l_scale = p_parent.lossyScale;
            if (p_fitToParent && l_parentRenderer != null && l_scale.x != 0f && l_scale.y != 0f)
            {
                Vector3 l_worldSize = l_parentRenderer.bounds.size;
                l_size = new Vector2(l_worldSize.x / Mathf.Abs(l_scale.x), l_worldSize.y / Mathf.Abs(l_scale.y));
            }

            float l_halfWidth = l_size.x * 0.5f;
            float l_halfHeight = l_size.y * 0.5f;
            float l_border = Mathf.Min(l_size.x, l_size.y) * BORDER_RATIO;

            Mesh l_mesh = new Mesh();
            // Outer corners 0-3 and inner corners 4-7, counter-clockwise from the bottom left.
            l_mesh.vertices = new Vector3[]
            {
                new Vector3(-l_halfWidth, -l_halfHeight, 0f),
                new Vector3(l_halfWidth, -l_halfHeight, 0f),
                new Vector3(l_halfWidth, l_halfHeight, 0f),
                new Vector3(-l_halfWidth, l_halfHeight, 0f),
                new Vector3(-l_halfWidth + l_border, -l_halfHeight + l_border, 0f),
                new Vector3(l_halfWidth - l_border, -l_halfHeight + l_border, 0f),
                new Vector3(l_halfWidth - l_border, l_halfHeight - l_border, 0f),
                new Vector3(-l_halfWidth + l_border, l_halfHeight - l_border, 0f)
            };
            // Two triangles per side, facing the camera (towards negative z).
            l_mesh.triangles = new int[]
            {
                0, 4, 1, 1, 4, 5,
                1, 5, 2, 2, 5, 6,
                2, 6, 3, 3, 6, 7,
                3, 7, 0, 0, 7, 4
            };

            l_box.AddComponent<MeshFilter>().mesh = l_mesh;
            l_box.AddComponent<MeshRenderer>().material.color = p_color;

            return l_box;
        }
    }
}
