// Stand-in for the Xbim toolkit (see Common.cs): the store and its geometry types; the model
// context is in GeometryContext.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xbim.Common;
using Xbim.Common.Geometry;
using Xbim.Common.Step21;
using Xbim.IO;
using Xbim.Ifc4.ActorResource;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.Kernel;
using Xbim.Ifc4.ProductExtension;
using Xbim.Ifc4.UtilityResource;

namespace Xbim.Common.Geometry {
    public enum XbimGeometryRepresentationType {
        OpeningsAndAdditionsIncluded,
        OpeningsAndAdditionsExcluded,
        OpeningsAndAdditionsOnly,
        OpeningsAndAdditionsExcludedNoBoundingBox,
    }

    /// <summary>Affine matrix in the row-vector convention: the translation is OffsetX/Y/Z.</summary>
    public struct XbimMatrix3D {
        public double M11 { get; set; }
        public double M12 { get; set; }
        public double M13 { get; set; }
        public double M14 { get; set; }
        public double M21 { get; set; }
        public double M22 { get; set; }
        public double M23 { get; set; }
        public double M24 { get; set; }
        public double M31 { get; set; }
        public double M32 { get; set; }
        public double M33 { get; set; }
        public double M34 { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public double OffsetZ { get; set; }
        public double M44 { get; set; }
    }

    public interface IXbimShapeGeometryData {
        byte[] ShapeData { get; }
    }

    public class XbimShapeGeometry : IXbimShapeGeometryData {
        public byte[] ShapeData { get; set; }
    }

    public class XbimShapeInstance {
        public int IfcProductLabel { get; set; }
        public int ShapeGeometryLabel { get; set; }
        public bool HasStyle => StyleLabel > 0;
        public int StyleLabel { get; set; }
        public XbimGeometryRepresentationType RepresentationType { get; set; }
        public XbimMatrix3D Transformation { get; set; }
    }
}

namespace Xbim.Ifc {
    public class XbimEditorCredentials {
        public string ApplicationDevelopersName { get; set; }
        public string ApplicationFullName { get; set; }
        public string ApplicationIdentifier { get; set; }
        public string ApplicationVersion { get; set; }
        public string EditorsFamilyName { get; set; }
        public string EditorsGivenName { get; set; }
        public string EditorsOrganisationName { get; set; }
    }

    /// <summary>An in-memory IFC model read from and written to STEP files.</summary>
    public class IfcStore : IModel, IDisposable {
        readonly EntityCollection instances;
        XbimEditorCredentials editor;
        IfcOwnerHistory ownerHistory;

        IfcStore(XbimSchemaVersion schema) {
            instances = new EntityCollection(this);
            SchemaVersion = schema;
        }

        public IEntityCollection Instances => instances;
        public XbimSchemaVersion SchemaVersion { get; }
        /// <summary>
        /// The header holds only the creating application, while the real header also keeps the
        /// file description, name and schema.
        /// </summary>
        public IStepFileHeader Header { get; private set; } = new StepFileHeader("");
        /// <summary>
        /// These factors are fixed, with one millimetre as 0.001 whatever the file's length unit;
        /// real Xbim derives them from the project's units.
        /// </summary>
        public IModelFactors ModelFactors { get; } = new Factors();
        public IGeometryStore GeometryStore { get; } = new NoGeometry();

        /// <summary>
        /// The storage type is ignored, so the model is always held in memory, while real Xbim can
        /// also keep it in an Esent database.
        /// </summary>
        public static IfcStore Create(XbimEditorCredentials editorDetails, XbimSchemaVersion ifcVersion, XbimStoreType storageType) {
            return new IfcStore(ifcVersion) { Header = new StepFileHeader(editorDetails?.ApplicationFullName ?? ""), editor = editorDetails };
        }

        /// <summary>
        /// STEP text is read whatever the extension, the credentials and size threshold are
        /// ignored, and progress is reported once with 100; real Xbim also opens ifcXML and ifcZIP
        /// and reports progress while reading.
        /// </summary>
        public static IfcStore Open(string path, XbimEditorCredentials editorDetails = null, double? ifcDatabaseSizeThreshHold = null, ReportProgressDelegate progDelegate = null) {
            string text = File.ReadAllText(path);
            var store = new IfcStore(StepFile.ReadSchema(text));
            store.Header = new StepFileHeader(StepFile.ReadCreatingApplication(text));
            StepFile.Read(text, store.instances);
            progDelegate?.Invoke(100, path);
            return store;
        }

