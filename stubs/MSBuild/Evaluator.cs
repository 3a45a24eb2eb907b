// Stands in for MSBuild's evaluator (inside Microsoft.Build.Evaluation): properties, conditions, imports and items read from the XML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Microsoft.Build.Evaluation
{
    /// <summary>
    /// Evaluates a project the way MSBuild does, in two passes: first the properties (and
    /// imports) in document order, the last definition winning, then the items with the final
    /// properties. $(Name) references are expanded; property functions ($(Name.Method()),
    /// $([Type]::Method())) are left as written, and item lists (@) or metadata (%) in conditions
    /// are reported as errors. Choose/When and ItemDefinitionGroup are not evaluated; imports are
    /// followed only to files found on disk (the build tools' own targets are read by the tool).
    /// </summary>
    internal static class Evaluator
    {
        private static readonly Regex PropertyReference = new Regex(@"\$\(\s*([A-Za-z_][A-Za-z0-9_\-]*)\s*\)", RegexOptions.Compiled);
        private static readonly Regex Escaped = new Regex("%([0-9A-Fa-f]{2})", RegexOptions.Compiled);
        private static readonly string[] ItemAttributes = { "Include", "Exclude", "Remove", "Update", "Condition", "KeepMetadata", "RemoveMetadata", "KeepDuplicates", "MatchOnMetadata", "MatchOnMetadataOptions" };

        internal sealed class Result
        {
            public Dictionary<string, ProjectProperty> Properties = new Dictionary<string, ProjectProperty>(StringComparer.OrdinalIgnoreCase);
            public List<ProjectItem> Items = new List<ProjectItem>();
        }

        private sealed class GroupInFile
        {
            public XElement Group;
            public string File;
        }

        private sealed class State
        {
            public Result Result = new Result();
            public Dictionary<string, string> Globals;
            public List<GroupInFile> ItemGroups = new List<GroupInFile>();
            public HashSet<string> Visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            public bool HasImports;

            public string Expand(string text)
            {
                return Evaluator.Expand(text, this.Result.Properties);
            }

            public void SetReserved(string name, string value)
            {
                this.Result.Properties[name] = new ProjectProperty(name, value, Escape(value), null);
            }
        }

        internal static Result Evaluate(Project project, Dictionary<string, string> globals, Result previous)
        {
            var state = new State();
            state.Globals = globals;
            Dictionary<string, ProjectProperty> props = state.Result.Properties;

            foreach (DictionaryEntry variable in Environment.GetEnvironmentVariables())
            {
                string name = (string)variable.Key;
                string value = (string)variable.Value ?? string.Empty;
                props[name] = new ProjectProperty(name, value, Escape(value), null);
            }
            string fullPath = project.FullPath;
            state.SetReserved("MSBuildProjectFullPath", fullPath);
            state.SetReserved("MSBuildProjectDirectory", Path.GetDirectoryName(fullPath));
            state.SetReserved("MSBuildProjectFile", Path.GetFileName(fullPath));
            state.SetReserved("MSBuildProjectName", Path.GetFileNameWithoutExtension(fullPath));
            state.SetReserved("MSBuildProjectExtension", Path.GetExtension(fullPath));
            foreach (KeyValuePair<string, string> global in globals)
            {
                props[global.Key] = new ProjectProperty(global.Key, global.Value, global.Value, null);
            }

            // Pass 1: properties and imports.
            WalkProperties(project.Xml.Document.Root, fullPath, state);
            if (state.HasImports)
            {
                AddCommonTargetsDefaults(state);
            }

            // Pass 2: items, with the final properties.
            var reuse = new Dictionary<XElement, List<ProjectItem>>();
            if (previous != null)
            {
                foreach (ProjectItem item in previous.Items)
                {
                    List<ProjectItem> list;
                    if (!reuse.TryGetValue(item.Element, out list))
                    {
                        list = new List<ProjectItem>();
                        reuse.Add(item.Element, list);
                    }
                    list.Add(item);
                }
            }
            foreach (GroupInFile group in state.ItemGroups)
            {
                SetThisFile(state, group.File);
                if (!Condition(group.Group, state))
                {
                    continue;
                }
                foreach (XElement element in group.Group.Elements())
                {
                    // An element with Remove or Update and no Include is skipped here, while
                    // MSBuild applies it to the items defined before it. KeepDuplicates,
                    // KeepMetadata, RemoveMetadata and MatchOnMetadata are likewise not applied to
                    // the items that are added.
                    if (element.Attribute("Include") == null || !Condition(element, state))
                    {
                        continue;
                    }
                    var itemMetadata = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (XAttribute attribute in MetadataAttributes(element))
                    {
                        itemMetadata[attribute.Name.LocalName] = state.Expand(attribute.Value);
                    }
                    foreach (XElement child in element.Elements())
                    {
                        if (Condition(child, state))
                        {
                            itemMetadata[child.Name.LocalName] = state.Expand(child.Value);
                        }
                    }
                    List<ProjectItem> old;
                    reuse.TryGetValue(element, out old);
                    int index = 0;
                    foreach (string include in Includes(element, state, group.File))
                    {
                        ProjectItem item = old != null && index < old.Count ? old[index] : new ProjectItem(project, element, index);
                        item.Update(include, new Dictionary<string, string>(itemMetadata, StringComparer.OrdinalIgnoreCase));
                        state.Result.Items.Add(item);
                        index++;
                    }
                }
            }
            foreach (string name in new[] { "MSBuildThisFile", "MSBuildThisFileDirectory", "MSBuildThisFileFullPath" })
            {
                props.Remove(name);
            }
            return state.Result;
        }

        internal static IEnumerable<XAttribute> MetadataAttributes(XElement itemElement)
        {
            return itemElement.Attributes().Where(a => !a.IsNamespaceDeclaration && !ItemAttributes.Contains(a.Name.LocalName, StringComparer.OrdinalIgnoreCase));
        }

        internal static string Expand(string text, Dictionary<string, ProjectProperty> properties)
        {
            if (string.IsNullOrEmpty(text) || text.IndexOf("$(", StringComparison.Ordinal) < 0)
            {
                return text ?? string.Empty;
            }
            return PropertyReference.Replace(text, m =>
            {
                ProjectProperty property;
                return properties.TryGetValue(m.Groups[1].Value, out property) ? property.EscapedValue : string.Empty;
            });
        }

        internal static string Unescape(string text)
        {
            if (string.IsNullOrEmpty(text) || text.IndexOf('%') < 0)
            {
                return text ?? string.Empty;
            }
            return Escaped.Replace(text, m => ((char)int.Parse(m.Groups[1].Value, NumberStyles.HexNumber)).ToString());
        }

        internal static string Escape(string text)
        {
            var builder = new StringBuilder();
            foreach (char c in text ?? string.Empty)
            {
                if ("%*?@$();'".IndexOf(c) >= 0)
                {
                    builder.AppendFormat("%{0:x2}", (int)c);
                }
                else
                {
                    builder.Append(c);
                }
            }
            return builder.ToString();
        }

        private static void WalkProperties(XElement projectElement, string file, State state)
        {
            state.Visited.Add(file);
            SetThisFile(state, file);
            foreach (XElement element in projectElement.Elements())
            {
                switch (element.Name.LocalName)
                {
                    case "PropertyGroup":
                        if (!Condition(element, state))
                        {
                            break;
                        }
                        foreach (XElement property in element.Elements())
                        {
                            string name = property.Name.LocalName;
                            // TreatAsLocalProperty on the Project element is not read here, so a
                            // global property can never be redefined by the project. MSBuild lets
                            // the project redefine the globals that attribute names.
                            if (state.Globals.ContainsKey(name) || !Condition(property, state))
                            {
                                continue;
                            }
                            string value = property.Value;
                            // A PropertyGroup entry with the name of a reserved property, such as
                            // MSBuildProjectFullPath, simply replaces it here. MSBuild stops with
                            // an error saying the property is reserved and cannot be modified.
                            state.Result.Properties[name] = new ProjectProperty(name, value, state.Expand(value).Trim(), property);
                        }
                        break;
                    case "ItemGroup":
                        state.ItemGroups.Add(new GroupInFile { Group = element, File = file });
                        break;
                    case "Import":
                        state.HasImports = true;
                        if (!Condition(element, state))
                        {
                            break;
                        }
                        // An Sdk attribute on Import is not read here. A wildcard or missing
                        // project path is skipped without any message, whereas MSBuild resolves
                        // the SDK, expands wildcard imports and fails on a missing import whose
                        // condition is true.
                        foreach (string part in SplitList(state.Expand((string)element.Attribute("Project"))))
                        {
                            string path = Path.Combine(Path.GetDirectoryName(file), Unescape(part).Replace('\\', Path.DirectorySeparatorChar));
                            if (path.IndexOfAny(new[] { '*', '?' }) >= 0 || !File.Exists(path) || state.Visited.Contains(Path.GetFullPath(path)))
                            {
                                // Files of the build tools (e.g. $(MSBuildToolsPath)\Microsoft.CSharp.targets) are
                                // not served here; the build tool reads them when it builds.
                                continue;
                            }
                            string importPath = Path.GetFullPath(path);
                            XDocument imported = XDocument.Load(importPath);
                            WalkProperties(imported.Root, importPath, state);
                            SetThisFile(state, file);
                        }
                        break;
                }
            }
        }

        /// <summary>The values Microsoft.Common.targets gives when the project does not define them.</summary>
        private static void AddCommonTargetsDefaults(State state)
        {
            Func<string, string> get = name =>
            {
                ProjectProperty property;
                return state.Result.Properties.TryGetValue(name, out property) ? property.EscapedValue : string.Empty;
            };
            Action<string, string> setIfEmpty = (name, value) =>
            {
                if (get(name).Length == 0)
                {
                    state.SetReserved(name, Unescape(value));
                }
            };
            setIfEmpty("Configuration", "Debug");
            setIfEmpty("Platform", "AnyCPU");
            setIfEmpty("AssemblyName", get("MSBuildProjectName"));
            string outputPath = get("OutputPath");
            if (outputPath.Length > 0 && !outputPath.EndsWith("\\") && !outputPath.EndsWith("/"))
            {
                outputPath += "\\";
            }
            setIfEmpty("OutDir", outputPath);
            string outputType = get("OutputType").ToLowerInvariant();
            setIfEmpty("TargetExt", outputType == "exe" || outputType == "winexe" || outputType == "appcontainerexe" ? ".exe" : outputType == "module" ? ".netmodule" : ".dll");
            setIfEmpty("TargetName", get("AssemblyName"));
            setIfEmpty("TargetFileName", get("TargetName") + get("TargetExt"));
            string projectDir = get("MSBuildProjectDirectory");
            setIfEmpty("ProjectDir", projectDir + Path.DirectorySeparatorChar);
            string outDir = Unescape(get("OutDir")).Replace('\\', Path.DirectorySeparatorChar);
            string targetDir = Path.GetFullPath(Path.Combine(Unescape(projectDir), outDir));
            if (!targetDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                targetDir += Path.DirectorySeparatorChar;
            }
            setIfEmpty("TargetDir", Escape(targetDir));
            setIfEmpty("TargetPath", get("TargetDir") + get("TargetFileName"));
        }

        private static void SetThisFile(State state, string file)
        {
            state.SetReserved("MSBuildThisFile", Path.GetFileName(file));
            state.SetReserved("MSBuildThisFileFullPath", file);
            state.SetReserved("MSBuildThisFileDirectory", Path.GetDirectoryName(file) + Path.DirectorySeparatorChar);
        }

        private static IEnumerable<string> SplitList(string value)
        {
            return (value ?? string.Empty).Split(';').Select(s => s.Trim()).Where(s => s.Length > 0);
        }

        /// <summary>The include list of an item element, Exclude applied and wildcards matched against the disk.</summary>
        private static List<string> Includes(XElement element, State state, string file)
        {
            // Exclude entries are matched as literal strings, ignoring case. A wildcard in
            // Exclude, or a path spelled differently from the include (a/b.cs against a\b.cs),
            // removes nothing here, while MSBuild expands wildcards in Exclude and compares
            // normalized paths.
            var excludes = new HashSet<string>(SplitList(state.Expand((string)element.Attribute("Exclude"))), StringComparer.OrdinalIgnoreCase);
            var result = new List<string>();
            // An @(Name) item reference in Include is not expanded. It becomes one item whose text
            // is the reference itself, unlike MSBuild, which copies the referenced items and their
            // metadata.
            foreach (string include in SplitList(state.Expand((string)element.Attribute("Include"))))
            {
                if (include.IndexOfAny(new[] { '*', '?' }) < 0)
                {
                    if (!excludes.Contains(include))
                    {
                        result.Add(include);
                    }
                    continue;
                }
                result.AddRange(MatchWildcard(Path.GetDirectoryName(file), include).Where(f => !excludes.Contains(f)));
            }
            return result;
        }

        /// <summary>Matches "dir\*.cs" or "dir\**\*.cs" (relative to the project, or absolute) against the files on disk.</summary>
        private static IEnumerable<string> MatchWildcard(string baseDir, string pattern)
        {
            char separator = pattern.IndexOf('\\') < 0 && pattern.IndexOf('/') >= 0 ? '/' : '\\';
            int recursive = pattern.IndexOf("**", StringComparison.Ordinal);
            string filePattern = pattern.Substring(pattern.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            string fixedPart = recursive >= 0 ? pattern.Substring(0, recursive) : pattern.Substring(0, pattern.Length - filePattern.Length);
            // MSBuild accepts wildcards in folder names, such as src\*\*.cs, but this code throws
            // on them. Text between ** and the file name is also not applied: for a\**\b\*.cs only
            // the a folder is kept, so every .cs file in any folder under a matches, where MSBuild
            // requires a folder named b.
            if (fixedPart.IndexOfAny(new[] { '*', '?' }) >= 0)
            {
                throw new InvalidOperationException(string.Format("The item include \"{0}\" has a wildcard in a folder name, which this evaluator does not support.", pattern));
            }
            string dir = Path.Combine(baseDir, Unescape(fixedPart).Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar));
            if (!Directory.Exists(dir))
            {
                return Enumerable.Empty<string>();
            }
            SearchOption option = recursive >= 0 ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            return Directory.GetFiles(dir, filePattern, option)
                .Select(f => f.Substring(dir.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, separator))
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                .Select(f => fixedPart + Escape(f))
                .ToList();
        }

        private static bool Condition(XElement element, State state)
        {
            XAttribute attribute = element.Attribute("Condition");
            if (attribute == null || attribute.Value.Trim().Length == 0)
            {
                return true;
            }
            string dir = Path.GetDirectoryName(state.Result.Properties["MSBuildThisFileFullPath"].EvaluatedValue);
            return new ConditionParser(attribute.Value, state.Result.Properties, dir).Evaluate();
        }
    }

    /// <summary>
    /// MSBuild conditions: 'a' == 'b', !=, &lt;, &gt;, &lt;=, &gt;=, and, or, !, parentheses,
    /// Exists('path') and HasTrailingSlash('path'). Strings compare without regard to case.
    /// </summary>
    internal sealed class ConditionParser
    {
        private readonly string text;
        private readonly Dictionary<string, ProjectProperty> properties;
        private readonly string baseDir;
        private int pos;

        internal ConditionParser(string text, Dictionary<string, ProjectProperty> properties, string baseDir)
        {
            this.text = text;
            this.properties = properties;
            this.baseDir = baseDir;
        }

        internal bool Evaluate()
        {
            bool result = this.ParseOr();
            this.SkipSpaces();
            if (this.pos < this.text.Length)
            {
                throw this.Error();
            }
            return result;
        }

        private bool ParseOr()
        {
            bool result = this.ParseAnd();
            while (this.TryKeyword("or"))
            {
                // Both sides of or, and likewise of and in ParseAnd, are always parsed and
                // evaluated. An error in the right side therefore throws even when the left side
                // already decides the result, whereas MSBuild stops after the left side in that
                // case.
                bool right = this.ParseAnd();
                result = result || right;
            }
            return result;
        }

        private bool ParseAnd()
        {
            bool result = this.ParseNot();
            while (this.TryKeyword("and"))
            {
                bool right = this.ParseNot();
                result = result && right;
            }
            return result;
        }

        private bool ParseNot()
        {
            this.SkipSpaces();
            if (this.Peek() == '!' && this.PeekAt(1) != '=')
            {
                this.pos++;
                return !this.ParseNot();
            }
            return this.ParseComparison();
        }

        private bool ParseComparison()
        {
            this.SkipSpaces();
            if (this.Peek() == '(')
            {
                this.pos++;
                bool inner = this.ParseOr();
                this.SkipSpaces();
                if (this.Peek() != ')')
                {
                    throw this.Error();
                }
                this.pos++;
                return inner;
            }
            object left = this.ParseOperand();
            this.SkipSpaces();
            string op = this.ReadOperator();
            if (op == null)
            {
                if (left is bool)
                {
                    return (bool)left;
                }
                bool value;
                if (!TryBool((string)left, out value))
                {
                    throw this.Error();
                }
                return value;
            }
            object right = this.ParseOperand();
            return Compare(AsString(left), AsString(right), op);
        }

        private object ParseOperand()
        {
            this.SkipSpaces();
            char c = this.Peek();
            if (c == '\'')
            {
                int end = this.text.IndexOf('\'', this.pos + 1);
                if (end < 0)
                {
                    throw this.Error();
                }
                string quoted = this.text.Substring(this.pos + 1, end - this.pos - 1);
                this.pos = end + 1;
                return this.ExpandValue(quoted);
            }
            if (c == '$' && this.PeekAt(1) == '(')
            {
                int end = this.text.IndexOf(')', this.pos);
                if (end < 0)
                {
                    throw this.Error();
                }
                string reference = this.text.Substring(this.pos, end - this.pos + 1);
                this.pos = end + 1;
                return this.ExpandValue(reference);
            }
            int start = this.pos;
            while (this.pos < this.text.Length && (char.IsLetterOrDigit(this.text[this.pos]) || this.text[this.pos] == '.' || this.text[this.pos] == '_' || this.text[this.pos] == '-'))
            {
                this.pos++;
            }
            string word = this.text.Substring(start, this.pos - start);
            if (word.Length == 0)
            {
                throw this.Error();
            }
            this.SkipSpaces();
            if (this.Peek() == '(')
            {
                this.pos++;
                object argument = this.ParseOperand();
                this.SkipSpaces();
                if (this.Peek() != ')')
                {
                    throw this.Error();
                }
                this.pos++;
                return this.CallFunction(word, AsString(argument));
            }
            return word;
        }

        private bool CallFunction(string name, string argument)
        {
            if (string.Equals(name, "Exists", StringComparison.OrdinalIgnoreCase))
            {
                if (argument.Trim().Length == 0)
                {
                    return false;
                }
                string path = Path.Combine(this.baseDir, argument.Trim().Replace('\\', Path.DirectorySeparatorChar));
                return File.Exists(path) || Directory.Exists(path);
            }
            if (string.Equals(name, "HasTrailingSlash", StringComparison.OrdinalIgnoreCase))
            {
                return argument.EndsWith("\\") || argument.EndsWith("/");
            }
            throw this.Error();
        }

        private string ExpandValue(string raw)
        {
            if (raw.IndexOf('@') >= 0 && raw.IndexOf("@(", StringComparison.Ordinal) >= 0 || raw.IndexOf("%(", StringComparison.Ordinal) >= 0)
            {
                throw this.Error();
            }
            return Evaluator.Unescape(Evaluator.Expand(raw, this.properties));
        }

        private string ReadOperator()
        {
            foreach (string op in new[] { "==", "!=", "<=", ">=", "<", ">" })
            {
                if (string.CompareOrdinal(this.text, this.pos, op, 0, op.Length) == 0)
                {
                    this.pos += op.Length;
                    return op;
                }
            }
            return null;
        }

        private bool TryKeyword(string keyword)
        {
            this.SkipSpaces();
            if (this.pos + keyword.Length <= this.text.Length
                && string.Compare(this.text, this.pos, keyword, 0, keyword.Length, StringComparison.OrdinalIgnoreCase) == 0
                && (this.pos + keyword.Length == this.text.Length || !char.IsLetterOrDigit(this.text[this.pos + keyword.Length])))
            {
                this.pos += keyword.Length;
                return true;
            }
            return false;
        }

        private static bool Compare(string left, string right, string op)
        {
            double l;
            double r;
            bool numeric = TryNumber(left, out l) & TryNumber(right, out r);
            switch (op)
            {
                case "==":
                case "!=":
                    bool equal;
                    if (numeric)
                    {
                        equal = l == r;
                    }
                    else
                    {
                        equal = string.Equals(left, right, StringComparison.OrdinalIgnoreCase);
                    }
                    return op == "==" ? equal : !equal;
                default:
                    if (!numeric)
                    {
                        Version lv;
                        Version rv;
                        if (Version.TryParse(left.TrimStart('v', 'V'), out lv) && Version.TryParse(right.TrimStart('v', 'V'), out rv))
                        {
                            int c = lv.CompareTo(rv);
                            return op == "<" ? c < 0 : op == ">" ? c > 0 : op == "<=" ? c <= 0 : c >= 0;
                        }
                        throw new InvalidOperationException(string.Format("A numeric comparison was asked of \"{0}\" and \"{1}\", which are not numbers.", left, right));
                    }
                    return op == "<" ? l < r : op == ">" ? l > r : op == "<=" ? l <= r : l >= r;
            }
        }

        private static bool TryNumber(string value, out double number)
        {
            string s = value.Trim();
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                long hex;
                bool ok = long.TryParse(s.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out hex);
                number = hex;
                return ok;
            }
            return double.TryParse(s, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out number);
        }

        private static bool TryBool(string value, out bool result)
        {
            switch (value.Trim().ToLowerInvariant())
            {
                case "true":
                case "on":
                case "yes":
                case "!false":
                case "!off":
                case "!no":
                    result = true;
                    return true;
                case "false":
                case "off":
                case "no":
                case "!true":
                case "!on":
                case "!yes":
                    result = false;
                    return true;
                default:
                    result = false;
                    return false;
            }
        }

        private static string AsString(object value)
        {
            return value is bool ? ((bool)value ? "true" : "false") : (string)value;
        }

        private char Peek()
        {
            return this.PeekAt(0);
        }

        private char PeekAt(int offset)
        {
            return this.pos + offset < this.text.Length ? this.text[this.pos + offset] : '\0';
        }

        private void SkipSpaces()
        {
            while (this.pos < this.text.Length && char.IsWhiteSpace(this.text[this.pos]))
            {
                this.pos++;
            }
        }

        private Exception Error()
        {
            return new InvalidOperationException(string.Format("The condition \"{0}\" could not be evaluated (position {1}).", this.text, this.pos + 1));
        }
    }
}
