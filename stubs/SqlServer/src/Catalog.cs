// Stand-in for Microsoft SQL Server: its catalog of attached databases (name and primary data file), kept in a
// tab-separated file as the server keeps its master database, and the statements that read and change it:
// SELECT Name,FileName FROM SysDatabases; sp_detach_db (called or in a batch); CREATE DATABASE ... FOR ATTACH.
// Everything else is refused with the server's error for it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServer
{
    /// <summary>An error as the server reports it: number, severity (class), state and text.</summary>
    class SqlError : Exception
    {
        public readonly int Number;
        public readonly byte Class;
        /// <summary>
        /// Always 1 here; the server uses the state to tell causes of one error apart, as with the
        /// states of login failure 18456.
        /// </summary>
        public readonly byte State = 1;

        public SqlError(int number, byte severity, string message, params object[] args) : base(string.Format(message, args))
        {
            Number = number;
            Class = severity;
        }
    }

    class Catalog
    {
        /// <summary>One result: a row set (Columns set) or none, with the rows it counts.</summary>
        public class Result
        {
            public string[] Columns;
            public List<string[]> Rows = new List<string[]>();
        }

        private static readonly string[] SystemDatabases = { "master", "tempdb", "model", "msdb" };
        private const string Name = @"(?:\[(?<{0}>[^\]]+)\]|(?<{0}>[\w@#$]+))";
        private const string Text = @"N?'(?<{0}>(?:[^']|'')*)'";
        /// <summary>
        /// Only this exact two-column query is answered; the server answers any query of its
        /// catalog, with other columns, a WHERE clause or sys.databases.
        /// </summary>
        private static readonly Regex SelectDatabases = new Regex(@"^\s*SELECT\s+Name\s*,\s*FileName\s+FROM\s+(?:master\.dbo\.|dbo\.)?SysDatabases\s*;?\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex DetachDatabase = new Regex(@"^\s*(?:EXEC(?:UTE)?\s+)?(?:master\.dbo\.|dbo\.)?sp_detach_db(?:\s+(?:@dbname\s*=\s*)?(?:" + string.Format(Text, "text") + "|" + string.Format(Name, "name") + @"))?\s*;?\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex AttachDatabase = new Regex(@"^\s*CREATE\s+DATABASE\s+" + string.Format(Name, "name") + @"\s+ON\s+(?:PRIMARY\s+)?\(\s*FILENAME\s*=\s*" + string.Format(Text, "file") + @"\s*\)(?:\s*,\s*\(\s*FILENAME\s*=\s*N?'(?:[^']|'')*'\s*\))*\s+FOR\s+ATTACH\s*;?\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex FirstWord = new Regex(@"^\s*(?:EXEC(?:UTE)?\s+(?<proc>[\w.\[\]]+)|(?<proc>(?:master\.dbo\.|dbo\.)?[sx]p_\w+)|(?<word>\w+))", RegexOptions.IgnoreCase);

        private readonly string mFile;
        private readonly List<string[]> mDatabases;

        public Catalog(string file)
        {
            mFile = file;
            if (File.Exists(file))
                mDatabases = File.ReadAllLines(file).Where(l => l.Length > 0).Select(l => l.Split('\t')).ToList();
            else
            {
                mDatabases = SystemDatabases.Select(n => new[] { n, Path.Combine(Path.GetDirectoryName(file), n + ".mdf") }).ToList();
                Save();
            }
        }

        private void Save()
        {
            File.WriteAllLines(mFile, mDatabases.Select(d => d[0] + "\t" + d[1]));
        }

        /// <summary>Runs one batch; @names in it take their values from parameters.</summary>
        public Result Execute(string sql, IDictionary<string, string> parameters)
        {
            lock (this)
            {
                Match match;
                if (SelectDatabases.IsMatch(sql))
                    return new Result { Columns = new[] { "name", "filename" }, Rows = mDatabases.Select(d => (string[])d.Clone()).ToList() };
                if ((match = DetachDatabase.Match(sql)).Success)
                {
                    string name = match.Groups["text"].Success ? match.Groups["text"].Value.Replace("''", "'") : match.Groups["name"].Success ? match.Groups["name"].Value : null;
                    if (name != null && name.StartsWith("@"))
                    {
                        if (parameters == null || !parameters.TryGetValue(name, out name))
                            throw new SqlError(137, 15, "Must declare the scalar variable \"{0}\".", match.Groups["name"].Value);
                    }
                    return Detach(name);
                }
                if ((match = AttachDatabase.Match(sql)).Success)
                    return Attach(match.Groups["name"].Value, match.Groups["file"].Value.Replace("''", "'"));
                match = FirstWord.Match(sql);
                if (match.Groups["proc"].Success)
                    throw new SqlError(2812, 16, "Could not find stored procedure '{0}'.", match.Groups["proc"].Value);
                // Any other statement ends here as an error, where the server would run it.
                throw new SqlError(40517, 16, "Keyword or statement option '{0}' is not supported in this version of SQL Server.", match.Success ? match.Groups["word"].Value : sql.Trim());
            }
        }

        /// <summary>Runs a stored procedure called by name (an RPC) with its parameters.</summary>
        public Result Call(string procedure, IList<KeyValuePair<string, string>> parameters)
        {
            string name = Regex.Replace(procedure, @"^(?:master\.dbo\.|dbo\.)", "", RegexOptions.IgnoreCase);
            if (string.Equals(name, "sp_detach_db", StringComparison.OrdinalIgnoreCase))
                lock (this)
                    return Detach(parameters.Where(p => p.Key == "" || string.Equals(p.Key, "@dbname", StringComparison.OrdinalIgnoreCase)).Select(p => p.Value).FirstOrDefault());
            if (string.Equals(name, "sp_executesql", StringComparison.OrdinalIgnoreCase) && parameters.Count > 0)
                return Execute(parameters[0].Value, parameters.Skip(2).ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase));
            throw new SqlError(2812, 16, "Could not find stored procedure '{0}'.", procedure);
        }

        private Result Detach(string name)
        {
            if (name == null)
                throw new SqlError(201, 16, "Procedure or function 'sp_detach_db' expects parameter '@dbname', which was not supplied.");
            if (SystemDatabases.Contains(name, StringComparer.OrdinalIgnoreCase))
                throw new SqlError(7940, 16, "System databases master, model, msdb, and tempdb cannot be detached.");
            // A database in use is detached anyway; the server refuses to detach one that has open
            // connections.
            int index = mDatabases.FindIndex(d => string.Equals(d[0], name, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
                throw new SqlError(15010, 16, "The database '{0}' does not exist. Supply a valid database name. To see available databases, use sys.databases.", name);
            // Its file stays where it is.
            mDatabases.RemoveAt(index);
            Save();
            return new Result();
        }

        private Result Attach(string name, string file)
        {
            if (mDatabases.Any(d => string.Equals(d[0], name, StringComparison.OrdinalIgnoreCase)))
                throw new SqlError(1801, 16, "Database '{0}' already exists. Choose a different database name.", name);
            // Only the file's existence is checked; the server also opens it as a database file
            // and refuses one it cannot read as such.
            if (!File.Exists(file))
                throw new SqlError(5120, 16, "Unable to open the physical file \"{0}\". Operating system error 2: \"2(The system cannot find the file specified.)\".", file);
            mDatabases.Add(new[] { name, file });
            Save();
            return new Result();
        }
    }
}
