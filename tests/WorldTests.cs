/*
 * Checks the world built by Game.Load: terrain chunks tiling a 1000-unit square on MapGenerator's
 * height function, the seed shift per day, and city roads laid on Voronoi edges with the school at
 * the centre. It also checks how lots are sorted by area, the road and building meshes, Voronoi
 * cells on chosen points, and starting points. City points live on a grid that maps to world x and
 * z as g * 5 - 500. The assembly attribute runs tests one at a time, which matters because the
 * stub Scene keeps its objects in static lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Delaunay;
using Delaunay.Geo;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class WorldTests : SceneTest
{
    [Fact]
    public void ChunksTileTheMapAroundTheOriginOnTheHeightFunction()
    {
        Game game = Game.Load();
        MapGenerator map = game.map.GetComponent<MapGenerator>();
        List<GameObject> chunks = Game.Children(game.map, o => o.GetComponent<TerrainGenerator>() != null);

        // Ten by ten chunks, whose corners run from -500 to 400 in steps of 100 in both x and z.
        Assert.Equal(100, chunks.Count);
        var corners = chunks.Select(c => (c.transform.position.x, c.transform.position.z)).ToHashSet();
        for (int i = -500; i < 500; i += 100)
            for (int j = -500; j < 500; j += 100)
                Assert.Contains((i, j), corners);
        foreach (GameObject chunk in chunks)
        {
            Mesh mesh = chunk.GetComponent<MeshFilter>().mesh;
            Assert.Same(mesh, chunk.GetComponent<MeshCollider>().sharedMesh);
            // Each chunk mesh has 12 by 12 vertices reaching x = 110, past the 100-unit spacing of
            // the chunks, and the mesh is the same object as its collider's.
            Assert.Equal(12 * 12, mesh.vertices.Length);
            Assert.Equal(110, mesh.vertices.Max(v => v.x));
            Vector3 origin = chunk.transform.position;
            // Vertex heights must equal GetHeight exactly at the world point, which is the local
            // vertex plus the chunk position.
            Assert.All(mesh.vertices, v => Assert.Equal(map.GetHeight(v.x + origin.x, v.z + origin.z), v.y));
        }
    }

    [Fact]
    public void HeightIsAMoundAtTheOriginAndTheDayShiftGivesAnotherTerrain()
    {
        MapGenerator today = new GameObject().AddComponent<MapGenerator>();
        MapGenerator tomorrow = new GameObject().AddComponent<MapGenerator>();
        tomorrow.DAY_SHIFT = 1;

        // A DAY_SHIFT of 1 adds 10000 to the seed.
        Assert.Equal(today.GetSeed() + 10000, tomorrow.GetSeed());
        // The origin stands 15 to 25 high and the point (400, -400) stands 0 to 11. A fresh
        // generator gives the same height, and at least one of ten sample points differs between
        // the two days.
        Assert.InRange(today.GetHeight(0, 0), 15f, 25f);
        Assert.InRange(today.GetHeight(400, -400), 0f, 11f);
        Assert.Equal(today.GetHeight(123, 45), new GameObject().AddComponent<MapGenerator>().GetHeight(123, 45));
        Assert.Contains(Enumerable.Range(0, 10), i => today.GetHeight(i * 37, i * 11) != tomorrow.GetHeight(i * 37, i * 11));
    }

    [Fact]
    public void CityHasARoadForEachVoronoiEdgeAndTheSchoolAtTheCentre()
    {
        Game game = Game.Load();
        CityGenerator city = game.City;
        // The private m_regions diagram is read by reflection so that the roads can be matched to
        // edges one by one, in order.
        List<LineSegment> edges = Private<Voronoi>(city, "m_regions").VoronoiDiagram();
        List<GameObject> roads = Game.Children(city.gameObject, o => o.GetComponent<RoadGenerator>() != null);

        Assert.True(edges.Count > 50);
        Assert.Equal(edges.Count, roads.Count);
        for (int i = 0; i < edges.Count; i++)
        {
            // An edge starting at grid (100, 100) puts its road at (0, 0.05, 0). Positions are
            // compared as text.
            Vector2 start = edges[i].p0.Value * 5 - new Vector2(500, 500);
            Assert.Equal(new Vector3(start.x, 0.05f, start.y).ToString(), roads[i].transform.position.ToString());
        }
        GameObject school = Game.Children(city.gameObject, o => o.name == "SCHOOL").Single();
        float height = game.map.GetComponent<MapGenerator>().GetHeight(0, 0) - 1;
        // The school must sit at the centre, 1 below the terrain height there.
        Assert.Equal(new Vector3(0, height, 0).ToString(), school.transform.position.ToString());
        Assert.NotEmpty(Game.Children(city.gameObject, o => o.GetComponent<BuildingCenterGenerator>() != null));
    }

    [Theory]
    [InlineData(10, 0, 0)]   // 100 units of a 200 x 200 grid: too small, stays empty
    [InlineData(15, 1, 0)]   // under CENTER_TRESH: a building
    [InlineData(60, 0, 0)]   // under OFFICE_TRESH and wide: left for offices
    [InlineData(100, 0, 96)] // a park: 24 trees along each 500 m side
    public void LotsAreSortedByArea(int side, int buildings, int trees)
    {
        Game game = Game.Load();
        GameObject city = game.City.gameObject;
        // Load has already populated the city, so counts are taken first and only the differences
        // are asserted.
        int buildingsBefore = Game.Children(city, o => o.GetComponent<BuildingCenterGenerator>() != null).Count;
        int treesBefore = Game.Children(city, o => o.name == "TREE").Count;
        // A square of the given side with its corner at grid (20, 20). Its area is the side
        // squared, for example 100 for side 10.
        var square = new List<Vector2> { new Vector2(20, 20), new Vector2(20 + side, 20), new Vector2(20 + side, 20 + side), new Vector2(20, 20 + side) };

        // PopulateRegion is private and is invoked by reflection, with the same 5 and (500, 500)
        // that map grid to world elsewhere in these tests.
        typeof(CityGenerator).GetMethod("PopulateRegion", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(game.City, new object[] { square, 5f, 5f, new Vector2(500, 500) });

        Assert.Equal(buildings, Game.Children(city, o => o.GetComponent<BuildingCenterGenerator>() != null).Count - buildingsBefore);
        Assert.Equal(trees, Game.Children(city, o => o.name == "TREE").Count - treesBefore);
    }

    [Fact]
    public void RoadMeshEndsOnItsTargetOverTheTerrain()
    {
        Game game = Game.Load();
        RoadGenerator road = Game.Children(game.City.gameObject, o => o.GetComponent<RoadGenerator>() != null)[0].GetComponent<RoadGenerator>();
        MapGenerator map = game.map.GetComponent<MapGenerator>();
        Vector3 origin = road.transform.position;

        // The target lies about 11.17 from the road's start.
        Mesh mesh = road.SetMesh(new Vector2(10.7f, -3.2f));

        // 11 whole rows, then the end row; three columns each, the middle one on the axis.
        Vector3 end = mesh.vertices[12 * 3 + 1];
        Assert.Equal(10.7f, end.x, 4);
        Assert.Equal(-3.2f, end.z, 4);
        // The end vertex must take the terrain height at the world point under it.
        Assert.Equal(map.GetHeight(origin.x + 10.7f, origin.z - 3.2f), end.y, 3);
        // 144 indices are 6 per quad, two quads across the three columns, over twelve steps along
        // the road.
        Assert.Equal(6 * 2 * 12, mesh.triangles.Length);
        Assert.Same(mesh, road.GetComponent<MeshFilter>().mesh);
    }

    [Fact]
    public void BuildingMeshRisesFromThePolygonToAPeakOverItsCentre()
    {
        Game game = Game.Load();
        BuildingCenterGenerator building = Game.Children(game.City.gameObject, o => o.GetComponent<BuildingCenterGenerator>() != null)[0].GetComponent<BuildingCenterGenerator>();
        MapGenerator map = game.map.GetComponent<MapGenerator>();
        var square = new List<Vector2> { new Vector2(100, 100), new Vector2(120, 100), new Vector2(120, 120), new Vector2(100, 120) };

        Mesh mesh = building.SetMesh(square, 5, 5, new Vector2(500, 500), RoadGenerator.WIDTH);

        // 84 indices make 28 triangles over the 25 vertices.
        Assert.Equal(21 * 4, mesh.triangles.Length);
        Assert.Equal(5 * 5, mesh.vertices.Length);
        float highest = square.Max(c => map.GetHeight(c.x * 5 - 500, c.y * 5 - 500));
        // Vertex 4 is the peak. The grid centre (110, 110) maps to 110 * 5 - 500 = 50 in x and z,
        // and the peak stands HEIGHT above the highest terrain under the four corners.
        Vector3 peak = mesh.vertices[4];
        Assert.Equal(50, peak.x, 3);
        Assert.Equal(50, peak.z, 3);
        Assert.Equal(highest + building.HEIGHT, peak.y, 3);
        // The first corner's wall stands 3 m (half the road) inside the block, on the diagonal.
        Assert.Equal(3, mesh.vertices[0].x, 3);
        Assert.Equal(3, mesh.vertices[0].z, 3);
        Assert.Same(mesh, building.GetComponent<MeshCollider>().sharedMesh);
    }

    [Fact]
    public void VoronoiCellsAndEdgesOnChosenPoints()
    {
        // Six points, with (25, 25) given twice and (-500, 50) outside the 100 by 100 box, each
        // paired with 0u.
        var points = new List<Vector2> { new Vector2(25, 25), new Vector2(75, 25), new Vector2(25, 75), new Vector2(75, 75), new Vector2(25, 25), new Vector2(-500, 50) };
        var voronoi = new Voronoi(points, points.Select(p => 0u).ToList(), new Rect(0, 0, 100, 100));

        // The cell of (25, 25) is the lower-left quarter of the box. Corners are sorted on both
        // sides, so their order does not matter.
        Assert.Equal(new[] { new Vector2(50, 50), new Vector2(0, 50), new Vector2(0, 0), new Vector2(50, 0) }.OrderBy(v => v.x).ThenBy(v => v.y),
            voronoi.Region(new Vector2(25, 25)).OrderBy(v => v.x).ThenBy(v => v.y));
        // The site outside the box and a point that is no site both give empty regions, while
        // Regions() counts five.
        Assert.Empty(voronoi.Region(new Vector2(-500, 50)));
        Assert.Empty(voronoi.Region(new Vector2(1, 2)));
        Assert.Equal(5, voronoi.Regions().Count);

        List<LineSegment> edges = voronoi.VoronoiDiagram();
        // Four edges of length 50, each touching (50, 50), form the cross that splits the box into
        // quarters.
        Assert.Equal(4, edges.Count);
        Assert.All(edges, e => Assert.Equal(50, (e.p0.Value - e.p1.Value).magnitude, 3));
        Assert.All(edges, e => Assert.True(e.p0.Value.Equals(new Vector2(50, 50)) || e.p1.Value.Equals(new Vector2(50, 50))));
    }

    [Fact]
    public void StartingPointIsACellCornerOverTheTerrainInTheBand()
    {
        Game game = Game.Load();
        MapGenerator map = game.map.GetComponent<MapGenerator>();
        List<Vector2> corners = Private<Voronoi>(game.City, "m_regions").Regions().SelectMany(r => r).ToList();

        for (int i = 0; i < 20; i++)
        {
            Vector3 start = map.GetNewStartingPoint();
            // Inverting the mapping gives grid coordinates. The start must lie 50 to 75 grid units
            // from grid (0, 0), on some cell corner within 1e-3, and 0.5 above the terrain.
            Vector2 grid = new Vector2(start.x + 500, start.z + 500) / 5;
            Assert.InRange(grid.magnitude, 50, 75);
            Assert.Contains(corners, c => (c - grid).magnitude < 1e-3);
            Assert.Equal(map.GetHeight(start.x, start.z) + 0.5f, start.y);
        }
    }
}
