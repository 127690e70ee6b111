/*
 * Lets the user edit a mesh's vertices one at a time from the keyboard. Start copies the vertices,
 * triangles, normals and UVs of the attached MeshFilter's mesh into arrays held in public fields,
 * builds a new Mesh from those arrays and puts it back on the filter. Update then changes the kept
 * vertices array and reassigns it, so the shown mesh follows each key press.
 */
using UnityEngine;

public class CreateMesh : MonoBehaviour
{
    public MeshFilter mf;
    public Mesh mesh;
    public Vector2[] uv;
    public Vector3[] normals;
    public Vector3[] vertices;
    public int[] triangles;
    /// <summary>
    /// Index into vertices of the vertex being edited; Q and E step it down or up by one.
    /// </summary>
    public int i;
    public void Start()
    {
        mf = gameObject.GetComponent<MeshFilter>();
        mesh = new Mesh();
        int vertexCount = mf.mesh.vertices.Length;
        vertices = new Vector3[vertexCount];
        for (int j = 0; j < vertexCount; j++)
        {
            vertices[j] = new Vector3(mf.mesh.vertices[j].x, mf.mesh.vertices[j].y, mf.mesh.vertices[j].z);
        }
        int triangleCount = mf.mesh.triangles.Length;
        triangles = new int[triangleCount];
        for (int j = 0; j < triangleCount; j++)
        {
            triangles[j] = mf.mesh.triangles[j];
        }

        int normalCount = mf.mesh.normals.Length;
        normals = new Vector3[normalCount];
        for (int j = 0; j < normalCount; j++)
        {
            normals[j] = new Vector3(mf.mesh.normals[j].x, mf.mesh.normals[j].y, mf.mesh.normals[j].z);
        }
        int uvCount = mf.mesh.uv.Length;
        uv = new Vector2[uvCount];
        for (int j = 0; j < uvCount; j++)
        {
            // The Vector3 built here is implicitly converted to Vector2, which keeps x and y.
            uv[j] = new Vector3(mf.mesh.uv[j].x, mf.mesh.uv[j].y);
        }

        // Vertices are set before triangles because Unity checks triangle indices against the
        // current vertex count when they are assigned.
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.normals = normals;
        mesh.uv = uv;
        mf.mesh = mesh;
    }
    public void Update()
    {
        if (Input.GetKeyUp(KeyCode.Q))
        {
            i--;
        }
        if (Input.GetKeyUp(KeyCode.E))
        {
            i++;
        }

        if (Input.GetKeyUp(KeyCode.W))
        {
            // Mesh.vertices returns and takes copies, so the edited array has to be reassigned for
            // the change to show. For example, W raises the selected vertex's y by 0.05.
            vertices[i] += Vector3.up * 0.05f;
            mesh.vertices = vertices;
        }
        if (Input.GetKeyUp(KeyCode.S))
        {
            vertices[i] += Vector3.down * 0.05f;
            mesh.vertices = vertices;
        }
        if (Input.GetKeyUp(KeyCode.A))
        {
            vertices[i] += Vector3.right * 0.05f;
            mesh.vertices = vertices;
        }
        if (Input.GetKeyUp(KeyCode.D))
        {
            vertices[i] += Vector3.left * 0.05f;
            mesh.vertices = vertices;
        }
    }
}