        /// <summary>
        /// Commit and Dispose do nothing, so edits stay whether or not the transaction is
        /// committed, while real Xbim rolls back an uncommitted transaction when it is disposed.
        /// </summary>
        public ITransaction BeginTransaction(string name = null) => new Transaction();

        /// <summary>
        /// The owner history of the entities made in this model: the file's first one, or one made
        /// from the editor's credentials.
        /// </summary>
        internal IfcOwnerHistory DefaultOwnerHistory() {
            if (ownerHistory != null) return ownerHistory;
            ownerHistory = instances.OfType<IfcOwnerHistory>().FirstOrDefault();
            if (ownerHistory != null || editor == null) return ownerHistory;
            var organisation = instances.New<IfcOrganization>(o => o.Name = editor.EditorsOrganisationName ?? "");
            ownerHistory = instances.New<IfcOwnerHistory>(h => {
                h.OwningUser = instances.New<IfcPersonAndOrganization>(u => {
                    u.ThePerson = instances.New<IfcPerson>(p => { p.FamilyName = editor.EditorsFamilyName; p.GivenName = editor.EditorsGivenName; });
                    u.TheOrganization = organisation;
                });
                h.OwningApplication = instances.New<IfcApplication>(a => {
                    a.ApplicationDeveloper = editor.ApplicationDevelopersName == null ? organisation : instances.New<IfcOrganization>(o => o.Name = editor.ApplicationDevelopersName);
                    a.Version = editor.ApplicationVersion ?? "";
                    a.ApplicationFullName = editor.ApplicationFullName ?? "";
                    a.ApplicationIdentifier = editor.ApplicationIdentifier ?? "";
                });
                h.ChangeAction = IfcChangeActionEnum.ADDED;
                h.CreationDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            });
            return ownerHistory;
        }

        /// <summary>
        /// Copies the products and all entities they refer to, once each, into this model, with
        /// their openings, their property sets and the spatial structure that holds them up to the
        /// project; the relations are copied for the copied objects only.
        /// </summary>
        public void InsertCopy(IEnumerable<Xbim.Ifc4.Interfaces.IIfcProduct> products, bool includeGeometry, bool keepLabels, XbimInstanceHandleMap mappings) {
            // The includeGeometry flag is ignored, because the copy follows every attribute, so
            // shape representations are always copied.
            void Copy(PersistEntity e, bool onlyCopied = false) => StepFile.Copy(e, instances, mappings, keepLabels, onlyCopied);
            var list = products.Cast<PersistEntity>().ToList();
            foreach (var product in list) Copy(product);
            foreach (var product in list) {
                var source = product.Model.Instances;
                foreach (var voids in source.OfType<IfcRelVoidsElement>().Where(r => r.RelatingBuildingElement == product)) Copy(voids);
                foreach (var rel in source.OfType<IfcRelDefinesByProperties>().Where(r => r.RelatedObjects.Contains(product))) Copy(rel, true);
                foreach (var rel in source.OfType<IfcRelContainedInSpatialStructure>().Where(r => r.RelatedElements.Contains(product))) {
                    Copy(rel.RelatingStructure);
                    Copy(rel, true);
                }
            }
            // Up the decomposition: each copied object's aggregation, until the project.
            for (bool more = true; more;) {
                more = false;
                foreach (var rel in list.Select(p => p.Model.Instances).Distinct().SelectMany(m => m.OfType<IfcRelAggregates>()).ToList()) {
                    if (mappings.ContainsKey(rel) || !rel.RelatedObjects.Any(o => mappings.ContainsKey(o))) continue;
                    Copy(rel.RelatingObject);
                    Copy(rel, true);
                    more = true;
                }
            }
        }

        public void SaveAs(string fileName) {
            File.WriteAllText(fileName, StepFile.Write(instances, SchemaVersion, Header.CreatingApplication, Path.GetFileName(fileName)));
        }

        public void Dispose() { }

        class Transaction : ITransaction {
            public void Commit() { }
            public void Dispose() { }
        }

        class StepFileHeader : IStepFileHeader {
            public StepFileHeader(string app) { CreatingApplication = app; }
            public string CreatingApplication { get; }
        }

        class Factors : IModelFactors {
            public double DeflectionAngle { get; set; } = 0.5;
            public double DeflectionTolerance { get; set; } = 0.001;
            public double OneMilliMetre => 0.001;
        }

        class NoGeometry : IGeometryStore {
            public bool IsEmpty => true;
        }
    }
}
