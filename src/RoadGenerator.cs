/*
 * Builds a road strip mesh from the object's position along a given offset, draping it over the
 * terrain. Vertices form rows one unit apart along the road, each with WIDTH_SAMPLING_RATE + 1
 * points across RoadGenerator.WIDTH. Their heights are sampled from the parent MapGenerator at
 * world positions. Consecutive rows are joined by two triangles per gap, and the result replaces
 * the MeshFilter's mesh.
 */
using UnityEngine;

// A road mesh generator to [to a point from the origin]
// Support terrain reshapping
public class RoadGenerator : MonoBehaviour
{
    /// <summary>
    /// Static, so it is shared by all roads; the city also passes it along when building on lots.
    /// </summary>
    public static float WIDTH = 6f;
    /// <summary>
    /// Texture v advances by this per row, so with 0.1 the texture repeats every ten rows.
    /// </summary>
    public float DILATE = 0.1f;
    public int WIDTH_SAMPLING_RATE = 2;

    //Build along path function works best on slopes or vertical terrains.
    public Mesh SetMesh(Vector2 u)
    {
        Mesh mesh = new Mesh();
        // Rows fall on whole units: an offset of 10.7 gives rows 0 to 10 one unit apart, plus row
        // 11 placed at the exact end.
        int distance = Mathf.FloorToInt(u.magnitude);

        Vector3[] vertices = new Vector3[6 * (WIDTH_SAMPLING_RATE + 1) * (distance + 2)];
        // One quad per column gap per row gap: rate gaps times distance + 1 row gaps, six indices
        // each.
        int[] triangles = new int[6 * WIDTH_SAMPLING_RATE * (distance + 1)];
        Vector2[] uv = new Vector2[vertices.Length];

        Vector2 front = u.normalized;
        // Perpendicular to the road and one column spacing long: 6 / 2 = 3 m with the defaults, so
        // the columns sit at -3, 0 and 3 m.
        Vector2 left = RoadGenerator.WIDTH / WIDTH_SAMPLING_RATE * new Vector2(-front.y, front.x);

        // Heights are sampled in world space, so the local vertex offsets are added to the
        // object's position.
        float dx = transform.position.x;
        float dy = transform.position.z;

        int t = 0;
        for (int j=0;j<=distance+1;j++)
        {
            for(int i=-WIDTH_SAMPLING_RATE / 2; i<=WIDTH_SAMPLING_RATE / 2;i++)
            {
                int l = j * (WIDTH_SAMPLING_RATE + 1) + (WIDTH_SAMPLING_RATE / 2 + i);
                
                // The last row lands on u itself, so the strip ends exactly at the target rather
                // than at a whole unit.
                if(j==distance+1)
                {
                    vertices[l] = new Vector3(u.x + left.x * i, GetComponentInParent<MapGenerator>().GetHeight(dx + u.x + left.x * i, dy + u.y + left.y * i), u.y + left.y * i);
                    
                }
                else
                {
                    vertices[l] = new Vector3(front.x * j + left.x * i, GetComponentInParent<MapGenerator>().GetHeight(dx + front.x * j + left.x * i, dy + front.y * j + left.y * i), front.y * j + left.y * i);
                }

                uv[l] = new Vector2((float)(WIDTH_SAMPLING_RATE / 2 + i) / WIDTH_SAMPLING_RATE, j * DILATE);
                // The right-most column has no quad to its right and the last row has none ahead,
                // so neither adds triangles.
                if(i==WIDTH_SAMPLING_RATE / 2)
                {
                    continue;
                }
                if (j < distance + 1)
                {
                    triangles[t] = l;
                    triangles[t + 1] = l + 1;
                    triangles[t + 2] = l + (WIDTH_SAMPLING_RATE + 1) + 1;
                    triangles[t + 3] = l;
                    triangles[t + 4] = l + (WIDTH_SAMPLING_RATE + 1) + 1;
                    triangles[t + 5] = l + (WIDTH_SAMPLING_RATE + 1);
                    t = t + 6;
                }
            }
        }

        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.uv = uv;
        mesh.RecalculateNormals();
        GetComponent<MeshFilter>().mesh = mesh;
        return mesh;
    }
}
