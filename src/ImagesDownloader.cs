/*
 * Produces a Sprite for a filename by trying, in order, the in-memory table, StreamingAssets, a
 * file in the temporary cache, and finally a server download; URLs containing the resources token
 * go to Resources instead and get no other fallback. Callbacks for a filename queue in a shared
 * per-filename list, so requests that arrive while a load is running wait for it, and every queued
 * callback receives the same result. Bytes read from StreamingAssets or downloaded from the server
 * are written to the cache before the sprite is built, so later loads can find the cache file.
 * LoadImage is the static entry point that wraps GetTexture with logging and change detection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ImagesDownloader : SSingleton<ImagesDownloader>
{
    /// <summary>
    /// Substituted for the server token when building download URLs.
    /// </summary>
    private const string BACKEND_LINK = "https://backend.example";
    private const string IMAGE_URL_SERVER_TOKEN = "{serverUrl}";
    /// <summary>
    /// A URL containing this token is loaded from Resources, with the token removed to form the
    /// Resources path.
    /// </summary>
    private const string IMAGE_RESOURCES_TOKEN = "{resources}/";

    /// <summary>
    /// Sprites that loaded successfully, keyed by filename alone, so the same filename under two
    /// directories shares one entry.
    /// </summary>
    private Dictionary<string, Sprite> loadedImages = new Dictionary<string, Sprite>();
    /// <summary>
    /// Callbacks still waiting on a load; a key is present only while a load for that filename is
    /// running or being drained.
    /// </summary>
    private Dictionary<string, List<Callback<Sprite>>> processing = new Dictionary<string, List<Callback<Sprite>>>();

    public void GetTexture(string url, string directory, string filename, Action<Sprite> success, Action<string> fail, Action<string> logAction)
    {
        GetTexture(url, directory, filename, new Callback<Sprite>(success, fail), logAction);
    }

    private void GetTexture(string url, string directory, string filename, Callback<Sprite> callback, Action<string> logAction)
    {
        // A load for this filename is already running; queueing the callback is enough, because
        // that load's CallSuccess or CallFail drains the whole list.
        if (processing.ContainsKey(filename))
        {
            AddCallback(filename, callback);
            return;
        }

        // The callback is queued before the memory check so that CallSuccess below delivers the
        // sprite through the same drain path and removes the entry.
        AddCallback(filename, callback);

        if (loadedImages.ContainsKey(filename))
        {
            CallSuccess(filename, loadedImages[filename]);
            return;
        }

        if (url.Contains(IMAGE_RESOURCES_TOKEN))
        {
            LoadFromResources(
                url,
                filename,
                (sprite) =>
                {
                    CallSuccess(filename, sprite);
                },
                () =>
                {
                    CallFail(filename, "Can't load from resources");
                },
                logAction);
            return;
        }

        // The fallbacks nest: a StreamingAssets error moves on to the cache, a missing cache file
        // moves on to the server, and only a server failure reaches CallFail, so the earlier error
        // text is dropped.
        LoadFromStreamingAssets(
            directory,
            filename,
            (sprite) =>
            {
                CallSuccess(filename, sprite);
            },
            (error) =>
            {
                LoadFromCache(
                    directory,
                    filename,
                    (sprite) =>
                    {
                        CallSuccess(filename, sprite);
                    },
                    () =>
                    {
                        LoadFromServer(
                            url,
                            directory,
                            filename,
                            (sprite) =>
                            {
                                CallSuccess(filename, sprite);
                            },
                            (error1) =>
                            {
                                CallFail(filename, error1);
                            },
                            logAction);
                    },
                    logAction);
            },
            logAction);
    }

    private void AddCallback(string filename, Callback<Sprite> callback)
    {
        if (!processing.ContainsKey(filename))
        {
            processing.Add(filename, new List<Callback<Sprite>>());
        }
        // Duplicates are not filtered; the same Callback added twice is invoked twice.
        processing[filename].Add(callback);
    }

    private void CallSuccess(string filename, Sprite sprite)
    {
        // The first sprite stored for a filename stays; later ones are handed to callbacks but not
        // kept.
        if (!loadedImages.ContainsKey(filename))
        {
            loadedImages.Add(filename, sprite);
        }

        if (processing.ContainsKey(filename))
        {
            var list = processing[filename];
            // If a callback requests the same filename again, the key is still present, so that
            // request is appended to this list and served in this same loop.
            while (list.Count != 0)
            {
                list[0].success(sprite);
                list.RemoveAt(0);
            }
            processing.Remove(filename);
        }
    }

    /// <summary>
    /// Failures are not remembered, so the next request for the filename runs the whole fallback
    /// chain again.
    /// </summary>
    private void CallFail(string filename, string reason)
    {
        if (processing.ContainsKey(filename))
        {
            var list = processing[filename];
            while (list.Count != 0)
            {
                list[0].fail(reason);
                list.RemoveAt(0);
            }
            processing.Remove(filename);
        }
    }

    private void LoadFromResources(string filePath, string filename, Action<Sprite> success, Action fail, Action<string> logAction)
    {
        logAction("LoadFromResources: '" + filePath + "', '" + filename + "'");
        filePath = filePath.Replace(IMAGE_RESOURCES_TOKEN, string.Empty);
        var sprite = Resources.Load<Sprite>(filePath);
        if (sprite != null)
        {
            if (success != null)
                success(sprite);
        }
        else
        {
            fail();
        }
    }

    private void LoadFromCache(string directory, string filename, Action<Sprite> success, Action fail, Action<string> logAction)
    {
        logAction("LoadFromCache: '" + directory + "', '" + filename + "'");
        // Same path layout that SaveToCache writes: temporaryCachePath/directory/filename.
        string filePath = Application.temporaryCachePath + "/" + directory + "/" + filename;
        if (File.Exists(filePath))
        {
            // Passes false because the bytes already come from the cache file.
            CreateSprite(filePath, filename, directory, false, success, logAction);
        }
        else
        {
            fail();
        }
    }

    private void LoadFromStreamingAssets(string directory, string filename, Action<Sprite> success, Action<string> fail, Action<string> logAction)
    {
        logAction("LoadFromStreamingAssets: '" + directory + "', '" + filename + "'");
        // The StreamingAssets file is fetched through the same WWW download as server images, not
        // through File APIs.
        string url = Application.streamingAssetsPath + "/" + directory + "/" + filename;
        DownloadTexture(
            url,
            filename,
            (bytes) =>
            {
                // Passing true copies a StreamingAssets image into the cache as well.
                CreateSprite(
                    bytes,
                    directory,
                    filename,
                    true,
                    success,
                    logAction);
            },
            (error) =>
            {
                fail(error);
            });
    }

    private void LoadFromServer(string url, string directory, string filename, Action<Sprite> success, Action<string> fail, Action<string> logAction)
    {
        logAction("LoadFromServer: '" + directory + "', '" + filename + "', '" + url + "'");
        DownloadTexture(
            url,
            filename,
            (bytes) =>
            {
                CreateSprite(
                    bytes,
                    directory,
                    filename,
                    true,
                    success,
                    logAction);
            },
            (error) =>
            {
                fail(error);
            });
    }

    private void DownloadTexture(string url, string filename, Action<byte[]> success, Action<string> fail)
    {
        DownloadTexture(url, filename, new Callback<byte[]>(success, fail));
    }

    private void DownloadTexture(string url, string filename, Callback<byte[]> callback)
    {
        StartCoroutine(cor_DownloadImage(url, filename, callback));
    }

    private IEnumerator cor_DownloadImage(string url, string filename, Callback<byte[]> callback)
    {
        // Waiting one frame first means the callback never runs inside the StartCoroutine call
        // itself.
        yield return null;
        if (!string.IsNullOrEmpty(url))
        {
            // URLs without the server token are used unchanged.
            var downloadUrl = url.Replace(IMAGE_URL_SERVER_TOKEN, BACKEND_LINK);
            
            using WWW www = new WWW(downloadUrl);
            while (!www.isDone)
            {
                yield return null;
            }
            // Each of the three outcomes reports through the callback exactly once; the empty-url
            // case fails without starting a request.
            if (string.IsNullOrEmpty(www.error))
            {
                if (www.bytes == null)
                {
                    callback.Fail("bytes == null for '" + url + "'");
                }
                else
                {
                    callback.Success(www.bytes);
                }
            }
            else
            {
                callback.Fail("www.error: '" + www.error + "' for '" + filename + "'");
            }
        }
        else
        {
            callback.Fail("url is empty for '" + filename + "'");
        }
        yield break;
    }

    private void CreateSprite(byte[] bytes, string directory, string filename, bool saveToCache, Action<Sprite> callback, Action<string> logAction)
    {
        // The bytes are written even when a sprite for this filename is already in memory.
        if (saveToCache)
        {
            SaveToCache(bytes, directory, filename, logAction);
        }

        // When the filename is already loaded, the stored sprite is returned and the new bytes are
        // not decoded.
        if (loadedImages.ContainsKey(filename))
        {
            if (callback != null)
                callback(loadedImages[filename]);
            return;
        }

        if (filename != null)
        {
            logAction("CreateSprite: '" + filename + "'");
        }

        // The 2x2 size is only a starting point; LoadImage resizes the texture to the image's
        // dimensions, and its second argument marks the texture non-readable after upload.
        Texture2D texture2D = new Texture2D(2, 2, TextureFormat.ARGB32, false);
        texture2D.LoadImage(bytes, true);
        Sprite sprite = texture2D.ToSprite(Vector2.one * .5f);        
        
        if (callback != null)
            callback(sprite);
    }

    private void CreateSprite(string filePath, string filename, string directory, bool saveToCache, Action<Sprite> callback, Action<string> logAction)
    {
        if (loadedImages.ContainsKey(filename))
        {
            if (callback != null)
                callback(loadedImages[filename]);
            return;
        }

        // Reads the whole file and then follows the byte path with the caller's saveToCache flag.
        byte[] bytes = File.ReadAllBytes(filePath);
        CreateSprite(bytes, directory, filename, saveToCache, callback, logAction);
    }

    private void SaveToCache(byte[] bytes, string directory, string filename, Action<string> logAction)
    {
        try
        {
            string path = Application.temporaryCachePath + "/" + directory;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            File.WriteAllBytes(path + "/" + filename, bytes);
        }
        catch (Exception ex)
        {
            // A failed cache write is only logged; the sprite is still created and delivered.
            logAction(ex.ToString());
        }
    }

    /// <summary>
    /// Pairs a result handler with a failure handler; Success and Fail do nothing when the matching
    /// delegate is null.
    /// </summary>
    public class Callback<T>
    {
        public Action<T> success;
        public Action<string> fail;
        public Callback(Action<T> success, Action<string> fail)
        {
            this.success = success;
            this.fail = fail;
        }
        public void Success(T obj)
        {
            if (success != null)
                success(obj);
        }
        public void Fail(string error)
        {
            if (fail != null)
                fail(error);
        }
    }

    /// <summary>
    /// Returns without calling anything when url or filename is empty; otherwise
    /// spriteUpdatedAction and the "loaded" log run only when updateSpriteAction reports that the
    /// sprite changed, for example through TrySetSprite.
    /// </summary>
    public static void LoadImage(string url, string directory, string filename, string fieldName, Func<Sprite, bool> updateSpriteAction, Action spriteUpdatedAction, Action<string> logAction)
    {
        if (string.IsNullOrEmpty(url)
         || string.IsNullOrEmpty(filename))
        {
            return;
        }

        I.GetTexture(
            url,
            directory,
            filename,
            (sprite) =>
            {
                if (updateSpriteAction(sprite))
                {
                    spriteUpdatedAction();
                    logAction(fieldName + " loaded: '" + filename + "'");
                }
            },
            (error) =>
            {
                logAction("Error: " + error);
            },
            logAction);

        return;
    }

    /// <summary>
    /// Returns true and assigns only when the sprites differ; passing the sprite already held
    /// returns false and leaves the reference as it is.
    /// </summary>
    public static bool TrySetSprite(ref Sprite curSprite, Sprite newSprite)
    {
        if (curSprite != newSprite)
        {
            curSprite = newSprite;
            return true;
        }
        else
        {
            return false;
        }
    }
}
