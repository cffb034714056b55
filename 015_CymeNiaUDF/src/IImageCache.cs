/*
 * Keyed store of images of type T: add, remove, clear, check, fetch by string key, and list keys.
 */
using System.Collections.Generic;

namespace CymeNia.UDF
{
    public interface IImageCache<T>
    {
        void AddImage(string key, T image);

        void RemoveImage(string key);

        void Clear();

        bool HasImage(string key);

        T GetImage(string key);

        IEnumerable<string> GetImageKeys();
    }
}
