// Stand-in for the in-house BaseTools.DBControl library: the FIS SQL Server is replaced by SQLite files in a folder (see README.md).
// Database X is the file x.db in TProperty.serverName; fisdb is "main", every other database is ATTACHed under its name.
// The T-SQL the project sends is mapped to SQLite (X..T names, nolock, TOP, '+' on strings, date functions, T-SQL LIKE);
// "exec X..name args" runs FisDb/<name>.sql, whose first line lists its parameters: "-- params: @A, @B";
// a line "-- table {T}: select ..." puts the table that the query names (as X..T) in place of {T}.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace BaseTools.DBControl
{
    public class TProperty
    {
        public static string serverName = "";
        public static string password = "";
    }

    public class TPasswordUtils
    {
        // the stand-in keeps no cipher: text passes unchanged
        public static string Descrypt(string aText) { return aText; }
        // the stand-in server's password (empty)
        public static string RetrivePassword() { return ""; }
    }

    public class TDBTOOLS
    {
        const RegexOptions CI = RegexOptions.IgnoreCase;
        const string LIT = "\u0001\\d+\u0002";   // a masked string literal
        const string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss.fff";   // dates are stored as this text
        static readonly CultureInfo INV = CultureInfo.InvariantCulture;
        static readonly string[] mFixedDbs = { "fis_log", "fis_at", "fis_pe", "fis_pub" };
        static readonly object mLock = new object();
        static readonly List<string> mAttached = new List<string>();   // least recently used first
        static readonly Dictionary<string, Regex> mLikeCache = new Dictionary<string, Regex>();
        static SqliteConnection mConn;
        static SqliteTransaction mTrans;
        static string mFolder;
        static int mDepth, mMaxAttached;
        static bool mInit;

        public TDBTOOLS(TProperty aProperty, bool aFlag, string aModuleName) { }

        // aArgs (stand-in only, for the stand-ins' own SQL): values bound to @p0, @p1, ...
        public DataSet ExecuteQueryCommand(string aSql, params object[] aArgs)
        {
            lock (mLock)
            {
                Conn();
                int n = 0;
                var dt = RunBatch(aSql, Args(aArgs), false, ref n) ?? new DataTable();
                dt.TableName = "Table";
                var ds = new DataSet();
                ds.Tables.Add(dt);
                return ds;
            }
        }

        public int ExecuteNoneQueryCommand(string aSql, params object[] aArgs)
        {
            lock (mLock) { Conn(); int n = 0; RunBatch(aSql, Args(aArgs), false, ref n); return n; }
        }

        static Dictionary<string, object> Args(object[] aArgs)
        {
            if (aArgs == null || aArgs.Length == 0) return null;
            var d = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < aArgs.Length; i++) d["p" + i] = aArgs[i] ?? DBNull.Value;
            return d;
        }

        public void ExecuteNoneQueryCommandWithTransaction(List<string> aSqlList, string aTransName)
        {
            lock (mLock)
            {
                Conn();
                int n = 0;
                if (mTrans == null) foreach (var s in aSqlList) RunBatch(s, null, true, ref n);   // attach first
                StartTransaction(aTransName);
                try
                {
                    foreach (var s in aSqlList) RunBatch(s, null, false, ref n);
                    CommitTransaction(aTransName);
                }
                catch { RollBackTransaction(aTransName); throw; }
            }
        }

        public bool IsColumnExist(string aDBName, string aTableName, string aColumnName)
        {
            lock (mLock)
            {
                Conn();
                string db = DbName(aDBName);
                EnsureAttached(new[] { db });
                using (var cmd = Command("SELECT count(*) FROM pragma_table_info(@t, @s) WHERE name = @c COLLATE NOCASE"))
                {
                    cmd.Parameters.AddWithValue("@t", aTableName.Split('.').Last().Trim('[', ']', '"'));
                    cmd.Parameters.AddWithValue("@s", db);
                    cmd.Parameters.AddWithValue("@c", aColumnName.Trim('[', ']', '"'));
                    return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
                }
            }
        }

        public void StartTransaction(string aName)
        {
            lock (mLock) { var c = Conn(); if (mDepth++ == 0) mTrans = c.BeginTransaction(); }
        }

        public void CommitTransaction(string aName)
        {
            lock (mLock)
            {
                if (mTrans == null) { mDepth = 0; return; }
                if (--mDepth > 0) return;
                var t = mTrans;
                mTrans = null;
                try { t.Commit(); } finally { t.Dispose(); }
            }
        }

        public void RollBackTransaction(string aName)
        {
            lock (mLock)
            {
                mDepth = 0;
                if (mTrans == null) return;
                var t = mTrans;
                mTrans = null;
                try { t.Rollback(); } finally { t.Dispose(); }
            }
        }

        // ---- connection and databases ----

        static SqliteConnection Conn()
        {
            string folder = Path.GetFullPath(string.IsNullOrEmpty(TProperty.serverName) ? "." : TProperty.serverName);
            if (mConn != null && mFolder == folder) return mConn;
            if (!mInit) { SQLitePCL.Batteries_V2.Init(); mInit = true; }
            if (mConn != null) { mConn.Dispose(); mConn = null; mTrans = null; mDepth = 0; mAttached.Clear(); }
            Directory.CreateDirectory(folder);
            mFolder = folder;
            var conn = new SqliteConnection(ConnString(CreateDb("fisdb")));
            conn.Open();
            RegisterFunctions(conn);
            mConn = conn;
            mMaxAttached = SQLitePCL.raw.sqlite3_limit(conn.Handle, SQLitePCL.raw.SQLITE_LIMIT_ATTACHED, -1);
            var others = Directory.GetFiles(folder, "*.db").Select(f => Path.GetFileNameWithoutExtension(f).ToLowerInvariant())
                .Where(n => n != "fisdb" && !mFixedDbs.Contains(n)).OrderBy(n => n);
            foreach (var n in mFixedDbs.Concat(others).Take(mMaxAttached)) EnsureAttached(new[] { n });
            return mConn;
        }

        static string ConnString(string aPath)
        {
            return new SqliteConnectionStringBuilder { DataSource = aPath, Pooling = false }.ToString();
        }

        // the file of database aName; a new file gets the schema FisDb/<name>.sql (product.sql for product databases)
        static string CreateDb(string aName)
        {
            string path = Path.Combine(mFolder, aName + ".db");
            if (File.Exists(path)) return path;
            string schema = FindSql(aName == "fisdb" || mFixedDbs.Contains(aName) ? aName : "product");
            try
            {
                using (var c = new SqliteConnection(ConnString(path)))
                {
                    c.Open();
                    if (schema != null)
                        using (var cmd = c.CreateCommand()) { cmd.CommandText = File.ReadAllText(schema); cmd.ExecuteNonQuery(); }
                }
            }
            catch { File.Delete(path); throw; }
            return path;
        }

        static string FindSql(string aBaseName)
        {
            string dir = Path.Combine(Path.GetDirectoryName(new Uri(typeof(TDBTOOLS).Assembly.CodeBase).LocalPath), "FisDb");
            if (!Directory.Exists(dir)) return null;
            return Directory.GetFiles(dir, "*.sql").FirstOrDefault(f =>
                string.Equals(Path.GetFileNameWithoutExtension(f), aBaseName, StringComparison.OrdinalIgnoreCase));
        }

        static string DbName(string aName)
        {
            string db = aName.Trim().Trim('[', ']', '"').ToLowerInvariant();
            return db == "fisdb" ? "main" : db;
        }

        static void EnsureAttached(IEnumerable<string> aNames)
        {
            var names = aNames.Where(n => n != "main").Distinct().ToList();
            foreach (var n in names.Where(mAttached.Contains)) { mAttached.Remove(n); mAttached.Add(n); }
            foreach (var n in names.Where(n => !mAttached.Contains(n)))
            {
                if (mTrans != null)
                    throw new InvalidOperationException("Database '" + n + "' is not attached and SQLite cannot ATTACH inside a transaction; use it once before StartTransaction.");
                if (mAttached.Count >= mMaxAttached)
                {
                    string old = mAttached.First(a => !names.Contains(a));
                    using (var cmd = Command("DETACH DATABASE " + Quote(old))) cmd.ExecuteNonQuery();
                    mAttached.Remove(old);
                }
                using (var cmd = Command("ATTACH DATABASE @path AS " + Quote(n)))
                {
                    cmd.Parameters.AddWithValue("@path", CreateDb(n));
                    cmd.ExecuteNonQuery();
                }
                mAttached.Add(n);
            }
        }

        static string Quote(string aName) { return "\"" + aName.Replace("\"", "\"\"") + "\""; }

        static SqliteCommand Command(string aSql)
        {
            var cmd = mConn.CreateCommand();
            cmd.CommandText = aSql;
            cmd.Transaction = mTrans;
            return cmd;
        }

        // ---- running T-SQL ----

        // runs a batch (aParams: procedure parameters, or null at top level); returns the last result set with columns
        static DataTable RunBatch(string aSql, Dictionary<string, object> aParams, bool aAttachOnly, ref int aAffected)
        {
            var lits = new List<string>();
            DataTable last = null;
            foreach (var raw in Split(Mask(aSql, lits)))
            {
                string s = raw.Trim();
                if (s.Length == 0 || Regex.IsMatch(s, @"^(declare\b|set\s+nocount\b|go$)", CI)) continue;
                if (aParams == null && Regex.IsMatch(s, @"^select\s+@\w+(\s*,\s*@\w+)*$", CI)) continue;   // output variables: the procedure's rows stand
                var exec = Regex.Match(s, @"^exec(?:ute)?\s+(?:@\w+\s*=\s*)?([\w\[\]"".]+)\s*(.*)$", CI | RegexOptions.Singleline);
                DataTable dt;
                if (exec.Success) dt = RunProc(exec.Groups[1].Value, exec.Groups[2].Value, lits, aAttachOnly, ref aAffected);
                else
                {
                    var dbs = new HashSet<string>();
                    s = Map(s, dbs);
                    EnsureAttached(dbs);
                    if (aAttachOnly) continue;
                    dt = Run(Unmask(s, lits), Regex.Matches(s, @"@\w+").Cast<Match>().Select(m => m.Value), aParams, ref aAffected);
                }
                last = dt ?? last;
            }
            return last;
        }

        static DataTable Run(string aSql, IEnumerable<string> aParamNames, Dictionary<string, object> aParams, ref int aAffected)
        {
            using (var cmd = Command(aSql))
            {
                if (aParams != null)
                    foreach (var p in aParamNames.Distinct())
                        cmd.Parameters.AddWithValue(p, aParams.TryGetValue(p.Substring(1), out var v) ? v : DBNull.Value);
                DataTable last = null;
                using (var r = cmd.ExecuteReader())
                {
                    do { if (r.FieldCount > 0) last = ReadTable(r); } while (r.NextResult());
                    if (r.RecordsAffected > 0) aAffected += r.RecordsAffected;
                }
                return last;
            }
        }

        static DataTable ReadTable(SqliteDataReader aReader)
        {
            var dt = new DataTable();
            int n = aReader.FieldCount;
            for (int i = 0, unnamed = 0; i < n; i++)   // an expression without alias is ColumnN, as from SQL Server
            {
                string name = aReader.GetName(i);
                while (!Regex.IsMatch(name, @"^\w+$") || dt.Columns.Contains(name)) name = "Column" + ++unnamed;
                dt.Columns.Add(name, typeof(object));
            }
            var rows = new List<object[]>();
            while (aReader.Read())
            {
                var v = new object[n];
                for (int i = 0; i < n; i++)
                {
                    object o = aReader.GetValue(i);
                    // SQLite yields every integer as long; values in the int range become int, so
                    // a column whose values all fit comes back typed int even where SQL Server
                    // would give a bigint column as long.
                    v[i] = o is long l && l >= int.MinValue && l <= int.MaxValue ? (int)l : o;
                }
                rows.Add(v);
            }
            for (int i = 0; i < n; i++)   // a column whose values share one type gets that type
            {
                var types = rows.Select(r => r[i]).Where(o => !(o is DBNull)).Select(o => o.GetType()).Distinct().ToList();
                if (types.Count == 2 && types.Contains(typeof(int)) && types.Contains(typeof(long)))
                {
                    foreach (var r in rows) if (r[i] is int k) r[i] = (long)k;
                    types.Remove(typeof(int));
                }
                // A column with no non-null values, or with values of mixed types, stays typed
                // object here, while SQL Server reports each column's declared type even for an
                // empty result.
                if (types.Count == 1) dt.Columns[i].DataType = types[0];
            }
            foreach (var r in rows) dt.Rows.Add(r);
            return dt;
        }

        // exec [X..]name args: runs FisDb/<name>.sql with its "-- params: @A, @B" header bound from the arguments
        static DataTable RunProc(string aName, string aArgs, List<string> aLits, bool aAttachOnly, ref int aAffected)
        {
            var parts = aName.Split('.').Select(p => p.Trim('[', ']', '"')).ToList();
            string file = FindSql(parts.Last());
            if (file == null) throw new InvalidOperationException("Stored procedure file FisDb/" + parts.Last() + ".sql not found");
            string body = File.ReadAllText(file);
            var header = Regex.Match(body.Split('\n')[0], @"^\s*--\s*params\s*:(.*)$", CI);
            var names = header.Success ? header.Groups[1].Value.Split(',').Select(p => p.Trim().TrimStart('@')).Where(p => p.Length > 0).ToList() : new List<string>();
            var pars = names.ToDictionary(p => p, p => (object)DBNull.Value, StringComparer.OrdinalIgnoreCase);
            int pos = 0;
            foreach (var arg in SplitArgs(aArgs))
            {
                var named = Regex.Match(arg, @"^@(\w+)\s*=\s*(.*)$", RegexOptions.Singleline);
                string text = named.Success ? named.Groups[2].Value.Trim() : arg;
                bool isVar = Regex.IsMatch(text, @"^@\w+(\s+out(put)?)?$", CI);
                if (named.Success) { if (!isVar) pars[named.Groups[1].Value] = ArgValue(text, aLits); }
                else if (pos++ < names.Count && !isVar) pars[names[pos - 1]] = ArgValue(text, aLits);
            }
            string db = parts.Count > 1 ? parts[0] : "fisdb";
            // "-- table {T}: select ..." names a table that the procedure reads, found by a query (T-SQL's dynamic SQL)
            foreach (Match t in Regex.Matches(body, @"^--\s*table\s*(\{\w+\})\s*:(.*)$", RegexOptions.Multiline | CI))
            {
                int n = 0;
                DataTable found = aAttachOnly ? null : RunBatch(t.Groups[2].Value, pars, false, ref n);
                string table = found != null && found.Rows.Count > 0 ? found.Rows[0][0].ToString() : "";
                if (!aAttachOnly && !Regex.IsMatch(table, @"^\w+\.\.\w+$"))
                    throw new InvalidOperationException("Stored procedure " + parts.Last() + ": no table for " + t.Groups[1].Value);
                body = body.Replace(t.Groups[1].Value, table);
            }
            return RunBatch(body.Replace("{db}", db), pars, aAttachOnly, ref aAffected);
        }

        static IEnumerable<string> SplitArgs(string aArgs)
        {
            int depth = 0, start = 0;
            for (int i = 0; i <= aArgs.Length; i++)
            {
                if (i == aArgs.Length || (aArgs[i] == ',' && depth == 0))
                {
                    string a = aArgs.Substring(start, i - start).Trim();
                    if (a.Length > 0) yield return a;
                    start = i + 1;
                }
                else if (aArgs[i] == '(') depth++;
                else if (aArgs[i] == ')') depth--;
            }
        }

        static object ArgValue(string aText, List<string> aLits)
        {
            var lit = Regex.Match(aText, "^N?\u0001(\\d+)\u0002$");
            if (lit.Success)
            {
                string s = aLits[int.Parse(lit.Groups[1].Value)];
                return s.Substring(1, Math.Max(0, s.Length - 2)).Replace("''", "'");
            }
            if (aText.Equals("null", StringComparison.OrdinalIgnoreCase)) return DBNull.Value;
            if (long.TryParse(aText, NumberStyles.Integer, INV, out long l)) return l;
            if (double.TryParse(aText, NumberStyles.Float, INV, out double d)) return d;
            return aText;
        }

        // ---- T-SQL text to SQLite text ----

        // replaces each '...' literal by \u0001n\u0002 (the text is kept in aLits) and drops comments
        static string Mask(string aSql, List<string> aLits)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < aSql.Length; i++)
            {
                char c = aSql[i], next = i + 1 < aSql.Length ? aSql[i + 1] : '\0';
                if (c == '\'')
                {
                    int j = i + 1;
                    for (; j < aSql.Length; j++)
                        if (aSql[j] == '\'') { if (j + 1 < aSql.Length && aSql[j + 1] == '\'') j++; else break; }
                    aLits.Add(aSql.Substring(i, Math.Min(j + 1, aSql.Length) - i));
                    sb.Append('\u0001').Append(aLits.Count - 1).Append('\u0002');
                    i = j;
                }
                else if (c == '-' && next == '-') { while (i + 1 < aSql.Length && aSql[i + 1] != '\n') i++; }
                else if (c == '/' && next == '*') { int e = aSql.IndexOf("*/", i + 2); i = e < 0 ? aSql.Length : e + 1; sb.Append(' '); }
                else sb.Append(c);
            }
            return sb.ToString();
        }

        static string Unmask(string aSql, List<string> aLits)
        {
            return Regex.Replace(aSql, "\u0001(\\d+)\u0002", m => aLits[int.Parse(m.Groups[1].Value)]);
        }

        // statements end at ';' or at a line that starts a new statement (outside parentheses)
        static IEnumerable<string> Split(string aMasked)
        {
            foreach (var part in aMasked.Split(';'))
            {
                var cur = new StringBuilder();
                int depth = 0;
                foreach (var line in part.Split('\n'))
                {
                    if (depth == 0 && StartsStatement(line.Trim(), cur.ToString().Trim())) { yield return cur.ToString(); cur.Clear(); }
                    cur.Append(line).Append('\n');
                    depth += line.Count(c => c == '(') - line.Count(c => c == ')');
                }
                yield return cur.ToString();
            }
        }

        static bool StartsStatement(string aLine, string aSoFar)
        {
            var m = Regex.Match(aLine, @"^(insert|update|delete|exec|execute|declare|select|create|drop|alter)\b", CI);
            if (!m.Success || aSoFar.Length == 0 || Regex.IsMatch(aSoFar, @"^(create|alter)\b", CI)) return false;
            if (!m.Value.Equals("select", StringComparison.OrdinalIgnoreCase)) return true;
            return !Regex.IsMatch(aSoFar, @"(\b(union|all|except|intersect|as)|\()$", CI)
                && !(Regex.IsMatch(aSoFar, @"^insert\b", CI) && !Regex.IsMatch(aSoFar, @"\bvalues\b", CI));
        }

        // maps one masked statement; names the attached databases it uses in aDbs
        static string Map(string s, HashSet<string> aDbs)
        {
            s = Regex.Replace(s, @"\bwith\s*\(\s*nolock\s*\)|\(\s*nolock\s*\)", "", CI);
            s = Regex.Replace(s, "\\bN(?=\u0001)", "");
            s = Regex.Replace(s, @"(?<![\w\]""])\[?(\w+)\]?\s*\.\s*(?:\[?dbo\]?)?\s*\.\s*\[?(\w+)\]?", m =>
            {
                string db = DbName(m.Groups[1].Value);
                aDbs.Add(db);
                return db + "." + m.Groups[2].Value;
            });
            s = Regex.Replace(s, @"(?<![\w.\]""])\[?dbo\]?\s*\.\s*", "", CI);
            s = Regex.Replace(s, @"\[([^\[\]]*)\]", "\"$1\"");
            s = Regex.Replace(s, @"\b(datename|datepart|datediff|dateadd)\s*\(\s*(\w+)\s*,", "$1('$2',", CI);
            s = Regex.Replace(s, @"\b(left|right|isnull)\s*\(", "t_$1(", CI);   // SQLite keywords
            // '+' next to a string literal is concatenation, and so is the rest of that chain
            const string term = "(?:" + LIT + @"|[\w.""]+(?:\s*\([^()]*\))?)";
            s = Regex.Replace(s, "(" + LIT + @")\s*\+", "$1 || ");
            s = Regex.Replace(s, @"\+\s*(" + LIT + ")", " || $1");
            for (string prev = null; prev != s;)
            {
                prev = s;
                s = Regex.Replace(s, @"\|\|\s*(" + term + @")\s*\+", "|| $1 || ");
                s = Regex.Replace(s, "(" + term + @")\s*\+\s*(?=" + term + @"\s*\|\|)", "$1 || ");
            }
            // select top N ... -> select ... LIMIT N (end of the statement or of the enclosing parentheses)
            for (Match m; (m = Regex.Match(s, @"\bselect\s+(distinct\s+)?top\s*\(?\s*(\d+)\s*\)?\s", CI)).Success;)
            {
                int end = m.Index + m.Length, depth = 0;
                for (; end < s.Length; end++)
                    if (s[end] == '(') depth++;
                    else if (s[end] == ')' && depth-- == 0) break;
                s = s.Insert(end, " LIMIT " + m.Groups[2].Value + " ").Remove(m.Index, m.Length).Insert(m.Index, "select " + m.Groups[1].Value);
            }
            return s;
        }

        // ---- functions registered on the connection ----

        static void RegisterFunctions(SqliteConnection c)
        {
            c.CreateFunction("getdate", () => DateTime.Now.ToString(DATE_FORMAT, INV));
            c.CreateFunction("t_isnull", (object a, object b) => IsNull(a) ? b : a, true);
            c.CreateFunction("len", (object a) => IsNull(a) ? null : (object)Convert.ToString(a, INV).TrimEnd(' ').Length, true);
            c.CreateFunction("t_left", (object a, object n) => IsNull(a) || IsNull(n) ? null : LeftOrRight(Convert.ToString(a, INV), Convert.ToInt32(n), false), true);
            c.CreateFunction("t_right", (object a, object n) => IsNull(a) || IsNull(n) ? null : LeftOrRight(Convert.ToString(a, INV), Convert.ToInt32(n), true), true);
            c.CreateFunction("datepart", (string p, object d) => IsNull(d) ? null : (object)DatePart(Part(p), ToDate(d)), true);
            c.CreateFunction("datename", (string p, object d) => IsNull(d) ? null : DateName(Part(p), ToDate(d)), true);
            c.CreateFunction("datediff", (string p, object a, object b) => IsNull(a) || IsNull(b) ? null : (object)DateDiff(Part(p), ToDate(a), ToDate(b)), true);
            c.CreateFunction("dateadd", (string p, object n, object d) => IsNull(n) || IsNull(d) ? null : DateAdd(Part(p), Convert.ToInt32(n), ToDate(d)), true);
            c.CreateFunction("like", (string p, object v) => Like(p, v, null), true);
            c.CreateFunction("like", (string p, object v, string e) => Like(p, v, e), true);
        }

        static bool IsNull(object o) { return o == null || o is DBNull; }

        static object LeftOrRight(string s, int n, bool aFromRight)
        {
            // A negative count gives an empty string here, while SQL Server's LEFT and RIGHT raise
            // an error.
            n = Math.Max(0, Math.Min(n, s.Length));
            return aFromRight ? s.Substring(s.Length - n) : s.Substring(0, n);
        }

        static DateTime ToDate(object o)
        {
            return o is DateTime d ? d : DateTime.Parse(Convert.ToString(o, INV), INV);
        }

        static string Part(string p)
        {
            switch ((p ?? "").Trim('\'', ' ').ToLowerInvariant())
            {
                case "yy": case "yyyy": case "year": return "year";
                case "qq": case "q": case "quarter": return "quarter";
                case "mm": case "m": case "month": return "month";
                case "dy": case "y": case "dayofyear": return "dayofyear";
                case "dd": case "d": case "day": return "day";
                case "wk": case "ww": case "week": return "week";
                case "dw": case "w": case "weekday": return "weekday";
                case "hh": case "hour": return "hour";
                case "mi": case "n": case "minute": return "minute";
                case "ss": case "s": case "second": return "second";
                case "ms": case "millisecond": return "millisecond";
                // Other parts that SQL Server accepts, such as iso_week, microsecond or
                // nanosecond, throw here.
                default: throw new ArgumentException("Unsupported date part: " + p);
            }
        }

        static int DatePart(string aPart, DateTime d)
        {
            switch (aPart)
            {
                case "year": return d.Year;
                case "quarter": return (d.Month - 1) / 3 + 1;
                case "month": return d.Month;
                case "dayofyear": return d.DayOfYear;
                case "day": return d.Day;
                case "week": return (d.DayOfYear + (int)new DateTime(d.Year, 1, 1).DayOfWeek - 1) / 7 + 1;   // week 1 holds Jan 1, weeks start Sunday
                case "weekday": return (int)d.DayOfWeek + 1;   // Sunday = 1
                case "hour": return d.Hour;
                case "minute": return d.Minute;
                case "second": return d.Second;
                default: return d.Millisecond;
            }
        }

        static string DateName(string aPart, DateTime d)
        {
            if (aPart == "month") return d.ToString("MMMM", INV);
            if (aPart == "weekday") return d.DayOfWeek.ToString();
            return DatePart(aPart, d).ToString(INV);
        }

        // boundaries crossed between a and b, as SQL Server counts them
        static int DateDiff(string aPart, DateTime a, DateTime b)
        {
            switch (aPart)
            {
                case "year": return b.Year - a.Year;
                case "quarter": return (b.Year - a.Year) * 4 + (b.Month - 1) / 3 - (a.Month - 1) / 3;
                case "month": return (b.Year - a.Year) * 12 + b.Month - a.Month;
                case "week": return (int)((b.Date.AddDays(-(int)b.DayOfWeek) - a.Date.AddDays(-(int)a.DayOfWeek)).TotalDays / 7);
            }
            long unit = aPart == "hour" ? TimeSpan.TicksPerHour : aPart == "minute" ? TimeSpan.TicksPerMinute
                : aPart == "second" ? TimeSpan.TicksPerSecond : aPart == "millisecond" ? TimeSpan.TicksPerMillisecond : TimeSpan.TicksPerDay;
            // A count past the int range wraps around here, while SQL Server's DATEDIFF raises an
            // overflow error.
            return (int)(b.Ticks / unit - a.Ticks / unit);
        }

        static string DateAdd(string aPart, int n, DateTime d)
        {
            switch (aPart)
            {
                case "year": d = d.AddYears(n); break;
                case "quarter": d = d.AddMonths(3 * n); break;
                case "month": d = d.AddMonths(n); break;
                case "week": d = d.AddDays(7 * n); break;
                case "hour": d = d.AddHours(n); break;
                case "minute": d = d.AddMinutes(n); break;
                case "second": d = d.AddSeconds(n); break;
                case "millisecond": d = d.AddMilliseconds(n); break;
                default: d = d.AddDays(n); break;
            }
            return d.ToString(DATE_FORMAT, INV);
        }

        // T-SQL LIKE: case-insensitive, % _ [abc] [a-z] [^a]
        static object Like(string aPattern, object aValue, string aEscape)
        {
            if (aPattern == null || IsNull(aValue)) return null;
            string key = aEscape + "\u0000" + aPattern;
            if (!mLikeCache.TryGetValue(key, out Regex re))
            {
                var sb = new StringBuilder("^");
                for (int i = 0; i < aPattern.Length; i++)
                {
                    char c = aPattern[i];
                    int close = c == '[' ? aPattern.IndexOf(']', i + 2) : -1;
                    if (!string.IsNullOrEmpty(aEscape) && c == aEscape[0] && i + 1 < aPattern.Length) sb.Append(Regex.Escape(aPattern[++i].ToString()));
                    else if (c == '%') sb.Append(".*");
                    else if (c == '_') sb.Append('.');
                    else if (close > 0)
                    {
                        string set = aPattern.Substring(i + 1, close - i - 1);
                        bool neg = set.StartsWith("^");
                        sb.Append(neg ? "[^" : "[").Append((neg ? set.Substring(1) : set).Replace("\\", "\\\\").Replace("[", "\\[")).Append(']');
                        i = close;
                    }
                    else sb.Append(Regex.Escape(c.ToString()));
                }
                mLikeCache[key] = re = new Regex(sb.Append('$').ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
            }
            return re.IsMatch(Convert.ToString(aValue, INV)) ? 1L : 0L;
        }
    }
}
