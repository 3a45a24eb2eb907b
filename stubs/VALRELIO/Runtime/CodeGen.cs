// Stand-in for the maker's code generators (VALRELIO.Runtime.Metadata.CodeGen): each writes a plain source file computed from the model.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.Metadata.Model.Enums;
using VALRELIO.Runtime.Metadata.Model.NamedSql;
using VALRELIO.Runtime.Metadata.Model.Resource;
using VALRELIO.Runtime.Metadata.Model.Service;
using VALRELIO.Runtime.Metadata.Model.UI;

namespace VALRELIO.Runtime.Metadata.CodeGen
{
    public interface IEntityCodeGenerator
    {
        string[] GenerateEntity(IEntityInfo entity, string folder);

        string[] GenerateService(IEntityInfo entity, string folder);

        string[] GetGeneratedEntityFiles(IEntityInfo entity, string folder);

        string[] GetGeneratedServiceFiles(IEntityInfo entity, string folder);
    }

    public interface IEnumCodeGenerator
    {
        string[] Generate(IEnumInfo enumInfo, string folder);

        string[] GetGeneratedFiles(IEnumInfo enumInfo, string folder);
    }

    public interface IServiceCodeGenerator
    {
        string[] Generate(IServiceInfo service, string folder);

        string[] GetGeneratedFiles(IServiceInfo service, string folder);
    }

    public interface INamedSqlCodeGenerator
    {
        string[] Generate(INamedSqlInfo namedSql, string folder);

        string[] GetGeneratedFiles(INamedSqlInfo namedSql, string folder);
    }

    public interface IPocoCodeGenerator
    {
        string[] Generate(IEntityInfo entity, string folder);

        string[] GetGeneratedFiles(IEntityInfo entity, string folder);
    }

    public interface IClientResourceGenerator
    {
        string[] Generate(IResourceInfo resource, string folder);

        string[] GetGeneratedFiles(IResourceInfo resource, string folder);
    }

    public interface IServerResourceGenerator
    {
        string[] Generate(IResourceInfo resource, string folder);

        string[] GetGeneratedFiles(IResourceInfo resource, string folder);
    }

    public interface IPageCodeGenerator
    {
        string[] GenerateController(IPageInfo page, string folder);

        string[] GetGeneratedServiceFiles(IPageInfo page, string folder);

        string[] GenerateWebResource(IPageInfo page, string folder, bool separatePageAndJs, Action<string[]> invalidFiles);

        string[] GetGeneratedClientFiles(IPageInfo page, string folder, bool separatePageAndJs);
    }

    /// <summary>
    /// 取得各类代码生成器
    /// </summary>
    public static class CodeGeneratorFactory
    {
        private static readonly List<string> _vmPaths = new List<string>();

        public static void AddVmPath(string path)
        {
            if (!string.IsNullOrEmpty(path) && !_vmPaths.Contains(path, StringComparer.OrdinalIgnoreCase))
            {
                _vmPaths.Add(path);
            }
        }

        public static IEntityCodeGenerator GetEntityGenerator(IMetadataEngine engine)
        {
            return new PlainCodeGenerator(engine);
        }

        public static IEnumCodeGenerator GetEnumGenerator(IMetadataEngine engine)
        {
            return new PlainCodeGenerator(engine);
        }

        public static IServiceCodeGenerator GetServiceGenerator(IMetadataEngine engine)
        {
            return new PlainCodeGenerator(engine);
        }

        public static INamedSqlCodeGenerator GetNamedSqlGenerator(IMetadataEngine engine)
        {
            return new PlainCodeGenerator(engine);
        }

        public static IClientResourceGenerator GetClientResourceGenerator(IMetadataEngine engine)
        {
            return new PlainCodeGenerator(engine);
        }

        public static IServerResourceGenerator GetServerResourceGenerator(IMetadataEngine engine)
        {
            return new PlainCodeGenerator(engine);
        }

        public static IPocoCodeGenerator GetPocoGenerator(IMetadataEngine engine)
        {
            return new PlainCodeGenerator(engine);
        }

        public static IPageCodeGenerator GetPageGenerator(string sysResourcePath, string userResourcePath, string[] supportCultureNames)
        {
            return new PlainPageGenerator(supportCultureNames);
        }
    }

    /// <summary>
    /// 页面 UI 的校验：返回空串表示通过，否则为错误说明
    /// </summary>
    public class PageUIValidator
    {
        private readonly IPageInfo _page;

        public PageUIValidator(IPageInfo page, object context)
        {
            _page = page;
        }

