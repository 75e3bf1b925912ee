/*
 * Persists a CardGame to a named file in the application's per-user isolated storage and restores
 * it, by handing a PortableBinary writer or reader over the file stream to the game's own WriteTo
 * and ReadFrom. Every name is passed through GetSaveFilename so that each stored file ends in the
 * .save extension, which is what lets RemoveAll find and delete every save with a single wildcard
 * search.
 */
using System;
using System.IO.IsolatedStorage;
using NorreTo.Diagnostics;
using NorreTo.Serialization.PortableBinary;

namespace MatchWords.ViewModel
{
    // Provides an abstraction for save and restore from isolated storage
    internal sealed class SaveManager
    {
        public static readonly SaveManager Instance = new SaveManager();
        const string SaveExtension = ".save";

        //Note: Private constructor accessible only via the singleton pattern.
        private SaveManager()
        { }

        public void SaveGame(string saveName, CardGame game)
        {
            // Null inputs are ignored silently, so the caller gets no error and nothing is
            // written.
            if (saveName == null || game == null)
                return;

            // Any failure while opening, creating or writing the file is traced and swallowed
            // here, so the caller can't tell that a save failed.
            try
            {
                string path = GetSaveFilename(saveName);
                using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // FileMode.Create truncates an existing file, so each save replaces the
                    // previous contents of that name entirely.
                    using (IsolatedStorageFileStream stream = file.OpenFile(path, System.IO.FileMode.Create))
                    {
                        PortableBinaryObjectWriter writer = new PortableBinaryObjectWriter(stream);
                        game.WriteTo(writer);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.Write(0xDC2C6B01, ex);
            }
        }

        public bool TryRestoreGame(string saveName, CardGame game)
        {
            if (saveName == null || game == null)
                return false;

            // Stays false when no file exists or when reading throws; otherwise it takes whatever
            // ReadFrom reports.
            bool hadSavedGame = false;

            try
            {
                string path = GetSaveFilename(saveName);
                using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (file.FileExists(path))
                    {
                        using (IsolatedStorageFileStream stream = file.OpenFile(path, System.IO.FileMode.Open))
                        {
                            PortableBinaryObjectReader reader = new PortableBinaryObjectReader(stream);
                            hadSavedGame = game.ReadFrom(reader);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.Write(0xDC2C6B02, ex);
            }

            return hadSavedGame;
        }

        public void RemoveGame(string saveName)
        {
            if (saveName == null)
                return;

            // This method has no catch, so storage exceptions reach the caller.
            string path = GetSaveFilename(saveName);
            using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (file.FileExists(path))
                {
                    file.DeleteFile(path);
                }
            }
        }

        public void RemoveAll()
        {
            using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (string filename in file.GetFileNames(System.FormattableString.Invariant($"*{SaveExtension}")))
                {
                    file.DeleteFile(filename);
                }
            }
        }

        private static string GetSaveFilename(string saveName)
        {
            string filePath = saveName;
            // Example: "level1" becomes "level1.save", while "Level1.SAVE" is kept unchanged
            // because the check ignores case.
            if (!filePath.EndsWith(SaveExtension, StringComparison.OrdinalIgnoreCase))
                filePath += SaveExtension;
            return filePath;
        }
    }
}
