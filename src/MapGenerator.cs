/*
 * Builds the world. It centres itself on the origin, tiles terrain chunks that each build their
 * own mesh, then spawns the city as its child. Size, seed and height all come from here, and
 * chunks, roads, trees and the city reach them through GetComponentInParent, so those objects must
 * sit under this one. Heights depend only on position and the day-based seed, so chunks and roads
 * built separately agree where they meet.
 */
using UnityEngine;

public class MapGenerator : MonoBehaviour
{
    [Header("Procedural mesh generator")]
    public GameObject TERRAIN;
    public GameObject CITY;
    
    
    [Space(10)]
    [Header("Day shift")]
    public int DAY_SHIFT = 0;

    [Space(10)]
    [Header("Map dimensions")]
    public int NUMBER_OF_CHUNK = 100;
    public int SIZE_OF_CHUNK = 100;

    [Space(10)]
    [Header("Noise function parameters")]
    public float MOLE_HEIGHT=15f;
    public float MOLE_STEEP=15f;
    public float PERLIN_FREQUENCE=0.01f;
    public float PERLIN_AMPLITUDE= 10f;

    [Space(10)]
    private int WIDTH;
    private int LENGTH;
    private bool READY;

    public GameObject CREATED_CITY;

    // Use this for initialization
    void Start ()
    {
        // Must come before chunk creation: every chunk reads this static size when it builds its
        // mesh.
        TerrainGenerator.setDimension(SIZE_OF_CHUNK);
        
        // Chunks are laid out WIDTH by LENGTH, with WIDTH the integer square root: 100 gives 10 x
        // 10, while 50 gives 7 x 7 = 49.
        WIDTH = (int)Mathf.Sqrt(NUMBER_OF_CHUNK);
        LENGTH = NUMBER_OF_CHUNK / WIDTH;


        // Moving the parent by minus the centre puts the map's middle at the world origin, where
        // GetHeight's mound sits and toward which the city offsets its coordinates.
        transform.position = new Vector3(-GetCenter().x, 0, -GetCenter().y);

        float time = Time.realtimeSinceStartup * 1000;

        for (int i=0;i<WIDTH;i++)
        {
            for(int j=0;j<LENGTH;j++)
            {
                int di = i * TerrainGenerator.getDimenssion();
                int dj = j * TerrainGenerator.getDimenssion();
                Instantiate(TERRAIN, transform.position + new Vector3(di, 0, dj), transform.rotation,transform);
            }
        }
        time = Time.realtimeSinceStartup * 1000 - time;
        Debug.Log(time);

        time = Time.realtimeSinceStartup * 1000;
        // The city is created after the terrain; its Start reads size and seed from this object.
        CREATED_CITY = Instantiate(CITY, transform.position, transform.rotation, transform);
        time = Time.realtimeSinceStartup * 1000 - time;
        Debug.Log(time);
        READY = true;
    }
	
	// Update is called once per frame
	void Update ()
    {      
    }

    public int GetWidth()
    {
        // Map size in metres, chunk count times chunk size: 10 * 100 = 1000.
        return WIDTH * SIZE_OF_CHUNK;
    }

    public int GetLength()
    {
        return LENGTH * SIZE_OF_CHUNK;
    }
    public Vector2 GetCenter()
    {
        return new Vector2(GetWidth()/2f, GetLength()/2f);
    }

    public float GetHeight(float x,float y)
    {
        // A mound of MOLE_HEIGHT at the world origin, falling off outward as tanh(MOLE_STEEP /
        // distance); at 15 m with the defaults tanh(1) gives about 11.4, and at the origin the
        // division gives infinity and tanh gives 1. Added to it are Perlin noise and a ten-times
        // finer layer at one twentieth of the amplitude.
        float height = (float)System.Math.Tanh(MOLE_STEEP/new Vector2(x,y).magnitude) * MOLE_HEIGHT 
            + PERLIN_AMPLITUDE * Mathf.PerlinNoise((PERLIN_FREQUENCE*(GetSeed()+x)), (PERLIN_FREQUENCE * (GetSeed() + y)))
            + PERLIN_AMPLITUDE/20 * Mathf.PerlinNoise((PERLIN_FREQUENCE*10*(GetSeed()+x)), (PERLIN_FREQUENCE*10*(GetSeed()+y)));
        return height;
    }

    public int GetSeed()
    {
        // Same value for a whole day, so the terrain and city repeat until the date changes;
        // DAY_SHIFT selects another day's layout.
        return 10000 * (System.DateTime.Now.DayOfYear+DAY_SHIFT) + System.DateTime.Now.Year; //no clock to keep it simple and fast, should use "System.DateTime.Now.Second"
    }

    public Vector3 GetNewStartingPoint()
    {
        return CREATED_CITY.GetComponent<CityGenerator>().GetNewStartingPoint();
    }

    public bool isReady()
    {
        // Ready only when both this map and its city have finished Start.
        return CREATED_CITY.GetComponent<CityGenerator>().isReady() && READY ;
    }
}
