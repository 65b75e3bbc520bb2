/*
 * Renders the site's js folder as a nested HTML tree of checkboxes in the litTree literal.
 * Page_Load builds a MyTreeNode tree with the recursive GetNode and drops top-level subfolders
 * whose names start with min. It then passes the root to GetTreeHtml, which emits one block per
 * folder and one checkbox per script, with the script's full physical path as the checkbox value.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Yahoo.Yui.Compressor;

namespace StaticResource
{
    public partial class Zip : System.Web.UI.Page
    {
        private String ROOTPATH;
        private MyTreeNode ROOT;
        /// <summary>
        /// Text of the toggle link in each heading. When it is "+", Page_Load sets OPTIONSTYLE so
        /// that every nested list starts hidden.
        /// </summary>
        string OPTION = "-";
        string OPTIONSTYLE = String.Empty;
        protected void Page_Load(object sender, EventArgs e)
        {
            ROOTPATH = Server.MapPath("js");
            ROOT = GetNode(ROOTPATH);
            // Only direct children of the js folder are filtered, so output folders such as min
            // and min-merge are left out while deeper folders named min stay in the tree.
            ROOT.SubNodeList.RemoveAll(_node => GetShortName(_node.PathName).StartsWith("min"));
            if (OPTION == "+")
                OPTIONSTYLE = " style=\"display:none;\" ";
            this.litTree.Text = GetTreeHtml(ROOT);
        }
        public String GetTreeHtml(MyTreeNode root)
        {
            StringBuilder builder = new StringBuilder();
            // Placeholder 0 is the folder name, 1 the toggle text and 2 the optional hidden style
            // on the list. The data-all checkbox sits beside each folder name.
            builder.AppendFormat("<div><h1><a>{1}</a><label><input data-all type=\"checkbox\" />{0}</label></h1><ul{2}>", GetShortName(root.PathName), OPTION, OPTIONSTYLE);
            if (root.SubNodeList != null && root.SubNodeList.Count > 0)
            {
                foreach (var item in root.SubNodeList)
                {
                    builder.AppendFormat("<li>{0}</li>", GetTreeHtml(item));
                }
            }
            if (root.FileList != null && root.FileList.Length > 0)
            {
                foreach (var item in root.FileList)
                {
                    builder.AppendFormat("<li><label><input type=\"checkbox\" value=\"{0}\" /><span>{1}</span></label></li>", item, GetShortName(item));
                }
            }
            builder.Append("</ul></div>");
            return builder.ToString();
        }
        private String GetShortName(String path)
        {
            // Returns the last segment of the path; for example, C:\site\js\src gives src.
            String[] arr = path.Split(Path.DirectorySeparatorChar);
            if (arr != null && arr.Length > 0)
                return arr[arr.Length - 1];
            return String.Empty;
        }
        public MyTreeNode GetNode(String root)
        {
            var node = new MyTreeNode() { PathName = root, FileList = Directory.GetFiles(root, "*.js", SearchOption.TopDirectoryOnly) };
            String[] arrDir = Directory.GetDirectories(root);
            if (arrDir.Length > 0)
            {
                // SubNodeList stays null for a folder with no subfolders, which is why GetTreeHtml
                // checks for null.
                node.SubNodeList = new List<MyTreeNode>();
                foreach (var path in arrDir)
                {
                    node.SubNodeList.Add(GetNode(path));
                }
            }
            return node;
        }
    }
}
