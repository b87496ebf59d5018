using UnityEngine;

/// <summary>
/// Builds a single 32 by 32 textured quad at a fixed position in Start, uses m_ZValue as its depth,
/// and assigns it to this object's MeshFilter.
/// </summary>
public class CoinRender : MonoBehaviour
{

    Vector3[] newVertices;
    Vector2[] newUV;
    int[] newTriangles;

    public float m_ZValue = -0.5f;
    public Material m_CoinMaterial;
    // Use this for initialization
    void Start()
    {
        float u0 = 0f;
        float u1 = 1f;
        float v0 = 0f;
        float v1 = 1f;

        float z = m_ZValue;
        float x = 5233f;
        float y = -3180f;
        float w = 32f;
        float h = 32f;
        newVertices = new Vector3[4];
        // Vertices run bottom-left, top-left, top-right, bottom-right, matching the UV corners
        // below.
        newVertices[0] = new Vector3(x, y, z);
        newVertices[1] = new Vector3(x, y + h, z);
        newVertices[2] = new Vector3(x + w, y + h, z);
        newVertices[3] = new Vector3(x + w, y, z);


        newUV = new Vector2[4];
        // UVs span the whole texture, 0..1 on both axes.
        newUV[0] = new Vector2(u0, v0);
        newUV[1] = new Vector2(u0, v1);
        newUV[2] = new Vector2(u1, v1);
        newUV[3] = new Vector2(u1, v0);

        // Two triangles, 0-1-2 and 0-3-2, share the 0-2 diagonal to cover the quad.
        newTriangles = new int[6];
        newTriangles[0] = 0;
        newTriangles[1] = 1;
        newTriangles[2] = 2;
        newTriangles[3] = 0;
        newTriangles[4] = 3;
        newTriangles[5] = 2;

        Mesh NewMesh = new Mesh();
        (GetComponent(typeof(MeshFilter)) as MeshFilter).mesh = NewMesh;
        NewMesh.vertices = newVertices;
        NewMesh.uv = newUV;
        NewMesh.triangles = newTriangles;
    }
}