        public string Validate()
        {
            if (_page == null)
            {
                return "页面模型为空";
            }
            if (string.IsNullOrEmpty(_page.Name))
            {
                return "页面没有名称";
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// 源文件的书写：命名空间、类型声明、成员，每个生成器共用
    /// </summary>
    internal class SourceWriter
    {
        private readonly StringBuilder _text = new StringBuilder();
        private int _indent;

        public SourceWriter Line(string format, params object[] args)
        {
            string line = args.Length == 0 ? format : string.Format(format, args);
            _text.Append(' ', line.Length == 0 ? 0 : _indent * 4).AppendLine(line);
            return this;
        }

        public SourceWriter Open(string format, params object[] args)
        {
            Line(format, args);
            Line("{");
            _indent++;
            return this;
        }

        public SourceWriter Close()
        {
            _indent--;
            return Line("}");
        }

        public SourceWriter Summary(IMetadataObject metadataObject)
        {
            string alias = metadataObject.Alias == null ? null : metadataObject.Alias.ToString();
            if (!string.IsNullOrEmpty(alias))
            {
                Line("/// <summary>").Line("/// {0}", alias).Line("/// </summary>");
            }
            return this;
        }

        public override string ToString()
        {
            return _text.ToString();
        }

        public string WriteTo(string path)
        {
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            File.WriteAllText(path, _text.ToString(), new UTF8Encoding(true));
            return path;
        }

        public static string Identifier(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return "_";
            }
            var builder = new StringBuilder();
            foreach (char c in name)
            {
                builder.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
            }
            if (char.IsDigit(builder[0]))
            {
                builder.Insert(0, '_');
            }
            return builder.ToString();
        }
    }
}

namespace VALRELIO.Runtime.Metadata.CodeGen
{
    /// <summary>
    /// 实体、枚举、服务、命名 SQL、资源的代码生成：每个对象一个 C#（或 .resx / .js）文件，实体及其服务接口为分部类型的两个文件（X.cs、X.Readonly.cs），内容取自模型
    /// </summary>
    internal class PlainCodeGenerator : IEntityCodeGenerator, IEnumCodeGenerator, IServiceCodeGenerator, INamedSqlCodeGenerator,
        IPocoCodeGenerator, IClientResourceGenerator, IServerResourceGenerator
    {
        private readonly IMetadataEngine _engine;

        public PlainCodeGenerator(IMetadataEngine engine)
        {
            _engine = engine;
        }

        private static string PathOf(string folder, IRootMetadataObject rootObject, string suffix)
        {
            return Path.Combine(folder, SourceWriter.Identifier(rootObject.Name) + suffix);
        }

        private static SourceWriter OpenType(IRootMetadataObject rootObject, string declaration)
        {
            var writer = new SourceWriter();
            writer.Line("// <auto-generated> {0} {1} </auto-generated>", rootObject.ObjectType, rootObject.FullName);
            writer.Line("using System;").Line(string.Empty);
            writer.Open("namespace {0}", string.IsNullOrEmpty(rootObject.Namespace) ? "Generated" : rootObject.Namespace);
            writer.Summary(rootObject);
            writer.Open(declaration);
            return writer;
        }

        private static string CloseType(SourceWriter writer, string path)
        {
            writer.Close().Close();
            return writer.WriteTo(path);
        }

        /// <summary>
        /// 分部类型中留给开发者的部分（X.cs）：只在没有时写出，生成的成员在 X.Readonly.cs，每次重写
        /// </summary>
        private static string WriteOwnPart(IRootMetadataObject rootObject, string declaration, string path)
        {
            return File.Exists(path) ? path : CloseType(OpenType(rootObject, declaration), path);
        }

        private static string EntityDeclaration(IEntityInfo entity)
        {
            var persistent = entity as IPersistentEntityInfo;
            string modifiers = persistent != null && persistent.IsAbstracted ? "public abstract partial class" : "public partial class";
            return string.Format("{0} {1}", modifiers, SourceWriter.Identifier(entity.Name));
        }

        #region 实体

        public string[] GetGeneratedEntityFiles(IEntityInfo entity, string folder)
        {
            string entities = Path.Combine(folder, "Entities");
            return entity == null ? new string[0] : new[] { PathOf(entities, entity, ".cs"), PathOf(entities, entity, ".Readonly.cs") };
        }

        public string[] GetGeneratedServiceFiles(IEntityInfo entity, string folder)
        {
            string services = Path.Combine(folder, "Services");
            return entity == null ? new string[0] : new[] { PathOf(services, entity, "Service.cs"), PathOf(services, entity, "Service.Readonly.cs") };
        }

        public string[] GenerateEntity(IEntityInfo entity, string folder)
        {
            if (entity == null)
            {
                return new string[0];
            }
            string[] files = GetGeneratedEntityFiles(entity, folder);
            return new[] { WriteOwnPart(entity, EntityDeclaration(entity), files[0]), WriteEntity(entity, files[1]) };
        }

        public string[] GenerateService(IEntityInfo entity, string folder)
        {
            if (entity == null)
            {
                return new string[0];
            }
            string name = SourceWriter.Identifier(entity.Name);
            string declaration = string.Format("public partial interface I{0}Service", name);
            string[] files = GetGeneratedServiceFiles(entity, folder);
            SourceWriter writer = OpenType(entity, declaration);
            writer.Line("{0} Get{0}(object id);", name);
            writer.Line("void Save{0}({0} entity);", name);
            writer.Line("void Delete{0}(object id);", name);
            return new[] { WriteOwnPart(entity, declaration, files[0]), CloseType(writer, files[1]) };
        }

        /// <summary>
        /// 关联属性的类型是关系另一端的实体
        /// </summary>
        private string LinkType(IEntityInfo entity, ILinkPropertyInfo link)
        {
            IRelationInfo relation = link.Relation;
            if (relation == null && _engine != null && !string.IsNullOrEmpty(link.RelationName))
            {
                relation = _engine.TryGetObject<IRelationInfo>(link.RelationName);
            }
            if (relation == null)
            {
                return null;
            }
            string target = relation.SourceEntityName == entity.FullName ? relation.DestinationEntityName : relation.SourceEntityName;
            return string.IsNullOrEmpty(target) ? null : "global::" + target;
        }

        private string WriteEntity(IEntityInfo entity, string path)
        {
            var persistent = entity as IPersistentEntityInfo;
            SourceWriter writer = OpenType(entity, EntityDeclaration(entity));
            if (persistent != null && !string.IsNullOrEmpty(persistent.TableName))
            {
                writer.Line("public const string TableName = \"{0}\";", persistent.TableName).Line(string.Empty);
            }
            foreach (IPropertyInfo property in entity.Properties)
            {
                var link = property as ILinkPropertyInfo;
                string type = link == null ? null : LinkType(entity, link);
                if (type == null)
                {
                    type = string.IsNullOrEmpty(property.DataType) ? "object" : property.DataType;
                }
                if (link != null)
                {
                    writer.Line("/// <summary>关系 {0}</summary>", link.RelationName);
                }
                else
                {
                    writer.Summary(property);
                }
                writer.Line("public {0} {1} {{ get; set; }}", type, SourceWriter.Identifier(property.Name)).Line(string.Empty);
            }
            return CloseType(writer, path);
        }

        #endregion

        #region POCO

        public string[] GetGeneratedFiles(IEntityInfo entity, string folder)
        {
            return GetGeneratedEntityFiles(entity, folder);
        }

        public string[] Generate(IEntityInfo entity, string folder)
        {
            return GenerateEntity(entity, folder);
        }

        #endregion

        #region 枚举

        public string[] GetGeneratedFiles(IEnumInfo enumInfo, string folder)
        {
            return enumInfo == null ? new string[0] : new[] { PathOf(folder, enumInfo, ".cs") };
        }

        public string[] Generate(IEnumInfo enumInfo, string folder)
        {
            if (enumInfo == null)
            {
                return new string[0];
            }
            SourceWriter writer = OpenType(enumInfo, string.Format("public enum {0}", SourceWriter.Identifier(enumInfo.Name)));
            foreach (EnumItemInfo item in enumInfo.Items)
            {
                writer.Summary(item);
                writer.Line("{0} = {1},", SourceWriter.Identifier(item.Name), item.Value);
            }
            return new[] { CloseType(writer, GetGeneratedFiles(enumInfo, folder)[0]) };
        }

        #endregion

        #region 服务

        public string[] GetGeneratedFiles(IServiceInfo service, string folder)
        {
            return service == null ? new string[0] : new[] { PathOf(Path.Combine(folder, "Services"), service, "Service.cs") };
        }

        public string[] Generate(IServiceInfo service, string folder)
        {
            if (service == null)
            {
                return new string[0];
            }
            SourceWriter writer = OpenType(service, string.Format("public partial interface I{0}Service", SourceWriter.Identifier(service.Name)));
            foreach (ServiceOperationInfo operation in service.Operations)
            {
                writer.Summary(operation);
                writer.Line("{0} {1}();", string.IsNullOrEmpty(operation.ReturnType) ? "void" : operation.ReturnType, SourceWriter.Identifier(operation.Name));
            }
            return new[] { CloseType(writer, GetGeneratedFiles(service, folder)[0]) };
        }

        #endregion

        #region 命名 SQL

        public string[] GetGeneratedFiles(INamedSqlInfo namedSql, string folder)
        {
            return namedSql == null ? new string[0] : new[] { PathOf(Path.Combine(folder, "Utils"), namedSql, "Utils.cs") };
        }

        public string[] Generate(INamedSqlInfo namedSql, string folder)
        {
            if (namedSql == null)
            {
                return new string[0];
            }
            SourceWriter writer = OpenType(namedSql, string.Format("public static partial class {0}Utils", SourceWriter.Identifier(namedSql.Name)));
            foreach (NamedSqlItemInfo item in namedSql.Items)
            {
                writer.Summary(item);
                writer.Line("public const string {0} = @\"{1}\";", SourceWriter.Identifier(item.Name), (item.Sql ?? string.Empty).Replace("\"", "\"\""));
            }
            return new[] { CloseType(writer, GetGeneratedFiles(namedSql, folder)[0]) };
        }

        #endregion

        #region 资源

        private static IEnumerable<string> Cultures(IResourceInfo resource)
        {
            return resource.Items.SelectMany(i => i.Value == null ? Enumerable.Empty<KeyValuePair<System.Globalization.CultureInfo, string>>() : i.Value.Values)
                .Where(p => !string.IsNullOrEmpty(p.Value))
                .Select(p => p.Key.Name)
                .Distinct();
        }

        string[] IServerResourceGenerator.GetGeneratedFiles(IResourceInfo resource, string folder)
        {
            if (resource == null)
            {
                return new string[0];
            }
            return Cultures(resource).Select(c => Path.Combine(folder, "Resources", string.Format("{0}.{1}.resx", resource.FullName, c))).ToArray();
        }

        string[] IServerResourceGenerator.Generate(IResourceInfo resource, string folder)
        {
            var files = new List<string>();
            if (resource == null)
            {
                return files.ToArray();
            }
            foreach (string culture in Cultures(resource))
            {
                var doc = new System.Xml.Linq.XElement("root");
                foreach (IResourceItemInfo item in resource.Items)
                {
                    string text = item.Value == null ? null : item.Value.GetValue(System.Globalization.CultureInfo.GetCultureInfo(culture));
                    if (text != null)
                    {
                        doc.Add(new System.Xml.Linq.XElement("data", new System.Xml.Linq.XAttribute("name", item.Name ?? string.Empty),
                            new System.Xml.Linq.XElement("value", text)));
                    }
                }
                string path = Path.Combine(folder, "Resources", string.Format("{0}.{1}.resx", resource.FullName, culture));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                doc.Save(path);
                files.Add(path);
            }
            return files.ToArray();
        }

        string[] IClientResourceGenerator.GetGeneratedFiles(IResourceInfo resource, string folder)
        {
            if (resource == null)
            {
                return new string[0];
            }
            return Cultures(resource).Select(c => Path.Combine(folder, "Resources", string.Format("{0}.{1}.js", resource.FullName, c))).ToArray();
        }

        string[] IClientResourceGenerator.Generate(IResourceInfo resource, string folder)
        {
            var files = new List<string>();
            if (resource == null)
            {
                return files.ToArray();
            }
            foreach (string culture in Cultures(resource))
            {
                var writer = new SourceWriter();
                writer.Line("// {0} ({1})", resource.FullName, culture);
                writer.Open("var {0} =", SourceWriter.Identifier(resource.Name));
                foreach (IResourceItemInfo item in resource.Items)
                {
                    string text = item.Value == null ? null : item.Value.GetValue(System.Globalization.CultureInfo.GetCultureInfo(culture));
                    if (text != null)
                    {
                        writer.Line("\"{0}\": \"{1}\",", item.Name, text.Replace("\\", "\\\\").Replace("\"", "\\\""));
                    }
                }
                writer.Close();
                files.Add(writer.WriteTo(Path.Combine(folder, "Resources", string.Format("{0}.{1}.js", resource.FullName, culture))));
            }
            return files.ToArray();
        }

        #endregion
    }

