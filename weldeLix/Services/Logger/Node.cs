/*
 * Builds a tree of named nodes, each holding the nodes listed under Blocking, and renders it as
 * text with box-drawing branches, plus helpers that count descendants and flatten names.
 */
using System;
using System.Collections.Generic;
namespace weldeLix.Services.Logger {
    public class Node {

        const string _cross = " ├─";
        const string _corner = " └─";
        const string _vertical = " │ ";
        const string _space = "   ";


        public string Name { get; set; }

        public string Info { get; set; }

        public List<Node> Blocking { get; set; }

        public Node(string name, List<Node> blocking, string info = "") {
            this.Name = name;
            this.Blocking = blocking;
            this.Info = info;
        }

        public override string ToString() {
            return PrintNode(this, "");
        }


        /// <summary>
        /// Counts every node below this one but not this one; example: two children, one with a
        /// child of its own, give 3.
        /// </summary>
        public int NodeCount() {
            int total = Blocking.Count;
            foreach(var n in Blocking) {
                total += n.NodeCount();
            }
            return total;
        }

        /// <summary>
        /// Puts this node's name first, then each child's subtree in order, giving a depth-first
        /// preorder that includes the root.
        /// </summary>
        public List<string> NodeNames() {
            List<string> names = new List<string>() { Name };
            foreach(var n in Blocking) {
                names.AddRange(n.NodeNames());
            }
            return names;
        }


        private String PrintNode(Node node, string indent) {
            String s = node.Name + " " + node.Info + "\n";
            int count = node.Blocking?.Count ?? 0;
            for (int i = 0; i < count; i++) {
                Node child = node.Blocking[i];
                bool last = i == count - 1;
                s += PrintChildNode(child, indent, last);
            }
            return s;
        }

        /// <summary>
        /// A last child gets the corner glyph and passes spaces down; earlier children get the
        /// cross and pass a vertical bar, so the line keeps running to later siblings.
        /// </summary>
        private string PrintChildNode(Node node, string indent, bool isLast) {
            String s = indent;
            if (isLast) {
                s += _corner;
                indent += _space;
            }
            else {
                s += _cross;
                indent += _vertical;
            }
            s += PrintNode(node, indent);
            return s;
        }
    }
}
