/*
 * Holds a parent link, a tree size and a static stack of nodes shared by all instances.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Delaunay
{
    public class Node
    {
        public Node parent;
        public int treeSize;

        public static Stack<Node> pool = new Stack<Node>();
    }
}
