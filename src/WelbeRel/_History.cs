/*
 * Keeps the calculator history in memory newest first, and on disk as a file of one JSON object
 * per line, oldest first. AddItem puts a new entry at the front of the list and appends its JSON
 * to the end of the file. Load reads the lines back and reverses them, so the order in memory
 * matches what AddItem builds. Each item goes through history_item's own JSON converter.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.IO;

using Android.Util;
using Android.OS;

namespace WelbeRel
{
    public class _History
    {
        private string FileName;
        private List<history_item> history = new List<history_item>();

        /// <summary>
        /// The file lives in the MyDocuments folder under the given name; nothing is read until
        /// Load is called.
        /// </summary>
        public _History(string name)
        {
            string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            FileName = Path.Combine(path, name);
        }

        /// <summary>
        /// Index 0 is the newest entry; an index outside 0 to Count - 1 throws.
        /// </summary>
        public history_item this[int key]
        {
            get
            {
                return history[key];
            }
        }

        /// <summary>
        /// The file is never rewritten: only the new line is appended, so older lines stay as they
        /// were.
        /// </summary>
        public void AddItem(history_item item)
        {
            history.Insert(0, item);

            string JsonData = JsonConvert.SerializeObject(item);

            Java.IO.File dataFile = new Java.IO.File(FileName);
            if (!dataFile.Exists())
            {
                try
                {
                    dataFile.CreateNewFile();
                }
                catch (Java.IO.IOException ex)
                {
                    ex.PrintStackTrace();
                }
            }

            // Write errors are printed and swallowed; the item then exists in memory but not in
            // the file.
            try
            {
                Java.IO.BufferedWriter buf = new Java.IO.BufferedWriter( new Java.IO.FileWriter(dataFile, true));  // true for append

                buf.Append(JsonData);
                buf.NewLine();
                buf.Close();
            }
            catch (Java.IO.IOException ex)
            {
                ex.PrintStackTrace();
            }
        }

        /// <summary>
        /// Adds to the list already in memory, so each call appends another copy of the file's
        /// items, and blank lines are skipped. For example, file lines A, B, C end up as C, B, A in
        /// memory.
        /// </summary>
        public void Load()
        {
            Java.IO.File dataFile = new Java.IO.File(FileName);
            if (dataFile.Exists())
            {
                Java.IO.BufferedReader buf = new Java.IO.BufferedReader(new Java.IO.FileReader(dataFile));

                string next = "";
                while ((next = buf.ReadLine()) != null)
                {
                    if (next.Length > 0)
                    {
                        history.Add(JsonConvert.DeserializeObject<history_item>(next));
                    }
                }
                buf.Close();
                if (history.Count > 0)
                {
                    history.Reverse();
                }
            }
        }

        public int Count
        {
            get
            {
                return history.Count;
            }
        }
    }
}
