/*
 * Holds a graph over drawing coordinates: each Node has a coordinate index, a used flag and its
 * outgoing Links. Each Link records the destination node index, the edge length and the number of
 * the line the edge came from.
 */
using System.Collections.Generic;

namespace CadGraph
{
    /// <summary>
    /// グラフの節点(座標)
    /// </summary>
    public class Node
    {
        //座標の番号
        public int index;
        //使用済みかどうか
        public bool use;
        //この節点から出る辺
        public List<Link> links = new List<Link>();

        public void Add(Link link)
        {
            links.Add(link);
        }
    }

    /// <summary>
    /// グラフの辺(節点から別の節点へ)
    /// </summary>
    public class Link
    {
        //行き先の節点の番号
        public int index;
        //辺の長さ
        public double length;
        //辺になった線の番号
        public int link;

        public Link(int index, double length, int link)
        {
            this.index = index;
            this.length = length;
            this.link = link;
        }
    }
}
