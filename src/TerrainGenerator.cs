/*
 * Each terrain chunk builds a square grid mesh at Start, taking heights from the parent
 * MapGenerator at the chunk's world position, and uses it for both rendering and collision.
 * Because every chunk samples the same height function, the edges of neighbouring chunks line up.
 */
using UnityEngine;

//Notice that LODgroup make dense terrain a major pain in the ass => need occlusion + downscale
public class TerrainGenerator : MonoBehaviour {

    /// <summary>
    /// Static chunk size in metres, shared by all chunks and set by MapGenerator before they are
    /// created.
    /// </summary>
    private static int WIDTH=100;
    public int SAMPLING_RATE;
    private Mesh mesh;
    // Use this for initialization
    void Start ()
    {
        mesh = new Mesh();
        Generate();
    }	
	
	// Update is called once per frame
	void Update () {
		
	}

    public static void setDimension(int dim)
    {
        WIDTH = dim;
    }

    public static int getDimenssion()
    {
        return WIDTH;
    }
    
    //Procedually auto generates a square mesh of the chunk dimension
    public void Generate()
    {
        // There are RATE + 2 vertices per side, so the grid reaches one step past the chunk edge
        // into the next chunk; size 100 with rate 10 puts vertices at 0, 10, ..., 110.
        Vector3[] vertices = new Vector3[(this.SAMPLING_RATE+1+1)*(this.SAMPLING_RATE + 1+1)];
        int[] triangles= new int[6 * (this.SAMPLING_RATE + 1) * (this.SAMPLING_RATE + 1)];

        Vector2[] uv = new Vector2[(this.SAMPLING_RATE + 1 + 1) * (this.SAMPLING_RATE + 1 + 1)];

        int t = 0;
        for (int i = 0; i <= this.SAMPLING_RATE+1;i++)
        {
            for(int j= 0; j <= this.SAMPLING_RATE+1; j++)
            {
                float u = (float)j * WIDTH / this.SAMPLING_RATE;
                float v = (float)i * WIDTH / this.SAMPLING_RATE;
                float w = GetComponentInParent<MapGenerator>().GetHeight(u+transform.position.x,v+transform.position.z);
                // Row-major index with RATE + 2 vertices per row.
                int k = i * (this.SAMPLING_RATE + 1+1) + j;
                vertices[k] = new Vector3(u, w, v);
                uv[k] = new Vector2((float)j/this.SAMPLING_RATE,(float)i/ this.SAMPLING_RATE);
                // The last row and column start no quad. Every other vertex adds two triangles
                // with its right, next-row and diagonal neighbours.
                if( j<this.SAMPLING_RATE+1 && i < this.SAMPLING_RATE+1)
                {
                    triangles[t] = k;
                    triangles[t + 1] = k + (this.SAMPLING_RATE + 1)+1;
                    triangles[t + 2] = k + (this.SAMPLING_RATE + 1) + 2;
                    triangles[t+3] = k ;
                    triangles[t+4] = k + (this.SAMPLING_RATE + 1) + 2;
                    triangles[t+5] = k+1;
                    t = t + 6;
                }
            }
        }

        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.uv = uv;
        mesh.RecalculateNormals();
        GetComponent<MeshFilter>().mesh = mesh;
        // The same mesh serves as the collider, so objects rest on the rendered surface.
        GetComponent<MeshCollider>().sharedMesh=mesh;
        // The parent LOD group's bounds are recomputed because this chunk's mesh has just changed.
        GetComponentInParent<LODGroup>().RecalculateBounds();
    }
}
