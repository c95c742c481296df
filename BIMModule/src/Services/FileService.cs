using BIMModule.Helpers;
using BIMModule.Models.IfcProductModels;
using BIMModule.Models.IfcProductModels._2DRepresentations;
using BIMModule.Types;
using Microsoft.Win32;
using System.Globalization;
using Xbim.Common;
using Xbim.Ifc;
using Xbim.Ifc4.Kernel;
using Xbim.Ifc4.PropertyResource;
using XbimProperty = BIMModule.Types.IfcProperty;

namespace BIMModule.Services
{
    /// <summary>
    /// Holds the progress status of the loading of a ProgressChanged event
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        public int PercentProgress { get; }
        public string Status { get; }

        public ProgressEventArgs(int percentProgress, string status)
        {
            PercentProgress = percentProgress;
            Status = status;
        }
    }

    /// <summary>
    /// Handles all read and write operations to the mru-list and the ifcfile
    /// </summary>
    public class FileService
    {
        private const int MRU_COUNT = 8;
        private const string REGISTRY_KEY_PATH = "SOFTWARE\\GalveLor\\BIMTools\\RecentFiles";

        private const double _2dCanvasDefaultW = 1504;
        private const double _2dCanvasDefaultH = 966;

        public event EventHandler<ProgressEventArgs>? ProgressChanged;

        /// <summary>
        /// Holds the recently opened files
        /// </summary>
        public List<RecentFile> RecentFiles => _mruList;

        private List<RecentFile> _mruList = new List<RecentFile>();

        public FileService()
        {
            _mruList = new List<RecentFile>();
        }

        /// <summary>
        /// Starts the loading of a Buildingfile asynchronously.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public async Task<Building> LoadIfcAsync(string fileName)
        {
            // The loader's progress callback is static and is set only for the duration of this
            // load. It is cleared again afterwards, also when OpenIFCFile throws, so later loads by
            // other callers do not raise this service's event. If it throws, the MRU update is
            // skipped.
            BuildingLoader.ReportProgress = OnBuildingLoadProgressChanged;
            // Parsing runs on the thread pool so the WPF dispatcher stays responsive. Progress
            // callbacks therefore arrive on a background thread, and handlers must marshal to the
            // UI thread themselves.
            Building building;
            try { building = await Task.Run(() => BuildingLoader.OpenIFCFile(fileName)); }
            finally { BuildingLoader.ReportProgress = null; }
            AddRecentFile(fileName);
            return building;
        }

        /// <summary>
        /// Saves a list of ifcproducts to a target file
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="targetFile"></param>
        /// <param name="nodes"></param>
        public void SaveIfcObjects(string sourceFile, string targetFile, List<IfcNode> nodes)
        {
            if (sourceFile == null) return;

            using (IfcStore model = IfcStore.Open(sourceFile))
            {
                //this is the list of objects we want to export
                List<Xbim.Ifc4.Interfaces.IIfcProduct> productsToExport = new List<Xbim.Ifc4.Interfaces.IIfcProduct>();
                nodes.ForEach(node =>
                {
                    // Looks each selected node up by entity label. This scans all products once
                    // per node. Labels with no match add nothing, and duplicate nodes add the same
                    // product twice.
                    productsToExport.AddRange(model.Instances.OfType<Xbim.Ifc4.Interfaces.IIfcProduct>().Where
                        (o => o.EntityLabel == node.IfcProductLabel)
                        .ToList());
                });

                var ps = new XbimEditorCredentials
                {
                    //these appear in the model view audit for the file ...
                    ApplicationFullName = "GalveLor",
                    ApplicationIdentifier = "GalveLor",
                    ApplicationVersion = "1.0",
                    EditorsOrganisationName = "SyroTro Gmbh."
                };

                //create target model and mappings
                using (var exportModel = IfcStore.Create(ps, model.SchemaVersion, Xbim.IO.XbimStoreType.InMemoryModel))
                {
                    using (var txn = exportModel.BeginTransaction()) //start transaction for insert
                    {
                        // The map records source-to-target instance pairs during the copy. Shared
                        // referenced entities are therefore created once in the target model, not
                        // once per product.
                        var map = new XbimInstanceHandleMap(model, exportModel);

                        //copies objects into new container including decomposition and properties
                        exportModel.InsertCopy(
                            productsToExport,
                            true, //whether to copy properties
                            true, //whether to copy inverse relationships for the entities, could be too many in many models
                            map
                            );

                        txn.Commit();
                    }
                    // Saving happens after the transaction is committed and before the in-memory
                    // store is disposed. The output format follows from the target file's
                    // extension.
                    exportModel.SaveAs(targetFile);
                }
            }
        }

        // -------------------------------------------------------------------
        // DXF EXPORT
        // -------------------------------------------------------------------

        public async Task ExportReinforcementToDxfAsync(Building building, string fileName, IReadOnlyList<ReBar> reinforcement)
        {
            await Task.Run(() => ExportReinforcementToDxf(building, fileName, reinforcement));
        }

        public void ExportReinforcementToDxf(
    Building building,
    string fileName,
    IReadOnlyList<ReBar> reinforcement)
        {
            ReportProgress(0, "Collecting reinforcement…");

            int total = reinforcement.Count;

            var dxfDocument = new netDxf.DxfDocument();

            // Reports about once per 1% of bars. The Math.Max keeps the step at least 1, so lists
            // shorter than 100 bars (including empty) never hit a modulo by zero. For example, 250
            // bars gives a step of 2.
            int reportEvery = Math.Max(1, total / 100); // ~1% steps

            for (int i = 0; i < total; i++)
            {
                // Heavy work: convert to DXF primitives (entities)
                dxfDocument.Entities.Add(reinforcement[i].ToDxf());

                int done = i + 1;

                // Progress event (throttled)
                if (done % reportEvery == 0 || done == total)
                {
                    // Progress for the conversion loop runs from 5 to 90. For example, with 200
                    // bars after 100 are done, the value is 5 + 100*85/200 = 47. The
                    // multiplication comes before the division so that integer division does not
                    // truncate each step to zero. An empty list skips the loop, so this fallback
                    // of 5 only guards the expression.
                    int pct = total > 0 ? 5 + (done * 85 / total) : 5; // 5..90
                    ReportProgress(pct, $"Converting rebars {done}/{total}…");
                }
            }

            // Saving jumps from the last conversion step to 90, so the saving phase has no
            // intermediate progress.
            ReportProgress(90, "Saving DXF…");
            dxfDocument.Save(fileName);
            ReportProgress(100, "Export complete");
        }



        private void ReportProgress(int percentProgress, string status)
        {
            ProgressChanged?.Invoke(this, new ProgressEventArgs(percentProgress, status));
        }

        public void ExportCrossSectionsToDxf(Building building, IEnumerable<CuttingPlane> planes, string fileName)
        {
            var crossSections = CalculateCrossSections(building, planes);

            var dxfDocument = new netDxf.DxfDocument();

            foreach (var section in crossSections)
            {
                section.ToDxf(dxfDocument);
            }

            dxfDocument.Save(fileName);
        }

        /// <summary>
        /// Opens windows open file dialog with specified filter.
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public string? ShowOpenFileDialog(string filter = "IFC files (*.ifc)|*.ifc")
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = filter
            };
            if (openFileDialog.ShowDialog() == true)
            {
                return openFileDialog.FileName;
            }
            return null;
        }

        /// <summary>
        /// Opens windows save file dialog with specified filter and default filename.
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="defaultFileName"></param>
        /// <returns></returns>
        public string? ShowSaveFileDialog(string filter, string? defaultFileName = null)
        {
            var saveFileDialog = new SaveFileDialog
            {
                Filter = filter
            };
            if (defaultFileName != null)
            {
                saveFileDialog.FileName = defaultFileName;
            }

            if (saveFileDialog.ShowDialog() == true)
            {
                return saveFileDialog.FileName;
            }

            return null;
        }

        /// <summary>
        /// Initializes most recently used file read operation from registry
        /// </summary>
        public void InitializeMRU()
        {
            // On first run this only creates the key and leaves the list empty. Existing entries
            // are read only when the key was already present.
            if (!CheckRegistryKeys())
            {
                CreateRegistryKeys();
            }
            else
            {
                ReadRegistryKeys();
            }
        }

        /// <summary>
        /// Adds a filename to the MRU list
        /// </summary>
        /// <param name="fileName"></param>
        public void AddRecentFile(string fileName)
        {
            RecentFile rFile = new RecentFile(fileName, DateTime.Now);
            bool replaced = false;
            for (int i = 0; i < _mruList.Count; i++)
            {
                // The loop does not break, so any duplicate entries for the same path are all
                // overwritten with the new timestamp.
                if (_mruList[i].Path == rFile.Path) //if this filename is already in MRU update current entry
                {
                    _mruList[i] = rFile;
                    replaced = true;
                }
            }
            if (!replaced) _mruList.Add(rFile);

            // Sort and then Reverse put the list in descending order. The shown code relies on
            // this to mean newest first, so the first MRU_COUNT entries are the ones persisted and
            // looked up. The in-memory list itself is never trimmed.
            _mruList.Sort();
            _mruList.Reverse();

            WriteMRUToRegistry();
        }

        /// <summary>
        /// Getter method to retrieve a recentfile object
        /// </summary>
        /// <param name="mnuHeader"></param>
        /// <returns></returns>
        public RecentFile GetByMnuHeader(string mnuHeader)
        {
            string[] parts = mnuHeader.Split('\t');

            for (int i = 0; i < (_mruList.Count < MRU_COUNT ? _mruList.Count : MRU_COUNT); i++)
            {
                if (_mruList[i].GetFileName() == parts[1]) return _mruList[i];
            }

            return null;
        }

        /// <summary>
        /// Writes the MRU state to the registry
        /// </summary>
        public void WriteMRUToRegistry()
        {
            using RegistryKey? key = Registry.CurrentUser.OpenSubKey(REGISTRY_KEY_PATH, true);

            if (key != null)
            {
                // Clears every stored value first, so the registry always mirrors only the top
                // MRU_COUNT entries of the in-memory list. A null key, meaning InitializeMRU has
                // not created it, makes the whole write a no-op.
                foreach (string ss in key.GetValueNames()) //delete old values
                {
                    key.DeleteValue(ss);
                }

                for (int i = 0; i < (_mruList.Count < MRU_COUNT ? _mruList.Count : MRU_COUNT); i++)
                {
                    // The timestamp is the value name and the path is the data.
                    // ReadExistingRecents parses the name back; both use the invariant culture,
                    // so a culture change between runs does not matter. Two entries with the same
                    // second-resolution text overwrite each other.
                    key.SetValue(_mruList[i].LastOpened.ToString(CultureInfo.InvariantCulture), _mruList[i].Path);
                }
            }
        }

        /// <summary>
        /// Reads the MRU state form the registry
        /// </summary>
        private void ReadRegistryKeys()
        {
            using RegistryKey? key = Registry.CurrentUser.OpenSubKey(REGISTRY_KEY_PATH, true);
            if (key != null)
            {
                _mruList = ReadExistingRecents(key);
                //MRU-List POST-Processing
                _mruList.Sort();
                _mruList.Reverse();
            }
        }

        private List<RecentFile> ReadExistingRecents(RegistryKey key)
        {
            var fileList = new List<RecentFile>();

            string[] valueNames = key.GetValueNames();
            foreach (var name in valueNames)
            {
                // A value that is not a string is kept under the placeholder path rather than
                // dropped; a name that is no date is skipped.
                if (!DateTime.TryParse(name, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime lastOpened)) continue;
                fileList.Add(new RecentFile(key.GetValue(name) as string ?? "parsing_err", lastOpened));
            }

            return fileList;
        }

        /// <summary>
        /// Checks if registryKeys are set
        /// </summary>
        /// <returns></returns>
        private bool CheckRegistryKeys()
        {
            using RegistryKey? key = Registry.CurrentUser.OpenSubKey(REGISTRY_KEY_PATH, true);

            if (key == null) return false;

            return true;
        }

        /// <summary>
        /// Creates registrykeys
        /// </summary>
        private void CreateRegistryKeys()
        {
            Registry.CurrentUser.CreateSubKey(REGISTRY_KEY_PATH, true).Dispose();
        }

        private List<CrossSection> CalculateCrossSections(Building building, IEnumerable<CuttingPlane> planes)
        {
            List<CrossSection> result = new List<CrossSection>();
            foreach (var plane in planes)
            {
                // Every section is built on the same fixed canvas size. Sections that fail
                // Validate are dropped silently, so the DXF can contain fewer sections than
                // planes, or none at all.
                var crossSection = new CrossSection(building, plane, _2dCanvasDefaultW, _2dCanvasDefaultH);
                if (crossSection.Validate())
                {
                    result.Add(crossSection);
                }
            }

            return result;
        }

        private void OnBuildingLoadProgressChanged(int percentProgress, object userState)
        {
            // Status text that is null or not a string becomes empty, so subscribers never receive
            // a null Status.
            ProgressChanged?.Invoke(this, new ProgressEventArgs(percentProgress, userState as string ?? string.Empty));
        }

        /// <summary>
        /// Opens the source IFC, adds to each product the property sets made in the properties
        /// grid (source User), through the helper of its schema, and saves it as the target.
        /// </summary>
        public void SaveIfc(string sourceFile, string targetFile, Building building)
        {
            using (var model = IfcStore.Open(sourceFile))
            {
                using (var txn = model.BeginTransaction("Save property sets"))
                {
                    foreach (IfcNode node in building.BuildingStoreys.Cast<IfcNode>().Concat(building.Children))
                    {
                        if (node.PropertySets == null) continue;
                        var entity = model.Instances[node.IfcProductLabel];
                        foreach (var propertySet in node.PropertySets.Where(p => p.Source == XbimProperty.PropertySource.User))
                        {
                            if (entity is Xbim.Ifc2x3.Kernel.IfcObject ifc2x3Object)
                                AddPropertySetIfc2x3(model, propertySet, ifc2x3Object);
                            else if (entity is IfcObjectDefinition ifc4Object)
                                AddPropertySetIfc4(model, propertySet, ifc4Object);
                            // Written back into the opened file, the set is now the file's own.
                            if (sourceFile == targetFile) propertySet.Source = XbimProperty.PropertySource.IFCFile;
                        }
                    }
                    txn.Commit();
                }
                model.SaveAs(targetFile);
            }
        }

        private void AddPropertySetIfc4(IModel iModel, XbimProperty propertySet, IfcObjectDefinition product)
        {
            var ifcPropertySet = iModel.Instances.New<IfcPropertySet>(); //Neues Propertyset
            ifcPropertySet.Name = propertySet.PropertyName;
            ifcPropertySet.Description = propertySet.PropertyValue;
            if (propertySet.Children != null)
            {
                foreach (var p in propertySet.Children)
                {
                    IfcPropertySingleValue ifcProperty = iModel.Instances.New<IfcPropertySingleValue>();
                    ifcProperty.Name = p.PropertyName;
                    ifcProperty.NominalValue = Helpers.IfcPropertyValueConverter.ToIfc4Value(p.PropertyValue, p.ValueTypeHint);
                    ifcPropertySet.HasProperties.Add(ifcProperty);
                }
            }


            // The property set is attached to the product through a new relationship with a fresh
            // GUID. Each call therefore adds another set, and does not replace an existing one
            // with the same name.
            IfcRelDefinesByProperties ifcRel = iModel.Instances.New<IfcRelDefinesByProperties>(
                r =>
                {
                    r.GlobalId = Guid.NewGuid();
                    r.RelatingPropertyDefinition = ifcPropertySet;
                });
            ifcRel.RelatedObjects.Add(product);
        }

        private void AddPropertySetIfc2x3(IModel iModel, XbimProperty propertySet,
            Xbim.Ifc2x3.Kernel.IfcObject product)
        {
            Xbim.Ifc2x3.Kernel.IfcPropertySet ifcPropertySet = iModel.Instances.New<Xbim.Ifc2x3.Kernel.IfcPropertySet>(); //Neues Propertyset
            ifcPropertySet.Name =
                propertySet.PropertyName;
            ifcPropertySet.Description =
                propertySet.PropertyValue;
            if (propertySet.Children != null)
            {
                foreach (var p in propertySet.Children)
                {
                    Xbim.Ifc2x3.PropertyResource.IfcPropertySingleValue ifcProperty = iModel.Instances.New<Xbim.Ifc2x3.PropertyResource.IfcPropertySingleValue>();
                    ifcProperty.Name = p.PropertyName;
                    ifcProperty.NominalValue =
                        Helpers.IfcPropertyValueConverter.ToIfc2x3Value(p.PropertyValue, p.ValueTypeHint);
                    ifcPropertySet.HasProperties.Add(ifcProperty);
                }
            }


            Xbim.Ifc2x3.Kernel.IfcRelDefinesByProperties ifcRel = iModel.Instances.New<Xbim.Ifc2x3.Kernel.IfcRelDefinesByProperties>(
                r =>
                {
                    // IFC2x3 needs the GUID wrapped as IfcGloballyUniqueId. The IFC4 overload
                    // takes the Guid directly.
                    r.GlobalId = Xbim.Ifc2x3.UtilityResource.IfcGloballyUniqueId.FromGuid(Guid.NewGuid());
                    r.RelatingPropertyDefinition = ifcPropertySet;
                });
            ifcRel.RelatedObjects.Add(product);
        }

    }
}
