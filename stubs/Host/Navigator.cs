// Stands in for Visual Studio (the host): the user at the IStudio navigator tool window (a tree with a context menu).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace StudioHost
{
    internal static class Navigator
    {
        /// <summary>navtree: the navigator tree, all expanded (as the user opens every node), one node a line.</summary>
        internal static void PrintTree()
        {
            TreeView tree = FindTree();
            if (tree == null)
            {
                return;
            }
            tree.ExpandAll();
            Print(tree.Nodes, "  ");
        }

        private static void Print(TreeNodeCollection nodes, string indent)
        {
            foreach (TreeNode node in nodes)
            {
                Console.WriteLine("{0}{1}", indent, node.Text);
                Print(node.Nodes, indent + "  ");
            }
        }

        /// <summary>navaction &lt;node path&gt; &lt;menu item[/sub item]&gt;: right-click on the node, then the item of its context menu.</summary>
        internal static void Action(string rest)
        {
            string[] words = rest.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            TreeView tree = FindTree();
            if (tree == null)
            {
                return;
            }
            if (words.Length != 2)
            {
                Console.WriteLine("[host] usage: navaction <node text/node text/...> <menu item[/sub item]>");
                return;
            }
            TreeNode node = null;
            TreeNodeCollection nodes = tree.Nodes;
            foreach (string text in words[0].Split('/'))
            {
                node = nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == text);
                if (node == null)
                {
                    Console.WriteLine("[host] no navigator node {0}", words[0]);
                    return;
                }
                node.Expand();
                nodes = node.Nodes;
            }
            // A right click selects the node and opens the tree's context menu.
            tree.SelectedNode = node;
            ContextMenuStrip menu = tree.ContextMenuStrip;
            typeof(ToolStripDropDown).GetMethod("OnOpening", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(menu, new object[] { new CancelEventArgs() });
            ToolStripItemCollection items = menu.Items;
            ToolStripMenuItem item = null;
            foreach (string text in words[1].Split('/'))
            {
                item = items.OfType<ToolStripMenuItem>().FirstOrDefault(i => Plain(i.Text) == Plain(text));
                if (item == null)
                {
                    Console.WriteLine("[host] no menu item {0} on {1} ({2})", words[1], words[0], string.Join(", ", items.OfType<ToolStripMenuItem>().Select(i => Plain(i.Text))));
                    return;
                }
                items = item.DropDownItems;
            }
            if (!item.Enabled)
            {
                Console.WriteLine("[host] menu item {0} is not enabled on {1}", words[1], words[0]);
                return;
            }
            item.PerformClick();
        }

        /// <summary>A menu text as read: without its access key ("删除(&amp;D)" is "删除").</summary>
        private static string Plain(string text)
        {
            return Regex.Replace(text, @"\(&\w\)|&", "");
        }

        /// <summary>The navigator's tree: the tree with a context menu in an open window.</summary>
        private static TreeView FindTree()
        {
            TreeView tree = Application.OpenForms.Cast<Form>().Where(f => f.Visible).SelectMany(f => All(f)).OfType<TreeView>()
                .FirstOrDefault(t => t.ContextMenuStrip != null);
            if (tree == null)
            {
                Console.WriteLine("[host] no navigator window is open");
            }
            return tree;
        }

        private static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control child in All(c))
                {
                    yield return child;
                }
            }
        }
    }
}
