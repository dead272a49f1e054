/*
 * Voronoi diagram of a set of sites, clipped to a bounding rectangle. Each cell is the rectangle
 * clipped by the half-plane that every other site leaves to this one, which is enough for the few
 * hundred points that a city has. Every cell edge remembers the site across it, so the edges
 * between neighbouring cells come out once each. Identical points count as one site; the colours
 * are taken and not used.
 */
using System.Collections.Generic;
using UnityEngine;
using Delaunay.Geo;

namespace Delaunay
{
    public class Voronoi
    {
        private const double EPSILON = 1e-7;

        private List<Vector2> m_sites = new List<Vector2>();
        private Dictionary<Vector2, int> m_siteIndices = new Dictionary<Vector2, int>();
        /// <summary>
        /// Per site, the cell's corners in order; m_neighbours[i][k] is the site across the edge
        /// that ends at corner k, or -1 where that edge lies on the bounds.
        /// </summary>
        private List<List<Vector2>> m_cells = new List<List<Vector2>>();
        private List<List<int>> m_neighbours = new List<List<int>>();

        public Voronoi(List<Vector2> points, List<uint> colors, Rect plotBounds)
        {
            foreach (Vector2 point in points)
            {
                if (!m_siteIndices.ContainsKey(point))
                {
                    m_siteIndices[point] = m_sites.Count;
                    m_sites.Add(point);
                }
            }
            for (int i = 0; i < m_sites.Count; i++)
            {
                List<double[]> corners = new List<double[]>
                {
                    new double[] { plotBounds.xMin, plotBounds.yMin },
                    new double[] { plotBounds.xMax, plotBounds.yMin },
                    new double[] { plotBounds.xMax, plotBounds.yMax },
                    new double[] { plotBounds.xMin, plotBounds.yMax },
                };
                List<int> neighbours = new List<int> { -1, -1, -1, -1 };
                for (int j = 0; j < m_sites.Count && corners.Count > 0; j++)
                {
                    if (j != i)
                    {
                        Clip(corners, neighbours, m_sites[i], m_sites[j], j);
                    }
                }
                RemoveDuplicates(corners, neighbours);
                List<Vector2> cell = new List<Vector2>();
                foreach (double[] corner in corners)
                {
                    cell.Add(new Vector2((float)corner[0], (float)corner[1]));
                }
                m_cells.Add(cell);
                m_neighbours.Add(neighbours);
            }
        }

        /// <summary>
        /// Keeps the part of the polygon nearer to site than to other (Sutherland-Hodgman); the new
        /// edge along the bisector is labelled with the other site.
        /// </summary>
        private static void Clip(List<double[]> corners, List<int> neighbours, Vector2 site, Vector2 other, int otherIndex)
        {
            double ax = (double)other.x - site.x;
            double ay = (double)other.y - site.y;
            double c = ((double)other.x * other.x + (double)other.y * other.y - (double)site.x * site.x - (double)site.y * site.y) / 2;
            List<double[]> outCorners = new List<double[]>();
            List<int> outNeighbours = new List<int>();
            int n = corners.Count;
            for (int k = 0; k < n; k++)
            {
                double[] p = corners[(k + n - 1) % n];
                double[] q = corners[k];
                double fp = ax * p[0] + ay * p[1] - c;
                double fq = ax * q[0] + ay * q[1] - c;
                bool pInside = fp <= EPSILON;
                bool qInside = fq <= EPSILON;
                if (pInside != qInside)
                {
                    double t = fp / (fp - fq);
                    outCorners.Add(new double[] { p[0] + t * (q[0] - p[0]), p[1] + t * (q[1] - p[1]) });
                    outNeighbours.Add(qInside ? otherIndex : neighbours[k]);
                }
                if (qInside)
                {
                    outCorners.Add(q);
                    outNeighbours.Add(neighbours[k]);
                }
            }
            corners.Clear();
            corners.AddRange(outCorners);
            neighbours.Clear();
            neighbours.AddRange(outNeighbours);
        }

        /// <summary>Drops corners that repeat the one before them, and cells left with no area.</summary>
        private static void RemoveDuplicates(List<double[]> corners, List<int> neighbours)
        {
            for (int k = corners.Count - 1; k >= 0 && corners.Count > 1; k--)
            {
                double[] previous = corners[(k + corners.Count - 1) % corners.Count];
                if (System.Math.Abs(previous[0] - corners[k][0]) < 1e-5 && System.Math.Abs(previous[1] - corners[k][1]) < 1e-5)
                {
                    // The edge into the next corner now starts at previous: its label stays.
                    corners.RemoveAt(k);
                    neighbours.RemoveAt(k);
                }
            }
            if (corners.Count < 3)
            {
                corners.Clear();
                neighbours.Clear();
            }
        }

        /// <summary>Every edge between two neighbouring cells, once.</summary>
        public List<LineSegment> VoronoiDiagram()
        {
            List<LineSegment> edges = new List<LineSegment>();
            for (int i = 0; i < m_cells.Count; i++)
            {
                List<Vector2> cell = m_cells[i];
                for (int k = 0; k < cell.Count; k++)
                {
                    if (m_neighbours[i][k] > i)
                    {
                        edges.Add(new LineSegment(cell[(k + cell.Count - 1) % cell.Count], cell[k]));
                    }
                }
            }
            return edges;
        }

        /// <summary>The site's cell as its corners in order; empty for an unknown site.</summary>
        public List<Vector2> Region(Vector2 site)
        {
            int index;
            return m_siteIndices.TryGetValue(site, out index) ? new List<Vector2>(m_cells[index]) : new List<Vector2>();
        }

        public List<List<Vector2>> Regions()
        {
            List<List<Vector2>> regions = new List<List<Vector2>>();
            foreach (List<Vector2> cell in m_cells)
            {
                regions.Add(new List<Vector2>(cell));
            }
            return regions;
        }
    }
}
