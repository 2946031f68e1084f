// Stand-in for TriLib (not the real library): loader entry points, context, options and error types; only Wavefront OBJ (plain or in a zip) is read.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;
using TriLibCore.Utils;

namespace TriLibCore
{
    public class AssetLoaderOptions : ScriptableObject { }

    public class AssetLoaderContext
    {
        public GameObject RootGameObject;
        public string Filename;
        public string BasePath;
    }

    public interface IContextualizedError { Exception GetInnerException(); }

    public class ContextualizedError : IContextualizedError
    {
        readonly Exception inner;
        public ContextualizedError(Exception inner) { this.inner = inner; }
        public Exception GetInnerException() => inner;
    }

    public static class AssetLoader
    {
        /// <summary>
        /// assetLoaderOptions and customContextData are ignored here. TriLib applies the options to
        /// the load and keeps the custom data on the returned context.
        /// </summary>
        public static AssetLoaderContext LoadModelFromFileNoThread(string path, Action<IContextualizedError> onError, GameObject wrapperGameObject, AssetLoaderOptions assetLoaderOptions = null, object customContextData = null, bool isZipFile = false)
        {
            if (isZipFile) return AssetLoaderZip.LoadModelFromZipStreamNoThread(File.OpenRead(path), onError, wrapperGameObject, assetLoaderOptions, customContextData, null);
            return Run(onError, () =>
            {
                var full = Path.GetFullPath(path);
                if (!File.Exists(full)) throw new FileNotFoundException("File not found: " + full, full);
                if (full.GetFileExtension(false) != "obj") throw new NotSupportedException("Only Wavefront OBJ files can be read: " + full);
                var dir = Path.GetDirectoryName(full);
                Stream Open(string rel)
                {
                    var p = Path.Combine(dir, rel);
                    if (!File.Exists(p)) p = Path.Combine(dir, Path.GetFileName(rel));
                    return File.Exists(p) ? File.OpenRead(p) : null;
                }
                var root = ObjReader.Load(File.OpenRead(full), Path.GetFileNameWithoutExtension(full), Open, wrapperGameObject);
                return new AssetLoaderContext { RootGameObject = root, Filename = full, BasePath = dir };
            });
        }

        internal static AssetLoaderContext Run(Action<IContextualizedError> onError, Func<AssetLoaderContext> load)
        {
            try { return load(); }
            catch (Exception e)
            {
                if (onError != null) onError(new ContextualizedError(e)); else Debug.Log("TriLib: " + e.Message);
                return null;
            }
        }
    }

    public static class AssetLoaderZip
    {
        /// <summary>
        /// fileExtension is ignored and the first .obj entry in the zip is taken. TriLib uses the
        /// given extension to pick the model entry.
        /// </summary>
        public static AssetLoaderContext LoadModelFromZipStreamNoThread(Stream stream, Action<IContextualizedError> onError, GameObject wrapperGameObject, AssetLoaderOptions assetLoaderOptions = null, object customContextData = null, string fileExtension = null)
        {
            return AssetLoader.Run(onError, () =>
            {
                using var zip = new ZipArchive(stream, ZipArchiveMode.Read);
                var obj = zip.Entries.FirstOrDefault(e => e.FullName.EndsWith(".obj", StringComparison.OrdinalIgnoreCase))
                    ?? throw new InvalidDataException("No .obj file in the zip");
                var dir = obj.FullName.Substring(0, obj.FullName.Length - obj.Name.Length);
                Stream Open(string rel)
                {
                    var e = zip.Entries.FirstOrDefault(x => string.Equals(x.FullName, dir + rel, StringComparison.OrdinalIgnoreCase))
                        ?? zip.Entries.FirstOrDefault(x => string.Equals(x.Name, Path.GetFileName(rel), StringComparison.OrdinalIgnoreCase));
                    return e?.Open();
                }
                var root = ObjReader.Load(obj.Open(), Path.GetFileNameWithoutExtension(obj.Name), Open, wrapperGameObject);
                return new AssetLoaderContext { RootGameObject = root, Filename = obj.Name };
            });
        }
    }
}

namespace TriLibCore.General
{
    public enum AnimationType { Legacy }
}

namespace TriLibCore.Utils
{
    public static class FileUtils
    {
        public static string GetFileExtension(this string path, bool includeDot = true)
        {
            var ext = Path.GetExtension(path).ToLowerInvariant();
            return includeDot || ext == "" ? ext : ext.Substring(1);
        }
    }
}

// The scripts import these namespaces but use nothing from them.
namespace TriLibCore.Interfaces { internal static class Empty { } }
namespace TriLibCore.Extensions { internal static class Empty { } }
