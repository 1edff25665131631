/*
 * Builds a flat mesh that fills the area between a polyline and a horizontal base Y. Each line
 * point adds a bottom vertex at the base and a top vertex at the point's Y, and neighbouring pairs
 * are joined by two triangles. Where a segment crosses the base, an extra vertex is placed at the
 * crossing and each side forms one triangle that meets at it. BuildVolume fills the arrays,
 * CreateVolume loads them into a new Mesh and sets material vectors, and UpdateLinePosition passes
 * a position to the material.
 */
using System.Collections.Generic;
using UnityEngine;

public class LineVolume : MonoBehaviour
{
    /// <summary>
    /// Filled by BuildVolume and read straight afterwards by CreateVolume; they hold data only
    /// after a build.
    /// </summary>
    private Vector3[] _builtVertices;
    private Vector2[] _builtUVs;
    private int[] _builtTriangles;
    private Vector3[] _builtNormals;
    /// <summary>
    /// At least one segment, and so two points, is needed to make any triangle.
    /// </summary>
    private static readonly int _minimumNumberOfLinePositionsToCreateAVolume = 2;


    [SerializeField]
    private MeshFilter _meshFilter;
    [SerializeField]
    private MeshRenderer _meshRenderer;

    public void CreateVolume(List<Vector3> p_linePositions, float p_baseYValue, float p_worldYScale)
    {
        if (p_linePositions.Count >= _minimumNumberOfLinePositionsToCreateAVolume)
        {
            BuildVolume(p_linePositions, p_baseYValue);
            // Vertices are assigned before triangles because Unity checks triangle indices against
            // the mesh's current vertex count.
            Mesh mesh = new Mesh();
            _meshFilter.mesh = mesh;

            mesh.vertices = _builtVertices;
            mesh.uv = _builtUVs;
            mesh.triangles = _builtTriangles;
            mesh.normals = _builtNormals;

            // Reading .material gives this renderer its own material instance; the Y component
            // carries p_worldYScale.
            _meshRenderer.material.SetVector("_CardLocalScale", new Vector4(99, p_worldYScale, 0, 0));
            _meshRenderer.material.SetVector("_TransformLocalScale", new Vector4(1, 1, 1, 1));
        }
        else
        {
            Debug.LogWarning("Not enough points to create a volume");
        }        
    }

    public void UpdateLinePosition(Vector3 p_transformLocalPosition)
    {
        // The three-argument Vector4 conversion leaves w at 0.
        _meshRenderer.material.SetVector("_TransformLocalPosition", new Vector4(p_transformLocalPosition.x, p_transformLocalPosition.y, p_transformLocalPosition.z));
    }

