/*
 * Keeps disposable images by string key in a dictionary and owns them, disposing each image when
 * it is removed or the cache is cleared.
 */
using System;
using System.Collections.Generic;
using CymeNia.Logging;
using CymeNia.UDF;

namespace BelneNor.Droid.PlatformDependencies
{
    public class AndroidImageCache<T> : IImageCache<T> where T : class, IDisposable
    {
        public void AddImage(string key, T image)
        {
            // TryAdd keeps an existing entry, so adding under a key already present leaves the old
            // image in place, and the new one is neither stored nor disposed here.
            _bitmapImageStorage.TryAdd(key, image);
        }

        public void RemoveImage(string key)
        {
            if (key == null || !_bitmapImageStorage.ContainsKey(key))
            {
                return;
            }

            var imageToRemove = _bitmapImageStorage[key];
            _bitmapImageStorage.Remove(key);
            imageToRemove.Dispose();
        }

        public void Clear()
        {
            foreach (var bitmapImage in _bitmapImageStorage.Values)
            {
                bitmapImage.Dispose();
            }

            _bitmapImageStorage.Clear();
        }

        public bool HasImage(string key)
        {
            // Null or empty keys are logged and reported as absent.
            if (string.IsNullOrEmpty(key))
            {
                ProxyLogger.Instance.Warn(GetType(), $"Image key is invalid: {key ?? "null"}.");
                return false;
            }

            return _bitmapImageStorage.ContainsKey(key);
        }

        public T GetImage(string key)
        {
            if (key == null)
            {
                return null;
            }

            if (!_bitmapImageStorage.TryGetValue(key, out T image))
            {
                return null;
            }

            return image;
        }

        public IEnumerable<string> GetImageKeys()
        {
            // The dictionary's live key collection, not a copy, so it changes with later adds and
            // removals.
            return _bitmapImageStorage.Keys;
        }

        private readonly Dictionary<string, T> _bitmapImageStorage = new Dictionary<string, T>();
    }
}
