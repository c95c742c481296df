// Replacement for the netDxf library, which no registry here serves: the members that this
// project calls, written for it. Writes an ASCII DXF (AutoCAD 2000 layout: LAYER and APPID tables,
// LINE, CIRCLE, LWPOLYLINE and 3D POLYLINE entities with their XDATA) and reads those back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using netDxf.Collections;
using netDxf.Entities;
using netDxf.Tables;

namespace netDxf {
    public class DxfDocument {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        int nextHandle = 0x100;

        public DrawingEntities Entities { get; }

        public DxfDocument() {
            Entities = new DrawingEntities(this);
        }

        internal string NextHandle() {
            return (nextHandle++).ToString("X");
        }

        /// <summary>
        /// Only drawing entities are searched, while real netDxf also finds layers, table entries
        /// and other objects by handle.
        /// </summary>
        public DxfObject GetObjectByHandle(string objectHandle) {
            return Entities.All.FirstOrDefault(e => e.Handle == objectHandle);
        }

        // ------------------------------------------------------------------ writing
        public bool Save(string file) {
            var w = new List<string>();
            void P(int code, object value) {
                w.Add(code.ToString(Inv));
                w.Add(Convert.ToString(value, Inv));
            }
            List<EntityObject> entities = Entities.All.ToList();
            var layers = entities.Select(e => e.Layer.Name).Prepend("0").Distinct().ToList();
            var apps = entities.SelectMany(e => e.XData.Keys).Prepend("ACAD").Distinct().ToList();

            P(0, "SECTION"); P(2, "HEADER");
            P(9, "$ACADVER"); P(1, "AC1015");
            P(9, "$HANDSEED"); P(5, (nextHandle + 0x10000).ToString("X"));
            P(0, "ENDSEC");
            P(0, "SECTION"); P(2, "TABLES");
            P(0, "TABLE"); P(2, "LAYER"); P(5, NextHandle()); P(100, "AcDbSymbolTable"); P(70, layers.Count);
            foreach (string l in layers) { P(0, "LAYER"); P(5, NextHandle()); P(100, "AcDbSymbolTableRecord"); P(100, "AcDbLayerTableRecord"); P(2, l); P(70, 0); P(62, 7); P(6, "CONTINUOUS"); }
            P(0, "ENDTAB");
            P(0, "TABLE"); P(2, "APPID"); P(5, NextHandle()); P(100, "AcDbSymbolTable"); P(70, apps.Count);
            foreach (string a in apps) { P(0, "APPID"); P(5, NextHandle()); P(100, "AcDbSymbolTableRecord"); P(100, "AcDbRegAppTableRecord"); P(2, a); P(70, 0); }
            P(0, "ENDTAB");
            P(0, "ENDSEC");
            P(0, "SECTION"); P(2, "ENTITIES");
            foreach (EntityObject e in entities) {
                void Head(string type, string sub) {
                    P(0, type); P(5, e.Handle); P(100, "AcDbEntity"); P(8, e.Layer.Name); P(100, sub);
                }
                void Point(int code, Vector3 v) { P(code, v.X); P(code + 10, v.Y); P(code + 20, v.Z); }
                switch (e) {
                    case Line l:
                        Head("LINE", "AcDbLine"); Point(10, l.StartPoint); Point(11, l.EndPoint);
                        break;
                    case Circle c:
                        Head("CIRCLE", "AcDbCircle"); Point(10, c.Center); P(40, c.Radius);
                        break;
                    case Polyline2D p:
                        Head("LWPOLYLINE", "AcDbPolyline"); P(90, p.Vertexes.Count); P(70, p.IsClosed ? 1 : 0);
                        foreach (Polyline2DVertex v in p.Vertexes) { P(10, v.Position.X); P(20, v.Position.Y); if (v.Bulge != 0) P(42, v.Bulge); }
                        break;
                    case Polyline3D p:
                        Head("POLYLINE", "AcDb3dPolyline"); P(66, 1); Point(10, new Vector3()); P(70, 8);
                        break;
                }
                foreach (XData x in e.XData.Values) {
                    P(1001, x.ApplicationRegistry.Name);
                    foreach (XDataRecord r in x.XDataRecord) P(r.Code, r.Value);
                }
                if (e is Polyline3D p3) {
                    foreach (Vector3 v in p3.Vertexes) {
                        P(0, "VERTEX"); P(5, NextHandle()); P(100, "AcDbEntity"); P(8, e.Layer.Name);
                        P(100, "AcDbVertex"); P(100, "AcDb3dPolylineVertex"); Point(10, v); P(70, 32);
                    }
                    P(0, "SEQEND"); P(5, NextHandle()); P(100, "AcDbEntity"); P(8, e.Layer.Name);
                }
            }
            P(0, "ENDSEC");
            P(0, "EOF");
            try {
                File.WriteAllLines(file, w);
                return true;
            } catch (IOException) {
                return false;
            } catch (UnauthorizedAccessException) {
                return false;
            }
        }

