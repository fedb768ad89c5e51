// The entries a stand-in knows from a plain text file of its own (stubs/data/*.txt, see README):
// one entry a line, its fields separated by "|" (the last field takes the rest of the line); blank
// lines and lines starting with "#" (the format line at the top) are skipped. The files' folder is
// the environment variable BRALERA_STUB_DATA (scripts/env.sh), else the appSettings key StubData
// (web.config), relative to the web root. The file is read again when it changes: a new line is
// added to the stand-in, a line gone is taken out, a line that stays keeps what became of its
// entry (a code used, a device switched on). Refresh runs under the stand-in's own lock.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace Stubs
{
    public sealed class EntryFile<T>
    {
        readonly string name;
        readonly int fields;
        readonly Func<string[], T> add;
        readonly Action<T> remove;
        readonly Dictionary<string, T> known = new Dictionary<string, T>();
        string stamp;

        /// <summary>add makes the entry of a line's fields and gives it to the stand-in; remove takes it out again.</summary>
        public EntryFile(string name, int fields, Func<string[], T> add, Action<T> remove)
        {
            this.name = name;
            this.fields = fields;
            this.add = add;
            this.remove = remove;
        }

        string FilePath()
        {
            var folder = Environment.GetEnvironmentVariable("BRALERA_STUB_DATA");
            if (string.IsNullOrEmpty(folder))
                folder = ConfigurationManager.AppSettings["StubData"] ?? "";
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder, name));
        }

        /// <summary>Brings the stand-in's entries from the file up to the file as it is now.</summary>
        public void Refresh()
        {
            var file = new FileInfo(FilePath());
            var now = file.FullName + (file.Exists ? "|" + file.LastWriteTimeUtc.Ticks + "|" + file.Length : "");
            if (now == stamp)
                return;
            stamp = now;
            var lines = (file.Exists ? File.ReadAllLines(file.FullName) : new string[0])
                .Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")).Distinct().ToList();
            foreach (var gone in known.Keys.Except(lines).ToList())
            {
                remove(known[gone]);
                known.Remove(gone);
            }
            foreach (var line in lines.Where(l => !known.ContainsKey(l)))
            {
                var values = line.Split(new[] { '|' }, fields).Select(v => v.Trim()).ToArray();
                if (values.Length < fields)
                    continue;
                try
                {
                    known[line] = add(values);
                }
                catch (Exception e) when (e is FormatException || e is OverflowException || e is Newtonsoft.Json.JsonException)
                {
                    // a number or JSON text that is none: not an entry
                }
            }
        }
    }
}
