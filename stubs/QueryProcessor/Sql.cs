// Stand-in for the query processor: a small SQL parser and executor. SELECT of *, an alias or
// paths, FROM one table (rows of derived tables included), WHERE comparisons, IS [NOT] NULL,
// AND/OR and parentheses, ORDER BY; INSERT, UPDATE and DELETE through the metalayer CRUD entry
// points; DDL is handed to SqlProcessor.ExecuteDdlQuery.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using Starcounter.Binding;
using Starcounter.BluestarFFI;
using Starcounter.Database;
using Starcounter.ErrorCodes;
using Starcounter.Query;
using Starcounter.Query.Execution;
using Starcounter.QueryProcessor.Interfaces;

namespace Starcounter.QueryProcessor
{
    internal static class Schema
    {
        private static readonly object sync = new object();
        private static List<TypeDef> types = new List<TypeDef>();

        public static void Register(TypeDef[] typeDefs, bool clear)
        {
            lock (sync)
            {
                var names = new HashSet<string>(typeDefs.Select(t => t.Name));
                types = (clear ? new List<TypeDef>() : types.Where(t => !names.Contains(t.Name))).Concat(typeDefs).ToList();
            }
        }

        /// <summary>
        /// A full name, or a short one where the type allows it; null when none matches.
        /// </summary>
        public static TypeDef Resolve(string name)
        {
            lock (sync)
            {
                return types.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase))
                    ?? types.FirstOrDefault(t => !t.UseOnlyFullNamespaceSqlName && string.Equals(t.ShortName, name, StringComparison.OrdinalIgnoreCase));
            }
        }
    }

    internal enum TokenKind { Name, QuotedName, Number, Text, Param, Symbol, End }

    internal class Token
    {
        public TokenKind Kind;
        public string Text;
        public int Position;

        public bool Is(string keyword) => Kind == TokenKind.Name && string.Equals(Text, keyword, StringComparison.OrdinalIgnoreCase);

        public bool IsSymbol(string symbol) => Kind == TokenKind.Symbol && Text == symbol;
    }

    internal class SqlParser
    {
        private readonly List<Token> tokens = new List<Token>();
        private int next;
        public int ParameterCount;
        public bool HasLiterals;

        public SqlParser(string text)
        {
            int i = 0;
            while (true)
            {
                while (i < text.Length && char.IsWhiteSpace(text[i])) i++;
                var token = new Token { Position = i + 1 };
                tokens.Add(token);
                if (i >= text.Length) { token.Kind = TokenKind.End; token.Text = "end of statement"; break; }
                char c = text[i];
                if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_')) i++;
                    token.Kind = TokenKind.Name;
                    token.Text = text.Substring(start, i - start);
                }
                else if (char.IsDigit(c) || (c == '-' && i + 1 < text.Length && char.IsDigit(text[i + 1]) && PreviousAllowsSign()))
                {
                    int start = i++;
                    while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.')) i++;
                    token.Kind = TokenKind.Number;
                    token.Text = text.Substring(start, i - start);
                }
                else if (c == '"' || c == '\'')
                {
                    int end = i + 1;
                    var value = new System.Text.StringBuilder();
                    while (true)
                    {
                        if (end >= text.Length) throw Error(7060, "Unterminated " + (c == '"' ? "identifier" : "string"), token.Position);
                        if (text[end] == c && end + 1 < text.Length && text[end + 1] == c) { value.Append(c); end += 2; continue; }
                        if (text[end] == c) break;
                        value.Append(text[end++]);
                    }
                    token.Kind = c == '"' ? TokenKind.QuotedName : TokenKind.Text;
                    token.Text = value.ToString();
                    i = end + 1;
                }
                else if (c == '?')
                {
                    token.Kind = TokenKind.Param;
                    token.Text = "?";
                    i++;
                }
                else
                {
                    var two = i + 1 < text.Length ? text.Substring(i, 2) : null;
                    token.Kind = TokenKind.Symbol;
                    token.Text = two == "<>" || two == "<=" || two == ">=" || two == "!=" ? two : c.ToString();
                    i += token.Text.Length;
                    if ("(),.*=<>!;".IndexOf(token.Text[0]) < 0) throw Error(7060, $"Unexpected character '{c}'", token.Position);
                }
            }
        }

        private bool PreviousAllowsSign()
        {
            var last = tokens.Count > 1 ? tokens[tokens.Count - 2] : null;
            return last == null || last.Kind == TokenKind.Symbol || (last.Kind == TokenKind.Name && !last.Is("null"));
        }

        public static Exception Error(uint code, string message, int position) =>
            ErrorCode.ToException(code, $"{message} at position {position}.");

        public Token Peek => tokens[next];

        public Token Take() => tokens[next < tokens.Count - 1 ? next++ : next];

        public bool Accept(string keywordOrSymbol)
        {
            if (Peek.Is(keywordOrSymbol) || Peek.IsSymbol(keywordOrSymbol)) { next++; return true; }
            return false;
        }

        public void Expect(string keywordOrSymbol)
        {
            if (!Accept(keywordOrSymbol))
                throw Error(7060, $"Expected {keywordOrSymbol.ToUpperInvariant()} but found '{Peek.Text}'", Peek.Position);
        }

        public void ExpectEnd()
        {
            Accept(";");
            if (Peek.Kind != TokenKind.End)
                throw Error(7060, $"Unexpected '{Peek.Text}'", Peek.Position);
        }

        /// <summary>
        /// A dotted name; a quoted part may itself hold dots.
        /// </summary>
        public List<string> Path()
        {
            var parts = new List<string>();
            do
            {
                var t = Take();
                if (t.Kind == TokenKind.QuotedName) parts.AddRange(t.Text.Split('.'));
                else if (t.Kind == TokenKind.Name) parts.Add(t.Text);
                else throw Error(7060, $"Expected a name but found '{t.Text}'", t.Position);
            } while (Accept("."));
            return parts;
        }

        public string Name() => string.Join(".", Path());

        public Expr Value()
        {
            var t = Peek;
            if (t.Kind == TokenKind.Param) { Take(); return new Expr { Parameter = ParameterCount++, Position = t.Position }; }
            if (t.Kind == TokenKind.Number || t.Kind == TokenKind.Text || t.Is("null") || t.Is("true") || t.Is("false"))
            {
                Take();
                HasLiterals = true;
                object value = t.Kind == TokenKind.Text ? t.Text
                    : t.Is("null") ? null
                    : t.Is("true") ? true
                    : t.Is("false") ? (object)false
                    : t.Text.Contains('.') ? decimal.Parse(t.Text, CultureInfo.InvariantCulture)
                    : long.TryParse(t.Text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var l) ? l
                    : (object)decimal.Parse(t.Text, CultureInfo.InvariantCulture);
                return new Expr { IsLiteral = true, Literal = value, Position = t.Position };
            }
            return new Expr { Path = Path(), Position = t.Position };
        }

        public Condition Condition()
        {
            var left = AndCondition();
            while (Accept("or"))
                left = new Condition { Op = "OR", Left = left, Right = AndCondition() };
            return left;
        }

        private Condition AndCondition()
        {
            var left = Primary();
            while (Accept("and"))
                left = new Condition { Op = "AND", Left = left, Right = Primary() };
            return left;
        }

        private Condition Primary()
        {
            if (Accept("("))
            {
                var inner = Condition();
                Expect(")");
                return inner;
            }
            var lhs = Value();
            if (Accept("is"))
            {
                var not = Accept("not");
                Expect("null");
                return new Condition { Op = not ? "IS NOT NULL" : "IS NULL", Lhs = lhs };
            }
            var op = Take();
            if (op.Kind != TokenKind.Symbol || !new[] { "=", "<>", "!=", "<", "<=", ">", ">=" }.Contains(op.Text))
                throw Error(7060, $"Expected a comparison but found '{op.Text}'", op.Position);
            return new Condition { Op = op.Text == "!=" ? "<>" : op.Text, Lhs = lhs, Rhs = Value() };
        }
    }

    internal class Expr
    {
        public List<string> Path;
        public int Parameter = -1;
        public bool IsLiteral;
        public object Literal;
        public int Position;
        public string As;
    }

    internal class Condition
    {
        public string Op;
        public Condition Left, Right;
        public Expr Lhs, Rhs;
    }

    internal class SqlStatement
    {
        private enum Kind { Select, Insert, Update, Delete, Ddl }

        private Kind kind;
        private string text;
        private string table;
        private int tablePosition;
        private string alias;
        private bool star;
        private readonly List<Expr> projection = new List<Expr>();
        private Condition where;
        private readonly List<(Expr Key, bool Descending)> orderBy = new List<(Expr, bool)>();
        private readonly List<(string Column, Expr Value)> assignments = new List<(string, Expr)>();

        public bool HasLiterals { get; private set; }

        public static SqlStatement Parse(string query)
        {
            var cache = StaticSqlEnumeratorSchedulerFactory.Current?.GlobalCache;
            return cache == null ? ParseText(query) : cache.GetOrAdd(query, ParseText);
        }

        private static SqlStatement ParseText(string query)
        {
            if (string.IsNullOrWhiteSpace(query))
                throw SqlParser.Error(7060, "Empty statement", 1);
            var p = new SqlParser(query);
            var s = new SqlStatement { text = query };
            if (p.Peek.Is("create") || p.Peek.Is("drop") || p.Peek.Is("alter"))
            {
                s.kind = Kind.Ddl;
                return s;
            }
            // Only SELECT, INSERT, UPDATE and DELETE over a single table are read in this stub.
            // Joins, GROUP BY, aggregates and LIKE, which Starcounter's SQL accepts, fail here
            // with 7060.
            if (p.Accept("select"))
            {
                s.kind = Kind.Select;
                if (p.Accept("*")) s.star = true;
                else
                    do
                    {
                        var e = p.Value();
                        if (p.Accept("as")) e.As = p.Name();
                        s.projection.Add(e);
                    } while (p.Accept(","));
                p.Expect("from");
                s.ReadTable(p, true);
                if (p.Accept("where")) s.where = p.Condition();
                if (p.Accept("order"))
                {
                    p.Expect("by");
                    do
                    {
                        var key = p.Value();
                        var descending = p.Accept("desc");
                        if (!descending) p.Accept("asc");
                        s.orderBy.Add((key, descending));
                    } while (p.Accept(","));
                }
            }
            else if (p.Accept("insert"))
            {
                s.kind = Kind.Insert;
                p.Expect("into");
                s.ReadTable(p, false);
                p.Expect("(");
                var columns = new List<string>();
                do columns.Add(p.Name()); while (p.Accept(","));
                p.Expect(")");
                p.Expect("values");
                p.Expect("(");
                var values = new List<Expr>();
                do values.Add(p.Value()); while (p.Accept(","));
                p.Expect(")");
                if (columns.Count != values.Count)
                    throw SqlParser.Error(7060, $"{columns.Count} columns but {values.Count} values", p.Peek.Position);
                s.assignments.AddRange(columns.Zip(values));
            }
            else if (p.Accept("update"))
            {
                s.kind = Kind.Update;
                s.ReadTable(p, true);
                p.Expect("set");
                do
                {
                    var column = p.Path().Last();
                    p.Expect("=");
                    s.assignments.Add((column, p.Value()));
                } while (p.Accept(","));
                if (p.Accept("where")) s.where = p.Condition();
            }
            else if (p.Accept("delete"))
            {
                s.kind = Kind.Delete;
                p.Expect("from");
                s.ReadTable(p, true);
                if (p.Accept("where")) s.where = p.Condition();
            }
            else
                throw SqlParser.Error(7060, $"Unknown statement '{p.Peek.Text}'", p.Peek.Position);
            p.ExpectEnd();
            s.HasLiterals = p.HasLiterals;
            return s;
        }

        private void ReadTable(SqlParser p, bool withAlias)
        {
            tablePosition = p.Peek.Position;
            table = p.Name();
            if (!withAlias) return;
            if (p.Accept("as") || (p.Peek.Kind == TokenKind.Name && !new[] { "where", "order", "set" }.Any(k => p.Peek.Is(k))) || p.Peek.Kind == TokenKind.QuotedName)
                alias = p.Name();
        }

        public QueryResultRowsImpl<T> Run<T>(object[] parameters)
        {
            if (kind == Kind.Ddl)
            {
                StaticDependencies.Current.RunDDLTransaction(() =>
                {
                    var ex = SqlProcessor.SqlProcessor.ExecuteDdlQuery(text);
                    if (ex != null) throw ex;
                });
                return Empty<T>();
            }
            var typeDef = Schema.Resolve(table) ?? throw SqlParser.Error(7061, $"Unknown table '{table}'", tablePosition);
            var binding = Bindings.GetTypeBinding(typeDef.TableDef.LayoutId) ?? Bindings.GetTypeBinding(typeDef.Name)
                ?? throw SqlParser.Error(7061, $"Table '{table}' is not bound", tablePosition);
            Func<IEnumerable<IObjectProxyInternal>> rows = () => Scan(binding).Where(r => where == null || Test(where, r, parameters));
            switch (kind)
            {
                case Kind.Insert:
                    Insert(typeDef, parameters);
                    return Empty<T>();
                case Kind.Update:
                    foreach (var row in rows().ToList())
                        foreach (var (column, value) in assignments)
                            Write(typeDef, row, column, Evaluate(value, row, parameters));
                    return Empty<T>();
                case Kind.Delete:
                    foreach (var row in rows().ToList())
                        Check(ScDbMetalayer.star_crud_DeleteObject_NoHandle(Context, row.Identity, row.ThisHandle));
                    return Empty<T>();
            }
            foreach (var e in projection.Concat(orderBy.Select(o => o.Key)))
                if (e.Path != null && !IsAlias(e.Path))
                    ColumnOf(binding, e);
            Func<IEnumerable<IObjectProxyInternal>> ordered = orderBy.Count == 0 ? rows : () =>
            {
                IOrderedEnumerable<IObjectProxyInternal> sorted = null;
                foreach (var (key, descending) in orderBy)
                {
                    Func<IObjectProxyInternal, object> k = r => Normalize(Evaluate(key, r, parameters));
                    sorted = sorted == null
                        ? (descending ? rows().OrderByDescending(k, ValueComparer.Instance) : rows().OrderBy(k, ValueComparer.Instance))
                        : (descending ? sorted.ThenByDescending(k, ValueComparer.Instance) : sorted.ThenBy(k, ValueComparer.Instance));
                }
                return sorted;
            };
            if (star)
            {
                var properties = Enumerable.Range(0, binding.PropertyCount).Select(binding.GetPropertyBinding).ToArray();
                var names = properties.Select(pb => pb.Name).ToArray();
                return new QueryResultRowsImpl<T>(
                    () => ordered().Select(r => (object)new RowImpl(names, properties.Select(pb => ReadProperty(r, pb.Name)).ToArray())),
                    properties.Select(pb => new KeyValuePair<string, Type>(pb.Name, ClrTypeOf(pb))).ToList(), binding, null, null);
            }
            var columns = projection.Select(e => new KeyValuePair<string, Type>(e.As ?? ColumnName(e), ProjectedType(binding, e))).ToList();
            if (projection.Count == 1)
            {
                var e = projection[0];
                var single = e.Path != null && !IsAlias(e.Path) ? ColumnOf(binding, e) : null;
                return new QueryResultRowsImpl<T>(() => ordered().Select(r => Evaluate(e, r, parameters)), columns,
                    e.Path != null && IsAlias(e.Path) ? binding : null, single?.TypeCode, single);
            }
            var columnNames = columns.Select(c => c.Key).ToArray();
            return new QueryResultRowsImpl<T>(
                () => ordered().Select(r => (object)new RowImpl(columnNames, projection.Select(e => Evaluate(e, r, parameters)).ToArray())),
                columns, null, null, null);
        }

        private static QueryResultRowsImpl<T> Empty<T>() =>
            new QueryResultRowsImpl<T>(Enumerable.Empty<object>, new KeyValuePair<string, Type>[0], null, null, null);

        private static MetalayerContext Context => StaticDependencies.Current.ThreadData.Context;

        [DllImport("sccoredb", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint star_scan_layout(ulong context, ushort layout, int includeDerived, out IntPtr records, out uint count);

        /// <summary>
        /// The rows of the table and its derived tables, each as a proxy of its own type.
        /// </summary>
        private static IEnumerable<IObjectProxyInternal> Scan(TypeBinding binding)
        {
            Check(star_scan_layout(StaticDependencies.Current.ThreadData.ContextHandle, binding.LayoutId, 1, out var records, out var count));
            var handles = new StarRecordHandle[count];
            for (int i = 0; i < count; i++)
                handles[i] = Marshal.PtrToStructure<StarRecordHandle>(records + i * Marshal.SizeOf<StarRecordHandle>());
            foreach (var h in handles)
                yield return (Bindings.GetTypeBinding((int)(h.opt & 0xFFFF)) ?? binding).CreateProxy(h.opt, h.id);
        }

        private bool IsAlias(List<string> path) =>
            path.Count == 1 && (string.Equals(path[0], alias, StringComparison.OrdinalIgnoreCase) || (alias == null && string.Equals(path[0], table, StringComparison.OrdinalIgnoreCase)));

        private IEnumerable<string> PropertyPath(List<string> path) =>
            path.Count > 1 && string.Equals(path[0], alias ?? table, StringComparison.OrdinalIgnoreCase) ? path.Skip(1) : path;

        private string ColumnName(Expr e) =>
            e.Path != null ? e.Path.Last() : e.Parameter >= 0 ? "?" : Convert.ToString(e.Literal, CultureInfo.InvariantCulture);

        /// <summary>
        /// The binding of the last property of a path, checked against the bound types.
        /// </summary>
        private PropertyBinding ColumnOf(TypeBinding binding, Expr e)
        {
            PropertyBinding pb = null;
            ITypeBinding current = binding;
            foreach (var name in PropertyPath(e.Path))
            {
                if (current == null)
                    throw SqlParser.Error(7061, $"'{name}' follows a value that is not an object", e.Position);
                pb = (current as TypeBinding)?.GetPropertyBinding(name)
                    ?? throw SqlParser.Error(7061, $"Unknown column '{name}' in {current.Name}", e.Position);
                current = pb.TypeCode == DbTypeCode.Object ? pb.TypeBinding : null;
            }
            return pb;
        }

        private Type ProjectedType(TypeBinding binding, Expr e)
        {
            if (e.Path == null) return e.Literal?.GetType() ?? typeof(object);
            if (IsAlias(e.Path)) return binding.TypeDef?.TypeLoader.Load() ?? typeof(object);
            return ClrTypeOf(ColumnOf(binding, e));
        }

        private static Type ClrTypeOf(PropertyBinding pb) =>
            pb.TypeCode == DbTypeCode.Object ? (pb.TypeBinding as TypeBinding)?.TypeDef?.TypeLoader.Load() ?? typeof(object) : BindingHelper.ClrType(pb.TypeCode);

        private static object ReadProperty(IObjectViewInternal row, string name)
        {
            var pb = (row.TypeBinding as TypeBinding)?.GetPropertyBinding(name);
            return pb?.GetValue(((IObjectSurrogate)row).RealObject);
        }

        private object Evaluate(Expr e, IObjectProxyInternal row, object[] parameters)
        {
            if (e.IsLiteral) return e.Literal;
            if (e.Parameter >= 0)
            {
                if (e.Parameter >= parameters.Length)
                    throw SqlParser.Error(7060, $"No value for parameter {e.Parameter + 1}", e.Position);
                return parameters[e.Parameter];
            }
            if (IsAlias(e.Path)) return row;
            object value = row;
            foreach (var name in PropertyPath(e.Path))
            {
                if (value == null) return null;
                if (!(value is IObjectViewInternal view) || (view.TypeBinding as TypeBinding)?.GetPropertyBinding(name) == null)
                    throw SqlParser.Error(7061, $"Unknown column '{name}'", e.Position);
                value = ReadProperty(view, name);
            }
            return value;
        }

        private bool Test(Condition c, IObjectProxyInternal row, object[] parameters)
        {
            switch (c.Op)
            {
                case "AND": return Test(c.Left, row, parameters) && Test(c.Right, row, parameters);
                case "OR": return Test(c.Left, row, parameters) || Test(c.Right, row, parameters);
                case "IS NULL": return Evaluate(c.Lhs, row, parameters) == null;
                case "IS NOT NULL": return Evaluate(c.Lhs, row, parameters) != null;
            }
            var a = Normalize(Evaluate(c.Lhs, row, parameters));
            var b = Normalize(Evaluate(c.Rhs, row, parameters));
            if (a == null || b == null) return false;
            var r = ValueComparer.CompareValues(a, b);
            if (r == null) return c.Op == "<>";
            switch (c.Op)
            {
                case "=": return r == 0;
                case "<>": return r != 0;
                case "<": return r < 0;
                case "<=": return r <= 0;
                case ">": return r > 0;
                default: return r >= 0;
            }
        }

        internal readonly struct ObjectId
        {
            public readonly ulong Oid;
            public ObjectId(ulong oid) { Oid = oid; }
        }

        /// <summary>
        /// Values in comparable form: objects by id, numbers as decimal or double.
        /// </summary>
        private static object Normalize(object v)
        {
            switch (v)
            {
                case null: return null;
                case IObjectViewInternal o: return new ObjectId(o.Identity);
                case IDbProxy p: return new ObjectId(p.GetOid());
                case BinaryImpl b: return b.Value;
                case Enum e: return Convert.ToDecimal(e, CultureInfo.InvariantCulture);
                case float f: return (double)f;
                case double d: return d;
                case string or bool or DateTime or Binary: return v;
                case char ch: return (decimal)ch;
                case IConvertible c: return c.ToDecimal(CultureInfo.InvariantCulture);
                default: return v;
            }
        }

        private class ValueComparer : IComparer<object>
        {
            public static readonly ValueComparer Instance = new ValueComparer();

            public int Compare(object a, object b) =>
                a == null ? (b == null ? 0 : -1) : b == null ? 1 : CompareValues(a, b) ?? string.CompareOrdinal(a.GetType().Name, b.GetType().Name);

            public static int? CompareValues(object a, object b)
            {
                switch (a)
                {
                    case decimal x when b is decimal y: return x.CompareTo(y);
                    case decimal x when b is double y: return ((double)x).CompareTo(y);
                    case double x when b is decimal y: return x.CompareTo((double)y);
                    case double x when b is double y: return x.CompareTo(y);
                    case string x when b is string y: return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
                    case bool x when b is bool y: return x.CompareTo(y);
                    case DateTime x when b is DateTime y: return x.ToUniversalTime().CompareTo(y.ToUniversalTime());
                    case ObjectId x when b is ObjectId y: return x.Oid.CompareTo(y.Oid);
                    case Binary x when b is Binary y: return x == y ? 0 : x.ToArray().AsSpan().SequenceCompareTo(y.ToArray());
                    default: return null;
                }
            }
        }

        private void Insert(TypeDef typeDef, object[] parameters)
        {
            var ctx = Context;
            Check(ScDbMetalayer.star_crud_GetCreateHandle(ctx, typeDef.Name, out var createHandle));
            Check(ScDbMetalayer.star_crud_CreateObject(ctx, createHandle, out var oid, out var dbRef));
            foreach (var (column, value) in assignments)
                WriteColumn(typeDef, oid, dbRef, column, Evaluate(value, null, parameters));
        }

        private void Write(TypeDef typeDef, IObjectProxyInternal row, string column, object value) =>
            WriteColumn(typeDef, row.Identity, row.ThisHandle, column, value);

        private void WriteColumn(TypeDef typeDef, ulong oid, ulong dbRef, string column, object value)
        {
            var property = typeDef.PropertyDefs.FirstOrDefault(p => string.Equals(p.ColumnName ?? p.Name, column, StringComparison.OrdinalIgnoreCase))
                ?? throw SqlParser.Error(7061, $"Unknown column '{column}' in {typeDef.Name}", tablePosition);
            var ctx = Context;
            Check(ScDbMetalayer.star_crud_GetPropertyHandle(ctx, typeDef.Name, property.ColumnName ?? property.Name, out var h));
            if (value == null)
            {
                Check(ScDbMetalayer.star_crud_WriteDefault(ctx, h, oid, dbRef));
                return;
            }
            var inv = CultureInfo.InvariantCulture;
            switch (property.Type)
            {
                case DbTypeCode.String:
                    Check(ScDbMetalayer.star_crud_WriteString(ctx, h, oid, dbRef, Convert.ToString(value, inv)));
                    break;
                case DbTypeCode.Binary:
                    var bytes = value is Binary b ? b.ToArray() : value is BinaryImpl bi ? bi.Value?.ToArray() : (byte[])value;
                    var pinned = GCHandle.Alloc(bytes.Length == 0 ? new byte[1] : bytes, GCHandleType.Pinned);
                    try { Check(ScDbMetalayer.star_crud_WriteBinary(ctx, h, oid, dbRef, new StarValue { size = (ulong)bytes.Length, data = pinned.AddrOfPinnedObject() })); }
                    finally { pinned.Free(); }
                    break;
                case DbTypeCode.Boolean:
                    Check(ScDbMetalayer.star_crud_WriteBool(ctx, h, oid, dbRef, Convert.ToBoolean(value, inv) ? 1UL : 0UL));
                    break;
                case DbTypeCode.Decimal:
                    Check(ScDbMetalayer.star_crud_WriteDecimal(ctx, h, oid, dbRef, (long)decimal.Round(Convert.ToDecimal(value, inv) * 1000000m)));
                    break;
                case DbTypeCode.Single:
                    Check(ScDbMetalayer.star_crud_WriteFloat(ctx, h, oid, dbRef, Convert.ToSingle(value, inv)));
                    break;
                case DbTypeCode.Double:
                    Check(ScDbMetalayer.star_crud_WriteDouble(ctx, h, oid, dbRef, Convert.ToDouble(value, inv)));
                    break;
                case DbTypeCode.DateTime:
                    var time = value is DateTime t ? t : DateTime.Parse(Convert.ToString(value, inv), inv, DateTimeStyles.AssumeUniversal);
                    Check(ScDbMetalayer.star_crud_WriteULong(ctx, h, oid, dbRef, (ulong)time.ToUniversalTime().Ticks));
                    break;
                case DbTypeCode.Object:
                    var target = value is IObjectViewInternal o ? o.Identity : value is IDbProxy p ? p.GetOid() : Convert.ToUInt64(value, inv);
                    Check(ScDbMetalayer.star_crud_Lookup(ctx, target, out var targetRef, out _));
                    Check(ScDbMetalayer.star_crud_WriteRef(ctx, h, oid, dbRef, target, targetRef));
                    break;
                case DbTypeCode.Int64: case DbTypeCode.Int32: case DbTypeCode.Int16: case DbTypeCode.SByte:
                    Check(ScDbMetalayer.star_crud_WriteLong(ctx, h, oid, dbRef, Convert.ToInt64(value, inv)));
                    break;
                default:
                    Check(ScDbMetalayer.star_crud_WriteULong(ctx, h, oid, dbRef, Convert.ToUInt64(value, inv)));
                    break;
            }
        }

        internal static void Check(uint code) => TableDef.Check(code);
    }
}
