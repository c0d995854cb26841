// Stand-in for the SaiNode profile document library, which can't be had here:
// a tree node with a tag and ordered children, with only the members that the library calls.
using System.Collections;
using System.Collections.Generic;

namespace SaiNode
{
    /// <summary>
    /// A node of a profile document: a tag and an ordered list of children.
    /// </summary>
    public class Base : IEnumerable<Base>
    {
        private List<Base> m_children = new List<Base>();
        private string m_tag;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="tag">The tag that names the kind of node.</param>
        public Base(string tag)
        {
            m_tag = tag;
        }

        /// <summary>
        /// The number of children.
        /// </summary>
        public int NChildren
        {
            get { return m_children.Count; }
        }

        /// <summary>
        /// Does the node have children.
        /// </summary>
        public bool HasChildren
        {
            get { return m_children.Count > 0; }
        }

        /// <summary>
        /// Get the child at the index.
        /// </summary>
        public Base GetChild(int index)
        {
            return m_children[index];
        }

        /// <summary>
        /// Get the first child with the tag, else null.
        /// </summary>
        public Base FindChild(string tag)
        {
            return m_children.Find(child => child.m_tag == tag);
        }

        /// <summary>
        /// Append a child.
        /// </summary>
        public void Add(Base child)
        {
            m_children.Add(child);
        }

        public IEnumerator<Base> GetEnumerator()
        {
            return m_children.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