    /// <summary>
    /// 页面的代码生成：控制器（C#）与页面（.aspx + .js），内容取自页面的视图
    /// </summary>
    internal class PlainPageGenerator : IPageCodeGenerator
    {
        private readonly string[] _cultures;

        public PlainPageGenerator(string[] supportCultureNames)
        {
            _cultures = supportCultureNames ?? new string[0];
        }

        private static string PageFolder(IPageInfo page, string folder)
        {
            string relative = string.IsNullOrEmpty(page.Namespace) ? page.Name : Path.Combine(page.Namespace.Replace('.', Path.DirectorySeparatorChar), page.Name);
            return Path.Combine(folder, relative);
        }

        public string[] GetGeneratedServiceFiles(IPageInfo page, string folder)
        {
            return page == null ? new string[0] : new[] { Path.Combine(folder, "Controllers", SourceWriter.Identifier(page.Name) + "UIController.cs") };
        }

        public string[] GenerateController(IPageInfo page, string folder)
        {
            if (page == null)
            {
                return new string[0];
            }
            string name = SourceWriter.Identifier(page.Name);
            var writer = new SourceWriter();
            writer.Line("// <auto-generated> {0} {1} </auto-generated>", page.ObjectType, page.FullName);
            writer.Open("namespace {0}", string.IsNullOrEmpty(page.Namespace) ? "Generated" : page.Namespace);
            writer.Summary(page);
            writer.Open("public partial class {0}UIController", name);
            writer.Line("public const string PageName = \"{0}\";", page.FullName);
            foreach (var view in page.Views)
            {
                writer.Line("public const string View{0} = \"{1}\";", SourceWriter.Identifier(view.Name), view.Name);
            }
            writer.Close().Close();
            return new[] { writer.WriteTo(GetGeneratedServiceFiles(page, folder)[0]) };
        }

