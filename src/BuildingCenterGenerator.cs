/*
 * Builds one building mesh for a city block outline. The outline is first cleaned of short edges
 * and spikes. Each remaining corner is then offset inward to give a buried base, a raised sidewalk
 * and a wall, and the wall tops fan up to a single roof apex above the block centre. Terrain
 * heights come from the MapGenerator on this object or a parent, and the mesh is set on this
 * object's MeshFilter and MeshCollider and returned.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingCenterGenerator : MonoBehaviour
{
    public int HEIGHT = 25;
    /// <summary>
    /// Multiplies every u texture coordinate, so larger values repeat the wall texture more often.
    /// </summary>
    public int DILATE = 1;
    public int SIDEWALK_WIDTH = 3;
    public float SIDEWALK_HEIGHT = 0.25f;

    public Mesh SetMesh(List<Vector2> region, float scalei, float scalej, Vector2 mapCenter, float roadWidht)
    {
        List<Vector2> filteredRegion = new List<Vector2>();
        for(int i = 0; i < region.Count; i++){
            // Drops a corner closer to its predecessor than twice (half road + sidewalk),
            // converted to outline units by dividing by scalei; roadWidht 6, SIDEWALK_WIDTH 3 and
            // scalei 2 give a threshold of 6.
            if ((region[i] - region[mod(i-1, region.Count)]).magnitude < 2 * (roadWidht / 2 + SIDEWALK_WIDTH) / scalei) continue;
            // Drops spikes where both neighbours lie within 5 degrees of the same direction, since
            // the inward offset below divides by the sine of half this angle.
            if (Vector2.Angle(region[i] - region[(i + 1) % region.Count], region[i] - region[mod(i - 1, region.Count)]) <= 5) {
                continue;
            }
            if ((region[i] - region[mod(i+1, region.Count)]).magnitude < 2*(roadWidht/2 + SIDEWALK_WIDTH)/scalei){
                filteredRegion.Add((region[i] + region[(i+1) % region.Count])/2);
            } else {
                filteredRegion.Add(region[i]);
            }
        }
        Mesh buildingMesh = new Mesh();
        int n = filteredRegion.Count;
        int RANGE = 5;

        // Five vertices per corner plus one extra ring repeating corner 0, so the last wall
        // segment can carry u up to the full perimeter.
        Vector3[] vertices = new Vector3[RANGE * (n + 1)];
        // Seven triangles (21 indices) per corner: two each for the base, sidewalk and wall quads,
        // plus one roof triangle.
        int [] triangles = new int[21 * n];
        Vector2 [] uvs = new Vector2[vertices.Length];
        int triangles_index = 0;
        int uvs_x = 0;
        Vector3 center = GetCenter(filteredRegion, scalei, scalej, mapCenter);
        for (int i = 0; i < vertices.Length; i += RANGE)
        {
            Vector2 currCorner = filteredRegion[(i / RANGE) % n];
            Vector2 nextSide = currCorner - filteredRegion[(i / RANGE + 1) % n];
            Vector2 previousSide = currCorner - filteredRegion[mod(i / RANGE - 1, n)];
            // Dividing by sin(angle/2) puts the point on the corner bisector at that perpendicular
            // distance from both edges; at a 90 degree corner with roadWidht 6 the building line
            // moves 3 / 0.707 ≈ 4.24 inward.
            float sidewalkOffset = (roadWidht / 2 + SIDEWALK_WIDTH) / Mathf.Sin(2 * Mathf.PI * Vector2.Angle(nextSide, previousSide) / 360 / 2);
            float buildingOffset = (roadWidht / 2) / Mathf.Sin(2 * Mathf.PI * Vector2.Angle(nextSide, previousSide) / 360 / 2);
            Vector2 offsetDir = (nextSide.normalized + previousSide.normalized).normalized;
            if(Vector2.Angle(nextSide, previousSide) == 0){
                Debug.Log("test");
                Debug.Log(Vector2.Angle(nextSide, previousSide));
            }
            
            float minHeight = 20;
            float x_coord = currCorner.x * scalei - mapCenter.x - offsetDir.x * buildingOffset;
            float y_coord = currCorner.y * scalej - mapCenter.y - offsetDir.y * buildingOffset;
            vertices[i] = new Vector3(x_coord, GetComponentInParent<MapGenerator>().GetHeight(x_coord, y_coord) - minHeight, y_coord);
            vertices[i + 1] = new Vector3(x_coord, GetComponentInParent<MapGenerator>().GetHeight(x_coord, y_coord) + SIDEWALK_HEIGHT, y_coord);

            // Vertices 2 and 3 use the larger sidewalk offset, so 1 to 2 is the flat sidewalk top
            // and 2 to 3 is the wall.
            x_coord = currCorner.x * scalei - mapCenter.x - offsetDir.x * sidewalkOffset;
            y_coord = currCorner.y * scalej - mapCenter.y - offsetDir.y * sidewalkOffset;
            vertices[i + 2] = new Vector3(x_coord, GetComponentInParent<MapGenerator>().GetHeight(x_coord, y_coord) + SIDEWALK_HEIGHT, y_coord);
            vertices[i + 3] = new Vector3(x_coord, GetComponentInParent<MapGenerator>().GetHeight(x_coord, y_coord) + 0.8f * HEIGHT, y_coord);
            vertices[i + 4] = new Vector3(center.x, center.y + 1 * HEIGHT, center.z);

            // Edge length to the next corner, truncated to an int, advances u; edges of 10.7 and
            // 4.2 put the next corners at u 10 and 14 (times DILATE).
            int baseLength = (int)Mathf.Abs((currCorner - filteredRegion[(i/RANGE+1) % n]).magnitude);
            uvs[i] = new Vector2(uvs_x * DILATE, 0);
            uvs[i + 1] = new Vector2(uvs_x * DILATE, 0.25f);
            uvs[i + 2] = new Vector2(uvs_x * DILATE, 0.5f);
            uvs[i + 3] = new Vector2(uvs_x * DILATE, 0.75f);
            // The apex copy sits halfway along this corner's edge in u, under that edge's roof
            // triangle.
            uvs[i + 4] = new Vector2((uvs_x + 0.5f * baseLength) * DILATE, 1);
            uvs_x += baseLength;


            // The extra last ring is only used as the next corner of corner n-1 and emits no
            // triangles.
            if(i / RANGE < n){
                triangles[triangles_index] = i;
                triangles[triangles_index + 1] = i + RANGE + 1;
                triangles[triangles_index + 2] = i + RANGE;

                triangles[triangles_index + 3] = i;
                triangles[triangles_index + 4] = i + 1;
                triangles[triangles_index + 5] = i + RANGE + 1;

                triangles[triangles_index + 6] = i + 1;
                triangles[triangles_index + 7] = i + RANGE + 2;
                triangles[triangles_index + 8] = i + RANGE + 1;

                triangles[triangles_index + 9] = i + 1;
                triangles[triangles_index + 10] = i + 2;
                triangles[triangles_index + 11] = i + RANGE + 2;

                triangles[triangles_index + 12] = i + 2;
                triangles[triangles_index + 13] = i + RANGE + 3;
                triangles[triangles_index + 14] = i + RANGE + 2;

                triangles[triangles_index + 15] = i + 2;
                triangles[triangles_index + 16] = i + 3;
                triangles[triangles_index + 17] = i + RANGE + 3;

                triangles[triangles_index + 18] = i + 3;
                triangles[triangles_index + 19] = i + 4;
                triangles[triangles_index + 20] = i + RANGE + 3;
                triangles_index += 21;
            }
        }
        
        buildingMesh.vertices = vertices;
        buildingMesh.triangles = triangles;
        buildingMesh.uv = uvs;
        buildingMesh.RecalculateNormals();
        GetComponent<MeshFilter>().mesh = buildingMesh;
        GetComponent<MeshCollider>().sharedMesh = buildingMesh;
        return buildingMesh;
    }

    /// <summary>
    /// C# % keeps the dividend's sign, so mod(-1, 5) = (-1 + 5) % 5 = 4.
    /// </summary>
    private int mod(int x, int m) {
        return (x%m + m)%m;
    }
    /// <summary>
    /// Mean world x/z of the corners, with y the highest terrain height among them; y starts at 0,
    /// so it never goes below 0.
    /// </summary>
    private Vector3 GetCenter(List<Vector2> boundingBox, float scalei, float scalej, Vector2 center){
        Vector3 avg = new Vector3(0f, 0f, 0f);
        for(int i = 0; i < boundingBox.Count; i ++){
            avg.x += boundingBox[i].x * scalei - center.x;
            avg.z += boundingBox[i].y * scalej - center.y;
            avg.y = Mathf.Max(avg.y, GetComponentInParent<MapGenerator>().GetHeight(boundingBox[i].x * scalei - center.x, boundingBox[i].y * scalej - center.y));
        }
        avg.x /= boundingBox.Count;
        avg.z /= boundingBox.Count;
        return avg;
    }

}
