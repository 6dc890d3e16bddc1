/*
 * Builds a one-quad mesh sized by _size, centred on the object in its local XY plane, and keeps
 * its corners matched to _size, in edit mode as well because of ExecuteInEditMode. Start builds
 * the mesh and then reads the renderer's shared material. Update compares _size with the last
 * applied size and moves the vertices when either axis has changed.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Sprite : MonoBehaviour
{
    private Material _material;

    /// <summary>
    /// Full width and height of the quad. Each corner sits at half of these, so (2, 1) gives x of
    /// ±1 and y of ±0.5.
    /// </summary>
    public Vector2 _size = new Vector2(1f, 1f);

    private Vector2 _prev_size = new Vector2(1f, 1f);

    public Material material
    {
        get
        {
            return _material;
        }
        set
        {
            _material = value;
        }
    }

    public virtual void Start()
    {
        CreateMesh();
        // This runs after CreateMesh, which adds a MeshRenderer when none exists, so a Renderer is
        // present to read.
        material = GetComponent<Renderer>().sharedMaterial;
    }

    public virtual void Update()
    {
        CheckFields();
    }

    public void CreateMesh()
    {
        var meshFilter = GetComponent<MeshFilter>();

        // DestroyImmediate removes the filter at once, so the null check below finds no filter and
        // adds a fresh one.
        DestroyImmediate(meshFilter);

        var mesh = new Mesh();
        mesh.name = "Plane";
        mesh.vertices = new Vector3[]
        {
            new Vector3(-_size.x / 2, (_size.y / 2), 0),
            new Vector3((_size.x / 2), (_size.y / 2), 0),
            new Vector3(-_size.x / 2, -(_size.y / 2), 0),
            new Vector3((_size.x / 2), -(_size.y / 2), 0)
        };

        mesh.uv = new Vector2[]
        {
            new Vector2(0, 1),
            new Vector2(1, 1),
            new Vector2(0, 0),
            new Vector2(1, 0)
        };
        // Vertices run top-left, top-right, bottom-left, bottom-right, so these two triangles
        // split the quad along the top-right to bottom-left diagonal.
        mesh.triangles = new int[]
        {
            0, 1, 2,
            2, 1, 3
        };

        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        mesh.Optimize();

        if (GetComponent<MeshFilter>() == null)
            gameObject.AddComponent<MeshFilter>();

        GetComponent<MeshFilter>().mesh = mesh;

        if (GetComponent<MeshRenderer>() == null)
            gameObject.AddComponent<MeshRenderer>();
    }

    public virtual void CheckFields()
    {
        if (_size.x != _prev_size.x || _size.y != _prev_size.y)
        {
            // The mesh is edited in place through sharedMesh. Only vertices and bounds change
            // here, and the UVs, triangles and normals from CreateMesh are kept.
            Mesh mesh = GetComponent<MeshFilter>().sharedMesh;
            mesh.vertices = new Vector3[]
                {
                    new Vector3(-_size.x / 2, (_size.y / 2), 0),
                    new Vector3((_size.x / 2), (_size.y / 2), 0),
                    new Vector3(-_size.x / 2, -(_size.y / 2), 0),
                    new Vector3((_size.x / 2), -(_size.y / 2), 0)
                };
            mesh.RecalculateBounds();

            _prev_size = _size;
        }
    }
}