        public string[] GetGeneratedClientFiles(IPageInfo page, string folder, bool separatePageAndJs)
        {
            if (page == null)
            {
                return new string[0];
            }
            string pageFolder = PageFolder(page, folder);
            var files = new List<string> { Path.Combine(pageFolder, page.Name + ".aspx") };
            if (separatePageAndJs)
            {
                files.Add(Path.Combine(pageFolder, page.Name + ".js"));
            }
            return files.ToArray();
        }

        public string[] GenerateWebResource(IPageInfo page, string folder, bool separatePageAndJs, Action<string[]> invalidFiles)
        {
            if (page == null)
            {
                return new string[0];
            }
            string[] files = GetGeneratedClientFiles(page, folder, separatePageAndJs);
            var script = new SourceWriter();
            script.Open("var {0} =", SourceWriter.Identifier(page.Name));
            script.Line("name: \"{0}\",", page.FullName);
            script.Line("width: {0},", page.PageWidth);
            script.Line("height: {0},", page.PageHeight);
            script.Line("cultures: [{0}],", string.Join(", ", _cultures.Select(c => "\"" + c + "\"").ToArray()));
            script.Line("views: [{0}]", string.Join(", ", page.Views.Select(v => "\"" + v.Name + "\"").ToArray()));
            script.Close();

            var aspx = new SourceWriter();
            aspx.Line("<%@ Page Language=\"C#\" %>");
            string title = page.Alias == null ? null : page.Alias.ToString();
            aspx.Line("<html>").Line("<head><title>{0}</title></head>", string.IsNullOrEmpty(title) ? page.Name : title);
            aspx.Line("<body style=\"width:{0}px;height:{1}px\">", page.PageWidth, page.PageHeight);
            foreach (var view in page.Views)
            {
                aspx.Line("  <div id=\"{0}\"></div>", view.Name);
            }
            if (separatePageAndJs)
            {
                aspx.Line("  <script src=\"{0}.js\"></script>", page.Name);
            }
            else
            {
                aspx.Line("  <script>");
                aspx.Line(script.ToString());
                aspx.Line("  </script>");
            }
            aspx.Line("</body>").Line("</html>");

            var written = new List<string> { aspx.WriteTo(files[0]) };
            if (separatePageAndJs)
            {
                written.Add(script.WriteTo(files[1]));
            }
            else if (invalidFiles != null)
            {
                // A script file left from an earlier separate generation is no longer part of the page.
                string oldScript = Path.Combine(Path.GetDirectoryName(files[0]), page.Name + ".js");
                if (File.Exists(oldScript))
                {
                    invalidFiles(new[] { oldScript });
                }
            }
            return written.ToArray();
        }
    }
}
