/*
 * Saves the player's placed actors for one level to isolated storage and loads them back. The file
 * holds a version number, an item count and each SavedItem's own serialisation, in that order.
 * Loading creates each item through the inventory and then has the game manager restore its state.
 */
using Microsoft.Xna.Framework;
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Xml;

namespace iBM_XNA
{
    public class SavedMachine
    {
        private SavedItem[] _items;

        public SavedMachine()
        {
        }

        /// <summary>
        /// Snapshots every user actor and writes at once; FileMode.Create overwrites an existing
        /// save, and storage errors are ignored. Level 3 gives the file name "level_3.bin".
        /// </summary>
        public SavedMachine(GameManager gameManager, int levelId)
        {
            _items = new SavedItem[gameManager._userActors.Count];
            int i = 0;
            foreach (Actor actor in gameManager._userActors)
            {
                _items[i++] = new SavedItem(actor);
            }
            try
            {
                IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();
                string path = string.Format("level_{0}.bin", levelId);
                using Stream stream = storage.OpenFile(path, FileMode.Create);
                Write(stream);
                stream.Close();
            }
            catch (IsolatedStorageException) { }
        }


        /// <summary>
        /// Rebuilds and creates every stored item, then calls RestoreState so the created actors
        /// re-enter the level.
        /// </summary>
        public void Read(Game1 game, Inventory inventory, int levelId)
        {
            try
            {
                IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();
                string path = string.Format("level_{0}.bin", levelId);
                using IsolatedStorageFileStream stream = storage.OpenFile(path, FileMode.Open, FileAccess.Read);

                // An empty file skips item creation, but RestoreState still runs.
                if (stream.Length > 0)
                {
                    BinaryReader input = new BinaryReader(stream);
                    // First item is version
                    int version = input.ReadInt32();

                    int numItems = input.ReadInt32(); // Number of items
                    _items = new SavedItem[numItems];
                    for (int i = 0; i < numItems; i++)
                    {
                        _items[i] = new SavedItem();
                        _items[i].Read(input);
                        _items[i].Create(game, inventory);
                    }
                }
                game._gameManager.RestoreState();
                stream.Close();
            }
            catch (IsolatedStorageException)
            {
                return;
            }
            catch (XmlException e)
            {
                string.Format("Error: {0}", e.Message);
                return;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes version 1 and the item count ahead of the items; this order must match what Read
        /// expects.
        /// </summary>
        void Write(Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(1); // First item is version
            writer.Write(_items.Count()); // Number of items
            foreach (SavedItem item in _items)
            {
                item.Write(writer);
            }
        }
    }
}
