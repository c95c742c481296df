// Stand-in for the Xbim toolkit (see Common.cs): STEP (ISO 10303-21) files. Each entity class names
// its attributes in the schema's order ([Step], supertype first); what no property holds, and every
// entity of a type the stand-in has no class for, is kept as read and written back unchanged.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Xbim.Common.Step21;

namespace Xbim.Common {
    internal static class StepFile {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly Type[] Types = typeof(StepFile).Assembly.GetTypes();
        static readonly ConcurrentDictionary<Type, (string Name, PropertyInfo Property)[]> slotCache = new ConcurrentDictionary<Type, (string, PropertyInfo)[]>();

        /// <summary>The STEP attributes of an entity type, supertype first, each with the property that holds it.</summary>
        public static (string Name, PropertyInfo Property)[] Slots(Type t) => slotCache.GetOrAdd(t, type => {
            var chain = new List<Type>();
            for (Type c = type; c != null && c != typeof(PersistEntity); c = c.BaseType) chain.Insert(0, c);
            return chain.SelectMany(c => c.GetCustomAttribute<StepAttribute>(false)?.Names ?? new string[0])
                .Select(name => (name, Holder(type, name))).ToArray();
        });

        static PropertyInfo Holder(Type type, string name) {
            for (Type c = type; c != null; c = c.BaseType) {
                PropertyInfo p = c.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && (IsList(p.PropertyType) || p.CanWrite && p.SetMethod.IsPublic)) return p;
            }
            return null;
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IItemSet<>);

        static Type EntityType(string name, XbimSchemaVersion schema) {
            string ns = schema == XbimSchemaVersion.Ifc2X3 ? "Xbim.Ifc2x3" : "Xbim.Ifc4";
            var candidates = Types.Where(t => t.IsSubclassOf(typeof(PersistEntity)) && !t.IsAbstract && t.Name.ToUpperInvariant() == name).ToList();
            return candidates.FirstOrDefault(t => t.Namespace.StartsWith(ns)) ?? candidates.FirstOrDefault(t => t.Namespace.StartsWith("Xbim.Ifc4"));
        }

        // ------------------------------------------------------------------ writing
        public static string Write(IEntityCollection entities, XbimSchemaVersion schema, string app, string name) {
            var sb = new StringBuilder();
            sb.AppendLine("ISO-10303-21;").AppendLine("HEADER;");
            // Every file gets the same fixed CoordinationView description and a FILE_NAME with
            // empty author and organisation, filling in only the name, time stamp and creating
            // application; real Xbim writes the header kept with the model.
            sb.AppendLine("FILE_DESCRIPTION(('ViewDefinition [CoordinationView]'),'2;1');");
            sb.AppendLine($"FILE_NAME({Str(name)},{Str(DateTime.Now.ToString("s", Inv))},(''),(''),'',{Str(app)},'');");
            sb.AppendLine($"FILE_SCHEMA(('{(schema == XbimSchemaVersion.Ifc2X3 ? "IFC2X3" : "IFC4")}'));").AppendLine("ENDSEC;").AppendLine("DATA;");
            foreach (PersistEntity e in entities.Cast<PersistEntity>())
                sb.AppendLine($"#{e.EntityLabel}={e.ExpressType.ExpressName}({string.Join(",", Attributes(e))});");
            sb.AppendLine("ENDSEC;").AppendLine("END-ISO-10303-21;");
            return sb.ToString();
        }

        static IEnumerable<string> Attributes(PersistEntity e) {
            if (e is RawEntity raw) return raw.Args.Select(Raw);
            return Slots(e.GetType()).Select((slot, i) =>
                slot.Name == "*" ? "*"
                : e.Unread != null && e.Unread.TryGetValue(i, out object kept) ? Raw(kept)
                : slot.Property == null ? "$"
                : Value(slot.Property.GetValue(e), slot.Property.PropertyType.IsInterface));
        }

        static string Str(string s) => "'" + (s ?? "").Replace("'", "''") + "'";

        static string Value(object v, bool typed) {
            switch (v) {
                case null: return "$";
                case PersistEntity e: return "#" + e.EntityLabel;
                case string s: return Str(s);
                case bool b: return b ? ".T." : ".F.";
                case Enum en: return "." + en + ".";
                case double d: return d.ToString("0.0##############", Inv);
                case IExpressValueType x: {
                    string inner = Value(x.Value, false);
                    return typed ? x.GetType().Name.ToUpperInvariant() + "(" + inner + ")" : inner;
                }
                case IEnumerable list: {
                    // Items of a select (an interface) say their type; plain measures do not.
                    bool typedItems = list.GetType().IsGenericType && list.GetType().GetGenericArguments()[0].IsInterface;
                    return "(" + string.Join(",", list.Cast<object>().Select(o => Value(o, typedItems))) + ")";
                }
                default: return System.Convert.ToString(v, Inv);
            }
        }

