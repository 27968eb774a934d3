/*
 * Fetches a directory listing for a partition key through an Await chain and turns it into a
 * dictionary of DirEntry records, one per subdirectory and per file, keyed by name. The dictionary
 * replaces the DirMap as the chain's result.
 */
using Awaiter;
using jQueryApi;
using Nsb;
using Nsb.Classes;
using System;
using System.Collections.Generic;
using System.Html;
using System.Linq;
using ThemeChain;

namespace ElneLix
{
    public static class Dir
    {
        public static void ListAw(Await awp, string partitionKey)
        {
            ThemeBase.AppUri = Dirt.AppUrl;
            var list = new Await()
                .AddAw(FileBlobBase.GetDirAw, partitionKey, true)
                .AddDx(delegate (Await aw)
            {
                var dirmap = (DirMap)aw.Result;
                var entries = new Dictionary<string, DirEntry>();
                foreach (var s in dirmap.dirs)
                {
                    entries[s] = new DirEntry();
                    entries[s].isDir = true;
                    entries[s].path = s;
                }
                int x = 0;
                // Files are added after directories, so a file with the same name as a directory
                // replaces that entry. x walks sizes and imgsizes in step with files.
                foreach(var s in dirmap.files)
                {
                    entries[s] = new DirEntry();
                    entries[s].isDir = false;
                    entries[s].path = Uri.Join(dirmap.dirpath, s);
                    entries[s].url = Uri.Join(Dirt.PluginUrl, "", s);
                    entries[s].size = dirmap.sizes[x];
                    if(dirmap.imgsizes != null)
                    {
                        // Each image size is a "WxH" string; for example "640x480" gives width 640
                        // and height 480.
                        var imgsize = dirmap.imgsizes[x].Split("x");
                        entries[s].width = int.Parse(imgsize[0]);
                        entries[s].height = int.Parse(imgsize[1]);
                    }
                    x++;
                }
                aw.Result = entries;
            });
            // Commit runs this chain under awp, so the entries dictionary becomes the result that
            // awp's later steps see.
            list.Commit(awp);
        }
    }

    public sealed class DirEntry
    {
        public int height;
        public bool isDir;
        public string path;
        public int size;
        public string url;
        public int width;
    }
}
