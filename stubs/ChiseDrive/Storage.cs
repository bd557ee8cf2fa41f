/*
 * Stand-in for the ChiseDrive engine's storage files (not available), written from their
 * callers: each GameFile is one file in the title's container on a storage device; TryRead and
 * TryWrite open it as Data and hand over to the file's own Read and Write.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Storage;

namespace ChiseDrive.Storage
{
    public abstract class GameFile
    {
        readonly string title;
        readonly string name;

        /// <summary>
        /// The device last read from or written to.
        /// </summary>
        public StorageDevice device;

        protected GameFile(string title, string name)
        {
            this.title = title;
            this.name = name;
        }

        /// <summary>
        /// The open file, while Read or Write runs.
        /// </summary>
        public Stream Data { get; private set; }

        string PathOn(StorageDevice storage)
        {
            return Path.Combine(storage.OpenContainer(title).Path, name);
        }

        public bool TryRead(StorageDevice storage)
        {
            device = storage;
            if (storage == null || !File.Exists(PathOn(storage)))
                return false;
            try
            {
                Data = File.OpenRead(PathOn(storage));
                Read();
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            finally
            {
                Close();
            }
        }

        public bool TryWrite()
        {
            return TryWrite(device);
        }

        public bool TryWrite(StorageDevice storage)
        {
            device = storage;
            if (storage == null)
                return false;
            try
            {
                Data = File.Create(PathOn(storage));
                Write();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                Close();
            }
        }

        public void Close()
        {
            if (Data != null)
                Data.Dispose();
            Data = null;
        }

        public bool TryDelete()
        {
            Close();
            if (device == null)
                return false;
            try
            {
                File.Delete(PathOn(device));
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        protected abstract void Read();
        protected abstract void Write();
    }

    /// <summary>
    /// The title's settings file, with the screen size the game asks for.
    /// </summary>
    public abstract class Settings : GameFile
    {
        protected Settings(string title) : base(title, "Settings")
        {
            PreferredWidth = 1280;
            PreferredHeight = 720;
        }

        public int PreferredWidth { get; set; }
        public int PreferredHeight { get; set; }
    }
}
