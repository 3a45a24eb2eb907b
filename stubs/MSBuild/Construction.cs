// Stands in for MSBuild's construction model (Microsoft.Build.Construction): the project file's XML, edited in place and saved keeping its layout.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Build.Construction
{
    /// <summary>
    /// The XML of one project file. Whitespace, comments and the declaration are kept as read,
    /// so saving writes back the file as it was except for the edits.
    /// </summary>
    public class ProjectRootElement
    {
        /// <summary>
        /// Only item elements get wrapper objects here: they are made on request and kept one per
        /// XElement. MSBuild's ProjectRootElement exposes a full tree of property, target, import
        /// and group elements instead.
        /// </summary>
        private readonly Dictionary<XElement, ProjectItemElement> itemElements = new Dictionary<XElement, ProjectItemElement>();
        private Encoding encoding;
        private bool crlf;
        private string fullPath;

        private ProjectRootElement(XDocument document, string fullPath, Encoding encoding, bool crlf)
        {
            this.Document = document;
            this.fullPath = fullPath;
            this.encoding = encoding;
            this.crlf = crlf;
        }

        /// <summary>Raised after any edit of the XML; the project reevaluates on its next read.</summary>
        internal event EventHandler Changed;

        internal XDocument Document { get; private set; }

        internal XNamespace Namespace
        {
            get { return this.Document.Root.Name.Namespace; }
        }

        internal string FullPath
        {
            get { return this.fullPath; }
        }

        internal string DirectoryPath
        {
            get { return Path.GetDirectoryName(this.fullPath); }
        }

        internal bool HasUnsavedChanges { get; private set; }

        /// <summary>The file's time when it was last read or written here.</summary>
        internal DateTime FileTimeUtc { get; private set; }

        internal Encoding Encoding
        {
            get { return this.encoding; }
        }

        /// <summary>Reads a project file; the encoding (with or without BOM) and line ends are remembered for saving.</summary>
        internal static ProjectRootElement Open(string path)
        {
            string fullPath = Path.GetFullPath(path);
            byte[] bytes = File.ReadAllBytes(fullPath);
            Encoding encoding;
            string text;
            using (var reader = new StreamReader(new MemoryStream(bytes), new UTF8Encoding(false), true))
            {
                text = reader.ReadToEnd();
                encoding = reader.CurrentEncoding;
            }
            byte[] preamble = encoding.GetPreamble();
            bool hasBom = preamble.Length > 0 && bytes.Length >= preamble.Length && preamble.SequenceEqual(bytes.Take(preamble.Length));
            if (encoding is UTF8Encoding)
            {
                encoding = new UTF8Encoding(hasBom);
            }
            XDocument document = XDocument.Parse(text, LoadOptions.PreserveWhitespace);
            if (document.Root == null || document.Root.Name.LocalName != "Project")
            {
                throw new InvalidOperationException(string.Format("The project file \"{0}\" has no <Project> root element.", fullPath));
            }
            var root = new ProjectRootElement(document, fullPath, encoding, text.Contains("\r\n"));
            root.FileTimeUtc = File.GetLastWriteTimeUtc(fullPath);
            return root;
        }

        internal void Save(string path)
        {
            this.Save(path, this.encoding);
        }

        internal void Save(string path, Encoding saveEncoding)
        {
            string target = Path.GetFullPath(path);
            File.WriteAllText(target, this.ToXmlText(saveEncoding), saveEncoding);
            this.encoding = saveEncoding;
            this.HasUnsavedChanges = false;
            this.FileTimeUtc = File.GetLastWriteTimeUtc(target);
            if (!string.Equals(target, this.fullPath, StringComparison.Ordinal))
            {
                this.fullPath = target;
                this.OnChanged();
            }
        }

        /// <summary>The file's text as it would be saved now.</summary>
        internal string ToXmlText(Encoding textEncoding)
        {
            var settings = new XmlWriterSettings();
            settings.Encoding = textEncoding;
            settings.OmitXmlDeclaration = this.Document.Declaration == null;
            settings.NewLineHandling = NewLineHandling.Replace;
            settings.NewLineChars = this.crlf ? "\r\n" : "\n";
            settings.Indent = false;
            using (var writer = new EncodedStringWriter(textEncoding))
            {
                using (XmlWriter xml = XmlWriter.Create(writer, settings))
                {
                    this.Document.Save(xml);
                }
                return writer.ToString();
            }
        }

        internal ProjectItemElement ItemElementFor(XElement element)
        {
            ProjectItemElement result;
            if (!this.itemElements.TryGetValue(element, out result))
            {
                result = new ProjectItemElement(this, element);
                this.itemElements.Add(element, result);
            }
            return result;
        }

        internal void MarkChanged()
        {
            this.HasUnsavedChanges = true;
            this.OnChanged();
        }

        private void OnChanged()
        {
            EventHandler handler = this.Changed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>A StringWriter that reports the encoding the XML declaration should name.</summary>
        private sealed class EncodedStringWriter : StringWriter
        {
            private readonly Encoding encoding;

            public EncodedStringWriter(Encoding encoding)
            {
                this.encoding = encoding;
            }

            public override Encoding Encoding
            {
                get { return this.encoding; }
            }
        }
    }

    /// <summary>The XML element of one item (e.g. &lt;Compile Include="a.cs" /&gt;).</summary>
    public class ProjectItemElement
    {
        private readonly ProjectRootElement root;

        internal ProjectItemElement(ProjectRootElement root, XElement element)
        {
            this.root = root;
            this.Element = element;
        }

        internal XElement Element { get; private set; }

        internal string ItemType
        {
            get { return this.Element.Name.LocalName; }
            set
            {
                if (this.ItemType != value)
                {
                    this.Element.Name = this.Element.Name.Namespace + value;
                    this.root.MarkChanged();
                }
            }
        }

        public string Include
        {
            get { return (string)this.Element.Attribute("Include") ?? string.Empty; }
            set
            {
                if (this.Include != value)
                {
                    this.Element.SetAttributeValue("Include", value);
                    this.root.MarkChanged();
                }
            }
        }
    }

    /// <summary>Edits that keep the file's indentation: new elements take their siblings' indent.</summary>
    internal static class XmlLayout
    {
        internal static string IndentOf(XElement element)
        {
            var before = element.PreviousNode as XText;
            if (before == null)
            {
                return string.Empty;
            }
            string text = before.Value;
            int newline = text.LastIndexOf('\n');
            return newline >= 0 ? text.Substring(newline + 1) : string.Empty;
        }

        internal static string IndentUnit(XElement anyElement)
        {
            XElement root = anyElement.Document != null ? anyElement.Document.Root : anyElement;
            XElement first = root.Elements().FirstOrDefault();
            string unit = first == null ? string.Empty : IndentOf(first);
            return unit.Length == 0 || unit.Trim().Length > 0 ? "  " : unit;
        }

        internal static void InsertAfter(XElement sibling, XElement element)
        {
            sibling.AddAfterSelf(new XText("\n" + IndentOf(sibling)), element);
        }

        internal static void AppendChild(XElement parent, XElement child)
        {
            XElement last = parent.Elements().LastOrDefault();
            if (last != null)
            {
                InsertAfter(last, child);
                return;
            }
            if (parent.Nodes().OfType<XText>().Any(t => t.Value.Trim().Length > 0))
            {
                parent.Add(child);
                return;
            }
            string indent = IndentOf(parent);
            parent.RemoveNodes();
            parent.Add(new XText("\n" + indent + IndentUnit(parent)), child, new XText("\n" + indent));
        }

        internal static void Remove(XElement element)
        {
            var before = element.PreviousNode as XText;
            if (before != null && before.Value.Trim().Length == 0)
            {
                before.Remove();
            }
            element.Remove();
        }
    }
}