        /// <summary>A value kept as read.</summary>
        static string Raw(object v) {
            switch (v) {
                case null: return "$";
                case Star _: return "*";
                case PersistEntity e: return "#" + e.EntityLabel;
                case string s: return Str(s);
                case Token t: return t.Text;
                case EnumValue en: return "." + en.Name + ".";
                case Typed t: return t.Name + "(" + Raw(t.Value) + ")";
                case List<object> list: return "(" + string.Join(",", list.Select(Raw)) + ")";
                default: return System.Convert.ToString(v, Inv);
            }
        }

        // ------------------------------------------------------------------ reading
        public static XbimSchemaVersion ReadSchema(string text) => text.Contains("'IFC2X3'") ? XbimSchemaVersion.Ifc2X3 : XbimSchemaVersion.Ifc4;

        public static string ReadCreatingApplication(string text) {
            Match m = Regex.Match(text, @"FILE_NAME\s*\((.*?)\);", RegexOptions.Singleline);
            if (!m.Success) return "";
            var args = new Parser(m.Groups[1].Value).List(false);
            return args.Count > 5 ? args[5] as string ?? "" : "";
        }

        public static void Read(string text, EntityCollection into) {
            XbimSchemaVersion schema = ReadSchema(text);
            var pending = new List<(PersistEntity entity, List<object> args)>();
            foreach (Match m in Regex.Matches(text, @"#(\d+)\s*=\s*([A-Z0-9_]+)\s*\((.*?)\)\s*;\s*(?=#\d+\s*=|ENDSEC)", RegexOptions.Singleline)) {
                Type t = EntityType(m.Groups[2].Value, schema);
                var e = t == null ? new RawEntity { Name = m.Groups[2].Value } : (PersistEntity)Activator.CreateInstance(t, true);
                into.Add(e, int.Parse(m.Groups[1].Value, Inv));
                pending.Add((e, new Parser(m.Groups[3].Value).List(false)));
            }
            foreach (var (entity, args) in pending) {
                var values = args.Select(a => Resolve(a, into)).ToList();
                if (entity is RawEntity raw) { raw.Args = values; continue; }
                var slots = Slots(entity.GetType());
                for (int i = 0; i < values.Count; i++) {
                    PropertyInfo p = i < slots.Length ? slots[i].Property : null;
                    if (values[i] == null || values[i] is Star) continue;
                    if (p != null && Assign(entity, p, values[i])) continue;
                    (entity.Unread ??= new Dictionary<int, object>())[i] = values[i];
                }
            }
        }

        /// <summary>References become the entities they name.</summary>
        static object Resolve(object raw, EntityCollection entities) {
            switch (raw) {
                case Ref r: return entities[r.Label];
                case List<object> list: return list.Select(o => Resolve(o, entities)).ToList();
                case Typed t: return new Typed { Name = t.Name, Value = Resolve(t.Value, entities) };
                default: return raw;
            }
        }

        static bool Assign(PersistEntity entity, PropertyInfo p, object raw) {
            if (IsList(p.PropertyType)) {
                Type item = p.PropertyType.GetGenericArguments()[0];
                if (!(raw is List<object> items)) return false;
                var converted = new List<object>();
                foreach (object a in items) {
                    if (!TryConvert(a, item, out object v)) return false;
                    converted.Add(v);
                }
                var list = (IList)p.GetValue(entity);
                foreach (object v in converted) list.Add(v);
                return true;
            }
            if (!TryConvert(raw, p.PropertyType, out object value)) return false;
            p.SetValue(entity, value);
            return true;
        }

        static bool TryConvert(object raw, Type type, out object value) {
            value = null;
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            switch (raw) {
                case PersistEntity e:
                    value = e;
                    return target.IsInstanceOfType(e);
                case Typed typed: {
                    Type valueType = Types.FirstOrDefault(t => t.IsValueType && typeof(IExpressValueType).IsAssignableFrom(t) && t.Name.ToUpperInvariant() == typed.Name && target.IsAssignableFrom(t));
                    return valueType != null && TryConvert(typed.Value, valueType, out value);
                }
                case EnumValue en: {
                    if (target == typeof(bool)) { value = en.Name == "T"; return true; }
                    if (target.IsEnum) {
                        bool ok = Enum.TryParse(target, en.Name, out object parsed);
                        value = parsed;
                        return ok;
                    }
                    ConstructorInfo bc = target.GetConstructor(new[] { typeof(bool) });
                    value = bc?.Invoke(new object[] { en.Name == "T" });
                    return bc != null;
                }
                case string s: {
                    if (target == typeof(string)) { value = s; return true; }
                    ConstructorInfo c = target.GetConstructor(new[] { typeof(string) });
                    value = c?.Invoke(new object[] { s });
                    return c != null;
                }
                case Token t: {
                    if (target == typeof(double)) { value = System.Convert.ToDouble(t.Text, Inv); return true; }
                    if (target == typeof(long)) { value = (long)System.Convert.ToDouble(t.Text, Inv); return true; }
                    if (target == typeof(int)) { value = (int)System.Convert.ToDouble(t.Text, Inv); return true; }
                    foreach (Type inner in new[] { typeof(double), typeof(long) }) {
                        ConstructorInfo c = target.GetConstructor(new[] { inner });
                        if (c != null && TryConvert(t, inner, out object v)) { value = c.Invoke(new[] { v }); return true; }
                    }
                    return false;
                }
                default: return false;
            }
        }

