/*
 * Loads icon images by name from the "Icons" folder under a database path, either as GDI+ bitmaps
 * or as Direct3D 9 textures on a given device, and caches each result per name. A name that is
 * empty or fails to load is served a placeholder image from the assembly's resources, and that
 * outcome is cached too, so a failed name is not retried. Disposing releases the cached textures
 * and drops the device, after which GetTexture returns null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Resources;
using SlimDX.Direct3D9;

namespace MissionEditor
{
    public class IconsManager : IDisposable
    {
        #region Private fields

        String m_databasePath;
        Device m_device;
        /// <summary>
        /// Keyed by the normalized name (null becomes empty), so null and "" share one entry.
        /// </summary>
        readonly Dictionary<String, Bitmap> m_bitmapsCache;
        readonly Dictionary<String, Texture> m_texturesCache;
        /// <summary>
        /// Cleanup removes from and disposes the keys of this map; nothing in this class adds to
        /// it.
        /// </summary>
        readonly Dictionary<Texture, Rectangle> m_cropRectanglesCache;

        #endregion


        #region Constructors

        public IconsManager(String databasePath, Device device)
        {
            m_databasePath = databasePath;
            m_device = device;
            m_bitmapsCache = new Dictionary<String, Bitmap>();
            m_texturesCache = new Dictionary<String, Texture>();
            m_cropRectanglesCache = new Dictionary<Texture, Rectangle>();
        }

        #endregion


        #region Private methods

        void Cleanup()
        {
            foreach (Texture texture in m_texturesCache.Values)
            {
                // Removing the texture here keeps the second loop from disposing it a second time.
                m_cropRectanglesCache.Remove(texture);
                if (texture != null)
                    texture.Dispose();
            }

            foreach (var rectangle in m_cropRectanglesCache.Keys)
            {
                if (rectangle != null)
                    rectangle.Dispose();
            }

            // Clearing the device makes later GetTexture calls return null instead of creating
            // textures on a released device.
            m_device = null;
        }

        #endregion


        #region Public methods

        public Bitmap GetBitmap(String name)
        {
            Bitmap bitmap = null;
            Exception loadingException = null;

            if (name == null)
                name = String.Empty;

            // A cached null placeholder is returned from here too and then triggers the exception
            // below on every call.
            if (m_bitmapsCache.TryGetValue(name, out bitmap) == false)
            {
                // An empty name skips the file lookup and goes straight to the placeholder.
                if (String.IsNullOrEmpty(name) == false)
                {
                    try
                    {
                        // For example, databasePath "C:\Db" and name "a.png" give
                        // "C:\Db\Icons\a.png".
                        bitmap = Image.FromFile(System.IO.Path.Combine(m_databasePath, @"Icons\" + name)) as Bitmap;
                        Logger.Log(LogType.Debug, "Loaded bitmap \"" + name + "\".");
                    }
                    catch (Exception ex)
                    {
                        loadingException = ex;
                        Logger.Log(LogType.Warning, "Bitmap \"" + name +
                            "\" not found in database. Placeholder bitmap will be used instead. Reason: " + loadingException.Message);
                    }
                }

                if (bitmap == null)
                    bitmap = new ResourceManager("MissionEditor.Resources",
                                        Assembly.GetExecutingAssembly()).GetObject("PlaceholderIcon") as Bitmap;

                // The placeholder is stored under the requested name, so later calls skip both the
                // file and the resource lookup.
                m_bitmapsCache.Add(name, bitmap);
            }

            if (bitmap == null)
                throw new Exception("Placeholder bitmap not found.");

            return bitmap;
        }

        public Texture GetTexture(String name)
        {
            Texture texture = null;
            Exception loadingException = null;

            if (m_device == null)
                return null;

            if (name == null)
                name = String.Empty;

            if (m_texturesCache.TryGetValue(name, out texture) == false)
            {
                try
                {
                    // Zero width, height and mip levels let D3DX take the size from the file and
                    // build a full mip chain; the managed pool lets the texture survive a device
                    // reset.
                    texture = Texture.FromFile(m_device, m_databasePath + "\\Icons\\" + name, 0, 0, 0, Usage.None, Format.Unknown, Pool.Managed, Filter.Box, Filter.Box, 0);
                    Logger.Log(LogType.Debug, "Loaded texture \"" + name + "\".");
                }
                catch (Exception ex)
                {
                    loadingException = ex;
                    // An empty name also reaches this path, but its expected failure is not
                    // logged.
                    if (String.IsNullOrEmpty(name) == false)
                        Logger.Log(LogType.Warning, "Texture \"" + name + "\" not found in database. Placeholder texture will be used instead. Reason: " + loadingException.Message);
                }

                if (texture == null)
                {
                    try
                    {
                        ResourceManager resourceManager = new ResourceManager("MissionEditor.Resources", Assembly.GetExecutingAssembly());
                        Bitmap placeholderBitmap = resourceManager.GetObject("PlaceholderIcon") as Bitmap;
                        System.IO.Stream stream = new System.IO.MemoryStream();
                        placeholderBitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
                        // Rewinding is required because Save leaves the position at the end, where
                        // FromStream would read nothing.
                        stream.Position = 0;

                        texture = Texture.FromStream(m_device, stream, Usage.None, Pool.Managed);
                    }
                    catch (Exception ex)
                    {
                        loadingException = ex;
                        Logger.Log(LogType.Warning, "Cannot create Placeholder texture. Reason: " + loadingException.Message);
                    }
                }

                m_texturesCache.Add(name, texture);
            }

            if (texture == null)
                throw new Exception("Placeholder texture not found.");

            return texture;
        }

        #endregion


        #region IDisposable members

        protected virtual void Dispose(bool disposing)
        {
            // Only the explicit path cleans up; with false, nothing is released.
            if (disposing == true)
                Cleanup();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