        // ------------------------------------------------------------------ reading
        /// <summary>Reads the entities, with their layers, handles and XDATA, of an ASCII DXF.</summary>
        public static DxfDocument Load(string file) {
            // Only ASCII files and only their ENTITIES section are read, and other entity types
            // are skipped, while real netDxf also reads binary DXF, tables, blocks and objects.
            string[] lines = File.ReadAllLines(file);
            var pairs = new List<(int code, string value)>();
            for (int i = 0; i + 1 < lines.Length; i += 2) pairs.Add((int.Parse(lines[i].Trim(), Inv), lines[i + 1].Trim()));

            var doc = new DxfDocument();
            var layers = new Dictionary<string, Layer>();
            int start = pairs.FindIndex(p => p.code == 2 && p.value == "ENTITIES");
            Polyline3D open3d = null;
            for (int i = start + 1; i >= 1 && i < pairs.Count && !(pairs[i].code == 0 && pairs[i].value == "ENDSEC");) {
                string type = pairs[i].value;
                int end = i + 1;
                while (end < pairs.Count && pairs[end].code != 0) end++;
                List<(int code, string value)> group = pairs.GetRange(i + 1, end - i - 1);
                i = end;
                double D(int code, int nth = 0) => group.Where(p => p.code == code).Select(p => double.Parse(p.value, Inv)).ElementAtOrDefault(nth);
                Vector3 V(int code) => new Vector3(D(code), D(code + 10), D(code + 20));

                EntityObject e;
                switch (type) {
                    case "LINE": e = new Line(V(10), V(11)); break;
                    case "CIRCLE": e = new Circle { Center = V(10), Radius = D(40) }; break;
                    case "LWPOLYLINE": {
                        var p = new Polyline2D { IsClosed = ((int)D(70) & 1) == 1 };
                        foreach ((int code, string value) in group.TakeWhile(g => g.code < 1000)) {
                            if (code == 10) p.Vertexes.Add(new Polyline2DVertex(new Vector2(double.Parse(value, Inv), 0)));
                            if (code == 20) p.Vertexes[p.Vertexes.Count - 1].Position = new Vector2(p.Vertexes[p.Vertexes.Count - 1].Position.X, double.Parse(value, Inv));
                            if (code == 42) p.Vertexes[p.Vertexes.Count - 1].Bulge = double.Parse(value, Inv);
                        }
                        e = p;
                        break;
                    }
                    case "POLYLINE": e = open3d = new Polyline3D(); break;
                    case "VERTEX": open3d?.Vertexes.Add(V(10)); continue;
                    case "SEQEND": open3d = null; continue;
                    default: continue;
                }
                string layer = group.FirstOrDefault(p => p.code == 8).value ?? "0";
                if (!layers.TryGetValue(layer, out Layer l)) layers[layer] = l = new Layer(layer);
                e.Layer = l;
                e.Handle = group.FirstOrDefault(p => p.code == 5).value;
                ReadXData(e, group);
                doc.Entities.Add(e);
            }
            int top = doc.Entities.All.Select(e => int.TryParse(e.Handle, NumberStyles.HexNumber, Inv, out int h) ? h : 0).DefaultIfEmpty(0).Max();
            doc.nextHandle = Math.Max(doc.nextHandle, top + 1);
            return doc;
        }

        static void ReadXData(EntityObject e, List<(int code, string value)> group) {
            XData current = null;
            foreach ((int code, string value) in group.SkipWhile(p => p.code != 1001)) {
                if (code == 1001) {
                    current = new XData(new ApplicationRegistry(value));
                    e.XData.Add(current);
                    continue;
                }
                object v;
                if (code == 1070) v = short.Parse(value, Inv);
                else if (code == 1071) v = int.Parse(value, Inv);
                else if (code >= 1010 && code <= 1059) v = double.Parse(value, Inv);
                else v = value;
                current.XDataRecord.Add(new XDataRecord((XDataCode)code, v));
            }
        }
    }
}
