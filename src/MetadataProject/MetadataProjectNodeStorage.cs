/*
 * Provides a metadata storage whose contents are the metadata file nodes of one project node.
 * Every lookup by full name goes through the project node's FindNodeByFullName, and the listing
 * members walk its children with EnumChildNode, keeping only MetadataFileNode entries. Saving
 * serializes an object into memory and writes the bytes to the file node's existing path, or to a
 * new path in the namespace folder when no node has that full name yet. Reads open the node's file
 * and deserialize it, taking the object type from the file path. Reload, AddObject and
 * RemoveObject do nothing, so what these members report depends only on the project node and the
 * files on disk.
 */
using System.Collections.Generic;
using System.IO;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Studio.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Engine.Storages;
using VALRELIO.Runtime.Metadata.Engine.Serialization;

namespace VALRELIO.Studio.VSExtension.Designer.MetadataProject
{
    /// <summary>
    /// 代表 Studio 设计器一个项目对应的元数据存储引擎，这个存储引擎基于文件系统，只支持本地模式
    /// </summary>
    public class MetadataProjectNodeStorage : AbstractEditableMetadataStorage, IMetadataAliasRepository
    {
        // 所在工程节点
        private MetadataProjectNode _projectNode;
        // 序列化、反序列化元数据对象的工具
        private readonly MetadataSerializer _serializer = MetadataSerializer.Instance;

        /// <summary>
        /// 构造一个元数据工程的元数据存储区
        /// </summary>
        /// <param name="metadataProjectNode">构造此元数据存储引擎的元数据工程</param>
        public MetadataProjectNodeStorage(MetadataProjectNode metadataProjectNode)
        {
            // No null check is made here, and every lookup below dereferences the project node, so
            // a null argument makes those lookups throw NullReferenceException.
            _projectNode = metadataProjectNode;
        }

        public override void Reload()
        {
            // 此存储引擎直接从文件系统读取，故无需重新加载
        }

        public override void AddObject(IRootMetadataObject rootObject)
        {
            // 添加时直接保存至文件系统，故此步无需实现
        }

        public override void RemoveObject(string fullName)
        {
            // 删除时直接移除文件系统，故此步无需实现
        }

        public override MetadataStorageInfo SaveObject(IRootMetadataObject rootObject)
        {
            // An existing node means the object was stored before, and its file is overwritten in
            // place without recomputing the path from Namespace and Name.
            MetadataFileNode fileNode = _projectNode.FindNodeByFullName(rootObject.FullName);
            string url = null;
            if (fileNode != null)
            {   // 如果存在，则直接覆盖原文件，并直接返回结果
                url = fileNode.Url;
            }
            else
            {
                string targetFolder = _projectNode.GetMetadataFileFolder(rootObject.Namespace);
                if (!Directory.Exists(targetFolder))
                {
                    Directory.CreateDirectory(targetFolder);
                }
                // For an object named Order, the new file is Order followed by the extension of
                // its object type, placed in the namespace folder, which is created first when
                // missing.
                url = Path.Combine(targetFolder, rootObject.Name + rootObject.ObjectType.GetExtension());
            }
            try
            {
                // Serialization finishes in memory before the file is opened, so a serializer
                // exception leaves an existing file untouched, while FileMode.Create then
                // truncates or creates the target.
                using (Stream stream = new MemoryStream())
                {
                    _serializer.Serialize(rootObject, stream, Engine);
                    using (var fileStream = new FileStream(url, FileMode.Create))
                    {
                        // Serializing leaves the memory stream at its end, and without this reset
                        // Read would return 0 and the file would be left empty.
                        stream.Position = 0;
                        // The content is copied with a single Read into one array sized by an int
                        // cast of the length, so it must fit in an int-sized array.
                        int length = (int)stream.Length;
                        var bytes = new byte[length];
                        int read = stream.Read(bytes, 0, length);
                        if (read > 0)
                        {
                            fileStream.Write(bytes, 0, read);
                        }
                        fileStream.Flush();

                        return new MetadataStorageInfo
                        {
                            MetadataFullName = rootObject.FullName,
                            MetadataType = rootObject.ObjectType,
                            StorageURL = url
                        };
                    }
                }
            }
            catch (IOException e)
            {
                // Only an IOException is wrapped, carrying the target path; exceptions thrown by
                // the serializer propagate unchanged.
                throw new VALRELIOMetadataException(e, "000007$SERIALIZE_METADATA_FAILURE", url);
            }
        }

        public override string[] GetFullNames()
        {
            // A new array is built on each call in EnumChildNode order, and it is empty when the
            // project has no metadata file nodes.
            var result = new List<string>();
            _projectNode.EnumChildNode(node =>
            {
                if (node is MetadataFileNode)
                {
                    result.Add((node as MetadataFileNode).MetadataFullName);
                }
            }
                );
            return result.ToArray();
        }

