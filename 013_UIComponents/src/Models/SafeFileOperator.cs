using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace UIComponents.Models
{
    /// <summary>
    /// In-memory cache of file text in front of a disk file; the top of the stack is the current
    /// content and writes are flushed later by Run.
    /// </summary>
    public abstract class SafeFileOperator
    {
        private ConcurrentStack<string> Files = new ConcurrentStack<string>();
        private object threadLock = new object();
        private bool hasChanges;

        /// <summary>
        /// Blocking loop that never returns; call it on a dedicated background thread. It checks
        /// for pending writes every 5 seconds.
        /// </summary>
        public void Run()
        {
            while (true)
            {
                if (hasChanges)
                {
                    if (Files.Count > 0)
                    {
                        WriteToDisk();
                    }
                }
                Thread.Sleep(5000);
            }

        }

        protected virtual string GetFilePath()
        {
            throw new NotImplementedException("GetFilePath method must be implemented in the derived class");
        }
        public string InternalFolderRoot { get; protected set; }
        public string FileNameRoot { get; protected set; }
        public string Extension { get; protected set; } = ".json";
        /// <summary>
        /// Returns the cached top entry when present; otherwise loads the file into the cache.
        /// Returns null when the file does not exist.
        /// </summary>
        public virtual string ReadText()
        {
            lock (threadLock)
            {
                if (Files.Count == 0)//if memory is empty read data from disk
                {
                    string filePath = GetFilePath();//find file
                    if (!File.Exists(filePath))
                    {
                        return null;
                    }
                    lock (threadLock)
                    {
                        var fileContent = File.ReadAllText(filePath);
                        Files.Push(fileContent);
                        return fileContent;
                    }
                }
                else
                {
                    string fileContent;
                    if (Files.TryPeek(out fileContent))
                    {
                        return fileContent;
                    }
                    else
                    {
                        return null;
                    }
                }
            }

        }

        /// <summary>
        /// Only queues the text in memory; nothing reaches disk until WriteToDisk runs, either
        /// through Run or a direct call.
        /// </summary>
        public void WriteText(string fileContent)
        {
            lock (threadLock)
            {
                Files.Push(fileContent);
                hasChanges = true;
            }
        }

        public void WriteToDisk()
        {
            lock (threadLock)
            {
                // Any write failure is swallowed; the cache is still cleared in the normal path so
                // the next read reloads from disk.
                try//Since we are configuring file. It is better to ignore the exception and read the file again on main readtext functionality
                {
                    string textToWrite = null;

                    if (Files.TryPop(out textToWrite))
                    {
                        // Only the newest pushed text is written, to the file returned by
                        // GetFilePath, replacing its previous content.
                        File.WriteAllText(GetFilePath(), textToWrite);
                    }
                    // Older queued versions are discarded, so only the last WriteText call before
                    // a flush survives.
                    Files.Clear();
                    hasChanges = false;// reset because we have written every thing in the stack clear the memory
                }
                catch { }

            }
            // Reloads the cache from GetFilePath after the flush so later reads reflect disk
            // content.
            this.ReadText();
        }

    }
}
