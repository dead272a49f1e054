/*
 * Lays out a city on a grid that is the map shrunk by UNIT_TO_METERS, reading size and seed from
 * the parent MapGenerator at Start. A Perlin density map weights where district seeds fall. Each
 * dense seed spawns a ring or a lattice of extra points, and the Voronoi diagram of all points
 * gives the roads as its edges and the lots as its cells. After a school is placed at the centre,
 * the remaining cell polygons are sorted by area into skipped slivers, buildings and tree-lined
 * parks. The Voronoi object is kept so GetNewStartingPoint can later draw cell corners as spawn
 * spots, and isReady turns true only once Start has done all of this.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Delaunay;
using Delaunay.Geo;
public class CityGenerator : MonoBehaviour
{
    [Header("Procedural meshs generator")]
    public GameObject ROAD;
    public GameObject CENTER_BUILDING;
    public GameObject SCHOOL;
    public GameObject TREE;
    
    [Space(10)]
    [Header("City morphlogy parameters")]
    public int NUMBER_OF_CLUSTERS = 4;
    /// <summary>
    /// Metres per city-grid unit; grid coordinates are multiplied back by the map-to-grid ratio to
    /// reach world space.
    /// </summary>
    public int UNIT_TO_METERS=5;
    /// <summary>
    /// Road spacing in metres. Divided by UNIT_TO_METERS (50/5 = 10 grid units) it becomes the
    /// spacing of ring and lattice points.
    /// </summary>
    public int IN_BETWEEN_ROAD_DISTANCE=50;
   
    [Space(10)]
    [Header("City clusters morphology probabilities")]
    [Range(0, 1)]
    public float CIRCLE_TRESH = 0.75f;
    [Range(0, 1)]
    public float GRID_TRESH = 0.4f;
    
    [Space(10)]
    [Header("City Block morphology max ratio block-size/map-size")]
    
    [Range(0, 1)]
    public float PLACE_TRESH = 0.0025f;
    [Range(0, 1)]
    public float CENTER_TRESH = 0.01f;
    [Range(0, 1)]
    public float OFFICE_TRESH =0.15f;
    [Range(0, 1)]
    public float PARK_TRESH = 1f;
    
    [Space(10)]
    private bool READY;
    
    /// <summary>
    /// Grid dimensions in city units, the map size divided by UNIT_TO_METERS.
    /// </summary>
    private int WIDTH;
    private int LENGTH;
    private int SIZE_OF_CLUSTER;
    private float PERLIN_FREQUENCE;
    
    private List<Vector2> m_points;
    /// <summary>
    /// Kept after generation because GetNewStartingPoint reads its regions.
    /// </summary>
    private Voronoi m_regions;
    
    // Use this for initialization
    void Start ()
    {
        // Seeding Unity's random generator with the map seed makes the whole layout repeat for the
        // same seed. It must happen before any Random call below.
        UnityEngine.Random.InitState(GetComponentInParent<MapGenerator>().GetSeed());
        
        WIDTH=GetComponentInParent<MapGenerator>().GetWidth()/UNIT_TO_METERS;
        LENGTH=GetComponentInParent<MapGenerator>().GetLength()/UNIT_TO_METERS;
        
        // With a 1000 m map, 5 m units and 4 clusters this is 200 / 2 = 100 grid units.
        SIZE_OF_CLUSTER= WIDTH/((int)Mathf.Sqrt(NUMBER_OF_CLUSTERS));
        
        // Scales the noise so the density map spans about 40 noise units across, whatever the grid
        // size; 200 units gives 0.2.
        PERLIN_FREQUENCE=40/((float)WIDTH);
        float[,] densityMap = createDensityMap();
        GenerateCity(densityMap);
        
        READY = true;
    }
	
	// Update is called once per frame
	void Update ()
    {	
	}

    //Create an importance map for the city using perlin noise function 
    float[,] createDensityMap()
    {
        float[,] densityMap=new float[WIDTH,LENGTH];
        // Offsetting both axes by the seed moves to a different noise area for each seed.
        int shift = GetComponentInParent<MapGenerator>().GetSeed();
        for (int i=0;i<WIDTH;i++)
        {
            for (int j=0;j<LENGTH;j++)
            {
                // Mathf.PerlinNoise gives values of roughly 0 to 1, so each cell serves directly
                // as an acceptance probability when seeds are drawn.
                densityMap[i, j] = Mathf.PerlinNoise((PERLIN_FREQUENCE) * (i + shift), (PERLIN_FREQUENCE) * (j + shift)); 
            }
        }
        return densityMap;
    }

    //Random points batteries for Voronoi Diagram
    void GenerateRandomPoints(float[,] map,List<Vector2> points)
    {
        Vector2 center = new Vector2(WIDTH/2, LENGTH/2);
        
        //Upper bound 200 attempts per cluster
        int max=200;
        
        // Smallest seed distance from the centre in grid units. With the defaults it is (5*50/5 +
        // 100/10)/2 = (50 + 10)/2 = 30, which keeps seeds off the central square.
        int minRadius = (5 * IN_BETWEEN_ROAD_DISTANCE / UNIT_TO_METERS + SIZE_OF_CLUSTER / (IN_BETWEEN_ROAD_DISTANCE / UNIT_TO_METERS))/2; //2 corners per cluster reach out of cluster space ; each cluster is asusumed to have a 8 m wide road outlining it
        // The largest distance is half the shorter side, so the polar draw stays around the grid.
        int maxRadius = (WIDTH > LENGTH ? LENGTH : WIDTH)/2;

        for (int i=0;i< NUMBER_OF_CLUSTERS; i++)
        {
            // Rejection sampling: a polar draw around the centre is kept with probability equal to
            // its density value. After 200 rejections the next draw is taken anyway, so each
            // cluster adds exactly one seed and the loop always ends.
            int attemptsLeft = max;
            while (true)
            {
                // Both bounds are ints, so the int overload of Random.Range applies and the radius
                // is a whole number from minRadius up to maxRadius - 1.
                float radius = UnityEngine.Random.Range(minRadius, maxRadius);
                float angle = UnityEngine.Random.Range(0, 2 * Mathf.PI);
                Vector2 point = center + new Vector2(radius * Mathf.Cos(angle), radius * Mathf.Sin(angle));
                if (UnityEngine.Random.value <= map[(int)point.x, (int)point.y])
                {
                    points.Add(point);
                    break;
                }
                if(attemptsLeft<=0)
                {
                    points.Add(point);
                    break;
                }
                attemptsLeft--;
            }
        }
    }

    void GenerateGridPoints(List<Vector2> points, Vector2 center,int N, int M)
    {
        // Integer overload, so max is 2, 3 or 4.
        int max = UnityEngine.Random.Range(2,5);  // 2 is to closely packed => to much randomness in grid structure
        int step1 = 1;
        int step2 = 1;
        int offset= IN_BETWEEN_ROAD_DISTANCE/ UNIT_TO_METERS;  //25m is min distance for building wihtout random of 5m each
        // A coin flip picks which axis is thinned by max, giving long blocks in one of two
        // directions; for example, N = 10 with step1 = 3 gives columns at n = -5, -2, 1, 4.
        if (UnityEngine.Random.value > 0.5f )
        {
            step1 = max;
        }
        else
        {
            step2 = max;
        }

        for (int n=-N/2;n<N/2;n+=step1)
        {
            for (int m=-M/2;m<M/2;m+=step2)
            {
                Vector2 point = center + new Vector2(n * offset,m * offset);
                points.Add(point);
            }
        }
    }

    void GenerateCirclePoints(List<Vector2> points, Vector2 center,int N, int M)
    {
        int offset = IN_BETWEEN_ROAD_DISTANCE / UNIT_TO_METERS;//25m is min distance for building wihtout random of 5m
        // Rings run from m = 1 to M/2 - 1, each with N evenly spaced points at radius m*offset, so
        // M below 4 gives no ring. For the central square, N = 6 and M = 4 give one ring of six
        // points 10 grid units out.
        for (int m=1;m<M/2;m++)
        {
            for (int n=0;n<N;n++)
            {
                float angle = n * 2 * Mathf.PI / N;
                Vector2 point = center + new Vector2(m * offset * Mathf.Cos(angle), m * offset * Mathf.Sin(angle));
                points.Add(point);
            }
        }
    }
   
    void GenerateCityPoints(float[,] map, List<Vector2> points)
    {
        // Seeds are added first, so the snapshot below holds only them.
        GenerateRandomPoints(map, points);

        //Grid packing delimiters
        int gridSize=(int)(UnityEngine.Random.Range(0.75f,1.25f)* (SIZE_OF_CLUSTER / (IN_BETWEEN_ROAD_DISTANCE / UNIT_TO_METERS)));

        //CIRCLE 4 cluster TN 7 cluster => to closely far from TS
        int circle = (int)(UnityEngine.Random.Range(0.75f, 1.25f) * (SIZE_OF_CLUSTER / ((IN_BETWEEN_ROAD_DISTANCE / UNIT_TO_METERS))));

        // Iterating a copy is required because the loop appends to points, and it also means only
        // the original seeds spawn districts. Ring and lattice sizes are the cluster width over
        // the road spacing, randomised by ±25%: 100/10 = 10 becomes 7 to 12. A seed at or below
        // GRID_TRESH stays a lone point.
        foreach (Vector2 point in points.ToArray())
        {

            //Public gravity center or middle of the city bubble 12
            if (map[(int)point.x, (int)point.y] > CIRCLE_TRESH)
            {
               // Five points per ring; circle sets how many rings.
               GenerateCirclePoints(points, point, 5, circle);
            }
            //City cluster with grid style
            else if (map[(int)point.x, (int)point.y] > GRID_TRESH)
            {
                GenerateGridPoints(points, point, gridSize, circle);
            }
        }

        //Principal square 18 4 circles => to broaden 
        Vector2 center = new Vector2(WIDTH / 2, LENGTH / 2);
        // The exact centre is added so the school cell exists; GenerateCity later removes this
        // point by value.
        points.Add(center);
        GenerateCirclePoints(points, center, 6, 4);
    }

    //Notice that points should not be to closely spread to avoid delaunay voronoi to generate 2 indentical regions  
    void GenerateCity(float[,] map)
    {
        m_points =new List<Vector2>();
        // The Voronoi constructor takes one colour per point; all are zero here.
        List<uint> colors = new List<uint>();
        GenerateCityPoints(map, m_points);
        
        for (int i = 0; i < m_points.Count; i++)
        {
            colors.Add(0);
        }

        // Bounds are the grid rectangle, so edges are clipped to the city area in grid units.
        m_regions = new Voronoi(m_points, colors, new Rect(0, 0, WIDTH, LENGTH));
        
        // Grid-to-metre factors, 1000/200 = 5 with the defaults. origin is the map centre in
        // metres.
        float scaleI = (float)GetComponentInParent<MapGenerator>().GetWidth() / WIDTH;
        float scaleJ = (float)GetComponentInParent<MapGenerator>().GetLength() / LENGTH;
        Vector2 origin = GetComponentInParent<MapGenerator>().GetCenter();
        
        List<LineSegment> edges = m_regions.VoronoiDiagram();
        for (int i = 0; i < edges.Count; i++)
        {
            LineSegment edge = edges[i];
            // Subtracting origin moves from 0..map-size metres into world space, where
            // MapGenerator has put the map's centre on the world origin.
            Vector2 start = new Vector2(scaleI * edge.p0.Value.x, scaleJ * edge.p0.Value.y)-origin;
            Vector2 end = new Vector2(scaleI * edge.p1.Value.x, scaleJ * edge.p1.Value.y)-origin;
            
            // Each road is spawned at its start point, just above zero height, and SetMesh builds
            // its surface toward the end point from the offset end - start.
            GameObject road = Instantiate(ROAD,new Vector3(start.x, 0.05f, start.y), Quaternion.identity,transform);
            RoadGenerator road_gen = road.GetComponent<RoadGenerator>();
            road_gen.SetMesh(end-start);
        }

        //School for peon to stay and shit inside 
        Vector2 schoolVector = new Vector2(WIDTH / 2, LENGTH / 2);
        schoolVector = new Vector2(scaleI * schoolVector.x, scaleJ * schoolVector.y) - origin;
        // The school sits on the terrain height at the centre, lowered by 1 m, and is then rotated
        // -90 degrees about x.
        GameObject school = Instantiate(SCHOOL, new Vector3(schoolVector.x, GetComponentInParent<MapGenerator>().GetHeight(schoolVector.x,schoolVector.y)-1f, schoolVector.y),Quaternion.identity, transform);
        school.transform.Rotate(new Vector3(-90, 0, 0));
        // Removing the centre point keeps the school's cell from getting buildings or a park.
        m_points.Remove(new Vector2(WIDTH / 2, LENGTH / 2));

        //3D dispatch 
        foreach (Vector2 centroid in m_points.ToArray())
        {
            // Region returns the polygon of the cell around the given site, in grid units.
            PopulateRegion(m_regions.Region(centroid),scaleI,scaleJ,origin);
        }
    }

    void PopulateRegion(List<Vector2> boundingBox, float scalei, float scalej, Vector2 origin)
    {
        float area =RegionArea(boundingBox);
        float ratio = (area/(WIDTH*LENGTH));
        // On a 200 x 200 grid a ratio of 0.0025 is 100 square units, so cells of that area or less
        // stay empty. An empty polygon has area 0 and leaves here, before LargestEdge could return
        // 0 as a divisor.
        if(ratio<= PLACE_TRESH)
        {
            return;
        }

        //private buildings
        else if (ratio < CENTER_TRESH || area/ LargestEdge(boundingBox) < ( IN_BETWEEN_ROAD_DISTANCE+5)/ UNIT_TO_METERS)
        {
            // Small cells (under CENTER_TRESH, 400 square units on a 200 x 200 grid) or thin ones
            // get buildings. Area over longest edge roughly measures the cell's width across, and
            // 55/5 is 11 in integer arithmetic. The mesh is built from the polygon, so the object
            // starts at the origin, and the road width is passed along.
            GameObject building = Instantiate(CENTER_BUILDING, new Vector3(0,0, 0), Quaternion.identity, transform);
            BuildingCenterGenerator building_gen = building.GetComponent<BuildingCenterGenerator>();
            building_gen.SetMesh(boundingBox, scalei, scalej, origin, RoadGenerator.WIDTH);
        }
        else if (ratio< OFFICE_TRESH)
        {

        }
        else if (ratio < PARK_TRESH)
        {
            // Larger cells become parks.
            PopulatePark(boundingBox, scalei, scalej, origin); 
        }
        else
        {
            PopulatePark(boundingBox, scalei, scalej, origin);
        }
    }

    void PopulatePark(List<Vector2> boundingBox, float scalei, float scalej, Vector2 origin)
    {
        for(int i=0;i< boundingBox.Count; i++)
        {
            // Each edge runs from vertex i+1 back to vertex i, and the modulo closes the polygon
            // with the last-to-first edge.
            Vector2 edge = boundingBox[i] - boundingBox[(i + 1)%boundingBox.Count];
            Vector2 up = new Vector2(-edge.normalized.y, edge.normalized.x).normalized;
            // Trees go every 20 m, starting 10 m along the edge from vertex i and stopping 10 m
            // before its far end, set 10 m to one side along the perpendicular. An edge of 12 grid
            // units is 60 m, so trees stand at 10 and 30 m.
            for (int del=10; del< edge.magnitude* scalei-10; del+=20)
            {
                Vector3 start = new Vector3(0f, 0f, 0f);
                start.x = boundingBox[i].x * scalei - origin.x - (edge.normalized * del).x - up.x * 10;
                start.z = boundingBox[i].y * scalej - origin.y - (edge.normalized * del).y - up.y * 10;
                // Sunk 0.5 m into the terrain.
                start.y = GetComponentInParent<MapGenerator>().GetHeight(start.x, start.z)-0.5f;
                Instantiate(TREE, start, Quaternion.identity, transform);
            }
        }
    }

    /// <summary>
    /// Draws a random Voronoi cell, then one of its corners, and converts that corner to world
    /// space 0.5 m above the terrain. It repeats until the corner's distance from grid (0,0) lies
    /// between WIDTH/4 and 1.5*WIDTH/4, which is 50 to 75 units on a 200-unit grid. Empty cells are
    /// retried because they have no corner.
    /// </summary>
    public Vector3 GetNewStartingPoint()
    {
        float scaleI = (float)GetComponentInParent<MapGenerator>().GetWidth()/ WIDTH;
        float scaleJ = (float)GetComponentInParent<MapGenerator>().GetLength()/ LENGTH;
        Vector2 origin = GetComponentInParent<MapGenerator>().GetCenter();
        Vector3 front = new Vector3(0, 0, 0);
        Vector2 point=new Vector2(0,0);

        List<Vector2> region;
        do
        {
            List<List<Vector2>> regions = m_regions.Regions();
            region = regions[UnityEngine.Random.Range(0, regions.Count)];
            //Avoid zero distance beetween 2 points !!!
            if(region.Count!=0)
            {
                point = region[UnityEngine.Random.Range(0, region.Count)];
                front.x = point.x * scaleI - origin.x;
                front.z = point.y * scaleJ - origin.y;
                front.y = GetComponentInParent<MapGenerator>().GetHeight(front.x, front.z)+0.5f;
            }
        }
        while (region.Count==0 || point.magnitude < WIDTH / 4f || point.magnitude > 1.5f * WIDTH / 4f);
        return front;
    }


    /// <summary>
    /// Longest side of the closed polygon, including the last-to-first side; 0 for an empty list.
    /// </summary>
    float LargestEdge(List<Vector2> list)
    {
        if (list.Count == 0)
        {
            return 0;
        }
        float largest = 0;
        for (int i = 0; i < list.Count; i++)
        {
            largest = Mathf.Max(largest, (list[i] - list[(i + 1) % list.Count]).magnitude);
        }
        return largest;
    }

    /// <summary>
    /// Shoelace formula: half the absolute sum of cross products of consecutive vertices, closed
    /// with the last-to-first pair, so winding order doesn't matter. For the square
    /// (0,0),(2,0),(2,2),(0,2) the terms 0, 4, 4 and 0 sum to 8, giving area 4.
    /// </summary>
    float RegionArea(List<Vector2> list)
    {
        if (list.Count == 0)
        {
            return 0;
        }
        float sum = 0;
        for(int i=0;i< list.Count-1;i++)
        {
            sum = sum + list[i].x * list[i + 1].y - list[i + 1].x * list[i].y;
        }
        sum = sum + list[list.Count - 1].x * list[0].y - list[0].x * list[list.Count - 1].y;
        return Mathf.Abs(0.5f*sum);
    }

    /// <summary>
    /// True only once Start has built the roads, school and lots.
    /// </summary>
    public bool isReady()
    {
        return READY;
    }
}