    private void BuildVolume(List<Vector3> p_linePositions, float p_baseYValue)
    {
        List<Vector3> vertices = new List<Vector3>();
        List<int> triangles = new List<int>();
        List<Vector2> uv = new List<Vector2>();
        List<Vector3> normals = new List<Vector3>();

        float baseYValue = p_baseYValue;

        bool crossingVertex = false;
        int deleteVertices = 0;
        int crossingVertexCount = 0;

        // Z is never set, so every vertex lies at z 0 and the input points' z values are ignored.
        Vector3 downPoint = new Vector3();
        Vector3 topPoint = new Vector3();
        Vector3 crossPoint = new Vector3();

        // The first point seeds a bottom/top pair at indices 0 and 1.
        topPoint.x = p_linePositions[0].x;
        topPoint.y = p_linePositions[0].y;
        downPoint.x = p_linePositions[0].x;
        downPoint.y = baseYValue;

        vertices.Add(downPoint);
        vertices.Add(topPoint);
        uv.Add(Vector2.zero);
        uv.Add(Vector2.zero);
        normals.Add(Vector3.back);
        normals.Add(Vector3.back);

        for (int i = 1; i < p_linePositions.Count; i++)
        {
            topPoint.x = p_linePositions[i].x;
            topPoint.y = p_linePositions[i].y;
            downPoint.x = p_linePositions[i].x;
            downPoint.y = baseYValue;

            vertices.Add(downPoint);
            vertices.Add(topPoint);

            // if the line crosses the base line, it's required to get the vertices count right and do some math to made the triangles along the X axis
            if (p_linePositions[i - 1].y >= baseYValue && p_linePositions[i].y < baseYValue)
            {
                float vertexRatioRightMinusLeft = p_linePositions[i].y - p_linePositions[i - 1].y;
                float vertexDistanceToSplitPointOverTotalDistance = (baseYValue - p_linePositions[i - 1].y) / vertexRatioRightMinusLeft;

                float xPositionRightMinusLeft = p_linePositions[i].x - p_linePositions[i - 1].x;
                float newXPosition = vertexDistanceToSplitPointOverTotalDistance * xPositionRightMinusLeft + p_linePositions[i - 1].x;

                crossPoint.y = baseYValue;
                crossPoint.x = newXPosition;

                vertices.Add(crossPoint);


                triangles.Add((i * 2) - 2 + crossingVertexCount - deleteVertices);
                triangles.Add((i * 2) - 1 + crossingVertexCount - deleteVertices);
                triangles.Add((i * 2) + 2 + crossingVertexCount);

                triangles.Add((i * 2) + crossingVertexCount);
                triangles.Add((i * 2) + 1 + crossingVertexCount);
                triangles.Add((i * 2) + 2 + crossingVertexCount);

                uv.Add(Vector2.zero);
                normals.Add(Vector3.back);

                crossingVertex = true;
                crossingVertexCount++;
            }
            else if (p_linePositions[i - 1].y <= baseYValue && p_linePositions[i].y > baseYValue)
            {
                float vertexRatioRightMinusLeft = p_linePositions[i].y - p_linePositions[i - 1].y;
                float vertexDistanceToSplitPointOverTotalDistance = (baseYValue - p_linePositions[i - 1].y) / vertexRatioRightMinusLeft;

                float xPositionRightMinusLeft = p_linePositions[i].x - p_linePositions[i - 1].x;
                float newXPosition = vertexDistanceToSplitPointOverTotalDistance * xPositionRightMinusLeft + p_linePositions[i - 1].x;

                crossPoint.y = baseYValue;
                crossPoint.x = newXPosition;

                vertices.Add(crossPoint);

                triangles.Add((i * 2) - 1 + crossingVertexCount - deleteVertices);
                triangles.Add((i * 2) - 2 + crossingVertexCount - deleteVertices);
                triangles.Add((i * 2) + 2 + crossingVertexCount);

                triangles.Add((i * 2) + 1 + crossingVertexCount);
                triangles.Add((i * 2) + crossingVertexCount);
                triangles.Add((i * 2) + 2 + crossingVertexCount);

                uv.Add(Vector2.zero);
                normals.Add(Vector3.back);

                crossingVertex = true;
                crossingVertexCount++;
            }
            else if(p_linePositions[i - 1].y >= baseYValue && p_linePositions[i].y >= baseYValue)
            {
                triangles.Add((i * 2) - 2 + crossingVertexCount - deleteVertices);
                triangles.Add((i * 2) - 1 + crossingVertexCount - deleteVertices);
                triangles.Add((i * 2) + 1 + crossingVertexCount);

                triangles.Add((i * 2) + 1 + crossingVertexCount);
                triangles.Add((i * 2) + crossingVertexCount);
                triangles.Add((i * 2) - 2 + crossingVertexCount - deleteVertices);   
                crossingVertex = false;
            }
            else
            {
                // Below the base the pair order is flipped so the triangles wind the same way in
                // XY as the quads above the base.
                triangles.Add((i * 2) - 1 + crossingVertexCount - deleteVertices);
                triangles.Add((i * 2) - 2 + crossingVertexCount - deleteVertices);
                triangles.Add((i * 2) + crossingVertexCount);

                triangles.Add((i * 2) + crossingVertexCount);
                triangles.Add((i * 2) + 1 + crossingVertexCount);
                triangles.Add((i * 2) - 1 + crossingVertexCount - deleteVertices);
                crossingVertex = false;
            }
            // The top and bottom vertices of each point always get zero UVs and back-facing
            // normals, just as crossing vertices do.
            uv.Add(Vector2.zero);
            uv.Add(Vector2.zero);
            normals.Add(Vector3.back);
            normals.Add(Vector3.back);


            // handles the vertex count at the down part of the line
            if (crossingVertex)
            {
                deleteVertices = 1; // you need to delete a vertex, since there is a new one at the cross points
            }
            else
            {
                deleteVertices = 0; // you don't need to delete any vertex
            }
        }

        _builtVertices = vertices.ToArray();
        _builtTriangles = triangles.ToArray();
        _builtUVs = uv.ToArray();
        _builtNormals = normals.ToArray();
    }
}
