// Stand-in for the Xbim toolkit (see Common.cs): STEP (ISO 10303-21) lines of the entity types that
// the stand-in knows. Each entity's attributes are its settable properties, base class first.
using System;
using System.Collections;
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

        static IEnumerable<PropertyInfo> Attributes(Type t) {
            var chain = new List<Type>();
            for (Type c = t; c != null && c != typeof(PersistEntity); c = c.BaseType) chain.Insert(0, c);
            return chain.SelectMany(c => c.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                .Where(p => p.GetIndexParameters().Length == 0 && (p.CanWrite && p.SetMethod.IsPublic || IsList(p.PropertyType)));
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IItemSet<>);

        static Type EntityType(string name, XbimSchemaVersion schema) {
            string ns = schema == XbimSchemaVersion.Ifc2X3 ? "Xbim.Ifc2x3" : "Xbim.Ifc4";
            var candidates = typeof(StepFile).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(PersistEntity)) && !t.IsAbstract && t.Name.ToUpperInvariant() == name).ToList();
            return candidates.FirstOrDefault(t => t.Namespace.StartsWith(ns)) ?? candidates.FirstOrDefault(t => t.Namespace.StartsWith("Xbim.Ifc4"));
        }

        // ------------------------------------------------------------------ writing
        public static string Write(IEntityCollection entities, XbimSchemaVersion schema, string app, string name) {
            var sb = new StringBuilder();
            sb.AppendLine("ISO-10303-21;").AppendLine("HEADER;");
            sb.AppendLine("FILE_DESCRIPTION(('ViewDefinition [CoordinationView]'),'2;1');");
            sb.AppendLine($"FILE_NAME({Str(name)},{Str(DateTime.Now.ToString("s", Inv))},(''),(''),'',{Str(app)},'');");
            sb.AppendLine($"FILE_SCHEMA(('{(schema == XbimSchemaVersion.Ifc2X3 ? "IFC2X3" : "IFC4")}'));").AppendLine("ENDSEC;").AppendLine("DATA;");
            foreach (PersistEntity e in entities.Cast<PersistEntity>())
                sb.AppendLine($"#{e.EntityLabel}={e.ExpressType.ExpressName}({string.Join(",", Attributes(e.GetType()).Select(p => Value(p.GetValue(e), false)))});");
            sb.AppendLine("ENDSEC;").AppendLine("END-ISO-10303-21;");
            return sb.ToString();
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
                if (t == null) continue;
                var e = (PersistEntity)Activator.CreateInstance(t, true);
                into.Add(e, int.Parse(m.Groups[1].Value, Inv));
                pending.Add((e, new Parser(m.Groups[3].Value).List(false)));
            }
            foreach (var (entity, args) in pending) {
                var attrs = Attributes(entity.GetType()).ToList();
                for (int i = 0; i < attrs.Count && i < args.Count; i++) {
                    PropertyInfo p = attrs[i];
                    if (IsList(p.PropertyType)) {
                        var list = (IList)p.GetValue(entity);
                        Type item = p.PropertyType.GetGenericArguments()[0];
                        foreach (object a in args[i] as List<object> ?? new List<object>()) list.Add(Convert(a, item, into));
                    } else p.SetValue(entity, Convert(args[i], p.PropertyType, into));
                }
            }
        }

        static object Convert(object raw, Type type, EntityCollection entities) {
            if (raw == null) return null;
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (raw is Ref r) return entities[r.Label];
            if (raw is Typed typed) {
                Type valueType = typeof(StepFile).Assembly.GetTypes().FirstOrDefault(t => t.IsValueType && typeof(IExpressValueType).IsAssignableFrom(t) && t.Name.ToUpperInvariant() == typed.Name && target.IsAssignableFrom(t));
                return valueType == null ? null : Convert(typed.Value, valueType, entities);
            }
            if (raw is EnumValue en) {
                if (target == typeof(bool)) return en.Name == "T";
                if (target.IsEnum) return Enum.Parse(target, en.Name);
                ConstructorInfo bc = target.GetConstructor(new[] { typeof(bool) });
                return bc?.Invoke(new object[] { en.Name == "T" });
            }
            if (target == typeof(string)) return raw.ToString();
            if (target == typeof(double)) return System.Convert.ToDouble(raw, Inv);
            if (target == typeof(long)) return System.Convert.ToInt64(raw, Inv);
            if (target == typeof(int)) return System.Convert.ToInt32(raw, Inv);
            foreach (Type inner in new[] { typeof(string), typeof(double), typeof(long), typeof(bool) }) {
                ConstructorInfo c = target.GetConstructor(new[] { inner });
                if (c != null) return c.Invoke(new[] { Convert(raw, inner, entities) });
            }
            return null;
        }

        class Ref { public int Label; }
        class EnumValue { public string Name; }
        class Typed { public string Name; public object Value; }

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
                if (c == '$' || c == '*') { i++; return null; }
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
                return word;
            }
        }

        // ------------------------------------------------------------------ copying
        public static PersistEntity Copy(PersistEntity source, EntityCollection into, XbimInstanceHandleMap map, bool keepLabels) {
            if (map.TryGetValue(source, out IPersistEntity done)) return (PersistEntity)done;
            var copy = (PersistEntity)Activator.CreateInstance(source.GetType(), true);
            into.Add(copy, keepLabels && into[source.EntityLabel] == null ? source.EntityLabel : into.NextLabel);
            map[source] = copy;
            foreach (PropertyInfo p in Attributes(source.GetType())) {
                object v = p.GetValue(source);
                if (IsList(p.PropertyType)) {
                    var list = (IList)p.GetValue(copy);
                    foreach (object o in (IEnumerable)v) list.Add(o is PersistEntity pe ? Copy(pe, into, map, keepLabels) : o);
                } else p.SetValue(copy, v is PersistEntity pe ? Copy(pe, into, map, keepLabels) : v);
            }
            return copy;
        }
    }
}