        class Ref { public int Label; }
        internal sealed class Star { }
        /// <summary>A number, as written.</summary>
        internal sealed class Token { public string Text; }
        internal sealed class EnumValue { public string Name; }
        internal sealed class Typed { public string Name; public object Value; }

        class Parser {
            readonly string s;
            int i;

            public Parser(string text) { s = text; }

            void Skip() { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

            public List<object> List(bool bracketed) {
                var items = new List<object>();
                if (bracketed) i++;
                Skip();
                if (i < s.Length && s[i] == ')') { i++; return items; }
                while (i < s.Length) {
                    items.Add(Item());
                    Skip();
                    if (i >= s.Length) break;
                    char c = s[i++];
                    if (c == ')') break;
                }
                return items;
            }

            object Item() {
                Skip();
                char c = s[i];
                if (c == '$') { i++; return null; }
                if (c == '*') { i++; return new Star(); }
                if (c == '(') return List(true);
                if (c == '#') { int st = ++i; while (i < s.Length && char.IsDigit(s[i])) i++; return new Ref { Label = int.Parse(s.Substring(st, i - st), Inv) }; }
                if (c == '.') { int st = ++i; i = s.IndexOf('.', i); return new EnumValue { Name = s.Substring(st, i++ - st) }; }
                if (c == '\'') {
                    var sb = new StringBuilder();
                    for (i++; i < s.Length; i++) {
                        if (s[i] == '\'' && i + 1 < s.Length && s[i + 1] == '\'') { sb.Append('\''); i++; }
                        else if (s[i] == '\'') { i++; break; }
                        else sb.Append(s[i]);
                    }
                    return sb.ToString();
                }
                int start = i;
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || "_.+-".IndexOf(s[i]) >= 0)) i++;
                string word = s.Substring(start, i - start);
                Skip();
                if (i < s.Length && s[i] == '(') {
                    var inner = List(true);
                    return new Typed { Name = word, Value = inner.FirstOrDefault() };
                }
                return new Token { Text = word };
            }
        }

        // ------------------------------------------------------------------ copying
        /// <summary>
        /// Copies the entity and all it refers to, once each. With onlyCopied, the entities in its
        /// lists that are not copied yet are left out (a relation copied for some of its objects).
        /// </summary>
        public static PersistEntity Copy(PersistEntity source, EntityCollection into, XbimInstanceHandleMap map, bool keepLabels, bool onlyCopied = false) {
            if (map.TryGetValue(source, out IPersistEntity done)) return (PersistEntity)done;
            var copy = source is RawEntity r ? new RawEntity { Name = r.Name } : (PersistEntity)Activator.CreateInstance(source.GetType(), true);
            into.Add(copy, keepLabels && into[source.EntityLabel] == null ? source.EntityLabel : into.NextLabel);
            map[source] = copy;
            object Of(object v) => CopyValue(v, into, map, keepLabels);
            if (source is RawEntity raw) {
                ((RawEntity)copy).Args = raw.Args.Select(Of).ToList();
                return copy;
            }
            foreach (var (_, p) in Slots(source.GetType())) {
                if (p == null) continue;
                object v = p.GetValue(source);
                if (IsList(p.PropertyType)) {
                    var list = (IList)p.GetValue(copy);
                    foreach (object o in (IEnumerable)v)
                        if (!(onlyCopied && o is PersistEntity pe && !map.ContainsKey(pe))) list.Add(Of(o));
                } else p.SetValue(copy, Of(v));
            }
            if (source.Unread != null) copy.Unread = source.Unread.ToDictionary(kv => kv.Key, kv => Of(kv.Value));
            return copy;
        }

        static object CopyValue(object v, EntityCollection into, XbimInstanceHandleMap map, bool keepLabels) {
            switch (v) {
                case PersistEntity e: return Copy(e, into, map, keepLabels);
                case List<object> list: return list.Select(o => CopyValue(o, into, map, keepLabels)).ToList();
                case Typed t: return new Typed { Name = t.Name, Value = CopyValue(t.Value, into, map, keepLabels) };
                default: return v;
            }
        }
    }
}