        public override string[] GetFullNames(RootObjectType objectType)
        {
            var result = new List<string>();
            _projectNode.EnumChildNode(node =>
            {
                if (node is MetadataFileNode)
                {
                    var fileNode = node as MetadataFileNode;
                    // The filter is exact enum equality, so each file node is counted under
                    // exactly one object type.
                    if (fileNode.MetadataType == objectType)
                    {
                        result.Add(fileNode.MetadataFullName);
                    }
                }
            });
            return result.ToArray();
        }

        public override bool HasObject(string fullName)
        {
            // Existence depends only on the node tree, not on whether the node's file is still
            // present on disk.
            return _projectNode.FindNodeByFullName(fullName) != null;
        }

        protected override MetadataPair InnerGetObjectPair(string fullName)
        {
            MetadataFileNode fileNode = _projectNode.FindNodeByFullName(fullName);
            if (fileNode == null)
            {
                // An unknown full name yields null instead of an exception.
                return null;
            }
            var fileInfo = new FileInfo(fileNode.Url);

            try
            {
                using (Stream stream = fileInfo.OpenRead())
                {
                    // The object type comes from the file path, not from the node's MetadataType.
                    var rootObjectType = RootObjectTypeHelper.GetRootObjectType(fileNode.Url);
                    return MetadataSerializer.Instance.Deserialize(stream, fullName, rootObjectType, Engine);
                }
            }
            catch (FileNotFoundException e)
            {
                // Only FileNotFoundException is translated, carrying the full name and the
                // original message; other I/O errors propagate as they are.
                throw new VALRELIOMetadataException(e, "000004$DESERIALIZE_METADATA_FAILURE", fullName, e.Message);
            }
        }


        /// <summary>
        /// Returns an open read stream that the caller owns and must dispose, or null for an
        /// unknown full name.
        /// </summary>
        public Stream GetObjectStream(string fullName)
        {
            MetadataFileNode fileNode = _projectNode.FindNodeByFullName(fullName);
            if (fileNode == null)
            {
                return null;
            }
            var fileInfo = new FileInfo(fileNode.Url);

            Stream result = fileInfo.OpenRead();
            return result;
        }

        public override MetadataStorageInfo GetStorageInfo(string metadataFullName)
        {
            var fileNode = _projectNode.FindNodeByFullName(metadataFullName);
            if (fileNode == null)
            {
                // An unknown name gives MetadataStorageInfo.Empty rather than null, so callers
                // compare against Empty.
                return MetadataStorageInfo.Empty;
            }
            MetadataStorageInfo result = new MetadataStorageInfo
            {
                MetadataFullName = metadataFullName,
                MetadataType = fileNode.MetadataType,
                StorageURL = fileNode.Url
            };
            return result;
        }

        public override MetadataStorageInfo[] StorageInfo
        {
            get
            {
                // Each get builds a fresh array from the current node tree, so repeated reads
                // reflect files added to the project in between.
                var result = new List<MetadataStorageInfo>();
                _projectNode.EnumChildNode(node =>
                {
                    if (node is MetadataFileNode)
                    {
                        var fileNode = node as MetadataFileNode;
                        var storage = new MetadataStorageInfo
                        {
                            MetadataFullName = fileNode.MetadataFullName,
                            MetadataType = fileNode.MetadataType,
                            StorageURL = fileNode.Url
                        };
                        result.Add(storage);
                    }
                });
                return result.ToArray();
            }
        }

        public Runtime.Metadata.Model.IMultilingualField GetMetadataAlias(string metadataFullName)
        {
            MetadataFileNode fileNode = _projectNode.FindNodeByFullName(metadataFullName);
            if (fileNode == null)
            {
                // Unknown names give null, the same as a node whose alias is null.
                return null;
            }
            return fileNode.MetadataAlias;
        }

        public Runtime.Metadata.Model.IMultilingualField GetMetadataDescription(string metadataFullName)
        {
            MetadataFileNode fileNode = _projectNode.FindNodeByFullName(metadataFullName);
            if (fileNode == null)
            {
                return null;
            }
            return fileNode.MetadataDescription;
        }

        /// <summary>
        /// The nullable return lets null mark an unknown name, kept apart from every real object
        /// type.
        /// </summary>
        public RootObjectType? GetMetadataType(string metadataFullName)
        {
            MetadataFileNode fileNode = _projectNode.FindNodeByFullName(metadataFullName);
            if (fileNode == null)
            {
                return null;
            }
            return fileNode.MetadataType;
        }
    }
}
