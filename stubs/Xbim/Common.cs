// Stand-in for the Xbim toolkit (IFC model, STEP files and geometry engine), which no registry here
// serves and which is far larger than all its callers. It holds the namespaces, types and members
// that this project calls: an in-memory model of entities that reads and writes STEP files, and a
// plain geometry context in place of the geometry engine (GeometryContext.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xbim.Common.Metadata;
using Xbim.Common.Step21;

namespace Xbim.Common {
    public delegate void ReportProgressDelegate(int percentProgress, object userState);

    public enum ProjectUnits { SIUnitsUK }

    public interface IPersistEntity {
        int EntityLabel { get; }
        ExpressType ExpressType { get; }
        IModel Model { get; }
    }

    public interface IExpressValueType {
        object Value { get; }
    }

    public interface IItemSet<T> : IList<T> { }

    public interface IEntityCollection : IEnumerable<IPersistEntity> {
        IEnumerable<T> OfType<T>();
        T New<T>(Action<T> init = null) where T : IPersistEntity;
        IPersistEntity this[int label] { get; }
    }

    public interface IModel {
        IEntityCollection Instances { get; }
    }

    public interface IGeometryStore {
        bool IsEmpty { get; }
    }

    public interface IModelFactors {
        double DeflectionAngle { get; set; }
        double DeflectionTolerance { get; set; }
        double OneMilliMetre { get; }
    }

    public interface IStepFileHeader {
        string CreatingApplication { get; }
    }

    public interface ITransaction : IDisposable {
        void Commit();
    }

    /// <summary>Source-to-target entity pairs of a copy between models.</summary>
    public class XbimInstanceHandleMap : Dictionary<IPersistEntity, IPersistEntity> {
        public IModel FromModel { get; }
        public IModel ToModel { get; }

        public XbimInstanceHandleMap(IModel fromModel, IModel toModel) {
            FromModel = fromModel;
            ToModel = toModel;
        }
    }

    /// <summary>A list that is an entity's aggregate attribute.</summary>
    public class ItemSet<T> : List<T>, IItemSet<T> { }

    /// <summary>
    /// The STEP attributes that an entity type adds to its supertype's, in the schema's order; a
    /// name is the property that holds the attribute, "*" a derived one. An attribute with no
    /// property is kept as read.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    internal sealed class StepAttribute : Attribute {
        public string[] Names { get; }
        public StepAttribute(params string[] names) { Names = names; }
    }

    /// <summary>Base of every entity of the stand-in.</summary>
    public abstract class PersistEntity : IPersistEntity {
        public int EntityLabel { get; internal set; }
        public IModel Model { get; internal set; }
        public virtual ExpressType ExpressType => new ExpressType(GetType().Name.ToUpperInvariant());
        /// <summary>Attributes read from a file that no property holds, by position.</summary>
        internal Dictionary<int, object> Unread;
    }

    /// <summary>An entity of a type the stand-in has no class for, kept as read.</summary>
    public sealed class RawEntity : PersistEntity {
        internal string Name;
        internal List<object> Args = new List<object>();
        public override ExpressType ExpressType => new ExpressType(Name);
    }

    /// <summary>The entities of a model by label.</summary>
    public class EntityCollection : IEntityCollection {
        readonly SortedDictionary<int, IPersistEntity> entities = new SortedDictionary<int, IPersistEntity>();
        readonly IModel model;
        internal int NextLabel = 1;

        public EntityCollection(IModel model) {
            this.model = model;
        }

        public IEnumerable<T> OfType<T>() => entities.Values.OfType<T>();

        public T New<T>(Action<T> init = null) where T : IPersistEntity {
            T entity = (T)Activator.CreateInstance(typeof(T), true);
            Add((PersistEntity)(object)entity, NextLabel);
            if (entity is Xbim.Ifc4.Kernel.IfcRoot root) root.OwnerHistory = (model as Xbim.Ifc.IfcStore)?.DefaultOwnerHistory();
            if (entity is Xbim.Ifc2x3.Kernel.IfcRoot root2x3) root2x3.OwnerHistory = (model as Xbim.Ifc.IfcStore)?.DefaultOwnerHistory();
            init?.Invoke(entity);
            return entity;
        }

        public void Add(PersistEntity entity, int label) {
            entity.EntityLabel = label;
            entity.Model = model;
            entities[label] = entity;
            NextLabel = Math.Max(NextLabel, label + 1);
        }

        public IPersistEntity this[int label] => entities.TryGetValue(label, out IPersistEntity e) ? e : null;

        public IEnumerator<IPersistEntity> GetEnumerator() => entities.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Xbim.Common.Metadata {
    public class ExpressType {
        public string ExpressName { get; }

        public ExpressType(string name) {
            ExpressName = name;
        }
    }
}

namespace Xbim.Common.Step21 {
    public enum XbimSchemaVersion { Ifc4, Ifc2X3 }
}

namespace Xbim.IO {
    public enum XbimStoreType { InMemoryModel }
}

namespace Xbim.Common {
    /// <summary>An aggregate seen through an interface of its items.</summary>
    public class ItemSetView<TFrom, T> : IItemSet<T> {
        readonly IList<TFrom> inner;

        public ItemSetView(IList<TFrom> inner) {
            this.inner = inner;
        }

        public T this[int index] { get => (T)(object)inner[index]; set => inner[index] = (TFrom)(object)value; }
        public int Count => inner.Count;
        public bool IsReadOnly => false;
        public void Add(T item) => inner.Add((TFrom)(object)item);
        public void Clear() => inner.Clear();
        public bool Contains(T item) => inner.Contains((TFrom)(object)item);
        public void CopyTo(T[] array, int arrayIndex) { foreach (T t in this) array[arrayIndex++] = t; }
        public IEnumerator<T> GetEnumerator() => inner.Cast<T>().GetEnumerator();
        public int IndexOf(T item) => inner.IndexOf((TFrom)(object)item);
        public void Insert(int index, T item) => inner.Insert(index, (TFrom)(object)item);
        public bool Remove(T item) => inner.Remove((TFrom)(object)item);
        public void RemoveAt(int index) => inner.RemoveAt(index);
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
